namespace Microsoft.Applications.Telemetry.Metrics.Core
{
    using System.Collections.Generic;

    /// <summary>How a metric is aggregated.</summary>
    public class MetricOptions
    {
        /// <summary>Gets or sets the dimensions aggregated by; null means all that are logged.</summary>
        public IList<string> Dimensions { get; set; }
    }
}
