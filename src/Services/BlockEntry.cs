using System.Xml.Linq;

namespace PaintCraft.Services {
    /// <summary>
    /// One block of the catalog: the game id with its data value ("stone_0"), the block name used
    /// in commands ("stone"), the colour it stands for ("#ff7d7d7d", as SKColor writes it), and
    /// whether pictures may use it.
    /// </summary>
    public class BlockEntry {
        public string Id { get; set; }
        public string Name { get; set; }
        public string ColorMap { get; set; }
        public bool IsBlockColor { get; set; }

        /// <summary>
        /// Reads &lt;block id="stone_0" name="stone" color="#ff7d7d7d" isBlockColor="true"/&gt;.
        /// </summary>
        public static BlockEntry FromXml(XElement e) {
            return new BlockEntry {
                Id = (string)e.Attribute("id"),
                Name = (string)e.Attribute("name"),
                ColorMap = (string)e.Attribute("color"),
                IsBlockColor = (bool)e.Attribute("isBlockColor")
            };
        }
    }
}
