/*
 * Shows a licence message in a dialog without a cancel button. OK and the link command tell the
 * owner directly, bypassing CloseDialog, so no Result is set and OnCloseFeedback is not invoked.
 * The link command also minimizes the controller when the bubble service reports IsBubbled.
 */
using PaintCraft.Resources;
using PaintCraft.Services;
using PaintCraft.Source.Screens.Paint.Dialogs;
using System.Windows.Input;

namespace PaintCraft.Screens.Paint
{
    public class LicenseViewModel : DialogViewModel
    {
        public LicenseViewModel(IDialogOwner owner, string message) : base(owner, Strings.TrialVersion)
        {
            IsCancelVisible = false;
            Message = message;
            Command = new DelegateCommand(OnGooglePlayLink);
            View = new LicenseDialog { BindingContext = this };
        }

        public string Message { get; set; }
        public ICommand Command { get; private set; }

        /// <summary>
        /// Replaces the base OK flow: there is no licence check, no Result and no OnOkCommand.
        /// </summary>
        protected override void Ok()
        {
            Owner.OnDialogClosed(this);
        }

        protected override void OnCancelCommand()
        {
            Owner.OnDialogClosed(this);
        }

        private void OnGooglePlayLink()
        {
            Owner.OnDialogClosed(this);
            if (ServiceProvider.GetService<IBubbleService>().IsBubbled)
            {
                Controller.IsMinimized = true;
            }
        }
    }
}
