namespace Microsoft.Applications.Telemetry.Settings
{
    /// <summary>Credentials that authenticate uploads to the collector.</summary>
    public class AuthenticationSettings(string tenantName, string tenantKey)
    {
        /// <summary>Gets the tenant's name.</summary>
        public string TenantName { get; } = tenantName;

        /// <summary>Gets the tenant's key.</summary>
        public string TenantKey { get; } = tenantKey;
    }
}
