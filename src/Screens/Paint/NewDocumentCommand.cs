/*
 * Opens the new-document dialog once the base class has dealt with any unsaved changes in the
 * current document.
 */
namespace PaintCraft.Screens.Paint
{
    public class NewDocumentCommand
        : ModifyDocumentCommand
    {
        protected override void HandleModification()
        {            
            this.Editor.SelectedDialog = new NewDocumentDialogViewModel(this.Editor);
        }
    }
}
