namespace Microsoft.Applications.Telemetry.External
{
    using Microsoft.Applications.Telemetry.Settings;

    /// <summary>Configuration of <c>LogManager.Initialize</c>.</summary>
    public class LogConfiguration
    {
        /// <summary>Gets or sets the authentication configuration.</summary>
        public AuthenticationConfiguration Authentication { get; set; }

        /// <summary>Gets a settings builder; the tenant token is also the source.</summary>
        public TelemetryManagerSettingsBuilder GetTMBuilderFromConfig() => new TelemetryManagerSettingsBuilder(this.Authentication.TenantToken, this.Authentication.TenantToken, this.Authentication.AuthenticationSettings, null, null);
    }
}
