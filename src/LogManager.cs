namespace Microsoft.Applications.Telemetry.Server
{
    using System.Collections.Generic;
    using Microsoft.Applications.Telemetry.Constants;
    using Microsoft.Applications.Telemetry.Events;
    using Microsoft.Applications.Telemetry.External;

    /// <summary>
    /// Log manager for a cloud server setting.
    /// </summary>
    public static class LogManager
    {
        /// <summary>
        /// Gets shared <see cref="ISemanticContext"/>.
        /// For record-independent metrics and metadata only.
        /// </summary>
        public static ISemanticContext SemanticContext
        {
            // The getter returns whatever InternalLogManager holds, so every caller sees the same
            // context object and values set on it are not scoped to any one logger.
            get
            {
                return InternalLogManager.SemanticContext;
            }
        }

        /// <summary>
        /// Use this to acquire log manager.
        /// Should call at the beginning of a request at a COLD path, get back and dispose when the request completes.
        /// Or leave reference in thread context (that will be destroyed at the end of the request).
        /// This version will add one additional identifier on your default tenant's identifier list (service id and service version).
        /// </summary>
        /// <param name="tenantToken">The tenant token for this tenant.</param>
        /// <returns>A <see cref="ILogger"/> instance which can log into the system.</returns>
        public static ILogger Initialize(string tenantToken)
        {
            // Passing a null configuration makes the two-argument overload build a fresh
            // LogConfiguration, so this path always starts from default settings plus the given
            // token.
            return Initialize(tenantToken, null);
        }

        /// <summary>
        /// Use this to acquire log manager.
        /// Should call at the beginning of a request at a COLD path, get back and dispose when the request completes.
        /// Or leave reference in thread context (that will be destroyed at the end of the request).
        /// This version will not add any additional identifier on your default tenant's identifier list.
        /// </summary>
        /// <param name="tenantToken">The tenant token for this tenant.</param>
        /// <param name="configuration">The configuration for this logger.</param>
        /// <returns>A <see cref="ILogger"/> instance which can log into the system.</returns>
        public static ILogger Initialize(string tenantToken, LogConfiguration configuration)
        {
            // Server manager need some additional configuration, which will be prepare here.
            if (configuration == null)
            {
                // A missing configuration is replaced rather than rejected, so a caller may supply
                // only a tenant token.
                configuration = new LogConfiguration();
            }

            // Authentication is created when absent so the token assignment below never
            // dereferences null.
            if (configuration.Authentication == null)
            {
                configuration.Authentication = new AuthenticationConfiguration();
            }

            // The token argument always overwrites any token already set on the passed
            // configuration, even when tenantToken is null. The caller's configuration object is
            // modified in place, not copied.
            configuration.Authentication.TenantToken = tenantToken;

            // Settings the caller supplied are kept; the server defaults are used only when none
            // were given.
            if (configuration.Authentication.AuthenticationSettings == null)
            {
                configuration.Authentication.AuthenticationSettings = ServerTelemetryManager.GetDefaultAuthenticationSettings();
            }

            // This must run after the configuration is fully filled in, because the builder is
            // derived from it here. It also runs on every call to Initialize, not only the first.
            ServerTelemetryManager.AdvancedInitialize(configuration.GetTMBuilderFromConfig());
            // Null token and source request the default logger, which is why this must come after
            // AdvancedInitialize.
            return InternalLogManager.GetLogger(null, null);
        }

        /// <summary>
        /// Use this to acquire the log manager.
        /// Should call at the beginning of a request at a COLD path, get back and dispose when the request completes.
        /// Or leave reference in thread context (that will be destroyed at the end of the request).
        /// This version will not add any additional identifier on your default tenant's identifier list.
        /// </summary>
        /// <param name="tenantToken">Optional - a tenant token to be used for this logger. If not provided, will use the default one from initialize.</param>
        /// <param name="source">Optional - a source parameter to be used for this logger. If not provided, will use the tenant token as the source.</param>
        /// <returns>A <see cref="ILogger"/> instance which can log into the system.</returns>
        public static ILogger GetLogger(string tenantToken = null, string source = null)
        {
            // Nulls are forwarded unchanged; by the parameter docs, a null token means the default
            // from initialize and a null source means the tenant token.
            return InternalLogManager.GetLogger(tenantToken, source);
        }

        /// <summary>
        /// Use this to get an events instance to subscribe to TelemetryManager events.
        /// This events instance will replace one from TM tenant level to process level.
        /// </summary>
        /// <returns>The telemetry events instance for the process.</returns>
        public static TelemetryEvents GetTelemetryEvents()
        {
            // This returns the process-wide events instance, so subscriptions made here see events
            // from every tenant in the process.
            return StaticTelemetryManager.GetTelemetryEvents();
        }

        /// <summary>
        /// Use this to set context information, will use logger at calling thread
        /// Not recommended, but here for you to use.
        /// </summary>
        /// <param name="key">The key you would like to save.</param>
        /// <param name="value">The string context value you would like to save.</param>
        /// <param name="piiKind">The piiKind of the value.</param>
        public static void SetContext(string key, string value, PiiType piiKind = PiiType.None)
        {
            // The piiKind default of None means the value is sent unmarked unless the caller
            // classifies it. The same key rule applies to every SetContext overload below.
            InternalLogManager.SetContext(key, value, piiKind);
        }

        /// <summary>
        /// Use this to set context information, will use logger at calling thread
        /// Not recommended, but here for you to use.
        /// </summary>
        /// <param name="key">The key you would like to save.</param>
        /// <param name="value">The long context value you would like to save.</param>
        /// <param name="piiKind">The piiKind of the value.</param>
        public static void SetContext(string key, long value, PiiType piiKind = PiiType.None)
        {
            InternalLogManager.SetContext(key, value, piiKind);
        }

        /// <summary>
        /// Use this to set context information, will use logger at calling thread
        /// Not recommended, but here for you to use.
        /// </summary>
        /// <param name="key">The key you would like to save.</param>
        /// <param name="value">The double context value you would like to save.</param>
        /// <param name="piiKind">The piiKind of the value.</param>
        public static void SetContext(string key, double value, PiiType piiKind = PiiType.None)
        {
            InternalLogManager.SetContext(key, value, piiKind);
        }

        /// <summary>
        /// Use this to set context information, will use logger at calling thread
        /// Not recommended, but here for you to use.
        /// </summary>
        /// <param name="key">The key you would like to save.</param>
        /// <param name="value">The bool context value you would like to save.</param>
        /// <param name="piiKind">The piiKind of the value.</param>
        public static void SetContext(string key, bool value, PiiType piiKind = PiiType.None)
        {
            InternalLogManager.SetContext(key, value, piiKind);
        }

        /// <summary>
        /// Use this to set context information, will use logger at calling thread
        /// Not recommended, but here for you to use.
        /// </summary>
        /// <param name="key">The key you would like to save.</param>
        /// <param name="value">The <see cref="System.DateTime"/> context value you would like to save.</param>
        /// <param name="piiKind">The piiKind of the value.</param>
        public static void SetContext(string key, System.DateTime value, PiiType piiKind = PiiType.None)
        {
            InternalLogManager.SetContext(key, value, piiKind);
        }

        /// <summary>
        /// Use this to set context information, will use logger at calling thread
        /// Not recommended, but here for you to use.
        /// </summary>
        /// <param name="key">The key you would like to save.</param>
        /// <param name="value">The <see cref="System.Guid"/> context value you would like to save.</param>
        /// <param name="piiKind">The piiKind of the value.</param>
        public static void SetContext(string key, System.Guid value, PiiType piiKind = PiiType.None)
        {
            InternalLogManager.SetContext(key, value, piiKind);
        }

        /// <summary>
        /// Use this to set context information, will use logger at calling thread
        /// Not recommended, but here for you to use.
        /// </summary>
        /// <param name="properties">A read-only dictionary.</param>
        public static void SetContext(IDictionary<string, string> properties)
        {
            // The dictionary is forwarded as is; no keys are set with a PII classification by this
            // overload.
            InternalLogManager.SetContext(properties);
        }

        /// <summary>
        /// Force all records to be uploaded to common data channel.
        /// Use it before a time constrained session end, like before an App Service containing portion goes to sleep.
        /// </summary>
        public static void Flush()
        {
            // Flush only pushes pending records. Scheduling and beacons keep running, unlike
            // FlushAndTearDown.
            StaticTelemetryManager.Flush();
        }

        /// <summary>
        /// Use this to tear down the whole logging session in the end of service.
        /// If you do not call this method, all records between last flush and
        /// the current state may be lost.
        /// </summary>
        /// <param name="behaviorAfterDispose">Behavior after Dispose.</param>
        public static void FlushAndTearDown(BehaviorAfterDispose behaviorAfterDispose = BehaviorAfterDispose.ReInitializeInOnePacketMode)
        {
            // By default the manager re-initializes in one-packet mode after dispose, so logging
            // calls made afterwards are not simply dropped.
            ServerTelemetryManager.FlushAndDispose(behaviorAfterDispose);
        }

        /// <summary>
        /// For test support only - call to get back the TM instance.
        /// </summary>
        /// <returns>The underlying <see cref="ITelemetryManager"/> instance.</returns>
        [System.Obsolete]
        public static ITelemetryManager GetTelemetryManagerForBackwardCompatibility()
        {
            // This hands out the live instance from ServerTelemetryManager, so changes made
            // through it affect all loggers in the process.
            return ServerTelemetryManager.GetInstanceForDependencyInjection();
        }

        /// <summary>
        /// Gets the telemetry manager back to uninitialized state.
        /// </summary>
        internal static void BackToUnInitialized()
        {
            // This also disposes the beacon listener before the manager itself is reset; see
            // ServerTelemetryManager.BackToUninitialized.
            ServerTelemetryManager.BackToUninitialized();
        }

        /// <summary>
        /// Optional metrics methods. For use when the service is responsible for aggregating metrics
        /// so that only one record is emitted per aggregation window.
        /// Uncalled, these methods will disable aggregate capability for the service.
        /// </summary>
        public static class Metrics
        {
            /// <summary>
            /// Gets metrics aggregator builder to construct aggregator to track metrics
            /// by dimensions. Use this to convert raw metrics collected by each machine
            /// to aggregated ones at a lower cadence. It is highly recommended to
            /// preaggregate metrics before calling other Telemetry APIs to upload Metrics.
            /// </summary>
            public static global::Microsoft.Applications.Telemetry.Metrics.Core.MetricsAggregatorBuilder AggregatorBuilder
            {
                get
                {
                    // The builder comes from InternalLogManager, so aggregators built from it
                    // share that state.
                    return InternalLogManager.MetricsAggregatorBuilder;
                }
            }

            /// <summary>
            /// Call this to configure the dimension aggregators.
            /// Check see also section below for APIs to add metric or dimension aggregators.
            /// Whenever changes are made to serializer, please call SetupAggregators again since
            /// it'll reset the aggregators. Aggregator is required, if an aggregator is not added, 
            /// MetricsAggregator will serialize one record for each event. AggregationInterval is 
            /// metrics aggregation interval, which is suggested to be every minute.
            /// </summary>
            /// <param name="aggregationInterval">Interval for metrics aggregation.</param>
            /// <param name="mergeFactor">Merge factor for partial results.</param>
            /// <param name="defaultMetricOptions">Default metric options to use if null metric options are used.</param>
            public static void ConfigureAggregators(System.TimeSpan aggregationInterval, int mergeFactor = 1, global::Microsoft.Applications.Telemetry.Metrics.Core.MetricOptions defaultMetricOptions = null)
            {
                // Each call resets the aggregators. With the defaults, partial results use a merge
                // factor of 1, and metrics passed with null options use the default options.
                InternalLogManager.ConfigureMetricsAggregators(aggregationInterval, mergeFactor, defaultMetricOptions);
            }
        }
    }
}
