/*
 * Builds the item template for the coordinate list. Each item becomes a dimmed image button
 * showing the coordinate's image, its press effect sends the item itself to the view model's
 * CoordinatePressCommand, and a data trigger shows it at full opacity while the item is selected.
 */
using PaintCraft.StaticExtensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PaintCraft.Screens.Paint
{
    public partial class AnimationTranslationDialog : ContentView
    {
        private DataTemplate CreateCoordinateTemplate()
        {
            return new DataTemplate(() =>
            {
                var button = new ImageButton { Opacity = 0.6 };
                button.SetBinding(ImageButton.SourceProperty, "Image");
                // A "." binding passes the whole coordinate, which OnCoordinatePress compares by
                // reference.
                button.SetBinding(ClickEffect.CommandParameterProperty, new Binding("."));
                // The item's own binding context is a coordinate, so the command is read from the
                // collection view's binding context, which is the dialog's view model.
                button.SetBinding(ClickEffect.CommandProperty, new Binding("BindingContext.CoordinatePressCommand", source: PartCollectionView));
                button.SetDynamicResource(VisualElement.StyleProperty, "TranslationButton");
                button.Effects.Add(new ClickEffect());

                var selectedTrigger = new DataTrigger(typeof(ImageButton))
                {
                    Binding = new Binding("IsSelected"),
                    Value = true
                };
                // Full opacity overrides the 0.6 base only while IsSelected is true, and the
                // trigger restores 0.6 once it turns false.
                selectedTrigger.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 1d });
                button.Triggers.Add(selectedTrigger);

                return button;
            });
        }
    }
}
