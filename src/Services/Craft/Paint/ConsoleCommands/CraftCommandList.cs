/*
 * Replies to a help request by sending the game the list of supported chat command patterns as
 * light-blue lines.
 */
using System.Collections.Generic;
using PaintCraft.Services.Craft.ConsoleCommands;

namespace PaintCraft.Services.Craft.Paint.ConsoleCommands {
    public class CraftCommandList : ConsoleCommand {
        public override void Execute() {
            // All lines go into one TellRawCommand, so they are sent as a single command.
            var c = new TellRawCommand();
            foreach(string command in new List<string>{
                "gif add {gif name}",
                "gif add {gif name} {position}",
                "gif replace {gif name}",
                "gif delete {gif name}",
                "gif list server",
                "gif list",
                "gif {gif name} {position}",
                "gif {gif name}[1,2,6-7] {position}",
                "story {command} then {command} then...",
                "image list",
                "image {image name} {position}",
                "image {image name}",
                "anim {anim name} {position}"
            }) {
                // Braces mark placeholders; these lines are display text only.
                c.AddMessage(command, TellRawCommand.TellColor.LighBlue);
            }
            ServiceProvider.GetService<ICraftService>().Execute(c, CompletedFeedback);
        }
    }
}
