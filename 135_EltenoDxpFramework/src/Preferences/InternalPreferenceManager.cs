/*
 * Keeps the registered preference objects in memory and in step with local cache files and a
 * remote preference service. Preferences are registered at construction and indexed both by
 * category and subcategory and by runtime type. A property change is written to the User and
 * Modified files (or to LocalUser for non-server scopes) and, when online, pushed to the server.
 * Synchronization sends the Modified file with the last stored timestamp, applies the server's
 * answer to memory and to the User and GlobalAndGroup files, then stores new timestamps with the
 * current user name and server URI. Preference objects follow a parallel path with their own
 * Modified, User and GlobalAndGroup files and their own timestamp, and most methods wrap their
 * work in ExecuteDedicatedThreadOperation from the base class.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using log4net;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.Preferences;
using Elteno.Dxp.Services.ZalviniaSoapServices;
using EltenoPrincipal = Elteno.Dxp.Services.EltenoPrincipal;


namespace Elteno.Dxp.Framework.Preferences
{
	/// <summary>
	/// Manages a collections of preferences. In a thread save manner.
	/// </summary>
	internal class InternalPreferenceManager : DedicatedThreadService
	{
		/// <summary>
		/// Its string form is passed as the last-sync timestamp on the paths that start from an
		/// empty local diff instead of a stored timestamp: PopulatePreferencesFromServer,
		/// PopulatePreferenceObjects and PerformWorkerSynchronization.
		/// </summary>
		private static readonly DateTime MinimumDateTime = new DateTime(1980, 1, 1);
		private static readonly ILog Log = LogManager.GetLogger(typeof(PreferenceManager));

		/// <summary>
		/// Its UseFileCache flag is set from cachePreferencesToLocalDisk both in the constructor
		/// and in the CachePreferencesToLocalDisk setter.
		/// </summary>
		private readonly PreferenceFileManager fileManager;
		/// <summary>
		/// May be null; IsOnline then reports false, and every path that calls the server or
		/// CreateTimeStamps checks IsOnline first.
		/// </summary>
		private ConnectivityService connectivityService;
		/// <summary>
		/// May be null, with the same effect on IsOnline as a null connectivityService.
		/// </summary>
		private IPreferenceService serverService;

		private readonly PersistenceManager persistenceManager;

		/// <summary>
		/// Two-level index from category to subcategory to the single preference registered for
		/// that pair; RegisterPreference rejects a second registration of the same pair.
		/// </summary>
		private readonly Dictionary<string, Dictionary<string, PreferenceBase>> cat2Subcat2PreferenceMap = new Dictionary<string, Dictionary<string, PreferenceBase>>();
		/// <summary>
		/// Holds the same instances as cat2Subcat2PreferenceMap, keyed by exact runtime type; if
		/// two registrations create the same type, only the first is kept here.
		/// </summary>
		private readonly Dictionary<Type, PreferenceBase> type2PreferenceMap = new Dictionary<Type, PreferenceBase>();

		/// <summary>
		/// Read by PopulatePreferencesFromLocalCache, which refuses to run while it is false.
		/// </summary>
		private bool cachePreferencesToLocalDisk = true;

		/// <summary>
		/// Exposes the ConnectivityService that the InternalPreferenceManager manages.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal ConnectivityService ConnectivityService
		{
			get { return this.connectivityService; }
		}

		/// <summary>
		/// Exposes the PreferenceService that the InternalPreferenceManager manages.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal IPreferenceService PreferenceService
		{
			get { return this.serverService; }
		}

		/// <summary>
		/// Gets or sets whether the preferences are cached to the local disk.
		/// </summary>
		internal bool CachePreferencesToLocalDisk
		{
			get
			{
				return ExecuteDedicatedThreadOperation<bool>(() =>
				{
					return this.cachePreferencesToLocalDisk;
				});
			}
			set
			{
				// The flag and the file manager's UseFileCache are changed in one operation so
				// they stay in step.
				ExecuteDedicatedThreadOperation(() =>
				{
					this.cachePreferencesToLocalDisk = value;
					this.fileManager.UseFileCache = value;
				});
			}
		}

		private bool IsOnline
		{
			get
			{
				// Both services must be present before the connectivity state is asked; a manager
				// built with null services therefore acts as permanently offline.
				if (this.connectivityService == null || this.serverService == null)
				{
					return false;
				}
				return this.connectivityService.IsOnline;
			}
		}

		internal InternalPreferenceManager(
			PreferenceRegistrationService registrationService,
			IPreferenceService serverService,
			ConnectivityService serverInfoService,
			PersistenceManager persistenceManager,
			bool cachePreferencesToLocalDisk,
			ThreadSynchronisationToken threadSynchronisationToken)
			: base(threadSynchronisationToken)
		{
			// Only persistenceManager is checked; the two services may be null, which IsOnline
			// tolerates.
			Robustness.ValidateArgumentNotNull("persistenceManager", persistenceManager);

			this.persistenceManager = persistenceManager;
			this.serverService = serverService;
			this.connectivityService = serverInfoService;

			this.fileManager = new PreferenceFileManager(cachePreferencesToLocalDisk, persistenceManager);
			this.cachePreferencesToLocalDisk = cachePreferencesToLocalDisk;

			// Each factory from the registration service is passed to RegisterPreference; a
			// duplicate category and subcategory throws and aborts construction.
			DedicatedThreadAccessible.ExecuteWithThreadSynchronisationToken(ThreadSynchronisationToken, () =>
			{
				IList<PreferenceFactory> preferenceFactories = registrationService.GetRegistrations();
				foreach (PreferenceFactory preferenceFactory in preferenceFactories)
				{
					this.RegisterPreference(preferenceFactory);
				}
			});
		}

		/// <summary>
		/// Populates the in memory preference registrations from the server.
		/// </summary>
		internal void PopulatePreferencesFromServer()
		{
			ExecuteDedicatedThreadOperation(() =>
			{
				if (!this.IsOnline)
				{
					return;
				}

				// The old record is read first so the preference-object timestamp in it survives;
				// the record saved below replaces only the preferences timestamp.
				SynchronizationTimeStamps oldTimeStamps = this.fileManager.LoadSynchronizationTimeStamps();

				// An empty local diff is sent, and SynchronizePreferences clears the Modified file
				// afterwards, so entries pending in that file are not sent by this call.
				string preferencesTimestamp = this.SynchronizePreferencesWithServer(MinimumDateTime.ToString(), new PreferenceCache());

				this.fileManager.SaveSynchronizationTimeStamps(this.CreateTimeStamps(preferencesTimestamp, oldTimeStamps.PreferenceObjectsTimeStamp));
			});
		}

		/// <summary>
		/// Populates the in memory preference registration from the local cache.
		/// </summary>
		internal void PopulatePreferencesFromLocalCache()
		{
			ExecuteDedicatedThreadOperation(() =>
			{
				// Without the disk cache there are no files to read, so the call is rejected
				// instead of leaving preferences unset.
				if (!this.cachePreferencesToLocalDisk)
				{
					throw new InvalidOperationException("The preferences can only be populated from local disk when the local cache is turned on.");
				}

				SynchronizationTimeStamps timeStamps = this.fileManager.LoadSynchronizationTimeStamps();

				// When online and the stored user name or server URI differs from the current
				// ones, the server-backed files belong to someone else; offline, the stored files
				// are read regardless.
				bool presetOldPreferencesAsEmpty = this.IsOnline &&
					(!EltenoPrincipal.CurrentIPrincipal.Identity.Name.Equals(timeStamps.Username) ||
					 !this.connectivityService.ServerPublicUri.Equals(timeStamps.ServerUri));

				// For a different user or server the User and GlobalAndGroup files are skipped in
				// favour of empty caches, so no server values are applied.
				PreferenceCache userPreferenceCache = presetOldPreferencesAsEmpty ? new PreferenceCache() : this.fileManager.LoadFile(PreferenceCacheType.User);
				// The LocalUser file is always read, since it is not tied to a server.
				PreferenceCache localUserPreferenceCache = this.fileManager.LoadFile(PreferenceCacheType.LocalUser);
				PreferenceCache groupPreferenceCache = presetOldPreferencesAsEmpty ? new PreferenceCache() : this.fileManager.LoadFile(PreferenceCacheType.GlobalAndGroup);

				foreach (PreferenceBase preference in this.type2PreferenceMap.Values)
				{
					foreach (PreferencePropertyBase property in preference.AllProperties)
					{
						PreferenceCategorization preferenceId = new PreferenceCategorization(preference.Category, preference.SubCategory);

						// Server-scoped properties take a user value from the User file and
						// possibly a group value from GlobalAndGroup; every other scope reads only
						// a user value from LocalUser.
						if (property.PreferencePersistenceScope == PreferencePersistenceScope.Server)
						{
							// Exists is given the property's current version, so an entry stored
							// under another version is ignored and the property keeps its value.
							if (userPreferenceCache.Exists(
								new PreferenceCategorization(preference.Category, preference.SubCategory),
								property.Name,
								property.Version))
							{
								PreferenceValue preferenceValue = userPreferenceCache.GetValue(
									preferenceId,
									property.Name);

								string serializedPropertyValue = null;
								if (preferenceValue.HasValue)
								{
									serializedPropertyValue = preferenceValue.SerializedValue;
								}

								object propertyValue;
								// An empty serialized value or one that fails to deserialize
								// leaves the property's user value as it was.
								if (!string.IsNullOrEmpty(serializedPropertyValue) &&
									PreferenceUtilities.TryDeserializeBase64(this.persistenceManager, serializedPropertyValue, out propertyValue))
								{
									property.SetUserValueWithoutEvent(propertyValue);
								}
							}
							// Group values are applied only to properties whose usage is
							// UserGroup.
							if (property.Usage == PreferenceUsage.UserGroup && groupPreferenceCache.Exists(
								new PreferenceCategorization(preference.Category, preference.SubCategory),
								property.Name,
								property.Version))
							{
								PreferenceValue preferenceValue = groupPreferenceCache.GetValue(
									preferenceId,
									property.Name);

								string serializedPropertyValue = null;
								if (preferenceValue.HasValue)
								{
									serializedPropertyValue = preferenceValue.SerializedValue;
								}

								object propertyValue;
								if (!string.IsNullOrEmpty(serializedPropertyValue) &&
									PreferenceUtilities.TryDeserializeBase64(this.persistenceManager, serializedPropertyValue, out propertyValue))
								{
									// Group values go through the GroupValue setter, not through
									// SetUserValueWithoutEvent.
									property.GroupValue = propertyValue;
								}
							}
						}
						else
						{
							// Non-server scopes never receive a group value.
							if (localUserPreferenceCache.Exists(
								new PreferenceCategorization(preference.Category, preference.SubCategory),
								property.Name,
								property.Version))
							{
								PreferenceValue preferenceValue = localUserPreferenceCache.GetValue(
									preferenceId,
									property.Name);

								string serializedPropertyValue = null;
								if (preferenceValue.HasValue)
								{
									serializedPropertyValue = preferenceValue.SerializedValue;
								}

								object propertyValue;
								if (!string.IsNullOrEmpty(serializedPropertyValue) &&
									PreferenceUtilities.TryDeserializeBase64(this.persistenceManager, serializedPropertyValue, out propertyValue))
								{
									property.SetUserValueWithoutEvent(propertyValue);
								}
							}
						}
					}
				}
			});
		}

		/// <summary>
		/// Synchronizes the preferences with the server. 
		/// </summary>
		internal void Synchronize()
		{
			ExecuteDedicatedThreadOperation(() =>
			{
				if (!this.IsOnline)
				{
					return;
				}

				SynchronizationTimeStamps oldTimeStamps = this.fileManager.LoadSynchronizationTimeStamps();

				// A different user or server URI than the stored record invalidates all
				// server-backed state before anything is exchanged.
				if (!EltenoPrincipal.CurrentIPrincipal.Identity.Name.Equals(oldTimeStamps.Username) ||
					!this.connectivityService.ServerPublicUri.Equals(oldTimeStamps.ServerUri))
				{
					// The order clears files and timestamps, resets server-scoped memory values,
					// then reloads everything from the server; the local copy of the old record is
					// then reset so the two calls below do not use the previous user's or server's
					// timestamps.
					this.ClearAllServerCacheFiles();
					this.ResetMemoryPreferences();
					this.PopulatePreferencesFromServer();
					oldTimeStamps.ResetTimestamps();
				}

				// Objects are synchronized before preferences; each helper returns the timestamp
				// it was given when the exchange fails, so the saved record keeps the last good
				// value.
				string preferenceObjectsTimestamp = this.SynchronizePreferenceObjectsWithServerAndUpdateFiles(oldTimeStamps.PreferenceObjectsTimeStamp);
				string preferencesTimestamp = this.TrySynchronizePreferences(oldTimeStamps.PreferencesTimeStamp);

				this.fileManager.SaveSynchronizationTimeStamps(this.CreateTimeStamps(preferencesTimestamp, preferenceObjectsTimestamp));
			});
		}

		/// <summary>
		/// Determines whether a preference registration has been done for a given type.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal bool PreferenceExists(Type type)
		{
			// True only when a preference is registered under exactly this runtime type.
			return ExecuteDedicatedThreadOperation(() =>
				{
					PreferenceBase preference;
					if (!this.type2PreferenceMap.TryGetValue(type, out preference))
					{
						return false;
					}
					return type == preference.GetType() ? true : false;
				});
		}

		/// <summary>
		/// Gets the current synchronized in memory instance of a preference.
		/// </summary>
		internal T GetPreference<T>() where T : PreferenceBase
		{
			// GetPreferenceHelper performs the lookup and the cast inside the operation.
			return ExecuteDedicatedThreadOperation<T>(this.GetPreferenceHelper<T>);
		}

		/// <summary>
		/// Gets the current synchronized in memory instance of a preference.
		/// </summary>
		internal PreferenceBase GetPreference(Type t)
		{
			// IsSubclassOf is false for PreferenceBase itself, so passing that type throws here,
			// before the operation runs.
			if (!t.IsSubclassOf(typeof(PreferenceBase)))
			{
				throw new InvalidOperationException(Localization.Format("The preference of type {0} must be of a PreferenceBase.", t));
			}

			return ExecuteDedicatedThreadOperation<PreferenceBase>(() =>
			{
				Type preferenceKey = t;
				PreferenceBase preference;
				// The lookup is by exact type; a subclass of a registered type is not found and
				// throws.
				if (!this.type2PreferenceMap.TryGetValue(preferenceKey, out preference))
				{
					throw new InvalidOperationException(
						Localization.Format("The preference of type {0} cannot be found.", t));
				}

				return preference;
			});
		}

		/// <summary>
		/// Gets a preferenceProperty, given the categories and the name.
		/// </summary>
		/// <param name="category"> The category of the preference</param>
		/// <param name="subCategory">The subcategory of the preference</param>
		/// <param name="name">The name of the property</param>
		internal PreferencePropertyBase GetPreference(string category, string subCategory, string name)
		{
			return ExecuteDedicatedThreadOperation(() =>
				{
					PreferenceBase preference;
					Dictionary<string, PreferenceBase> innerMap;

					// Null is returned when the category, the subcategory or a property of that
					// name is missing.
					if (this.cat2Subcat2PreferenceMap.TryGetValue(category, out innerMap))
					{
						if (innerMap.TryGetValue(subCategory, out preference))
						{
							// Names are matched ordinally, so case matters; the first match wins.
							return preference.AllProperties.FirstOrDefault(property => property.Name.Equals(name, StringComparison.Ordinal));
						}
					}
					return null;
				});
		}

		/// <summary>
		/// Gets a list with the preferences that are allowed to be saved to the server.
		/// </summary>
		internal IList<PreferenceBase> FindAllGroupEnabledPreferences()
		{
			return ExecuteDedicatedThreadOperation(() =>
				{
					List<PreferenceBase> preferences = new List<PreferenceBase>();
					// A preference is included when at least one of its properties has UserGroup
					// usage; for example, properties with usages UserLocal and UserGroup qualify
					// it, two UserLocal properties do not.
					foreach (KeyValuePair<string, Dictionary<string, PreferenceBase>> category in this.cat2Subcat2PreferenceMap)
					{
						foreach (KeyValuePair<string, PreferenceBase> subCategory in category.Value)
						{
							IList<PreferencePropertyBase> properties = subCategory.Value.AllProperties;
							bool serverEnabled = false;
							foreach (PreferencePropertyBase property in properties)
							{
								if (property.Usage == PreferenceUsage.UserGroup)
								{
									serverEnabled = true;
								}
							}
							if (serverEnabled)
							{
								preferences.Add(subCategory.Value);
							}
						}
					}

					return preferences;
				});
		}

		/// <summary>
		/// Gets a List with the preferences that are allowed to be saved to the server in a given subcategory.
		/// </summary>
		internal IList<PreferenceBase> FindEnabledPreferences(string subcategory)
		{
			return ExecuteDedicatedThreadOperation(() =>
				{
					List<PreferenceBase> preferences = new List<PreferenceBase>();
					// The argument is looked up among the outer map's category keys; an unknown
					// key gives an empty list.
					if (!this.cat2Subcat2PreferenceMap.ContainsKey(subcategory))
					{
						return new List<PreferenceBase>();
					}
					foreach (KeyValuePair<string, PreferenceBase> subCategory in this.cat2Subcat2PreferenceMap[subcategory])
					{
						IList<PreferencePropertyBase> properties = subCategory.Value.AllProperties;
						bool serverEnabled = false;
						foreach (PreferencePropertyBase property in properties)
						{
							if (property.Usage == PreferenceUsage.UserGroup)
							{
								serverEnabled = true;
							}
						}
						if (serverEnabled)
						{
							preferences.Add(subCategory.Value);
						}
					}

					return preferences;
				});
		}

		/// <summary>
		/// Registers a new preference.
		/// </summary>
		/// <param name="factory">A preference creator instance.</param>
		private void RegisterPreference(PreferenceFactory factory)
		{
			Robustness.ValidateArgumentNotNull("factory", factory);

			// The factory runs before the operation, so it creates the instance on the calling
			// thread.
			PreferenceBase preference = factory.CreatePreference();

			ExecuteDedicatedThreadOperation(() =>
			{
				// A second registration for the same category and subcategory throws, leaving the
				// maps unchanged.
				PreferenceBase prefOut = this.LookupPreference(preference.Category, preference.SubCategory);
				if (prefOut != null)
				{
					throw new InvalidOperationException(
						Localization.Format("The preference with category {0} and sub category {1} is already registered.", preference.Category, preference.SubCategory));
				}

				// Every registered preference reports its changes to PreferencePropertyChanged,
				// which writes them to the cache files and the server.
				preference.PropertyChanged += this.PreferencePropertyChanged;
				Dictionary<string, PreferenceBase> subCategoryDictionary;
				if (this.cat2Subcat2PreferenceMap.TryGetValue(preference.Category, out subCategoryDictionary))
				{
					subCategoryDictionary.Add(
						preference.SubCategory,
						preference);
				}
				else
				{
					Dictionary<string, PreferenceBase> subCategories = new Dictionary<string, PreferenceBase>();
					subCategories.Add(
						preference.SubCategory,
						preference);
					this.cat2Subcat2PreferenceMap.Add(
						preference.Category,
						subCategories);
				}

				// The type index keeps only the first instance of a given runtime type.
				if (!this.type2PreferenceMap.ContainsKey(preference.GetType()))
				{
					this.type2PreferenceMap.Add(preference.GetType(), preference);
				}
			});
		}

		private void ResetMemoryPreferences()
		{
			ExecuteDedicatedThreadOperation(() =>
			{
				foreach (PreferenceBase preference in this.type2PreferenceMap.Values)
				{
					foreach (PreferencePropertyBase property in preference.AllProperties)
					{
						// Only server-scoped properties are reset; local-scoped values come from
						// the LocalUser file, which the server-side clearing paths leave alone.
						if (property.PreferencePersistenceScope == PreferencePersistenceScope.Server)
						{
							property.GroupValue = null;
							property.Reset();
						}
					}
				}
			});
		}

		private bool SavePreferencesToServer(PreferenceCache cache)
		{
			return ExecuteDedicatedThreadOperation<bool>(() =>
			{
				// The whole cache is converted into one array and sent in a single call first.
				Preference[] preferences = PreferenceUtilities.CacheToPreferenceArray(cache);
				try
				{
					this.serverService.SetPreferences(preferences);
					return true;
				}
				catch (PreferenceServiceException e)
				{
					// Only the storage-error fault switches to one-by-one sending and still
					// reports success; any other fault reports failure, so the caller keeps the
					// Modified file for the next Synchronize.
					if (!Equals(e.FaultCode, "Server.PreferenceService.PreferenceStorageError"))
					{
						if (Log.IsErrorEnabled)
						{
							Log.Error("Unable to set preferences on server", e);
						}
						return false;
					}
					if (Log.IsWarnEnabled)
					{
						Log.Warn("Unable to set all preferences on server. One and one value will be set instead.", e);
					}
					this.SavePreferencesToServerOneByOne(preferences);
					return true;
				}
				catch (InvalidOperationException e)
				{
					if (Log.IsErrorEnabled)
					{
						Log.Error("Unable to set preferences on server", e);
					}
					// Failure is reported, so the caller does not clear the Modified file.
					return false;
				}
			});
		}

		private void SavePreferencesToServerOneByOne(Preference[] preferences)
		{
			ExecuteDedicatedThreadOperation(() =>
			{
				// Each preference is sent in its own call; a failing one is logged and skipped,
				// and the callers clear the Modified file afterwards, so skipped entries are not
				// retried.
				foreach (Preference pref in preferences)
				{
					Preference[] onePreference = { pref };
					try
					{
						this.serverService.SetPreferences(onePreference);
					}
					catch (PreferenceServiceException e)
					{
						if (Log.IsErrorEnabled)
						{
							string preferenceInformation = Localization.FormatInvariant(
								"Unable to set preference (category={0}, sub category={1}, name={2}) to server. The preference will be discarded on client.",
								pref.key.categoryName,
								pref.key.typeName,
								pref.key.name);
							Log.Error(preferenceInformation, e);
						}
					}
					catch (InvalidOperationException e)
					{
						if (Log.IsErrorEnabled)
						{
							string preferenceInformation = Localization.FormatInvariant(
								"Unable to set preference (category={0}, sub category={1}, name={2}) to server. The preference will be discarded on client.",
								pref.key.categoryName,
								pref.key.typeName,
								pref.key.name);
							Log.Error(preferenceInformation, e);
						}
					}
				}
			});
		}

		private string TrySynchronizePreferences(string lastTimeStamp)
		{
			return ExecuteDedicatedThreadOperation(() =>
			{
				// The Modified file holds the server-scoped changes that have not yet reached the
				// server.
				PreferenceCache modified = this.fileManager.LoadFile(PreferenceCacheType.Modified);
				try
				{
					return this.SynchronizePreferencesWithServer(lastTimeStamp, modified);
				}
				catch (PreferenceServiceException e)
				{
					// For any other fault the old timestamp is returned and the Modified file is
					// left untouched, so the next Synchronize sends the same changes from the same
					// point.
					if (!Equals(e.FaultCode, "Server.PreferenceService.PreferenceStorageError"))
					{
						return lastTimeStamp;
					}
					if (Log.IsErrorEnabled)
					{
						Log.Error("Unable to synchronize all preference with server. One by one synchronization will be performed.", e);
					}
					// After the one-by-one sending the Modified file is emptied, and a second
					// exchange with an empty diff fetches the server's changes.
					this.SavePreferencesToServerOneByOne(PreferenceUtilities.CacheToPreferenceArray(modified));
					this.ClearCacheFile(PreferenceCacheType.Modified);
					try
					{
						return this.SynchronizePreferencesWithServer(lastTimeStamp, new PreferenceCache());
					}
					catch (PreferenceServiceException e2)
					{
						if (Log.IsErrorEnabled)
						{
							Log.Error("One by one synchronization of preference with server has been performed, but synchronization with empty local diff failed.", e2);
						}
						// Returning the old timestamp makes the next synchronization ask again
						// from the same point.
						return lastTimeStamp;
					}
				}
			});
		}

		private string SynchronizePreferencesWithServer(string lastTimeStamp, PreferenceCache cache)
		{
			return ExecuteDedicatedThreadOperation(() =>
			{
				// The local changes and the last timestamp form one request; the server's answer
				// is converted into user and group diffs plus a new timestamp.
				PreferenceDiff preferenceDiff = PreferenceUtilities.CacheToPreferenceDiff(cache, lastTimeStamp);
				PreferenceDiff synchronizationDiff = this.serverService.SynchronizePreferences(preferenceDiff);

				PreferenceSynchronizationDiff psd = PreferenceUtilities.PreferenceDiffToSynchronizationDiff(synchronizationDiff);

				return this.SynchronizePreferences(psd);
			});
		}

		private string SynchronizePreferences(PreferenceSynchronizationDiff synchronizationResponse)
		{
			return ExecuteDedicatedThreadOperation(() =>
			{
				// The message is formatted on every call, whatever the log level.
				Log.Debug(string.Format("Synchronize Preferences {0} ({1}).", synchronizationResponse.SynchronizationExtent, synchronizationResponse.TimeStamp));
				// A full answer replaces everything, so the User and GlobalAndGroup files and the
				// server-scoped memory values are emptied before the diffs are applied.
				if (synchronizationResponse.SynchronizationExtent == SynchronizationExtent.Full)
				{
					this.ClearCacheFile(PreferenceCacheType.User);
					this.ClearCacheFile(PreferenceCacheType.GlobalAndGroup);
					this.ResetMemoryPreferences();
				}

				// Both diffs are cleaned up before they reach memory and the files, so both see
				// the same entries.
				synchronizationResponse.UserDiff.Cleanup();
				synchronizationResponse.GlobalAndGroupDiff.Cleanup();
				// Memory is updated first, then the files; the Modified file is cleared last
				// because its contents were part of this exchange.
				this.ApplyDiffsToMemoryCache(synchronizationResponse.UserDiff, synchronizationResponse.GlobalAndGroupDiff);
				this.WriteDiffToFile(synchronizationResponse.UserDiff, PreferenceCacheType.User);
				this.WriteDiffToFile(synchronizationResponse.GlobalAndGroupDiff, PreferenceCacheType.GlobalAndGroup);
				this.ClearCacheFile(PreferenceCacheType.Modified);

				return synchronizationResponse.TimeStamp;
			});
		}

		private PreferenceCache WritePropertyToCacheFile(PreferenceBase preference, PreferencePropertyBase property, PreferenceCacheType cacheType)
		{
			return ExecuteDedicatedThreadOperation(() =>
			{
				PreferenceCache cache = this.fileManager.LoadFile(cacheType);

				string serializedValue = null;
				// A user value that cannot be serialized is dropped: null is stored in the file
				// and the property's user value is set to null.
				if (property.HasUserValue && !PreferenceUtilities.TrySerializeBase64(property.UserValue, out serializedValue))
				{
					serializedValue = null;
					property.SetUserValueWithoutEvent(null);
				}

				// True only for the User and LocalUser files; Modified and GlobalAndGroup pass
				// false to AddReplace.
				bool createOldCachedEntryForNewPreferenceType = cacheType == PreferenceCacheType.User || cacheType == PreferenceCacheType.LocalUser;

				cache.AddReplace(
					new PreferenceCategorization(preference.Category, preference.SubCategory),
					property.Name,
					new PreferenceValue(serializedValue, property.Version),
					createOldCachedEntryForNewPreferenceType);

				this.fileManager.SaveFile(cache, cacheType);

				// The returned cache is the whole file content, so SavePreferencesToServer sends
				// every pending entry, not only this property.
				return cache;
			});
		}

		private void WriteDiffToFile(PreferenceCache diff, PreferenceCacheType type)
		{
			ExecuteDedicatedThreadOperation(() =>
			{
				PreferenceCache cache = this.fileManager.LoadFile(type);
				// The diff is merged into the current file content rather than replacing it.
				cache.AddReplace(diff, true);
				this.fileManager.SaveFile(cache, type);
			});
		}

		private void ClearCacheFile(PreferenceCacheType cacheType)
		{
			ExecuteDedicatedThreadOperation(() =>
			{
				// Clearing means saving an empty cache over the file.
				this.fileManager.SaveFile(new PreferenceCache(), cacheType);
			});
		}

		private void ClearTimeStamps()
		{
			ExecuteDedicatedThreadOperation(() =>
			{
				this.fileManager.SaveSynchronizationTimeStamps(new SynchronizationTimeStamps());
			});
		}

		private void ClearAllServerCacheFiles()
		{
			ExecuteDedicatedThreadOperation(() =>
			{
				// The LocalUser file is not cleared; the stored timestamps are, so the next record
				// starts from defaults.
				this.ClearCacheFile(PreferenceCacheType.GlobalAndGroup);
				this.ClearCacheFile(PreferenceCacheType.Modified);
				this.ClearCacheFile(PreferenceCacheType.User);
				this.ClearPreferenceObjectCacheFile(PreferenceObjectCacheType.GlobalAndGroup);
				this.ClearPreferenceObjectCacheFile(PreferenceObjectCacheType.Modified);
				this.ClearPreferenceObjectCacheFile(PreferenceObjectCacheType.User);
				this.ClearTimeStamps();
			});
		}

		private SynchronizationTimeStamps CreateTimeStamps(string preferencesTimeStamp, string preferenceObjectsTimeStamp)
		{
			SynchronizationTimeStamps timestamps = new SynchronizationTimeStamps();

			// Empty or null values keep the defaults of a new record; for example, a preferences
			// timestamp of "" with an object timestamp of "t1" sets only
			// PreferenceObjectsTimeStamp.
			if (!String.IsNullOrEmpty(preferencesTimeStamp))
			{
				timestamps.PreferencesTimeStamp = preferencesTimeStamp;
			}
			if (!String.IsNullOrEmpty(preferenceObjectsTimeStamp))
			{
				timestamps.PreferenceObjectsTimeStamp = preferenceObjectsTimeStamp;
			}

			timestamps.Username = EltenoPrincipal.CurrentIPrincipal.Identity.Name;
			// The current user and server are stored so that Synchronize and
			// PopulatePreferencesFromLocalCache can detect a change of either.
			timestamps.ServerUri = this.connectivityService.Server.PublicEndpointUri;

			return timestamps;
		}

		/// <summary>
		/// Not wrapped in an operation; its callers already run inside one.
		/// </summary>
		private PreferenceBase LookupPreference(string category, string subCategory)
		{
			Dictionary<string, PreferenceBase> innerDictionary;
			PreferenceBase prefOut;
			if (this.cat2Subcat2PreferenceMap.TryGetValue(category, out innerDictionary))
			{
				if (innerDictionary.TryGetValue(subCategory, out prefOut))
				{
					return prefOut;
				}
			}

			return null;
		}

		private void ApplyDiffsToMemoryCache(PreferenceCache userServerDiff, PreferenceCache groupServerDiff)
		{
			Action action = () =>
			{
				foreach (KeyValuePair<PreferenceCategorization, Dictionary<string, PreferenceValue>> category in userServerDiff)
				{
					foreach (KeyValuePair<string, PreferenceValue> entry in category.Value)
					{
						PreferenceBase preference = this.LookupPreference(category.Key.Category, category.Key.SubCategory);
						PreferencePropertyBase property;

						// Make sure the preference exists and the property exists (in the same version as the cache).
						if (preference != null &&
							preference.TryGetProperty(entry.Key, out property) &&
							entry.Value.Version == property.Version)
						{
							// An entry without a value clears the user value; one whose value
							// fails to deserialize leaves the property unchanged.
							if (entry.Value.HasValue)
							{
								object propertyValue;
								if (PreferenceUtilities.TryDeserializeBase64(this.persistenceManager, entry.Value.SerializedValue, out propertyValue))
								{
									property.SetUserValueWithoutEvent(propertyValue);
								}
							}
							else
							{
								property.SetUserValueWithoutEvent(null);
							}
						}
					}
				}

				foreach (KeyValuePair<PreferenceCategorization, Dictionary<string, PreferenceValue>> category in groupServerDiff)
				{
					foreach (KeyValuePair<string, PreferenceValue> entry in category.Value)
					{
						PreferenceBase preference = this.LookupPreference(category.Key.Category, category.Key.SubCategory);
						PreferencePropertyBase property;

						// Make sure the preference exists, the property exists (in the same version as the cache) and the property's usage is the right one.
						if (preference != null &&
							preference.TryGetProperty(entry.Key, out property) &&
							property.Usage != PreferenceUsage.UserLocal &&
							entry.Value.Version == property.Version)
						{
							// As for user values, an empty entry clears the group value and a
							// failed deserialization leaves it as it was.
							if (entry.Value.HasValue)
							{
								object propertyValue;
								if (PreferenceUtilities.TryDeserializeBase64(this.persistenceManager, entry.Value.SerializedValue, out propertyValue))
								{
									property.GroupValue = propertyValue;
								}
							}
							else
							{
								property.GroupValue = null;
							}
						}
					}
				}
			};

			// The loops are built as a delegate first and then run inside a single operation.
			ExecuteDedicatedThreadOperation(() => action());
		}

		private void PreferencePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			ExecuteDedicatedThreadOperation(() =>
			{
				// Events from senders that are not PreferenceBase are ignored.
				PreferenceBase preference = sender as PreferenceBase;
				if (preference == null)
				{
					return;
				}

				PreferencePropertyBase property;
				// Property names the preference does not know are ignored.
				if (!preference.TryGetProperty(e.PropertyName, out property))
				{
					return;
				}

				if (property.PreferencePersistenceScope == PreferencePersistenceScope.Server)
				{
					// The value goes to the User file and the Modified file; Modified is cleared
					// only when online and the server accepted it, otherwise it waits for
					// Synchronize.
					this.WritePropertyToCacheFile(preference, property, PreferenceCacheType.User);
					PreferenceCache cache = this.WritePropertyToCacheFile(preference, property, PreferenceCacheType.Modified);
					if (this.IsOnline && this.SavePreferencesToServer(cache))
					{
						this.ClearCacheFile(PreferenceCacheType.Modified);
					}
				}
				else
				{
					// Non-server scopes only touch the LocalUser file and never contact the
					// server.
					this.WritePropertyToCacheFile(preference, property, PreferenceCacheType.LocalUser);
				}
			});
		}

		/// <summary>
		/// Populates preference object registrations from the server.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal void PopulatePreferenceObjects(PreferenceObjectService service)
		{
			ExecuteDedicatedThreadOperation(() =>
			{
				if (!this.IsOnline)
				{
					return;
				}

				// On a service fault the diff stays null, nothing is initialized and the stored
				// timestamps stay as they were.
				PreferenceObjectSynchronizationDiff diff = null;
				SynchronizationTimeStamps oldTimeStamps = this.fileManager.LoadSynchronizationTimeStamps();
				try
				{
					PreferenceObjectDiff preferenceObjectDiff = PreferenceUtilities.PreferenceClassCacheDiffToPreferenceObjectDiff(
						new PreferenceClassCacheDiff(),
						new PreferenceClassCacheDiff(),
						MinimumDateTime.ToString());

					diff = PreferenceUtilities.PreferenceObjectDiffToPreferenceObjectSynchronizationDiff(
							this.serverService.SynchronizePreferenceObjects(preferenceObjectDiff), this.persistenceManager);
				}
				catch (PreferenceServiceException e)
				{
					if (Log.IsErrorEnabled)
					{
						Log.Error("Failed to populate preference objects", e);
					}
				}
				if (diff != null)
				{
					// Fresh caches are filled from the server's diffs and handed to the service;
					// the object files are not written here.
					PreferenceClassCache groupCache = new PreferenceClassCache();
					PreferenceClassCache userCache = new PreferenceClassCache();

					PreferenceUtilities.UpdatePreferenceClassCacheWithDiff(diff.GlobalAndGroupDiff, groupCache);
					PreferenceUtilities.UpdatePreferenceClassCacheWithDiff(diff.UserDiff, userCache);

					service.InitializeWithCache(groupCache, userCache);
					// The stored preferences timestamp is kept; only the object timestamp is
					// replaced.
					this.fileManager.SaveSynchronizationTimeStamps(this.CreateTimeStamps(oldTimeStamps.PreferencesTimeStamp, diff.TimeStamp));
				}
			});
		}

		internal void PerformWorkerSynchronization(PreferenceObjectService preferenceObjectService)
		{
			ExecuteDedicatedThreadOperation(() =>
			{
				if (!this.IsOnline)
				{
					return;
				}

				// The principal is captured here because the tasks below run on the thread pool
				// and impersonate it explicitly for their server calls.
				EltenoPrincipal principal = EltenoPrincipal.CurrentNotNull;

				SynchronizationTimeStamps oldTimeStamps = this.fileManager.LoadSynchronizationTimeStamps();

				// Both full requests are started before either result is awaited, so they run
				// concurrently; neither sends the Modified files.
				Task<PreferenceSynchronizationDiff> synchronizePreferencesTask = Task.Run<PreferenceSynchronizationDiff>(() =>
				{
					return principal.Impersonate(() =>
					{
						PreferenceDiff diff = this.serverService.SynchronizePreferences(
							PreferenceUtilities.CacheToPreferenceDiff(new PreferenceCache(), MinimumDateTime.ToString()));

						return PreferenceUtilities.PreferenceDiffToSynchronizationDiff(diff);
					});
				});

				Task<PreferenceObjectDiff> synchronizePreferenceObjectsTask = Task.Run<PreferenceObjectDiff>(() =>
				{
					return principal.Impersonate(() =>
					{
						return this.serverService.SynchronizePreferenceObjects(
							PreferenceUtilities.PreferenceClassCacheDiffToPreferenceObjectDiff(
								new PreferenceClassCacheDiff(),
								new PreferenceClassCacheDiff(),
								MinimumDateTime.ToString()));
					});
				});

				PreferenceSynchronizationDiff synchronizationResponse = null;
				string tempPrefTimeStamp;
				try
				{
					// Result blocks until the task ends and wraps any exception in
					// AggregateException, which is logged and leaves the response null.
					synchronizationResponse = synchronizePreferencesTask.Result;
				}
				catch (AggregateException e)
				{
					if (Log.IsErrorEnabled)
					{
						Log.Error("Failed to synchronize preferences", e);
					}
				}
				// Without a response the old preferences timestamp is reused, so the saved record
				// does not advance.
				tempPrefTimeStamp = synchronizationResponse != null ? this.SynchronizePreferences(synchronizationResponse) : oldTimeStamps.PreferencesTimeStamp;

				PreferenceObjectDiff prefObjsDiff = null;

				try
				{
					prefObjsDiff = synchronizePreferenceObjectsTask.Result;
				}
				catch (AggregateException e)
				{
					if (Log.IsErrorEnabled)
					{
						Log.Error("Failed to populate preference objects", e);
					}
				}

				if (prefObjsDiff != null)
				{
					// This conversion is outside the try, so an exception from it is not caught
					// here.
					PreferenceObjectSynchronizationDiff diff = PreferenceUtilities.PreferenceObjectDiffToPreferenceObjectSynchronizationDiff(prefObjsDiff, this.persistenceManager);
					PreferenceClassCache groupCache = new PreferenceClassCache();
					PreferenceClassCache userCache = new PreferenceClassCache();

					PreferenceUtilities.UpdatePreferenceClassCacheWithDiff(diff.GlobalAndGroupDiff, groupCache);
					PreferenceUtilities.UpdatePreferenceClassCacheWithDiff(diff.UserDiff, userCache);

					preferenceObjectService.InitializeWithCache(groupCache, userCache);
					this.fileManager.SaveSynchronizationTimeStamps(this.CreateTimeStamps(tempPrefTimeStamp, diff.TimeStamp));
				}
				else
				{
					// With no object answer the old object timestamp is kept alongside the
					// possibly new preferences timestamp.
					this.fileManager.SaveSynchronizationTimeStamps(this.CreateTimeStamps(tempPrefTimeStamp, oldTimeStamps.PreferenceObjectsTimeStamp));
				}
			});
		}

		/// <summary>
		/// Stores a difference class cache. The diff is added to the modified preference object cache on the local machine.
		/// Also the diff is merged into the user preference object cache on the local machine.
		/// If the machine is online the modified preference object cache is stored to the server.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal void StorePreferenceObjectDiffAndCacheAndUpdateServer(PreferenceClassCacheDiff diff)
		{
			ExecuteDedicatedThreadOperation(() =>
			{
				// The diff is appended to the Modified file and merged into the User file before
				// any server call, so it survives going offline.
				PreferenceClassCacheDiff modifiedPrefObjectCacheDiff = this.AddAndWritePrefrenceObjectsToModifiedFile(diff);
				this.MergeAndWritePreferenceObjectFile(diff, PreferenceObjectCacheType.User);

				if (this.IsOnline)
				{
					// The whole accumulated Modified content is sent, including earlier unsent
					// diffs.
					PreferenceObjectEntry[] prefObjEntries = PreferenceUtilities.PreferenceClassCacheDiffToPreferencObjectEntryArray(modifiedPrefObjectCacheDiff);
					try
					{
						this.serverService.SetPreferenceObjects(prefObjEntries);
						this.ClearPreferenceObjectCacheFile(PreferenceObjectCacheType.Modified);
					}
					catch (PreferenceServiceException e)
					{
						// Only these two faults lead to one-by-one sending and clearing of the
						// Modified file; other faults are logged and the Modified file is kept for
						// the next Synchronize.
						if (e.FaultCode != "Server.PreferenceService.PreferenceStorageError" &&
							e.FaultCode != "Server.PreferenceService.PreferenceObjectIllegalAccessError")
						{
							if (Log.IsErrorEnabled)
							{
								Log.Error("Unable to set preference objects on server", e);
							}
						}
						else
						{
							if (Log.IsErrorEnabled)
							{
								Log.Error("Unable to set all preference objects with server. One and one value will be set instead.", e);
							}
							this.SavePreferenceObjectsToServerOneByOne(prefObjEntries);
							this.ClearPreferenceObjectCacheFile(PreferenceObjectCacheType.Modified);
						}
					}
				}
			});
		}

		internal PreferenceClassCache GetPreferenceClassCacheFromFile(PreferenceObjectCacheType cacheType)
		{
			// The User or GlobalAndGroup object file is read as a PreferenceClassCache.
			return ExecuteDedicatedThreadOperation(() => { 
				return this.fileManager.LoadFile<PreferenceClassCache>(cacheType); 
			});
		}

		private string SynchronizePreferenceObjectsWithServerAndUpdateFiles(string lastTimeStamp)
		{
			return ExecuteDedicatedThreadOperation(() =>
			{
				// Starts as the given timestamp so that every failure path returns it unchanged.
				string newTimeStamp = lastTimeStamp;
				PreferenceClassCacheDiff modifiedCache = this.fileManager.LoadFile<PreferenceClassCacheDiff>(PreferenceObjectCacheType.Modified);
				PreferenceObjectSynchronizationDiff psd = null;
				bool success = true;

				try
				{
					PreferenceObjectDiff prefDiff = PreferenceUtilities.PreferenceClassCacheDiffToPreferenceObjectDiff(modifiedCache, new PreferenceClassCacheDiff(), lastTimeStamp);
					psd = PreferenceUtilities.PreferenceObjectDiffToPreferenceObjectSynchronizationDiff(
							this.serverService.SynchronizePreferenceObjects(prefDiff), this.persistenceManager);
					newTimeStamp = psd.TimeStamp;
				}
				catch (PreferenceServiceException e)
				{
					// Faults other than these two mark the exchange as failed and leave every file
					// as it was.
					if (e.FaultCode != "Server.PreferenceService.PreferenceStorageError" &&
						e.FaultCode != "Server.PreferenceService.PreferenceObjectIllegalAccessError")
					{
						success = false;
					}
					else
					{
						// Write the content of the modified file to the server.
						if (Log.IsErrorEnabled)
						{
							Log.Error("Unable to synchronize all preference objects with server. One and one synchronization will be performed.", e);
						}
						this.SavePreferenceObjectsToServerOneByOne(PreferenceUtilities.PreferenceClassCacheDiffToPreferencObjectEntryArray(modifiedCache));
						// The in-memory copy is cleared along with the file, since its entries
						// were just sent individually.
						modifiedCache.Clear();
						this.ClearPreferenceObjectCacheFile(PreferenceObjectCacheType.Modified);
						try
						{
							PreferenceObjectDiff prefDiff = PreferenceUtilities.PreferenceClassCacheDiffToPreferenceObjectDiff(
													new PreferenceClassCacheDiff(), new PreferenceClassCacheDiff(), lastTimeStamp);
							psd = PreferenceUtilities.PreferenceObjectDiffToPreferenceObjectSynchronizationDiff(
									this.serverService.SynchronizePreferenceObjects(prefDiff), this.persistenceManager);
							newTimeStamp = psd.TimeStamp;
						}
						catch (PreferenceServiceException e2)
						{
							if (Log.IsErrorEnabled)
							{
								Log.Error("One and one synchronization of preference objects with server has been performed, but synchronization with empty local diff failed.", e2);
							}
							success = false;
						}
					}
				}

				// Files are updated only after a successful exchange; a full answer empties both
				// object files before the merges.
				if (success && psd != null)
				{
					if (psd.SynchronizationExtent == SynchronizationExtent.Full)
					{
						this.fileManager.SaveFile(new PreferenceClassCache(), PreferenceObjectCacheType.GlobalAndGroup);
						this.fileManager.SaveFile(new PreferenceClassCache(), PreferenceObjectCacheType.User);
					}
					// Apply the diffs to the global and user cache respectively
					this.MergeAndWritePreferenceObjectFile(psd.UserDiff, PreferenceObjectCacheType.User);
					this.MergeAndWritePreferenceObjectFile(psd.GlobalAndGroupDiff, PreferenceObjectCacheType.GlobalAndGroup);

					// Clear the modified file. Everything stored in the file is now on the server.
					this.ClearPreferenceObjectCacheFile(PreferenceObjectCacheType.Modified);

					// Populate the default objects
					PreferenceClassCache globalAndGroupCache = this.fileManager.LoadFile<PreferenceClassCache>(PreferenceObjectCacheType.GlobalAndGroup);
					IList<string> allClasses = globalAndGroupCache.GetAllClasses();

					// For each class in the group file the server's default object is fetched and
					// marked; a null key or a fault is logged and that class is skipped.
					foreach (string className in allClasses)
					{
						try
						{
							PreferenceObjectKey key = this.serverService.GetDefaultPreferenceObject(className);
							if (key == null)
							{
								if (Log.IsErrorEnabled)
								{
									Log.Error(Localization.FormatInvariant("Object key for default object for class {0} is null.", className));
								}
							}
							else
							{
								globalAndGroupCache.SetAsDefault(new PreferenceObjectIdentifier(key.className, key.name));
							}
						}
						catch (PreferenceServiceException e)
						{
							if (Log.IsErrorEnabled)
							{
								Log.Error(Localization.FormatInvariant("Unable to fetch default object for class {0}.", className), e);
							}
						}
					}

					// The defaults are set on the loaded cache object, so it is saved again to
					// keep them.
					this.fileManager.SaveFile(globalAndGroupCache, PreferenceObjectCacheType.GlobalAndGroup);
				}

				return newTimeStamp;
			});
		}

		private void ClearPreferenceObjectCacheFile(PreferenceObjectCacheType cacheType)
		{
			ExecuteDedicatedThreadOperation(() =>
			{
				// The Modified file is stored as a PreferenceClassCacheDiff and the others as
				// PreferenceClassCache, matching the types used when loading them.
				if (cacheType == PreferenceObjectCacheType.Modified)
				{
					PreferenceClassCacheDiff cache = new PreferenceClassCacheDiff();
					this.fileManager.SaveFile(cache, PreferenceObjectCacheType.Modified);
				}
				else
				{
					PreferenceClassCache cache = new PreferenceClassCache();
					this.fileManager.SaveFile(cache, cacheType);
				}
			});
		}

		private void SavePreferenceObjectsToServerOneByOne(PreferenceObjectEntry[] objectEntries)
		{
			ExecuteDedicatedThreadOperation(() =>
			{
				foreach (PreferenceObjectEntry pref in objectEntries)
				{
					// Each entry is sent in its own call; failures are logged and skipped, and the
					// callers clear the Modified file afterwards.
					PreferenceObjectEntry[] onePrefObjEntry = { pref };
					try
					{
						this.serverService.SetPreferenceObjects(onePrefObjEntry);
					}
					catch (PreferenceServiceException e)
					{
						if (Log.IsErrorEnabled)
						{
							string preferenceInformation = Localization.FormatInvariant(
								"Unable to set preference object (class={0}, name={1}) to server. The preference object will be discarded on client.",
								pref.preferenceObjectKey.className,
								pref.preferenceObjectKey.name);
							Log.Error(preferenceInformation, e);
						}
					}
				}
			});
		}

		private void MergeAndWritePreferenceObjectFile(PreferenceClassCacheDiff diff, PreferenceObjectCacheType cacheType)
		{
			ExecuteDedicatedThreadOperation(() =>
			{
				// The file is loaded, updated with the diff and saved back in one operation.
				PreferenceClassCache cache = this.fileManager.LoadFile<PreferenceClassCache>(cacheType);

				PreferenceUtilities.UpdatePreferenceClassCacheWithDiff(diff, cache);

				this.fileManager.SaveFile(cache, cacheType);
			});
		}

		private PreferenceClassCacheDiff AddAndWritePrefrenceObjectsToModifiedFile(PreferenceClassCacheDiff diff)
		{
			return ExecuteDedicatedThreadOperation(() =>
			{
				PreferenceClassCacheDiff cache = this.fileManager.LoadFile<PreferenceClassCacheDiff>(PreferenceObjectCacheType.Modified);
				// Each entry of each class is added to the Modified file together with that
				// class's argumentType; the whole merged file is returned for sending.
				for (int i = 0; i < diff.Items.classes.Count; i++)
				{
					for (int j = 0; j < diff.Items.classes[i].entries.Count; j++)
					{
						cache.Add(diff.Items.classes[i].entries[j], diff.Items.classes[i].argumentType);
					}
				}
				this.fileManager.SaveFile(cache, PreferenceObjectCacheType.Modified);

				return cache;
			});
		}

		private T GetPreferenceHelper<T>() where T : PreferenceBase
		{
			PreferenceBase preference;
			// Called inside the operation from GetPreference<T>; the lookup uses the exact type T.
			if (!this.type2PreferenceMap.TryGetValue(typeof(T), out preference))
			{
				throw new InvalidOperationException(
					Localization.Format("The preference of type {0} cannot be found.", typeof(T)));
			}

			// A failed cast throws with the same message as a missing registration.
			T typedPreference = preference as T;
			if (typedPreference == null)
			{
				throw new InvalidOperationException(
					Localization.Format("The preference of type {0} cannot be found.", typeof(T)));
			}

			return typedPreference;
		}
	}
}
