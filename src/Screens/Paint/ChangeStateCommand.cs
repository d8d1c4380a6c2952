/*
 * Toggles the editor between minimized and full states after checking with the bubble service
 * whether the bubble can be shown. Without force, a failed CanBubble(false) opens the on-top
 * dialog instead. With force, that first check is skipped, and only CanBubble(true) gates the
 * toggle.
 */
using PaintCraft.Services;

namespace PaintCraft.Screens.Paint
{
    public class ChangeStateCommand
        : PaintViewModelCommand
    {
        private bool force;

        public ChangeStateCommand()
            : this(false)
        {            
        }

        public ChangeStateCommand(bool force)
        {
            this.force = force;
        }

        protected override void Handle()
        {
            var bubbleService = ServiceProvider.GetService<IBubbleService>();
            // On the unforced path a false first check shows a dialog and stops here, so the
            // second check never runs.
            if(!this.force && !bubbleService.CanBubble(false))
            {
                this.Editor.SelectedDialog = new OnTopViewModel(this.Editor);
                return;
            }

            if (!bubbleService.CanBubble(true))
            {
                return;
            }

            if (!this.Editor.IsMinimized)
            {
                // Minimizing needs a live connection or an already active bubble; otherwise the
                // user is first asked for a connection address.
                if (this.Editor.IsConnected || ServiceProvider.GetService<IBubbleService>().IsBubbled)
                {
                    this.Editor.IsMinimized = true;
                }
                else
                {
                    this.Editor.SelectedDialog = new ConnectionAddressViewModel(this.Editor);
                }
            }
            else
            {
                this.Editor.IsMinimized = false;
            }
        }
    }
}
