namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// A source of credentials that were stored with the data source, used without asking the user.
    /// </summary>
    internal sealed class EmbeddedCredentialsSource : AdapterCredentialSource
    {
        public EmbeddedCredentialsSource(DataAdapterAuthenticationMethod method, AdapterCredentials credentials)
            : base(method)
        {
            this.Credentials = credentials;
        }

        /// <summary>
        /// Gets the stored credentials.
        /// </summary>
        public AdapterCredentials Credentials { get; }

        internal override T Accept<T>(ICredentialSourceVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }
    }
}
