/*
 * Turns a bitmap, loaded from a file or taken from the editor, into colored blocks and hands them
 * to the renderer for placement in the game world. Each non-white pixel whose color matches a
 * block's color map becomes a block at its column and height. Pixels with no matching block are
 * skipped. Distance, scale, depth and location come from the open image document, or from default
 * settings.
 */
using System;
using System.Linq;
using PaintCraft.Screens.Paint.Documents;
using PaintCraft.Services;
using SkiaSharp;

namespace PaintCraft.Screens.Paint
{
    public class DrawCommand
        : OnlineCommand
    {
        private string fileName;
        /// <summary>
        /// Loaded once in the constructor when a file name is given. Otherwise it stays null, and
        /// Handle reads the editor's bitmap at run time.
        /// </summary>
        private SKBitmap bitmap;

        public DrawCommand() : this(null)
        {
        }

        public Position Position { get; set; } = Position.RelativeToPlayer;

        public DrawCommand(string fileName)
            : base(Resources.Strings.MinecraftDrawCommand)
        {
            this.fileName = fileName;
            this.Image = "DropDocument.png";
            this.IsToogleActive = false;
            this.IsChecked = false;
            this.Tag = "Minecraft";
            this.AccesibilityMessage = Resources.Accesibility.Draw;

            this.bitmap = !string.IsNullOrEmpty(fileName)
                ? ServiceProvider.GetService<IFileService>().Load(fileName).ToSKBitmap()
                : null;
        }

        public ImageDocumentViewModel Document
        {
            get
            {
                return this.Editor.SelectedDocument as ImageDocumentViewModel;
            }
        }

        protected override void Handle()
        {
            var craft = ServiceProvider.GetService<ICraftService>();
            var blocks = new PaintRender();
            var bitmap = this.bitmap ?? this.Editor.GetBitmap();
            var i = 0;
            var j = 0;
            // Only entries flagged as block colors are candidates, and this deferred query is
            // re-run on each pixel lookup below.
            var blocksOptions = craft.All<BlockEntry>().Where(be => be.IsBlockColor);
            for (int w = 0; w < bitmap.Width; w++)
            {
                j = 0;
                // Rows are walked bottom-up so that j counts height from the bottom. In a
                // 10-pixel-tall image, pixel row 9 gets j = 0 and row 0 gets j = 9.
                for (int h = bitmap.Height - 1; h >= 0; h--)
                {
                    var colorPixel = bitmap.GetPixel(w, h);
                    // White counts as empty and yields no block, but j still advances, so the gaps
                    // keep their height.
                    if (colorPixel != SKColors.White)
                    {
                        // Compares the color map text with the pixel color's string form, ignoring
                        // case, and the first matching entry wins.
                        var block = blocksOptions.FirstOrDefault(bc => bc.ColorMap.ToUpper() == colorPixel.ToString().ToUpper());
                        if (block != null)
                        {
                            blocks.Blocks.Add(new Block { Position = new Position(i, j, 0), BlockEntryId = block });
                        }
                    }
                    j++;
                }
                i++;
            }
            // Distance applies only to player-relative placement, otherwise it is 0. Settings come
            // from the open image document; a picture from a file, typed in the game while
            // another kind of document is open, takes the default ones.
            var settings = this.Document?.CraftSettings ?? new ImageSettings();
            var args = new PaintRender.PaintRenderArgs()
            {
                Distance = this.Position.Equals(Position.RelativeToPlayer) ? settings.Distance : 0, 
                Scale = settings.Scale,
                Depth = settings.Depth,
                Location = settings.Location,
                Title = System.IO.Path.GetFileNameWithoutExtension(this.fileName ?? this.Document.FileName),
                CompletedFeedback = this.CompletedFeedback
            };
            blocks.Execute(this.Position, args);
        }
    }
}
