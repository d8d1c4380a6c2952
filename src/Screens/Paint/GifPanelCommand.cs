/*
 * Toggles the editor's dynamic bar and, in step with it, adds or removes the selected document's
 * preview, clone and delete commands on the main bar.
 */
namespace PaintCraft.Screens.Paint
{
    public class GifPanelCommand : PaintViewModelCommand
    {
        public GifPanelCommand()
        {
            Image = "GifPanel.png";
            AccesibilityMessage = PaintCraft.Resources.Accesibility.OpenProperties;
        }
        protected override void Handle()
        {
            // The flag flips first, so its new value picks adding or removing, and each press
            // alternates.
            Editor.ShowDynamicBar = !Editor.ShowDynamicBar;

            if (Editor.ShowDynamicBar)
            {
                Editor.Mainbar.Add(Editor.SelectedDocument.DynamicTools.PreviewCommand);
                Editor.Mainbar.Add(Editor.SelectedDocument.DynamicTools.CloneCommand);
                Editor.Mainbar.Add(Editor.SelectedDocument.DynamicTools.DeleteCommand);
            }
            else
            {
                // Removal uses the commands of the document selected now, so it matches the
                // earlier adds only if the same document is still selected.
                Editor.Mainbar.Remove(Editor.SelectedDocument.DynamicTools.PreviewCommand);
                Editor.Mainbar.Remove(Editor.SelectedDocument.DynamicTools.CloneCommand);
                Editor.Mainbar.Remove(Editor.SelectedDocument.DynamicTools.DeleteCommand);
            }
        }
    }
    
}
