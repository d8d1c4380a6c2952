/*
 * Hosts a WebSocket server and keeps one CraftClient for each open connection. Every accepted
 * connection gets open, close and error handlers. Opening creates the client and raises
 * Connection. Closing or an error removes the client and raises Disconnection with that same
 * client.
 */
using Fleck;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace PaintCraft.Services
{
    public class CraftWebSocket : IDisposable
    {
        public delegate void ErrorHandler(CraftClient craftClient, Exception exception);
        public delegate void DisconnectionHandler(CraftClient craftClient);
        public delegate void ConnectionHandler(CraftClient craftClient);

        public ConcurrentDictionary<IWebSocketConnection, CraftClient> Clients { get; } = new ConcurrentDictionary<IWebSocketConnection, CraftClient>();
        readonly WebSocketServer server;

        public event ConnectionHandler Connection;
        public event DisconnectionHandler Disconnection;
        public event ErrorHandler Error;

        public CraftWebSocket(int port, string path = "/", bool secure = false, X509Certificate2 cert = null)
        {
            if (secure)
            {
                server = new WebSocketServer("wss://0.0.0.0:" + port + path, true);
                server.Certificate = cert;
            }
            else
            {
                server = new WebSocketServer("ws://0.0.0.0:" + port + path, true);
            }

            server.RestartAfterListenError = true;

            server.Start(OnStart);
        }

        protected void OnStart(IWebSocketConnection socket)
        {
            socket.OnOpen = () => OnOpen(socket);
            socket.OnClose = () => OnClose(socket);
            socket.OnError = (e) => OnError(socket, e);
        }

        /// <summary>
        /// The client is created only once the connection is open, because the CraftClient
        /// constructor sends its event subscriptions over the socket.
        /// </summary>
        protected void OnOpen(IWebSocketConnection socket)
        {
            // A second open of the same connection keeps its first client.
            Clients.TryAdd(socket, new CraftClient(socket));
            
            Connection?.Invoke(Clients[socket]);
        }

        protected void OnClose(IWebSocketConnection socket)
        {
            // When a close follows an error that already removed the entry, this returns without
            // raising Disconnection a second time.
            if (!Clients.ContainsKey(socket))
                return;

            var craftClient = Clients[socket];

            Clients.TryRemove(socket, out _);

            Disconnection?.Invoke(craftClient);
        }

        protected void OnError(IWebSocketConnection socket, Exception ex)
        {
            OnClose(socket);
        }

        public void Dispose()
        {
            server.Dispose();
        }
    }
}
