/*
 * Declares a paint toolbar command whose constructor only sets its icon, an unchecked non-toggling
 * state, a grouping tag and accessibility text for the button template to bind.
 */
using PaintCraft.Resources;
using PaintCraft.Services;

namespace PaintCraft.Screens.Paint
{
    public class AirCommand
        : PaintViewModelCommand
    {
        public AirCommand()
        {
            this.Image = "DropDocument.png";
            this.IsToogleActive = false;
            this.IsChecked = false;
            this.Tag = "Minecraft";
            this.AccesibilityMessage = Accesibility.Air;
        }

        protected override void Handle()
        {
        }
    }
}
