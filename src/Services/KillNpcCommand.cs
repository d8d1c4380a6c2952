namespace PaintCraft.Services {
    /// <summary>
    /// Removes the NPCs named Name: /kill @e[type=npc, name=Name].
    /// </summary>
    public class KillNpcCommand : CraftCommand {
        public KillNpcCommand(string name) {
            Name = name;
        }

        public string Name { get; set; }

        public override string ToCraftFormat() => $"/kill @e[type=npc, name={Name}]";
    }
}
