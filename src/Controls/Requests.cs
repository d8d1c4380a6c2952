/*
 * Defines request messages that all derive from an abstract Request base. Each one carries only
 * the data its operation needs: a selection transform, an Active flag for cloning, a target width
 * and height, or an SkiaSharp bitmap. Several requests carry no data at all, so their type alone
 * names the operation.
 */
using System.Drawing;

namespace PaintCraft.Controls
{
    public abstract class Request
    {
        protected Request() { }
    }

    public class TransformSelectionRequest : Request
    {
        /// <summary>
        /// The transform to apply to the current selection. It is null until a caller assigns it.
        /// </summary>
        public TransformSelection Transform { get; set; }

        public TransformSelectionRequest() { }
    }

    public class CleanSelection : Request
    {
        public CleanSelection() { }
    }

    public class DeleteSelectionRequest : Request
    {
        public DeleteSelectionRequest() { }
    }

    public class CloneSelectionRequest : Request
    {
        public bool Active { get; set; }

        public CloneSelectionRequest() { }
    }

    public class CropRequest : Request
    {
        public CropRequest() { }
    }

    public class FitToContentRequest : Request
    {
        public FitToContentRequest() { } 
    }

    public class ResizeRequest : Request
    {
        public int NewWidth { get; set; }
        public int NewHeight { get; set; }

        public ResizeRequest() { }
    }

    public class SetBitmapRequest : Request
    {
        public SkiaSharp.SKBitmap Bitmap { get; set; }

        public SetBitmapRequest() { }
    }
}
