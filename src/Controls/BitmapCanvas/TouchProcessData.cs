using System.Collections.Generic;

namespace PaintCraft.Controls.BitmapCanvas {
	/// <summary>
	/// Touches the canvas follows: the ids pressed on the bitmap and the zoom when the last one
	/// was pressed, which tells whether a gesture changed the zoom.
	/// </summary>
	internal class TouchProcessData {
		public float InitialZoom { get; set; }
		public HashSet<long> TouchIds { get; } = new HashSet<long>();
	}
}
