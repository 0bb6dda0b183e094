namespace Microsoft.Applications.Telemetry.Metrics.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using Microsoft.Applications.Telemetry.DataModels;
    using Microsoft.Applications.Telemetry.External;

    /// <summary>
    /// Aggregates the metrics that have an aggregator: each interval closes a partial result, and every merge factor
    /// partial results are sent merged, one record per logger, metric and dimension values, with Count, Sum, Min and Max.
    /// </summary>
    public class MetricsAggregatorBuilder
    {
        private readonly Dictionary<string, MetricOptions> metrics = new();
        private readonly Dictionary<(ILogger Logger, string Key), (Record Record, double[] Stats)> results = new();
        private MetricOptions defaultOptions;
        private Timer timer;
        private int mergeFactor;
        private int partialResults;

        /// <summary>Adds an aggregator for a metric; null options mean the default options.</summary>
        public void AddMetricAggregator(string metricName, MetricOptions options = null)
        {
            lock (this.metrics)
            {
                this.metrics[metricName] = options ?? this.defaultOptions;
            }
        }

        /// <summary>Drops the aggregators and their values, and starts aggregating at the interval.</summary>
        internal void Configure(TimeSpan interval, int mergeFactor, MetricOptions defaultMetricOptions)
        {
            lock (this.metrics)
            {
                this.timer?.Dispose();
                this.metrics.Clear();
                this.results.Clear();
                (this.defaultOptions, this.mergeFactor, this.partialResults) = (defaultMetricOptions, mergeFactor, 0);
                this.timer = new Timer(_ => this.CloseInterval(), null, interval, interval);
            }
        }

        /// <summary>Adds a value; false when its metric has no aggregator or none is configured yet.</summary>
        internal bool TryAdd(ILogger logger, string name, double value, IDictionary<string, string> dimensions)
        {
            lock (this.metrics)
            {
                if (this.timer == null || !this.metrics.TryGetValue(name, out var options))
                {
                    return false;
                }

                var record = new Record { Name = name };
                foreach (var pair in (dimensions ?? new Dictionary<string, string>()).OrderBy(pair => pair.Key, StringComparer.Ordinal))
                {
                    if (options?.Dimensions == null || options.Dimensions.Contains(pair.Key))
                    {
                        record.Properties[pair.Key] = pair.Value;
                    }
                }

                var key = (logger, name + "\n" + string.Join("\n", record.Properties));
                if (!this.results.TryGetValue(key, out var result))
                {
                    this.results[key] = result = (record, new[] { 0, 0, double.MaxValue, double.MinValue });
                }

                var stats = result.Stats;
                stats[0]++;
                stats[1] += value;
                stats[2] = Math.Min(stats[2], value);
                stats[3] = Math.Max(stats[3], value);
                return true;
            }
        }

        private void CloseInterval()
        {
            // Merging partial results adds them up, so one running result stands for them all.
            lock (this.metrics)
            {
                if (++this.partialResults < this.mergeFactor)
                {
                    return;
                }

                this.partialResults = 0;
                foreach (var ((logger, _), (record, stats)) in this.results)
                {
                    record.Properties["Count"] = (long)stats[0];
                    record.Properties["Sum"] = stats[1];
                    record.Properties["Min"] = stats[2];
                    record.Properties["Max"] = stats[3];
                    logger.LogEvent(record);
                }

                this.results.Clear();
            }
        }
    }
}
