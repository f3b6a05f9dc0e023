using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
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
                EventLogger.LogEvent("TestEvent", new Dictionary<string, string> { { "Id", id } });
                EventLogger.LogException(new InvalidOperationException("Test failure " + id), new Dictionary<string, string> { { "From", "TelemetryTests" } });
                EventLogger.FlushLogBuffer();

                string received = "";
                DateTime until = DateTime.Now.AddSeconds(30);
                while (!(received.Contains("\"TestEvent\"") && received.Contains("Test failure " + id)) && DateTime.Now < until)
                {
                    var request = listener.GetContextAsync();
                    if (!request.Wait(until - DateTime.Now))
                        break;
                    Stream body = request.Result.Request.InputStream;
                    if (request.Result.Request.Headers["Content-Encoding"] == "gzip")
                        body = new GZipStream(body, CompressionMode.Decompress);
                    received += new StreamReader(body).ReadToEnd();
                    request.Result.Response.Close();
                }

                Assert.Contains("\"name\":\"TestEvent\",\"properties\":{\"Id\":\"" + id + "\"}", received);
                Assert.Contains("Test failure " + id, received);
                Assert.Contains("\"From\":\"TelemetryTests\"", received);
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
