/*
 * Tracks a rectangular selection on a TouchManipulationBitmap and where it is being dragged to.
 * The rectangle is stored as a corner and a signed size, where a non-negative size covers one
 * pixel more than its value. GetNormalizedSelection and GetNormalizedTranslationSelection turn it
 * into ordinary rectangles; the second one is shifted by the drag from TouchPoint to
 * DestinationPoint until Done freezes it. The coerce and crop methods clip that moved rectangle to
 * the bitmap. ApplyTransformation lifts the selected pixels into Source on first use and then
 * rotates or mirrors them there.
 */
using SkiaSharp;
using System;
using System.Drawing;
using System.Linq;

namespace PaintCraft.Controls.BitmapCanvas {
	internal class BitmapSelectionHandlerArgs : BitmapModifiedHandlerArgs {
		/// <summary>
		/// Corner plus signed size. With X=10, Width 3 covers pixels 10 to 13, and Width -3 covers
		/// pixels 8 to 10, ending at X.
		/// </summary>
		private Rectangle origin;
		private TouchManipulationBitmap bitmap;
		/// <summary>
		/// Captured once at construction; the clip methods keep using it even if the bitmap is
		/// later resized.
		/// </summary>
		private Size bitmapSize;

		private bool isDone = false;

		public BitmapSelectionHandlerArgs(Rectangle origin, TouchManipulationBitmap bitmap) : base(null)
		{
			this.origin = origin;
			this.bitmap = bitmap;
			this.bitmapSize = bitmap.GetSize();
			this.StartPoint = origin.Location;
		}

		// Translation
		public Point DestinationPoint { get; set; }

		public Point TouchPoint { get; set; }

		// Selection
		public Rectangle Origin { get { return origin; } }
		public Point StartPoint { get; set; }

		// Current selection
		public SKBitmap Source { get; set; }
		public bool IsClone { get; set; }

		public bool IsHit(Point p, bool setStart) {
			// With setStart, StartPoint is pinned to the corner the selection has been dragged to.
			var r1 = this.GetNormalizedTranslationSelection();
			if (setStart) {
				this.StartPoint = r1.Location;
			}
			return r1.AbsContains(p);
		}

		public void Resize(int w, int h) {
			// A negative size -W spans W pixels up to the origin (see Normalize), so a drag back
			// over the origin counts one more.
			this.origin.Width = w < 0 ? w - 1 : w;
			this.origin.Height = h < 0 ? h - 1 : h;
		}

		public void Translation(int x, int y) {
			this.DestinationPoint = new Point(x, y);
		}

		public void Normalize() {
			// Keeps the same pixels but makes the size non-negative, then clears the drag so the
			// translation offset becomes zero. Example: X=10, Width -3 becomes X=8, Width 2, which
			// still covers pixels 8 to 10.
			var x = this.Origin.Width >= 0 ? this.Origin.X : this.Origin.X + this.Origin.Width + 1;
			var y = this.Origin.Height >= 0 ? this.Origin.Y : this.Origin.Y + this.Origin.Height + 1;
			var w = this.Origin.Width >= 0 ? this.Origin.Width : -this.Origin.Width - 1;
			var h = this.Origin.Height >= 0 ? this.Origin.Height : -this.Origin.Height - 1;
			this.origin = new Rectangle(x, y, w, h);
			this.StartPoint = this.origin.Location;
			this.TouchPoint = new Point(0, 0);
			this.Translation(0, 0);
		}

		public Rectangle GetNormalizedSelection() {
			var x = this.Origin.Width >= 0 ? this.Origin.X : this.Origin.X + this.Origin.Width + 1;
			var y = this.Origin.Height >= 0 ? this.Origin.Y : this.Origin.Y + this.Origin.Height + 1;
			// Converts to an exclusive width: Width 3 gives 4 and Width -3 gives 3, matching the
			// pixel counts above.
			var w = this.Origin.Width >= 0 ? this.Origin.Width + 1 : -this.Origin.Width;
			var h = this.Origin.Height >= 0 ? this.Origin.Height + 1 : -this.Origin.Height;

			return new Rectangle(x, y, w, h);
		}

		public Rectangle GetNormalizedTranslationSelection() {
			// The rectangle moves by DestinationPoint minus TouchPoint. Example: StartPoint (5,5),
			// TouchPoint (10,10) and DestinationPoint (14,12) give the corner (9,7).
			var dx = TouchPoint.X - DestinationPoint.X;
			var dy = TouchPoint.Y - DestinationPoint.Y;
			var s = this.isDone ? this.StartPoint : new Point(StartPoint.X - dx, StartPoint.Y - dy);
			// Once Source has been extracted, its size sets the extent, and a rotation may have
			// swapped that size.
			var w = this.Source != null ? this.Source.Width : ((this.Origin.Width + 1));
			var h = this.Source != null ? this.Source.Height : ((this.Origin.Height + 1));

			var sr = new Rectangle(s.X, s.Y, w, h);
			var x = sr.Width >= 0 ? sr.X : sr.X + sr.Width + 1;
			var y = sr.Height >= 0 ? sr.Y : sr.Y + sr.Height + 1;
			var wn = sr.Width >= 0 ? sr.Width : -sr.Width;
			var hn = sr.Height >= 0 ? sr.Height : -sr.Height;

			return new Rectangle(x, y, wn, hn);
		}

		public Rectangle GetCoerceSelection() {
			var r = this.GetNormalizedTranslationSelection();
			var x = r.X;
			var y = r.Y;
			// Clips only the right and bottom edges to the bitmap and leaves a negative corner for
			// GetActiveSelection. Example: bitmap width 32, X=30 and Width 5 give Width 2.
			var width = r.X + r.Width > bitmapSize.Width ? bitmapSize.Width - r.X : r.Width;
			var height = r.Y + r.Height > bitmapSize.Height ? bitmapSize.Height - r.Y : r.Height;
			return new Rectangle(x, y, width, height);
		}

		public (Rectangle coerceRect, Rectangle activeRect) GetActiveSelection() {
			var r = this.GetCoerceSelection();
			// Example: X=-3, Width 8 gives croppedRect (3, cropY, 5, …), the part inside the
			// selection, and activeRect (0, …, 5, …), where that part lands on the bitmap.
			var cropX = r.X < 0 ? -r.X : 0;
			var cropY = r.Y < 0 ? -r.Y : 0;
			var croppedRect = new Rectangle(cropX, cropY, r.Width - cropX, r.Height - cropY);
			var activeRect = new Rectangle(Math.Max(0, r.X), Math.Max(0, r.Y), croppedRect.Width, croppedRect.Height);

			return (croppedRect, activeRect);
		}

		public Rectangle GetSourceCrop() {
			// Same clipping as GetCoerceSelection.
			var r = this.GetNormalizedTranslationSelection();
			var x = r.X;
			var y = r.Y;
			var width = r.X + r.Width > bitmapSize.Width ? bitmapSize.Width - r.X : r.Width;
			var height = r.Y + r.Height > bitmapSize.Height ? bitmapSize.Height - r.Y : r.Height;
			return new Rectangle(x, y, width, height);
		}
		public Rectangle GetDestinationCrop() {
			// Same clipping as GetCoerceSelection.
			var r = this.GetNormalizedTranslationSelection();
			var x = r.X;
			var y = r.Y;
			var width = r.X + r.Width > bitmapSize.Width ? bitmapSize.Width - r.X : r.Width;
			var height = r.Y + r.Height > bitmapSize.Height ? bitmapSize.Height - r.Y : r.Height;
			return new Rectangle(x, y, width, height);
		}

		public void ApplyTransformation(TransformSelection tranform) {
			// The first call extracts from the unmoved selection. Later calls transform Source
			// again, so operations compose: two RotateLeft calls equal one RotateTwice.
			var r = this.GetNormalizedSelection();
			if (this.Source == null) {
				this.Source = bitmap.Extract(r);
			}
			var transformed = default(SKBitmap);

			switch (tranform) {
				case TransformSelection.RotateLeft:
					// Swaps width and height, and pixel (x,y) goes to (y, W-1-x). With W=3 and
					// H=2, pixel (0,0) lands at (0,2).
					transformed = new SKBitmap(this.Source.Height, this.Source.Width);

					for (int y = 0; y < this.Source.Height; y++) {
						for (int x = 0; x < this.Source.Width; x++) {
							SKColor p = this.Source.GetPixel(x, y);
							transformed.SetPixel(y, this.Source.Width - 1 - x, p);
						}
					}
					break;
				case TransformSelection.RotateRight:
					// Pixel (x,y) goes to (H-1-y, x). With W=3 and H=2, pixel (0,0) lands at
					// (1,0).
					transformed = new SKBitmap(this.Source.Height, this.Source.Width);

					for (int y = 0; y < this.Source.Height; y++) {
						for (int x = 0; x < this.Source.Width; x++) {
							SKColor p = this.Source.GetPixel(x, y);
							transformed.SetPixel(this.Source.Height - 1 - y, x, p);
						}
					}
					break;
				case TransformSelection.RotateTwice:
					transformed = new SKBitmap(this.Source.Width, this.Source.Height);

					for (int y = 0; y < transformed.Height; y++) {
						for (int x = 0; x < transformed.Width; x++) {
							SKColor p = this.Source.GetPixel(x, y);
							transformed.SetPixel(transformed.Width -1 - x, transformed.Height -1 - y, p);
						}
					}
					break;
				case TransformSelection.HorizontalMirror:
					transformed = new SKBitmap(this.Source.Width, this.Source.Height);

					for (int y = 0; y < transformed.Height; y++) {
						for (int x = 0; x < transformed.Width; x++) {
							SKColor p = this.Source.GetPixel(x, y);
							transformed.SetPixel(transformed.Width - 1 - x, y, p);
						}
					}
					break;
				case TransformSelection.VerticalMirror:
					transformed = new SKBitmap(this.Source.Width, this.Source.Height);

					for (int y = 0; y < transformed.Height; y++) {
						for (int x = 0; x < transformed.Width; x++) {
							SKColor p = this.Source.GetPixel(x, y);
							transformed.SetPixel(x, transformed.Height - 1 - y, p);
						}
					}
					break;
			}
			// An enum value with no case leaves Source as it was extracted.
			if (transformed == null) {
				return;
			}
			this.Source = transformed;
		}

		public void Done()
		{
			// After this, GetNormalizedTranslationSelection uses StartPoint directly, so later
			// changes to TouchPoint or DestinationPoint no longer move the rectangle.
			isDone = true;
		}


		public override void Revert(SKBitmap bitmap) {
		}

		public override void Apply(SKBitmap bitmap) {
		}
	}
}
