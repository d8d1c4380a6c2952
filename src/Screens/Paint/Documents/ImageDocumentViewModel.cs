/*
 * Edits a single-bitmap document. A new document starts as a white 30x30 bitmap, a loaded one
 * decodes its content into Bitmap, and saving writes the editor's current bitmap bytes. It adds
 * resize and craft-settings commands to the document bar, a crop command to the pixel selection
 * toolbar and, while connected, a draw command to the minimized toolbar. Close removes matching
 * commands from the document bar and the toolbar.
 */
using PaintCraft.Resources;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System.Linq;

namespace PaintCraft.Screens.Paint.Documents
{
    public class ImageDocumentViewModel : PaintDocumentViewModel
    {
        public ImageSettings CraftSettings { get; } = new ImageSettings();

        public ImageDocumentViewModel()
        {
            Bitmap = new SKBitmap(30, 30, false);
            for (int y = 0; y < Bitmap.Height; y++)
            {
                for (int x = 0; x < Bitmap.Width; x++)
                {
                    Bitmap.SetPixel(x, y, SKColors.White);
                }
            }
        }

        public ImageDocumentViewModel(string fileName, byte[] content)
            : base(fileName, content)
        {
        }

        public override string ExtensionFile => ".pcf";

        public override DocumentType Type => DocumentType.Image;

        public override void OnInitilizeMinimizedToolbar()
        {
            if (Editor.IsConnected)
            {
                Editor.Toolbar.Add(new DrawCommand());
            }
        }

        public override void OnInitilizeDocumentbar()
        {
            base.OnInitilizeDocumentbar();
            // Inserting at index 1 puts the resize command second, just after the first command
            // already in the bar.
            Editor.Documentbar.Insert(1, new OpenResizeDialogCommand()
            {
                Image = "ResizeDocument.png",
                AccesibilityMessage = Accesibility.OpenResize
            });
            Editor.Documentbar.Add(new CraftSettingsCommand()
            {
                Image = "MinecraftDelete.png"
            });
        }

        public override void OnInitializePixelSelectionToolbar(PixelSelectionToolbarViewModel sender)
        {
            base.OnInitializePixelSelectionToolbar(sender);
            // The crop command is placed second in the selection toolbar.
            sender.Commands.Insert(1, new CropCommand()
            {
                AccesibilityMessage = Accesibility.CropSelection
            });
        }

        protected override void GenerateBitmap(byte[] content)
        {
            Bitmap = content.ToSKBitmap();
        }

        internal override byte[] GenerateFileContent()
        {
            // Saves the bitmap the editor currently returns, not the Bitmap property.
            return Editor.GetBitmap().ToArray();
        }

        public override void Close()
        {
            base.Close();
            // ToList takes a snapshot of the matches, so removing items does not alter the
            // collection being enumerated.
            foreach (var item in Editor.Documentbar.Where(c => c is CraftSettingsCommand || c is CropCommand || c is OpenResizeDialogCommand || c is DrawCommand).ToList())
            {
                Editor.Documentbar.Remove(item);
            }
            // The draw command lives on the toolbar shown while minimized.
            foreach (var item in Editor.Toolbar.OfType<DrawCommand>().ToList())
            {
                Editor.Toolbar.Remove(item);
            }
        }
    }
}
