/*
 * Attaches a platform effect, found through the name "PaintCraft.TintImageEffect", and stores the
 * tint colour on the element as a one-way attached property, read and written through the static
 * helpers.
 */
using Xamarin.Forms;

namespace PaintCraft
{
    public class TintImageEffect : RoutingEffect
    {
        public static readonly BindableProperty TintColorProperty =
            BindableProperty.CreateAttached("TintColor", typeof(Color), typeof(TintImageEffect), null, BindingMode.OneWay);

        public static void SetTintColor(BindableObject bindable, object value) => bindable?.SetValue(TintColorProperty, value);

        public static Color GetTintColor(BindableObject bindable) => (Color)bindable?.GetValue(TintColorProperty);

        public TintImageEffect() : base("PaintCraft.TintImageEffect")
        {
        }
    }
}
