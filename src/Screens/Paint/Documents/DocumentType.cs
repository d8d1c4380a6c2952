/*
 * Kinds of document; Animation gets its own template, Image and GIF share one.
 */
namespace PaintCraft.Screens.Paint.Documents
{
    public enum DocumentType
    {
        Image,
        GIF,
        Animation
    }
}
