/*
 * Tools the paint editor offers, including None and SelectColor.
 */
namespace PaintCraft.Screens.Paint
{
    public enum PaintTool
    {
        None,
        Selection,
        Move,
        Pen,
        Eraser,
        Fill,
        Pipet,
        SelectColor
    }
}
