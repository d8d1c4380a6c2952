/*
 * Defines undoable bitmap changes tied to a canvas control: the base type supplies no-op Revert
 * and Apply that the history calls, and the full-bitmap variant stores the bitmaps from before and
 * after a change and swaps them back in through the control.
 */
using SkiaSharp;

namespace PaintCraft.Controls.BitmapCanvas
{
    public abstract class BitmapHandlerArgs
    {
        public BitmapHandlerArgs(BitmapCanvasControl control)
        {
            Control = control;
        }

        public BitmapCanvasControl Control { get; }
    }

    public abstract class BitmapModifiedHandlerArgs : BitmapHandlerArgs
    {
        public BitmapModifiedHandlerArgs(BitmapCanvasControl control) : base(control) { }

        public virtual void Revert(SKBitmap bitmap)
        {

        }

        public virtual void Apply(SKBitmap bitmap)
        {

        }
    }

    public class BitmapFullModifiedHandlerArgs : BitmapModifiedHandlerArgs
    {
        private readonly SKBitmap oldBitmap;
        private SKBitmap newBitmap;

        public BitmapFullModifiedHandlerArgs(BitmapCanvasControl control, SKBitmap oldBitmap, SKBitmap newBitmap) : base(control)
        {
            this.oldBitmap = oldBitmap;
            this.newBitmap = newBitmap;
        }

        /// <summary>
        /// Ignores the passed bitmap and replaces the control's bitmap with the stored one.
        /// </summary>
        public override void Revert(SKBitmap bitmap)
        {
            Control.SetBitmap(oldBitmap, true);
        }

        public override void Apply(SKBitmap bitmap)
        {
            Control.SetBitmap(newBitmap, true);
        }
    }
}
