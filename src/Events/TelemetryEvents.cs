namespace Microsoft.Applications.Telemetry.Events
{
    /// <summary>The process-wide telemetry manager events.</summary>
    public class TelemetryEvents : TelemetryManagerEvents
    {
    }
}
