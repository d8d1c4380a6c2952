namespace PaintCraft.Services {
    /// <summary>
    /// Clears the box between two corners: /fill x1 y1 z1 x2 y2 z2 air.
    /// </summary>
    public class Fill : CraftCommand {
        public Fill(Position from, Position to) {
            From = from;
            To = to;
        }

        public Position From { get; set; }
        public Position To { get; set; }

        public override string ToCraftFormat() => $"/fill {From.ToCraftFormat()} {To.ToCraftFormat()} air";
    }
}
