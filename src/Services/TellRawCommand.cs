using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace PaintCraft.Services {
    /// <summary>
    /// Writes lines in the player's chat, each in its colour:
    /// /tellraw @s {"rawtext":[{"text":"§cline 1§r\n§aline 2§r"}]}.
    /// </summary>
    public class TellRawCommand : CraftCommand {
        public enum TellColor {
            Red,
            Green,
            LighBlue,
            Orange
        }

        private readonly List<KeyValuePair<string, TellColor>> messages = new List<KeyValuePair<string, TellColor>>();

        public TellRawCommand() { }

        public TellRawCommand(string message, TellColor color) {
            AddMessage(message, color);
        }

        /// <summary>
        /// Each message is a line of its own.
        /// </summary>
        public void AddMessage(string message, TellColor color) {
            messages.Add(new KeyValuePair<string, TellColor>(message, color));
        }

        public override string ToCraftFormat() {
            string text = string.Join("\n", messages.Select(m => ColorCode(m.Value) + m.Key + "§r"));
            return "/tellraw @s " + JsonConvert.SerializeObject(new { rawtext = new[] { new { text } } });
        }

        /// <summary>
        /// The game's formatting codes.
        /// </summary>
        private static string ColorCode(TellColor color) {
            switch(color) {
                case TellColor.Red: return "§c";
                case TellColor.Green: return "§a";
                case TellColor.LighBlue: return "§b";
                case TellColor.Orange: return "§6";
                default: return string.Empty;
            }
        }
    }
}
