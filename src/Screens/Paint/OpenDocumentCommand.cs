/*
 * Opens the open-file dialog once the base class has dealt with any unsaved changes in the current
 * document.
 */
using PaintCraft.Services;

namespace PaintCraft.Screens.Paint
{
    public class OpenDocumentCommand
        : ModifyDocumentCommand
    {
        protected override void HandleModification()
        {            
            this.Editor.SelectedDialog = new OpenDialogViewModel(this.Editor);
        }
    }
}
