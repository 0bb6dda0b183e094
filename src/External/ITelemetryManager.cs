namespace Microsoft.Applications.Telemetry.External
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Applications.Telemetry.DataModels;

    /// <summary>Sends records to the collector.</summary>
    public interface ITelemetryManager : IDisposable
    {
        /// <summary>Sends one record.</summary>
        void SendRecord(Record record);

        /// <summary>Sends records.</summary>
        void SendRecords(IEnumerable<Record> records);

        /// <summary>Uploads the records held now.</summary>
        void Flush();
    }
}
