/*
 * Pairs a catalog block entry with a position and round-trips both through a single XML element,
 * storing only X and Y.
 */
using System.Linq;
using System.Xml.Linq;

namespace PaintCraft.Services {
    public class Block {
        public BlockEntry BlockEntryId { get; set; }
        public Position Position { get; set; }

        public Block(int x, int y, int z) {
            this.Position = new Position(x, y, z);
        }
        public Block() : this(0, 0, 0) { }

        public XElement ToXml() {
            var xml = new XElement(this.GetType().Name);
            // A null entry is written as an empty string, which FromXml turns back into null.
            xml.Add(new XAttribute(nameof(BlockEntryId), BlockEntryId?.Id ?? string.Empty));
            // Z is not stored: X=4, Y=7 gives "4,7".
            xml.Add(new XAttribute(nameof(Position), $"{Position.X},{Position.Y}"));
            return xml;
        }

        public static Block FromXml(XElement e) {
            var coords = e.Attribute(nameof(Position)).Value.Split(',');
            string blockId = e.Attribute(nameof(BlockEntryId)).Value;
            // Z comes back as 0, and a non-empty id must exactly match a catalog entry's Id or
            // First throws.
            return new Block {
                Position = new Position(int.Parse(coords[0]), int.Parse(coords[1]), 0),
                BlockEntryId = blockId == string.Empty ? null : ServiceProvider.GetService<ICraftService>().All<BlockEntry>().First((bi) => bi.Id == blockId)
            };
        }
    }
}
