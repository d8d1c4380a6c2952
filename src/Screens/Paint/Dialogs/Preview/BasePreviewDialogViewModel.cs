/*
 * Base view model for frame preview dialogs. It stores the frames and, when autoStart is set, asks
 * its BasePreviewDialog view to play the frames' bitmaps. Start stops any running playback first.
 * The OK command stops the view before the base command runs.
 */
using SkiaSharp;
using System.Collections.Generic;
using System.Linq;
using PaintCraft.Resources;
using PaintCraft.Source.Screens.Paint.Dialogs;

namespace PaintCraft.Screens.Paint.Dialogs.Preview
{
    public class BasePreviewDialogViewModel : DialogViewModel
    {
        private readonly bool autoStart;
        private List<DynamicToolsViewModel.FrameItemViewModel> frames;

        public BasePreviewDialogViewModel(IDialogOwner owner) : this(owner, Strings.Preview, true)
        { }

        public BasePreviewDialogViewModel(IDialogOwner owner, string title, bool autoStart) : base(owner, title)
        {
            this.autoStart = autoStart;
        }

        /// <summary>
        /// Hides the base View with a typed cast, so a view that is not a BasePreviewDialog makes
        /// the getter throw InvalidCastException.
        /// </summary>
        public new BasePreviewDialog View
        {
            get { return (BasePreviewDialog)base.View; }
            protected set { base.View = value; }
        }

        protected virtual void Start(List<DynamicToolsViewModel.FrameItemViewModel> frames)
        {
            // Without a view nothing happens, and the frames are not stored either.
            if (this.View == null)
            {
                return;
            }

            if (this.View.IsStarted)
            {
                this.View.Stop();
            }

            this.frames = frames;

            // This returns when autoStart is off or when there are no frames (null or empty). In
            // both cases the frames stay stored, but no playback begins.
            if (!this.autoStart || this.autoStart && (frames == null || !frames.Any()))
            {
                return;
            }

            this.View.Start(frames.Select((DynamicToolsViewModel.FrameItemViewModel f) => f.Image.Bitmap).ToList());
        }

        protected override void OnOkCommand()
        {
            this.View.Stop();
            base.OnOkCommand();
        }
    }
}
