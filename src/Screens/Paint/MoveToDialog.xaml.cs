/*
 * Code-behind for a XAML-compiled view whose only logic builds its markup layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PaintCraft.Screens.Paint {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MoveToDialog : ContentView {
        public MoveToDialog() {
            // Loads the compiled XAML; without this call the view has no content.
            InitializeComponent();
        }
    }
}
