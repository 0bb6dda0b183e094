namespace Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using Microsoft.Applications.Telemetry.Constants;
    using Microsoft.Applications.Telemetry.External;
    using Microsoft.Applications.Telemetry.Server;
    using Microsoft.Applications.Telemetry.Settings;
    using Xunit;
    using Record = Microsoft.Applications.Telemetry.DataModels.Record;

    /// <summary>The logging jobs of LogManager.</summary>
    public class LogManagerTests : CollectorTest
    {
        [Fact]
        public void InitializedLoggerRecordIsUploadedAtTheIntervalWithTokenSourceAndIdentifiers()
        {
            LogManager.Initialize(this.Token).LogEvent(new Record { Name = "Started" });

            var record = WaitForRecords(this.Token, 1, flush: false).Single();
            Assert.Equal(("Started", this.Token), (NameOf(record), record.GetProperty("source").GetString()));
            Assert.True(DateTime.UtcNow - record.GetProperty("timestamp").GetDateTime() < TimeSpan.FromMinutes(1));
            Assert.Equal("Telemetry.Server", PacketOf(this.Token).Body.GetProperty("identifiers").GetProperty("LibraryName").GetString());
        }

        [Fact]
        public void LoggersUseTheirTokenAndSourceOrTheDefaultsAndTheConfiguredCredentials()
        {
            var configuration = new LogConfiguration { Authentication = new AuthenticationConfiguration { AuthenticationSettings = new AuthenticationSettings("tenant", "key") } };
            LogManager.Initialize(this.Token, configuration);
            LogManager.GetLogger(this.Token + "-other", "OtherSource").LogEvent(new Record());
            LogManager.GetLogger().LogEvent(new Record());
            LogManager.Flush();

            Assert.Equal("OtherSource", RecordsOf(this.Token + "-other").Single().GetProperty("source").GetString());
            Assert.Equal(this.Token, RecordsOf(this.Token).Single().GetProperty("source").GetString());
            Assert.Equal("Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("tenant:key")), PacketOf(this.Token).Authorization);
        }

        [Fact]
        public void ContextGoesOnTheThreadLoggersRecordsAndSemanticContextOnEveryLoggers()
        {
            var id = Guid.NewGuid();
            var first = LogManager.Initialize(this.Token);
            LogManager.SetContext("Text", "value", PiiType.Identity);
            LogManager.SetContext("Long", 5L);
            LogManager.SetContext("Double", 1.5);
            LogManager.SetContext("Bool", true);
            LogManager.SetContext("When", new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc));
            LogManager.SetContext("Id", id);
            LogManager.SetContext(new Dictionary<string, string> { ["Map"] = "yes" });
            var second = LogManager.GetLogger(this.Token, "Second");
            LogManager.SemanticContext.SetContext("Shared", "all");
            second.Dispose();
            LogManager.SetContext("Late", "nowhere");
            first.LogEvent(new Record { Name = "First" });
            second.LogEvent(new Record { Name = "Second" });
            LogManager.Flush();

            var records = RecordsOf(this.Token).ToDictionary(NameOf, r => string.Join(",", r.GetProperty("properties").EnumerateObject().Select(p => p.Name + "=" + p.Value)));
            Assert.Equal($"Text=value,Long=5,Double=1.5,Bool=True,When=2026-01-02T03:04:05Z,Id={id},Map=yes,Shared=all", records["First"]);
            Assert.Equal("Shared=all", records["Second"]);
            Assert.Equal("Identity", RecordsOf(this.Token)[0].GetProperty("piiKinds").GetProperty("Text").GetString());
        }

        [Fact]
        public void FlushAndTearDownSendsHeldRecordsThenOnePacketModeOrDrops()
        {
            var logger = LogManager.Initialize(this.Token);
            logger.LogEvent(new Record { Name = "Held" });
            LogManager.FlushAndTearDown();
            logger.LogEvent(new Record { Name = "AtOnce" });
            Assert.Equal(new[] { "Held", "AtOnce" }, RecordsOf(this.Token).Select(NameOf));

            LogManager.FlushAndTearDown(BehaviorAfterDispose.DropRecords);
            logger.LogEvent(new Record { Name = "Dropped" });
            LogManager.Flush();
            Assert.Equal(2, RecordsOf(this.Token).Count);
        }

        [Fact]
        public void EventsTellSentRecordsAndRecordsDroppedByAnUnreachableCollector()
        {
            int sent = 0, dropped = 0;
            EventHandler<int> onSent = (sender, count) => sent += count, onDropped = (sender, count) => dropped += count;
            LogManager.GetTelemetryEvents().RecordsSent += onSent;
            LogManager.GetTelemetryEvents().RecordsDropped += onDropped;
            try
            {
                LogManager.Initialize(this.Token).LogEvent(new Record());
                LogManager.Flush();
                Assert.Equal((1, 0), (sent, dropped));

                TestSupport.MoveTelemetryBackToUninitialized();
                var closed = new TcpListener(IPAddress.Loopback, 0);
                closed.Start();
                closed.Stop();
                var unreachable = new Uri($"http://localhost:{((IPEndPoint)closed.LocalEndpoint).Port}/");
                ServerTelemetryManager.AdvancedInitialize(new TelemetryManagerSettingsBuilder("Source", this.Token, null, unreachable, null) { EnableBeacons = false });
                LogManager.GetLogger().LogEvent(new Record());
                LogManager.Flush();
                Assert.Equal((1, 1), (sent, dropped));
            }
            finally
            {
                LogManager.GetTelemetryEvents().RecordsSent -= onSent;
                LogManager.GetTelemetryEvents().RecordsDropped -= onDropped;
            }
        }

        [Fact]
        public void MovingBackToUninitializedDropsPendingRecordsAndForgetsTheManager()
        {
            var logger = LogManager.Initialize(this.Token);
#pragma warning disable CS0612
            var manager = LogManager.GetTelemetryManagerForBackwardCompatibility();
            manager.SendRecord(new Record { Name = "Direct", TenantToken = this.Token });
            manager.Flush();
            logger.LogEvent(new Record { Name = "Pending" });
            TestSupport.MoveTelemetryBackToUninitialized();
            Assert.Null(LogManager.GetTelemetryManagerForBackwardCompatibility());
#pragma warning restore CS0612
            LogManager.Flush();
            Assert.Equal(new[] { "Direct" }, RecordsOf(this.Token).Select(NameOf));

            LogManager.Initialize(this.Token + "-new").LogEvent(new Record());
            LogManager.Flush();
            Assert.Single(RecordsOf(this.Token + "-new"));
        }

        [Fact]
        public void AdvancedInitializeKeepsLibraryIdentifiersOverTheCallersAndRejectsNull()
        {
            Assert.Equal("settingsBuilder", Assert.Throws<ArgumentNullException>(() => ServerTelemetryManager.AdvancedInitialize(null)).ParamName);
            var identifiers = new Dictionary<string, string> { ["LibraryName"] = "Spoofed", ["Service"] = "Checkout" };
            ServerTelemetryManager.AdvancedInitialize(new TelemetryManagerSettingsBuilder("Source", this.Token, null, null, identifiers) { EnableBeacons = false });
            LogManager.GetLogger().LogEvent(new Record());
            LogManager.Flush();

            var sent = PacketOf(this.Token).Body.GetProperty("identifiers");
            Assert.Equal(("Telemetry.Server", "Checkout"), (sent.GetProperty("LibraryName").GetString(), sent.GetProperty("Service").GetString()));
        }
    }
}
