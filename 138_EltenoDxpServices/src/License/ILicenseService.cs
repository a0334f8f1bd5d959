namespace Elteno.Dxp.Services.License
{
    using System.Collections.Generic;

    using Elteno.Dxp.Services.ZalviniaSoapServices;

    /// <summary>
    /// Interface of the ZALVINIA SOAP services for manipulating the license of a Elteno Server
    /// </summary>
    internal interface ILicenseService
    {
        /// <summary>
        /// Get the license specification on the server.
        /// </summary>
        /// <returns>A map containing the license name and their corresponding disabled functions</returns>
        Dictionary<string, string[]> GetLicensesAndDisabledFunctions();
    }
}
