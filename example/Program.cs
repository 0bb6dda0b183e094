/*
 * Shows the order of calls a service makes: subscribe to the sent and dropped counts, initialize
 * to get a logger, set context, log two records, then flush and tear down.
 */
namespace Example
{
    using System;
    using Microsoft.Applications.Telemetry.Constants;
    using Microsoft.Applications.Telemetry.DataModels;
    using Microsoft.Applications.Telemetry.Server;

    /// <summary>Logs two events to the collector, as a service does.</summary>
    public static class Program
    {
        /// <summary>Runs the example.</summary>
        public static void Main()
        {
            LogManager.GetTelemetryEvents().RecordsSent += (sender, count) => Console.WriteLine($"Sent {count} record(s).");
            LogManager.GetTelemetryEvents().RecordsDropped += (sender, count) => Console.WriteLine($"Dropped {count} record(s).");
            var logger = LogManager.Initialize("example-tenant-token");
            LogManager.SetContext("UserId", "user-42", PiiType.Identity);
            LogManager.SemanticContext.SetContext("Environment", "example");
            logger.LogEvent(new Record { Name = "RequestStarted" });
            // Properties already holds a dictionary, so this initializer adds DurationMs to it and
            // does not replace it.
            logger.LogEvent(new Record { Name = "RequestCompleted", Properties = { ["DurationMs"] = 42 } });
            // Flush uploads the held records before the teardown.
            LogManager.Flush();
            LogManager.FlushAndTearDown();
        }
    }
}
