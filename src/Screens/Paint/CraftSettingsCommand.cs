/*
 * Opens the craft settings dialog that matches the selected document's kind, image or GIF. When
 * that dialog closes with Ok, it runs the matching send command. Whether the command is available
 * follows the craft service's connection state.
 */
using PaintCraft.Screens.Paint.Documents;
using PaintCraft.Services;

namespace PaintCraft.Screens.Paint
{
    public class CraftSettingsCommand
        : PaintViewModelCommand
    {
        public CraftSettingsCommand()
        {
            this.Image = "SettingsCraft.png";
            this.AccesibilityMessage = Resources.Accesibility.OpenProperties;
            // Re-evaluates CanExecute at once, so the button reflects the connection state as soon
            // as it is created.
            this.RaiseCanExecute();
        }

        public override bool CanExecute(object parameter)
        {
            return ServiceProvider.GetService<ICraftService>().IsConnected;
        }

        protected override void Handle()
        {
            // Any other document type, or no document, matches neither case and opens nothing.
            switch(this.Editor.SelectedDocument)
            {
                case var doc when doc is ImageDocumentViewModel:
                    var imageSettings = new ImageCraftDialogViewModel(this.Editor);
                    imageSettings.OnCloseFeedback = OnCloseDialog;
                    this.Editor.SelectedDialog = imageSettings;
                    break;
                case var doc when doc is GifDocumentViewModel:
                    var gifSettings = new GifCraftDialogViewModel(this.Editor);
                    gifSettings.OnCloseFeedback = OnCloseDialog;
                    this.Editor.SelectedDialog = gifSettings;
                    break;
            }
        }

        private void OnCloseDialog(DialogViewModel dialog)
        {
            // Cancel, or any result other than Ok, closes the dialog without sending anything.
            if(dialog.Result != DialogResult.Ok)
            {
                return;
            }

            // The closed dialog's own type picks the follow-up, and each follow-up is a fresh
            // command run with a null parameter. A DrawCommand run this way gets no completion
            // callback.
            switch (dialog)
            {
                case var doc when doc is ImageCraftDialogViewModel:
                    (new DrawCommand()).Execute(null);
                    break;
                case var doc when doc is GifCraftDialogViewModel:
                    (new GifCommand()).Execute(null);
                    break;
            }
        }
    }
}
