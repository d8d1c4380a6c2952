using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using PaintCraft.Resources;
using Xamarin.Essentials;

namespace PaintCraft.Screens.Paint
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResizeDialog : ContentView
    {
        /// <summary>
        /// Entries read Width and Height two-way from the inherited BindingContext.
        /// </summary>
        public ResizeDialog()
        {
            // Without this call the dialog shows no controls.
            InitializeComponent();
        }
    }
}
