/*
 * Code-behind for a Xamarin.Forms content view whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PaintCraft.Screens.Paint
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MessageDialog : ContentView
    {
        /// <summary>
        /// Loads the XAML-defined child elements.
        /// </summary>
        public MessageDialog() => this.InitializeComponent();
    }
}
