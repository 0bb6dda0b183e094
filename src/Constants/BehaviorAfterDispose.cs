namespace Microsoft.Applications.Telemetry.Constants
{
    /// <summary>What happens to records after the manager is flushed and disposed.</summary>
    public enum BehaviorAfterDispose
    {
        /// <summary>A new manager sends each later record at once.</summary>
        ReInitializeInOnePacketMode,

        /// <summary>Later records are dropped silently.</summary>
        DropRecords,
    }
}
