using SkiaSharp;

namespace PaintCraft.Controls.BitmapCanvas {
	/// <summary>
	/// The last two positions of one touch, in canvas coordinates. A class, so a change made on the
	/// instance taken from the touch dictionary is seen there.
	/// </summary>
	public class TouchManipulationInfo {
		public SKPoint PreviousPoint { get; set; }
		public SKPoint NewPoint { get; set; }
	}
}
