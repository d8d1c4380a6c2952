/*
 * Renders one depth layer of an animation story into per-frame bitmaps and caches each finished
 * frame. Frames build on each other: frame n starts from frame n-1's pixels, then draws every
 * animation item whose Index is n and whose normalized Z equals this layer's Index. The story
 * supplies the items and its bounding box, which also fixes the bitmap size.
 */
using PaintCraft.Screens.Paint;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PaintCraft.Source.Screens.Paint.Documents.Animation.Controls
{
    public class AnimationLayer
    {
        private readonly int width;
        private readonly int height;
        private SKBitmap currentBitmap;
        /// <summary>
        /// Finished frames by index. Entries are copies, so later drawing into currentBitmap never
        /// alters them.
        /// </summary>
        private Dictionary<int, SKBitmap> bitmaps = new Dictionary<int, SKBitmap>();

        public AnimationLayer(int index, int width, int height)
        {
            this.width = width;
            this.height = height;
            currentBitmap = new SKBitmap(width, height, false);
            Index = index;
        }

        public int Index { get; }

        public SKBitmap Bitmap => currentBitmap;

        /// <summary>
        /// With force, rebuilds from frame 0 on a blank bitmap and reuses any cached frames on the
        /// way. Without force, only frame index is drawn over the current bitmap. A cached index
        /// returns at once.
        /// </summary>
        public void InvalidateBitmap(AnimationStory story, bool force, int index)
        {
            if (bitmaps.ContainsKey(index) && bitmaps[index] != null)
            {
                currentBitmap = bitmaps[index];
                return;
            }
            currentBitmap = force ? new SKBitmap(width, height, false) : currentBitmap;
            // Without force the current bitmap may be a cached frame, so it is copied before
            // drawing.
            bool needClone = !force;
            for (int j = force ? 0 : index; j <= index; j++)
            {
                // A cached frame met during the rebuild becomes the base. needClone makes the next
                // drawn frame copy it first, so the cache entry stays untouched.
                if (bitmaps.ContainsKey(j) && bitmaps[j] != null)
                {
                    currentBitmap = bitmaps[j];
                    needClone = true;
                    continue;
                }
                if (needClone)
                {
                    currentBitmap = currentBitmap.Copy();
                    needClone = false;
                }
                var items = story.AllItems.Where((s) => s.Type == nameof(AnimationResourceViewModel) && s.Index == j).Select((f) => f).ToList().Where((l) => l.Position.NormalizedZ == Index).ToList();
                foreach (var item in items)
                {
                    // Bitmap rows grow downward, so Y is flipped: with story Height 40, a
                    // 16-pixel-high image at NormalizedY 4 and MinY 0 lands at row 40-16-4 = 20.
                    var sh = (story.Height - item.Bitmap.Height);
                    var lx = item.Position.NormalizedX - story.MinX;
                    var ly = (sh - item.Position.NormalizedY - Math.Abs(story.MinY));
                    for (int i = 0; i < item.Bitmap.Width; ++i)
                    {
                        for (int k = 0; k < item.Bitmap.Height; ++k)
                        {
                            var color = item.Bitmap.GetPixel(i, k);
                            // White source pixels are written as transparent.
                            currentBitmap.SetPixel(lx + i, ly + k, color == SKColors.White ? SKColors.Transparent : color);
                        }
                    }
                }
                bitmaps[j] = currentBitmap.Copy();
            }
        }
    }
}
