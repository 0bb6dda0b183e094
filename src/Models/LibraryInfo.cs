/*
 * Reports the library's name and version as a new two-entry dictionary with the keys LibraryName
 * and LibraryVersion, read from the assembly that holds LibraryInfo.
 */
namespace Microsoft.Applications.Telemetry.Models
{
    using System.Collections.Generic;

    /// <summary>The library's own identity.</summary>
    public static class LibraryInfo
    {
        /// <summary>Gets the assembly's name and version.</summary>
        public static Dictionary<string, string> ToIdentifiers()
        {
            var name = typeof(LibraryInfo).Assembly.GetName();
            return new Dictionary<string, string>
            {
                { "LibraryName", name.Name },
                { "LibraryVersion", name.Version.ToString() },
            };
        }
    }
}
