namespace Elteno.Dxp.Framework.ApplicationModel
{
    /// <summary>
    /// Validates a set of credentials.
    /// </summary>
    internal delegate bool CredentialsValidator<TCredentials>(TCredentials credentials) where TCredentials : class;
}
