/*
 * Client for the calling principal's own preferences and preference objects on the preference SOAP
 * service. Every operation wraps one service call in InvokeServiceWithRetry from the base class,
 * and errors are mapped by CreateCustomException. SynchronizePreferences differs from the others:
 * it repairs key names in the returned group preferences, and on any exception it returns an empty
 * diff instead of throwing.
 */
using System;
using System.Linq;
using Elteno.Dxp.Services.ZalviniaSoapServices;
using Elteno.Dxp.Services.WCF;
using Elteno.Dxp.Internal;

#pragma warning disable 1591

namespace Elteno.Dxp.Services.Preferences
{
	// ************************************************************************
	internal class PreferenceService : EltenoWcfClient<PreferenceServiceClient, Elteno.Dxp.Services.ZalviniaSoapServices.PreferenceService>, IPreferenceService
	{


		[DoNotUseOutsideAssembly]
		internal PreferenceService(EltenoPrincipal principal)
			: base(principal, "PreferenceService", (binding, address) => new PreferenceServiceClient(binding, address), -1, true)
		{

		}



		protected override System.Exception CreateCustomException(System.Exception exception)
		{
			return PreferenceServiceException.CreateCustomException(exception);
        }










// ------------------------------------------------------------------------
public global::Elteno.Dxp.Services.ZalviniaSoapServices.PreferenceDiff SynchronizePreferences(global::Elteno.Dxp.Services.ZalviniaSoapServices.PreferenceDiff request)
{
	try
	{
		var result = this.InvokeServiceWithRetry(() =>
								{
									return Service.synchronizePreferences(request);
								});
		// Only groupPreferences is repaired; userPreferences is returned as received. A null
		// result makes this line throw, and the catch below absorbs that too.
		FixPreferencesFromJa16SjistildeCharacterSet(result.groupPreferences);
		return result;
	}
	catch (Exception)
	{
		// Empty arrays rather than null, and the caller's own timestamp echoed back, so a failed
		// sync reads like one that found no changes, with fullSynchronization set to false.
		return new PreferenceDiff {groupPreferences = new Preference[0], userPreferences = new Preference[0], fullSynchronization = false, timestamp = request.timestamp};
	}
}

/// <summary>
/// Rewrites two key names in place within the "Elteno Statistics Services" category, turning the
/// trailing "R" into the registered sign; for example, "SASR Software URL" becomes "SAS® Software
/// URL". Other keys and categories are untouched. A null array is ignored, but each preference must
/// have a non-null key.
/// </summary>
internal static void FixPreferencesFromJa16SjistildeCharacterSet(Preference[] preferences)
{
	if (preferences == null)
	{
		return;
	}
	foreach (var p in preferences.Where(p => p.key.categoryName == "Elteno Statistics Services"))
	{
		if (p.key.name == "MATLABR URL")
		{
			p.key.name = "MATLAB® URL";
		}
		else if (p.key.name == "SASR Software URL")
		{
			p.key.name = "SAS® Software URL";
		}
	}
}





// ------------------------------------------------------------------------
public void SetPreferences(global::Elteno.Dxp.Services.ZalviniaSoapServices.Preference[] preferences)
{
	InvokeServiceWithRetry(() =>
							{
 									Service.setPreferences(preferences);
							});
}











// ------------------------------------------------------------------------
public global::Elteno.Dxp.Services.ZalviniaSoapServices.PreferenceObjectDiff SynchronizePreferenceObjects(global::Elteno.Dxp.Services.ZalviniaSoapServices.PreferenceObjectDiff request)
{
	return this.InvokeServiceWithRetry(() =>
							{
                            	return Service.synchronizePreferenceObjects(request);
							});
}






// ------------------------------------------------------------------------
public void SetPreferenceObjects(global::Elteno.Dxp.Services.ZalviniaSoapServices.PreferenceObjectEntry[] preferenceObjects)
{
	InvokeServiceWithRetry(() =>
							{
 									Service.setPreferenceObjects(preferenceObjects);
							});
}











// ------------------------------------------------------------------------
public global::Elteno.Dxp.Services.ZalviniaSoapServices.PreferenceObjectKey GetDefaultPreferenceObject(string prefObjectClass)
{
	return this.InvokeServiceWithRetry(() =>
							{
                            	return Service.getDefaultGroupPreferenceObject(prefObjectClass);
							});
}
	}
}
