/*
 * Lists the tags on a target, by default the player running the command, from the game's reply in
 * a single round trip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace PaintCraft.Services {
    public class GetTags : CraftQuery {
        public string Target { get; set; } = "@s";

        private int index;
        private object result;

        public override object Query() {
            this.index = 0;
            return result;
        }

        protected internal override bool OnQuery(string message) {
            var obj = JsonConvert.DeserializeObject<response<responseBody>>(message);
            // A non-zero status code gives a null result rather than an empty list.
            if(obj.body.statusCode != 0) {
                result = null;
            } else {
                string data = obj.body.statusMessage;
                var l = new List<string>();
                foreach(string tag in data.Split(':').Last().Split(',').Select(t => t.Trim())) {
                    // Text after the last colon is split on commas, and each trimmed item loses
                    // two characters at each end, so a seven-character item keeps its middle
                    // three.
                    string name = tag.Trim().Substring(2, tag.Length - 4);
                    l.Add(name);
                }
                result = l;
            }
            return true;
        }

        public override string ToCraftFormat() => $"tag {Target} list";
    }
}
