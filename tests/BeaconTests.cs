/*
 * Checks that health beacons built from performance counters reach the collector at the configured
 * cadence, with the default counters plus any valid extra ones. A second test checks that
 * uninitializing stops the beacons and that disabled beacons create no listener.
 */
namespace Tests
{
    using System;
    using System.Linq;
    using System.Threading;
    using Microsoft.Applications.Telemetry.Server;
    using Microsoft.Applications.Telemetry.Settings;
    using Xunit;

    /// <summary>Health beacons from performance counters.</summary>
    public class BeaconTests : CollectorTest
    {
        [Fact]
        public void BeaconsReportDefaultAndAdditionalCountersEveryCadence()
        {
            // Extra counters are a comma-separated list of paths; the second path names a category
            // that does not exist.
            ServerTelemetryManager.AdvancedInitialize(this.Builder(true, "\\Processor(0)\\% Processor Time,\\Missing\\Counter"));

            // Index 1 waits for the second beacon, so at least one 100 ms cadence has passed.
            var beacon = WaitForRecords(this.Token, 2, "Beacon")[1];
            // The property names must be exactly the defaults followed by the added processor
            // counter, in that order; the missing counter leaves no property.
            Assert.Equal(ServerTelemetryManager.DefaultPerfCounters.Append("\\Processor(0)\\% Processor Time"), beacon.GetProperty("properties").EnumerateObject().Select(p => p.Name));
            // Available memory is read live, so any positive figure passes.
            Assert.True(double.Parse(Get(beacon, "\\Memory\\Available MBytes")) > 0);
        }

        [Fact]
        public void UninitializingStopsTheBeaconsAndDisabledBeaconsMakeNoListener()
        {
            ServerTelemetryManager.AdvancedInitialize(this.Builder(true, null));
            WaitForRecords(this.Token, 1, "Beacon");
            TestSupport.MoveTelemetryBackToUninitialized();
            // Reinitializing with beacons off must not start a new listener.
            ServerTelemetryManager.AdvancedInitialize(this.Builder(false, null));
            var before = RecordsOf(this.Token).Count;
            // One second spans ten cadences of 100 ms, enough for a running listener to show up in
            // the count.
            Thread.Sleep(1000);
            LogManager.Flush();

            Assert.Null(ServerTelemetryManager.BeaconSystemListener);
            Assert.Equal(before, RecordsOf(this.Token).Count);
        }

        private TelemetryManagerSettingsBuilder Builder(bool enableBeacons, string additionalCounters) => new(null, this.Token, null, null, null)
        {
            EnableBeacons = enableBeacons,
            AdditionalPerformanceCounters = additionalCounters,
            DefaultPerformanceCounterCadence = TimeSpan.FromMilliseconds(100),
        };
    }
}
