using PaintCraft.Resources;
using PaintCraft.Screens.Paint.Documents;
using SkiaSharp;
using System.Collections.Generic;
using System.Linq;

namespace PaintCraft.Screens.Paint.Dialogs.Preview
{
    public class PreviewDialogViewModel : BasePreviewDialogViewModel
    {
        public PreviewDialogViewModel(PaintCraft.Source.Screens.Paint.Dialogs.IDialogOwner owner, bool onlySelection) : base(owner)
        {
            // In the onlySelection case, OfType keeps only frame items from the selection. The
            // other case takes every frame of the selected document.
            var frames = onlySelection ? 
                this.Controller
                    .SelectedDocument
                    .DynamicTools
                    .SelectedFrames
                    .OfType<DynamicToolsViewModel.FrameItemViewModel>()
                    .ToList() :
                this.Controller
                    .SelectedDocument
                    .DynamicTools
                    .Frames
                    .ToList();

            this.Initialize(frames);
        }

        public PreviewDialogViewModel(PaintViewModel owner, List<DynamicToolsViewModel.FrameItemViewModel> frames) 
            : this(owner, frames, Strings.Preview, true)
        { }

        public PreviewDialogViewModel(PaintCraft.Source.Screens.Paint.Dialogs.IDialogOwner owner, List<DynamicToolsViewModel.FrameItemViewModel> frames, string title, bool autoStart) : base(owner, title, autoStart)
        {
            // A null list becomes an empty one, so the dialog opens but Start does not begin
            // playback.
            this.Initialize(frames ?? new List<DynamicToolsViewModel.FrameItemViewModel>());
        }

        /// <summary>
        /// Document is null when the selected document is not a GifDocumentViewModel.
        /// </summary>
        public GifDocumentViewModel Document => this.Controller.SelectedDocument as GifDocumentViewModel;

        /// <summary>
        /// Initialize must assign the view before calling Start, because Start does nothing without
        /// a view.
        /// </summary>
        private void Initialize(List<DynamicToolsViewModel.FrameItemViewModel> frames)
        {
            this.IsCancelVisible = false;

            this.View = new PreviewDialog() { BindingContext = this };

            this.Start(frames);
        }
    }
}
