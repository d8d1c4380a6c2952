/*
 * Deletes a named gif from the gif context, saves the context, and reports the outcome to the game
 * in red on failure or green on success.
 */
using System.Text.RegularExpressions;
using PaintCraft.Screens.Paint.Documents;
using PaintCraft.Source.Screens.Paint.Documents.Gif.Data;
using PaintCraft.Services.Craft.ConsoleCommands;

namespace PaintCraft.Services.Craft.Paint.ConsoleCommands {
    public class DeleteGifCommand : ConsoleCommand {
        private readonly string name;

        public DeleteGifCommand(Match message) {
            name = message.Groups[1].Value;
        }

        public override void Execute() {
            // GifRender calls DeleteGif with the render and its context.
            new GifRender().Execute(DeleteGif);
        }

        private void DeleteGif(GifRender render, GifContext context) {
            context.DeleteGif(name,(r) => {
                // Save runs whether or not the delete succeeded.
                context.Save();
                var c = new TellRawCommand();
                c.AddMessage(!r.IsSuccess ? r.ErrorMessage : string.Format(Resources.Strings.GifDeleted, name),
                    !r.IsSuccess ? TellRawCommand.TellColor.Red : TellRawCommand.TellColor.Green);
                ServiceProvider.GetService<ICraftService>().Execute(c, CompletedFeedback);
            });
        }
    }
}
