/*
 * Provides the toolbar for a frame selection, with delete, clone, move and preview commands acting
 * on the parent's selected frames. Each command's enabled state comes from a predicate that reads
 * the parent's current selection. Clone and move open the same dialog and differ only by its
 * boolean flag.
 */
using System;
using System.Linq;
using PaintCraft.Source.Screens;
using PaintCraft.Source.Screens.Paint.Dialogs;
using PaintCraft.StaticExtensions;

namespace PaintCraft.Screens.Paint
{
    public class FrameSelectionToolbarViewModel : SelectedToolViewModel
    {
        DynamicToolsViewModel parent;

        public FrameSelectionToolbarViewModel(IDialogOwner owner, DynamicToolsViewModel parent) : base(owner)
        {
            this.parent = parent;
            Commands.Add(new VisualCommand(OnDeleteFrames, CanDeleteFrames) { Image = "DeleteFrame.png" });
            Commands.Add(new VisualCommand(OnCloneFrames, IsConsecutive) { Image = "AddFrame.png" });
            Commands.Add(new VisualCommand(OnMoveFrames, IsConsecutive) { Image = "MoveFrame.png" });
            Commands.Add(new VisualCommand(OnPreviewFrames, IsConsecutive) { Image = "PreviewFrame.png" });

            View = new FrameSelectionToolbar() { BindingContext = this };
        }

        /// <summary>
        /// Must be called whenever the selection changes, so each command re-runs its predicate and
        /// the toolbar's enabled states stay current.
        /// </summary>
        internal void SelectionChanged()
        {
            Commands.ForEach(c => c.RaiseCanExecute());
        }

        void OnDeleteFrames()
        {
            parent.DeleteSelection();
        }
        bool CanDeleteFrames()
        {
            // Needs at least one frame selected but not every frame, so deleting never removes all
            // frames; with 3 frames and 3 selected, delete is disabled.
            return parent.SelectedFrames.Any() && parent.SelectedFrames.Count < parent.Frames.Count;
        }

        void OnMoveFrames()
        {
            Owner.SelectedDialog = new MoveToDialogViewModel(parent, false);
        }
        void OnCloneFrames()
        {
            Owner.SelectedDialog = new MoveToDialogViewModel(parent, true);
        }

        void OnPreviewFrames()
        {
            parent.Preview(true);
        }
        bool IsConsecutive()
        {
            // Maps each selected frame to its position in the parent's frame list, and sorting
            // lets gaps be found by comparing neighbours.
            int[] list = parent.SelectedFrames.OfType<DynamicToolsViewModel.FrameItemViewModel>().Select(i => parent.Frames.IndexOf(i)).ToArray();
            Array.Sort(list);
            // An empty or single-frame selection skips the loop and counts as consecutive; indices
            // {4,2,3} sort to {2,3,4} and pass, while {1,3} fails.
            for (int i = 1; i < list.Length; i++)
            {
                if (list[i] - list[i - 1] != 1)
                {
                    return false;
                }
            }

            return true;
        }

    }

}
