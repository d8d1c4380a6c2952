/*
 * Loads the XAML first so PartCanvas exists, then hands that canvas to the base preview for
 * drawing.
 */
using Xamarin.Forms.Xaml;

namespace PaintCraft.Screens.Paint
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PreviewDialog : BasePreviewDialog
    {
        public PreviewDialog()
        {
            InitializeComponent();
            InitializeCanvas(PartCanvas);
        }
    }
}
