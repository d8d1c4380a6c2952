/*
 * Holds two flags, both true by default, for rendering and invalidating the grid.
 */
namespace PaintCraft.Controls.BitmapCanvas {
	public class InvalidateArgs {
		public bool RenderGrid { get; set; } = true;
		public bool InvalidateGrid { get; set; } = true;
	}
}
