/*
 * Lists the names of the files in the file service's default directory that carry the given
 * extension, and sends them to the game as one tellraw message.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.IO;
using PaintCraft.Services.Craft.ConsoleCommands;

namespace PaintCraft.Services.Craft.Paint.ConsoleCommands
{
    public class ListCommand : ConsoleCommand
    {
        private readonly string listExtension;
        private readonly Match message;

        public ListCommand(Match message, string listExtension)
        {
            this.message = message;
            this.listExtension = listExtension;
        }

        public override void Execute()
        {
            var fileService = ServiceProvider.GetService<IFileService>();
            var tellraw = new TellRawCommand();

            var validExtensions = new List<string> { listExtension };
            // Path.GetExtension keeps the leading dot and Contains compares strings exactly, so
            // listExtension must include the dot and match the case; results are sorted by full
            // path.
            var documents = fileService.GetFiles(fileService.DefaultDirectory).Where(f => validExtensions.Contains(Path.GetExtension(f))).OrderBy(f => f);

            if (!documents.Any())
            {
                tellraw.AddMessage(Resources.Strings.ListEmpty, TellRawCommand.TellColor.Orange);
            }
            else
            {
                foreach (var document in documents)
                {
                    // Only the bare file name is shown, one light blue line per file.
                    tellraw.AddMessage(Path.GetFileNameWithoutExtension(document), TellRawCommand.TellColor.LighBlue);
                }
            }

            ServiceProvider.GetService<ICraftService>().Execute(tellraw, CompletedFeedback);
        }
    }
}
