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

    /// <summary>Runs the collector stand-in at the default address; uninitializes the manager after each test.</summary>
    public abstract class CollectorTest : IDisposable
    {
        /// <summary>The packets received, with their Authorization header.</summary>
        protected static readonly ConcurrentQueue<(string Authorization, JsonElement Body)> Packets = new();

        private static readonly CollectorServer Server = new("http://localhost:5100/", (authorization, body) => Packets.Enqueue((authorization, JsonDocument.Parse(body).RootElement.Clone())));

        // An explicit static constructor starts the collector before the first test.
        static CollectorTest()
        {
        }

        /// <summary>Gets a tenant token of this test's own.</summary>
        protected string Token { get; } = Guid.NewGuid().ToString("N");

        /// <summary>Uninitializes the manager.</summary>
        public void Dispose() => TestSupport.MoveTelemetryBackToUninitialized();

        /// <summary>Gets the packet that holds a token's records.</summary>
        protected static (string Authorization, JsonElement Body) PacketOf(string token) => Packets.Single(p => Records(p.Body, token).Any());

        /// <summary>Gets a token's records.</summary>
        protected static List<JsonElement> RecordsOf(string token) => Packets.SelectMany(p => Records(p.Body, token)).ToList();

        /// <summary>Gets a record's name, source or property as text, or null.</summary>
        protected static string Get(JsonElement record, string key) => (key is "name" or "source" ? record : record.GetProperty("properties")).TryGetProperty(key, out var value) ? value.ToString() : null;

        /// <summary>Polls, flushing unless told not to, for count records of the token and name.</summary>
        protected static List<JsonElement> WaitForRecords(string token, int count, string name = null, bool flush = true)
        {
            for (var clock = Stopwatch.StartNew(); ; Thread.Sleep(50))
            {
                if (flush)
                {
                    LogManager.Flush();
                }

                var records = RecordsOf(token).Where(r => name == null || Get(r, "name") == name).ToList();
                if (records.Count >= count || clock.Elapsed > TimeSpan.FromSeconds(30))
                {
                    Assert.True(records.Count >= count, $"{records.Count} of {count} records arrived");
                    return records;
                }
            }
        }

        private static IEnumerable<JsonElement> Records(JsonElement packet, string token) => packet.GetProperty("records").EnumerateArray().Where(r => r.GetProperty("tenantToken").GetString() == token);
    }
}
