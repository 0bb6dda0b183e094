namespace Tests
{
    using System.Diagnostics;
    using System.Linq;
    using Microsoft.Applications.Telemetry.Server;
    using Xunit;

    /// <summary>The trace listener, through <see cref="Trace"/>.</summary>
    public class TraceListenerTests : CollectorTest
    {
        [Fact]
        public void TracesAtOrAboveTheFilteringLevelReachTheCollector()
        {
            using var listener = new AriaTraceListener("Trace", this.Token, collectorUri: CollectorUri);
            Trace.Listeners.Add(listener);
            Trace.TraceError("error");
            Trace.TraceWarning("warning {0}", 2);
            Trace.TraceInformation("information");
            Trace.Flush();
            listener.SetTraceLevel(SourceLevels.Information);
            Trace.TraceInformation("information");
            Trace.Flush();
            Trace.Listeners.Remove(listener);

            Assert.Equal(new[] { "Error:error", "Warning:warning 2", "Information:information" }, this.Traces("Message"));
            Assert.All(RecordsOf(this.Token), r => Assert.Equal(("Trace", "Ast_Trace_Source"), (NameOf(r), r.GetProperty("source").GetString())));
        }

        [Fact]
        public void SplitTracesAreFoldedIntoOneRecordPerLevelAtFlush()
        {
            using var listener = new AriaTraceListener("Trace", this.Token, SourceLevels.Information, CollectorUri, true);
            Trace.Listeners.Add(listener);
            Trace.TraceError("first");
            Trace.TraceInformation("note");
            Trace.TraceError("second");
            Trace.WriteLine("verbose");
            Assert.Empty(RecordsOf(this.Token));
            Trace.Flush();
            Trace.Listeners.Remove(listener);

            Assert.Equal(new[] { "Error:2", "Information:1" }, this.Traces("Count").Order());
            Assert.Equal("[\"first\",\"second\"]", Property(RecordsOf(this.Token).Single(r => Property(r, "Level") == "Error"), "Messages"));
        }

        private string[] Traces(string key) => RecordsOf(this.Token).Select(r => Property(r, "Level") + ":" + Property(r, key)).ToArray();
    }
}
