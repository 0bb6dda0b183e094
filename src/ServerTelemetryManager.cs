namespace Microsoft.Applications.Telemetry.Server
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.Applications.Telemetry.Constants;
    using Microsoft.Applications.Telemetry.DataModels;
    using Microsoft.Applications.Telemetry.Events;
    using Microsoft.Applications.Telemetry.External;
    using Microsoft.Applications.Telemetry.Models;
    using Microsoft.Applications.Telemetry.Settings;

    /// <summary>
    /// Server telemetry manager is a code only manager.
    /// We need to remove constructor and initializer, so that the code path can be seperated.
    /// </summary>
    internal static class ServerTelemetryManager
    {
        /// <summary>
        /// Beacon system listener controls system health emission.
        /// </summary>
        internal static SystemListener BeaconSystemListener;

        /// <summary>
        /// Performance counters always monitored by the beacons.
        /// </summary>
        internal static readonly List<string> DefaultPerfCounters = new List<string>()
        {
            "\\Processor(_Total)\\% Processor Time",
            "\\Memory\\Available MBytes",
            "\\Process(_Total)\\Private Bytes",
        };

        /// <summary>
        /// Initializes TelemetryManager.
        /// This method can install per-machine performance counter.
        /// </summary>
        /// <param name="source">Source to set on the packet, use something that identifies this tenant.</param>
        /// <param name="collectorUri">Collector URI.</param>
        /// <param name="additionalIdentifiers">Adds additional entities to NHWC packet.</param>
        public static void Initialize(
            string source,
            Uri collectorUri = null,
            Dictionary<string, string> additionalIdentifiers = null)
        {
            // Library identifiers are merged in before the settings are built. Beacons are set up
            // only after Initialize because SetupBeacons reads the settings of the now-initialized
            // manager.
            StaticTelemetryManager.Initialize(new TelemetryManagerSettingsBuilder(source, GetDefaultAuthenticationSettings(), collectorUri, PrepareAutoIdentifiers(additionalIdentifiers)).Build(), TelemetryManagerType.Carbon);
            SetupBeacons();
        }

        /// <summary>
        /// Initializes TelemetryManager.
        /// This method can install per-machine performance counter.
        /// </summary>
        /// <param name="source">Source to set on the packet, use something that identifies this tenant.</param>
        /// <param name="tenantToken">Tenant token used to authenticate the client.</param>
        /// <param name="collectorUri">Collector URI.</param>
        /// <param name="additionalIdentifiers">Adds additional entities to NHWC packet.</param>
        public static void Initialize(
            string source,
            string tenantToken,
            Uri collectorUri = null,
            Dictionary<string, string> additionalIdentifiers = null)
        {
            // Same order as the overload above; only the tenant token is added to the builder.
            StaticTelemetryManager.Initialize(new TelemetryManagerSettingsBuilder(source, tenantToken, GetDefaultAuthenticationSettings(), collectorUri, PrepareAutoIdentifiers(additionalIdentifiers)).Build(), TelemetryManagerType.Carbon);
            SetupBeacons();
        }

        /// <summary>
        /// Initializes the TelemetryManager.
        /// This version and calling dispose later is preferred way to initialize LogManager when process starts.
        /// This will create another tenant by default for all carbon records that emits by LogManager internally.
        /// This method can install per-machine performance counter.
        /// </summary>
        /// <param name="settingsBuilder">Used for advanced configuration of TelemetryManager.</param>
        public static void AdvancedInitialize(TelemetryManagerSettingsBuilder settingsBuilder)
        {
            // A null builder is rejected before anything is changed.
            Preconditions.IsNotNull(settingsBuilder, "settingsBuilder");
            // This overwrites Identifiers on the caller's builder, so the caller's builder is
            // modified and keeps the merged identifiers.
            settingsBuilder.Identifiers = PrepareAutoIdentifiers(settingsBuilder.Identifiers);
            StaticTelemetryManager.Initialize(settingsBuilder.Build(), TelemetryManagerType.Carbon);
            // This must follow Initialize; SetupBeaconPerfCounters reads settings that exist only
            // after initialization.
            SetupBeacons();
        }

        /// <summary>
        /// Method send one record to TelemetryManager.
        /// </summary>
        /// <param name="record"><see cref="Record"/> to send.</param>
        public static void SendRecord(Record record)
        {
            StaticTelemetryManager.SendRecord(record);
        }

        /// <summary>
        /// Method Batch send to TelemetryManager to reduce locking and preAggregate.
        /// </summary>
        /// <param name="records">List of <see cref="Record"/> to send.</param>
        public static void SendRecords(IEnumerable<Record> records)
        {
            StaticTelemetryManager.SendRecords(records);
        }

        /// <summary>
        /// Gets TelemetryManagerEvents instance for this process. Can use to
        /// track specific events that happens incide TelemetryManager.
        /// </summary>
        /// <returns><see cref="TelemetryManagerEvents"/> instance.</returns>
        public static TelemetryManagerEvents GetTelemetryManagerEvents()
        {
            return StaticTelemetryManager.GetTelemetryManagerEvents();
        }

        /// <summary>
        /// Stop TelemetryManager scheduled logic and make it stop uploading records.
        /// Should call before managed code exit to avoid losing records.
        /// Otherwise some records call cause service still running due to
        /// non-finished schedule threads inside this library.
        /// All further send record call will fail silently after this call.
        /// </summary>
        /// <param name="behaviorAfterDispose">Indicate what behavior to have after dispose.</param>
        public static void FlushAndDispose(BehaviorAfterDispose behaviorAfterDispose = BehaviorAfterDispose.ReInitializeInOnePacketMode)
        {
            StaticTelemetryManager.FlushAndDispose(behaviorAfterDispose);
        }

        /// <summary>
        /// Gets <see cref="TelemetryManagerSettings"/> for the telemetry manager.
        /// </summary>
        /// <returns>TelemetryManager settings instance.</returns>
        public static TelemetryManagerSettings GetImmutableTelemetryManagerSettings()
        {
            return StaticTelemetryManager.GetImmutableTelemetryManagerSettings();
        }

        /// <summary>
        /// Gets default authentication settings.
        /// </summary>
        /// <returns>Default authentication settings.</returns>
        public static AuthenticationSettings GetDefaultAuthenticationSettings()
        {
            return new AuthenticationSettings("YOUR_TENANT_NAME", "YOUR_TENANT_KEY");
        }

        /// <summary>
        /// Installs the per-machine performance counter. This requires administrator privileges to run.
        /// If performance counter category already installed, this function is no-op.
        /// </summary>
        /// <param name="categoryName">Set custom performance counter category name.</param>
        public static void InstallPerformanceCounterCategory(string categoryName = "TelemetryManager")
        {
            StaticTelemetryManager.InstallPerformanceCounterCategory(categoryName);
        }

        /// <summary>
        /// Gets the instance of the callback implementation of ITelemetryManager for DependencyInjection.
        /// For test support only.
        /// </summary>
        /// <returns>ITelemetryManager instance.</returns>
        public static ITelemetryManager GetInstanceForDependencyInjection()
        {
            return StaticTelemetryManager.GetInstanceForDependencyInjection();
        }

        /// <summary>
        /// Locked to make sure only one time call this. After this call, new TelemetryManager can be constructed.
        /// </summary>
        internal static void BackToUninitialized()
        {
            // The listener is disposed before the manager reset and the field is cleared, so a
            // repeated call skips this block instead of disposing twice.
            if (BeaconSystemListener != null)
            {
                BeaconSystemListener.Dispose();
                BeaconSystemListener = null;
            }

            StaticTelemetryManager.BackToUninitialized();
        }

        /// <summary>
        /// Default identifiers exist at start.
        /// </summary>
        /// <param name="additionalIdentifiers">Additional identifiers.</param>
        /// <returns>Merged default identifiers with newly added ones.</returns>
        internal static Dictionary<string, string> PrepareAutoIdentifiers(Dictionary<string, string> additionalIdentifiers)
        {
            // The library's own identifiers are merged with the caller's through the builder's
            // reserved-identifier rules; passing null yields only the library identifiers.
            return TelemetryManagerSettingsBuilder.MergeWithReservedIdentifiers(LibraryInfo.ToIdentifiers(), additionalIdentifiers);
        }

        /// <summary>
        /// Enables health ping to the service as configured using <see cref="TelemetryManagerSettings"/>.
        /// </summary>
        internal static void SetupBeacons()
        {
            /* Only perform actions if beacons are to be enabled. */
            if (GetImmutableTelemetryManagerSettings().EnableBeacons)
            {
                // No listener is created when beacons are disabled, so BeaconSystemListener stays
                // null in that case.
                SetupBeaconPerfCounters();
            }
        }

        /// <summary>
        /// Enables per-machine performance counter emission.
        /// </summary>
        internal static void SetupBeaconPerfCounters()
        {
            /* TM is initialized. Let's launch System Listener. */
            BeaconSystemListener?.Dispose();
            BeaconSystemListener = new SystemListener(null);

            // This is a comma-separated list. Entries are not trimmed: "a, b" yields "a" and " b",
            // and a trailing comma adds an empty entry.
            string additionalPerfCounters = GetImmutableTelemetryManagerSettings().AdditionalPerformanceCounters;

            if (!string.IsNullOrEmpty(additionalPerfCounters))
            {
                // A null or empty setting falls through to the defaults-only path.
                ScheduleBeaconPerfCounters(additionalPerfCounters.Split(',').ToList());
            }
            else
            {
                ScheduleBeaconPerfCounters();
            }
        }

        /// <summary>
        /// Starts monitoring the default performance counters and the given additional ones.
        /// </summary>
        /// <param name="additionalPerfCounters">Additional performance counters to monitor.</param>
        internal static void ScheduleBeaconPerfCounters(List<string> additionalPerfCounters = null)
        {
            // A new list is built on each call so that AddRange never grows the shared
            // DefaultPerfCounters list. Duplicates are not removed, so an additional counter equal
            // to a default is monitored twice.
            List<string> perfCounters = new List<string>();
            perfCounters.AddRange(DefaultPerfCounters);

            if (additionalPerfCounters != null)
            {
                perfCounters.AddRange(additionalPerfCounters);
            }

            // This uses the listener created in SetupBeaconPerfCounters, so it must not be called
            // before that runs. The cadence comes from the settings, not from a fixed value.
            BeaconSystemListener.MonitorPerfCounters(perfCounters, GetImmutableTelemetryManagerSettings().DefaultPerformanceCounterCadence);
        }
    }
}
