using System;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Priratro.Packages.CaptureCore;
using Xunit;

[assembly: AssemblyFixture(typeof(Tests.Wss))]

namespace Tests
{
    /// <summary>
    /// A web add-in's connection to the program's CaptureServer, started once for all the tests
    /// </summary>
    public class Wss : IDisposable
    {
        static readonly WebSocket socket;

        static Wss()
        {
            new CaptureServer().Start();
            var tls = new SslStream(new TcpClient("127.0.0.1", 38576).GetStream(), false, (sender, certificate, chain, errors) => true);
            tls.AuthenticateAsClient("priratro.services");
            byte[] request = Encoding.ASCII.GetBytes("GET / HTTP/1.1\r\nHost: priratro.services:38576\r\nUpgrade: websocket\r\nConnection: Upgrade\r\n"
                + "Sec-WebSocket-Key: dGhlIHNhbXBsZSBub25jZQ==\r\nSec-WebSocket-Version: 13\r\n\r\n");
            tls.Write(request, 0, request.Length);
            var response = new StringBuilder();
            while (!response.ToString().EndsWith("\r\n\r\n"))
                response.Append((char)tls.ReadByte());
            if (!response.ToString().Contains("s3pPLMBiTxaQ9kYGzzhZRbK+xOo="))
                throw new IOException("No WebSocket handshake: " + response);
            socket = WebSocketProtocol.CreateFromStream(tls, false, null, TimeSpan.FromSeconds(30));
        }

        public static string Send(string method, params string[] parameters)
        {
            string message = JsonConvert.SerializeObject(new { method, parameters });
            socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(message)), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
            var answer = new StringBuilder();
            var buffer = new byte[65536];
            WebSocketReceiveResult result;
            do
            {
                result = socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).Result;
                answer.Append(Encoding.UTF8.GetString(buffer, 0, result.Count));
            } while (!result.EndOfMessage);
            return answer.ToString();
        }

        /// <summary>
        /// Scans the sample source's pages into a new session and returns their document ids as "a-b-c"
        /// </summary>
        public static string ScanSession()
        {
            var scan = Newtonsoft.Json.Linq.JObject.Parse(Send("GetScannedImages", "Sample", "_FA4", "Grayscale", "_300", "JPEG"));
            return string.Join("-", scan["data"].Select(page => (string)page["docid"]));
        }

        public void Dispose()
        {
            socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).Wait();
        }
    }
}
