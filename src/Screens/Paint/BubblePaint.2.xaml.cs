using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using PaintCraft.Services;
using PaintCraft.Screens.Paint.Controls;
using PaintCraft.Extensions;
using static PaintCraft.Screens.Paint.RadialMenu;
using PaintCraft.Services.Paint.Documents.Serialization;

namespace PaintCraft.Screens.Paint
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BubblePaint : ContentView
	{
		/// <summary>
		/// All layout and visibility rules live in the XAML triggers driven by the view model, so
		/// this class holds no logic.
		/// </summary>
		public BubblePaint()
		{
			// Builds the named parts that those triggers target, so it must run before anything
			// else touches the view.
			InitializeComponent();
		}
	}
}
