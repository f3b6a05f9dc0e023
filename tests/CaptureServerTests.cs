using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using CyroRo;
using LorneRex.Concrete;
using LorneRex.Utility;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class CaptureServerTests
    {
        [Fact]
        public void Commands_are_answered_over_wss_and_a_wrong_one_answers_an_error()
        {
            Assert.Equal("installed", Wss.Send("TestConnection"));
            Assert.Equal("{\"version\":7}", Wss.Send("GetPluginInfo"));
            Assert.Contains("\"error\"", Wss.Send("TestConection"));
            Assert.Equal("installed", Wss.Send("TestConnection"));

            // the server listens on this machine's loopback address only
            foreach (IPAddress address in NetworkInterface.GetAllNetworkInterfaces().SelectMany(n => n.GetIPProperties().UnicastAddresses).Select(a => a.Address)
                .Where(a => a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a)))
                Assert.Throws<SocketException>(() => new TcpClient().Connect(address, 38576));
        }

        [Fact]
        public void InvokeMethod_answers_an_error_for_unknown_methods_wrong_counts_bad_messages_and_failing_calls()
        {
            ScanTool.appData = ScanTool.appData ?? new LorneRex.AppDataWrapper();
            var server = new E365Server();

            Assert.StartsWith("{\"error\":", E365Helper.InvokeMethod("{\"method\":\"Nope\",\"parameters\":[]}", server));
            Assert.StartsWith("{\"error\":", E365Helper.InvokeMethod("{\"method\":\"TestConnection\",\"parameters\":[\"x\"]}", server));
            Assert.StartsWith("{\"error\":", E365Helper.InvokeMethod("TestConnection", server));
            Assert.StartsWith("{\"error\":", E365Helper.InvokeMethod("{\"method\":\"GetPreset\",\"parameters\":[\"x\"]}", server));
            Assert.Equal("installed", E365Helper.InvokeMethod("{\"method\":\"TestConnection\"}", server));
        }

        [Fact]
        public void CheckPortAvailability_logs_in_use_for_a_held_port_and_available_for_a_closed_one()
        {
            string log = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Priratro Pte. Ltd\\Priratro 365 Scanner Connect\\log.log";
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;

            new Priratro.Packages.CaptureCore.Helper().CheckPortAvailability("127.0.0.1", port);
            Assert.EndsWith("port is in use" + Environment.NewLine, File.ReadAllText(log));

            listener.Stop();
            new Priratro.Packages.CaptureCore.Helper().CheckPortAvailability("127.0.0.1", port);
            Assert.EndsWith("port is available to use" + Environment.NewLine, File.ReadAllText(log));
        }
    }
}
