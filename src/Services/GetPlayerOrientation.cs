/*
 * Finds which way the player faces by testing yaw ranges one at a time until the game reports a
 * match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace PaintCraft.Services {
    public class GetPlayerOrientation : CraftQuery {
        /// <summary>
        /// West needs two entries because the yaw wraps from 180 to -180.
        /// </summary>
        private Dictionary<string, PlayerOrientation> commands = new Dictionary<string, PlayerOrientation> {
            { "/testfor @s[rym=-45,ry=45]", PlayerOrientation.East },
            { "/testfor @s[rym=45,ry=135]", PlayerOrientation.South },
            { "/testfor @s[rym=135,ry=180]", PlayerOrientation.West },
            { "/testfor @s[rym=-180,ry=-135]", PlayerOrientation.West },
            { "/testfor @s[rym=-135,ry=-45]", PlayerOrientation.North }
        };

        private int index;
        private object result;

        public override object Query() {
            this.index = 0;
            return result;
        }

        protected internal override bool OnQuery(string message) {
            if(message.Contains("\"statusCode\":0")) {
                result = commands[commands.Keys.ToList()[index]];
                return true;
            }

            // A miss moves on to the next range; once all five miss, the query ends with a null
            // result.
            index++;
            if(index == commands.Count) return true;
            return false;
        }

        public override string ToCraftFormat() {
            return commands.Keys.ToList()[index];
        }
    }
}
