/*
 * Handles the chat command that plays a saved animation. It checks the name, confirms the .pcaf
 * file exists in the designs folder, loads its bytes and renders it at the given position.
 */
using System.IO;
using System.Text.RegularExpressions;
using PaintCraft.Screens.Paint;
using PaintCraft.Screens.Paint.Documents;
using PaintCraft.Services.Craft.ConsoleCommands;

namespace PaintCraft.Services.Craft.Paint.ConsoleCommands {
    public class AnimCommand : ConsoleCommand {
        private readonly string name;
        private readonly Position position;

        public AnimCommand(Match message, PaintViewModel owner) {
            // Group 1 is the animation name and group 2 the position text, which this command
            // always parses.
            name = message.Groups[1].Value;
            this.position = Position.Parse(message.Groups[2].Value);
        }

        public override void Execute() {
            var fileService = ServiceProvider.GetService<IFileService>();
            if(IsPlainFileName(name) == false) {
                ServiceProvider.GetService<ICraftService>().Error(string.Format(Resources.Strings.NoExist, name));
                return;
            }
            string fullPath = fileService.GetFullName($"{name}.pcaf");
            if(fileService.Exist(fullPath) == false) {
                ServiceProvider.GetService<ICraftService>().Error(string.Format(Resources.Strings.NoExist, name));
                return;
            }

            // The loaded bytes are wrapped in a document, and the renderer receives the stored
            // completion callback.
            var render = new AnimationRender(new AnimationDocumentViewModel(fullPath, ServiceProvider.GetService<IFileService>().Load(fullPath)), CompletedFeedback);
            render.Execute(this.position, null);
        }

        /// <summary>
        /// Accepts only a single bare file name, so the lookup stays inside the default directory.
        /// </summary>
        private static bool IsPlainFileName(string value) {
            if(string.IsNullOrEmpty(value)) return false;
            if(value.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || value.IndexOfAny(new[] { '/', '\\' }) >= 0) return false;
            return Path.GetFileName(value) == value;
        }
    }
}
