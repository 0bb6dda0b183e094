namespace Microsoft.Applications.Telemetry.Server
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Threading;
    using Microsoft.Applications.Telemetry.DataModels;
    using Microsoft.Applications.Telemetry.External;

    /// <summary>Sends health beacons: every cadence, one record with the values of the monitored performance counters.</summary>
    internal sealed class SystemListener : IDisposable
    {
        private readonly ITelemetryManager telemetryManager;
        private List<string> paths;
        private PerformanceCounter[] counters;
        private Timer timer;

        /// <summary>Initializes a new instance of the <see cref="SystemListener"/> class.</summary>
        public SystemListener(ITelemetryManager telemetryManager) => this.telemetryManager = telemetryManager;

        /// <summary>Starts sending a beacon of the counters every cadence.</summary>
        public void MonitorPerfCounters(List<string> counterPaths, TimeSpan cadence)
        {
            this.paths = counterPaths;
            this.counters = new PerformanceCounter[counterPaths.Count];
            this.timer = new Timer(_ => this.SendBeacon(), null, cadence, cadence);
        }

        /// <summary>Stops the beacons.</summary>
        public void Dispose() => this.timer?.Dispose();

        private static PerformanceCounter Open(string path)
        {
            var parts = path.Split('\\');
            if (parts.Length != 3 || parts[0].Length != 0)
            {
                throw new FormatException("Not a counter path: " + path);
            }

            var category = parts[1];
            var instance = string.Empty;
            var open = category.IndexOf('(');
            if (open > 0 && category.EndsWith(')'))
            {
                instance = category[(open + 1)..^1];
                category = category[..open];
            }

            return new PerformanceCounter(category, parts[2], instance, true);
        }

        private void SendBeacon()
        {
            var settings = StaticTelemetryManager.GetImmutableTelemetryManagerSettings();
            var record = new Record { Name = "Beacon", TenantToken = settings?.TenantToken, Source = settings?.Source, Timestamp = DateTime.UtcNow };
            for (var i = 0; i < this.paths.Count; i++)
            {
                try
                {
                    this.counters[i] ??= Open(this.paths[i]);
                    record.Properties[this.paths[i]] = this.counters[i].NextValue();
                }
                catch (Exception)
                {
                    // A counter that can't be read is left out of this beacon.
                }
            }

            (this.telemetryManager ?? StaticTelemetryManager.GetInstanceForDependencyInjection())?.SendRecord(record);
        }
    }
}
