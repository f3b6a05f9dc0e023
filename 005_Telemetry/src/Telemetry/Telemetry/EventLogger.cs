/*
 * Gives static logging calls over one shared ITelemetryProvider. The static constructor sets it to
 * the Application Insights provider before any member runs. Each call forwards to it, so every
 * caller in the process shares one client and one session.
 */
using System;
using System.Collections.Generic;
using Telemetry.Abstract;

namespace Telemetry.Concrete
{
    public static class EventLogger
    {
        static EventLogger()
        {
            if (provider == null)
            {
                provider = new ApplicationInsightsTelemetryProvider();
            }
        }

        private static ITelemetryProvider provider;

        public static void LogEvent(string evt, IDictionary<string, string> data = null)
        {
            if (provider == null)
            {
                provider = new ApplicationInsightsTelemetryProvider();
            }

            provider.LogEvent(evt, data);
        }

        public static void LogException(Exception exception, IDictionary<string, string> data = null)
        {
            if (provider == null)
            {
                provider = new ApplicationInsightsTelemetryProvider();
            }

            provider.LogException(exception, data);
        }

        public static void FlushLogBuffer()
        {
            // There is no null check here; it relies on the provider that the static constructor
            // already set.
            provider.FlushTelemetryBuffer();
        }
    }
}
