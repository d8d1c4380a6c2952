/*
 * Code-behind for a XAML-defined view whose markup is compiled at build time.
 */
using Xamarin.Forms.Xaml;

namespace PaintCraft.Screens.Paint
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LicenseDialog 
    {
        /// <summary>
        /// Builds the controls declared in the XAML markup.
        /// </summary>
        public LicenseDialog() => InitializeComponent();
    }
}
