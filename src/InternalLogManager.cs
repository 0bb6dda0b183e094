namespace Microsoft.Applications.Telemetry
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Applications.Telemetry.Constants;
    using Microsoft.Applications.Telemetry.DataModels;
    using Microsoft.Applications.Telemetry.External;
    using Microsoft.Applications.Telemetry.Metrics.Core;

    /// <summary>Loggers, context and metrics behind <c>LogManager</c>.</summary>
    internal static class InternalLogManager
    {
        /// <summary>The logger last returned on this thread.</summary>
        [ThreadStatic]
        internal static Logger ThreadLogger;

        /// <summary>Gets the context shared by every logger.</summary>
        public static SemanticContext SemanticContext { get; } = new();

        /// <summary>Gets the process's metrics aggregator builder.</summary>
        public static MetricsAggregatorBuilder MetricsAggregatorBuilder { get; } = new();

        /// <summary>Gets a new logger, now the thread's logger.</summary>
        public static ILogger GetLogger(string tenantToken, string source)
        {
            var token = tenantToken ?? StaticTelemetryManager.GetImmutableTelemetryManagerSettings()?.TenantToken;
            ThreadLogger = new Logger(token, source ?? token);
            return ThreadLogger;
        }

        /// <summary>Sets a context value on the calling thread's logger.</summary>
        public static void SetContext(string key, object value, PiiType piiKind) => ThreadLogger?.SetContext(key, value, piiKind);

        /// <summary>Sets context values on the calling thread's logger.</summary>
        public static void SetContext(IDictionary<string, string> properties)
        {
            foreach (var pair in properties)
            {
                SetContext(pair.Key, pair.Value, PiiType.None);
            }
        }

        /// <summary>Resets the aggregators and starts aggregating.</summary>
        public static void ConfigureMetricsAggregators(TimeSpan interval, int mergeFactor, MetricOptions defaultMetricOptions) => MetricsAggregatorBuilder.Configure(interval, mergeFactor, defaultMetricOptions);

        /// <summary>Aggregates a value, or sends it as a record when its metric has no aggregator.</summary>
        public static void LogMetric(ILogger logger, string name, double value, IDictionary<string, string> dimensions)
        {
            if (MetricsAggregatorBuilder.TryAdd(logger, name, value, dimensions))
            {
                return;
            }

            var record = new Record { Name = name };
            record.Properties["Value"] = value;
            foreach (var pair in dimensions ?? new Dictionary<string, string>())
            {
                record.Properties[pair.Key] = pair.Value;
            }

            logger.LogEvent(record);
        }
    }
}
