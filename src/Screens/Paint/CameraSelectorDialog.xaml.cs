/*
 * A content view whose XAML is compiled at build time; the constructor only loads it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PaintCraft.Screens.Paint
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CameraSelectorDialog : ContentView
    {
        public CameraSelectorDialog()
        {
            // Creates the controls declared in the XAML markup.
            InitializeComponent();
        }
    }
}
