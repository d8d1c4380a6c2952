namespace PaintCraft.Controls.BitmapCanvas
{
    /// <summary>
    /// How two fingers change the matrix: IsotropicScale only scales, ScaleRotate also rotates.
    /// Both keep one scale for the two axes.
    /// </summary>
    public enum TouchManipulationMode
    {
        IsotropicScale,
        ScaleRotate
    }
}
