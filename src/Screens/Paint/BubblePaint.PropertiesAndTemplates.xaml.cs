/*
 * Part of the BubblePaint view. It registers two boolean bindable properties and builds three data
 * templates: one for the drawing canvas, one for the animation viewer and one for image command
 * buttons. Each template creates a new view each time it is used and connects it through bindings.
 * The canvas and animation views take their BindingContext from the templated parent, so their
 * other binding paths resolve against that parent's context.
 */
using System.IO;
using Newtonsoft.Json;
using PaintCraft.Controls.BitmapCanvas;
using PaintCraft.Resources;
using PaintCraft.Screens;
using PaintCraft.Screens.Paint;
using SkiaSharp;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Diagnostics;

namespace PaintCraft.Screens.Paint
{
	public partial class BubblePaint : ContentView
    {		
		#region DependencyProperty ShowDynamicBar
		/// <summary>
		/// Defaults to false and binds one way. Changes are handled by OnShowDynamicBarChanged.
		/// </summary>
		public static readonly BindableProperty ShowDynamicBarProperty = BindableProperty.Create(nameof(ShowDynamicBar), typeof(bool), typeof(BubblePaint), false, BindingMode.OneWay, propertyChanged: OnShowDynamicBarChanged);			
        #endregion
        
        #region DependencyProperty ShowSelectionBar
        /// <summary>
        /// Defaults to false and binds one way. Changes go to OnShowSelectionBarChanged.
        /// </summary>
        public static readonly BindableProperty ShowSelectionBarProperty = BindableProperty.Create(nameof(ShowSelectionBar), typeof(bool), typeof(BubblePaint), false, BindingMode.OneWay, propertyChanged: OnShowSelectionBarChanged);			
        #endregion

        #region Templates
        private static DataTemplate CreateCanvasTemplate()
        {
            return new DataTemplate(() =>
            {
                var canvas = new BitmapCanvasControl();
                // Taking the templated parent's BindingContext makes the paths below, including
                // the "." document binding, resolve against the parent's context object.
                canvas.SetBinding(BindableObject.BindingContextProperty, new Binding("BindingContext", source: RelativeBindingSource.TemplatedParent));
                canvas.SetBinding(BitmapCanvasControl.DisplayGridProperty, new Binding("DisplayGrid"));
                canvas.SetBinding(BitmapCanvasControl.DocumentProperty, new Binding("."));
                // OneWayToSource, so the canvas reports its selection state to the context but
                // never reads it back.
                canvas.SetBinding(BitmapCanvasControl.HasSelectionProperty, new Binding("HasSelection", BindingMode.OneWayToSource));
                canvas.SetBinding(BitmapCanvasControl.ModeProperty, new Binding("BitmapMode"));
                // TwoWay, so a color changed on the canvas and one set in the context stay in
                // step.
                canvas.SetBinding(BitmapCanvasControl.SelectedColorProperty, new Binding("SelectedColor", BindingMode.TwoWay));
                canvas.HorizontalOptions = LayoutOptions.FillAndExpand;
                canvas.VerticalOptions = LayoutOptions.FillAndExpand;
                canvas.BackgroundColor = Color.Transparent;
                return canvas;
            });
        }

        private static DataTemplate CreateAnimationTemplate()
        {
            return new DataTemplate(() =>
            {
                var viewer = new AnimationViewer();
                // Places the viewer in the second column when its host is a Grid.
                Grid.SetColumn(viewer, 1);
                viewer.SetBinding(BindableObject.BindingContextProperty, new Binding("BindingContext", source: RelativeBindingSource.TemplatedParent));
                viewer.SetBinding(AnimationViewer.ItemsSourceProperty, new Binding("Parts", BindingMode.OneWay));
                return viewer;
            });
        }

        private static DataTemplate CreateCommandButtonTemplate()
        {
            return new DataTemplate(() =>
            {
                var button = new ImageButton();
                button.SetBinding(ImageButton.SourceProperty, new Binding("Image"));
                // Binding to "." makes the item itself the command that the ClickEffect added
                // below runs.
                button.SetBinding(ClickEffect.CommandProperty, new Binding("."));
                // Set as a dynamic resource, so the style follows later changes to the
                // DefaultImageButton resource.
                button.SetDynamicResource(VisualElement.StyleProperty, "DefaultImageButton");
                button.SetBinding(AutomationProperties.HelpTextProperty, new Binding("AccesibilityMessage"));
                button.Effects.Add(new ClickEffect());
                return button;
            });
        }
        #endregion
		
	}
}
