/*
 * Wraps one WebSocket connection in a request/response and event layer. On construction it takes
 * over the socket's OnMessage handler, builds the table from event name to handler, and sends one
 * subscribe message for each event name. Incoming JSON is sorted by its header. Command responses
 * go by request id to the callback that SendCMD stored. Events go by event name to the table, and
 * PlayerMessage is forwarded to OnPlayerMessageCallback.
 */
using Fleck;
using Newtonsoft.Json.Linq;
using PaintCraft.StaticExtensions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace PaintCraft.Services
{
    public class CraftClient
    {
        private readonly IWebSocketConnection socket;
        /// <summary>
        /// Callbacks waiting for a response, keyed by the request id sent with each command.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, Action<string>> currentCommands = new ConcurrentDictionary<Guid, Action<string>>();

        /// <summary>
        /// Event name to handler; its keys are both what Registry subscribes to and what OnMessage
        /// dispatches on.
        /// </summary>
        private Dictionary<string, Action<string>> Subscribers { get; set; }
        public Action<string> OnPlayerMessageCallback { get; set; }

        public CraftClient(IWebSocketConnection socket)
        {
            this.socket = socket;
            this.socket.OnMessage = OnMessage;

            // Initialize must run before Registry, which iterates the table that Initialize
            // builds.
            Initialize();
            Registry();
        }

        /// <summary>
        /// Command supplies the request id, a new Guid, so it is never already pending. The
        /// callback receives the raw response JSON.
        /// </summary>
        public void SendCMD(string command, Action<string> cb)
        {
            Command cmd = new Command(command);
            
            Guid id = Guid.Parse(cmd.header.requestId);
            // The callback is stored before sending, so a response that arrives quickly can
            // already find it.
            currentCommands.TryAdd(id, cb);

            socket.Send(cmd.ToJson());
        }

        private void Initialize()
        {
            InitializeSubscribers();
        }

        private void InitializeSubscribers()
        {
            Subscribers = new Dictionary<string, Action<string>>()
            {
                { "PlayerMessage", OnPlayerMessage },
                { "StartWorld", OnWorldLoadedMessage },
                { "StartClient", OnWorldLoadedMessage },
                { "GameSessionComplete", OnWorldLoadedMessage }
            };
        }

        private void Registry()
        {
            foreach (var item in Subscribers)
            {
                subscribe sub = new subscribe();
                sub.body.eventName = item.Key;

                socket.Send(sub.ToJson());
            }
        }

        private void OnMessage(string message)
        {
            string type = MessageType(message);

            if (type == "commandResponse")
            {
                OnCommandResponse(message);
                return;
            }

            // A type that is not a key is dropped, including "error" and the empty string returned
            // for unknown purposes.
            if (Subscribers.ContainsKey(type))
            {
                Subscribers[type].Invoke(message);
            }
        }

        private void OnPlayerMessage(string message)
        {
            OnPlayerMessageCallback?.Invoke(message);
        }

        private void OnWorldLoadedMessage(string message)
        {
        }

        private void OnCommandResponse(string message)
        {
            subscribe content = JObject.Parse(message).ToObject<subscribe>();

            Guid id = Guid.Parse(content.header.requestId);

            // A response whose id was never registered is ignored.
            if (currentCommands.ContainsKey(id))
            {
                currentCommands[id].Invoke(message);
            }
        }

        private string MessageType(string message)
        {
            subscribe content = JObject.Parse(message).ToObject<subscribe>();

            // Command responses and errors are typed by their purpose and events by their event
            // name; any other purpose yields an empty string, which matches no subscriber.
            switch (content.header.messagePurpose)
            {
                case "commandResponse":
                case "error":
                    return content.header.messagePurpose;
                case "event":
                    return content.header.eventName;
                default:
                    break;
            }

            return string.Empty;
        }
    }
}
