/*
 * Edits an animation document kept as a list of frame bitmaps in DynamicTools.Frames. A new
 * document starts with one white 20x20 frame that is both active and selected. A loaded document
 * gets its frames from GenerateBitmap, which decodes the content. Saving zips each frame's bitmap
 * bytes into its own entry. Any change to the frame collection marks the document dirty, and Close
 * unhooks that handler and takes the commands this document added off the editor bars.
 */
using PaintCraft.Services;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xamarin.Forms;

namespace PaintCraft.Screens.Paint.Documents
{
    public class GifDocumentViewModel : PaintDocumentViewModel
    {
        public GifSettings CraftSettings { get; } = new GifSettings();

        public GifDocumentViewModel()
        {
            Bitmap = new SKBitmap(20, 20, false);
            for (int y = 0; y < Bitmap.Height; y++)
            {
                for (int x = 0; x < Bitmap.Width; x++)
                {
                    Bitmap.SetPixel(x, y, SKColors.White);
                }
            }
            DynamicTools.Frames.Add(new DynamicToolsViewModel.FrameItemViewModel(Bitmap));
            DynamicTools.ActiveFrame = DynamicTools.Frames.FirstOrDefault();
            DynamicTools.SelectedFrames.Add(DynamicTools.Frames.FirstOrDefault());
            // Attached after the first frame is added, so building the starting frame does not
            // mark a fresh document dirty.
            DynamicTools.Frames.CollectionChanged += OnFramesChanged;
        }

        public GifDocumentViewModel(string fileName, byte[] content)
            : base(fileName, content)
        {
            // Attached only after the base constructor returns, so any frames added during
            // construction do not set IsDirty.
            DynamicTools.Frames.CollectionChanged += OnFramesChanged;
        }

        public override string ExtensionFile => ".pcgf";

        public override DocumentType Type => DocumentType.GIF;

        public override void OnInitilizeDocumentbar()
        {
            base.OnInitilizeDocumentbar();
            Editor.Documentbar.Add(new CraftSettingsCommand()
            {
                Image = "MinecraftDelete.png"
            });
        }

        public override void OnInitilizeMainbar()
        {
            base.OnInitilizeMainbar();
            Editor.Mainbar.Add(new GifPanelCommand());
        }

        public override void OnInitilizeMinimizedToolbar()
        {
            // The play command is offered only while the editor is connected.
            if (Editor.IsConnected)
            {
                Editor.Toolbar.Add(new GifCommand());
            }
        }

        public override void PreviewOnMinimizedChanged(bool isMinimized)
        {
            base.PreviewOnMinimizedChanged(isMinimized);
            // Minimizing while the dynamic bar is shown opens the animation panel right away.
            if (isMinimized && Editor.ShowDynamicBar)
            {
                new GifPanelCommand().Execute(null);
            }
        }

        /// <summary>
        /// Each decoded frame is numbered by its index from 0. The first frame's bitmap becomes the
        /// document Bitmap, and that frame is selected. When content yields no frames, Bitmap is
        /// left as it was.
        /// </summary>
        protected override void GenerateBitmap(byte[] content)
        {
            int i = 0;
            foreach (var frame in content.ToGif())
            {
                DynamicTools.Frames.Add(new DynamicToolsViewModel.FrameItemViewModel(frame, i));
                i++;
            }
            var fist = DynamicTools.Frames.FirstOrDefault();
            if (fist != null)
            {
                Bitmap = fist.Image.Bitmap;
                DynamicTools.SelectedFrames.Add(fist);
            }
        }

        /// <summary>
        /// Frames are written in list order, one zip entry each, named frame0, frame1 and so on.
        /// Any exception while building the archive returns null instead of file content.
        /// </summary>
        internal override byte[] GenerateFileContent()
        {
            try
            {
                using (var outStream = new MemoryStream())
                {
                    // leaveOpen true lets disposing the archive finish writing the zip directory
                    // while outStream stays open, so ToArray afterwards reads the complete
                    // archive.
                    using (var archive = new ZipArchive(outStream, ZipArchiveMode.Create, true))
                    {
                        for (int i = 0; i < DynamicTools.Frames.Count; i++)
                        {
                            var fileInArchive = archive.CreateEntry(string.Format("frame{0}", i));
                            using (var entryStream = fileInArchive.Open())
                            {
                                var data = DynamicTools.Frames[i].Image.Bitmap.ToArray();
                                entryStream.Write(data, 0, data.Length);
                            }
                        }
                    }
                    return outStream.ToArray();
                }
            }
            catch
            {
                return null;
            }
        }

        public override void Close()
        {
            // Unhooked first, so later changes to Frames no longer set IsDirty on a document being
            // closed.
            DynamicTools.Frames.CollectionChanged -= OnFramesChanged;
            // Clearing the frame selection takes this document's frame selection bar away.
            DynamicTools.CleanSelectionCommand.Execute(null);
            base.Close();
            // ToList takes a snapshot, so removing items does not alter the collection being
            // enumerated.
            foreach (var item in Editor.ToolbarPage.OfType<GifPanelCommand>().ToList())
            {
                Editor.ToolbarPage.Remove(item);
            }
            foreach (var item in Editor.Documentbar.Where(c => c is CraftSettingsCommand || c is GifCommand).ToList())
            {
                Editor.Documentbar.Remove(item);
            }
            // The play command lives on the toolbar shown while minimized.
            foreach (var item in Editor.Toolbar.OfType<GifCommand>().ToList())
            {
                Editor.Toolbar.Remove(item);
            }
            // Every Mainbar command is removed, not only the GifPanelCommand this document added.
            foreach (var item in Editor.Mainbar.ToList())
            {
                Editor.Mainbar.Remove(item);
            }
        }

        private void OnFramesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            IsDirty = true;
        }
    }
}
