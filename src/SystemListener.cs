namespace Microsoft.Applications.Telemetry.Server
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Threading;
    using Microsoft.Applications.Telemetry.DataModels;
    using Microsoft.Applications.Telemetry.External;

    /// <summary>Sends a health beacon, the values of the performance counters, every cadence, through the manager given or, if null, the process's.</summary>
    internal sealed class SystemListener(ITelemetryManager telemetryManager) : IDisposable
    {
        private List<string> paths;
        private PerformanceCounter[] counters;
        private Timer timer;

        /// <summary>Sends a beacon of the counters, each \Category(Instance)\Counter or \Category\Counter, every cadence.</summary>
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
            var parts = path.Split('\\', '(', ')');
            return parts.Length == 5 ? new PerformanceCounter(parts[1], parts[4], parts[2], true) : new PerformanceCounter(parts[1], parts[2], string.Empty, true);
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

            (telemetryManager ?? StaticTelemetryManager.GetInstanceForDependencyInjection())?.SendRecord(record);
        }
    }
}
