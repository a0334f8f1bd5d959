namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// The source for a data adapter that needs no authentication.
    /// </summary>
    internal sealed class NoCredentialsSource : AdapterCredentialSource
    {
        public NoCredentialsSource()
            : base(DataAdapterAuthenticationMethods.NotApplicable)
        {
        }

        internal override T Accept<T>(ICredentialSourceVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }
    }
}
