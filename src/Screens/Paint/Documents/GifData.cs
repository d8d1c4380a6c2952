/*
 * Holds a stored animation's description: its name, id, frame count, facing and one world-space
 * FrameArea per frame, each bounded by a start and an end Position.
 */
using PaintCraft.Services;
using PaintCraft.Source.Screens.Paint.Documents.Gif.Data;
using SkiaSharp;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Xamarin.Essentials;

namespace PaintCraft.Screens.Paint.Documents
{
    public class GifData
    {
        public GifData()
        {
        }

        public string UniqueId { get; set; }

        public string Name { get; set; }

        public int Frames { get; set; }

        public PlayerOrientation Orientation { get; set; }

        public List<FrameArea> Areas { get; set; } = new List<FrameArea>();

        internal string FileName { get; set; }

        /// <summary>
        /// Spans from the first area's start to the last area's end, taking Areas in list order,
        /// and returns null while no area is recorded.
        /// </summary>
        public FrameArea FullArea()
        {
            if (!Areas.Any())
            {
                return null;
            }
            return new FrameArea()
            {
                StartPoint = Areas.First().StartPoint,
                EndPoint = Areas.Last().EndPoint
            };
        }

        public class FrameArea
        {
            public FrameArea()
            {
            }

            public Position StartPoint { get; set; }

            public Position EndPoint { get; set; }
        }
    }


}
