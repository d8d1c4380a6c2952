using System.Collections.Generic;
using System.IO;
using System.Linq;
using PaintCraft.Screens.Paint.Documents;
using PaintCraft.Services;
using SkiaSharp;

namespace PaintCraft.Screens.Paint
{
    /// <summary>
    /// Uploads the frames of a GIF into the game and plays them there.
    /// </summary>
    public class GifCommand
        : OnlineCommand
    {
        private readonly int distance;
        /// <summary>
        /// Loaded once in the constructor from the resource; when null, Handle uses the frames of
        /// the open GIF document.
        /// </summary>
        private readonly List<SKBitmap> frames;

        public GifCommand() : this(null, int.MinValue)
        {
        }

        /// <summary>
        /// Loads the design resourceName.pcgf. A distance of int.MinValue means the default one.
        /// </summary>
        public GifCommand(string resourceName, int distance)
            : base(Resources.Strings.MinecraftGifCommand)
        {
            this.ResourceName = resourceName;
            this.distance = distance;
            this.Image = "DropDocument.png";
            this.IsToogleActive = false;
            this.IsChecked = false;
            this.Tag = "Minecraft";
            this.AccesibilityMessage = Resources.Accesibility.Draw;

            if (!string.IsNullOrEmpty(resourceName))
            {
                var fileService = ServiceProvider.GetService<IFileService>();
                this.frames = fileService.Load(fileService.GetFullName($"{resourceName}.pcgf")).ToGif();
            }
        }

        public string ResourceName { get; }

        public Position Position { get; set; } = Position.RelativeToPlayer;

        /// <summary>
        /// Uploads without playing.
        /// </summary>
        public bool Silent { get; set; }

        /// <summary>
        /// Replaces a GIF of the same name stored in the world instead of storing a copy.
        /// </summary>
        public bool Override { get; set; }

        public GifDocumentViewModel Document
        {
            get
            {
                return this.Editor.SelectedDocument as GifDocumentViewModel;
            }
        }

        protected override void Handle()
        {
            var frames = this.frames ?? this.Document.DynamicTools.Frames.Select(f => f.Image.Bitmap).ToList();
            // The open document uses its settings, and its distance applies only to placement
            // relative to the player, as for images.
            int distance = this.frames == null
                ? (this.Position.Equals(Position.RelativeToPlayer) ? this.Document.CraftSettings.Distance : 0)
                : (this.distance == int.MinValue ? new GifSettings().Distance : this.distance);
            var args = new GifRender.GifRenderArgs()
            {
                Distance = distance,
                Location = PaintLocation.Wall,
                Title = Path.GetFileNameWithoutExtension(this.ResourceName ?? this.Document.FileName),
                CompletedFeedback = this.CompletedFeedback
            };
            // White pixels become air, so every frame fills the same whole rectangle and a stored
            // frame clones over the one before it.
            for (int i = 0; i < frames.Count; i++)
            {
                args.AddFrame(i, frames[i].ToBlocks("air"));
            }
            new GifRender() { Silent = this.Silent, Override = this.Override }.Execute(this.Position, args);
        }
    }
}
