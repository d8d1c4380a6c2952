/*
 * A Xamarin.Forms content view whose layout comes from XAML compiled at build time.
 */
using PaintCraft.Resources;
using PaintCraft.Screens.Paint;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PaintCraft.Screens.Paint
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewDocumentDialog : ContentView
    {
        public NewDocumentDialog()
        {
            // Builds the XAML-declared elements; named elements stay unset until this returns.
            InitializeComponent();
        }
    }
}
