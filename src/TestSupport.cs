namespace Microsoft.Applications.Telemetry.Server
{
    /// <summary>
    /// Use this to limit dependency to library internal methods, for test support only.
    /// </summary>
    public static class TestSupport
    {
        /// <summary>
        /// This is for test support only, call this to move to inconsistent state, test engineer should call
        /// LogManager.FlushAndTearDown when finished with testcase.
        /// </summary>
        public static void MoveTelemetryBackToUninitialized()
        {
            // This resets state without flushing; pending records are not uploaded by this call.
            ServerTelemetryManager.BackToUninitialized();
        }
    }
}
