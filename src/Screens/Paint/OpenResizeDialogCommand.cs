/*
 * Opens the resize dialog seeded with the selected document's current size, so a document must be
 * selected.
 */
namespace PaintCraft.Screens.Paint
{
    public class OpenResizeDialogCommand
        : PaintViewModelCommand
    {
        public OpenResizeDialogCommand()
        {
        }

        protected override void Handle()
        {
            this.Editor.SelectedDialog = new ResizeDialogViewModel(this.Editor, this.Editor.SelectedDocument.Size);
        }
    }
}
