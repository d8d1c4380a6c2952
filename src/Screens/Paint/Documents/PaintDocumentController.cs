using PaintCraft.Services;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PaintCraft.Screens.Paint.Documents
{
    /// <summary>
    /// Base of the renders that build a document in the game. Execute asks the game which way the
    /// player faces, then renders for that facing.
    /// </summary>
    public abstract class PaintDocumentController
    {
        /// <summary>
        /// The picture's blocks, X along the picture and Y upward from its bottom row.
        /// </summary>
        public List<Block> Blocks { get; } = new List<Block>();

        /// <summary>
        /// The answer arrives on the socket's thread, which must stay free to take the replies of
        /// the commands the render sends, so Render runs on a task of its own. A facing the query
        /// could not find is rendered as North, the renders' default.
        /// </summary>
        public void Execute(Position position, object args)
        {
            ServiceProvider.GetService<ICraftService>().Query(new GetPlayerOrientation(), (result) =>
            {
                var orientation = result is PlayerOrientation o ? o : PlayerOrientation.North;
                Task.Run(() => Render(position, orientation, args));
            });
        }

        protected abstract void Render(Position position, PlayerOrientation orientation, object args);
    }
}
