namespace Microsoft.Applications.Telemetry.External
{
    /// <summary>Context values that go on every record of every logger.</summary>
    public interface ISemanticContext
    {
        /// <summary>Sets a context value.</summary>
        void SetContext(string key, string value);
    }
}
