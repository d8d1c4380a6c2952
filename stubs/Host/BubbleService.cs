// The platform's part: the phone's floating window (IBubbleService). The app floats once it is
// minimized to its bar and keeps floating in full view; here floating is always allowed and the
// usable screen is the host's screen.
using PaintCraft.Services;
using Xamarin.Forms;

namespace PaintCraft.Host
{
    public class BubbleService : IBubbleService
    {
        public bool IsBubbled { get; set; }

        public bool IsMinimized { get; set; }

        /// <summary>Nothing to ask for here: the host lets the app float.</summary>
        public bool CanBubble(bool requestPermission)
        {
            return true;
        }

        public Size GetUsableScreenSize()
        {
            return Device.Info.ScaledScreenSize;
        }
    }
}
