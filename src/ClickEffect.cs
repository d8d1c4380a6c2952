/*
 * Attaches a platform click effect, found through the name "PaintCraft.ClickEffect", and stores a
 * command, its parameter and a pressed flag on the target element as attached properties. The
 * static Set and Get helpers read and write those properties. The setters do nothing for a null
 * element, and the command and parameter getters return null for one.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace PaintCraft
{
    public class ClickEffect : RoutingEffect
    {
        public ClickEffect() : base("PaintCraft.ClickEffect")
        {
        }

        /// <summary>
        /// Defaults to false and binds one way, so a value stored here is not written back to a
        /// binding source.
        /// </summary>
        public static readonly BindableProperty IsPressedProperty =
            BindableProperty.CreateAttached("IsPressed", typeof(bool), typeof(ClickEffect), false, BindingMode.OneWay);

        public static readonly BindableProperty CommandProperty =
            BindableProperty.CreateAttached("Command", typeof(ICommand), typeof(ClickEffect), null, BindingMode.OneWay);

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.CreateAttached("CommandParameter", typeof(object), typeof(ClickEffect), null, BindingMode.OneWay);

        public static void SetCommand(BindableObject bindable, object value) => bindable?.SetValue(CommandProperty, value);

        public static ICommand GetCommand(BindableObject bindable) => (ICommand)bindable?.GetValue(CommandProperty);

        public static void SetCommandParameter(BindableObject bindable, object value) =>
            bindable?.SetValue(CommandParameterProperty, value);

        public static object GetCommandParameter(BindableObject bindable) => bindable?.GetValue(CommandParameterProperty);

        public static void SetIsPressed(BindableObject bindable, object value) => bindable?.SetValue(IsPressedProperty, value);

        public static bool GetIsPressed(BindableObject bindable) => (bool)bindable?.GetValue(IsPressedProperty);
    }
}
