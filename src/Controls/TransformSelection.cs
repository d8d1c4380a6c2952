/*
 * Rotations and mirror flips by which a selection can be transformed.
 */
namespace PaintCraft.Controls
{
    public enum TransformSelection
    {
        RotateLeft,
        RotateRight,
        RotateTwice,
        HorizontalMirror,
        VerticalMirror
    }
}
