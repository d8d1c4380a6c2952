/*
 * Adds nothing to BitmapHandlerArgs beyond passing the control to its base.
 */
namespace PaintCraft.Controls.BitmapCanvas
{
	public class SelectedRectangleChanged : BitmapHandlerArgs {

		public SelectedRectangleChanged(BitmapCanvasControl control) : base(control) {
		}
	}
}
