namespace Microsoft.Applications.Telemetry.Server
{
    using System;
    using System.Diagnostics;
    using Microsoft.Applications.Telemetry.Settings;
    using Microsoft.Applications.Telemetry.Shared;

    /// <summary>
    /// Class to listen traces and write to telemetry. This is templated for performance.
    /// </summary>
    public class AriaTraceListener : AriaTraceListenerBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AriaTraceListener"/> class.
        /// </summary>
        /// <param name="traceEventName">Event name for packet.</param>
        /// <param name="tenantToken">Tenant token.</param>
        /// <param name="defaultFilteringLevel"> Providing a default level that all trace events below will be filtered and not reported.
        /// Used to limit volume and is overridden by SetTraceLevel method.</param>
        /// <param name="collectorUri">Collector URI.</param>
        /// <param name="splitTracesByLevel">Splits the traces by trace level if set to true.
        /// When this flag is set true, each trace event will have number of events that are fold into it.</param>
        public AriaTraceListener(
            string traceEventName,
            string tenantToken,
            SourceLevels defaultFilteringLevel = SourceLevels.Warning,
            Uri collectorUri = null,
            bool splitTracesByLevel = false)
            : base(CreateSettingsBuilder(tenantToken, collectorUri), defaultFilteringLevel, traceEventName, splitTracesByLevel)
        {
        }

        /// <summary>
        /// Helper function to Prepare <see cref="TelemetryManagerSettingsBuilder"/>.
        /// </summary>
        /// <param name="tenantToken">The tenant token for the built telemetry manager.</param>
        /// <param name="collectorUri">DataCenterCollector's URI where to transmit data.</param>
        /// <returns>TelemetryManagerSettingsBuilder of DefaultServer with given tenant token.</returns>
        private static TelemetryManagerSettingsBuilder CreateSettingsBuilder(string tenantToken, Uri collectorUri)
        {
            // Every trace listener uses the fixed source "Ast_Trace_Source" and only the library's
            // auto identifiers, since null adds nothing else to the merge.
            return new TelemetryManagerSettingsBuilder(
                "Ast_Trace_Source",
                tenantToken,
                ServerTelemetryManager.GetDefaultAuthenticationSettings(),
                collectorUri,
                ServerTelemetryManager.PrepareAutoIdentifiers(null));
        }
    }
}
