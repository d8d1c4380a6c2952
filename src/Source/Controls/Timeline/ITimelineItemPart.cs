namespace PaintCraft.Source.Controls.Timeline
{
    /// <summary>
    /// A block on a timeline row: its start in milliseconds, its length in frames and its colour.
    /// </summary>
    public interface ITimelineItemPart
    {
        int Time { get; }

        int NormalizedDuration { get; }

        string Color { get; }
    }
}
