/*
 * Pairs a timeline item with an untyped part object, both fixed when it is constructed.
 */
namespace PaintCraft.Source.Controls.Timeline
{
    public class TimeLineGroup
    {
        public TimeLineGroup(ITimelineItem item, object part)
        {
            Item = item;
            Part = part;
        }

        public ITimelineItem Item { get; }

        public object Part { get; }
    }
}
