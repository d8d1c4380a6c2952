/*
 * Declares a gesture recognizer that can go in a view's GestureRecognizers. It carries a command
 * and its parameter as ordinary bindable properties with property wrappers.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace PaintCraft
{
    public class LongPressGestureRecognizer : Element, IGestureRecognizer
    {
        public LongPressGestureRecognizer()
        {
        }

        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command),
            typeof(ICommand),
            typeof(LongPressGestureRecognizer));

        /// <summary>
        /// Binds two way, unlike the command, so a value set on the recognizer is written back to
        /// the bound source.
        /// </summary>
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter),
            typeof(object),
            typeof(LongPressGestureRecognizer), null, BindingMode.TwoWay);

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }
    }
}
