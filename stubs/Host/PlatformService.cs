// The platform's part: IPlatformService. The phone forwards its back button to the registered
// page; here there is no back button, so the page is not kept.
using PaintCraft.Services;
using Xamarin.Forms;

namespace PaintCraft.Host
{
    public class PlatformService : IPlatformService
    {
        public void RegisterBackButtonListener(Page page)
        {
        }
    }
}
