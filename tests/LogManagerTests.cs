/*
 * Exercises LogManager end to end against the collector at the default address, reading the
 * uploaded packets back by each test's own token. The tests cover upload timing, tokens and
 * sources, credentials, context properties, tear-down modes, sent and dropped events,
 * uninitializing, and library identifiers.
 */
namespace Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.Applications.Telemetry.Constants;
    using Microsoft.Applications.Telemetry.External;
    using Microsoft.Applications.Telemetry.Server;
    using Microsoft.Applications.Telemetry.Settings;
    using Xunit;
    using static Microsoft.Applications.Telemetry.Server.LogManager;
    using Record = Microsoft.Applications.Telemetry.DataModels.Record;

    /// <summary>The logging jobs of LogManager.</summary>
    public class LogManagerTests : CollectorTest
    {
        [Fact]
        public void InitializedLoggerRecordIsUploadedAtTheIntervalWithTokenSourceAndIdentifiers()
        {
            Initialize(this.Token).LogEvent(new Record { Name = "Started" });

            // With flush off, the record can only arrive through the periodic upload.
            var record = WaitForRecords(this.Token, 1, flush: false).Single();
            // The source defaults to the token passed to Initialize.
            Assert.Equal("Started" + this.Token, Get(record, "name") + Get(record, "source"));
            Assert.True(DateTime.UtcNow - record.GetProperty("timestamp").GetDateTime() < TimeSpan.FromMinutes(1));
            Assert.Contains("\"LibraryName\":\"Telemetry.Server\"", PacketOf(this.Token).Body.ToString());
        }

        [Fact]
        public void LoggersUseTheirTokenAndSourceOrTheDefaultsAndTheConfiguredCredentials()
        {
            Initialize(this.Token, new LogConfiguration { Authentication = new AuthenticationConfiguration { AuthenticationSettings = new AuthenticationSettings("tenant", "key") } });
            // A logger with its own token and source; its records are found under that token.
            GetLogger(this.Token + "-other", "Other").LogEvent(new Record());
            // The default logger uses the initialized token, and that token also becomes the
            // source.
            GetLogger().LogEvent(new Record());
            Flush();

            Assert.Equal("Other", Get(RecordsOf(this.Token + "-other").Single(), "source"));
            Assert.Equal(this.Token, Get(RecordsOf(this.Token).Single(), "source"));
            // The header must be the Basic value built from the configured tenant name and key.
            Assert.Equal("Basic dGVuYW50OmtleQ==", PacketOf(this.Token).Authorization);
        }

        [Fact]
        public void ContextGoesOnTheThreadLoggersRecordsAndSemanticContextOnEveryLoggers()
        {
            var first = Initialize(this.Token);
            SetContext("Text", "value", PiiType.Identity);
            SetContext("Long", 5L);
            SetContext("Double", 1.5);
            SetContext("Bool", true);
            SetContext("When", new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc));
            SetContext("Id", Guid.Empty);
            SetContext(new Dictionary<string, string> { ["Map"] = "yes" });
            var second = GetLogger(this.Token, "Second");
            SemanticContext.SetContext("Shared", "all");
            second.Dispose();
            // Set after the second logger is disposed; the expected properties show it on neither
            // record.
            SetContext("Late", "nowhere");
            // Expected: the first logger's record carries every thread context value plus the
            // shared semantic value, while the second carries only the shared value.
            first.LogEvent(new Record());
            second.LogEvent(new Record());
            Flush();

            var records = RecordsOf(this.Token);
            Assert.Equal(
                new[] { "\"Text\":\"value\",\"Long\":5,\"Double\":1.5,\"Bool\":true,\"When\":\"2026-01-02T03:04:05Z\",\"Id\":\"00000000-0000-0000-0000-000000000000\",\"Map\":\"yes\",\"Shared\":\"all\"", "\"Shared\":\"all\"" },
                records.Select(r => string.Join(",", r.GetProperty("properties").EnumerateObject())));
            // The PII kind given to "Text" is written into the first record as well.
            Assert.Contains("\"Text\":\"Identity\"", records[0].ToString());
        }

        [Fact]
        public void FlushAndTearDownSendsHeldRecordsThenOnePacketModeOrDrops()
        {
            var logger = Initialize(this.Token);
            logger.LogEvent(new Record { Name = "Held" });
            // Tear-down sends the held record; by default the manager then works in one-packet
            // mode, so "AtOnce" is sent at once.
            FlushAndTearDown();
            logger.LogEvent(new Record { Name = "AtOnce" });
            // With DropRecords, logging after tear-down sends nothing, so "Dropped" never arrives.
            FlushAndTearDown(BehaviorAfterDispose.DropRecords);
            logger.LogEvent(new Record { Name = "Dropped" });
            Flush();

            Assert.Equal(new[] { "Held", "AtOnce" }, RecordsOf(this.Token).Select(r => Get(r, "name")));
        }

        [Fact]
        public void EventsTellSentRecordsAndRecordsDroppedByAnUnreachableCollector()
        {
            int sent = 0, dropped = 0;
            // Handlers add up the record counts; they are attached before Initialize.
            GetTelemetryEvents().RecordsSent += (sender, count) => sent += count;
            GetTelemetryEvents().RecordsDropped += (sender, count) => dropped += count;
            Initialize(this.Token).LogEvent(new Record());
            Flush();
            TestSupport.MoveTelemetryBackToUninitialized();
            // Nothing listens on port 1, so the upload fails and its one record is reported
            // dropped instead of sent.
            ServerTelemetryManager.AdvancedInitialize(new TelemetryManagerSettingsBuilder(null, this.Token, null, new Uri("http://localhost:1/"), null) { EnableBeacons = false });
            GetLogger().LogEvent(new Record());
            Flush();

            Assert.Equal((1, 1), (sent, dropped));
        }

        [Fact]
        public void UninitializingDropsPendingRecordsAndAdvancedInitializeKeepsLibraryIdentifiers()
        {
            var logger = Initialize(this.Token);
#pragma warning disable CS0612
            // Flushed at once, so it arrives before the uninitialize below.
            GetTelemetryManagerForBackwardCompatibility().SendRecord(new Record { Name = "Direct", TenantToken = this.Token });
            Flush();
            // Still queued when telemetry is uninitialized, so it is expected never to arrive.
            logger.LogEvent(new Record { Name = "Pending" });
            TestSupport.MoveTelemetryBackToUninitialized();
            Assert.Null(GetTelemetryManagerForBackwardCompatibility());
#pragma warning restore CS0612
            Assert.Throws<ArgumentNullException>("settingsBuilder", () => ServerTelemetryManager.AdvancedInitialize(null));
            var identifiers = new Dictionary<string, string> { ["LibraryName"] = "Spoofed", ["Service"] = "Checkout" };
            // The caller's "LibraryName" is expected to be replaced by the library's own name and
            // version, while "Service" is kept.
            ServerTelemetryManager.AdvancedInitialize(new TelemetryManagerSettingsBuilder(null, this.Token + "-new", null, null, identifiers) { EnableBeacons = false });
            GetLogger().LogEvent(new Record());
            Flush();

            Assert.Equal("Direct", Get(RecordsOf(this.Token).Single(), "name"));
            Assert.Contains("{\"LibraryName\":\"Telemetry.Server\",\"LibraryVersion\":\"1.0.0.0\",\"Service\":\"Checkout\"}", PacketOf(this.Token + "-new").Body.ToString());
        }
    }
}
