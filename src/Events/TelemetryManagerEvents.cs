namespace Microsoft.Applications.Telemetry.Events
{
    using System;

    /// <summary>Events a telemetry manager raises about its uploads.</summary>
    public class TelemetryManagerEvents
    {
        /// <summary>Raised with the number of records sent.</summary>
        public event EventHandler<int> RecordsSent;

        /// <summary>Raised with the number of records dropped.</summary>
        public event EventHandler<int> RecordsDropped;

        internal void OnUploaded(bool sent, int count) => (sent ? this.RecordsSent : this.RecordsDropped)?.Invoke(this, count);
    }
}
