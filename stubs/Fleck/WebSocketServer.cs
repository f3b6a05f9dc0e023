// Stand-in for Fleck (a WebSocket server library not served here): the members CaptureServer calls,
// over TcpListener, SslStream and System.Net.WebSockets.WebSocketProtocol.
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Authentication;
using System.Security.Cryptography;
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

    public class WebSocketServer
    {
        private readonly Uri location;

        public WebSocketServer(string location)
        {
            this.location = new Uri(location);
        }

        public X509Certificate2 Certificate { get; set; }

        public void Start(Action<IWebSocketConnection> config)
        {
            var listener = new TcpListener(IPAddress.Parse(location.Host), location.Port);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    var connection = new WebSocketConnection();
                    config(connection);
                    new Thread(() => connection.Serve(client, location.Scheme == "wss" ? Certificate : null)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }
    }

    internal class WebSocketConnection : IWebSocketConnection
    {
        private WebSocket socket;
        private readonly object sending = new object();

        public Action OnOpen { get; set; } = () => { };
        public Action OnClose { get; set; } = () => { };
        public Action<Exception> OnError { get; set; } = e => { };
        public Action<string> OnMessage { get; set; } = m => { };

        // sent before the next message is read: Mono's SslStream does not finish a write while a read waits
        public Task Send(string message)
        {
            lock (sending)
                socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(message)), WebSocketMessageType.Text, true, CancellationToken.None).GetAwaiter().GetResult();
            return Task.CompletedTask;
        }

        internal void Serve(TcpClient client, X509Certificate2 certificate)
        {
            using (client)
            {
                try
                {
                    Stream stream = client.GetStream();
                    if (certificate != null)
                    {
                        var ssl = new SslStream(stream);
                        ssl.AuthenticateAsServer(certificate, false, SslProtocols.Tls12, false);
                        stream = ssl;
                    }
                    if (!Handshake(stream))
                        return;
                    socket = WebSocketProtocol.CreateFromStream(stream, true, null, TimeSpan.FromSeconds(30));
                    OnOpen();
                    Receive();
                }
                catch (Exception e)
                {
                    OnError(e);
                }
                OnClose();
            }
        }

        private static bool Handshake(Stream stream)
        {
            var request = new StringBuilder();
            while (!request.ToString().EndsWith("\r\n\r\n"))
            {
                int b = stream.ReadByte();
                if (b < 0)
                    return false;
                request.Append((char)b);
            }
            string key = null;
            foreach (string line in request.ToString().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (line.StartsWith("Sec-WebSocket-Key:", StringComparison.OrdinalIgnoreCase))
                    key = line.Substring(line.IndexOf(':') + 1).Trim();
            }
            if (key == null)
                return false;
            string accept = Convert.ToBase64String(SHA1.Create().ComputeHash(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
            byte[] response = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");
            stream.Write(response, 0, response.Length);
            stream.Flush();
            return true;
        }

        // messages are handled on this connection's own thread, in the order they came
        private void Receive()
        {
            var buffer = new byte[8192];
            var message = new MemoryStream();
            while (socket.State == WebSocketState.Open)
            {
                WebSocketReceiveResult result = socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).GetAwaiter().GetResult();
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).Wait();
                    return;
                }
                message.Write(buffer, 0, result.Count);
                if (!result.EndOfMessage)
                    continue;
                if (result.MessageType == WebSocketMessageType.Text)
                    OnMessage(Encoding.UTF8.GetString(message.ToArray()));
                message.SetLength(0);
            }
        }
    }
}
