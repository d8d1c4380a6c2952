/*
 * Wraps one animation step as an editable list row. The constructor copies the step's animation,
 * start time, position and transformations, and the setters raise notifications for the one-line
 * DisplayName. GetPart writes the values back into the same step object. Duration and
 * AnimationDisplay derive a length from the animation text and the translation count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PaintCraft.Services;
using PaintCraft.Source.Screens.Paint.Documents.Animation;

namespace PaintCraft.Screens.Paint
{
    public class AnimationResourcePartDialogViewModel : ClassPropertyChanged
    {
        public List<AnimationTransformation> Transformations { get; } = new List<AnimationTransformation>();

        /// <summary>
        /// The step this row edits; GetPart returns this same instance.
        /// </summary>
        private readonly AnimationResourcePartViewModel part;
        private string animation;
        private int time;
        private Position position;

        public AnimationResourcePartDialogViewModel(AnimationResourcePartViewModel part)
        {
            this.part = part;

            Animation = part.Animation;
            Time = part.Time;
            Position = part.Position;
            // Copies the step's transformation list, so edits to Transformations reach the step
            // only when GetPart is called.
            Transformations = part.Transformations.ToList();
        }

        /// <summary>
        /// A new row wraps a fresh step, so its values start from that step's defaults.
        /// </summary>
        public AnimationResourcePartDialogViewModel() : this(new AnimationResourcePartViewModel())
        {
        }

        public AnimationResourcePartViewModel Part => part;

        public string AnimationDisplay
        {
            get
            {
                if (string.IsNullOrEmpty(Animation))
                    return "empty";

                List<string> indexes = Animation.Split(',').ToList();

                // Length is the larger of the frame count (a range counts its frames) and the
                // translation count, at 250 ms per frame; for example 6 frames give
                // "(1.5 s) | 6f (a,b,c+)".
                var count = Duration / 250;
                // Entries are shown as written, so a range entry appears unexpanded.
                var displayIndexes = string.Join(",", indexes.GetRange(0, Math.Min(3, indexes.Count)));
                return $"({(count * 250 / 1000d)} s) | {count}f ({displayIndexes}{(indexes.Count > 3 ? "+" : "")})";
            }
        }

        public int Duration
        {
            get
            {
                if (string.IsNullOrEmpty(Animation))
                    return 0;

                List<string> indexes = Animation.Split(',').ToList();

                // Only the first translation transformation counts, and an empty animation gives 0
                // even when translations exist. When the text doesn't parse as a line, each comma
                // entry is one frame: two entries with four translations give 4 × 250 = 1000 ms.
                int transformations = Transformations.OfType<AnimationTranslationTransformation>().FirstOrDefault()?.Translations?.Count ?? 0;
                var count = Math.Max(AnimationLine.TryParse(Animation, out var line) ? line.Frames.Count : indexes.Count, transformations);
                return count * 250;
            }
        }

        public string Animation
        {
            get => animation;
            set
            {
                animation = value;
                OnPropertyChanged(nameof(Animation));
                OnPropertyChanged(nameof(DisplayName));
            }
        }

        /// <summary>
        /// Only minutes, seconds and milliseconds are shown: 61,500 ms reads 01:01:500, and whole
        /// hours are dropped.
        /// </summary>
        public string TimeDisplay => TimeSpan.FromMilliseconds(time).ToString(@"mm\:ss\:fff");

        public int Time
        {
            get => time;
            set
            {
                time = value;
                OnPropertyChanged(nameof(Time));
                OnPropertyChanged(nameof(DisplayName));
            }
        }

        public Position Position
        {
            get => position;
            set
            {
                position = value;
                OnPropertyChanged(nameof(Position));
                OnPropertyChanged(nameof(DisplayName));
            }
        }

        /// <summary>
        /// Each setter above also raises DisplayName, because the label reads all three values.
        /// </summary>
        public string DisplayName => $"{TimeDisplay} {AnimationDisplay} | {Position.ToCraftFormat()}";

        /// <summary>
        /// Called from the resource dialog's OK handler; until then the step keeps its earlier
        /// values.
        /// </summary>
        public AnimationResourcePartViewModel GetPart()
        {
            part.Animation = Animation;
            part.Time = Time;
            part.Position = Position;
            part.Transformations = Transformations;

            return part;
        }
    }
}
