/*
 * Attaches a platform effect, found through the name "PaintCraft.LongPressEffect", and stores
 * three commands on the target element: one for a long press, one for a plain press and one for a
 * drag, each with its own parameter. All six are attached properties with a null default and
 * one-way binding, so values flow from a binding source onto the element but are not written back.
 * Each pair of static Set and Get helpers wraps one property; the setters skip a null element and
 * the getters return null for one.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace PaintCraft
{
    public class LongPressEffect : RoutingEffect
    {
        public LongPressEffect() : base("PaintCraft.LongPressEffect")
        {
        }

        /// <summary>
        /// Each command has its own separately stored parameter. Setting a command leaves its
        /// parameter null until SetLongPressCommandParameter or a binding supplies one.
        /// </summary>
        public static readonly BindableProperty LongPressCommandProperty =
            BindableProperty.CreateAttached("LongPressCommand", typeof(ICommand), typeof(LongPressEffect), null, BindingMode.OneWay);

        public static readonly BindableProperty LongPressCommandParameterProperty =
            BindableProperty.CreateAttached("LongPressCommandParameter", typeof(object), typeof(LongPressEffect), null, BindingMode.OneWay);

        /// <summary>
        /// The press and drag pairs follow the same pattern, so one element can carry all three
        /// commands at once without one replacing another.
        /// </summary>
        public static readonly BindableProperty PressCommandProperty =
           BindableProperty.CreateAttached("PressCommand", typeof(ICommand), typeof(LongPressEffect), null, BindingMode.OneWay);

        public static readonly BindableProperty PressCommandParameterProperty =
            BindableProperty.CreateAttached("PressCommandParameter", typeof(object), typeof(LongPressEffect), null, BindingMode.OneWay);

        public static readonly BindableProperty DragCommandProperty =
           BindableProperty.CreateAttached("DragCommand", typeof(ICommand), typeof(LongPressEffect), null, BindingMode.OneWay);

        public static readonly BindableProperty DragCommandParameterProperty =
            BindableProperty.CreateAttached("DragCommandParameter", typeof(object), typeof(LongPressEffect), null, BindingMode.OneWay);

        public static void SetLongPressCommand(BindableObject bindable, object value) => bindable?.SetValue(LongPressCommandProperty, value);

        public static ICommand GetLongPressCommand(BindableObject bindable) => (ICommand)bindable?.GetValue(LongPressCommandProperty);

        public static void SetLongPressCommandParameter(BindableObject bindable, object value) =>
            bindable?.SetValue(LongPressCommandParameterProperty, value);

        /// <summary>
        /// Returns the stored object without a cast, so a parameter of any type is accepted.
        /// </summary>
        public static object GetLongPressCommandParameter(BindableObject bindable) => bindable?.GetValue(LongPressCommandParameterProperty);


        public static void SetPressCommand(BindableObject bindable, object value) => bindable?.SetValue(PressCommandProperty, value);

        public static ICommand GetPressCommand(BindableObject bindable) => (ICommand)bindable?.GetValue(PressCommandProperty);

        public static void SetPressCommandParameter(BindableObject bindable, object value) =>
            bindable?.SetValue(PressCommandParameterProperty, value);

        public static object GetPressCommandParameter(BindableObject bindable) => bindable?.GetValue(PressCommandParameterProperty);


        public static void SetDragCommand(BindableObject bindable, object value) => bindable?.SetValue(DragCommandProperty, value);

        public static ICommand GetDragCommand(BindableObject bindable) => (ICommand)bindable?.GetValue(DragCommandProperty);

        public static void SetDragCommandParameter(BindableObject bindable, object value) =>
            bindable?.SetValue(DragCommandParameterProperty, value);

        public static object GetDragCommandParameter(BindableObject bindable) => bindable?.GetValue(DragCommandParameterProperty);
    }
}
