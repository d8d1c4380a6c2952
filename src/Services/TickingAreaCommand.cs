namespace PaintCraft.Services {
    /// <summary>
    /// Keeps the box between two corners loaded even far from the player:
    /// /tickingarea add x1 y1 z1 x2 y2 z2 "Name".
    /// </summary>
    public class TickingAreaCommand : CraftCommand {
        public TickingAreaCommand(string name, Position from, Position to) {
            Name = name;
            From = from;
            To = to;
        }

        public string Name { get; set; }
        public Position From { get; set; }
        public Position To { get; set; }

        public override string ToCraftFormat() => $"/tickingarea add {From.ToCraftFormat()} {To.ToCraftFormat()} \"{Name}\"";
    }
}
