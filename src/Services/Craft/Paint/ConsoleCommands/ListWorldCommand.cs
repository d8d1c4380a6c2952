/*
 * Reports in the game the ids of every GIF area currently marked busy, using the context that a
 * new GifRender hands to its callback.
 */
using PaintCraft.Screens.Paint.Documents;
using PaintCraft.Source.Screens.Paint.Documents.Gif.Data;
using PaintCraft.Services.Craft.ConsoleCommands;
using System.Linq;

namespace PaintCraft.Services.Craft.Paint.ConsoleCommands
{
    public class ListWorldCommand : ConsoleCommand
    {
        public override void Execute()
        {
            new GifRender().Execute(DisplayGifList);
        }

        private void DisplayGifList(GifRender render, GifContext context)
        {
            var tellraw = new TellRawCommand();
            var gifs = context.AllAreas().Where(a => a.IsBusy);
            foreach (var gif in gifs)
            {
                tellraw.AddMessage(gif.GifId, TellRawCommand.TellColor.LighBlue);
            }
            // With no busy areas, the tellraw is still sent, with no messages.
            ServiceProvider.GetService<ICraftService>().Execute(tellraw, CompletedFeedback);
        }
    }
}
