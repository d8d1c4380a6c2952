using System.Collections.Generic;

namespace PaintCraft.Source.Controls.Timeline
{
    /// <summary>
    /// A row of the timeline: its name and the timed parts drawn on it.
    /// </summary>
    public interface ITimelineItem
    {
        string DisplayName { get; }

        List<ITimelineItemPart> Children { get; }
    }
}
