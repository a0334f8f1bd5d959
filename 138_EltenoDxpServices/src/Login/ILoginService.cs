namespace Elteno.Dxp.Services.Login
{
    using System;

    using Elteno.Dxp.Services.ZalviniaSoapServices;

    /// <summary>Interface of the ZALVINIA SOAP services used to verify users.</summary>
    internal interface ILoginService
    {
        /// <summary>Logs the caller out.</summary>
        void Logout();

        /// <summary>Commits login in a logged in session and returns a token.</summary>
        String Login();
    }
}
