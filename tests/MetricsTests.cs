/*
 * Checks metric aggregation through LogManager.Metrics. Names given an aggregator arrive as one
 * record per dimension value per send, with count, sum, minimum and maximum; other metrics arrive
 * as one record per call.
 */
namespace Tests
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Text.Json;
    using Microsoft.Applications.Telemetry.Metrics.Core;
    using Microsoft.Applications.Telemetry.Server;
    using Xunit;

    /// <summary>Metrics aggregation through LogManager.Metrics.</summary>
    public class MetricsTests : CollectorTest
    {
        [Fact]
        public void AggregatedMetricsArriveOncePerDimensionValueAndOthersOncePerCall()
        {
            var logger = LogManager.Initialize(this.Token);
            // Aggregates are sent every 200 ms.
            LogManager.Metrics.ConfigureAggregators(TimeSpan.FromMilliseconds(200));
            // Only "latency" is aggregated; "requests" is sent as logged.
            LogManager.Metrics.AggregatorBuilder.AddMetricAggregator("latency");
            logger.LogMetric("latency", 10, Region("west"));
            logger.LogMetric("latency", 30, Region("west"));
            logger.LogMetric("latency", 5, Region("east"));
            logger.LogMetric("requests", 1, Region("west"));
            logger.LogMetric("requests", 2);

            // West merges 10 and 30 into count 2, sum 40, min 10, max 30, while east holds only 5.
            // The trailing space comes from the absent Host.
            Assert.Equal(new[] { "east 1 5 5 5 ", "west 2 40 10 30 " }, WaitForRecords(this.Token, 2, "latency").Select(Summary).Order());
            // Each call is its own record; the second one has no Region, so it reads "2 ".
            Assert.Equal(new[] { "1 west", "2 " }, RecordsOf(this.Token).Where(r => Get(r, "name") == "requests").Select(r => Get(r, "Value") + " " + Get(r, "Region")));
        }

        [Fact]
        public void MergeFactorSendsOncePerThatManyIntervalsByTheDefaultOptionsDimensions()
        {
            var logger = LogManager.Initialize(this.Token);
            var clock = Stopwatch.StartNew();
            // A 1 s interval with merge factor 2 sends once every two intervals, grouped only by
            // Region.
            LogManager.Metrics.ConfigureAggregators(TimeSpan.FromSeconds(1), 2, new MetricOptions { Dimensions = new List<string> { "Region" } });
            LogManager.Metrics.AggregatorBuilder.AddMetricAggregator("latency");
            logger.LogMetric("latency", 1, Region("west", "a"));
            // Host is not among the option's dimensions, so hosts a and b fold together: count 2,
            // sum 4, min 1, max 3.
            logger.LogMetric("latency", 3, Region("west", "b"));

            var record = WaitForRecords(this.Token, 1).Single();
            // Two intervals come to about 2 s; 1.8 s leaves room for timer jitter.
            Assert.True(clock.Elapsed > TimeSpan.FromSeconds(1.8), $"sent after {clock.Elapsed}");
            Assert.Equal("west 2 4 1 3 ", Summary(record));
        }

        /// <summary>
        /// Builds the dimension map, adding Host only when one is given.
        /// </summary>
        private static Dictionary<string, string> Region(string region, string host = null) => host == null ? new() { ["Region"] = region } : new() { ["Region"] = region, ["Host"] = host };

        /// <summary>
        /// Joins Region, Count, Sum, Min, Max and Host, writing an absent value as an empty string.
        /// </summary>
        private static string Summary(JsonElement record) => string.Join(" ", new[] { "Region", "Count", "Sum", "Min", "Max", "Host" }.Select(key => Get(record, key)));
    }
}
