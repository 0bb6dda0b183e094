namespace Microsoft.Applications.Telemetry
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Applications.Telemetry.Constants;
    using Microsoft.Applications.Telemetry.DataModels;
    using Microsoft.Applications.Telemetry.External;

    /// <summary>Logger for one tenant token and source, with its own context.</summary>
    internal sealed class Logger(string tenantToken, string source) : ILogger
    {
        private readonly Dictionary<string, (object Value, PiiType PiiKind)> context = new();

        /// <summary>Sets a context value that goes on every later record.</summary>
        public void SetContext(string key, object value, PiiType piiKind)
        {
            lock (this.context)
            {
                this.context[key] = (value, piiKind);
            }
        }

        /// <summary>Sends a record with this logger's token, source and context.</summary>
        public void LogEvent(Record record)
        {
            record.TenantToken = tenantToken;
            record.Source = source;
            if (record.Timestamp == default)
            {
                record.Timestamp = DateTime.UtcNow;
            }

            lock (this.context)
            {
                foreach (var pair in this.context)
                {
                    if (record.Properties.TryAdd(pair.Key, pair.Value.Value))
                    {
                        record.PiiKinds[pair.Key] = pair.Value.PiiKind;
                    }
                }
            }

            InternalLogManager.SemanticContext.AddTo(record);
            StaticTelemetryManager.SendRecord(record);
        }

        /// <summary>Logs one value of a metric.</summary>
        public void LogMetric(string name, double value, IDictionary<string, string> dimensions = null)
        {
            InternalLogManager.LogMetric(this, name, value, dimensions);
        }

        /// <summary>Ends this logger as its thread's logger.</summary>
        public void Dispose()
        {
            if (InternalLogManager.ThreadLogger == this)
            {
                InternalLogManager.ThreadLogger = null;
            }
        }
    }
}
