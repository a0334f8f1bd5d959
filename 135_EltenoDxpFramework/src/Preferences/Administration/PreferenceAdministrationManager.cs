/*
 * Reads and writes preference values for a server group through the preference administration web
 * service. A lazy Init, run at the start of both public methods, collects the group-enabled
 * preferences once and derives from them the key list sent to the service; both lists are then
 * shared by every later call. GetPreferences fetches the group's stored values, decodes them onto
 * administration copies of those preferences and resets anything missing or unreadable.
 * SetPreferences sends only dirty administration properties back.
 */
using log4net;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.UserDirectory;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.Preferences;
using Elteno.Dxp.Services.ZalviniaSoapServices;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ZalviniaSoapServices = Elteno.Dxp.Services.ZalviniaSoapServices;

namespace Elteno.Dxp.Framework.Preferences.Administration
{
	internal class PreferenceAdministrationManager
	{
		private readonly PersistenceManager persistenceManager;
		private readonly IServiceProvider serviceProvider;
		private bool isInitialized;

		/// <summary>
		/// Resolved from the current principal on each access, so every service call goes through
		/// whichever principal is current at that moment.
		/// </summary>
		private IPreferenceAdministrationService PreferenceService
		{
			get
			{
				return Elteno.Dxp.Services.EltenoPrincipal.CurrentNotNull.GetWebService<PreferenceAdministrationService>();
			}
		}

		/// <summary>
		/// Filled once by Init and reused by every call; preferenceKeys holds the keys derived from
		/// each entry of preferenceBases.
		/// </summary>
		private readonly List<PreferenceKey> preferenceKeys = new List<PreferenceKey>();
		private readonly List<PreferenceBase> preferenceBases = new List<PreferenceBase>();

		private static readonly ILog log = LogManager.GetLogger(typeof(PreferenceAdministrationManager));

		public PreferenceAdministrationManager(IServiceProvider serviceProvider)
		{
			this.serviceProvider = serviceProvider;
			this.persistenceManager = serviceProvider.GetService<PersistenceManager>();
		}

		private void Init()
		{
			if (isInitialized)
				return;

			var preferenceObjectService = serviceProvider.GetService<PreferenceObjectService>();

			foreach (var category in preferenceObjectService.AllClasses)
			{
				var prefObjType = preferenceObjectService.GetClassType(category);
				if (prefObjType != null)
				{
					var prefObjClassInfo = new PreferenceObjectClassInfo(category, prefObjType);
					string defaultName = preferenceObjectService.GetApplicationDefaultObjectName(category);
					if (!string.IsNullOrEmpty(defaultName))
					{
						var prefObjInfo = new PreferenceObjectInfo(prefObjClassInfo, defaultName, false,
							null);
						prefObjInfo.IsApplicationDefault = true;
					}
				}
			}

			PreferenceManager preferenceManager = serviceProvider.GetService<PreferenceManager>();
			preferenceBases.AddRange(preferenceManager.InternalPreferenceManager.FindAllGroupEnabledPreferences());

			foreach (var prefBase in preferenceBases)
			{
				preferenceKeys.AddRange(PreferenceUtilities.PreferenceBaseToPreferenceKeyList(prefBase));
			}

			// Set last, after both lists are filled, so later calls return at the check at the
			// top.
			isInitialized = true;
		}

		public IList<PreferenceBase> GetPreferences(ServerPrincipal group)
		{
			Robustness.ValidateArgumentNotNull("group", group);
			Init();

			List<PreferenceBase> prefs = new List<PreferenceBase>();
			ZalviniaSoapServices.EltenoPrincipal principal = UserDirectoryUtil.ConvertPrincipal(group);
			ZalviniaSoapServices.Preference[] toRet;
			try
			{
				toRet = PreferenceService.GetPreferences(principal, preferenceKeys.ToArray());
			}
			catch (PreferenceServiceException e)
			{
				// Only PreferenceServiceException is wrapped; any other exception from the service
				// call propagates unchanged.
				throw new PreferenceAdministrationException(e);
			}
			List<ZalviniaSoapServices.Preference> retPrefs = new List<ZalviniaSoapServices.Preference>();
			// A null reply leaves the list empty, so every editable property below is reset.
			if (toRet != null)
			{
				retPrefs = new List<ZalviniaSoapServices.Preference>(toRet);
			}

			foreach (var prefBase in preferenceBases)
			{
				// Values are written onto the object returned by GetAdministrationCopy, and that
				// object is what the result list holds.
				var resultPrefBase = prefBase.GetAdministrationCopy();

				foreach (var propBase in resultPrefBase.AllProperties)
				{
					// NotEditable properties keep whatever the copy holds and are never matched
					// against the server reply.
					if (propBase.Usage != PreferenceUsage.NotEditable)
					{
						ZalviniaSoapServices.Preference findRes = retPrefs.Find(pref =>
						{
							var pkeyVersion = PreferenceUtilities.GetVersionFromPreference(pref);
							var pkeySubCategory = PreferenceUtilities.GetSubCategoryFromPreference(pref);

							// A server value matches only if category, name, version and sub
							// category all agree, and Find keeps the first such entry.
							return pref.key.categoryName == resultPrefBase.Category
										 && pref.key.name == propBase.Name
										 && pkeyVersion == propBase.Version
										 && pkeySubCategory == resultPrefBase.SubCategory;
						});
						if (findRes != null)
						{
							// Built before decoding so each logging catch below can reuse it.
							var message = Localization.Format("Unable to deserialize preference value from server for category = {0}, sub category = {1} and name = {2}",
															resultPrefBase.Category, resultPrefBase.SubCategory, propBase.Name);
							try
							{
								object value = PreferenceUtilities.DeserializeFromBase64String(findRes.value, persistenceManager);
								// A value of the wrong type is not assigned; e.g. a string decoded
								// for a property whose ValueType is int resets that property
								// instead.
								if (propBase.ValueType.IsAssignableFrom(value.GetType()))
								{
									propBase.GroupValue = value;
								}
								else
								{
									propBase.Reset();
								}
							}
							catch (SerializationException ex)
							{
								if (log.IsErrorEnabled)
								{
									log.Error(message, ex);
								}

								propBase.Reset();
							}
							catch (ArgumentNullException ex)
							{
								if (log.IsErrorEnabled)
								{
									log.Error(message, ex);
								}

								propBase.Reset();
							}
							catch (InvalidOperationException ex)
							{
								if (log.IsErrorEnabled)
								{
									log.Error(message, ex);
								}

								propBase.Reset();
							}
							catch (FormatException ex)
							{
								if (log.IsErrorEnabled)
								{
									log.Error(message, ex);
								}

								propBase.Reset();
							}
							catch (ArgumentException)
							{
								// Any other ArgumentException resets the property without logging.
								// This catch has to stay after the ArgumentNullException one,
								// because C# rejects a catch of a derived type that follows a
								// catch of its base type.
								propBase.Reset();
							}
						}
						else
						{
							// Reset preference value to ensure the dialog does not show garbage.
							propBase.Reset();
						}
					}
				}

				prefs.Add(resultPrefBase);
			}

			return prefs;
		}

		/// <summary>
		/// Sends only the dirty properties, with Administration usage, and clears the dirty flags
		/// once the service call succeeds. If the call fails, those edits stay marked dirty.
		/// </summary>
		public void SetPreferences(ServerPrincipal group, IList<PreferenceBase> preferences)
		{
			Robustness.ValidateArgumentNotNull("group", group);
			Robustness.ValidateArgumentNotNull("preferences", preferences);
			Init();

			// Each preference contributes only its dirty properties in Administration mode; when
			// none are dirty, an empty array is still sent.
			List<ZalviniaSoapServices.Preference> preferencesToSet = new List<ZalviniaSoapServices.Preference>();
			foreach (PreferenceBase preference in preferences)
			{
				preferencesToSet.AddRange(PreferenceUtilities.GetDirtyPropertiesAsPreferences(preference, PreferencePropertyUsingMode.Administration));
			}

			ZalviniaSoapServices.EltenoPrincipal principal = UserDirectoryUtil.ConvertPrincipal(group);
			try
			{
				PreferenceService.SetPreferences(principal, preferencesToSet.ToArray());
				// Every preference in the list is cleared, including ones that contributed no
				// dirty properties.
				foreach (PreferenceBase preference in preferences)
				{
					preference.SetAllDirty(false);
				}
			}
			catch (PreferenceServiceException e)
			{
				throw new PreferenceAdministrationException(e);
			}
		}
	}
}
