/*
 * Block coordinates that are either absolute or relative to the executing player: int.MinValue on
 * an axis marks it relative, and its offset is then written after a tilde. Parsing, formatting and
 * XML output all follow that convention.
 */
using System.Xml.Linq;

namespace PaintCraft.Services {
    public class Position : CraftObject {
        /// <summary>
        /// Returns a new instance on each call, formatted as "~0 ~0 ~0".
        /// </summary>
        public static Position RelativeToPlayer { get{ return new Position { X = int.MinValue, Y = int.MinValue, Z = int.MinValue }; } }

        public Position(int x, int y, int z) {
            X = x;
            Y = y;
            Z = z;
        }
        /// <summary>
        /// The parameterless form is fully relative, so object initialisers that set only offsets
        /// produce relative positions.
        /// </summary>
        public Position() : this(int.MinValue, int.MinValue, int.MinValue) { }

        public int X { get; set; }

        public int Y { get; set; }
        
        public int Z { get; set; }
        
        public int OffsetX { get; set; }
        
        public int OffsetY { get; set; }
        
        public int OffsetZ { get; set; }
        
        /// <summary>
        /// Meaningful for absolute axes; ToCraftFormat uses the same sum.
        /// </summary>
        public int NormalizedX => X + OffsetX;
        
        public int NormalizedY => Y + OffsetY;
        
        public int NormalizedZ => Z + OffsetZ;

        /// <summary>
        /// Adds to the current offsets and returns this for chaining; Offset below replaces them
        /// instead.
        /// </summary>
        public Position AddOffset(int x, int y, int z = 0) {
            OffsetX += x;
            OffsetY += y;
            OffsetZ += z;
            return this;
        }

        public Position Offset(int x, int y, int z) {
            OffsetX = x;
            OffsetY = y;
            OffsetZ = z;
            return this;
        }

        public static Position Relative(int x, int y, int z) {
            return new Position {
                OffsetX = x, OffsetY = y, OffsetZ = z
            };
        }

        /// <summary>
        /// Splits on spaces: "10 ~2 -" gives X=10, Y relative with offset 2, and Z=0. Missing parts
        /// become absolute 0, so "5" gives 5 0 0.
        /// </summary>
        public static Position Parse(string value) {
            var position = new Position();
            var values = value.Split(' ');
            ParseCoordinate(values.Length >= 1 ? values[0] : null, out int x, out int ox);
            ParseCoordinate(values.Length > 1 ? values[1] : null, out int y, out int oy);
            ParseCoordinate(values.Length > 2 ? values[2] : null, out int z, out int oz);
            position.X = x;
            position.Y = y;
            position.Z = z;
            position.OffsetX = ox;
            position.OffsetY = oy;
            position.OffsetZ = oz;
            return position;
        }

        public override string ToCraftFormat() {
            // An absolute axis prints the sum, so X=10 with OffsetX=3 gives "13"; a relative axis
            // gives "~3".
            string rx = X == int.MinValue ? $"~{OffsetX}" : (X + OffsetX).ToString();
            string ry = Y == int.MinValue ? $"~{OffsetY}" : (Y + OffsetY).ToString();
            string rz = Z == int.MinValue ? $"~{OffsetZ}" : (Z + OffsetZ).ToString();
            return rx + " " + ry + " " + rz;
        }

        public override XElement ToXml() {
            var xml = base.ToXml();
            xml.Add(new XAttribute(nameof(X), X));
            xml.Add(new XAttribute(nameof(Y), Y));
            xml.Add(new XAttribute(nameof(Z), Z));
            xml.Add(new XAttribute(nameof(OffsetX), OffsetX));
            xml.Add(new XAttribute(nameof(OffsetY), OffsetY));
            xml.Add(new XAttribute(nameof(OffsetZ), OffsetZ));
            return xml;
        }

        /// <summary>
        /// Offsets are ignored, so two positions with the same base coordinates are equal even when
        /// their offsets differ.
        /// </summary>
        public override bool Equals(object obj) {
            var p = obj as Position;
            return p != null && p.X == X && p.Y == Y && p.Z == Z;
        }

        public Position Clone() {
            return new Position(X, Y, Z){
                OffsetX = this.OffsetX, 
                OffsetY = this.OffsetY, 
                OffsetZ = this.OffsetZ
            };
        }

        internal static void ParseCoordinate(string text, out int coordinate, out int offset) {
            if(string.IsNullOrEmpty(text)) {
                coordinate = 0;
                offset = 0;
                return;
            }
            if(text.Contains("~") == false) {
                // A lone "-" counts as 0; any other non-numeric text makes int.Parse throw.
                coordinate = (text == "-") ? 0 : int.Parse(text);
                offset = 0;
                return;
            } else {
                coordinate = int.MinValue;
                text = text.Replace("~", string.Empty);
                // For example "~-3" gives offset -3, and "~" alone gives offset 0.
                offset = (string.IsNullOrEmpty(text) || text == "-") ? 0 : int.Parse(text);
            }
        }
    }
}
