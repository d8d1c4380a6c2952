/*
 * Base for one timed piece of a timeline resource. It keeps a start Time and a Position, and each
 * change raises a notification. Subclasses supply the duration, the error flag and the XML form.
 */
using PaintCraft.Source.Controls.Timeline;
using PaintCraft.Services;
using System.Xml.Linq;

namespace PaintCraft.Screens.Paint
{
    public abstract class ResourcePartViewModel : ClassPropertyChanged, ITimelineItemPart
    {
        int time;
        Position position = Position.RelativeToPlayer;

        public int Time
        {
            get => time;
            set
            {
                time = value;
                OnPropertyChanged();
            }
        }

        public Position Position
        {
            get => position;
            set
            {
                position = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Defaults to the raw Duration; subclasses can override it to report a different length.
        /// </summary>
        public virtual int NormalizedDuration => Duration;

        public virtual string Color => "A9A9A9";

        public abstract int Duration { get; }

        public abstract bool Error { get; }

        public abstract XElement ToXml();
    }
}
