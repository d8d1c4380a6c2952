namespace PaintCraft.Services {
    /// <summary>
    /// Shows Message in large letters on the player's screen: /title @s title Message.
    /// </summary>
    public class TitleCommand : CraftCommand {
        public string Message { get; set; }

        public override string ToCraftFormat() => $"/title @s title {Message}";
    }
}
