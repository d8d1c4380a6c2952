/*
 * Code-behind for a compiled-XAML content view whose constructor only loads its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PaintCraft.Screens.Paint
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PositionSelectorDialog : ContentView
	{
		public PositionSelectorDialog()
		{
			// Elements named in the XAML stay unset until this call returns.
			InitializeComponent();
		}
	}
}
