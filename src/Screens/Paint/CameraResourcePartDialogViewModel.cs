/*
 * Wraps a CameraResourcePartViewModel so its camera settings can be edited with change
 * notification. The constructor copies ease, ease mode, rotation and duration from the part. The
 * Command property builds a camera set command string from the current values. GetPart writes the
 * edited values back onto the wrapped part. The parameterless constructor wraps a fresh part.
 */
namespace PaintCraft.Screens.Paint
{
    using PaintCraft.Services;
    using SkiaSharp;
    using Xamarin.Forms;

    public class CameraResourcePartDialogViewModel : CommandResourcePartDialogViewModel
    {
        private Position rotation;
        private int easeMode;
        private int duration;
        private string ease;

        public CameraResourcePartDialogViewModel(CameraResourcePartViewModel part) : base(part)
        {
            // The part is read directly, so a null part throws here.
            Ease = part.Ease;
            EaseMode = part.EaseMode;
            Rotation = part.Rotation;
            Duration = part.Duration;
        }

        public CameraResourcePartDialogViewModel() : this(new CameraResourcePartViewModel()) { }

        public new CameraResourcePartViewModel Part => (CameraResourcePartViewModel)base.Part;

        public override string AnimationDisplay
        {
            get
            {
                // For example, Ease "linear", EaseMode 1 and Duration 2 give "in_out.linear (2s)".
                if (HasAnimation)
                    return $"{EaseModeDisplay}.{Ease} ({Duration}s)";
                else
                    return string.Empty;
            }
        }

        public string Ease
        {
            get
            {
                return ease;
            }
            set
            {
                ease = value;
                OnPropertyChanged();
            }
        }

        public int EaseMode
        {
            get
            {
                return easeMode;
            }
            set
            {
                easeMode = value;
                OnPropertyChanged();
            }
        }

        public string EaseModeDisplay
        {
            get
            {
                // Mode 0 maps to "in" and 1 maps to "in_out", as the game names them. Any other
                // value, including out-of-range ones, maps to "out".
                return easeMode switch
                {
                    0 => "in",
                    1 => "in_out",
                    _ => "out"
                };
            }
        }

        public int Duration
        {
            get
            {
                return duration;
            }
            set
            {
                duration = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(DisplayName));
            }
        }

        public Position Rotation
        {
            get
            {
                return rotation;
            }
            set
            {
                rotation = value;
                OnPropertyChanged();
                // Rotation appears in DisplayName, so the label must be refreshed as well.
                OnPropertyChanged(nameof(DisplayName));
            }
        }

        /// <summary>
        /// Any value other than exactly "default" counts as animated, including null.
        /// </summary>
        public bool HasAnimation => Ease != "default";

        /// <summary>
        /// Only X and Y of the rotation are shown.
        /// </summary>
        public override string DisplayName => $"{base.DisplayName} | {Position.ToCraftFormat()} | {Rotation.X} {Rotation.Y}";

        public override string Command => new CameraSetCommand()
        {
            Ease = HasAnimation ? Ease : null,
            EaseDuration = Duration,
            EaseMode = EaseModeDisplay,
            Position = Position,
            Rotation = Rotation
        }.ToCraftFormat();

        public override CommandResourcePartViewModel GetPart()
        {
            // The base values are written first, then the camera fields. Duration is stored into
            // DurationValue, while construction reads it from part.Duration.
            var result = base.GetPart();
            Part.Position = Position;
            Part.Rotation = Rotation;
            Part.DurationValue = Duration;
            Part.Ease = Ease;
            Part.EaseMode = EaseMode;
            return result;
        }
    }
}
