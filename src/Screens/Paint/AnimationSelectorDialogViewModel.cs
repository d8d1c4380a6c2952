/*
 * Lets the user edit an animation's frame sequence as comma-separated frame numbers while
 * previewing it. The constructor copies the part's sequence, loads every frame from the owner's
 * part, builds the view bound to this model and starts a preview. Each change to the text reparses
 * it and restarts the preview, and OK writes the text back to the part.
 */
using PaintCraft.Resources;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;
using PaintCraft.Screens.Paint.Dialogs.Preview;
using static PaintCraft.Screens.Paint.DynamicToolsViewModel;


namespace PaintCraft.Screens.Paint
{
    public class AnimationSelectorDialogViewModel : BasePreviewDialogViewModel
    {
        private string animation;
        private double cursorPosition;
        private AnimationResourcePartDialogViewModel part;

        public AnimationSelectorDialogViewModel(AnimationResourceDialogViewModel owner, AnimationResourcePartDialogViewModel part) : base(owner, Strings.AnimationTitle, true)
        {
            this.part = part;
            // This is a working copy; the part is only written in OnOkCommand.
            this.animation = part.Animation;

            AllFrames = owner.Part.GetAllFrames();
            ItemPressCommand = new Command<DynamicToolsViewModel.FrameItemViewModel>(OnItemPress);

            Initialize();
        }

        public List<FrameItemViewModel> AllFrames { get; }

        public string Animation
        {
            get { return animation; }
            set
            {
                animation = value;
                OnPropertyChanged(nameof(Animation));
                // Every edit, including those made by the item command, reparses the text and
                // restarts the preview.
                OnAnimationChanged();
            }
        }

        public double CursorPosition
        {
            get { return cursorPosition; }
            set
            {
                cursorPosition = value;
                OnPropertyChanged(nameof(CursorPosition));
            }
        }

        public ICommand ItemPressCommand { get; }

        protected void Initialize()
        {
            View = new Screens.Paint.AnimationSelectorDialog()
            {
                BindingContext = this
            };

            OnAnimationChanged();
        }

        protected override void OnOkCommand()
        {
            part.Animation = animation;
            base.OnOkCommand();
        }

        private void OnItemPress(FrameItemViewModel item)
        {
            // Frame numbers are one-based, so pressing the third frame yields "3"; an item not in
            // the list gives 0.
            var index = AllFrames.IndexOf(item) + 1;
            var str = String.Format("{0}", index);
            if (string.IsNullOrEmpty(Animation))
            {
                Animation = str;
                return;
            }
            // A nonzero cursor means insert at the cursor, while a cursor of 0 appends at the end.
            // For example, "1,2" with cursor 1 and frame 4 becomes "1,4,2", and the cursor moves
            // to 3.
            if (CursorPosition != 0)
            {
                var separator = "," + str;
                var position = (int)CursorPosition;
                var newPosition = position + separator.Length;
                Animation = Animation.Insert(position, "," + str);
                CursorPosition = newPosition;
                return;
            }
            Animation = animation + "," + str;
        }

        private void OnAnimationChanged()
        {
            // If parsing throws on text that is still being typed, the exception is ignored and
            // Start is skipped.
            try
            {
                var frames = AnimationResourceViewModel.GetFrames(AllFrames, Animation);
                Start(frames);
            }
            catch
            {
            }
        }
    }
}
