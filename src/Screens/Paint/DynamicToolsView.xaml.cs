using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PaintCraft.Screens.Paint
{
	/// <summary>
	/// The frames bar: one thumbnail per frame. A tap makes the frame the active one and the
	/// selection, a long press adds it to the selection (TurboCollectionView does both).
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DynamicToolsView : ContentView
	{
		public DynamicToolsView()
		{
			InitializeComponent();
		}
	}
}
