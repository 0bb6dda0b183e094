namespace Microsoft.Applications.Telemetry.Settings
{
    /// <summary>Credentials that authenticate uploads to the collector.</summary>
    public class AuthenticationSettings
    {
        /// <summary>Initializes a new instance of the <see cref="AuthenticationSettings"/> class.</summary>
        public AuthenticationSettings(string tenantName, string tenantKey)
        {
            this.TenantName = tenantName;
            this.TenantKey = tenantKey;
        }

        /// <summary>Gets the tenant's name.</summary>
        public string TenantName { get; }

        /// <summary>Gets the tenant's key.</summary>
        public string TenantKey { get; }
    }
}
