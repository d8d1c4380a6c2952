// The platform's part: Device.Info, the phone's screen. Density 1, as the display stand-in in
// stubs/Xamarin.Essentials reports, so pixels and units are the same.
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PaintCraft.Host
{
    public class HostDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => ScreenSize;

        public override Size ScaledScreenSize => ScreenSize;

        public override double ScalingFactor => 1;

        public Size ScreenSize { get; set; }
    }
}
