/*
 * Modes of the bitmap canvas, from moving and selecting to drawing tools.
 */
namespace PaintCraft.Controls.BitmapCanvas
{
    public enum BitmapCanvasControlMode
    {
        Move,
        Selection,
        MoveSelection,
        Pen,
        Eraser,
        Fill,
        Pipet
    }
}
