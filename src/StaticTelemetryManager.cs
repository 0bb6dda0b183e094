namespace Microsoft.Applications.Telemetry
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using Microsoft.Applications.Telemetry.Constants;
    using Microsoft.Applications.Telemetry.DataModels;
    using Microsoft.Applications.Telemetry.Events;
    using Microsoft.Applications.Telemetry.External;
    using Microsoft.Applications.Telemetry.Settings;

    /// <summary>Holds the process's one telemetry manager.</summary>
    internal static class StaticTelemetryManager
    {
        private static readonly object Sync = new();
        private static readonly TelemetryEvents Events = new();
        private static TelemetryManager instance;
        private static TelemetryManagerSettings settings;

        /// <summary>Creates the process's manager when there is none.</summary>
        public static void Initialize(TelemetryManagerSettings telemetryManagerSettings, TelemetryManagerType type)
        {
            lock (Sync)
            {
                if (instance == null)
                {
                    settings = telemetryManagerSettings;
                    instance = new TelemetryManager(settings, Events);
                }
            }
        }

        /// <summary>Sends a record, or drops it when there is no manager.</summary>
        public static void SendRecord(Record record) => instance?.SendRecord(record);

        /// <summary>Sends records, or drops them when there is no manager.</summary>
        public static void SendRecords(IEnumerable<Record> records) => instance?.SendRecords(records);

        /// <summary>Uploads the held records now.</summary>
        public static void Flush() => instance?.Flush();

        /// <summary>Gets the process's events.</summary>
        public static TelemetryManagerEvents GetTelemetryManagerEvents() => Events;

        /// <summary>Gets the process's events.</summary>
        public static TelemetryEvents GetTelemetryEvents() => Events;

        /// <summary>Flushes and disposes the manager, then makes a one-packet one or, with DropRecords, none.</summary>
        public static void FlushAndDispose(BehaviorAfterDispose behaviorAfterDispose)
        {
            lock (Sync)
            {
                instance?.Flush();
                instance?.Dispose();
                instance = behaviorAfterDispose == BehaviorAfterDispose.DropRecords || settings == null
                    ? null
                    : new TelemetryManager(settings, Events, onePacketMode: true);
            }
        }

        /// <summary>Gets the settings of the manager.</summary>
        public static TelemetryManagerSettings GetImmutableTelemetryManagerSettings() => settings;

        /// <summary>Creates the counter category when it does not exist.</summary>
        public static void InstallPerformanceCounterCategory(string categoryName)
        {
            if (!PerformanceCounterCategory.Exists(categoryName))
            {
                PerformanceCounterCategory.Create(categoryName, "Telemetry manager counters.", PerformanceCounterCategoryType.SingleInstance, new CounterCreationDataCollection());
            }
        }

        /// <summary>Gets the manager.</summary>
        public static ITelemetryManager GetInstanceForDependencyInjection() => instance;

        /// <summary>Disposes the manager unflushed and forgets it and its settings.</summary>
        public static void BackToUninitialized()
        {
            lock (Sync)
            {
                instance?.Dispose();
                instance = null;
                settings = null;
            }
        }
    }
}
