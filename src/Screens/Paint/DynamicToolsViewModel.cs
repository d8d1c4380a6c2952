using PaintCraft.Controls;
using PaintCraft.Resources;
using PaintCraft.Screens.Paint.Dialogs.Preview;
using PaintCraft.Source.Screens.Paint.Dialogs;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace PaintCraft.Screens.Paint
{
    /// <summary>
    /// The frames of a document and the tools that act on them: the frames bar (View), the frame
    /// selection bar and the Preview, Clone and Delete commands of the main bar. The canvas shows
    /// the active frame, and its edits are copied back into that frame.
    /// </summary>
    public class DynamicToolsViewModel : ClassPropertyChanged
    {
        private readonly PaintViewModel editor;
        private readonly FrameSelectionToolbarViewModel selectionToolbar;
        private FrameItemViewModel activeFrame;

        public DynamicToolsViewModel(PaintViewModel editor)
        {
            this.editor = editor;

            CleanSelectionCommand = new DelegateCommand(() => SelectedFrames.Clear());
            PreviewCommand = new VisualCommand(() => Preview(false)) { Image = "PreviewFrame.png", AccesibilityMessage = Strings.Preview };
            CloneCommand = new VisualCommand(OnClone, () => SelectedFrames.Any()) { Image = "AddFrame.png", AccesibilityMessage = Strings.Clone };
            DeleteCommand = new VisualCommand(DeleteSelection, CanDelete) { Image = "DeleteFrame.png", AccesibilityMessage = Strings.Delete };

            selectionToolbar = new FrameSelectionToolbarViewModel(editor, this);

            Frames.CollectionChanged += OnFramesChanged;
            SelectedFrames.CollectionChanged += OnSelectedFramesChanged;

            View = new DynamicToolsView { BindingContext = this };
        }

        public IDialogOwner Owner => editor;

        public ObservableCollection<FrameItemViewModel> Frames { get; } = new ObservableCollection<FrameItemViewModel>();

        /// <summary>
        /// Objects, as the frames bar's SelectedItems holds them; readers filter with OfType. The
        /// order is the order of selection, not of the frames.
        /// </summary>
        public ObservableCollection<object> SelectedFrames { get; } = new ObservableCollection<object>();

        /// <summary>
        /// The frame shown on the canvas; setting a frame puts its bitmap on the canvas. Null
        /// (a document without frames) leaves the canvas alone.
        /// </summary>
        public FrameItemViewModel ActiveFrame
        {
            get => activeFrame;
            set
            {
                activeFrame = value;
                if (activeFrame != null)
                {
                    editor.Request(new SetBitmapRequest { Bitmap = activeFrame.Image.Bitmap });
                }
                OnPropertyChanged(nameof(ActiveFrame));
            }
        }

        public DelegateCommand CleanSelectionCommand { get; }

        public VisualCommand PreviewCommand { get; }

        public VisualCommand CloneCommand { get; }

        public VisualCommand DeleteCommand { get; }

        /// <summary>
        /// The frames bar, shown by BubblePaint while the editor's ShowDynamicBar is set.
        /// </summary>
        public ContentView View { get; }

        /// <summary>
        /// Copies the canvas bitmap into the active frame, so its thumbnail and the saved file
        /// hold the edit. Documents without frames have no active frame, and nothing happens.
        /// </summary>
        public void BitmapModified()
        {
            if (ActiveFrame == null)
            {
                return;
            }

            ActiveFrame.Image = new SKBitmapImageSource { Bitmap = editor.GetBitmap().Copy() };
        }

        /// <summary>
        /// Removes the selected frames unless none would remain. When the active frame goes, the
        /// first remaining frame after it becomes active (the last frame when none follows); the
        /// active frame is then the selection.
        /// </summary>
        public void DeleteSelection()
        {
            if (!CanDelete())
            {
                return;
            }

            var items = SortedSelection();
            var activeIndex = Frames.IndexOf(ActiveFrame);
            // Frames removed before the active one shift it down by one each.
            var removedBefore = items.Count(f => Frames.IndexOf(f) < activeIndex);

            SelectedFrames.Clear();
            items.ForEach(f => Frames.Remove(f));

            if (!Frames.Contains(ActiveFrame))
            {
                ActiveFrame = Frames[Math.Max(0, Math.Min(activeIndex - removedBefore, Frames.Count - 1))];
            }

            SelectedFrames.Add(ActiveFrame);
        }

        /// <summary>
        /// Inserts copies of the selected frames, in frame order, starting at insertIndex (0 to
        /// Frames.Count, an index in the list before the copies go in). The copies become the
        /// selection and the first copy the active frame.
        /// </summary>
        public void CloneSelection(int insertIndex)
        {
            var items = SortedSelection();
            if (!items.Any())
            {
                return;
            }

            var clones = items.Select(f => new FrameItemViewModel(f.Image.Bitmap.Copy())).ToList();
            for (int i = 0; i < clones.Count; i++)
            {
                Frames.Insert(insertIndex + i, clones[i]);
            }

            SelectedFrames.Clear();
            clones.ForEach(c => SelectedFrames.Add(c));
            ActiveFrame = clones.First();
        }

        /// <summary>
        /// Moves every selected frame by shift places (negative towards the start). The caller
        /// keeps the block inside the list: with selection 3..5 of 10 frames, shift runs from -3
        /// to 4. Selection and active frame are kept.
        /// </summary>
        public void MoveSelection(int shift)
        {
            var items = SortedSelection();
            // Moving towards the end starts with the last frame, and towards the start with the
            // first, so no frame is moved past another selected one.
            if (shift > 0)
            {
                items.Reverse();
            }

            items.ForEach(f =>
            {
                var index = Frames.IndexOf(f);
                Frames.Move(index, index + shift);
            });
        }

        /// <summary>
        /// Opens the preview dialog, playing all frames or only the selected ones.
        /// </summary>
        public void Preview(bool onlySelection)
        {
            Owner.SelectedDialog = new PreviewDialogViewModel(Owner, onlySelection);
        }

        /// <summary>
        /// The main bar's clone puts the copies right after the last selected frame.
        /// </summary>
        private void OnClone()
        {
            var items = SortedSelection();
            if (items.Any())
            {
                CloneSelection(Frames.IndexOf(items.Last()) + 1);
            }
        }

        private List<FrameItemViewModel> SortedSelection()
        {
            return SelectedFrames.OfType<FrameItemViewModel>().OrderBy(f => Frames.IndexOf(f)).ToList();
        }

        /// <summary>
        /// Deleting needs a selection and at least one frame left over.
        /// </summary>
        private bool CanDelete()
        {
            return SelectedFrames.Any() && SelectedFrames.Count < Frames.Count;
        }

        private void OnFramesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            InvalidateCommands();
        }

        /// <summary>
        /// The frame selection bar is the editor's selection bar while frames are selected; it is
        /// taken away only if it is still this one.
        /// </summary>
        private void OnSelectedFramesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (SelectedFrames.Any())
            {
                if (editor.SelectionBar != selectionToolbar)
                {
                    editor.SelectionBar = selectionToolbar;
                }
            }
            else if (editor.SelectionBar == selectionToolbar)
            {
                editor.SelectionBar = null;
            }

            InvalidateCommands();
        }

        private void InvalidateCommands()
        {
            selectionToolbar.SelectionChanged();
            CloneCommand.RaiseCanExecute();
            DeleteCommand.RaiseCanExecute();
        }

        /// <summary>
        /// One frame: its bitmap, as an image source the frames bar and the previews show.
        /// </summary>
        public class FrameItemViewModel : ClassPropertyChanged
        {
            private SKBitmapImageSource image;

            public FrameItemViewModel(SKBitmap bitmap) : this(bitmap, 0)
            {
            }

            /// <summary>
            /// The bitmap is kept, not copied.
            /// </summary>
            public FrameItemViewModel(SKBitmap bitmap, int index)
            {
                image = new SKBitmapImageSource { Bitmap = bitmap };
                Index = index;
            }

            /// <summary>
            /// Position of the frame in the file it was read from; frames made in the editor have
            /// 0.
            /// </summary>
            public int Index { get; }

            /// <summary>
            /// Replaced, not changed, when the frame is edited, so bound images load the new
            /// bitmap.
            /// </summary>
            public SKBitmapImageSource Image
            {
                get => image;
                set
                {
                    image = value;
                    OnPropertyChanged(nameof(Image));
                }
            }
        }
    }
}
