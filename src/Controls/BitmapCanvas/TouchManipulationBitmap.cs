/*
 * Holds the drawing bitmap together with the view matrix that places it on a canvas, and turns
 * touch events into view changes or pixel edits. ProcessTouchEvent keeps the active touches in a
 * TouchHandlerArgs and calls Manipulate on each move and release. One finger moves the view in
 * Move mode and paints, erases or flood-fills in the drawing modes, while two fingers transform
 * the view through TouchManager. Pixel edits go straight into the bitmap and are also recorded in
 * manipulation, whose old colors let the stroke be undone; that record is handed out when the last
 * finger lifts. The remaining methods resize, crop, copy and clear the bitmap.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using SkiaSharp;
using EXPoint = SkiaSharp.SKPoint;

namespace PaintCraft.Controls.BitmapCanvas {
	internal class TouchManipulationBitmap {

		/// <summary>
		/// SetSizeBitmap, Crop and SetBitmap replace this wholesale, so a bitmap obtained earlier
		/// from GetBitmap may no longer be the one being edited.
		/// </summary>
		private SKBitmap bitmap;
		/// <summary>
		/// Undo record of the current stroke. It is created on a first press that hits the bitmap
		/// in Pen, Eraser or Fill mode and is filled by Manipulate.
		/// </summary>
		public BitmapSetPixelCollectionModifiedHandlerArgs manipulation;
		private TouchHandlerArgs handler = new TouchHandlerArgs();

		public TouchManipulationBitmap(SKBitmap bitmap) {
			this.bitmap = bitmap;
			this.Reset();
			this.TouchManager = new TouchManipulationManager {
				Mode = TouchManipulationMode.ScaleRotate
			};
		}

		public TouchManipulationManager TouchManager { get; set; }

		/// <summary>
		/// Maps bitmap pixel coordinates to canvas coordinates. Paint draws through it, HitTest
		/// inverts it, and every manipulation post-concatenates a delta onto it.
		/// </summary>
		public SKMatrix Matrix { get; set; }

		public void Paint(SKCanvas canvas) {
			// Save and Restore leave the canvas transform unchanged for whatever is drawn
			// afterwards.
			canvas.Save();
			var m = this.Matrix;
			canvas.Concat(ref m);
			canvas.DrawBitmap(bitmap, 0, 0);
			canvas.Restore();
		}

		public bool HitTest(SKPoint location, out Point pixel) {
			SKMatrix inverse;

			if (this.Matrix.TryInvert(out inverse)) {
				// With the initial 20x scale, canvas point (45,61) maps to (2.25,3.05) and pixel
				// (2,3). The result is tested on the unrounded point, so x = -0.5 truncates to
				// pixel 0 but returns false.
				var p = inverse.MapPoint(location);
				var target = new SKRect(0, 0, bitmap.Width, bitmap.Height);
				pixel = new Point((int) p.X, (int) p.Y);
				return target.Contains(p);
			}
			pixel = new Point();
			return false;
		}

		/// <summary>
		/// Returns the stroke's undo record only on the Released of its last touch. Every other
		/// event returns null.
		/// </summary>
		public BitmapModifiedHandlerArgs ProcessTouchEvent(long id, TouchActionType type, SKPoint location, BitmapCanvasControlMode mode, SKColor color) {
			switch (type) {
				case TouchActionType.Pressed:
					var touchInfo = default(TouchManipulationInfo);
					// A first press clears the last stroke's record, so a press that starts none, as one
					// outside the bitmap, does not return it again on release. A second finger joins the
					// stroke and keeps its record.
					if (this.handler.Touchs.Count == 0) {
						this.manipulation = null;
					}
					switch (mode) {
						case BitmapCanvasControlMode.Pen:
						case BitmapCanvasControlMode.Eraser:
							// A first press off the bitmap leaves the record null, so Manipulate
							// paints nothing for this stroke.
							if (this.manipulation == null && this.HitTest(location, out _)) {
								this.manipulation = new BitmapSetPixelCollectionModifiedHandlerArgs(mode == BitmapCanvasControlMode.Pen ? color : SKColors.White);
							}
							break;
						case BitmapCanvasControlMode.Fill:
							if (this.manipulation == null && this.HitTest(location, out _)) {
								this.manipulation = new BitmapSetPixelCollectionModifiedHandlerArgs(color);
							}
							break;
						default:
							// Move and the modes that draw nothing clear the record, so their release
							// returns null.
							this.manipulation = null;
							break;
					}
					touchInfo = new TouchManipulationInfo { PreviousPoint = location, NewPoint = location };
					// Each press re-arms paint-on-release. A first finger reserves its pixel, so a
					// stroke that leaves it at once still paints it; a second finger drops it.
					this.handler.PaintOnRelease = true;
					this.handler.ReservedPoint = this.handler.Touchs.Count == 0 && this.HitTest(location, out var pressed) ? pressed : (Point?) null;

					// A repeated Pressed for an id already held replaces its state instead of
					// adding a duplicate.
					if (this.handler.Touchs.ContainsKey(id)) {
						this.handler.Touchs[id] = touchInfo;
					}
					else {
						this.handler.Touchs.Add(id, touchInfo);
					}

					return null;

				case TouchActionType.Moved:
					// Moved and Released need an earlier Pressed for the same id, because the
					// dictionary indexer throws KeyNotFoundException otherwise. NewPoint is set
					// before Manipulate reads every touch, and PreviousPoint is advanced
					// afterwards.
					var info = this.handler.Touchs[id];
					info.NewPoint = location;
					Manipulate(type, mode, color);
					info.PreviousPoint = info.NewPoint;
					return null;

				case TouchActionType.Released:
					var info2 = this.handler.Touchs[id];
					info2.NewPoint = location;
					Manipulate(type, mode, color);
					// The touch is removed only after Manipulate, so it still counts; lifting one
					// of two fingers therefore runs the two-finger branch.
					this.handler.Touchs.Remove(id);
					// The record is returned once, when the last finger lifts.
					return this.handler.Touchs.Count == 0 ? manipulation : null;

				case TouchActionType.Cancelled:
					// A cancelled touch is dropped without a final Manipulate, so no last pixel is
					// painted and the record is not returned.
					this.handler.Touchs.Remove(id);
					return null;
			}

			return null;
		}

		private BitmapModifiedHandlerArgs Manipulate(TouchActionType type, BitmapCanvasControlMode mode, SKColor color) {
			// The touch count picks one-finger or two-finger behaviour; with more than two
			// touches, only touches[0] and touches[1] are used.
			var touches = new TouchManipulationInfo[handler.Touchs.Count];
			handler.Touchs.Values.CopyTo(touches, 0);

			var mtx = SKMatrix.MakeIdentity();
			var result = default(BitmapModifiedHandlerArgs);

			if (touches.Length == 1) {
				var previousPoint = touches[0].PreviousPoint;
				var newPoint = touches[0].NewPoint;
				// The bitmap centre mapped into canvas space.
				var pivotPoint = this.Matrix.MapPoint(bitmap.Width / 2, bitmap.Height / 2);

				switch (mode) {
					case BitmapCanvasControlMode.Move:
						mtx = TouchManager.OneFingerManipulate(previousPoint, newPoint, pivotPoint);
						break;
					case BitmapCanvasControlMode.Pen:
					case BitmapCanvasControlMode.Eraser:

						if (this.manipulation == null) {
							break;
						}

						if (!this.HitTest(newPoint, out var location)) {
							break;
						}

						// Unless this release should paint, staying on the previous pixel only
						// reserves it. Example: a press on (2,3) reserves it, and moves within
						// (2,3) paint nothing; moving to (3,3) paints (2,3) and then (3,3). A
						// release that paints (3,3) again is ignored by Add, which keeps the first
						// old color.
						if (type != TouchActionType.Released || !this.handler.PaintOnRelease) {
							if (this.HitTest(previousPoint, out var previousLocation) && previousLocation == location) {
								this.handler.ReservedPoint = previousLocation;
								break;
							}
						}

						// The reserved pixel is painted first so that the pixel the stroke just
						// left is not skipped.
						if (this.handler.ReservedPoint != null) {
							var pixel = this.handler.ReservedPoint.Value;
							var previousColor = bitmap.GetPixel(pixel.X, pixel.Y);
							bitmap.SetPixel(pixel.X, pixel.Y, mode == BitmapCanvasControlMode.Pen ? color : SKColors.White);
							this.manipulation.Add(pixel.X, pixel.Y, previousColor);
							this.handler.ReservedPoint = null;
						}

						this.handler.PaintOnRelease = true;

						var oldColor = bitmap.GetPixel(location.X, location.Y);
						bitmap.SetPixel(location.X, location.Y, mode == BitmapCanvasControlMode.Pen ? color : SKColors.White);
						this.manipulation.Add(location.X, location.Y, oldColor);
						break;
					case BitmapCanvasControlMode.Fill:
						if (this.manipulation == null) {
							break;
						}

						if (!this.HitTest(newPoint, out var location2)) {
							break;
						}

						// Uses the same same-pixel rule as Pen, so the fill runs when the touch
						// reaches a new pixel or on a release that should paint.
						if (type != TouchActionType.Released || !this.handler.PaintOnRelease) {
							if (this.HitTest(previousPoint, out var previousLocation) && previousLocation == location2) {
								this.handler.ReservedPoint = previousLocation;
								break;
							}
						}

						// The touched pixel's current color is the region to replace. Later fills
						// in the same stroke skip pixels already at the fill color.
						var oldColorValue = bitmap.GetPixel(location2.X, location2.Y);

						this.OnFill(location2, oldColorValue, color, manipulation);

						result = manipulation;

						break;
				}

			}
			else if (touches.Length >= 2) {
				if (mode == BitmapCanvasControlMode.Move
					|| mode == BitmapCanvasControlMode.Pen
					|| mode == BitmapCanvasControlMode.Eraser
					|| mode == BitmapCanvasControlMode.Fill
					|| mode == BitmapCanvasControlMode.Pipet) {

					// The touch that did not move is the anchor, and the other touch's movement
					// drives the transform. If touches[0] moved, touches[1] is taken as the
					// anchor.
					var index = touches[0].NewPoint == touches[0].PreviousPoint ? 0 : 1;

					var newPoint1 = touches[index].NewPoint;
					var newPoint2 = touches[1 - index].NewPoint;
					var previousPoint2 = touches[1 - index].PreviousPoint;
					// After a two-finger gesture, the closing release paints only if it reaches a
					// new pixel, as a move would.
					this.handler.PaintOnRelease = false;
					mtx = TouchManager.TwoFingerManipulate(previousPoint2, newPoint2, newPoint1);
				}
			}

			var previousMatrix = this.Matrix;
			// The delta is applied in canvas space after the existing transform. Paths that set no
			// delta leave mtx as identity, so the matrix stays unchanged.
			SKMatrix.PostConcat(ref previousMatrix, mtx);
			this.Matrix = previousMatrix;

			return result;
		}

		public void SetPixel(int x, int y, SKColor color) {
			bitmap.SetPixel(x, y, color);
		}

		public SKColor GetPixel(int x, int y) {
			return bitmap.GetPixel(x, y);
		}

		public Size GetSize() {
			return new Size(bitmap.Width, bitmap.Height);
		}

		public void SetSizeBitmap(Size size) {
			// Pixels overlapping the old bitmap are kept from its top-left and any new area is
			// white, so shrinking drops the right and bottom edges.
			var tmpBitmap = new SKBitmap(size.Width, size.Height);

			for (int y = 0; y < tmpBitmap.Height; y++)
				for (int x = 0; x < tmpBitmap.Width; x++) {
					SKColor color = SKColors.White;
					if (bitmap.Width > x && bitmap.Height > y) {
						color = bitmap.GetPixel(x, y);
					}

					tmpBitmap.SetPixel(x, y, color);
				}

			bitmap = tmpBitmap;
		}

		public Dictionary<Point, SKColor> Fill(Rectangle r, SKColor color) {
			// Returns each pixel's previous color keyed by position. r must lie inside the bitmap,
			// because no bounds are checked here.
			var modified = new Dictionary<Point, SKColor>();
			for (int y = 0; y < r.Height; y++) {
				for (int x = 0; x < r.Width; x++) {
					var px = x + r.X;
					var py = y + r.Y;
					var oldColor = bitmap.GetPixel(px, py);
					modified.Add(new Point(px, py), oldColor);
					bitmap.SetPixel(px, py, color);
				}
			}

			return modified;
		}

		public Size Crop(Rectangle r) {
			// Parts of r past the right or bottom edge become white. The bitmap is replaced, and
			// its new size is returned.
			var tmpBitmap = new SKBitmap(r.Width, r.Height);

			for (int y = 0; y < r.Height; y++) {
				for (int x = 0; x < r.Width; x++) {
					SKColor color = SKColors.White;
					var px = x + r.X;
					var py = y + r.Y;
					if (bitmap.Width > px && bitmap.Height > py) {
						color = bitmap.GetPixel(px, py);
					}

					tmpBitmap.SetPixel(x, y, color);
				}
			}

			bitmap = tmpBitmap;
			return new Size(r.Width, r.Height);
		}

		public SKBitmap Extract(Rectangle r) {
			// White source pixels and pixels past the right or bottom edge are not written into
			// the new bitmap.
			var extracted = new SKBitmap(r.Width, r.Height);

			for (int y = 0; y < r.Height; y++) {
				for (int x = 0; x < r.Width; x++) {
					SKColor color = SKColors.White;
					var px = x + r.X;
					var py = y + r.Y;
					if (bitmap.Width > px && bitmap.Height > py) {
						color = bitmap.GetPixel(px, py);
						if (color != SKColors.White) {
							extracted.SetPixel(x, y, color);
						}
					}
				}
			}

			return extracted;
		}

		public void CleanBitmap() {
			// Whitens every pixel, and Reset then restores the initial view.
			for (int y = 0; y < bitmap.Height; y++)
				for (int x = 0; x < bitmap.Width; x++) {
					bitmap.SetPixel(x, y, SKColors.White);
				}

			this.Reset();
		}

		public void SetBitmap(SKBitmap b, bool resetTransformation) {
			// b is swapped in without copying; resetTransformation restores the initial view
			// matrix.
			bitmap = b;

			if (resetTransformation) {
				this.Reset();
			}
		}

		public void SetBitmap(SKBitmap b) {
			this.SetBitmap(b, true);
		}

		public Dictionary<Point, BitmapSetPixelCollectionModifiedHandlerArgs.ReplaceColor> DrawBitmap(SKBitmap b, Rectangle area, Point destination) {
			// Source pixels equal to SKColors.Empty keep the destination color, and only the right
			// and bottom edges are checked. Example: area (4,4,2,2) drawn at (10,0) puts b's pixel
			// (4,4) at (10,0) and b's pixel (5,5) at (11,1).
			var modified = new Dictionary<Point, BitmapSetPixelCollectionModifiedHandlerArgs.ReplaceColor>();
			var offsetX = 0;
			var offsetY = 0;
			for (int y = 0; y < area.Height; y++) {
				for (int x = 0; x < area.Width; x++) {

					var color = b.GetPixel(x + area.X, y + area.Y);
					var px = destination.X + offsetX;
					var py = destination.Y + offsetY;
					if (px < bitmap.Width && py < bitmap.Height) {
						var oldColor = bitmap.GetPixel(px, py);
						var newColor = color == SKColors.Empty ? oldColor : color;

						bitmap.SetPixel(px, py, newColor);
						modified.Add(new Point(px, py), new BitmapSetPixelCollectionModifiedHandlerArgs.ReplaceColor {
							X = px,
							Y = py,
							NewColor = newColor,
							OldColor = oldColor
						});
					}

					offsetX++;
				}
				offsetY++;
				offsetX = 0;
			}

			return modified;
		}

		public SKBitmap GetBitmap() {
			return bitmap;
		}

		private void OnFill(Point p, SKColor oldColor, SKColor selectedColor, BitmapSetPixelCollectionModifiedHandlerArgs args) {
			// oldColor is the touched pixel's color, read before the fill; the size bounds the
			// neighbour checks.
			FloodFill(oldColor, selectedColor, this.GetSize(), p, args);
		}

		/// <summary>
		/// Four-neighbour flood fill. Neighbours are queued on a stack, not the call stack, when
		/// they match origin, and a neighbour already painted by an earlier branch is stopped by the
		/// target check. If the start pixel already equals target, nothing is written.
		/// </summary>
		private bool FloodFill(SKColor origin, SKColor target, System.Drawing.Size size, Point p, BitmapSetPixelCollectionModifiedHandlerArgs args) {
			var c = bitmap.GetPixel(p.X, p.Y);
			if (c == target) {
				return false;
			}

			var pending = new Stack<Point>();
			pending.Push(p);
			while (pending.Count > 0) {
				p = pending.Pop();
				c = bitmap.GetPixel(p.X, p.Y);
				if (c == target) {
					continue;
				}

				bitmap.SetPixel(p.X, p.Y, target);
				args.Add(p.X, p.Y, c);

				// Example: filling a white 3x1 row with red from (1,0) paints (1,0) and pushes
				// (0,0) and then (2,0). (2,0) is popped and painted first, then (0,0), and neither
				// pushes (1,0) again because it is already red.
				if (p.X > 0 && bitmap.GetPixel(p.X - 1, p.Y) == origin) {
					pending.Push(new Point(p.X - 1, p.Y));
				}

				if (p.X < size.Width - 1 && bitmap.GetPixel(p.X + 1, p.Y) == origin) {
					pending.Push(new Point(p.X + 1, p.Y));
				}

				if (p.Y > 0 && bitmap.GetPixel(p.X, p.Y - 1) == origin) {
					pending.Push(new Point(p.X, p.Y - 1));
				}

				if (p.Y < size.Height - 1 && bitmap.GetPixel(p.X, p.Y + 1) == origin) {
					pending.Push(new Point(p.X, p.Y + 1));
				}
			}

			return true;
		}

		private void Reset() {
			this.Matrix = SKMatrix.MakeIdentity();
			// Each bitmap pixel then covers 20 by 20 canvas units.
			this.Matrix = SKMatrix.CreateScale(20, 20);
		}
	}
}
