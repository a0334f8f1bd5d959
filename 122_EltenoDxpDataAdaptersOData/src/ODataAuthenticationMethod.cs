namespace Elteno.Dxp.Data.Adapters.OData
{
    /// <summary>
    /// How the adapter signs in to an OData service. The values are the indexes of the choices in
    /// the connection dialog and are stored in saved analyses.
    /// </summary>
    internal enum ODataAuthenticationMethod
    {
        /// <summary>No sign-in.</summary>
        Anonymous = 0,

        /// <summary>Basic authentication with a user name and a password.</summary>
        UsernameAndPassword = 1,

        /// <summary>The Windows account of the user, or given Windows credentials.</summary>
        WindowsAuthentication = 2,

        /// <summary>A Microsoft Azure storage account name and key.</summary>
        MicrosoftAzure = 3,
    }
}
