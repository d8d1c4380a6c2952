/*
 * Base view model shared by the paint dialogs. It holds the button labels and the button
 * visibility, and raises change notifications for them. Every close goes through the same steps:
 * Result is set, a virtual hook runs, and then CloseDialog invokes OnCloseFeedback and notifies
 * the owner. A dialog can also own a nested sub-dialog through SelectedDialog, which refreshes the
 * controller's HasSubDialog. OK is gated by a licence check; if the check fails, the dialog closes
 * as Cancel and a licence dialog is then shown.
 */
using PaintCraft.Resources;
using PaintCraft.Services;
using PaintCraft.Source.Screens.Paint.Dialogs;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace PaintCraft.Screens.Paint
{
    /// <summary>
    /// Base view model of all dialogs.
    /// </summary>
    public class DialogViewModel : ClassPropertyChanged, IDialogOwner
    {
        private DialogViewModel selectedDialog;
        private bool isNoVisible;
        private string okText = Strings.Ok;
        private bool isCancelVisible = true;

        public DialogViewModel(IDialogOwner owner, string title)
        {
            Owner = owner;

            // Only the OK command gets a predicate, CanOk, which subclasses can override.
            OkCommand = new DelegateCommand(() => Ok(), CanOk);
            CancelCommand = new DelegateCommand(() => Cancel());
            NoCommand = new DelegateCommand(() => No());
            // Clears the sub-dialog directly, without setting Result or notifying the owner.
            CloseDialogCommand = new DelegateCommand(() => SelectedDialog = null);
            Title = title;
        }

        public string Title { get; }

        /// <summary>
        /// When this is null, LicenceCheck always passes. Subclasses set it to gate OK behind the
        /// licence service.
        /// </summary>
        public string LicenseMessage { get; protected set; }

        /// <summary>
        /// Gets the owner.
        /// </summary>
        public IDialogOwner Owner { get; }

        /// <summary>
        /// Gets the view.
        /// </summary>
        public ContentView View { get; protected set; }

        public string OkText
        {
            get
            {
                return okText;
            }
            set
            {
                okText = value;
                OnPropertyChanged(nameof(OkText));
            }
        }

        public bool IsCancelVisible
        {
            get
            {
                return isCancelVisible;
            }
            set
            {
                isCancelVisible = value;
                OnPropertyChanged(nameof(IsCancelVisible));
            }
        }

        public bool IsNoVisible
        {
            get
            {
                return isNoVisible;
            }
            set
            {
                isNoVisible = value;
                OnPropertyChanged(nameof(IsNoVisible));
            }
        }

        /// <summary>
        /// Gets the OK command.
        /// </summary>
        public DelegateCommand OkCommand { get; }

        /// <summary>
        /// Gets the cancel command.
        /// </summary>
        public DelegateCommand CancelCommand { get; }

        /// <summary>
        /// Gets the no command.
        /// </summary>
        public DelegateCommand NoCommand { get; }

        /// <summary>
        /// Gets the result.
        /// </summary>
        public DialogResult Result { get; protected set; }

        public PaintViewModel Controller
            => ServiceProvider.GetService<IShellService>().Controller;

        public DialogViewModel SelectedDialog
        {
            get
            {
                return selectedDialog;
            }
            set
            {
                selectedDialog = value;
                OnPropertyChanged(nameof(SelectedDialog));
                // This fires on every assignment, including null, so the controller rechecks
                // whether a sub-dialog is open.
                ServiceProvider.GetService<IShellService>().Controller.RaisePropertyChanged(nameof(PaintViewModel.HasSubDialog));
            }
        }

        public ICommand CloseDialogCommand { get; }

        public Action<DialogViewModel> OnCloseFeedback { get; set; }

        /// <summary>
        /// The feedback callback runs before the owner hears of the close, so it sees the dialog
        /// while it is still selected.
        /// </summary>
        public void CloseDialog()
        {
            OnCloseFeedback?.Invoke(this);
            Owner.OnDialogClosed(this);
        }

        /// <summary>
        /// Only YesNoCancel changes OkText, to Yes. The other types keep whatever label is already
        /// set, and values outside these three cases change nothing.
        /// </summary>
        public void SetType(DialogType type)
        {
            switch (type)
            {
                case DialogType.Ok:
                    IsCancelVisible = false;
                    IsNoVisible = false;
                    break;

                case DialogType.YesNoCancel:
                    IsCancelVisible = true;
                    IsNoVisible = true;
                    OkText = Strings.Yes;
                    break;

                case DialogType.OkCancel:
                    IsCancelVisible = true;
                    IsNoVisible = false;
                    break;
            }
        }

        /// <summary>
        /// Called when a subdialog is closed.
        /// </summary>
        public virtual void OnDialogClosed(DialogViewModel sender)
        {
            // This is the default handling when a sub-dialog closes: it clears the selection,
            // which also updates HasSubDialog on the controller.
            SelectedDialog = null;
        }

        protected virtual void OnOkCommand()
        {
        }

        protected virtual void OnCancelCommand()
        {
        }

        /// <summary>
        /// Inheritors can eventualy treat the command..
        /// </summary>
        protected virtual void OnNoCommand()
        {
        }

        protected virtual bool CanOk()
        {
            return true;
        }

        /// <summary>
        /// For example, if Check returns false while LicenseMessage is set, the result is false. If
        /// Check returns false and LicenseMessage is null, the result is true.
        /// </summary>
        protected virtual bool LicenceCheck()
            => ServiceProvider.GetService<ILicenseService>().Check() || LicenseMessage == null;


        /// <summary>
        /// Execute the OK command.
        /// </summary>
        protected virtual void Ok()
        {
            // Result is set before the check, so OnOkCommand sees Ok. On failure it is changed to
            // Cancel.
            Result = DialogResult.Ok;
            if (LicenceCheck())
            {
                OnOkCommand();
                CloseDialog();
            }
            else
            {
                Result = DialogResult.Cancel;
                CloseDialog();
                // The licence dialog is posted to the main thread, so it is opened after this
                // dialog's close has been handled by the owner.
                Application.Current.Dispatcher.BeginInvokeOnMainThread(() =>
                Owner.SelectedDialog = new LicenseViewModel(Owner, LicenseMessage));
            }
        }

        /// <summary>
        /// Execute the cancel command.
        /// </summary>
        public void Cancel()
        {
            // Cancel and No keep the same order as OK: result, then hook, then close, so the hook
            // and the feedback both see the final Result.
            Result = DialogResult.Cancel;
            OnCancelCommand();
            CloseDialog();
        }

        /// <summary>
        /// Execute the No command.
        /// </summary>
        public void No()
        {
            Result = DialogResult.No;
            OnNoCommand();
            CloseDialog();
        }
    }

    /// <summary>
    /// Dialog type.
    /// </summary>
    public enum DialogType
    {
        /// <summary>
        /// Just OK
        /// </summary>
        Ok,
        /// <summary>
        /// Yes, No and Cancel
        /// </summary>
        YesNoCancel,
        /// <summary>
        /// Ok and Cancel.
        /// </summary>
        OkCancel
    }

    /// <summary>
    /// Dialog result.
    /// </summary>
    public enum DialogResult
    {
        /// <summary>
        /// Ok.
        /// </summary>
        Ok,
        /// <summary>
        /// Cancel.
        /// </summary>
        Cancel,
        /// <summary>
        /// No.
        /// </summary>
        No
    }
}
