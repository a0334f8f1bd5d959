using Elteno.Dxp.Internal;
using Elteno.Dxp.Services.Preferences;
using Elteno.Dxp.Services.ZalviniaSoapServices;
using EltenoPrincipal = Elteno.Dxp.Services.EltenoPrincipal;
using PreferenceService = Elteno.Dxp.Services.Preferences.PreferenceService;

namespace Elteno.Dxp.Framework.Preferences
{
	/// <summary>
	/// Passes each IPreferenceService call straight to the server's preference service of the current
	/// principal, with no checks or caching.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class PreferenceServiceWrapper : IPreferenceService
	{
		private static readonly PreferenceServiceWrapper instance = new PreferenceServiceWrapper();

		private PreferenceServiceWrapper()
		{
		}

		/// <summary>
		/// The one wrapper; it holds no state, as the service is looked up on every call.
		/// </summary>
		public static PreferenceServiceWrapper Instance()
		{
			return instance;
		}

		/// <summary>
		/// Looked up from the current principal on every call, so calls act as whoever is current
		/// at that moment. The lookup throws if there is none.
		/// </summary>
		private static IPreferenceService Service
		{
			get { return EltenoPrincipal.CurrentNotNull.GetWebService<PreferenceService>(); }
		}

		public PreferenceDiff SynchronizePreferences(PreferenceDiff request)
		{
			return Service.SynchronizePreferences(request);
		}

		public void SetPreferences(Preference[] preferences)
		{
			Service.SetPreferences(preferences);
		}

		public PreferenceObjectDiff SynchronizePreferenceObjects(PreferenceObjectDiff request)
		{
			return Service.SynchronizePreferenceObjects(request);
		}

		public void SetPreferenceObjects(PreferenceObjectEntry[] preferenceObjects)
		{
			Service.SetPreferenceObjects(preferenceObjects);
		}

		public PreferenceObjectKey GetDefaultPreferenceObject(string prefObjectClass)
		{
			return Service.GetDefaultPreferenceObject(prefObjectClass);
		}
	}
}
