using Xamarin.Forms;

namespace PaintCraft.Services {
    /// <summary>
    /// The phone's floating window: the app can float over the game, minimized to its bar or in
    /// full view. The platform implements it and keeps its state.
    /// </summary>
    public interface IBubbleService {
        /// <summary>
        /// True while the app floats over other apps.
        /// </summary>
        bool IsBubbled { get; }

        /// <summary>
        /// True while the floating app is minimized to its bar.
        /// </summary>
        bool IsMinimized { get; }

        /// <summary>
        /// Whether the app may float over other apps. With requestPermission the platform asks the
        /// user for the permission when it is missing.
        /// </summary>
        bool CanBubble(bool requestPermission);

        /// <summary>
        /// The screen area a floating app can use.
        /// </summary>
        Size GetUsableScreenSize();
    }
}
