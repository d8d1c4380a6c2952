// The platform's part: the system resources every Application reads, the Device.Styles text
// styles, sized as the platform's named sizes.
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PaintCraft.Host
{
    public class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            return new ResourceDictionary
            {
                [Device.Styles.TitleStyleKey] = TextStyle(NamedSize.Title),
                [Device.Styles.SubtitleStyleKey] = TextStyle(NamedSize.Subtitle),
                [Device.Styles.BodyStyleKey] = TextStyle(NamedSize.Body),
                [Device.Styles.CaptionStyleKey] = TextStyle(NamedSize.Caption),
                [Device.Styles.ListItemTextStyleKey] = TextStyle(NamedSize.Medium),
                [Device.Styles.ListItemDetailTextStyleKey] = TextStyle(NamedSize.Small),
            };
        }

        private static Style TextStyle(NamedSize size)
        {
            var style = new Style(typeof(Label));
            style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(size, typeof(Label)) });
            return style;
        }
    }
}
