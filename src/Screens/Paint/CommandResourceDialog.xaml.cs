/*
 * A Xamarin.Forms view whose content is defined in XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PaintCraft.Screens.Paint
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommandResourceDialog : ContentView
    {
        public CommandResourceDialog()
        {
            // Builds the XAML-declared content; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
