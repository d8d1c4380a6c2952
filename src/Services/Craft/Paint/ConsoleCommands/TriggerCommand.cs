/*
 * Sends a raw command string to the game. The Delay text from group 1 is only stored here;
 * PlayMultiGifCommand reads it when building trigger arguments.
 */
using System.Text.RegularExpressions;
using PaintCraft.Services.Craft.ConsoleCommands;

namespace PaintCraft.Services.Craft.Paint.ConsoleCommands
{
    public class TriggerCommand : ConsoleCommand
    {
        public TriggerCommand(Match message)
        {
            this.Delay = message.Groups[1].Value;
            this.Command = message.Groups[2].Value;
        }

        public bool Override { get; set; }
        public string Delay { get; set; }
        public string Command { get; set; }

        public override void Execute()
        {
            ServiceProvider.GetService<ICraftService>().Execute(Command, CompletedFeedback);
        }
    }
}
