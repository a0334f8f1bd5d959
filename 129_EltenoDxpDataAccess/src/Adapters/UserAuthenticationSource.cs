namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// A <see cref="AdapterCredentialSource"/> that obtains the credential from the currently logged-in user through a
    /// read credentials dialog.
    /// </summary>
    internal sealed class UserAuthenticationSource : AdapterCredentialSource
    {
        public UserAuthenticationSource(DataAdapterAuthenticationMethod method, DataAdapterTypeIdentifier adapterType)
            : base(method)
        {
            // Keeps the adapter type next to the method so the visitor can choose the credential
            // dialog for the right adapter.
            this.AdapterType = adapterType;
        }

        public DataAdapterTypeIdentifier AdapterType { get; }

        internal override T Accept<T>(ICredentialSourceVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }
    }
}
