namespace PaintCraft.Services {
    /// <summary>
    /// Adds a tag to the entities Target selects: /tag Target add "tag".
    /// </summary>
    public class AddTag : CraftCommand {
        public AddTag(object tag) {
            Tag = tag?.ToString();
        }

        public string Tag { get; set; }
        public string Target { get; set; } = "@s";

        public override string ToCraftFormat() => $"/tag {Target} add \"{Tag}\"";
    }
}
