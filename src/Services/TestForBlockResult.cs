/*
 * Parses a testforblock reply and, when the block did not match, identifies the actual block from
 * the status message.
 */
using Newtonsoft.Json;
using System.Text.RegularExpressions;

namespace PaintCraft.Services {
    public class TestForBlockResult : CraftResultGeneric<testforblockresponse> {
        public BlockEntry Block { get; }

        public TestForBlockResult(string json) : base(json) {
            IsSuccess = Response.body.matches;
            this.Block = GetEntry();
        }

        private BlockEntry GetEntry() {
            if(IsSuccess == false) {
                var r = new Regex("The block at ([^)]+) is (\\D[^)]+) \\(([^)]+)\\)", RegexOptions.IgnoreCase);
                var m = r.Match(Response.body.statusMessage);
                if(m.Success) {
                    // The second capture, the block name, gets "_0" appended and is looked up in
                    // the catalog, where a missing entry throws.
                    return Service.Get<BlockEntry>(Service.GetBlockId(m.Groups[2].Value));
                }
            }
            return null;
        }
    }
}
