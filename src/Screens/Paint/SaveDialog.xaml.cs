using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PaintCraft.Screens.Paint
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SaveDialog : ContentView
    {
        public SaveDialog()
        {
            // Builds the compiled XAML tree; the name entry uses the inherited BindingContext.
            InitializeComponent();
        }
    }
}
