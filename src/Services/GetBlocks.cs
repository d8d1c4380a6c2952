/*
 * Reads the blocks at a set of positions by testing each one for tnt in turn, one command per
 * round trip, and returns them as Block objects.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace PaintCraft.Services {
    public class GetBlocks : CraftQueryGeneric<TestForBlockResult> {
        private Dictionary<Position, BlockEntry> blocks = new Dictionary<Position, BlockEntry>();
        private int index;

        public override object Query() {
            // Resets index so the query can run again.
            this.index = 0;
            return blocks.Select(c => new Block { Position = c.Key, BlockEntryId = c.Value }).ToList();
        }

        public void AddPosition(Position p) {
            blocks.Add(p, null);
        }

        protected override bool OnResult(TestForBlockResult result) {
            // A null Block means the test matched, so the block at that position is tnt.
            if(result.Block != null) {
                blocks[blocks.Keys.ToList()[index]] = result.Block;
            } else {
                blocks[blocks.Keys.ToList()[index]] = Service.Get<BlockEntry>("tnt_0");
            }
            index++;

            // Returning false makes the service send the test for the next position.
            if(index == blocks.Count) return true;
            return false;
        }

        public override string ToCraftFormat() {
            return $"/testforblock {blocks.Keys.ToList()[index].ToCraftFormat()} tnt 0";
        }
    }
}
