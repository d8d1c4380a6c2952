/*
 * Stop, then eight directions in clockwise order starting from Top.
 */
namespace PaintCraft.Screens.Paint
{
    public enum Translation
    {
        Stop,
        Top,
        TopRight,
        Right,
        DownRight,
        Down,
        DownLeft,
        Left,
        TopLeft
    }
}
