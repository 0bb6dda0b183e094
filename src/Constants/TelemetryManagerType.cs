namespace Microsoft.Applications.Telemetry.Constants
{
    /// <summary>Kind of telemetry manager to initialize.</summary>
    public enum TelemetryManagerType
    {
        /// <summary>The server manager.</summary>
        Carbon,
    }
}
