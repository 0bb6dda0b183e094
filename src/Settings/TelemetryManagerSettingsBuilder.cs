namespace Microsoft.Applications.Telemetry.Settings
{
    using System;
    using System.Collections.Generic;

    /// <summary>Builds <see cref="TelemetryManagerSettings"/>.</summary>
    public class TelemetryManagerSettingsBuilder
    {
        private readonly string source;
        private readonly string tenantToken;
        private readonly AuthenticationSettings authenticationSettings;
        private readonly Uri collectorUri;

        /// <summary>Initializes a new instance of the <see cref="TelemetryManagerSettingsBuilder"/> class without a tenant token.</summary>
        public TelemetryManagerSettingsBuilder(string source, AuthenticationSettings authenticationSettings, Uri collectorUri, Dictionary<string, string> identifiers)
            : this(source, null, authenticationSettings, collectorUri, identifiers)
        {
        }

        /// <summary>Initializes a new instance of the <see cref="TelemetryManagerSettingsBuilder"/> class.</summary>
        public TelemetryManagerSettingsBuilder(string source, string tenantToken, AuthenticationSettings authenticationSettings, Uri collectorUri, Dictionary<string, string> identifiers)
        {
            this.source = source;
            this.tenantToken = tenantToken;
            this.authenticationSettings = authenticationSettings;
            this.collectorUri = collectorUri;
            this.Identifiers = identifiers;
        }

        /// <summary>Gets or sets the identifiers sent with every packet.</summary>
        public Dictionary<string, string> Identifiers { get; set; }

        /// <summary>Gets or sets a value indicating whether health beacons are sent.</summary>
        public bool EnableBeacons { get; set; } = true;

        /// <summary>Gets or sets a comma-separated list of performance counters the beacons add to the defaults.</summary>
        public string AdditionalPerformanceCounters { get; set; }

        /// <summary>Gets or sets how often the beacons read the performance counters.</summary>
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
            Source = this.source,
            TenantToken = this.tenantToken,
            AuthenticationSettings = this.authenticationSettings,
            CollectorUri = this.collectorUri ?? TelemetryManagerSettings.DefaultCollectorUri,
            Identifiers = new Dictionary<string, string>(this.Identifiers ?? new Dictionary<string, string>()),
            EnableBeacons = this.EnableBeacons,
            AdditionalPerformanceCounters = this.AdditionalPerformanceCounters,
            DefaultPerformanceCounterCadence = this.DefaultPerformanceCounterCadence,
        };
    }
}
