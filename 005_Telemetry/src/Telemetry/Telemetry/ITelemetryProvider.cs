/*
 * Defines the contract EventLogger calls: log an event or exception with optional string
 * properties, and flush buffered telemetry.
 */
using System;
using System.Collections.Generic;

namespace Telemetry.Abstract
{
    public interface ITelemetryProvider
    {
        void LogEvent(string evt, IDictionary<string, string> data);

        void LogException(Exception exception, IDictionary<string, string> data);

        void FlushTelemetryBuffer();
    }
}
