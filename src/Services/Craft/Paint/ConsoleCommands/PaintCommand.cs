/*
 * Draws a saved .pcf painting, named in the console message, at either a given position or one
 * relative to the player.
 */
using PaintCraft.Screens.Paint;
using PaintCraft.Services.Craft.ConsoleCommands;
using System.Text.RegularExpressions;

namespace PaintCraft.Services.Craft.Paint.ConsoleCommands
{
    public class PaintCommand : ConsoleCommand
    {
        private readonly PaintViewModel owner;
        private readonly string name;
        private readonly Position position;

        public PaintCommand(Match message, bool withPosition, PaintViewModel owner)
        {
            // Group 1 is the file name without its extension; group 2 holds the position only when
            // withPosition is set.
            this.name = message.Groups[1].Value;
            this.position = withPosition ? Position.Parse(message.Groups[2].Value) : Position.RelativeToPlayer;
            this.owner = owner;
        }

        public override void Execute()
        {
            var fileService = ServiceProvider.GetService<IFileService>();
            var fullname = fileService.GetFullName(name + ".pcf");
            if (!fileService.Exist(fullname))
            {
                // A missing file is reported as an error, and no draw starts.
                ServiceProvider.GetService<ICraftService>().Error(string.Format(Resources.Strings.NoExist, name));
                return;
            }

            var renderCommand = new DrawCommand(fullname);
            renderCommand.Position = this.position;
            // Completion is passed on from the draw, so callers waiting on this command resume
            // when drawing ends.
            renderCommand.Execute(CompletedFeedback);
        }
    }
}
