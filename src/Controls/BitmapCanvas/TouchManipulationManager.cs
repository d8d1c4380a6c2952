using System;
using SkiaSharp;

namespace PaintCraft.Controls.BitmapCanvas {
	/// <summary>
	/// Turns the movement of touches into the change of the bitmap matrix. The caller
	/// post-concatenates the returned matrix onto its own, so the change is in canvas coordinates.
	/// </summary>
	public class TouchManipulationManager {

		public TouchManipulationMode Mode { get; set; }

		/// <summary>
		/// One finger pans by the distance it moved; the pivot plays no part in a pan.
		/// </summary>
		public SKMatrix OneFingerManipulate(SKPoint prevPoint, SKPoint newPoint, SKPoint pivotPoint) {
			var delta = newPoint - prevPoint;
			return SKMatrix.CreateTranslation(delta.X, delta.Y);
		}

		/// <summary>
		/// The moving finger scales about the pivot, the finger that stayed, by the ratio of its
		/// distances from it: from 10 to 20 doubles the zoom. ScaleRotate also turns by the change
		/// of its angle around the pivot. A NaN or infinite scale, as with a finger on the pivot,
		/// is skipped.
		/// </summary>
		public SKMatrix TwoFingerManipulate(SKPoint prevPoint, SKPoint newPoint, SKPoint pivotPoint) {
			var touchMatrix = SKMatrix.CreateIdentity();
			var oldVector = prevPoint - pivotPoint;
			var newVector = newPoint - pivotPoint;

			if (Mode == TouchManipulationMode.ScaleRotate) {
				var angle = Math.Atan2(newVector.Y, newVector.X) - Math.Atan2(oldVector.Y, oldVector.X);
				touchMatrix = SKMatrix.CreateRotation((float) angle, pivotPoint.X, pivotPoint.Y);
			}

			var scale = newVector.Length / oldVector.Length;
			if (!float.IsNaN(scale) && !float.IsInfinity(scale)) {
				touchMatrix = touchMatrix.PostConcat(SKMatrix.CreateScale(scale, scale, pivotPoint.X, pivotPoint.Y));
			}

			return touchMatrix;
		}
	}
}
