/*
 * Lets the app drive the game link. It starts and stops it, reports changes through
 * ConnectionChanged, and sends raw lines or CraftCommand objects with an optional feedback
 * callback. It also runs queries, binds console commands to regex patterns, and looks up catalog
 * entries by id or name.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using PaintCraft.Services.Craft.ConsoleCommands;

namespace PaintCraft.Services {
    public interface ICraftService {
        event CraftWebSocket.ConnectionHandler ConnectionChanged;

        string ConnectionPath { get; }
        string RemoteConnectionPath { get; }
        bool? State { get; }
        bool IsConnected { get; }

        void Start();
        void Stop();
        void Execute(string message, Action<string> feedback = null);
        void Execute(CraftCommand command, Action<string> feedback = null);
        void Query(CraftQuery query, Action<object> feedback);
        void ConsoleCommand(string regex, Func<Match, ConsoleCommand> command);
        void Error(string message);
        IEnumerable<T> All<T>();
        /// <summary>
        /// The constraint limits Get to BlockEntry and the types derived from it.
        /// </summary>
        T Get<T>(string id) where T : BlockEntry;
        string GetBlockId(string name);
        ConsoleCommand ConsoleCommand(string command);
    }
}
