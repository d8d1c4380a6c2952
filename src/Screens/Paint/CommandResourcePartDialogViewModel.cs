/*
 * Holds an editable copy of one command entry's command, time and position for the dialog, raising
 * change notices so bound views refresh. Edits stay in its own fields until GetPart writes them
 * back onto the wrapped entry and returns that same instance.
 */
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace PaintCraft.Screens.Paint
{
    public class CommandResourcePartDialogViewModel : ClassPropertyChanged
    {
        private readonly CommandResourcePartViewModel part;

        private string command;
        private int time;
        private PaintCraft.Services.Position position;

        public CommandResourcePartDialogViewModel(CommandResourcePartViewModel part)
        {
            this.part = part;

            Command = part.Command;
            Time = part.Time;
            Position = part.Position;
        }

        /// <summary>
        /// Wraps a fresh entry, so GetPart on a newly added item returns that new instance.
        /// </summary>
        public CommandResourcePartDialogViewModel() : this(new CommandResourcePartViewModel())
        {
        }

        public CommandResourcePartViewModel Part => part;


        public virtual string AnimationDisplay
        {
            get
            {
                // A null or empty command shows as the word empty.
                if (string.IsNullOrEmpty(Command))
                    return "empty";
                else
                    return Command;
            }
        }

        public virtual string Command
        {
            get => command;
            set
            {
                command = value;
                OnPropertyChanged(nameof(Command));
                // DisplayName is built from command, time and position, so each of their setters
                // also reports it as changed.
                OnPropertyChanged(nameof(DisplayName));
            }
        }

        public string TimeDisplay
        {
            // Shows minutes, seconds and milliseconds: a time of 83500 ms gives 01:23:500.
            get => TimeSpan.FromMilliseconds(time).ToString("mm':'ss':'fff");
        }

        public int Time
        {
            get => time;
            set
            {
                time = value;
                OnPropertyChanged(nameof(Time));
                OnPropertyChanged(nameof(DisplayName));
            }
        }

        public PaintCraft.Services.Position Position 
        { 
            get => position;
            set
            {
                position = value;
                OnPropertyChanged(nameof(Position));
                OnPropertyChanged(nameof(DisplayName));
            }
        }

        /// <summary>
        /// Example: time 83500 with command tp {Pos} gives 01:23:500 tp {Pos} | followed by the
        /// position as ToCraftFormat writes it; without the placeholder, the position is left out
        /// and the text ends in a space.
        /// </summary>
        public virtual string DisplayName => TimeDisplay + " " + AnimationDisplay + " " + (AnimationDisplay.Contains("{Pos}") ? "| " + (Position).ToCraftFormat() : string.Empty);

        /// <summary>
        /// Copies the edited values onto the wrapped entry in place and returns that entry, so the
        /// caller receives the original object, now changed.
        /// </summary>
        public virtual CommandResourcePartViewModel GetPart()
        {
            part.Command = Command;
            part.Time = Time;
            part.Position = Position;

            return part;
        }
    }
}
