/*
 * Backs a dialog that moves or clones the frames selected in the frame tools. Its flags and
 * numeric fields are bound to the view. On OK, OnOkCommand turns the chosen option into one signed
 * distance, clamped to the frame list's bounds, and passes it to CloneSelection or MoveSelection.
 * Start, End, Up and Down are tested in that order, and any other state uses ToIndex.
 */
using System;
using System.Linq;
using PaintCraft.Resources;
using PaintCraft.Screens.Paint.Documents;
using Xamarin.Forms;

namespace PaintCraft.Screens.Paint
{
    public class MoveToDialogViewModel : DialogViewModel
    {
        private const int MinSize = 1;
        private readonly DynamicToolsViewModel frameTools;
        /// <summary>
        /// Picks the dialog title and the clone or move arithmetic in OnOkCommand, and cannot
        /// change after construction.
        /// </summary>
        private readonly bool clone;
        private bool start;
        private bool end;
        private bool up;
        private bool down;
        private bool to;
        private int upDistance;
        private int downDistance;
        private int toIndex;

        public MoveToDialogViewModel(DynamicToolsViewModel frameTools, bool clone) : base(frameTools.Owner, clone ? Strings.FramesClone : Strings.FramesMove)
        {
            this.frameTools = frameTools;
            this.clone = clone;
            // Defaults are set before the view is created and bound, so the dialog first shows
            // them.
            Initialize();
            View = new MoveToDialog
            {
                BindingContext = this
            };
        }

        public bool Start
        {
            get => start;
            set
            {
                start = value;
                OnPropertyChanged("Start");
            }
        }

        public bool End
        {
            get => end;
            set
            {
                end = value;
                OnPropertyChanged("End");
            }
        }

        public bool Up
        {
            get => up;
            set
            {
                up = value;
                OnPropertyChanged("Up");
            }
        }

        public bool Down
        {
            get => down;
            set
            {
                down = value;
                OnPropertyChanged("Down");
            }
        }

        public bool To
        {
            get => to;
            set
            {
                to = value;
                OnPropertyChanged("To");
            }
        }

        public int UpDistance
        {
            get => upDistance;
            set
            {
                upDistance = value;
                OnPropertyChanged("UpDistance");
            }
        }

        public int DownDistance
        {
            get => downDistance;
            set
            {
                downDistance = value;
                OnPropertyChanged("DownDistance");
            }
        }

        public int ToIndex
        {
            get => toIndex;
            set
            {
                toIndex = value;
                OnPropertyChanged("ToIndex");
            }
        }

        /// <summary>
        /// Null when the selected document is not an ImageDocumentViewModel, since the cast uses
        /// as.
        /// </summary>
        public ImageDocumentViewModel Document => Controller.SelectedDocument as ImageDocumentViewModel;

        public bool IsClone => clone;

        protected override void OnOkCommand()
        {
            // Sorting by list position makes items.First() and items.Last() the outermost selected
            // frames, whatever order they were selected in. At least one frame must be selected,
            // because First throws on an empty list.
            var items = frameTools.SelectedFrames.OfType<DynamicToolsViewModel.FrameItemViewModel>().OrderBy(s => frameTools.Frames.IndexOf(s)).ToList();
            var firstIndex = Index(items.First());
            var lastIndex = Index(items.Last());
            // When moving, the bounds keep the whole block inside the list. For example, with 10
            // frames and frames 2 to 4 selected, the distance is limited to -2 through 5.
            var minDistance = clone ? 0 : -firstIndex;
            var maxDistance = clone ? frameTools.Frames.Count : frameTools.Frames.Count - lastIndex - 1;
            int distance;
            if (Start)
            {
                distance = minDistance;
            }
            else if (End)
            {
                distance = maxDistance;
            }
            else if (Up)
            {
                // A move with UpDistance 7 in that example is capped to 5. A clone adds lastIndex
                // first.
                distance = UpDistance;
                distance += clone ? lastIndex : 0;
                distance = Math.Min(distance, maxDistance);
            }
            else if (Down)
            {
                // Down is a negative distance. Moving frames 2 to 4 down by 5 gives -5, which is
                // raised to -2.
                distance = -DownDistance;
                distance += clone ? firstIndex + 1 : 0;
                distance = Math.Max(distance, minDistance);
            }
            else
            {
                // ToIndex is 1-based, so ToIndex 1 targets position 0.
                var index = ToIndex - 1;
                if (clone)
                {
                    // A clone target strictly inside the selected span does nothing, and the
                    // dialog's OK is ignored.
                    if (index > firstIndex && index < lastIndex)
                    {
                        return;
                    }

                    distance = Math.Max(Math.Min(index, maxDistance), minDistance);
                }
                else
                {
                    // Moving frames 2 to 4 with ToIndex 1 gives index 0, so the distance is -(2 -
                    // 0) = -2.
                    if (index > firstIndex)
                    {
                        distance = index - firstIndex;
                        distance += clone ? Index(items.Last()) : 0;
                        distance = Math.Min(distance, maxDistance);
                    }
                    else
                    {
                        distance = -(firstIndex - index);
                        distance = Math.Max(distance, minDistance);
                    }
                }
            }

            if (clone)
            {
                frameTools.CloneSelection(distance);
            }
            else
            {
                frameTools.MoveSelection(distance);
            }
        }

        private int Index(DynamicToolsViewModel.FrameItemViewModel item) => frameTools.Frames.IndexOf(item);

        private void Initialize()
        {
            // A move starts on Start and a clone starts on Up. Every numeric field starts at 1.
            Start = !clone;
            Up = clone;
            UpDistance = 1;
            DownDistance = 1;
            ToIndex = 1;
        }
    }
}
