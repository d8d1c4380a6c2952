using System;
using System.Linq;
using Newtonsoft.Json;

namespace PaintCraft.Services {
    /// <summary>
    /// Teleports the player onto their own position to get a reply that contains coordinates.
    /// </summary>
    public class GetPlayerLocation : CraftQuery {
        private int index;
        private object result;

        public override object Query() {
            this.index = 0;
            return result;
        }

        protected internal override bool OnQuery(string message) {
            if(message.Contains("\"statusCode\":0")) {
                int x = Get(message, "x");
                int y = Get(message, "y");
                int z = Get(message, "z");
                this.result = new Position(x, y, z);
                return true;
            } else return false;
        }

        public override string ToCraftFormat() {
            return $"tp @s ~ ~ ~ ~ ~";
        }

        private int Get(string message, string location) {
            var key = "\"" + location + "\":";
            var index = message.IndexOf(key) + key.Length;
            // Takes the text from after the key to the next "." as an integer. For example
            // "x":12.5 gives 12. Values without a decimal point are not handled.
            return int.Parse(message.Substring(index, message.IndexOf(".", (index - key.Length)) - index));
        }
    }
}
