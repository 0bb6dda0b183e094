/*
 * Turns System.Diagnostics traces into records and sends them through a telemetry manager that the
 * listener builds and owns, stamped with the settings' tenant token and source. Each trace must
 * first pass the level filter. It is then sent at once as a record with Level and Message or, when
 * splitting by level, held in a list for its level. Flush sends one record per held level with
 * Messages and Count, then flushes the manager. Close and Dispose flush before disposing the
 * manager.
 */
namespace Microsoft.Applications.Telemetry.Shared
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using Microsoft.Applications.Telemetry.DataModels;
    using Microsoft.Applications.Telemetry.Events;
    using Microsoft.Applications.Telemetry.Settings;

    /// <summary>Sends traces as records through a telemetry manager of its own.</summary>
    public abstract class AriaTraceListenerBase : TraceListener
    {
        /// <summary>
        /// Built once, and the source of every record's tenant token and source.
        /// </summary>
        private readonly TelemetryManagerSettings settings;
        /// <summary>
        /// Given its own events object, so its uploads raise nothing on the process-wide events.
        /// </summary>
        private readonly TelemetryManager telemetryManager;
        private readonly string traceEventName;
        private readonly bool splitTracesByLevel;
        /// <summary>
        /// Used only when splitting by level and read under a lock on itself.
        /// </summary>
        private readonly Dictionary<TraceEventType, List<string>> heldTraces = new();

        /// <summary>Makes a listener; traces below the level are dropped.</summary>
        protected AriaTraceListenerBase(TelemetryManagerSettingsBuilder settingsBuilder, SourceLevels defaultFilteringLevel, string traceEventName, bool splitTracesByLevel)
        {
            this.settings = settingsBuilder.Build();
            this.telemetryManager = new TelemetryManager(this.settings, new TelemetryManagerEvents());
            this.traceEventName = traceEventName;
            this.splitTracesByLevel = splitTracesByLevel;
            this.SetTraceLevel(defaultFilteringLevel);
        }

        /// <summary>Replaces the filtering level: traces below it are dropped.</summary>
        public void SetTraceLevel(SourceLevels level) => this.Filter = new EventTypeFilter(level);

        /// <inheritdoc/>
        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message) => this.Report(source, eventType, message);

        /// <inheritdoc/>
        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args) => this.Report(source, eventType, args == null ? format : string.Format(format, args));

        /// <inheritdoc/>
        public override void Write(string message) => this.Report(null, TraceEventType.Verbose, message);

        /// <inheritdoc/>
        public override void WriteLine(string message) => this.Report(null, TraceEventType.Verbose, message);

        /// <summary>Sends the held traces, a record per level with count and messages, and uploads.</summary>
        public override void Flush()
        {
            lock (this.heldTraces)
            {
                foreach (var pair in this.heldTraces)
                {
                    // Three Warning traces, for example, become one record whose Messages holds
                    // all three and whose Count is 3.
                    var record = this.NewRecord(pair.Key, "Messages", pair.Value);
                    record.Properties["Count"] = pair.Value.Count;
                    this.telemetryManager.SendRecord(record);
                }

                // Cleared under the same lock, so a trace reported during Flush starts a fresh
                // list and is not lost.
                this.heldTraces.Clear();
            }

            // Outside the lock, so traces are not blocked while the manager uploads.
            this.telemetryManager.Flush();
        }

        /// <summary>Flushes and stops the listener's manager.</summary>
        public override void Close() => this.Dispose();

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Held traces must reach the manager before it is disposed.
                this.Flush();
                this.telemetryManager.Dispose();
            }

            base.Dispose(disposing);
        }

        private Record NewRecord(TraceEventType level, string key, object value)
        {
            var record = new Record { Name = this.traceEventName, TenantToken = this.settings.TenantToken, Source = this.settings.Source, Timestamp = DateTime.UtcNow };
            record.Properties["Level"] = level.ToString();
            record.Properties[key] = value;
            return record;
        }

        private void Report(string source, TraceEventType eventType, string message)
        {
            // A null Filter lets every trace through, and only a false from the filter drops one.
            if (this.Filter?.ShouldTrace(null, source, eventType, 0, message, null, null, null) == false)
            {
                return;
            }

            if (!this.splitTracesByLevel)
            {
                // Without splitting, each trace becomes its own record with a single Message.
                this.telemetryManager.SendRecord(this.NewRecord(eventType, "Message", message));
                return;
            }

            lock (this.heldTraces)
            {
                if (!this.heldTraces.TryGetValue(eventType, out var messages))
                {
                    this.heldTraces[eventType] = messages = new List<string>();
                }

                messages.Add(message);
            }
        }
    }
}
