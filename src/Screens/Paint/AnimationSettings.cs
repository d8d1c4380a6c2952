/*
 * Settings for an animation document: a paint location plus integer scale and depth, both starting
 * at 1.
 */
using PaintCraft.Source.Screens.Paint;
using PaintCraft.Services;
using PaintCraft.Source.Screens.Paint.Documents.Animation;
using PaintCraft.Screens.Paint;

namespace PaintCraft.Screens.Paint
{
	public class AnimationSettings : DocumentSettings
	{
		public PaintLocation Location { get; set; }

		public int Scale { get; set; } = 1;

        public int Depth { get; set; } = 1;
	}
}
