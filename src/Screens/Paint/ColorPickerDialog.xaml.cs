/*
 * Code-behind for a compiled XAML content view whose constructor only builds the markup-declared
 * layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PaintCraft.Screens.Paint
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ColorPickerDialog : ContentView
    {
        public ColorPickerDialog()
        {
            // Without this call, the view shows none of its XAML-declared content.
            InitializeComponent();
        }
    }
}
