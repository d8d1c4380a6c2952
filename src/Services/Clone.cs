namespace PaintCraft.Services {
    /// <summary>
    /// Copies the box between Begin and End so that its lowest corner lands on Destination:
    /// /clone x1 y1 z1 x2 y2 z2 x y z.
    /// </summary>
    public class Clone : CraftCommand {
        public Position Begin { get; set; }
        public Position End { get; set; }
        public Position Destination { get; set; }

        public override string ToCraftFormat() => $"/clone {Begin.ToCraftFormat()} {End.ToCraftFormat()} {Destination.ToCraftFormat()}";
    }
}
