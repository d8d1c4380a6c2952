/*
 * Manages a dialog listing camera command parts and lets the user edit, test and add them. The
 * edit button opens a CameraSelectorDialogViewModel for the active part. When that dialog closes
 * with Ok, its position, rotation, ease, ease mode and duration are copied into every selected
 * camera part. New parts are timed to follow the active part and can copy its settings.
 */
namespace PaintCraft.Screens.Paint
{
    using PaintCraft.Services;
    using PaintCraft.StaticExtensions;
    using SkiaSharp;
    using SkiaSharp.Views.Forms;
    using System.Linq;
    using Xamarin.Forms;

    public class CameraResourceDialogViewModel : BaseCommandResourceDialogViewModel
    {
        public CameraResourceDialogViewModel(PaintViewModel owner) : this(null, owner) { }

        public CameraResourceDialogViewModel(CommandResourceViewModel part, PaintViewModel owner)
            : base(part, owner, PaintCraft.Resources.Strings.CameraTitle)
        {
            View = new CameraResourceDialog { BindingContext = this };
        }

        public override void OnDialogClosed(DialogViewModel sender)
        {
            // Only an Ok result from the camera selector is applied; any other dialog or result
            // goes straight to the base handling.
            if (sender.Result == DialogResult.Ok && sender is CameraSelectorDialogViewModel d)
            {
                SelectedParts.OfType<CameraResourcePartDialogViewModel>().ForEach(s => s.Position = new Position(d.X, d.Y, d.Z));
                // Rotation keeps only X and Y from the selector, and Z is always written as 0.
                SelectedParts.OfType<CameraResourcePartDialogViewModel>().ForEach(s => s.Rotation = new Position(d.RotX, d.RotY, 0));
                SelectedParts.OfType<CameraResourcePartDialogViewModel>().ForEach(s => s.Ease = d.CurrentEase);
                SelectedParts.OfType<CameraResourcePartDialogViewModel>().ForEach(s => s.EaseMode = d.CurrentEaseMode);
                SelectedParts.OfType<CameraResourcePartDialogViewModel>().ForEach(s => s.Duration = d.Duration);
            }
            base.OnDialogClosed(sender);
        }

        protected override void InitializeToolbar()
        {
            base.InitializeToolbar();
            // The base toolbar must be built first, because inserting at index 2 needs at least
            // two existing entries.
            Toolbar.Insert(2, new VisualCommand(OnEditPart, HasSingleSelection) { Image = "EditAnim.png" });
            // The lambda reads ActivePart.Command when the test runs, so it sends the part's
            // current settings.
            Toolbar.Add(new OnlineTestCommand(() => ActivePart.Command, HasSingleSelection) { Image = "OnlineRunCamera.png" });
            Toolbar.Add(new OnlineTestCommand(() => new CameraClearCommand().ToCraftFormat(), () => true) { Image = "StopCamera.png" });
        }

        protected override CommandResourcePartDialogViewModel GenerateNewPartDialog(bool clone)
        {
            var newPart = new CameraResourcePartDialogViewModel();
            if (ActivePart is CameraResourcePartDialogViewModel d)
            {
                // Duration is in seconds and is scaled by 1000, while a part without animation
                // adds a fixed 250. For example, Time 1000 with animation and Duration 2 gives
                // 3000, and without animation it gives 1250.
                newPart.Time = d.Time + (d.HasAnimation ? d.Duration * 1000 : 250);
                // Without clone, only Time is derived. If the active part is not a camera part,
                // the new part keeps its defaults.
                if (clone)
                {
                    newPart.Command = d.Command;
                    newPart.Position = d.Position;
                    newPart.Rotation = d.Rotation;
                    newPart.Duration = d.Duration;
                    newPart.Ease = d.Ease;
                    newPart.EaseMode = d.EaseMode;
                }
            }
            return newPart;
        }

        protected override CommandResourcePartDialogViewModel GeneratePartDialog(CommandResourcePartViewModel p)
        {
            return new CameraResourcePartDialogViewModel(p as CameraResourcePartViewModel);
        }

        private void OnEditPart()
        {
            // Setting SelectedDialog shows the selector, and its closing returns through
            // OnDialogClosed.
            SelectedDialog = new CameraSelectorDialogViewModel(this, ActivePart as CameraResourcePartDialogViewModel);
        }
    }
}
