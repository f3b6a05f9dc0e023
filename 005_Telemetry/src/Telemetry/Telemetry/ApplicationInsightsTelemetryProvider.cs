/*
 * Sends events and exceptions to Application Insights through one TelemetryClient. The constructor
 * builds that client on the active configuration and stamps it with user, session, OS, version and
 * device context. The logging methods pass calls straight to the client. Both FlushTelemetryBuffer
 * and Dispose push buffered items out.
 */
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.Extensibility;
using System;
using System.Collections.Generic;
using System.Reflection;
using Telemetry.Abstract;

namespace Telemetry.Concrete
{
    internal sealed class ApplicationInsightsTelemetryProvider : ITelemetryProvider, IDisposable
    {
        public ApplicationInsightsTelemetryProvider()
        {
            var configuration = TelemetryConfiguration.Active;
            configuration.InstrumentationKey = "YOUR_INSTRUMENTATION_KEY";
            this.client = new TelemetryClient(configuration);
            this.client.Context.User.Id = Environment.UserName;
            // A fresh GUID per instance, so every item from one provider shares a session and a
            // new provider starts a new one.
            this.client.Context.Session.Id = Guid.NewGuid().ToString();
            this.client.Context.Device.OperatingSystem = Environment.OSVersion.ToString();
            // Needs an entry assembly; where GetEntryAssembly returns null this line throws and
            // construction fails.
            this.client.Context.Component.Version = Assembly.GetEntryAssembly().GetName().Version.ToString();
            this.client.Context.Device.Id = Environment.MachineName;
        }

        #region ITelemetryProvider implementation

        public void LogEvent(string evt, IDictionary<string, string> data)
        {
            this.client.TrackEvent(evt, data);
        }

        public void LogException(Exception exception, IDictionary<string, string> data)
        {
            this.client.TrackException(exception, data);
        }

        public void FlushTelemetryBuffer()
        {
            this.client.Flush();
        }

        #endregion

        #region IDisposable implementation

        private TelemetryClient client;

        private bool disposedValue = false;

        private void Dispose(bool disposing)
        {
            // The flag makes repeat Dispose calls do nothing, so the client is flushed here at
            // most once.
            if (!disposedValue)
            {
                if (disposing)
                {
                    client.Flush();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion
    }
}
