/*
 * Holds the touch state kept across calls to ProcessTouchEvent: the active touches keyed by touch
 * id, whether a release should still paint, and a pixel held back until the stroke moves off it or
 * lifts.
 */
using System.Collections.Generic;
using System.Drawing;

namespace PaintCraft.Controls.BitmapCanvas {
    public class TouchHandlerArgs {

		public Dictionary<long, TouchManipulationInfo> Touchs { get { return touchDictionary; } }
		private readonly Dictionary<long, TouchManipulationInfo> touchDictionary = new Dictionary<long, TouchManipulationInfo>();

		public bool PaintOnRelease { get; set; } = true;
		public TouchHandlerArgs() {


		}
		/// <summary>
		/// Null when no pixel is held back.
		/// </summary>
		public Point? ReservedPoint { get; set; }
	}
}
