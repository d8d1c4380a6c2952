/*
 * A Xamarin.Forms content view whose content comes entirely from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PaintCraft.Screens.Paint
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GifHandlerDialog : ContentView
    {
        public GifHandlerDialog()
        {
            // Builds the XAML-declared children; without this call the view stays empty.
            this.InitializeComponent();
        }
    }
}
