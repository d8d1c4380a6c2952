// The platform's part: IPlatformService. The phone forwards its back button to the registered
// page; here a back press is sent through SendBackButtonPressed.
using PaintCraft.Services;
using Xamarin.Forms;

namespace PaintCraft.Host
{
    public class PlatformService : IPlatformService
    {
        private Page backButtonListener;

        public void RegisterBackButtonListener(Page page)
        {
            backButtonListener = page;
        }

        /// <summary>A back press: true when the page handled it.</summary>
        public bool SendBackButtonPressed()
        {
            return backButtonListener?.SendBackButtonPressed() ?? false;
        }
    }
}
