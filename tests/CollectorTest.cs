[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Text.Json;
    using System.Threading;
    using Collector;
    using Microsoft.Applications.Telemetry.Server;
    using Xunit;

    /// <summary>Base of the tests: the collector stand-in on the default collector address, and a reset manager after each test.</summary>
    public abstract class CollectorTest : IDisposable
    {
        /// <summary>Each packet received, with its Authorization header.</summary>
        protected static readonly ConcurrentQueue<(string Authorization, JsonElement Body)> Packets = new ConcurrentQueue<(string Authorization, JsonElement Body)>();

        /// <summary>The default collector address, where the stand-in listens.</summary>
        protected static readonly Uri CollectorUri = new Uri("http://localhost:5100/");

        private static readonly CollectorServer Server = new CollectorServer(CollectorUri.ToString(), (authorization, body) => Packets.Enqueue((authorization, JsonDocument.Parse(body).RootElement.Clone())));

        // An explicit static constructor starts the collector before the first test, not at first use.
        static CollectorTest()
        {
        }

        /// <summary>Gets a tenant token of this test's own.</summary>
        protected string Token { get; } = Guid.NewGuid().ToString("N");

        /// <summary>Returns the manager to uninitialized.</summary>
        public void Dispose() => TestSupport.MoveTelemetryBackToUninitialized();

        /// <summary>Gets the records received for a tenant token.</summary>
        protected static List<JsonElement> RecordsOf(string token) => Packets.SelectMany(p => p.Body.GetProperty("records").EnumerateArray()).Where(r => r.GetProperty("tenantToken").GetString() == token).ToList();

        /// <summary>Gets the one packet that holds records of a tenant token.</summary>
        protected static (string Authorization, JsonElement Body) PacketOf(string token) => Packets.Single(p => p.Body.GetProperty("records").EnumerateArray().Any(r => r.GetProperty("tenantToken").GetString() == token));

        /// <summary>Gets a record's name.</summary>
        protected static string NameOf(JsonElement record) => record.GetProperty("name").GetString();

        /// <summary>Gets a record's property as JSON text.</summary>
        protected static string Property(JsonElement record, string key) => record.GetProperty("properties").GetProperty(key).ToString();

        /// <summary>Polls, flushing the manager unless told not to, until the token has count records named so.</summary>
        protected static List<JsonElement> WaitForRecords(string token, int count, string name = null, bool flush = true)
        {
            var clock = Stopwatch.StartNew();
            while (true)
            {
                if (flush)
                {
                    LogManager.Flush();
                }

                var records = RecordsOf(token).Where(r => name == null || NameOf(r) == name).ToList();
                if (records.Count >= count || clock.Elapsed > TimeSpan.FromSeconds(30))
                {
                    Assert.True(records.Count >= count, $"{records.Count} of {count} records arrived");
                    return records;
                }

                Thread.Sleep(50);
            }
        }
    }
}
