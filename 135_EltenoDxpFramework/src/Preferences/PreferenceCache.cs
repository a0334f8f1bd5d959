using System;
using System.Runtime.Serialization;
using System.Collections;
using System.Collections.Generic;
using Elteno.Dxp.Framework.Persistence;
using log4net;
using Elteno.Dxp.Framework.ApplicationModel;

namespace Elteno.Dxp.Framework.Preferences
{
	/// <summary>
	/// A cache of preferences.
	/// </summary>
	[Serializable]
	[PersistenceVersion(30, 0)]
	sealed internal class PreferenceCache : ISerializable, IEnumerable
	{
		/// <summary>
		/// Two levels: categorization, then preference name to value. A categorization is removed
		/// once its inner dictionary becomes empty.
		/// </summary>
		private readonly Dictionary<PreferenceCategorization, Dictionary<string, PreferenceValue>> cat2PreferenceMap;

		/// <summary>
		/// Initializes a new instance of the <see cref="PreferenceCache"/> class.
		/// </summary>
		public PreferenceCache()
		{
			cat2PreferenceMap = new Dictionary<PreferenceCategorization, Dictionary<string, PreferenceValue>>();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PreferenceCache"/> class.
		/// </summary>
		PreferenceCache(SerializationInfo info, StreamingContext context)
		{
			Type dictType = typeof(Dictionary<PreferenceCategorization, Dictionary<string, PreferenceValue>>);
			// Either key spelling may be present in stored data; the first match wins. If neither
			// exists the map stays null and later calls will throw.
			string[] map = { "cat2PreferenceMap", "cat2preferenceMap" };
			foreach (string t in map)
			{
				if (info.ContainsEntry(t, dictType))
				{
					cat2PreferenceMap = info.GetValue<Dictionary<PreferenceCategorization, Dictionary<string, PreferenceValue>>>(t);
					return;
				}
			}
		}

		/// <summary>
		/// Removes the specified preference from the cache.
		/// </summary>
		/// <param name="cat">The categorization.</param>
		/// <param name="preferenceName">Name of the preference.</param>
		internal bool Remove(PreferenceCategorization cat, string preferenceName)
		{
			if (cat2PreferenceMap.ContainsKey(cat))
			{
				bool result = cat2PreferenceMap[cat].Remove(preferenceName);
				// Drops the now-empty categorization so Exists and enumeration never see an empty
				// group.
				if (cat2PreferenceMap[cat].Count == 0)
				{
					cat2PreferenceMap.Remove(cat);
				}
				return result;
			}
			return false;
		}

		/// <summary>
		/// Removes categorizations that lack a category or a sub category.
		/// This is done to cleanup the preference file after an upgrade.
		/// </summary>
		/// <returns>True if the cache is empty or at least one categorization was removed.</returns>
		internal bool Cleanup()
		{
			// An empty cache reports true, matching the documented return value, even though
			// nothing was removed.
			if (cat2PreferenceMap.Count == 0)
			{
				return true;
			}

			// Keys are collected first because removing from a Dictionary while enumerating it
			// throws.
			List<PreferenceCategorization> catsToRemove = new List<PreferenceCategorization>();
			foreach (KeyValuePair<PreferenceCategorization, Dictionary<string, PreferenceValue>> cat2PreferenceMapEntry in cat2PreferenceMap)
			{
				// Such keys can only come from deserialization, since the PreferenceCategorization
				// constructor rejects null or empty parts.
				if (string.IsNullOrEmpty(cat2PreferenceMapEntry.Key.Category) || string.IsNullOrEmpty(cat2PreferenceMapEntry.Key.SubCategory))
				{
					catsToRemove.Add(cat2PreferenceMapEntry.Key);
				}
			}

			foreach (PreferenceCategorization cat in catsToRemove)
			{
				cat2PreferenceMap.Remove(cat);
			}

			return catsToRemove.Count > 0;
		}

		/// <summary>
		/// Checks if the category is already present in the cache.
		/// </summary>
		/// <param name="categorization">The categorization.</param>
		/// <param name="preferenceName">Name of the preference.</param>
		/// <param name="value">The value.</param>
		/// <returns>True if the preference and value is already present in the cache. False if the value needs to be updated or is not present.</returns>
		internal bool Exists(PreferenceCategorization categorization, string preferenceName, PreferenceValue value)
		{
			// A match needs a stored entry that has a value and equal serialized value and
			// version; a stored entry without a value never counts as existing.
			return cat2PreferenceMap.ContainsKey(categorization)
				   && cat2PreferenceMap[categorization].ContainsKey(preferenceName)
				   && cat2PreferenceMap[categorization].TryGetValue(preferenceName, out PreferenceValue tmPrefVal)
				   && tmPrefVal.HasValue
				   && (Equals(tmPrefVal.SerializedValue, value.SerializedValue)
					   && (Equals(tmPrefVal.Version, value.Version))
				);
		}

		/// <summary>
		/// Checks if the category is already present in the cache.
		/// </summary>
		/// <param name="categorization">The categorization.</param>
		/// <param name="preferenceName">Name of the preference.</param>
		/// <param name="version">The version.</param>
		/// <returns>True if the preference and value is already present in the cache. False if the value needs to be updated or is not present.</returns>
		internal bool Exists(PreferenceCategorization categorization, string preferenceName, string version)
		{
			return cat2PreferenceMap.ContainsKey(categorization)
				   && cat2PreferenceMap[categorization].ContainsKey(preferenceName)
				   && cat2PreferenceMap[categorization].TryGetValue(preferenceName, out PreferenceValue tmPrefVal)
				   && tmPrefVal.HasValue
				   && Equals(tmPrefVal.Version, version);
		}

		/// <summary>
		/// Checks if the category is already present in the cache.
		/// </summary>
		/// <param name="categorization">The categorization.</param>
		/// <param name="preferenceName">Name of the preference.</param>
		/// <returns>True if the preference is already present in the cache. False if the value needs to be updated or is not present.</returns>
		internal bool Exists(PreferenceCategorization categorization, string preferenceName)
		{
			if (cat2PreferenceMap.ContainsKey(categorization) && cat2PreferenceMap[categorization].ContainsKey(preferenceName))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Gets a preference value out of the cache.
		/// </summary>
		/// <param name="categorization">The categorization.</param>
		/// <param name="preferenceName">Name of the preference.</param>
		/// <returns>An instance of a preference value if specified preference value actually exist.</returns>
		internal PreferenceValue GetValue(PreferenceCategorization categorization, string preferenceName)
		{
			if (Exists(categorization, preferenceName) == false)
			{
				return null;
			}

			return cat2PreferenceMap[categorization].TryGetValue(preferenceName, out PreferenceValue tmPrefVal) ? tmPrefVal : null;
		}

		/// <summary>
		/// Gets the preferences by the specified categorization.
		/// </summary>
		/// <param name="categorization">The categorization.</param>
		/// <returns><para>A dictionary of preference names and PreferenceValue matching the specified categorization. </para>
		/// <para>If the specified preference + category does not exist, an empty Dictionary is returned.</para></returns>
		internal Dictionary<string, PreferenceValue> GetPreferences(PreferenceCategorization categorization)
		{
			// A missing categorization returns a new, unlinked empty dictionary, so adding to it
			// does not change the cache; an existing one is returned live.
			return cat2PreferenceMap.ContainsKey(categorization) ? cat2PreferenceMap[categorization] : new Dictionary<string, PreferenceValue>(new Dictionary<string, PreferenceValue>());
		}

		/// <summary>
		/// Adds the specified preference and value to the cache.
		/// </summary>
		/// <param name="categorization">The categorization.</param>
		/// <param name="preferenceName">Name of the preference.</param>
		/// <param name="value">The value.</param>
		internal void Add(PreferenceCategorization categorization, string preferenceName, PreferenceValue value)
		{
			if (!cat2PreferenceMap.TryGetValue(categorization, out Dictionary<string, PreferenceValue> preferences))
			{
				preferences = new Dictionary<string, PreferenceValue>();
				cat2PreferenceMap[categorization] = preferences;
			}

			// if this preference is already in the cache, only replace this preference if the version of the
			// preference is higher, otherwise keep the existing preference around
			if (preferences.TryGetValue(preferenceName, out PreferenceValue existingValue))
			{
				bool shouldReplaceExistingPreference = false;

				// Replacement only when the new version is strictly greater, e.g. "1.2" replaces
				// "1.1", but "1.2" does not replace "1.2" and "1.10" does replace "1.9" because
				// parts compare as numbers.
				try
				{
					Version currentVersion = new Version(existingValue.Version);
					shouldReplaceExistingPreference = new Version(value.Version) > currentVersion;
				}
				catch (ArgumentException)
				{
					// Eat exception (such as version being null or empty string) and leave shouldReplaceExistingPreference as false.
				}
				catch (FormatException)
				{
					// Eat exception (such as version being null or empty string) and leave shouldReplaceExistingPreference as false.
				}

				if (shouldReplaceExistingPreference)
				{
					Log.InfoFormat("The preference '{0}' has already been added in version {1}. Replacing with version {2} of the preference value.", preferenceName, existingValue.Version, value.Version);
					preferences[preferenceName] = value;
				}
				else
				{
					Log.InfoFormat("The preference '{0}' has already been added in version {1}. Disregarding version {2} of the preference value.", preferenceName, existingValue.Version, value.Version);
				}
			}
			else
			{
				preferences.Add(preferenceName, value);
			}
		}

		/// <summary>
		/// Removes the existing preference if there is one and adds the specified preference and value to the cache.
		/// </summary>
		/// <param name="categorization">The categorization.</param>
		/// <param name="preferenceName">Name of the preference.</param>
		/// <param name="value">The value.</param>
		/// <param name="removeIfNoValue">If true, removes the preference if value does not contain a value, if false, adds it even if value is null</param>
		internal void AddReplace(PreferenceCategorization categorization, string preferenceName, PreferenceValue value, bool removeIfNoValue)
		{
			// Removing first makes the new value win regardless of version, which Add alone would
			// not allow.
			Remove(categorization, preferenceName);
			if (removeIfNoValue)
			{
				// With removeIfNoValue, a value lacking content acts as a delete.
				if (value.HasValue)
				{
					Add(categorization, preferenceName, value);
				}
			}
			else
			{
				Add(categorization, preferenceName, value);
			}
		}

		/// <summary>
		/// Adds the specified cached preferences to the cache.
		/// </summary>
		/// <param name="cache">The cache.</param>
		internal void Add(PreferenceCache cache)
		{
			// Merges by version rules per entry; existing entries with equal or higher versions
			// are kept.
			foreach (KeyValuePair<PreferenceCategorization, Dictionary<string, PreferenceValue>> c2pm in cache)
			{
				foreach (KeyValuePair<string, PreferenceValue> p2v in c2pm.Value)
				{
					Add(c2pm.Key, p2v.Key, p2v.Value);
				}
			}
		}

		/// <summary>
		/// Removes the existing preferences if any and adds the specified cached preferences to the cache.
		/// </summary>
		/// <param name="cache">The cache.</param>
		/// <param name="removeIfNoValue">If true, removes preferences if values do not contain a value, if false, adds them even if a value isn't present.</param>
		internal void AddReplace(PreferenceCache cache, bool removeIfNoValue)
		{
			foreach (KeyValuePair<PreferenceCategorization, Dictionary<string, PreferenceValue>> c2pm in cache)
			{
				foreach (KeyValuePair<string, PreferenceValue> p2v in c2pm.Value)
				{
					AddReplace(c2pm.Key, p2v.Key, p2v.Value, removeIfNoValue);
				}
			}
		}

		#region IEnumerable Members

		/// <summary>
		/// Yields KeyValuePair entries of categorization to inner dictionary, which the merge
		/// methods rely on.
		/// </summary>
		public IEnumerator GetEnumerator() => cat2PreferenceMap.GetEnumerator();

		#endregion

		#region ISerializable Members

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("cat2PreferenceMap", cat2PreferenceMap);
		}

		#endregion

		private static readonly ILog Log = LogManager.GetLogger(typeof(PreferenceCache));

	}
}
