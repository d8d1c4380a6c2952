/*
 * Where a render places the picture; GifCommand always uses Wall.
 */
namespace PaintCraft.Screens.Paint
{
    public enum PaintLocation
    {
        Wall,
        Floor
    }
}
