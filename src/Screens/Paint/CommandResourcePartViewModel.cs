/*
 * A command part of a resource. It holds a command template, reports a fixed one-unit duration and
 * a fixed colour, flags itself as an error while the template is empty, and turns the template
 * into a slash command for a given position. ToXml and FromXml round-trip the command, time and
 * position as attributes.
 */
using System;
using System.Timers;
using Xamarin.Forms;
using System.Xml.Linq;
using PaintCraft.Services;

namespace PaintCraft.Screens.Paint
{
    public class CommandResourcePartViewModel : ResourcePartViewModel
    {
        private string command;

        public string Command
        {
            get { return command; }
            set
            {
                command = value;
                OnPropertyChanged(nameof(Command));
            }
        }

        internal CommandResourceViewModel Resource { get; set; }

        public override int Duration
        {
            get
            {
                return 1;
            }
        }

        public override string Color
        {
            get
            {
                return "f58322";
            }
        }

        public override bool Error
        {
            get
            {
                return string.IsNullOrEmpty(command);
            }
        }

        public string GenerateCommand(Position position)
        {
            // Example: the template "setblock {Pos} stone" becomes "/setblock ", then the position
            // in craft format, then " stone". A null template throws here.
            return '/' + command.Replace("{Pos}", position.ToCraftFormat());
        }

        public override XElement ToXml()
        {
            var element = new XElement("CommandResourcePartViewModel");
            // A null command is stored as empty text, which FromXml reads back as empty, so Error
            // stays true after the round trip.
            element.Add(new XAttribute(nameof(Command), Command ?? string.Empty));
            element.Add(new XAttribute(nameof(Time), Time));
            element.Add(new XAttribute(nameof(Position), Position.ToCraftFormat()));

            return element;
        }

        public static CommandResourcePartViewModel FromXml(XElement e)
        {
            return new CommandResourcePartViewModel()
            {
                Command = e.Attribute(nameof(Command)).Value,
                Time = int.Parse(e.Attribute(nameof(Time)).Value),
                Position = Services.Position.Parse(e.Attribute(nameof(Position)).Value)
            };
        }
    }
}
