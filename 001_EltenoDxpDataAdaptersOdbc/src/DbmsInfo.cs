namespace Elteno.Dxp.Data.Adapters.Odbc
{
    /// <summary> Information about a particular database-management system. </summary>
    public sealed class DbmsInfo
    {
        /// <summary> Constructor. </summary>
        /// <param name="name"> The name of the database manager system. </param>
        /// <param name="version"> The version of the database manager system. </param>
        public DbmsInfo(string name, string version)
        {
            // Both values are stored as given, including null.
            this.Name = name;
            this.Version = version;
        }

        /// <summary> Gets the name. </summary>
        public string Name { get; }

        /// <summary> Gets the version. </summary>
        public string Version { get; }
    }
}
