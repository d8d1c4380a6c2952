/*
 * Code-behind for a Xamarin.Forms view whose layout is defined in XAML compiled at build time.
 */
#pragma warning disable RECS0108
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PaintCraft.Screens.Paint
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PixelSelectionToolbarView : ContentView
	{
		public PixelSelectionToolbarView()
		{
			// Builds the XAML-declared children; x:Name fields stay null until this runs.
			InitializeComponent();
		}
	}
}
