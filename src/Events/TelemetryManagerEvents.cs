namespace Microsoft.Applications.Telemetry.Events
{
    using System;

    /// <summary>Events a telemetry manager raises about its uploads.</summary>
    public class TelemetryManagerEvents
    {
        /// <summary>Raised with the number of records that reached the collector.</summary>
        public event EventHandler<int> RecordsSent;

        /// <summary>Raised with the number of records that were dropped.</summary>
        public event EventHandler<int> RecordsDropped;

        internal void OnRecordsSent(int count) => this.RecordsSent?.Invoke(this, count);

        internal void OnRecordsDropped(int count) => this.RecordsDropped?.Invoke(this, count);
    }
}
