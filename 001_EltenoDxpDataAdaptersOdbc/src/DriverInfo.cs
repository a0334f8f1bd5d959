using Elteno.Dxp.Data.Adapters.Internals.JetBrainsAnnotations;

namespace Elteno.Dxp.Data.Adapters.Odbc
{
    /// <summary>
    /// Provides basic information about driver which was used to connect.
    /// </summary>
    public sealed class DriverInfo
    {
        /// <summary>
        /// Creates new instance of <see cref="DriverInfo"/>.
        /// </summary>
        /// <param name="name">Name of ODBC driver.</param>
        /// <param name="version">Version of ODBC driver or empty string if version is not know.</param>
        public DriverInfo([NotNull] string name, [NotNull] string version)
        {
            // Values are stored as passed; the NotNull annotations are the only guard against
            // null.
            Name = name;
            Version = version;
        }

        /// <summary>
        /// Gets name of ODBC driver.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets version of ODBC driver. It can be empty when version of ODBC driver is not know.
        /// </summary>
        public string Version { get; }
    }
}
