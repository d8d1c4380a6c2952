/*
 * A routing effect resolved by the name PaintCraft.TouchEffect. OnTouchAction forwards an element
 * and its args to TouchAction and does nothing when no handler is attached.
 */
using Xamarin.Forms;

namespace PaintCraft.Controls.BitmapCanvas {
	public class TouchEffect : RoutingEffect {
		public TouchEffect() : base("PaintCraft.TouchEffect") { }
		public bool Capture { set; get; }

		public event TouchActionEventHandler TouchAction;

		public void OnTouchAction(Element element, TouchActionEventArgs args) =>
			TouchAction?.Invoke(element, args);
	}
}
