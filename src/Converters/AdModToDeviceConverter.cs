using PaintCraft.Services;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace PaintCraft.Converters
{
    /// <summary>
    /// Gives a toolbar button the device the advertisement is shown for (the idiom's name), or
    /// null while the license shows no advertisements. The bound editor only makes the binding
    /// run again when it changes.
    /// </summary>
    public class AdModToDeviceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!ServiceProvider.GetService<ILicenseService>().ShowAdvertisements())
                return null;

            return Device.Idiom.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
