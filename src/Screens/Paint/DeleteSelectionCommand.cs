/*
 * Asks the editor to delete the current selection. The command is enabled only when the selected
 * document is a paint document with a selection.
 */
using PaintCraft.Controls;

namespace PaintCraft.Screens.Paint
{
    public class DeleteSelectionCommand
        : PaintViewModelCommand
    {
        public DeleteSelectionCommand()
        {
            this.Image = "Delete.png";
        }

        public override bool CanExecute(object parameter)
        {
            // The null-conditional access plus == true turns a missing or non-paint document into
            // false.
            return (this.Editor.SelectedDocument as Documents.PaintDocumentViewModel)?.HasSelection == true;
        }

        protected override void Handle()
        {
            this.Editor.Request.Invoke(new DeleteSelectionRequest());
        }
    }
}
