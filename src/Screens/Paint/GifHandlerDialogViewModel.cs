/*
 * Shows a message dialog for a GifRenderHandler, with render progress and a Play/Stop toggle. The
 * constructor subscribes to the handler's property changes, and OnDialogClosed unsubscribes. When
 * MaxProgress changes, the dialog takes it as the new progress maximum, resets progress to zero
 * and re-checks whether Play/Stop is enabled. Cancelling sets the handler's Cancel flag.
 */
using PaintCraft.Screens.Paint.Documents;
using PaintCraft.Source;
using PaintCraft.Source.Screens.Paint.Dialogs;
using Xamarin.Forms;

namespace PaintCraft.Screens.Paint
{
    public class GifHandlerDialogViewModel : MessageViewModel
    {
        public GifHandlerDialogViewModel(IDialogOwner owner, string message, GifRenderHandler handler)
            : this(owner, message, Resources.Strings.AnimationControlTitle, handler)
        {
        }

        public GifHandlerDialogViewModel(IDialogOwner owner, string message, string title, GifRenderHandler handler)
            : base(owner, message, title)
        {
            Handler = handler;
            Handler.Message = message;
            Handler.PropertyChanged += OnHandlerPropertyChanged;
            // Play/Stop stays disabled while MaxProgress is 0.
            PlayStopCommand = new VisualCommand(OnPlayStop, () => Handler.MaxProgress != 0);
            // Evaluated now because the handler may already have a nonzero MaxProgress.
            PlayStopCommand.RaiseCanExecute();
            View = new GifHandlerDialog() { BindingContext = this };
        }

        public GifRenderHandler Handler { get; }
        public VisualCommand PlayStopCommand { get; }

        /// <summary>
        /// Left empty; the view is created in the constructor.
        /// </summary>
        protected override void InitializeView()
        {
        }

        protected override void OnCancelCommand()
        {
            base.OnCancelCommand();
            Handler.Cancel = true;
        }

        public override void OnDialogClosed(DialogViewModel sender)
        {
            base.OnDialogClosed(sender);
            // Removing the handler keeps a longer-lived GifRenderHandler from holding a reference
            // to this closed dialog.
            Handler.PropertyChanged -= OnHandlerPropertyChanged;
        }

        void OnPlayStop()
        {
            Handler.Play = !Handler.Play;
        }

        void OnHandlerPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Other handler property changes are ignored here.
            if (e.PropertyName == nameof(GifRenderHandler.MaxProgress)) {
                ProgressMax = Handler.MaxProgress;
                SetProgress(0);
                PlayStopCommand.RaiseCanExecute();
            }
        }
    }
}
