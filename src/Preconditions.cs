namespace Microsoft.Applications.Telemetry
{
    using System;

    /// <summary>Argument checks.</summary>
    internal static class Preconditions
    {
        /// <summary>Throws ArgumentNullException when the value is null.</summary>
        public static void IsNotNull(object value, string name)
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }
        }
    }
}
