namespace Microsoft.Applications.Telemetry.Settings
{
    using System;
    using System.Collections.Generic;

    /// <summary>Read-only settings of a telemetry manager.</summary>
    public class TelemetryManagerSettings
    {
        /// <summary>The collector used when none is given.</summary>
        public static readonly Uri DefaultCollectorUri = new("http://localhost:5100/");

        internal TelemetryManagerSettings()
        {
        }

        /// <summary>Gets the source set on the records.</summary>
        public string Source { get; internal init; }

        /// <summary>Gets the tenant token.</summary>
        public string TenantToken { get; internal init; }

        /// <summary>Gets the credentials for the collector.</summary>
        public AuthenticationSettings AuthenticationSettings { get; internal init; }

        /// <summary>Gets the collector URI.</summary>
        public Uri CollectorUri { get; internal init; }

        /// <summary>Gets the identifiers sent with every packet.</summary>
        public IReadOnlyDictionary<string, string> Identifiers { get; internal init; }

        /// <summary>Gets a value indicating whether beacons are sent.</summary>
        public bool EnableBeacons { get; internal init; }

        /// <summary>Gets comma-separated counters the beacons add.</summary>
        public string AdditionalPerformanceCounters { get; internal init; }

        /// <summary>Gets how often beacons are sent.</summary>
        public TimeSpan DefaultPerformanceCounterCadence { get; internal init; }
    }
}
