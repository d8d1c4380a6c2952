using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PaintCraft.Screens.Paint
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CameraResourceDialog : ContentView
    {
        public CameraResourceDialog()
        {
            // Builds the XAML toolbar and list; named parts exist only afterwards.
            InitializeComponent();
        }
    }
}
