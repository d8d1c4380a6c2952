/*
 * Starts or stops the craft service's connection to match the toggle's checked state. It copies
 * the connection path to the clipboard on every toggle, whether starting or stopping.
 */
using PaintCraft.Services;
using Xamarin.Essentials;

namespace PaintCraft.Screens.Paint
{
    public class SwitchCraftConnectionCommand
        : VisualCommand
    {
        public SwitchCraftConnectionCommand()
            : base(null)
        {
        }

        protected override void Handle()
        {
            var craftService = ServiceProvider.GetService<ICraftService>();
            Clipboard.SetTextAsync(craftService.ConnectionPath);
            if (this.IsChecked)
            {
                craftService.Start();
            }
            else
            {
                craftService.Stop();
            }
        }
    }
}
