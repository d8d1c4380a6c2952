/*
 * Edits one camera animation part: the constructor copies position, rotation, duration, ease name
 * and ease mode from the part into bindable properties, and the Command property turns the current
 * values back into a camera-set command string. The ease choice is a list of CameraType items;
 * marking one active calls back into the dialog to set HasCamera, and CurrentEase reads the first
 * active item. The ease mode is kept as three booleans that CurrentEaseMode and EaseModeDisplay
 * map to 0/1/2 and "in"/"in_out"/"out". The test and stop commands send the built command or a
 * camera-clear command.
 */
using PaintCraft.Resources;
using PaintCraft.Screens.Paint.Documents;
using PaintCraft.Services;
using PaintCraft.Services.Craft.Paint.ConsoleCommands;
using PaintCraft.StaticExtensions;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Compression;
using System.Linq;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace PaintCraft.Screens.Paint
{
    public class CameraSelectorDialogViewModel : DialogViewModel
    {
        private string command;
        /// <summary>
        /// Camera position and rotation; rotation has no Z, which Command fixes at 0.
        /// </summary>
        private int x, y, z, rotX, rotY;
        private int duration = 1;
        /// <summary>
        /// Ease mode flags; isIn starts true, so a fresh dialog reports mode 0 ("in").
        /// </summary>
        private bool isIn = true, isOut, isInOut;
        private bool hasCamera;

        public CameraSelectorDialogViewModel(CameraResourceDialogViewModel owner, CameraResourcePartDialogViewModel part) : base(owner, Strings.AnimationCommandTitle)
        {
            this.command = part.Command;
            this.AllCameras = this.GetAllCameras();
            this.DurationCommand = new Command<string>(this.OnDuration);
            this.PositionCommand = new GetLocationCommand(this.OnPosition);
            this.TestCommand = new OnlineTestCommand(() => this.Command);
            // The stop command builds a camera-clear command, independent of this dialog's values.
            this.StopCameraCommand = new OnlineTestCommand(() => new CameraClearCommand().ToCraftFormat(), () => true);

            this.X = part.Position.X;
            this.Y = part.Position.Y;
            this.Z = part.Position.Z;
            this.RotX = part.Rotation.X;
            this.RotY = part.Rotation.Y;
            this.Duration = part.Duration;
            // Looks up the part's ease by display name and falls back to the "default" entry when
            // none matches; activating it sets HasCamera through OnModeChanged.
            CameraType selected = this.AllCameras.Where(c => c.DisplayName == part.Ease).FirstOrDefault()
                ??
                this.AllCameras.Where(c => c.DisplayName == "default").FirstOrDefault();
            selected.Active = true;

            // Maps the stored mode 0, 1 or 2 onto the three flags; any other value leaves all
            // three false, which CurrentEaseMode reads as 2.
            this.IsIn = part.EaseMode == 0;
            this.IsInOut = part.EaseMode == 1;
            this.IsOut = part.EaseMode == 2;

            this.View = new CameraSelectorDialog { BindingContext = this };
        }

        public List<CameraType> AllCameras { get; }
        public int X { get => this.x; set { this.x = value; this.OnPropertyChanged(nameof(X)); } }
        public int Y { get => this.y; set { this.y = value; this.OnPropertyChanged(nameof(Y)); } }
        public int Z { get => this.z; set { this.z = value; this.OnPropertyChanged(nameof(Z)); } }
        public int RotX { get => this.rotX; set { this.rotX = value; this.OnPropertyChanged(nameof(RotX)); } }
        public int RotY { get => this.rotY; set { this.rotY = value; this.OnPropertyChanged(nameof(RotY)); } }
        public int Duration { get => this.duration; set { this.duration = value; this.OnPropertyChanged(nameof(Duration)); } }
        public bool IsIn { get => this.isIn; set { this.isIn = value; this.OnPropertyChanged(nameof(IsIn)); } }
        public bool IsOut { get => this.isOut; set { this.isOut = value; this.OnPropertyChanged(nameof(IsOut)); } }
        public bool IsInOut { get => this.isInOut; set { this.isInOut = value; this.OnPropertyChanged(nameof(IsInOut)); } }
        /// <summary>
        /// Returns the first active entry in list order, so if several are active the earliest one
        /// wins.
        /// </summary>
        public string CurrentEase { get => this.AllCameras.FirstOrDefault(c => c.Active).DisplayName; }
        /// <summary>
        /// IsIn takes precedence: with IsIn false, IsInOut true gives 1 and anything else gives 2,
        /// even if IsOut is also false.
        /// </summary>
        public int CurrentEaseMode
        {
            get
            {
                if (!this.isIn)
                {
                    return this.IsInOut ? 1 : 2;
                }

                return 0;
            }
        }
        /// <summary>
        /// Uses the same precedence as CurrentEaseMode, giving the text form used in the command.
        /// </summary>
        public string EaseModeDisplay
        {
            get
            {
                if (!this.isIn)
                {
                    return this.IsInOut ? "in_out" : "out";
                }

                return "in";
            }
        }
        public ICommand ItemPressCommand { get; }
        public ICommand PositionCommand { get; }
        public ICommand TestCommand { get; }
        public ICommand StopCameraCommand { get; }
        public ICommand DurationCommand { get; }
        public bool HasCamera { get => this.hasCamera; set { this.hasCamera = value; this.OnPropertyChanged(nameof(HasCamera)); } }

        /// <summary>
        /// Rebuilt from the current values on every read, and the test command reads it each time
        /// it runs; the "default" ease is sent as a null ease.
        /// </summary>
        public string Command
        {
            get
            {
                CameraSetCommand camera = new CameraSetCommand
                {
                    Ease = this.CurrentEase == "default" ? null : this.CurrentEase,
                    EaseDuration = this.Duration,
                    EaseMode = this.EaseModeDisplay,
                    Position = new Position(this.X, this.Y, this.Z),
                    Rotation = new Position(this.RotX, this.RotY, 0)
                };

                return camera.ToCraftFormat();
            }
        }

        private List<CameraType> GetAllCameras()
        {
            // Ease names in display order; all start inactive, and "default" is the fallback
            // choice in the constructor.
            return new List<string>
            {
                "default",
                "sine",
                "cubic",
                "quint",
                "circ",
                "elastic",
                "quad",
                "quart",
                "expo",
                "back",
                "bounce"
            }
            .Select(t => new CameraType(t, false, this))
            .ToList();
        }

        /// <summary>
        /// Any argument other than "Down" counts as up. Down stops at 0: from 3 it goes to 2, and
        /// from 0 it stays 0.
        /// </summary>
        private void OnDuration(string sender)
        {
            if (sender == "Down")
            {
                this.Duration = this.duration > 0 ? --this.duration : 0;
            }
            else
            {
                this.Duration = ++this.duration;
            }
        }

        /// <summary>
        /// A null location result leaves the coordinates unchanged; rotation is never touched here.
        /// </summary>
        private void OnPosition(Position position)
        {
            if (position != null)
            {
                this.X = position.X;
                this.Y = position.Y;
                this.Z = position.Z;
            }
        }

        private void OnModeChanged(string mode)
        {
            // Any ease other than "default" counts as having a camera ease.
            this.HasCamera = mode != "default";
        }

        /// <summary>
        /// One selectable ease entry; it keeps a reference to its dialog so that activation can be
        /// reported back.
        /// </summary>
        public class CameraType : ClassPropertyChanged
        {
            private readonly CameraSelectorDialogViewModel parent;

            private bool active;

            public CameraType(string display, bool active, CameraSelectorDialogViewModel parent)
            {
                this.parent = parent;
                this.active = active;
                this.DisplayName = display;
            }

            public bool Active
            {
                get => this.active;
                set
                {
                    this.active = value;
                    this.OnPropertyChanged(nameof(Active));
                    // Only activation notifies the parent; clearing Active leaves HasCamera
                    // unchanged.
                    if (value)
                    {
                        this.parent.OnModeChanged(this.DisplayName);
                    }
                }
            }
            public string DisplayName { get; set; }
        }
    }
}
