/*
 * Xamarin.Forms view whose content comes entirely from its compiled XAML.
 */
using PaintCraft.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PaintCraft.Screens.Paint
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OpenDialog : ContentView
	{
		public OpenDialog()
		{
			// Builds the XAML layout; must run before named elements are used.
			InitializeComponent();
		}
	}
}
