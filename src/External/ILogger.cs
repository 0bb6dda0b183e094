namespace Microsoft.Applications.Telemetry.External
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Applications.Telemetry.DataModels;

    /// <summary>Logs records; disposing it ends it as its thread's logger.</summary>
    public interface ILogger : IDisposable
    {
        /// <summary>Logs a record.</summary>
        void LogEvent(Record record);

        /// <summary>Logs one value of a metric.</summary>
        void LogMetric(string name, double value, IDictionary<string, string> dimensions = null);
    }
}
