/*
 * Asks the user for a code, downloads the matching text file from the templates address, decodes
 * it from Base64 and opens it as a document. Setting Code re-checks whether OK is enabled. OK
 * starts the download, and its callback either shows an error message or picks a document type
 * from the code's extension and closes the dialog.
 */
using System;
using System.Text;
using IOPath = System.IO.Path;
using PaintCraft.Services;
using PaintCraft.Source.Screens.Paint.Dialogs;
using PaintCraft.Screens.Paint.Documents;
using Strings = PaintCraft.Resources.Strings;
using Xamarin.Forms;

namespace PaintCraft.Screens.Paint
{
    public class CodeDialogViewModel : DialogViewModel
    {
        #region Data members

        /// <summary>
        /// Environment variable that points the downloads at another address (a local HTTP server
        /// for runs and tests); unset, the templates host below is used.
        /// </summary>
        private const string TemplatesAddressVariable = "PAINTCRAFT_TEMPLATES_URL";
        private const string DefaultTemplatesAddress = "https://templates-host.example/templates/";

        private string code;
        #endregion

        #region Constructors

        public CodeDialogViewModel(IDialogOwner owner) : base(owner, Strings.EnterCode)
        {
            // The view binds to this instance, so user input arrives through Code.
            View = new CodeDialog { BindingContext = this };
        }

        #endregion

        #region Properties

        public string Code
        {
            get
            {
                return code;
            }
            set
            {
                code = value;
                OnPropertyChanged("Code");
                // CanOk depends on Code, so OK must be re-evaluated after every change.
                OkCommand.RaiseCanExecute();
            }
        }

        /// <summary>
        /// Read on every download, so a change of the variable takes effect at once.
        /// </summary>
        private static string TemplatesAddress
            => Environment.GetEnvironmentVariable(TemplatesAddressVariable) ?? DefaultTemplatesAddress;

        #endregion

        #region Methods

        protected override void OnOkCommand()
        {
            // The code plus ".txt" is appended to the address, so the code "cat.gif" fetches
            // "cat.gif.txt"; the result arrives in OnCodeData.
            ServiceProvider.GetService<IServerFileService>().DownloadFile(TemplatesAddress + Code + ".txt", OnCodeData);
        }

        protected override bool CanOk()
        {
            return !string.IsNullOrEmpty(Code);
        }

        private void OnCodeData(bool success, byte[] data)
        {
            if (!success)
            {
                Result = DialogResult.Cancel;
                CloseDialog();
                // The error message is assigned through the main thread's dispatcher.
                Application.Current.Dispatcher.BeginInvokeOnMainThread(() =>
                {
                    Owner.SelectedDialog = new MessageViewModel(Owner, Strings.ErrorCode);
                });
                return;
            }

            // The downloaded file holds Base64 text, which is decoded into the document's bytes.
            byte[] dataPaintCraft = Convert.FromBase64String(Encoding.Default.GetString(data));

            string extension = IOPath.GetExtension(Code);
            // GetExtension keeps the dot, so ".anim" becomes "anim"; a code without an extension
            // gives null.
            extension = string.IsNullOrEmpty(extension) ? null : extension.Substring(1);

            switch (extension)
            {
                case "anim":
                    Controller.SelectedDocument = new AnimationDocumentViewModel(Code, dataPaintCraft);
                    break;
                case "gif":
                    Controller.SelectedDocument = new GifDocumentViewModel(Code, dataPaintCraft);
                    break;
                // Any other extension, or none, opens as an image.
                default:
                    Controller.SelectedDocument = new ImageDocumentViewModel(Code, dataPaintCraft);
                    break;
            }

            CloseDialog();
        }
        #endregion
    }
}
