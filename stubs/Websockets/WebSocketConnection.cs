// Stand-in for the Websockets (Websockets.Pcl) package, which no registry serves here: a real
// client over System.Net.WebSockets with the members the app calls.
using System;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Websockets
{
    public interface IWebSocketConnection : IDisposable
    {
        bool IsOpen { get; }
        event Action OnOpened;
        event Action OnClosed;
        event Action<IWebSocketConnection> OnDispose;
        event Action<string> OnError;
        event Action<string> OnMessage;
        event Action<string> OnLog;
        void Open(string url, string protocol = null);
        void Close();
        void Send(string message);
    }

    public static class WebSocketFactory
    {
        public static IWebSocketConnection Create() => new WebSocketConnection();
    }

    internal class WebSocketConnection : IWebSocketConnection
    {
        private ClientWebSocket socket;
        private readonly object sending = new object();
        private Task sendChain = Task.CompletedTask;

        public bool IsOpen => socket?.State == WebSocketState.Open;
        public event Action OnOpened;
        public event Action OnClosed;
        public event Action<IWebSocketConnection> OnDispose;
        public event Action<string> OnError;
        public event Action<string> OnMessage;
        public event Action<string> OnLog;

        /// <summary>Starts connecting and returns at once; OnOpened follows, then every message.</summary>
        public void Open(string url, string protocol = null)
        {
            socket?.Dispose();
            var ws = socket = new ClientWebSocket();
            if (!string.IsNullOrEmpty(protocol))
                ws.Options.AddSubProtocol(protocol);
            Task.Run(async () =>
            {
                try
                {
                    await ws.ConnectAsync(new Uri(url), CancellationToken.None).ConfigureAwait(false);
                    OnOpened?.Invoke();
                    await Receive(ws).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    OnError?.Invoke(e.Message);
                }
            });
        }

        private async Task Receive(ClientWebSocket ws)
        {
            var buffer = new byte[8192];
            var text = new StringBuilder();
            while (ws.State == WebSocketState.Open)
            {
                var part = await ws.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).ConfigureAwait(false);
                if (part.MessageType == WebSocketMessageType.Close)
                {
                    OnClosed?.Invoke();
                    return;
                }
                text.Append(Encoding.UTF8.GetString(buffer, 0, part.Count));
                if (part.EndOfMessage)
                {
                    var message = text.ToString();
                    text.Clear();
                    OnMessage?.Invoke(message);
                }
            }
        }

        /// <summary>Queues the text; frames go out in the order they were sent.</summary>
        public void Send(string message)
        {
            var ws = socket;
            if (ws == null)
                return;
            var bytes = new ArraySegment<byte>(Encoding.UTF8.GetBytes(message));
            lock (sending)
                sendChain = sendChain.ContinueWith(async _ =>
                {
                    try
                    {
                        if (ws.State == WebSocketState.Open)
                            await ws.SendAsync(bytes, WebSocketMessageType.Text, true, CancellationToken.None).ConfigureAwait(false);
                        else
                            OnLog?.Invoke("Not open: " + message);
                    }
                    catch (Exception e)
                    {
                        OnError?.Invoke(e.Message);
                    }
                }).Unwrap();
        }

        public void Close()
        {
            var ws = socket;
            if (ws?.State == WebSocketState.Open)
                ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None).Wait(2000);
            OnClosed?.Invoke();
        }

        public void Dispose()
        {
            socket?.Dispose();
            socket = null;
            OnDispose?.Invoke(this);
        }
    }
}
