namespace PaintCraft.Services {
    /// <summary>
    /// Places one block of the catalog: /setblock x y z name data. The data value is the suffix of
    /// the catalog id, so "wool_14" is written "wool 14".
    /// </summary>
    public class SetBlock : CraftCommand {
        public BlockEntry Type { get; set; }
        public Position Position { get; set; } = new Position();

        public override string ToCraftFormat() => $"/setblock {Position.ToCraftFormat()} {Type.Name} {Type.Id.Substring(Type.Id.LastIndexOf('_') + 1)}";
    }
}
