/*
 * Fetches license entries from the remote license service and returns them as a dictionary from
 * each entry's key to its string array, timing only the remote call with a performance counter.
 */
using System.Collections.Generic;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Services.WCF;
using Elteno.Dxp.Services.ZalviniaSoapServices;

namespace Elteno.Dxp.Services.License
{
    /// <summary>
    /// Implementation of the license service.
    /// </summary>
    internal class LicenseService : EltenoWcfClient<LicenseServiceClient, ZalviniaSoapServices.LicenseService>, ILicenseService
	{
		[DoNotUseOutsideAssembly]
		internal LicenseService(EltenoPrincipal principal) : base(principal, "LicenseService", (binding, address) => new LicenseServiceClient(binding, address), -1, true)
		{
		}

        public Dictionary<string, string[]> GetLicensesAndDisabledFunctions()
        {
            var retVal = new Dictionary<string, string[]>();
            LicenseKeyValuePair[] entries;

            using (WebServicePerformanceCounters.WebService.Collect(WebServicePerformance.RequestType.ActionExecution))
                entries = InvokeServiceWithRetry(() => Service.getLicenses(string.Empty));

            // A null or empty answer yields an empty dictionary, never null, so callers can
            // enumerate the result directly.
            if (entries == null || entries.Length == 0)
            {
                return retVal;
            }

            foreach (var entry in entries)
            {
                // Dictionary.Add throws on a repeated or null key, so one duplicate key in the
                // response fails the whole call.
                retVal.Add(entry.key, entry.value);
            }

            return retVal;
        }
    }
}
