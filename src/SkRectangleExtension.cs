/*
 * Bridges System.Drawing rectangles to SkiaSharp and tests point containment for rectangles whose
 * width or height may be negative or zero.
 */
using System;
using System.Drawing;

namespace PaintCraft
{
    public static class SkRectangleExtension
    {
        public static SkiaSharp.SKRect ToSKRect(this Rectangle sender)
        {
            return SkiaSharp.SKRect.Create(new SkiaSharp.SKPoint(sender.X, sender.Y), new SkiaSharp.SKSize(sender.Width, sender.Height));
        }

        /// <summary>
        /// A negative size is flipped by moving the origin, and a zero size becomes 1 so a
        /// degenerate rectangle still holds its own corner. For example, X=10 with Width=-4 gives
        /// X=6 and Width=4, covering 6 to 9, while Width=0 covers only 10.
        /// </summary>
        public static bool AbsContains(this Rectangle sender, Point point)
        {
            Rectangle absRectangle = new Rectangle();

            if (sender.Width >= 0)
            {
                absRectangle.X = sender.X;
                absRectangle.Width = sender.Width == 0 ? 1 : sender.Width;
            }
            else
            {
                absRectangle.X = sender.X + sender.Width;
                absRectangle.Width = -sender.Width;
            }

            if (sender.Height >= 0)
            {
                absRectangle.Y = sender.Y;
                absRectangle.Height = sender.Height == 0 ? 1 : sender.Height;
            }
            else
            {
                absRectangle.Y = sender.Y + sender.Height;
                absRectangle.Height = -sender.Height;
            }

            return absRectangle.Contains(point);
        }

    }
}
