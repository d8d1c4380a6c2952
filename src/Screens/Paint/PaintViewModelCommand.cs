/*
 * Base for paint screen commands. It resolves the editor from the shell service on each access and
 * runs Handle only when the license check passes. Otherwise it shows a license dialog with the
 * command's license message on the main thread.
 */
using PaintCraft.Services;
using Xamarin.Forms;

namespace PaintCraft.Screens.Paint
{
    public abstract class PaintViewModelCommand
        : VisualCommand
    {
        public PaintViewModelCommand() 
            : base(null)
        {
        }

        /// <summary>
        /// Null means the command is not license-gated.
        /// </summary>
        public string LicenseMessage { get; protected set; }

        public PaintViewModel Editor
        {
            get
            {
                // Looked up on every access rather than stored, so commands always act on the
                // shell's current controller.
                return ServiceProvider.GetService<IShellService>().Controller;
            }
        }

        protected override void ExecuteCommand()
        {
            if (this.LicenceCheck())
            {
                this.Handle();
            }
            else
            {
                Application.Current.Dispatcher.BeginInvokeOnMainThread(() =>
                {
                    this.Editor.SelectedDialog = new LicenseViewModel(this.Editor, this.LicenseMessage);
                });
            }
        }

        protected virtual bool LicenceCheck()
        {
            // Passes when the license service approves or when no message is set. For example,
            // CropCommand sets a message and is gated, while DeleteSelectionCommand leaves it null
            // and always runs.
            return ServiceProvider.GetService<ILicenseService>().Check() || this.LicenseMessage == null;
        }
    }
}
