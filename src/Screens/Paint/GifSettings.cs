/*
 * GIF document settings with nothing added to DocumentSettings.
 */
namespace PaintCraft.Screens.Paint
{
    public class GifSettings : DocumentSettings
    {
        public GifSettings()
        {
        }
    }
}
