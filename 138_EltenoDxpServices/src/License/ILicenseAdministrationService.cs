using Elteno.Dxp.Services.ZalviniaSoapServices;
using System.Collections.Generic;

namespace Elteno.Dxp.Services.License
{
    /// <summary>
    /// Interface to license administration service facade.
    /// </summary>
    internal interface ILicenseAdministrationService
    {
        /// <summary>
        /// Gets the principal's name.
        /// </summary>
        /// <param name="principalId">The id of the principal to retreive the name for.</param>
        /// <returns>The name of the principal.</returns>
        string GetPrincipalName(string principalId);

        /// <summary>
        /// Fetches all available license types from the server
        /// </summary>
        /// <returns>A list of license type names</returns>
        string[] GetAllLicenseTypes();

        /// <summary>
        /// Fetch licenses enabled in a group
        /// </summary>
        /// <param name="groupId">Group id</param>
        /// <returns>array of licenses for given group</returns>
        LicenseNameGroupIDs[] GetLicensesForGroup(string groupId);

        /// <summary>
        /// Fetch licenses enabled for a user
        /// </summary>
        /// <param name="userName">User name</param>
        /// <returns>List of licenses for user</returns>
        string[] GetLicensesForUser(string userName);

        /// <summary>
        /// Gets the enabled and licensed functions
        /// </summary>
        /// <param name="groupId">Group id.</param>
        /// <param name="licenseName">License name.</param>
        /// <returns>List of license and function pairs</returns>
        LicenseNameGroupIDs[] GetAllEnabledFunctionsForGroup(string groupId, string licenseName);

        /// <summary>
        /// Gets the enabled and licensed functions
        /// </summary>
        /// <param name="userName">User name.</param>
        /// <param name="licenseName">License name.</param>
        /// <returns>List of license and function pairs</returns>
        LicenseNameGroupIDs[] GetAllEnabledFunctionsForUser(string userName, string licenseName);

        /// <summary>
        /// Enable license for a group. Set exclude function to all
        /// </summary>
        /// <param name="groupId">Group id</param>
        /// <param name="licenseName">Name of license</param>
        /// <param name="licenseFunctionsNames">List of functions to <b>not</b> include</param>
        void SetLicenseAndExcludedFunctions(string groupId, string licenseName, string[] licenseFunctionsNames);

        /// <summary>
        /// Remove license from user or group.
        /// </summary>
        /// <param name="groupId">Group id</param>
        /// <param name="licenseName">Name of license</param>
        void DisableLicense(string groupId, string licenseName);
    }
}
