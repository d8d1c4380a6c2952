/*
 * Toggles the editor's transparency, which works only while the bubble is active. Without the
 * bubble it shows a message asking to activate it. The button's checked state mirrors the editor
 * flag.
 */
using PaintCraft.Services;
using Xamarin.Forms;

namespace PaintCraft.Screens.Paint
{
    public class TransparentCommand
        : PaintViewModelCommand
    {
        public TransparentCommand()
        {
            this.Image = "OpacityDocument.png";
            // Reads the editor's current flag so a newly built button starts in sync.
            this.IsChecked = this.Editor.IsTransparent;
        }

        protected override void Handle()
        {
            if (!ServiceProvider.GetService<IBubbleService>().IsBubbled)
            {
                Application.Current.Dispatcher.BeginInvokeOnMainThread(() =>
                {
                    this.Editor.SelectedDialog = new MessageViewModel(this.Editor, Resources.Strings.ActivateBubbleMessage);
                });
                
                return;
            }

            this.Editor.IsTransparent = !this.Editor.IsTransparent;
            // Syncs the button to the flag after it is flipped.
            this.IsChecked = this.Editor.IsTransparent;
        }
    }
}
