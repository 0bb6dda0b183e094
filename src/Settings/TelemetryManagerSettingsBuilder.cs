namespace Microsoft.Applications.Telemetry.Settings
{
    using System;
    using System.Collections.Generic;

    /// <summary>Builds <see cref="TelemetryManagerSettings"/>.</summary>
    public class TelemetryManagerSettingsBuilder(string source, string tenantToken, AuthenticationSettings authenticationSettings, Uri collectorUri, Dictionary<string, string> identifiers)
    {
        /// <summary>Makes a builder without a tenant token.</summary>
        public TelemetryManagerSettingsBuilder(string source, AuthenticationSettings authenticationSettings, Uri collectorUri, Dictionary<string, string> identifiers)
            : this(source, null, authenticationSettings, collectorUri, identifiers)
        {
        }

        /// <summary>Gets or sets the identifiers sent with every packet.</summary>
        public Dictionary<string, string> Identifiers { get; set; } = identifiers;

        /// <summary>Gets or sets a value indicating whether beacons are sent.</summary>
        public bool EnableBeacons { get; set; } = true;

        /// <summary>Gets or sets comma-separated counters the beacons add.</summary>
        public string AdditionalPerformanceCounters { get; set; }

        /// <summary>Gets or sets how often beacons are sent.</summary>
        public TimeSpan DefaultPerformanceCounterCadence { get; set; } = TimeSpan.FromMinutes(1);

        /// <summary>Merges identifiers; a reserved key keeps its reserved value.</summary>
        public static Dictionary<string, string> MergeWithReservedIdentifiers(Dictionary<string, string> reserved, Dictionary<string, string> additional)
        {
            var merged = new Dictionary<string, string>(reserved);
            foreach (var pair in additional ?? new Dictionary<string, string>())
            {
                merged.TryAdd(pair.Key, pair.Value);
            }

            return merged;
        }

        /// <summary>Builds the settings.</summary>
        public TelemetryManagerSettings Build() => new TelemetryManagerSettings
        {
            Source = source,
            TenantToken = tenantToken,
            AuthenticationSettings = authenticationSettings,
            CollectorUri = collectorUri ?? TelemetryManagerSettings.DefaultCollectorUri,
            Identifiers = new Dictionary<string, string>(this.Identifiers ?? new Dictionary<string, string>()),
            EnableBeacons = this.EnableBeacons,
            AdditionalPerformanceCounters = this.AdditionalPerformanceCounters,
            DefaultPerformanceCounterCadence = this.DefaultPerformanceCounterCadence,
        };
    }
}
