namespace PaintCraft.Controls.BitmapCanvas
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
