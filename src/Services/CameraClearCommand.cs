namespace PaintCraft.Services {
    /// <summary>
    /// Gives the camera back to the player: /camera @s clear.
    /// </summary>
    public class CameraClearCommand : CraftCommand {
        public override string ToCraftFormat() => "/camera @s clear";
    }
}
