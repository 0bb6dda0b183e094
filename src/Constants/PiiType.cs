namespace Microsoft.Applications.Telemetry.Constants
{
    /// <summary>Kind of personal information that a value holds.</summary>
    public enum PiiType
    {
        /// <summary>The value holds no personal information.</summary>
        None,

        /// <summary>The value identifies a person.</summary>
        Identity,
    }
}
