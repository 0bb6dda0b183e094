namespace Microsoft.Applications.Telemetry.External
{
    using Microsoft.Applications.Telemetry.Settings;

    /// <summary>The authentication part of a <see cref="LogConfiguration"/>.</summary>
    public class AuthenticationConfiguration
    {
        /// <summary>Gets or sets the tenant token.</summary>
        public string TenantToken { get; set; }

        /// <summary>Gets or sets the credentials for the collector.</summary>
        public AuthenticationSettings AuthenticationSettings { get; set; }
    }
}
