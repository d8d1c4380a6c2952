// The platform's part: the system resources every Application reads. The app reads none of them
// (no Device.Styles text style), so they are empty.
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PaintCraft.Host
{
    public class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            return new ResourceDictionary();
        }
    }
}
