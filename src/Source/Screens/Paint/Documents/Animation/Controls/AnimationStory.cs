/*
 * Flattens the enabled animation and command resources into one timeline of story items keyed by
 * frame index, and measures the bounding box of every animation frame. Animation items carry a
 * bitmap and position, while command items carry only their command text. The items are sorted
 * into AllItems. One AnimationLayer is created per distinct normalized Z, sized to the box, and
 * the layers later draw from AllItems. Everything is computed once, in the constructor.
 */
using PaintCraft.Screens.Paint;
using PaintCraft.Services;
using PaintCraft.StaticExtensions;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace PaintCraft.Source.Screens.Paint.Documents.Animation.Controls
{
    public class AnimationStory
    {
        private ObservableCollection<ResourceViewModel> resources;

        public AnimationStory(ObservableCollection<ResourceViewModel> resources)
        {
            this.resources = resources;
            Initialize();
        }

        /// <summary>
        /// Highest frame index of any animation frame, or -1 when there is none; command items do
        /// not raise it.
        /// </summary>
        public int MaxIndex { get; private set; }

        /// <summary>
        /// The bounds start at 0 before any item, so the origin always lies inside the box and
        /// Width and Height are never negative.
        /// </summary>
        public int MinX { get; private set; }

        public int MinY { get; private set; }

        public int MaxX { get; private set; }

        public int MaxY { get; private set; }

        public int Width => MaxX - MinX;

        public int Height => MaxY - MinY;

        public List<StoryItem> AllItems { get; private set; }

        public Dictionary<int, AnimationLayer> Layers { get; private set; }

        private void Initialize()
        {
            Position origin = new Position(0, 0, 0);

            var items = new List<StoryItem>();
            MaxIndex = -1;
            MinX = 0;
            MinY = 0;
            MaxX = 0;
            MaxY = 0;
            foreach (var r in resources.OfType<AnimationResourceViewModel>().Where((p) => p.IsEnabled))
            {
                var frames = r.GetAllFrames();
                foreach (var part in r.Parts.OfType<AnimationResourcePartViewModel>().OrderBy((p) => p.Time))
                {
                    // Part time maps to frames at 250 per step: Time 1000 starts at index 4.
                    var index = part.Time / 250;
                    foreach (var item in part.Transform().TransformedParts)
                    {
                        var itemFrames = AnimationResourceViewModel.GetFrames(frames, item.Animation);
                        if (itemFrames != null)
                        {
                            // All frames of this transformed part share this one position object.
                            var pos = origin.Clone().Offset(item.Position.OffsetX, item.Position.OffsetY, item.Position.OffsetZ);
                            foreach (var frameItem in itemFrames)
                            {
                                MaxIndex = Math.Max(MaxIndex, index);
                                MinX = Math.Min(MinX, pos.NormalizedX);
                                MinY = Math.Min(MinY, pos.NormalizedY);
                                // The box grows to each frame's far edge: at NormalizedX 10 with a
                                // 16-pixel-wide bitmap, MaxX becomes at least 26.
                                MaxX = Math.Max(MaxX, pos.NormalizedX + frameItem.Image.Bitmap.Width);
                                MaxY = Math.Max(MaxY, pos.NormalizedY + frameItem.Image.Bitmap.Height);
                                StoryItem storyItem = new StoryItem()
                                {
                                    Display = r.DisplayName + " [" + pos.ToCraftFormat() + "]",
                                    Bitmap = frameItem.Image.Bitmap,
                                    Position = pos,
                                    Index = index,
                                    Type = nameof(AnimationResourceViewModel),
                                };
                                items.Add(storyItem);
                                // Each frame takes the next index, and the counter keeps running
                                // across the part's transformed parts: three frames starting at
                                // index 2 take 2, 3 and 4.
                                index++;
                            }
                        }
                    }
                }
            }

            foreach (var r in resources.OfType<CommandResourceViewModel>().Where((p) => p.IsEnabled))
            {
                foreach (var part in r.Parts.OfType<CommandResourcePartViewModel>().OrderBy((p) => p.Time))
                {
                    // Command items get no Bitmap or Position, and their Type is the resource's
                    // runtime class name.
                    var storyItem = new StoryItem()
                    {
                        Display = part.Command,
                        Index = part.Time / 250,
                        Type = r.GetType().Name
                    };
                    items.Add(storyItem);
                }
            }
            // OrderBy is stable, so items at the same index keep insertion order, with animation
            // items ahead of commands.
            AllItems = items.OrderBy((s) => s.Index).ToList();

            Layers = new Dictionary<int, AnimationLayer>();
            // Only animation items carry a position, so commands are filtered out before grouping
            // by depth.
            var groupByLayers = items.Where((s) => s.Type == nameof(AnimationResourceViewModel)).OrderBy((i) => i.Position.NormalizedZ).GroupBy((i) => i.Position.NormalizedZ);
            foreach (var group in groupByLayers)
            {
                Layers.Add(group.Key, new AnimationLayer(group.Key, Width, Height));
            }
        }

        /// <summary>
        /// One timeline entry. Index is its frame number, and Bitmap and Position are set only for
        /// animation frames.
        /// </summary>
        public class StoryItem
        {
            internal string Display { get; set; }

            internal string Type { get; set; }

            internal int Index { get; set; }

            internal SKBitmap Bitmap { get; set; }

            internal Position Position { get; set; }
        }
    }
}
