/*
 * Dialog that builds its XAML controls, hands the canvas control to the base dialog's canvas
 * setup, and exposes the animation text entry.
 */
using SkiaSharp;
using SkiaSharp.Views.Forms;
using PaintCraft.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PaintCraft.Screens.Paint
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AnimationSelectorDialog : BasePreviewDialog
    {
        public AnimationSelectorDialog()
        {
            InitializeComponent();

            // Runs after InitializeComponent because PartCanvas is only assigned once the XAML has
            // loaded.
            InitializeCanvas(PartCanvas);
        }

        public Entry AnimEntry => PartEntryAnimation;
    }
}
