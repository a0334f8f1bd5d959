namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// A source of credentials that takes them from a previously saved credentials profile.
    /// </summary>
    internal sealed class ProfileCredentialsSource : AdapterCredentialSource
    {
        public ProfileCredentialsSource(DataAdapterAuthenticationMethod method, DataAdapterTypeIdentifier adapterType, string profileName, DataSourceInfo connectionInfo)
            : base(method)
        {
            this.AdapterType = adapterType;
            this.ProfileName = profileName;
            this.ConnectionInfo = connectionInfo;
        }

        /// <summary>
        /// Gets the type of the adapter that receives the credentials.
        /// </summary>
        public DataAdapterTypeIdentifier AdapterType { get; }

        /// <summary>
        /// Gets the name of the credentials profile.
        /// </summary>
        public string ProfileName { get; }

        /// <summary>
        /// Gets the attributes of the data source, such as its server.
        /// </summary>
        public DataSourceInfo ConnectionInfo { get; }

        internal override T Accept<T>(ICredentialSourceVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }
    }
}
