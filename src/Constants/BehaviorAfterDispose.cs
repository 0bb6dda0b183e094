namespace Microsoft.Applications.Telemetry.Constants
{
    /// <summary>What happens to records sent after the telemetry manager is flushed and disposed.</summary>
    public enum BehaviorAfterDispose
    {
        /// <summary>A new manager sends each later record at once in its own packet.</summary>
        ReInitializeInOnePacketMode,

        /// <summary>Later records are dropped silently.</summary>
        DropRecords,
    }
}
