/*
 * Stages of a touch, from press through move to release, exit or cancel.
 */
namespace PaintCraft.Controls.BitmapCanvas
{
    public enum TouchActionType
    {
        Pressed,
        Moved,
        Released,
        Exited,
        Cancelled
    }
}
