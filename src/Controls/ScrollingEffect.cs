/*
 * Declares a routing effect registered under the name "PaintCraft.ScrollingEffect" with an
 * attached LastScroll timestamp. IsScrolling compares that timestamp with the current local time.
 */
using System;
using Xamarin.Forms;

namespace PaintCraft.Controls
{
    public class ScrollingEffect : RoutingEffect
    {
        public ScrollingEffect() : base("PaintCraft.ScrollingEffect")
        {
        }

        public static readonly BindableProperty LastScrollProperty =
            BindableProperty.CreateAttached("LastScroll", typeof(DateTime), typeof(ScrollingEffect),
                default(DateTime), BindingMode.OneWay);

        public static void SetLastScroll(BindableObject bindable, object value)
            => bindable?.SetValue(LastScrollProperty, value);

        public static DateTime GetLastScroll(BindableObject bindable)
            => (DateTime)bindable?.GetValue(LastScrollProperty);

        public static bool IsScrolling(BindableObject bindable)
        {
            var lastScroll = GetLastScroll(bindable);
            // An element counts as scrolling for one second after its last recorded scroll. A
            // scroll 0.8 s ago returns true, one 1.5 s ago returns false, and the default DateTime
            // also returns false.
            return DateTime.Now - lastScroll < TimeSpan.FromSeconds(1);
        }
    }
}
