namespace PaintCraft.Controls.BitmapCanvas
{
    /// <summary>
    /// Receives what the canvas reports: modifications, selections and touches.
    /// </summary>
    public interface IBitmapHandler
    {
        void Handler(BitmapHandlerArgs args);
    }
}
