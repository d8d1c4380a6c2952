using Xamarin.Forms;

namespace PaintCraft.Services {
    /// <summary>
    /// The platform's part the shared code calls. The platform implements it.
    /// </summary>
    public interface IPlatformService {
        /// <summary>
        /// The platform forwards the device's back button to this page.
        /// </summary>
        void RegisterBackButtonListener(Page page);
    }
}
