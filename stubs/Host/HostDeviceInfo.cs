// The platform's part: Device.Info, the phone's screen. Density 1, as the display stand-in in
// stubs/Xamarin.Essentials reports, so pixels and units are the same.
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PaintCraft.Host
{
    public class HostDeviceInfo : DeviceInfo
    {
        private Size screenSize;

        public override Size PixelScreenSize => screenSize;

        public override Size ScaledScreenSize => screenSize;

        public override double ScalingFactor => 1;

        public Size ScreenSize
        {
            get => screenSize;
            set
            {
                screenSize = value;
                OnPropertyChanged(nameof(PixelScreenSize));
                OnPropertyChanged(nameof(ScaledScreenSize));
                CurrentOrientation = value.Width > value.Height ? DeviceOrientation.Landscape : DeviceOrientation.Portrait;
            }
        }
    }
}
