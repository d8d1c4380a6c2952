// Stand-in for the block-building game, which is not rebuilt here: it connects to the app's WebSocket
// server as the game does after `/connect`, sends what the player types in chat as PlayerMessage
// events, and answers each commandRequest from a small world: the player's position and facing, the
// entities with their tags, and the blocks placed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Game
{
    public class Entity
    {
        public string Type { get; set; }
        public string Name { get; set; }
        public List<string> Tags { get; } = new List<string>();
    }

    public class GameClient : IDisposable
    {
        /// <summary>The game's status code for a selector that matched nothing, or a test that failed.</summary>
        private const int Failed = -2147352576;
        private const int MaxBlocks = 32768;
        private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        private readonly ClientWebSocket socket = new ClientWebSocket();
        private readonly SemaphoreSlim sending = new SemaphoreSlim(1);
        private readonly List<string> commandLines = new List<string>();
        private readonly TaskCompletionSource<bool> subscribed = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        public GameClient(double x = 0, double y = 64, double z = 0, double rotation = 0)
        {
            X = x;
            Y = y;
            Z = z;
            Rotation = rotation;
            Player = new Entity { Type = "player", Name = "Steve" };
            Entities.Add(Player);
        }

        private double X { get; set; }
        private double Y { get; set; }
        private double Z { get; set; }
        /// <summary>Yaw in degrees, as the game's ry selector reads it: 0 faces +z, 90 faces -x, ±180 faces -z, -90 faces +x.</summary>
        private double Rotation { get; set; }
        private Entity Player { get; }
        public List<Entity> Entities { get; } = new List<Entity>();
        /// <summary>Placed blocks by position: name and data value. A missing position is air.</summary>
        public Dictionary<(int x, int y, int z), (string name, int data)> Blocks { get; } = new Dictionary<(int, int, int), (string, int)>();
        private List<string> Subscriptions { get; } = new List<string>();

        /// <summary>Every command line received, in order.</summary>
        public IReadOnlyList<string> CommandLines
        {
            get { lock (commandLines) return commandLines.ToList(); }
        }

        public event Action<string> CommandReceived;

        /// <summary>Ends when the app closes the connection.</summary>
        public Task Completion { get; private set; } = Task.CompletedTask;

        /// <summary>Returns once the app has sent its first subscribe request (or after 5 s), so chat said next reaches it.</summary>
        public async Task Connect(Uri uri)
        {
            await socket.ConnectAsync(uri, CancellationToken.None);
            Completion = Task.Run(Receive);
            await Task.WhenAny(subscribed.Task, Completion, Task.Delay(5000));
        }

        /// <summary>Sends a chat line as the game does, if the app subscribed to PlayerMessage.</summary>
        public Task Say(string text)
        {
            if (!Subscriptions.Contains("PlayerMessage")) return Task.CompletedTask;
            return Send(new JObject
            {
                ["header"] = new JObject { ["eventName"] = "PlayerMessage", ["messagePurpose"] = "event", ["version"] = 16842752 },
                ["body"] = new JObject { ["message"] = text, ["receiver"] = "", ["sender"] = Player.Name, ["type"] = "chat" }
            });
        }

        public async Task Close()
        {
            if (socket.State == WebSocketState.Open)
                await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
        }

        public void Dispose() => socket.Dispose();

        private async Task Send(JObject message)
        {
            var data = Encoding.UTF8.GetBytes(message.ToString(Formatting.None));
            await sending.WaitAsync();
            try
            {
                await socket.SendAsync(new ArraySegment<byte>(data), WebSocketMessageType.Text, true, CancellationToken.None);
            }
            finally
            {
                sending.Release();
            }
        }

        private async Task Receive()
        {
            var buffer = new byte[8192];
            try
            {
                while (socket.State == WebSocketState.Open)
                {
                    var text = new StringBuilder();
                    WebSocketReceiveResult result;
                    do
                    {
                        result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                        text.Append(Encoding.UTF8.GetString(buffer, 0, result.Count));
                    } while (!result.EndOfMessage);
                    if (result.MessageType == WebSocketMessageType.Close) break;
                    await OnMessage(JObject.Parse(text.ToString()));
                }
            }
            catch (WebSocketException)
            {
            }
        }

        private async Task OnMessage(JObject message)
        {
            switch ((string)message["header"]?["messagePurpose"])
            {
                case "subscribe":
                    Subscriptions.Add((string)message["body"]?["eventName"]);
                    subscribed.TrySetResult(true);
                    break;
                case "commandRequest":
                    var commandLine = (string)message["body"]?["commandLine"] ?? string.Empty;
                    lock (commandLines) commandLines.Add(commandLine);
                    CommandReceived?.Invoke(commandLine);
                    await Send(new JObject
                    {
                        ["header"] = new JObject { ["messagePurpose"] = "commandResponse", ["requestId"] = message["header"]["requestId"], ["version"] = 1 },
                        ["body"] = Answer(commandLine)
                    });
                    break;
            }
        }

        /// <summary>Runs a command line on the world and returns the response body the game would send.</summary>
        private JObject Answer(string commandLine)
        {
            var t = Tokenize(commandLine.Trim().TrimStart('/'));
            try
            {
                switch (t.FirstOrDefault()?.ToLowerInvariant())
                {
                    case "tp": return Teleport(t);
                    case "testfor": return TestFor(t);
                    case "testforblock": return TestForBlock(t);
                    case "setblock": return SetBlocks(Block(t, 1), Block(t, 1), t[4], Data(t, 5), "Block placed");
                    // Fill modes after the data value, such as replace or hollow, are ignored
                    // here, unlike in the game.
                    case "fill": return SetBlocks(Block(t, 1), Block(t, 4), t[7], Data(t, 8), "{0} blocks filled");
                    case "clone": return CloneBlocks(Block(t, 1), Block(t, 4), Block(t, 7));
                    case "tag": return Tag(t);
                    case "summon": return Summon(t);
                    case "kill": return Kill(t);
                    // Any other command, such as camera, title or tellraw, succeeds here with
                    // status 0 and no effect. The game carries those out and reports unknown
                    // commands as errors.
                    default: return Status(0, string.Empty);
                }
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException)
            {
                return Status(-2147483648, "Syntax error: " + commandLine);
            }
        }

        /// <summary>Takes `tp @s x y z yaw pitch`: the app moves only the player.</summary>
        private JObject Teleport(List<string> t)
        {
            // Only the player moves here, whatever target t[1] names, and a sixth token is
            // required for the yaw while pitch is ignored. The game's tp also moves other targets,
            // accepts no rotation, and applies pitch.
            X = Coordinate(t[2], X);
            Y = Coordinate(t[3], Y);
            Z = Coordinate(t[4], Z);
            Rotation = Coordinate(t[5], Rotation);
            var body = Status(0, string.Format(Invariant, "Teleported {0} to {1:0.0}, {2:0.0}, {3:0.0}", Player.Name, X, Y, Z));
            body["destination"] = new JObject { ["x"] = X, ["y"] = Y, ["z"] = Z };
            return body;
        }

        private JObject TestFor(List<string> t)
        {
            var found = Select(t[1]);
            if (!found.Any()) return Status(Failed, "No targets matched selector");
            return Status(0, "Found " + string.Join(", ", found.Select(e => e.Name)));
        }

        private JObject TestForBlock(List<string> t)
        {
            var p = Block(t, 1);
            var expected = Name(t[4]);
            var actual = Blocks.TryGetValue(p, out var b) ? b : (name: "air", data: 0);
            bool matches = actual.name == expected && actual.data == Data(t, 5);
            var body = matches
                ? Status(0, $"Successfully found the block at {p.x},{p.y},{p.z}.")
                : Status(Failed, $"The block at {p.x},{p.y},{p.z} is {actual.name} (expected: {expected}).");
            body["matches"] = matches;
            return body;
        }

        private JObject SetBlocks((int x, int y, int z) a, (int x, int y, int z) b, string name, int data, string message)
        {
            if (TooManyBlocks(a, b) is JObject refused) return refused;
            var box = Box(a, b);
            name = Name(name);
            foreach (var p in box)
            {
                if (name == "air") Blocks.Remove(p);
                else Blocks[p] = (name, data);
            }
            return Status(0, string.Format(message, box.Count));
        }

        private JObject CloneBlocks((int x, int y, int z) a, (int x, int y, int z) b, (int x, int y, int z) destination)
        {
            if (TooManyBlocks(a, b) is JObject refused) return refused;
            var box = Box(a, b);
            var min = (x: Math.Min(a.x, b.x), y: Math.Min(a.y, b.y), z: Math.Min(a.z, b.z));
            var copy = box.Select(p => (p, has: Blocks.TryGetValue(p, out var block), block)).ToList();
            foreach (var (p, has, block) in copy)
            {
                var to = (destination.x + p.x - min.x, destination.y + p.y - min.y, destination.z + p.z - min.z);
                if (has) Blocks[to] = block;
                else Blocks.Remove(to);
            }
            return Status(0, $"{box.Count} blocks cloned");
        }

        private JObject Tag(List<string> t)
        {
            var found = Select(t[1]);
            if (!found.Any()) return Status(Failed, "No targets matched selector");
            // Only add changes tags here; remove falls to the listing branch. The game's tag
            // remove takes the tag off.
            switch (t[2])
            {
                case "add":
                    var tag = Unquote(t[3]);
                    foreach (var e in found.Where(e => !e.Tags.Contains(tag))) e.Tags.Add(tag);
                    return Status(0, $"Added tag '{tag}' to {string.Join(", ", found.Select(e => e.Name))}");
                default:
                    var tags = found.SelectMany(e => e.Tags).ToList();
                    var who = found.Count == 1 ? found[0].Name : $"{found.Count} entities";
                    // The game writes each tag between colour codes: §a name §r.
                    return tags.Any()
                        ? Status(0, $"{who} {(found.Count == 1 ? "has" : "have")} {tags.Count} tags: {string.Join(", ", tags.Select(g => "§a" + g + "§r"))}")
                        : Status(0, $"{who} {(found.Count == 1 ? "has" : "have")} no tags");
            }
        }

        /// <summary>Takes `summon type x y z event "name"`.</summary>
        private JObject Summon(List<string> t)
        {
            // Here the type must be token 1 and the name token 6, and the coordinates are not
            // kept. The game's summon also takes shorter forms and places the entity at the given
            // position.
            Entities.Add(new Entity { Type = Name(t[1]), Name = Unquote(t[6]) });
            return Status(0, "Object successfully summoned");
        }

        private JObject Kill(List<string> t)
        {
            var found = Select(t[1]);
            if (!found.Any()) return Status(Failed, "No targets matched selector");
            // The player is never removed here, though it is reported as killed; the game's kill
            // also kills the player.
            Entities.RemoveAll(e => e != Player && found.Contains(e));
            return Status(0, "Killed " + string.Join(", ", found.Select(e => e.Name)));
        }

        /// <summary>@e is every entity, @s the player; filters type, name, rym and ry.</summary>
        private List<Entity> Select(string selector)
        {
            // Any selector other than @e, such as @a or @p, yields only the player here, whereas
            // the game tells them apart. Filters other than type, name, rym and ry match
            // everything.
            var found = selector[1] == 'e' ? Entities.ToList() : new List<Entity> { Player };
            int open = selector.IndexOf('[');
            if (open < 0) return found;
            foreach (var filter in selector.Substring(open + 1).TrimEnd(']').Split(','))
            {
                var kv = filter.Split('=');
                var key = kv[0].Trim();
                var value = kv[1].Trim();
                Func<Entity, bool> test = key switch
                {
                    "type" => e => e.Type == Name(value),
                    "name" => e => e.Name == value,
                    "rym" => e => Yaw(e) >= double.Parse(value, Invariant),
                    "ry" => e => Yaw(e) <= double.Parse(value, Invariant),
                    _ => e => true
                };
                found = found.Where(test).ToList();
            }
            return found;
        }

        /// <summary>
        /// Every entity but the player has yaw 0 here, because entities hold no rotation.
        /// </summary>
        private double Yaw(Entity e) => e == Player ? Rotation : 0;

        private static JObject Status(int code, string message) => new JObject { ["statusCode"] = code, ["statusMessage"] = message };

        /// <summary>The game's refusal of a box larger than a command may change, or null.</summary>
        private static JObject TooManyBlocks((int x, int y, int z) a, (int x, int y, int z) b)
        {
            long volume = (Math.Abs((long)a.x - b.x) + 1) * (Math.Abs((long)a.y - b.y) + 1) * (Math.Abs((long)a.z - b.z) + 1);
            return volume > MaxBlocks ? Status(Failed, $"Too many blocks in the specified area ({volume} > {MaxBlocks}).") : null;
        }

        private static List<(int x, int y, int z)> Box((int x, int y, int z) a, (int x, int y, int z) b) =>
            (from x in Range(a.x, b.x) from y in Range(a.y, b.y) from z in Range(a.z, b.z) select (x, y, z)).ToList();

        private static IEnumerable<int> Range(int a, int b) => Enumerable.Range(Math.Min(a, b), Math.Abs(a - b) + 1);

        private (int x, int y, int z) Block(List<string> t, int i) =>
            ((int)Math.Floor(Coordinate(t[i], X)), (int)Math.Floor(Coordinate(t[i + 1], Y)), (int)Math.Floor(Coordinate(t[i + 2], Z)));

        private static int Data(List<string> t, int i) => t.Count > i && int.TryParse(t[i], out var d) ? d : 0;

        /// <summary>"~" parts are relative to the player.</summary>
        private static double Coordinate(string value, double origin)
        {
            // Only absolute and ~ coordinates are read here. The game's ^ local coordinates fail
            // to parse and end as a syntax error.
            if (value.StartsWith("~"))
                return origin + (value.Length > 1 ? double.Parse(value.Substring(1), Invariant) : 0);
            return double.Parse(value, Invariant);
        }

        private static string Name(string value) => Unquote(value).Replace("minecraft:", string.Empty).ToLowerInvariant();

        private static string Unquote(string value) => value.Length > 1 && value.StartsWith("\"") && value.EndsWith("\"") ? value.Substring(1, value.Length - 2) : value;

        /// <summary>Splits on spaces outside quotes, selector brackets and JSON.</summary>
        private static List<string> Tokenize(string line)
        {
            var tokens = new List<string>();
            var current = new StringBuilder();
            int depth = 0;
            bool quoted = false, escaped = false;
            foreach (char c in line)
            {
                if (escaped) escaped = false;
                else if (c == '\\' && quoted) escaped = true;
                else if (c == '"') quoted = !quoted;
                else if (!quoted && (c == '[' || c == '{')) depth++;
                else if (!quoted && (c == ']' || c == '}')) depth--;
                if (c == ' ' && depth == 0 && !quoted)
                {
                    if (current.Length > 0) tokens.Add(current.ToString());
                    current.Clear();
                }
                else current.Append(c);
            }
            if (current.Length > 0) tokens.Add(current.ToString());
            return tokens;
        }
    }
}
