using PaintCraft.Source.Screens.Paint.Documents;

namespace PaintCraft.Screens.Paint
{
    /// <summary>
    /// Base class for document settings.
    /// </summary>
    public abstract class DocumentSettings
    {
        /// <summary>
        /// Defaults to 10 when not set.
        /// </summary>
        public int Distance { get; set; } = 10;
    }
}
