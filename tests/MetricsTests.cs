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
            LogManager.Metrics.ConfigureAggregators(TimeSpan.FromMilliseconds(200));
            LogManager.Metrics.AggregatorBuilder.AddMetricAggregator("latency");
            logger.LogMetric("latency", 10, Dimensions("west"));
            logger.LogMetric("latency", 30, Dimensions("west"));
            logger.LogMetric("latency", 5, Dimensions("east"));
            logger.LogMetric("requests", 1, Dimensions("west"));
            logger.LogMetric("requests", 2);

            var latency = WaitForRecords(this.Token, 2, "latency");
            Assert.Equal(new[] { "east:1:5:5:5", "west:2:40:10:30" }, latency.Select(Summary).Order());
            var requests = RecordsOf(this.Token).Where(r => NameOf(r) == "requests").ToList();
            Assert.Equal(new[] { "1", "2" }, requests.Select(r => Property(r, "Value")));
            Assert.Equal("west", Property(requests[0], "Region"));
        }

        [Fact]
        public void MergeFactorSendsOncePerThatManyIntervalsByTheDefaultOptionsDimensions()
        {
            var logger = LogManager.Initialize(this.Token);
            var clock = Stopwatch.StartNew();
            LogManager.Metrics.ConfigureAggregators(TimeSpan.FromSeconds(1), 2, new MetricOptions { Dimensions = new List<string> { "Region" } });
            LogManager.Metrics.AggregatorBuilder.AddMetricAggregator("latency");
            logger.LogMetric("latency", 1, Dimensions("west", "a"));
            logger.LogMetric("latency", 3, Dimensions("west", "b"));

            var record = WaitForRecords(this.Token, 1).Single();
            Assert.True(clock.Elapsed > TimeSpan.FromSeconds(1.8), $"sent after {clock.Elapsed}");
            Assert.Equal("west:2:4:1:3", Summary(record));
            Assert.False(record.GetProperty("properties").TryGetProperty("Host", out _));
        }

        private static Dictionary<string, string> Dimensions(string region, string host = null)
        {
            var dimensions = new Dictionary<string, string> { ["Region"] = region };
            if (host != null)
            {
                dimensions["Host"] = host;
            }

            return dimensions;
        }

        private static string Summary(JsonElement record) => string.Join(":", new[] { "Region", "Count", "Sum", "Min", "Max" }.Select(key => Property(record, key)));
    }
}
