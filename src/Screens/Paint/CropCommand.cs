/*
 * Crops the selected paint document to its selection by sending a crop request through the editor.
 * It is enabled only while a selection exists.
 */
using PaintCraft.Controls;
using PaintCraft.Resources;
using PaintCraft.Services;

namespace PaintCraft.Screens.Paint
{
    public class CropCommand
        : PaintViewModelCommand
    {
        public CropCommand()
        {
            // A non-null LicenseMessage makes the base license check apply, and this message is
            // shown if that check fails.
            this.LicenseMessage = Strings.LicenseSizeMessage;
            this.Image = "CropDocument.png";
        }

        public override bool CanExecute(object parameter)
        {
            // Gives false when no document is selected, when the document isn't a paint document,
            // or when it has no selection.
            return (this.Editor.SelectedDocument as Documents.PaintDocumentViewModel)?.HasSelection == true;
        }

        protected override void Handle()
        {
            this.Editor.Request.Invoke(new CropRequest());
        }
    }
}
