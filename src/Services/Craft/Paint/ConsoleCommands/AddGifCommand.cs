/*
 * Handles the chat command that places a saved gif by name. It checks the name, confirms the .pcgf
 * file exists in the designs folder, then hands off to GifCommand with either the parsed position
 * or a player-relative one.
 */
using System.IO;
using System.Text.RegularExpressions;
using PaintCraft.Screens.Paint;
using PaintCraft.Services.Craft.ConsoleCommands;

namespace PaintCraft.Services.Craft.Paint.ConsoleCommands {
    public class AddGifCommand : ConsoleCommand {
        private readonly PaintViewModel owner;
        private readonly string name;
        private readonly Position position;
        private readonly bool withPosition;

        public AddGifCommand(Match message, bool withPosition, PaintViewModel owner) {
            this.withPosition = withPosition;
            // Group 1 is the gif name and, when withPosition is set, group 2 is the position text.
            name = message.Groups[1].Value;
            this.position = withPosition ? Position.Parse(message.Groups[2].Value) : Position.RelativeToPlayer;
            this.owner = owner;
        }

        public bool Override { get; set; }

        public override void Execute() {
            var fileService = ServiceProvider.GetService<IFileService>();
            // Because backslashes are rejected here, GetFullName always joins the name to the
            // default directory.
            if(IsPlainFileName(name) == false) {
                ServiceProvider.GetService<ICraftService>().Error(string.Format(Resources.Strings.NoExist, name));
                return;
            }
            string fullPath = fileService.GetFullName($"{name}.pcgf");
            if(fileService.Exist(fullPath) == false) {
                ServiceProvider.GetService<ICraftService>().Error(string.Format(Resources.Strings.NoExist, name));
                return;
            }
            // Without a position the gif is placed relative to the player, runs silently and is
            // given int.MinValue instead of 0.
            new GifCommand(name, withPosition ? 0 : int.MinValue) { Position = this.position, Silent = !withPosition, Override = this.Override }
            .Execute(CompletedFeedback);
        }

        /// <summary>
        /// Accepts only a bare name such as "cat" and rejects "a/cat", "..\cat" or an empty value.
        /// </summary>
        private static bool IsPlainFileName(string value) {
            if(string.IsNullOrEmpty(value)) return false;
            if(value.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || value.IndexOfAny(new[] { '/', '\\' }) >= 0) return false;
            return Path.GetFileName(value) == value;
        }
    }
}
