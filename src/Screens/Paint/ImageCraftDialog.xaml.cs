/*
 * Code-behind for a Xamarin.Forms content view whose layout comes from XAML compiled at build
 * time.
 */
using System.CodeDom.Compiler;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PaintCraft.Screens.Paint
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImageCraftDialog : ContentView
    {
        public ImageCraftDialog()
        {
            // Builds the XAML-declared child elements; without this call the view would be empty.
            InitializeComponent();
        }
    }
}
