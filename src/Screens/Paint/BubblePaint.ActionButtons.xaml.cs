/*
 * Builds the controls for action buttons: three static factories each create a fresh control with
 * no shared state, whose bindings resolve against the item later set as its binding context. Plain
 * and enabled-aware image buttons differ only in the IsEnabled binding, while the toggle adds
 * two-way checked state and a themed background.
 */
using PaintCraft.Controls.BitmapCanvas;
using PaintCraft.Resources;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace PaintCraft.Screens.Paint
{
    public partial class BubblePaint : ContentView
    {
		/// <summary>
		/// Like LoadActionButton, but it also disables the button whenever the bound item's
		/// CanExecuteValue is false.
		/// </summary>
		private static object LoadEnabledActionButton()
		{
			var button = new ImageButton();
			button.SetBinding(ImageButton.SourceProperty, "Image");
			// The "." path binds the whole item, so the item itself serves as the command.
			button.SetBinding(ClickEffect.CommandProperty, ".");
			button.SetBinding(VisualElement.IsEnabledProperty, "CanExecuteValue");
			button.SetDynamicResource(VisualElement.StyleProperty, "DefaultImageButton");
			button.SetBinding(AutomationProperties.HelpTextProperty, "AccesibilityMessage");
			button.Effects.Add(new ClickEffect());
			return button;
		}

		private static object LoadActionButton()
		{
			var button = new ImageButton();
			button.SetBinding(ImageButton.SourceProperty, "Image");
			button.SetBinding(ClickEffect.CommandProperty, ".");
			button.SetDynamicResource(VisualElement.StyleProperty, "DefaultImageButton");
			button.SetBinding(AutomationProperties.HelpTextProperty, "AccesibilityMessage");
			button.Effects.Add(new ClickEffect());
			return button;
		}

		/// <summary>
		/// The toggle gets a fixed 50 by 50 size instead of the shared image-button style.
		/// </summary>
		private static object LoadToggleButton()
		{
			var toggle = new ToggleButton
			{
				WidthRequest = 50d,
				HeightRequest = 50d
			};
			toggle.SetBinding(ToggleButton.ImageProperty, "Image");
			toggle.SetBinding(ToggleButton.CommandProperty, ".");
			toggle.SetBinding(AutomationProperties.HelpTextProperty, "AccesibilityMessage");
			toggle.SetBinding(ToggleButton.IsToogleActiveProperty, "IsToogleActive");
			// TwoWay writes user toggles back to the item's IsChecked.
			toggle.SetBinding(ToggleButton.IsCheckedProperty, "IsChecked", BindingMode.TwoWay);

			var background = new LinearGradientBrush
			{
				StartPoint = new Point(0, 0),
				EndPoint = new Point(1, 1)
			};
			// This gradient runs diagonally from light grey at the top-left corner to dark grey by
			// the midpoint, then stays dark to the bottom-right corner.
			background.GradientStops.Add(new GradientStop(Color.FromRgb(211, 211, 211), 0f));
			background.GradientStops.Add(new GradientStop(Color.FromRgb(89, 87, 89), 0.5f));
			background.GradientStops.Add(new GradientStop(Color.FromRgb(89, 87, 89), 1f));

			// The source-less binding reads Tag from the item, not from the control.
			var trigger = new DataTrigger(typeof(ToggleButton))
			{
				Binding = new Binding("Tag"),
				Value = "Minecraft"
			};
			trigger.Setters.Add(new Setter
			{
				Property = VisualElement.BackgroundProperty,
				Value = background
			});
			toggle.Triggers.Add(trigger);
			return toggle;
		}
    }
}
