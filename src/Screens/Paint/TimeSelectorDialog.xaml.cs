/*
 * Code-behind for a XAML-compiled dialog whose constructor only builds its markup-defined
 * interface.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms.Xaml;

namespace PaintCraft.Screens.Paint
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TimeSelectorDialog
	{
		public TimeSelectorDialog ()
		{
			InitializeComponent ();
		}
	}
}
