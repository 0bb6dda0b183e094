namespace Microsoft.Applications.Telemetry.DataModels
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Applications.Telemetry.Constants;

    /// <summary>One telemetry record.</summary>
    public class Record
    {
        /// <summary>Gets or sets the record's name.</summary>
        public string Name { get; set; }

        /// <summary>Gets or sets the tenant token the record belongs to.</summary>
        public string TenantToken { get; set; }

        /// <summary>Gets or sets the record's source.</summary>
        public string Source { get; set; }

        /// <summary>Gets or sets the time of the record, in UTC.</summary>
        public DateTime Timestamp { get; set; }

        /// <summary>Gets or sets the record's properties.</summary>
        public Dictionary<string, object> Properties { get; set; } = new();

        /// <summary>Gets or sets the PII kind of each property that has one.</summary>
        public Dictionary<string, PiiType> PiiKinds { get; set; } = new();
    }
}
