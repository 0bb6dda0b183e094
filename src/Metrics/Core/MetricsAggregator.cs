namespace Microsoft.Applications.Telemetry.Metrics.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using Microsoft.Applications.Telemetry.DataModels;
    using Microsoft.Applications.Telemetry.External;
    using Results = System.Collections.Generic.Dictionary<(Microsoft.Applications.Telemetry.External.ILogger Logger, string Name, string Dimensions), (System.Collections.Generic.SortedDictionary<string, string> Dimensions, double[] Stats)>;

    /// <summary>
    /// Aggregates the values of the metrics that have an aggregator: each interval closes a partial
    /// result, and every merge factor partial results are sent merged, one record per logger, metric
    /// and dimension values, with Count, Sum, Min and Max.
    /// </summary>
    internal sealed class MetricsAggregator : IDisposable
    {
        private readonly MetricsAggregatorBuilder builder;
        private readonly int mergeFactor;
        private readonly object sync = new object();
        private readonly Timer timer;
        private Results results = new Results();
        private int partialResults;

        /// <summary>Initializes a new instance of the <see cref="MetricsAggregator"/> class and starts its interval.</summary>
        public MetricsAggregator(MetricsAggregatorBuilder builder, TimeSpan interval, int mergeFactor)
        {
            this.builder = builder;
            this.mergeFactor = mergeFactor;
            this.timer = new Timer(_ => this.CloseInterval(), null, interval, interval);
        }

        /// <summary>Adds a value to its metric's aggregate.</summary>
        public bool TryAdd(ILogger logger, string name, double value, IDictionary<string, string> dimensions)
        {
            if (!this.builder.TryGetOptions(name, out var options))
            {
                return false;
            }

            var kept = new SortedDictionary<string, string>(StringComparer.Ordinal);
            foreach (var pair in dimensions ?? new Dictionary<string, string>())
            {
                if (options?.Dimensions == null || options.Dimensions.Contains(pair.Key))
                {
                    kept[pair.Key] = pair.Value;
                }
            }

            var key = (logger, name, string.Join("\n", kept.Select(pair => pair.Key + "=" + pair.Value)));
            lock (this.sync)
            {
                if (!this.results.TryGetValue(key, out var result))
                {
                    result = (kept, new[] { 0, 0, double.MaxValue, double.MinValue });
                    this.results[key] = result;
                }

                var stats = result.Stats;
                stats[0]++;
                stats[1] += value;
                stats[2] = Math.Min(stats[2], value);
                stats[3] = Math.Max(stats[3], value);
            }

            return true;
        }

        /// <summary>Stops aggregating; values held are dropped.</summary>
        public void Dispose() => this.timer.Dispose();

        private void CloseInterval()
        {
            // Merging partial results is adding them up, so one running result stands for them all.
            Results merged;
            lock (this.sync)
            {
                if (++this.partialResults < this.mergeFactor)
                {
                    return;
                }

                this.partialResults = 0;
                merged = this.results;
                this.results = new Results();
            }

            foreach (var pair in merged)
            {
                var record = new Record { Name = pair.Key.Name };
                foreach (var dimension in pair.Value.Dimensions)
                {
                    record.Properties[dimension.Key] = dimension.Value;
                }

                var stats = pair.Value.Stats;
                record.Properties["Count"] = (long)stats[0];
                record.Properties["Sum"] = stats[1];
                record.Properties["Min"] = stats[2];
                record.Properties["Max"] = stats[3];
                pair.Key.Logger.LogEvent(record);
            }
        }
    }
}
