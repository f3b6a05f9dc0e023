using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Threading.Tasks;
using Microsoft.ApplicationInsights.Extensibility;
using Telemetry.Concrete;
using Xunit;

namespace Tests
{
    public class TelemetryTests
    {
        [Fact]
        public void Events_and_exceptions_reach_the_configured_endpoint_with_their_properties()
        {
            var endpoint = new Uri(TelemetryConfiguration.Active.TelemetryChannel.EndpointAddress);
            var listener = new HttpListener();
            listener.Prefixes.Add(endpoint.GetLeftPart(UriPartial.Authority) + "/");
            listener.Start();
            string id = Guid.NewGuid().ToString();
            try
            {
                Task<string> received = Task.Run(() =>
                {
                    string text = "";
                    while (!(text.Contains("\"TestEvent\"") && text.Contains("Test failure " + id)))
                    {
                        HttpListenerContext context = listener.GetContext();
                        Stream body = context.Request.InputStream;
                        if (context.Request.Headers["Content-Encoding"] == "gzip")
                            body = new GZipStream(body, CompressionMode.Decompress);
                        text += new StreamReader(body).ReadToEnd();
                        context.Response.Close();
                    }
                    return text;
                });

                EventLogger.LogEvent("TestEvent", new Dictionary<string, string> { { "Id", id } });
                EventLogger.LogException(new InvalidOperationException("Test failure " + id), new Dictionary<string, string> { { "From", "TelemetryTests" } });
                EventLogger.FlushLogBuffer();

                Assert.True(received.Wait(TimeSpan.FromSeconds(30)));
                Assert.Contains("\"name\":\"TestEvent\",\"properties\":{\"Id\":\"" + id + "\"}", received.Result);
                Assert.Contains("\"From\":\"TelemetryTests\"", received.Result);
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
