using System;
using System.Collections.Generic;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PaintCraft.Screens.Paint
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class BasePreviewDialog : ContentView
    {
        private int index = -1;
        private List<SKBitmap> frames;
        private SKBitmap bitmap;
        private bool stopRequest;

        protected SKCanvasView Canvas { get; private set; }
        public bool IsStarted { get; private set; }

        public void Start(List<SKBitmap> frames)
        {
            // Removed first, so the handler that InitializeCanvas or an earlier Start added is
            // never subscribed twice.
            Canvas.PaintSurface -= OnPaintSurface;
            Canvas.PaintSurface += OnPaintSurface;
            this.frames = frames;
            IsStarted = true;

            if (stopRequest)
                return;

            // Fires every 300 ms; returning false from the callback ends this timer.
            Device.StartTimer(new TimeSpan(0, 0, 0, 0, 300), () =>
            {
                if (!stopRequest)
Device.BeginInvokeOnMainThread(() =>
{
    // Wraps to the first frame after the last, so with 3 frames the index runs 0, 1, 2, 0.
    index = (index >= frames.Count - 1) ? 0 : index + 1;

    if (stopRequest)
        return;

    bitmap = this.frames[index];
    Canvas.InvalidateSurface();
});

var result = !stopRequest;

// A stop seen here ends this timer, and if Start was called again meanwhile, a fresh timer is
// begun so only one ever runs.
if (stopRequest)
{
    stopRequest = false;
    if (IsStarted)
        Start(this.frames);
}

return result;
});
}

public void Stop()
{
    Canvas.PaintSurface -= OnPaintSurface;
    // Clears the caller's list, since Start keeps a reference to it rather than a copy.
    frames?.Clear();
    stopRequest = true;
    IsStarted = false;
}

/// <summary>
/// A closed dialog is taken off the screen, however it was closed (OK, or the editor's
/// CloseDialogCommand), and its playback stops with it.
/// </summary>
protected override void OnParentSet()
{
    base.OnParentSet();
    if (Parent == null && IsStarted)
        Stop();
}

protected void InitializeCanvas(SKCanvasView canvas)
{
    Canvas = canvas;
    Canvas.PaintSurface += OnPaintSurface;
}

private void OnPaintSurface(object sender, SKPaintSurfaceEventArgs e)
{
    if (bitmap == null)
        return;

    var rect = new SKRect(0, 0, Canvas.CanvasSize.Width, Canvas.CanvasSize.Height);
    e.Surface.Canvas.DrawBitmap(bitmap, rect);
}
}
}
