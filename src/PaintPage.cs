using PaintCraft.Screens.Paint;
using Xamarin.Forms;

namespace PaintCraft {
    /// <summary>
    /// The app's only page: it shows BubblePaint bound to the editor's view model.
    /// </summary>
    public class PaintPage : ContentPage {
        public PaintPage ( PaintViewModel controller ) {
            BindingContext = controller;
            Content = new BubblePaint ( );
        }
    }
}
