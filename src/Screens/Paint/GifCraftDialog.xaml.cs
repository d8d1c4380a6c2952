/*
 * A compiled-XAML content view whose code-behind only builds its markup-defined layout when
 * constructed.
 */
using Fleck;
using PaintCraft.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PaintCraft.Screens.Paint
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GifCraftDialog : ContentView
    {

        public GifCraftDialog()
        {

            // Creates the XAML-declared elements, so named children exist only after this call.
            InitializeComponent();

        }

    }

}
