/*
 * Runs a WebSocket server on port 3000 for the game to connect to, sends command text to the first
 * connected client and routes each reply to a callback. Commands and queries are resent until they
 * accept a reply, which lets multi-step queries walk through their own command lists. Player chat
 * is matched against registered regex patterns to create console commands. The block catalog is
 * parsed once, in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Net;
using Xamarin.Essentials;
using Newtonsoft.Json;
using PaintCraft.Services.Craft.ConsoleCommands;

namespace PaintCraft.Services {
    public class CraftService : ICraftService {
        private static readonly int servicePort = 3000;

        public CraftWebSocket server;

        public event CraftWebSocket.ConnectionHandler ConnectionChanged;

        public string ConnectionPath => $@"/connect localhost:{servicePort}";
        /// <summary>
        /// Uses the last address resolved for this host and falls back to localhost when none is
        /// found.
        /// </summary>
        public string RemoteConnectionPath => $@"/connect {Dns.GetHostAddresses(Dns.GetHostName()).LastOrDefault()?.ToString() ?? "localhost"}:{servicePort}";

        /// <summary>
        /// Null before Start, false while the server has no clients, and true once at least one
        /// client is attached.
        /// </summary>
        public bool? State => server == null ? (bool?)null : server.Clients.Keys.Any();
        public bool IsConnected => State ?? false;

        /// <summary>
        /// Holds the block catalog entries; All and Get filter it by type.
        /// </summary>
        private List<object> entities = new List<object>();

        /// <summary>
        /// Keys are regex patterns; registering the same pattern again replaces its factory.
        /// </summary>
        private Dictionary<string, Func<Match, ConsoleCommand>> customCommands { get; set; } = new Dictionary<string, Func<Match, ConsoleCommand>>();

        public CraftService() {
            Initialize();
        }

        #region Connection

        public void Start() {
            server = new CraftWebSocket(servicePort);
            server.Connection += OnClientConnection;
            server.Disconnection += OnClientDisconnection;
            // A null argument signals a server state change rather than a client event.
            ConnectionChanged?.Invoke(null);
        }

        public void Stop() {
            if(server == null) return;
            server.Connection -= OnClientConnection;
            server.Disconnection -= OnClientDisconnection;
            server.Dispose();
            server = null;
            ConnectionChanged?.Invoke(null);
        }

        #endregion

        #region Execute

        /// <summary>
        /// Requires a started server with at least one client, or First throws; only the first
        /// client receives the command.
        /// </summary>
        public void Execute(string message, Action<string> feedback = null) {
            server.Clients.First().Value.SendCMD(message, (p) => feedback?.Invoke(p));
        }

        public void Execute(CraftCommand command, Action<string> feedback = null) {
            Execute(command.ToCraftFormat(), (m) => {
                // A false result resends the same command, so the callback fires only once
                // OnCommand returns true.
                if(command.OnCommand(m) == false) {
                    Execute(command, feedback);
                    return;
                }
                feedback?.Invoke(command.Result);
            });
        }

        public void Query(CraftQuery query, Action<object> feedback) {
            Execute(query.ToCraftFormat(), (m) => {
                // For example, GetPlayerOrientation moves to its next selector on each miss, so
                // each resend tries a different command.
                if(query.OnQuery(m) == false) {
                    Query(query, feedback);
                    return;
                }
                feedback?.Invoke(query.Query());
            });
        }

        #endregion

        #region Console Commands

        public void ConsoleCommand(string regex, Func<Match, ConsoleCommand> command) {
            if(customCommands.ContainsKey(regex)) {
                customCommands[regex] = command;
                return;
            }
            customCommands.Add(regex, command);
        }

        public void Error(string message) {
            var c = new TellRawCommand();
            c.AddMessage(message, TellRawCommand.TellColor.Red);
            Execute(c);
        }

        #endregion

        public IEnumerable<T> All<T>() {
            return entities.OfType<T>();
        }

        public T Get<T>(string id) where T : BlockEntry {
            // Matches ignoring case; First throws when no entry of type T has the id.
            return All<T>().First((b) => b.Id.ToUpper() == id.ToUpper());
        }

        /// <summary>
        /// For example "tnt" becomes "tnt_0".
        /// </summary>
        public string GetBlockId(string name) => $"{name}_0";

        public ConsoleCommand ConsoleCommand(string command) {
            // Patterns are tried in dictionary order and the first match wins; null means no
            // pattern matched.
            foreach(var cc in customCommands) {
                var m = Regex.Match(command, cc.Key);
                if(m.Success) {
                    return cc.Value.Invoke(m);
                }
            }
            return null;
        }

        protected void Initialize() {
            InitializeBlocks();
        }

        private void InitializeBlocks() {
            foreach(XElement e in XDocument.Parse(Properties.Resources.catalog).Root.Elements()) {
                entities.Add(BlockEntry.FromXml(e));
            }
        }

        private void OnClientConnection(CraftClient client) {
            client.OnPlayerMessageCallback = OnClientPlayerMessage;
            ConnectionChanged?.Invoke(client);

            // Shows a title in the game to confirm the link.
            Execute(new TitleCommand() { Message = Resources.Strings.PaintcraftConnectedTitle } );
        }

        private void OnClientDisconnection(CraftClient client) {
            ConnectionChanged?.Invoke(client);
        }

        private void OnClientPlayerMessage(string json) {
            var obj = JsonConvert.DeserializeObject<message>(json);
            string text = null;
            switch(obj.body.type) {
                case "say":
                    // For "say" the first word is dropped, so the message "x gif list" yields "gif
                    // list"; a single word yields nothing.
                    var r = obj.body.message.Split(' ').ToList();
                    if(r.Count() <= 1) return;
                    text = string.Join(" ", r.Skip(1));
                    break;
                case "chat":
                    text = obj.body.message;
                    break;
            }
            // Other message types leave text null and are ignored.
            if(string.IsNullOrEmpty(text)) return;

            ConsoleCommand(text)?.Execute();
        }
    }
}
