/*
 * Code-behind for a Xamarin.Forms view whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PaintCraft.Screens.Paint
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FrameSelectionToolbar : ContentView
	{
		public FrameSelectionToolbar()
		{
			// Builds the child elements declared in the XAML.
			InitializeComponent();
		}
	}
}
