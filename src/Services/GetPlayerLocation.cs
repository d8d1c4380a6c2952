using System;
using System.Globalization;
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
            // Takes the number after the key, up to the next "," or "}", rounded down to the block
            // it lies in. For example "x":12.5 gives 12 and "x":-3.5 gives -4.
            return (int)Math.Floor(double.Parse(message.Substring(index, message.IndexOfAny(new[] { ',', '}' }, index) - index), CultureInfo.InvariantCulture));
        }
    }
}
