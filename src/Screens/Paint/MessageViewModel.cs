/*
 * View model for a message dialog that shows a title, a text and an optional progress value, and
 * raises a change notification from each setter so the bound MessageDialog refreshes.
 */
using PaintCraft.Source.Screens.Paint.Dialogs;
using System;

namespace PaintCraft.Screens.Paint
{
    public class MessageViewModel : DialogViewModel
    {
        private string message;
        private bool hasProgress;
        private int progressMax;
        private double progress;

        public MessageViewModel(IDialogOwner owner, string message) : this(owner, message, "PAINTCRAFT")
        {
            
        }

        public MessageViewModel(IDialogOwner owner, string message, string title) : base(owner, title)
        {
            // Message is set before the view is created, so the view's binding picks up the text
            // as soon as it attaches.
            Message = message;
            InitializeView();
        }

        public MessageDialogType Type { get; set; }
        public string Message
        {
            get => message;
            set
            {
                message = value;
                OnPropertyChanged("Message");
            }
        }

        public bool HasProgress
        {
            get => hasProgress;
            set
            {
                hasProgress = value;
                OnPropertyChanged("HasProgress");
            }
        }

        public int ProgressMax
        {
            get => progressMax;
            set
            {
                progressMax = value;
                OnPropertyChanged("ProgressMax");
            }
        }

        public double Progress
        {
            get => progress;
            private set
            {
                progress = value;
                OnPropertyChanged("Progress");
            }
        }

        /// <summary>
        /// ProgressMax must be nonzero, since the integer division throws otherwise; the result is
        /// truncated to whole percent, e.g. 7 of 12 gives 700/12 = 58, so Progress becomes 0.58.
        /// </summary>
        public void SetProgress(int progress)
        {
            var percent = progress * 100 / this.progressMax;
            Progress = percent / 100.0;
        }

        /// <summary>
        /// Runs inside the constructor, so an override runs before the derived constructor's body.
        /// </summary>
        protected virtual void InitializeView()
        {
            View = new MessageDialog() { BindingContext = this };
        }
    }
}
