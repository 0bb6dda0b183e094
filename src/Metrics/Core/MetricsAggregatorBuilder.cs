namespace Microsoft.Applications.Telemetry.Metrics.Core
{
    using System.Collections.Generic;

    /// <summary>Holds the metrics that are aggregated, with their options.</summary>
    public class MetricsAggregatorBuilder
    {
        private readonly Dictionary<string, MetricOptions> metrics = new Dictionary<string, MetricOptions>();
        private MetricOptions defaultOptions;

        /// <summary>Adds an aggregator for a metric.</summary>
        public void AddMetricAggregator(string metricName, MetricOptions options = null)
        {
            lock (this.metrics)
            {
                this.metrics[metricName] = options ?? this.defaultOptions;
            }
        }

        /// <summary>Removes every aggregator and sets the default options.</summary>
        internal void Reset(MetricOptions defaultMetricOptions)
        {
            lock (this.metrics)
            {
                this.metrics.Clear();
                this.defaultOptions = defaultMetricOptions;
            }
        }

        /// <summary>Gets the options of a metric that has an aggregator.</summary>
        internal bool TryGetOptions(string metricName, out MetricOptions options)
        {
            lock (this.metrics)
            {
                return this.metrics.TryGetValue(metricName, out options);
            }
        }
    }
}
