/*
 * Converts SkiaSharp bitmaps to and from block lists, an XML picture format, PNG bytes and zipped
 * sets of frames. ToXml writes only non-white pixels, with their coordinates and color text.
 * ToSKBitmap on an XDocument rebuilds the image and fills every pixel that has no block with a
 * background color, so white pixels survive the round trip by their absence. ToBlocks maps pixel
 * colors to block entries taken from the craft service.
 */
using PaintCraft.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using SkiaSharp;
using System.Drawing;
using System.Security.Cryptography.X509Certificates;

namespace PaintCraft
{
    public static class SkBitmapExtension
    {
        /// <summary>
        /// Columns become x, and rows are read bottom-up so that z counts from the bottom row: in a
        /// bitmap 3 pixels high, the top row j=0 gets z=2. White pixels are skipped unless
        /// emptyBlock is given, in which case they become the block entry with that name. A pixel
        /// whose color has no entry adds nothing but still advances z.
        /// </summary>
        public static List<Block> ToBlocks(this SKBitmap b, string emptyBlock)
        {
            int x = 0;
            int z = 0;

            IEnumerable<BlockEntry> blockColors = ServiceProvider.GetService<ICraftService>().All<BlockEntry>().Where(be => be.IsBlockColor);
            List<Block> blocks = new List<Block>();

            for (int i = 0; i < b.Width; i++)
            {
                z = 0;

                for (int j = b.Height - 1; j >= 0; j--)
                {
                    SKColor color = b.GetPixel(i, j);

                    if (color != SKColors.White || emptyBlock != null)
                    {
                        // Colors are matched against ColorMap by their string form, uppercased on
                        // both sides so the letter case of the hex digits does not matter.
                        BlockEntry blockEntry = color != SKColors.White ? blockColors.FirstOrDefault(bc => bc.ColorMap.ToUpper() == color.ToString().ToUpper()) : blockColors.FirstOrDefault(bc => bc.Name == emptyBlock);

                        if (blockEntry != null)
                        {
                            blocks.Add(new Block()
                            {
                                Position = new Position(x, z, 0),
                                BlockEntryId = blockEntry
                            });
                        }
                    }
                    z++;
                }
                x++;
            }

            return blocks;
        }

        public static XDocument ToXml(this SKBitmap sender)
        {
            XDocument doc = new XDocument();
            XElement root = new XElement("PaintCraftFile");

            root.Add(new XAttribute("Width", sender.Width));
            root.Add(new XAttribute("Height", sender.Height));

            XElement blocks = new XElement("Blocks");

            // The X attribute holds the column, which matches how ToSKBitmap reads it.
            for (int x = 0; x < sender.Width; x++)
            {
                for (int y = 0; y < sender.Height; y++)
                {
                    SKColor pixelColor = sender.GetPixel(x, y);

                    if (pixelColor != SKColors.White)
                    {
                        XElement e = new XElement("Block");

                        e.Add(new XAttribute("X", x));
                        e.Add(new XAttribute("Y", y));
                        e.Add(new XAttribute("Color", pixelColor.ToString()));

                        blocks.Add(e);
                    }
                }
            }


            root.Add(blocks);
            doc.Add(root);

            return doc;
        }

        public static byte[] ToArray(this SKBitmap bitmap)
        {
            using (SKImage image = SKImage.FromBitmap(bitmap))
            {
                using (SKData d = image.Encode(SKEncodedImageFormat.Png, 100))
                {
                    return d.ToArray();
                }
            }
        }

        public static byte[] ToGif(this SKBitmap[] bitmap)
        {
            return null;
        }

        public static SKBitmap ToSKBitmap(this byte[] sender)
        {
            return SKBitmap.Decode(sender);
        }

        public static List<SKBitmap> ToGif(this byte[] content)
        {
            return ToGif(content, false);
        }

        public static SKBitmap ToGifFrame(this byte[] content)
        {
            return ToGif(content, true).FirstOrDefault();
        }

        /// <summary>
        /// Frames are the entries whose name starts with "frame", decoded in archive order. With
        /// extractFrame set, the method returns after the first frame, so ToGifFrame gets null when
        /// no entry matches.
        /// </summary>
        private static List<SKBitmap> ToGif(byte[] content, bool extractFrame)
        {
            List<SKBitmap> bitmaps = new List<SKBitmap>();
            using (MemoryStream contentStream = new MemoryStream(content))
            {
                using (var archive = new ZipArchive(contentStream))
                {
                    foreach (var entry in archive.Entries.Where(e => e.Name.StartsWith("frame")))
                    {
                        using (Stream s = entry.Open())
                        {
                            using (var zipStream = new MemoryStream())
                            {
                                // The entry stream is copied into memory because the decoding here
                                // works from a byte array.
                                s.CopyTo(zipStream);
                                var bitmap = zipStream.ToArray().ToSKBitmap();
                                bitmaps.Add(bitmap);

                                if (extractFrame)
                                {
                                    return bitmaps;
                                }
                            }
                        }
                    }
                }
            }

            return bitmaps;
        }

        public static SKBitmap ToSKBitmap(this XDocument sender)
        {
            return sender.ToSKBitmap(SKColors.White);
        }

        public static SKBitmap ToSKBitmap(this XDocument sender, SKColor background)
        {
            Size size = sender.ToSize();
            SKBitmap bitmap = new SKBitmap(size.Width, size.Height);

            for (int x = 0; x < bitmap.Width; x++)
            {
                for (int y = 0; y < bitmap.Height; y++)
                {
                    // Attribute values are compared as text, so X and Y must be plain integers as
                    // ToXml writes them; an X of "05" would not match. When several blocks share a
                    // position, the first one is used.
                    IEnumerable<XElement> blocks = sender.XPathSelectElements(string.Format("PaintCraftFile/Blocks/*[@X='{0}' and @Y='{1}']", x, y));
                    XElement block = blocks.FirstOrDefault();

                    SKColor blockColor = block == null ? background : SKColor.Parse(block.Attribute("Color").Value);

                    bitmap.SetPixel(x, y, blockColor);
                }
            }


            return bitmap;
        }

        public static Size ToSize(this XDocument sender)
        {
            // The explicit int casts throw if either attribute is missing or is not an integer.
            int w = (int)sender.Root.Attribute("Width");
            int h = (int)sender.Root.Attribute("Height");

            return new Size(w, h);
        }

    }
}
