/*
 * Builds the data template that turns each command object into a toggle image button. The button
 * binds the command's image, toggle flags and accessibility text by property name, and takes its
 * look from the shared toggle button style as a dynamic resource.
 */
using PaintCraft.Screens.Paint;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PaintCraft.Screens.Paint
{
    public partial class BubblePaint : ContentView
    {
        private DataTemplate CreateCommandTemplate()
        {
            return new DataTemplate(() =>
            {
                var button = new ToggleButtonEx();
                button.SetBinding(ImageButton.SourceProperty, "Image");
                button.SetDynamicResource(VisualElement.StyleProperty, "DefaultToogleButton");
                // An empty Binding binds to the data context itself, so the command object that
                // supplies the other bound properties is also the button's command.
                button.SetBinding(ImageButton.CommandProperty, new Binding());
                button.SetBinding(ToggleButtonEx.IsToogleActiveProperty, "IsToogleActive");
                // Two-way, so toggling the button writes IsChecked back into the command object.
                button.SetBinding(ToggleButtonEx.IsCheckedProperty, "IsChecked", BindingMode.TwoWay);
                button.SetBinding(AutomationProperties.HelpTextProperty, "AccesibilityMessage");
                return button;
            });
        }
    }
}
