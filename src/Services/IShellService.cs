/*
 * Gives the paint screen's view model as Controller.
 */
using PaintCraft.Screens.Paint;

namespace PaintCraft.Services {
    public interface IShellService {
        PaintViewModel Controller { get; }
    }
}
