/*
 * Records per-pixel color changes for one edit, keyed by position, so that Revert can undo the
 * edit and Apply can redo it. Each entry keeps the old and the new color. Add skips a pixel that
 * is already recorded unless overrideColor is set; in that case the newer entry replaces the older
 * one.
 */
using System.Collections.Generic;
using System.Drawing;
using SkiaSharp;
namespace PaintCraft.Controls.BitmapCanvas {
	public class BitmapSetPixelCollectionModifiedHandlerArgs : BitmapModifiedHandlerArgs {
		public struct ReplaceColor {
			public int X { get; set; }
			public int Y { get; set; }
			public SKColor OldColor { get; set; }
			public SKColor NewColor { get; set; }
			public string Id { get { return string.Format("{0},{1} {2}>{3}", X, Y, OldColor, NewColor); } }
		}

		public Dictionary<Point, ReplaceColor> Pixels { get; } = new Dictionary<Point, ReplaceColor>();
		private bool overrideColor;

		public BitmapSetPixelCollectionModifiedHandlerArgs(SKColor newColor, bool overrideColor) : base(null) {
			this.overrideColor = overrideColor;
			this.NewColor = newColor;
		}

		public BitmapSetPixelCollectionModifiedHandlerArgs(SKColor newColor) : this(newColor, false) { }

		public SKColor NewColor { get; }

		public void Add(int x, int y, SKColor color) {
			Add(x, y, color, this.NewColor);
		}

		public void Add(int x, int y, SKColor oldColor, SKColor newColor) {
			var p = new Point(x, y);

			// Without override the first old color wins, so Revert restores the color from before
			// the stroke even when the pixel was painted more than once.
			if (this.Pixels.ContainsKey(p)) {
				if (!overrideColor) {
					return;
				}
				else {
					this.Pixels.Remove(p);
				}
			}

			this.Pixels.Add(p, new ReplaceColor() {
				X = x,
				Y = y,
				NewColor = newColor,
				OldColor = oldColor
			});
		}

		public override void Revert(SKBitmap bitmap) {
			foreach (var p in Pixels) {
				bitmap.SetPixel(p.Key.X, p.Key.Y, p.Value.OldColor);
			}
		}
		public override void Apply(SKBitmap bitmap) {
			foreach (var p in Pixels) {
				bitmap.SetPixel(p.Key.X, p.Key.Y, p.Value.NewColor);
			}
		}
	}

}
