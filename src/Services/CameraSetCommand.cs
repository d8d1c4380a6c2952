using System.Linq;

namespace PaintCraft.Services {
    /// <summary>
    /// Moves the player's camera to Position, looking by Rotation (X the pitch, Y the yaw). With an
    /// Ease the move takes EaseDuration seconds:
    /// /camera @s set minecraft:free ease 2 in_out_sine pos x y z rot rx ry; without one it is
    /// immediate.
    /// </summary>
    public class CameraSetCommand : CraftCommand {
        public string Ease { get; set; }
        public int EaseDuration { get; set; }
        public string EaseMode { get; set; }
        public Position Position { get; set; } = new Position();
        public Position Rotation { get; set; } = new Position(0, 0, 0);

        public override string ToCraftFormat() {
            string ease = Ease == null ? string.Empty : $" ease {EaseDuration} {EaseMode}_{Ease}";
            // The rotation takes the first two parts of the position format, so "~" works there too.
            string rotation = string.Join(" ", Rotation.ToCraftFormat().Split(' ').Take(2));
            return $"/camera @s set minecraft:free{ease} pos {Position.ToCraftFormat()} rot {rotation}";
        }
    }
}
