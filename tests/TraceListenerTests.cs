/*
 * Sends Trace output through a trace listener to the collector and checks the records by this
 * test's token. It covers filtering by level, changing the level while running, and split mode,
 * which holds traces and folds them into one record per level when flushed.
 */
namespace Tests
{
    using System;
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
            // At Warning, the first information trace below is filtered out.
            using var listener = this.Listen(SourceLevels.Warning, false);
            Trace.TraceError("error");
            Trace.TraceWarning("warning {0}", 2);
            Trace.TraceInformation("information");
            Trace.Flush();
            // Lowering the threshold at runtime lets the next information trace through.
            listener.SetTraceLevel(SourceLevels.Information);
            Trace.TraceInformation("information");
            Trace.Flush();
            // The listener is removed from the global Trace.Listeners so later tests do not write
            // through it.
            Trace.Listeners.Remove(listener);

            // Each record reads as name, source, level and message, with format arguments already
            // applied.
            Assert.Equal(new[] { "Trace Ast_Trace_Source Error error", "Trace Ast_Trace_Source Warning warning 2", "Trace Ast_Trace_Source Information information" }, this.Traces("Message"));
        }

        [Fact]
        public void SplitTracesAreFoldedIntoOneRecordPerLevelAtFlush()
        {
            using var listener = this.Listen(SourceLevels.Information, true);
            Trace.TraceError("first");
            Trace.TraceInformation("note");
            Trace.TraceError("second");
            Trace.WriteLine("verbose");
            // In split mode nothing is uploaded until Flush.
            Assert.Empty(RecordsOf(this.Token));
            Trace.Flush();
            Trace.Listeners.Remove(listener);

            // Errors fold into one record with count 2 and a JSON array of messages; the WriteLine
            // text is in neither record.
            Assert.Equal(new[] { "Trace Ast_Trace_Source Error 2 [\"first\",\"second\"]", "Trace Ast_Trace_Source Information 1 [\"note\"]" }, this.Traces("Count", "Messages").Order());
        }

        private AriaTraceListener Listen(SourceLevels level, bool split)
        {
            // Posts to the collector at the default address; the final argument turns split mode
            // on.
            var listener = new AriaTraceListener("Trace", this.Token, level, new Uri("http://localhost:5100/"), split);
            Trace.Listeners.Add(listener);
            return listener;
        }

        private string[] Traces(params string[] keys) => RecordsOf(this.Token).Select(r => string.Join(" ", new[] { "name", "source", "Level" }.Concat(keys).Select(key => Get(r, key)))).ToArray();
    }
}
