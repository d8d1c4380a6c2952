// Stand-in for the Fleck WebSocket server library, which no registry here serves.
// A real WebSocket server over the framework's System.Net.HttpListener: only the members the app calls.
using System;
using System.Net;
using System.Net.WebSockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Fleck
{
    public interface IWebSocketConnection
    {
        Action OnOpen { get; set; }
        Action OnClose { get; set; }
        Action<Exception> OnError { get; set; }
        Action<string> OnMessage { get; set; }
        Task Send(string message);
    }

    public class WebSocketServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private Action<IWebSocketConnection> config;

        /// <summary>Listens on every address at the location's port and path.</summary>
        public WebSocketServer(string location, bool supportDualStack = true)
        {
            var uri = new Uri(location);
            // The location's host is ignored here, and HttpListener takes every address on the
            // port; supportDualStack is unused. Fleck binds the address the location names.
            listener.Prefixes.Add("http://+:" + uri.Port + uri.AbsolutePath.TrimEnd('/') + "/");
        }

        /// <summary>
        /// Never read in this stub, and the prefix is always http, so secure locations are not
        /// served. Fleck uses this certificate for secure connections.
        /// </summary>
        public X509Certificate2 Certificate { get; set; }

        public bool RestartAfterListenError { get; set; }

        public void Start(Action<IWebSocketConnection> config)
        {
            this.config = config;
            listener.Start();
            Task.Run(Listen);
        }

        private async Task Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch when (RestartAfterListenError && listener.IsListening)
                {
                    continue;
                }
                catch
                {
                    return;
                }
                _ = Task.Run(() => Accept(context));
            }
        }

        private async Task Accept(HttpListenerContext context)
        {
            var socket = (await context.AcceptWebSocketAsync(null)).WebSocket;
            var connection = new WebSocketConnection(socket);
            config(connection);
            await connection.Run();
        }

        public void Dispose()
        {
            listener.Close();
        }
    }

    internal class WebSocketConnection : IWebSocketConnection
    {
        private readonly WebSocket socket;
        private readonly SemaphoreSlim sending = new SemaphoreSlim(1);

        public WebSocketConnection(WebSocket socket)
        {
            this.socket = socket;
        }

        public Action OnOpen { get; set; } = () => { };
        public Action OnClose { get; set; } = () => { };
        public Action<Exception> OnError { get; set; } = e => { };
        public Action<string> OnMessage { get; set; } = m => { };

        public async Task Send(string message)
        {
            var data = Encoding.UTF8.GetBytes(message);
            await sending.WaitAsync();
            try
            {
                await socket.SendAsync(new ArraySegment<byte>(data), WebSocketMessageType.Text, true, CancellationToken.None);
            }
            catch (Exception e)
            {
                OnError(e);
            }
            finally
            {
                sending.Release();
            }
        }

        internal async Task Run()
        {
            OnOpen();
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

                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                        break;
                    }
                    OnMessage(text.ToString());
                }
            }
            catch (Exception e)
            {
                OnError(e);
            }
            OnClose();
        }
    }
}
