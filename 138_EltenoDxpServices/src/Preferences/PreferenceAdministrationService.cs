/*
 * Client for the administrative side of the preference SOAP service: it reads and writes
 * preferences on behalf of a given principal rather than the caller. Each call runs through the
 * base class's InvokeServiceWithRetry. Failures are turned into PreferenceServiceException by
 * CreateCustomException.
 */
using System;
using Elteno.Dxp.Services.ZalviniaSoapServices;
using Elteno.Dxp.Services.WCF;
using Elteno.Dxp.Internal;

#pragma warning disable 1591

namespace Elteno.Dxp.Services.Preferences
{
	// ************************************************************************
	internal class PreferenceAdministrationService : EltenoWcfClient<PreferenceServiceClient, Elteno.Dxp.Services.ZalviniaSoapServices.PreferenceService>, IPreferenceAdministrationService
	{


		/// <summary>
		/// The base receives the service name and a factory that builds a PreferenceServiceClient
		/// from the binding and address it supplies.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal PreferenceAdministrationService(EltenoPrincipal principal)
			: base(principal, "PreferenceService", (binding, address) => new PreferenceServiceClient(binding, address), -1, true)
		{

		}



		protected override System.Exception CreateCustomException(System.Exception exception)
		{
			return PreferenceServiceException.CreateCustomException(exception);
        }










// ------------------------------------------------------------------------
public void SetPreferences(global::Elteno.Dxp.Services.ZalviniaSoapServices.EltenoPrincipal principal, global::Elteno.Dxp.Services.ZalviniaSoapServices.Preference[] preferences)
{
	InvokeServiceWithRetry(() =>
							{
 									Service.setPreferencesForPrincipal(principal, preferences);
							});
}











// ------------------------------------------------------------------------
public global::Elteno.Dxp.Services.ZalviniaSoapServices.Preference[] GetPreferences(global::Elteno.Dxp.Services.ZalviniaSoapServices.EltenoPrincipal principal, global::Elteno.Dxp.Services.ZalviniaSoapServices.PreferenceKey[] preferenceKeys)
{
	var result = this.InvokeServiceWithRetry(() =>
							{
                            	return Service.getPreferences(principal, preferenceKeys);
							});
	// This is the same key-name repair that PreferenceService applies to synchronized group
	// preferences. The array is changed in place, and a null result passes through unchanged.
	PreferenceService.FixPreferencesFromJa16SjistildeCharacterSet(result);
	return result;
}




	}
}
