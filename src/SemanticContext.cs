namespace Microsoft.Applications.Telemetry
{
    using System.Collections.Concurrent;
    using Microsoft.Applications.Telemetry.DataModels;
    using Microsoft.Applications.Telemetry.External;

    /// <summary>Context values that go on every record of every logger.</summary>
    internal sealed class SemanticContext : ISemanticContext
    {
        private readonly ConcurrentDictionary<string, string> values = new();

        /// <summary>Sets a context value.</summary>
        public void SetContext(string key, string value) => this.values[key] = value;

        /// <summary>Adds the values whose keys the record lacks.</summary>
        public void AddTo(Record record)
        {
            foreach (var pair in this.values)
            {
                record.Properties.TryAdd(pair.Key, pair.Value);
            }
        }
    }
}
