namespace DraraNor.LiveView.API
{
    /// <summary>
    /// The version of the LiveView server, as its get-version response gives it.
    /// </summary>
    public class ServerVersion
    {
        /// <summary>
        /// The version as one number, each part in its own 16-bit slot (major &lt;&lt; 48, minor
        /// &lt;&lt; 32, point &lt;&lt; 16), so versions order as numbers do.
        /// </summary>
        public long VersionNumber { get; private set; }

        /// <summary>
        /// The version as the server writes it, for example "1.4.0".
        /// </summary>
        public string VersionString { get; private set; }

        internal ServerVersion(versiontype version)
        {
            VersionNumber = version.versionnumber;
            VersionString = version.versionstring;
        }

        /// <summary>
        /// The version string.
        /// </summary>
        public override string ToString()
        {
            return VersionString;
        }
    }
}
