/*
 * The four compass directions a player can face, in clockwise order.
 */
namespace PaintCraft.Services {
    public enum PlayerOrientation {
        North,
        East,
        South,
        West
    }
}
