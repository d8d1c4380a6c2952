/*
 * Opens the save dialog prefilled with the selected document's file name, without directory or
 * extension. For example, "art/cat.png" gives "cat".
 */
using System.IO;

namespace PaintCraft.Screens.Paint
{
    public class SaveDocumentCommand
        : PaintViewModelCommand
    {
        public SaveDocumentCommand()
        {
        }

        protected override void Handle()
        {
            var fileName = Path.GetFileNameWithoutExtension(this.Editor.SelectedDocument.FileName);
            var dialog = new SaveDialogViewModel(this.Editor)
            {
                FileName = fileName
            };
            this.Editor.SelectedDialog = dialog;
        }
    }
}
