using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Services.ZalviniaSoapServices;
using Elteno.Dxp.Services.UserDirectory;

namespace Elteno.Dxp.Services.License;

internal class LicenseAdministrationService : WcfSoapService<LicenseServiceClient, ZalviniaSoapServices.LicenseService>,
                                              ILicenseAdministrationService
{
    [DoNotUseOutsideAssembly]
    internal LicenseAdministrationService(ServerInformation server, EltenoPrincipal principal)
        : base(server, principal, "LicenseService", (binding, address) => new LicenseServiceClient(binding, address), -1)
    {
    }

    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
    public string GetPrincipalName(string principalId)
    {
        // Each call is timed as an administrative request for the web service performance
        // counters; the using block ends the measurement even when the call throws.
        using (WebServicePerformanceCounters.WebService.Collect(WebServicePerformance.RequestType.Admin))
        {
            // This lookup goes through the user directory service under the current principal, not
            // through this licence service's own client, so it does not pass through
            // InvokeService.
            var principal = Servers.GetWebService<UserDirectory.UserDirectoryService>(EltenoPrincipal.Current).GetPrincipal(principalId);
            // Falls back to the plain name when the directory gives no composite name; a null
            // principal from the lookup would throw here, and principalId itself is not checked.
            return principal.compositeName ?? principal.name;
        }
    }

    /// <summary>
    /// Returns the list of license types, as fully-qualified names including assembly name.
    /// </summary>
    /// <returns>List of all license types</returns>
    [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
    public string[] GetAllLicenseTypes()
    {
        using (WebServicePerformanceCounters.WebService.Collect(WebServicePerformance.RequestType.Admin))
        {
            // A null reply from the service is mapped to an empty array, so callers can iterate
            // the result without a null check; the same rule holds for the other list queries
            // below.
            return InvokeService(() => Service.getAllAssemblyQualifiedNames() ?? new string[0]);
        }
    }

    /// <summary>
    /// Gets the licenses of a user group. Returns an empty array if there are none.
    /// </summary>
    /// <param name="groupId">The group to search.</param>
    /// <returns>An array of object where each object is a license name with an array of which group licensed it. </returns>
    public LicenseNameGroupIDs[] GetLicensesForGroup(string groupId)
    {
        using (WebServicePerformanceCounters.WebService.Collect(WebServicePerformance.RequestType.Admin))
        {
            return InvokeService(() => Service.getLicensesForGroup(groupId) ?? new LicenseNameGroupIDs[0]);
        }
    }

    public string[] GetLicensesForUser(string userName)
    {
        using (WebServicePerformanceCounters.WebService.Collect(WebServicePerformance.RequestType.Admin))
        {
            return InvokeService(() => Service.getLicensesForUser(userName) ?? new string[0]);
        }
    }

    /// <summary>
    /// Gets the enabled operations for a user group, based on a particular licence for that group.
    /// </summary>
    /// <param name="groupId">The group for which to get licenses.</param>
    /// <param name="licenseName"> The license for which to get enabled operations.</param>
    /// <returns>An array of object where each object is a license name with an array of which group licensed it.</returns>
    public LicenseNameGroupIDs[] GetAllEnabledFunctionsForGroup(string groupId, string licenseName)
    {
        using (WebServicePerformanceCounters.WebService.Collect(WebServicePerformance.RequestType.Admin))
        {
            return InvokeService(() => Service.getAllEnabledFunctionsForGroup(groupId, licenseName) ?? new LicenseNameGroupIDs[0]);
        }
    }

    public LicenseNameGroupIDs[] GetAllEnabledFunctionsForUser(string userName, string licenseName)
    {
        using (WebServicePerformanceCounters.WebService.Collect(WebServicePerformance.RequestType.Admin))
        {
            return InvokeService(() => Service.getAllEnabledFunctionsForUser(userName, licenseName) ?? new LicenseNameGroupIDs[0]);
        }
    }

    /// <summary>
    /// Sets a license for a user group along with the list of operations excluded from that license.
    /// </summary>
    /// <param name="groupId">The user group for which to set a license.</param>
    /// <param name="licenseName">The license to use.</param>
    /// <param name="licenseFunctionsNames">The operations to exclude from the license.</param>
    public void SetLicenseAndExcludedFunctions(string groupId, string licenseName, string[] licenseFunctionsNames)
    {
        using (WebServicePerformanceCounters.WebService.Collect(WebServicePerformance.RequestType.Admin))
        {
            // The listed functions are the ones excluded from the licence, not the enabled ones;
            // the array is passed to the service unchanged, so null or duplicate entries are left
            // for the service to handle.
            InvokeService(() => Service.setLicenseAndExcludedFunctionsForGroup(groupId, licenseName, licenseFunctionsNames));
        }
    }

    /// <summary>
    /// Disables a license for a user group.
    /// </summary>
    /// <param name="groupId">The user group from which to un-set a license.</param>
    /// <param name="licenseName">The license to disable.</param>
    public void DisableLicense(string groupId, string licenseName)
    {
        using (WebServicePerformanceCounters.WebService.Collect(WebServicePerformance.RequestType.Admin))
        {
            // Only a group can lose a licence through this class; there is no matching call for a
            // single user.
            InvokeService(() => Service.disableLicenseForGroup(groupId, licenseName));
        }
    }
}
