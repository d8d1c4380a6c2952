// Stand-in for SkiaSharp.Views.Forms, which no registry here serves. On the phone a renderer draws
// the view; here InvalidateSurface paints into a raster surface of the view's size and raises
// PaintSurface, so the app's drawing code runs for real.
using System;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface)
        {
            Surface = surface;
        }

        public SKSurface Surface { get; }
    }

    public class SKTouchEventArgs : EventArgs
    {
        public SKTouchEventArgs(SKPoint location)
        {
            Location = location;
        }

        public SKPoint Location { get; }
    }

    public class SKCanvasView : View
    {
        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;
        public event EventHandler<SKTouchEventArgs> Touch;

        public bool EnableTouchEvents { get; set; }

        public SKSize CanvasSize { get; private set; }

        /// <summary>The last painted surface, as the screen would show it.</summary>
        public SKBitmap Snapshot { get; private set; }

        public void InvalidateSurface()
        {
            var info = new SKImageInfo(Math.Max(1, (int)Width), Math.Max(1, (int)Height));
            CanvasSize = new SKSize(info.Width, info.Height);
            using (var surface = SKSurface.Create(info))
            {
                PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface));
                var snapshot = new SKBitmap(info);
                surface.ReadPixels(info, snapshot.GetPixels(), info.RowBytes, 0, 0);
                Snapshot = snapshot;
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            InvalidateSurface();
        }

        /// <summary>What the platform calls when a finger touches the view.</summary>
        public void OnTouch(SKPoint location)
        {
            if (EnableTouchEvents)
                Touch?.Invoke(this, new SKTouchEventArgs(location));
        }
    }

    public sealed class SKBitmapImageSource : ImageSource
    {
        public static readonly BindableProperty BitmapProperty = BindableProperty.Create(nameof(Bitmap), typeof(SKBitmap), typeof(SKBitmapImageSource));

        public SKBitmap Bitmap
        {
            get => (SKBitmap)GetValue(BitmapProperty);
            set => SetValue(BitmapProperty, value);
        }
    }

    public static class Extensions
    {
        public static SKColor ToSKColor(this Color color)
        {
            return new SKColor((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255), (byte)(color.A * 255));
        }

        public static Color ToFormsColor(this SKColor color)
        {
            return Color.FromRgba(color.Red, color.Green, color.Blue, color.Alpha);
        }
    }
}
