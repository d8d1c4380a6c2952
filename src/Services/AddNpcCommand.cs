namespace PaintCraft.Services {
    /// <summary>
    /// Summons an NPC named Name at SpawnPos (the player's place by default):
    /// /summon npc x y z minecraft:entity_spawned "Name".
    /// </summary>
    public class AddNpcCommand : CraftCommand {
        public AddNpcCommand(string name) {
            Name = name;
        }

        public string Name { get; set; }
        public Position SpawnPos { get; set; } = new Position();

        public override string ToCraftFormat() => $"/summon npc {SpawnPos.ToCraftFormat()} minecraft:entity_spawned \"{Name}\"";
    }
}
