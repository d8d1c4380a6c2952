/*
 * A Xamarin.Forms view whose layout comes entirely from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PaintCraft.Screens.Paint
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CodeDialog : ContentView
    {
        public CodeDialog()
        {
            // Builds the elements declared in the XAML markup.
            InitializeComponent();
        }
    }
}
