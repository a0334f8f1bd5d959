/*
 * Converts preferences between the client's property objects and caches and the SOAP service's
 * wire types, in both directions. Every keyed preference is sent as a PreferenceKey whose typeName
 * packs the version and sub category as "version###subCategory". The builders here write that
 * form, and GetVersionFromPreference and GetSubCategoryFromPreference split it again when a server
 * array is turned back into a PreferenceCache. Plain values and preference objects both cross the
 * wire as base64 text produced by PersistenceManager serialization. The Try methods trace the
 * failures they catch and report them as false, while other exceptions propagate.
 * Preference-object diffs from the server become PreferenceClassCacheDiff instances, which
 * UpdatePreferenceClassCacheWithDiff merges into a PreferenceClassCache in place.
 */
using Elteno.Dxp.Internal.Diagnostics;
using log4net;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Services.ZalviniaSoapServices;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Framework.Preferences
{
	internal class PreferenceUtilities
	{
        /// <summary>
        /// Joins version and sub category inside PreferenceKey.typeName; for example, version "2"
        /// and sub category "Layout" become "2###Layout". The split methods below search for the
        /// first occurrence, so a version containing "###" would not round-trip.
        /// </summary>
        const string versionValueSeparator = "###";
        /// <summary>
        /// Used only by the Try methods to trace or report conversion failures.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(PreferenceUtilities));

        /// <summary>
        /// Emits one Preference per dirty property, in AllProperties order, and skips clean
        /// properties entirely. Administration mode sends the group value and user mode sends the
        /// user value. A value that fails to serialize becomes a null value instead of aborting the
        /// batch, so the result always has one entry per dirty property.
        /// </summary>
        internal static IList<Preference> GetDirtyPropertiesAsPreferences(PreferenceBase prefBase, PreferencePropertyUsingMode usingMode)
        {
           List<Preference> preferencedirty = new List<Preference>();

            foreach (PreferencePropertyBase prefProp in prefBase.AllProperties)
            {
                if (prefProp.Dirty)
                {
                    Preference pref = new Preference();
                    PreferenceKey key = new PreferenceKey();

                    key.categoryName = prefBase.Category;
                    // Same key layout as every other builder in this class; the server side and
                    // PreferenceArrayToPreferenceCache rely on it to recover version and sub
                    // category.
                    key.typeName = prefProp.Version + versionValueSeparator + prefBase.SubCategory;
                    key.name = prefProp.Name;

                    pref.key = key;
                    // The entry is added before its value is computed, so the continue below still
                    // leaves a null-valued entry in the list.
                    preferencedirty.Add(pref);

                    object value;
                    // When using Administration mode for serializing dirty preferences we need to highlight to the server if we want to remove a group property. 
                    // This is done by sending null as value instead of the current group value which needs to be removed.
                     if (usingMode == PreferencePropertyUsingMode.Administration) 
                    {
                        // A UserOnly property is emitted with a null value, and the serialization
                        // step below is skipped.
                        if (prefProp.Usage == PreferenceUsage.UserOnly)
                        {
                            pref.value = null;
                            continue;
                        }
                        value = prefProp.GroupValue;
                    }
                    else
                    {
                        value = prefProp.UserValue;
                    }
                  

                    // SerializeAndConvertToBase64String returns null for a null value, so an unset
                    // user or group value also goes out as null.
                    try
                    {
                        pref.value = PreferenceUtilities.SerializeAndConvertToBase64String(value);
                    }
                    catch (SerializationException)
                    {
                        pref.value = null;
                    }
                    catch (ArgumentNullException)
                    {
                        pref.value = null;
                    }
                }
            }
            return preferencedirty;
        }


        /// <summary>
        /// Builds keys for every property, dirty or not, in the same typeName format, so the server
        /// can be asked for the whole set of values of a PreferenceBase.
        /// </summary>
        internal static IList<PreferenceKey> PreferenceBaseToPreferenceKeyList(PreferenceBase prefBase)
        {
            List<PreferenceKey> keys = new List<PreferenceKey>();

            foreach (PreferencePropertyBase prefProp in prefBase.AllProperties)
            {
                PreferenceKey key = new PreferenceKey();

                key.categoryName = prefBase.Category;
                key.typeName = prefProp.Version + versionValueSeparator + prefBase.SubCategory;
                key.name = prefProp.Name;
                keys.Add(key);
            }
            return keys;
        }

        /// <summary>
        /// Flattens a PreferenceCache (categorization, then name, then value) into a diff holding
        /// only user preferences plus the given timestamp. groupPreferences is left unset.
        /// </summary>
        internal static PreferenceDiff CacheToPreferenceDiff(PreferenceCache userCache, string timeStamp)
        {
            List<Preference> userPref = new List<Preference>();

            foreach (KeyValuePair<PreferenceCategorization, Dictionary<string, PreferenceValue>> timedEntry in userCache)
            {
                foreach (KeyValuePair<string, PreferenceValue> entry in timedEntry.Value)
                {
                    Preference pref = new Preference();
                    PreferenceKey key = new PreferenceKey();

                    key.categoryName = timedEntry.Key.Category;
                    // The version is stored per value while the sub category is stored per
                    // categorization, and both are merged back into one typeName here.
                    key.typeName = entry.Value.Version + versionValueSeparator + timedEntry.Key.SubCategory;
                    key.name = entry.Key;

                    pref.key = key;
                    // HasValue is false for null or empty serialized text, so both go to the
                    // server as null.
                    if (!entry.Value.HasValue)
                    {
                        pref.value = null;
                    }
                    else
                    {
                        pref.value = entry.Value.SerializedValue;
                    }
                    

                    userPref.Add(pref);
                }
            }

            return new PreferenceDiff()
            {
                userPreferences = userPref.ToArray(),
                timestamp = timeStamp
            };
        }

        /// <summary>
        /// Performs the same flattening as CacheToPreferenceDiff but returns the bare array; a
        /// change to the key format must be made in both.
        /// </summary>
        internal static Preference[] CacheToPreferenceArray(PreferenceCache userCache)
        {
            List<Preference> userPref = new List<Preference>();

            foreach (KeyValuePair<PreferenceCategorization, Dictionary<string, PreferenceValue>> timedEntry in userCache)
            {
                foreach (KeyValuePair<string, PreferenceValue> entry in timedEntry.Value)
                {
                    Preference pref = new Preference();
                    PreferenceKey key = new PreferenceKey();

                    key.categoryName = timedEntry.Key.Category;
                    key.typeName = entry.Value.Version + versionValueSeparator + timedEntry.Key.SubCategory;
                    key.name = entry.Key;

                    pref.key = key;
                    if (!entry.Value.HasValue)
                    {
                        pref.value = null;
                    }
                    else
                    {
                        pref.value = entry.Value.SerializedValue;
                    }


                    userPref.Add(pref);
                }
            }
            return userPref.ToArray();
        }

        /// <summary>
        /// Returns the text before the first separator, or an empty string when there is none.
        /// "3###Layout" gives "3"; "Layout" gives "".
        /// </summary>
        internal static string GetVersionFromPreference(Preference preference)
        {
            string version = string.Empty;
            int versionSeparatorIndex = preference.key.typeName.IndexOf(PreferenceUtilities.versionValueSeparator, StringComparison.OrdinalIgnoreCase);

            if (versionSeparatorIndex > -1)
            {
                version = (string)preference.key.typeName.Substring(0, versionSeparatorIndex);
            }

            return version;
        }

        /// <summary>
        /// Returns the text after the first separator, or the whole typeName when there is none.
        /// "3###Layout" gives "Layout"; "Layout" stays "Layout".
        /// </summary>
        internal static string GetSubCategoryFromPreference(Preference preference)
        {
            // If there is no sub category and the typename contains the versionValueSeparator - fetching the substring 
            // following the versionValueSeparator will cause an ArgumentOutOfRange exception
            // If there is no sub category and a version - the type name will be the version, and not the sub category

            string subCategory =  preference.key.typeName;
            int versionSeparatorIndex = preference.key.typeName.IndexOf(PreferenceUtilities.versionValueSeparator, StringComparison.OrdinalIgnoreCase);

            if (versionSeparatorIndex > -1)
            {
                subCategory = (string)preference.key.typeName.Substring(versionSeparatorIndex + PreferenceUtilities.versionValueSeparator.Length);
            }

            return subCategory;
        }

	    /// <summary>
	    /// Inverse of the cache flattening: each server preference is filed under (categoryName,
	    /// sub category) by name, with its version. Null or empty values produce a PreferenceValue
	    /// whose HasValue is false. A null array throws when its Length is read.
	    /// </summary>
	    internal static PreferenceCache PreferenceArrayToPreferenceCache(Preference[] preferences)
        {
            PreferenceCache cache = new PreferenceCache();
            for(int i = 0; i < preferences.Length; i++)
            {
                Preference pref = preferences[i];

                string version = PreferenceUtilities.GetVersionFromPreference(pref);
                string subCategory = PreferenceUtilities.GetSubCategoryFromPreference(pref);


                PreferenceCategorization category = new PreferenceCategorization(pref.key.categoryName, subCategory);
                cache.Add(category, pref.key.name, new PreferenceValue(pref.value, version));
            }
            return cache;
        }

        /// <summary>
        /// Turns a server diff into separate user and group caches. The extent is Full only when
        /// the server sets fullSynchronization and Partial otherwise; the timestamp is passed
        /// through unchanged.
        /// </summary>
        internal static PreferenceSynchronizationDiff PreferenceDiffToSynchronizationDiff(PreferenceDiff serverDiff)
        {
            SynchronizationExtent extent = SynchronizationExtent.Partial;
            string timestamp = serverDiff.timestamp;

            PreferenceCache userPrefs = PreferenceUtilities.PreferenceArrayToPreferenceCache(serverDiff.userPreferences);
            PreferenceCache groupPrefs = PreferenceUtilities.PreferenceArrayToPreferenceCache(serverDiff.groupPreferences);

            if (serverDiff.fullSynchronization)
            {
                extent = SynchronizationExtent.Full;
            }

            return new PreferenceSynchronizationDiff(userPrefs, groupPrefs, extent, timestamp);
        }

        /// <summary>
        /// Walks classes in order and then their entries in order, converting each cache entry into
        /// a server entry with a base64 value.
        /// </summary>
        internal static PreferenceObjectEntry[] PreferenceClassCacheDiffToPreferencObjectEntryArray(PreferenceClassCacheDiff diff)
        {
            List<PreferenceObjectEntry> entries = new List<PreferenceObjectEntry>();

            for (int i = 0; i < diff.Items.classes.Count; i++)
            {
                for (int j = 0; j < diff.Items.classes[i].entries.Count; j++)
                {
                    entries.Add(ConvertToServerPreferenceObject(diff.Items.classes[i].entries[j]));
                }
            }

            return entries.ToArray();
        }

        /// <summary>
        /// Object-level counterpart of PreferenceDiffToSynchronizationDiff; persistenceManager is
        /// used to deserialize every user and group entry value.
        /// </summary>
        internal static PreferenceObjectSynchronizationDiff PreferenceObjectDiffToPreferenceObjectSynchronizationDiff(Elteno.Dxp.Services.ZalviniaSoapServices.PreferenceObjectDiff serverDiff, Elteno.Dxp.Framework.Persistence.PersistenceManager persistenceManager)
        {
            SynchronizationExtent extent = SynchronizationExtent.Partial;
            string timestamp = serverDiff.timestamp;

            PreferenceClassCacheDiff userDiff = PreferenceObjectEntryArrayToPreferenceClassCacheDiff(serverDiff.userPreferenceObjects, persistenceManager);
            PreferenceClassCacheDiff groupDiff = PreferenceObjectEntryArrayToPreferenceClassCacheDiff(serverDiff.groupPreferenceObjects, persistenceManager);

            if (serverDiff.fullSynchronization)
            {
                extent = SynchronizationExtent.Full;
            }

            return new PreferenceObjectSynchronizationDiff(userDiff, groupDiff, extent, timestamp);
        }


        /// <summary>
        /// Each entry's type is taken from its deserialized runtime value. A null value arises both
        /// from an empty server value and from one that could not be deserialized; either way the
        /// entry is added with a null type. UpdatePreferenceClassCacheWithDiff treats a null value
        /// as a removal.
        /// </summary>
        internal static PreferenceClassCacheDiff PreferenceObjectEntryArrayToPreferenceClassCacheDiff(PreferenceObjectEntry[] entries, Elteno.Dxp.Framework.Persistence.PersistenceManager persistenceManager)
        {
            PreferenceClassCacheDiff diff = new PreferenceClassCacheDiff();

            for (int i = 0; i < entries.Length; i++)
            {
                PreferenceClassCacheEntry entry = ConvertToPreferenceClassCacheEntry(entries[i], persistenceManager);
                Type valueType = null;

                if (entry.value != null)
                {
                    valueType = entry.value.GetType();
                }

                diff.Add(entry, valueType);
                
            }

            return diff;
        }

        /// <summary>
        /// Converts userDiff and groupDiff to a server diff
        /// </summary>
        /// <param name="userDiff"></param>
        /// <param name="groupDiff"></param>
        /// <returns></returns>
        internal static PreferenceObjectDiff PreferenceClassCacheDiffToPreferenceObjectDiff(PreferenceClassCacheDiff userDiff, PreferenceClassCacheDiff groupDiff, string timeStamp)
        {
            // User and group lists are built the same way as in
            // PreferenceClassCacheDiffToPreferencObjectEntryArray: classes in order, entries in
            // order.
            List<PreferenceObjectEntry> userEntries = new List<PreferenceObjectEntry>();

            for (int i = 0; i < userDiff.Items.classes.Count; i++)
            {
                for (int j = 0; j < userDiff.Items.classes[i].entries.Count; j++)
                {
                    userEntries.Add(ConvertToServerPreferenceObject(userDiff.Items.classes[i].entries[j]));
                }
            }

            List<PreferenceObjectEntry> groupEntries = new List<PreferenceObjectEntry>();

            for (int i = 0; i < groupDiff.Items.classes.Count; i++)
            {
                for (int j = 0; j < groupDiff.Items.classes[i].entries.Count; j++)
                {
                    groupEntries.Add(ConvertToServerPreferenceObject(groupDiff.Items.classes[i].entries[j]));
                }
            }

            // groupPreferenceObjects is always set here, even when empty, unlike the keyed
            // CacheToPreferenceDiff.
            return new PreferenceObjectDiff()
            {
                userPreferenceObjects = userEntries.ToArray(),
                groupPreferenceObjects = groupEntries.ToArray(),
                timestamp = timeStamp
            };
        }

        /// <summary>
        /// Merges a diff into the cache in place. A null entry value removes any cached entry with
        /// that id and drops its class once it becomes empty. A non-null value replaces an existing
        /// entry or adds it, creating a class from the diff class's name and argument type when the
        /// cache has none. After each diff class is processed, the cached default for that class
        /// name is cleared.
        /// </summary>
        internal static void UpdatePreferenceClassCacheWithDiff(PreferenceClassCacheDiff diff, PreferenceClassCache cache)
        {
            for (int i = 0; i < diff.Items.classes.Count; i++)
            {
                for (int j = 0; j < diff.Items.classes[i].entries.Count; j++)
                {
                    PreferenceClassCacheEntry entry = diff.Items.classes[i].entries[j];
                    // The class is found by the entry's object id rather than by the diff class
                    // name; the code treats null as the class being absent.
                    PreferenceClassCacheClass classCache = cache.GetClassFromObjectId(entry.id);

                    // The serialized object is null and the class already exists in the cache
                    // Remove the entry from the class, or remove the class entirely if it's empty after removing the entry
                    if (entry.value == null)
                    {
                        if (classCache != null)
                        {
                            classCache.entries.Remove(cache.GetEntryFromObjectId(entry.id));

                            if (classCache.entries.Count == 0)
                            {
                                // Removing the emptied class keeps the cache free of classes with
                                // no entries.
                                cache.classes.Remove(classCache);
                            }
                        }
                    }
                    else
                    {
                        // The cache contains the class of the entry,  remove the item (if it's contained) and add the new entry
                        if (classCache != null)
                        {
                            // The old entry is removed and the diff's entry object is inserted, so
                            // the cache then holds the diff's instance and not an updated copy.
                            classCache.entries.Remove(cache.GetEntryFromObjectId(entry.id));
                            classCache.entries.Add(entry);
                        }
                        else
                        {
                            // The entry does not exist in the cache, create a new

                            PreferenceClassCacheClass newClass = new PreferenceClassCacheClass(diff.Items.classes[i].name, diff.Items.classes[i].argumentType);
                            // This is the same object as entry, added under a class created from
                            // the diff class's metadata.
                            newClass.entries.Add(diff.Items.classes[i].entries[j]);
                            
                            cache.classes.Add(newClass);
                        }
                    }
                }

                // Clear the default value for the class, if the diff entries contained a default value for this class, it will be overwritten by new cache immidiately after this method completes.
                cache.ClearDefault(diff.Items.classes[i].name);
            }
        }

        /// <summary>
        /// Copies the default flag and splits the object id into className and name for the server
        /// key. The value is serialized to base64.
        /// </summary>
        private static PreferenceObjectEntry ConvertToServerPreferenceObject(PreferenceClassCacheEntry entry)
        {
            PreferenceObjectEntry returnEntry = new PreferenceObjectEntry() { @default = entry.isDefault };

            PreferenceObjectKey key = new PreferenceObjectKey();
            key.className = entry.id.ClassName;
            key.name = entry.id.Name;
            returnEntry.preferenceObjectKey = key;


            string serializedValue = returnEntry.value;

            // The success flag is ignored. On failure the out value is null, so the entry is sent
            // with a null value.
            TrySerializeBase64(entry.value, out serializedValue);
            returnEntry.value = serializedValue;

            return returnEntry;
        }

        /// <summary>
        /// Entries arriving from the server are always marked as not default. Their value stays
        /// null when the text is empty or fails to deserialize.
        /// </summary>
        private static PreferenceClassCacheEntry ConvertToPreferenceClassCacheEntry(PreferenceObjectEntry entry, PersistenceManager persistenceManager)
        {
            object val = null;
            PreferenceUtilities.TryDeserializeBase64(persistenceManager, entry.value, out val);

            return new PreferenceClassCacheEntry(new PreferenceObjectIdentifier(entry.preferenceObjectKey.className, entry.preferenceObjectKey.name),
                val, false);
        }

        /// <summary>
        /// Returns null for null input. Otherwise the object graph is written by PersistenceManager
        /// into a chunked in-memory stream and returned as base64. Exceptions are not caught here;
        /// callers handle them.
        /// </summary>
        internal static string SerializeAndConvertToBase64String(object obj)
        {
            if (obj == null)
            {
                return null;
            }

            using (ChunkedMemoryStream stream = new ChunkedMemoryStream())
            {
                PersistenceManager.SerializeForPersistence(stream, obj, null, null, null, null, null);
                return stream.AsBase64String();
            }
        }

        /// <summary>
        /// Success means only that no exception escaped, so a null value gives true with a null
        /// result. ArgumentException and SerializationException are traced and give false. Any
        /// other exception is rethrown unless ExceptionHelper.IsOfType matches
        /// SerializationException, in which case it is traced as well.
        /// </summary>
        internal static bool TrySerializeBase64(object value, out string serializedValue)
        {
            bool success = false;
            serializedValue = null;

            try
            {
                serializedValue = PreferenceUtilities.SerializeAndConvertToBase64String(value);
                success = true;
            }
            catch (ArgumentException e) // Commonly thrown from within the PersistenceManager - failed to write, unwritable stream, trying to write into closed stream, etc...
            {
                serializedValue = null;
                if (TraceLogger.IsTraceEnabled(log))
                {
                    TraceLogger.Trace(log, "Failed to serialize preference to base64 string: " + e.Message);
                }
            }
            catch (SerializationException e)
            {
                if (TraceLogger.IsTraceEnabled(log))
                {
                    TraceLogger.Trace(log, "Failed to serialize preference to base64 string: " + e.Message);
                }
            }
            catch (Exception e)
            {
                if (!ExceptionHelper.IsOfType(typeof(SerializationException), e))
                {
                    // A bare throw keeps the original stack trace for unexpected failures.
                    throw;
                }

                if (TraceLogger.IsTraceEnabled(log))
                {
                    TraceLogger.Trace(log, "Failed to serialize preference to base64 string: " + e.Message);
                }
            }

            return success;
        }

        /// <summary>
        /// Null or empty input returns null without touching the persistence manager. Otherwise the
        /// base64 text is decoded into a stream and read back as a persisted graph.
        /// </summary>
        internal static object DeserializeFromBase64String(string base64String, PersistenceManager persistenceManager)
        {
            if (string.IsNullOrEmpty(base64String))
            {
                return null;
            }

            using (ChunkedMemoryStream stream = ChunkedMemoryStream.CreateFromBase64String(base64String))
            {
                return persistenceManager.DeserializePersistedGraph(stream, null);
            }
        }

        /// <summary>
        /// Gives true only when a non-null object was produced, so empty input or a graph that
        /// deserializes to null gives false. ArgumentException and FormatException are traced;
        /// other exceptions follow the same SerializationException rule as TrySerializeBase64.
        /// </summary>
        internal static bool TryDeserializeBase64(PersistenceManager persistenceManager, string base64String, out object val)
        {
            bool success = false;
            val = null;

            try
            {
                val = DeserializeFromBase64String(base64String, persistenceManager);
                success = val != null;
            }
            catch (ArgumentException e)
            {
                if (TraceLogger.IsTraceEnabled(log))
                    TraceLogger.Trace(log, "Failed to deserialize preference from base64 string: " + e.Message);
            }
            catch (FormatException e)
            {
                if (TraceLogger.IsTraceEnabled(log))
                    TraceLogger.Trace(log, "Failed to deserialize preference from base64 string: " + e.Message);
            }
            catch (Exception e)
            {
                if (!ExceptionHelper.IsOfType(typeof(SerializationException), e))
                    throw;

                if (TraceLogger.IsTraceEnabled(log))
                    TraceLogger.Trace(log, "Failed to deserialize preference from base64 string: " + e.Message);
            }
            return success;
        }

        /// <summary>
        /// Try parsing a base64 encoded string to JSON.
        /// </summary>
        /// <param name="category">Used for error reporting.</param>
        /// <param name="type">Used for error reporting.</param>
        /// <param name="name">Used for error reporting.</param>
        /// <param name="base64String">The base64 string to convert.</param>
        /// <param name="jsonValue">The JSON string on success, <c>null</c> otherwise.</param>
        /// <returns>A value indicating whether the conversion was successful.</returns>
        internal static bool TryDeserializeBase64ToJson(string category, string type, string name, string base64String, out string jsonValue)
        {
            object deserializedValue;
            // A fresh PersistenceManager is created for each call, so no state is shared with the
            // caller's manager.
            if (!TryDeserializeBase64(new PersistenceManager(), base64String, out deserializedValue))
            {
                jsonValue = null;
                return false;
            }

            if (deserializedValue == null)
            {
                jsonValue = null;
                return false;
            }

            // Only ArgumentException and InvalidOperationException from the JSON step are turned
            // into false with an error log naming category, sub category and name; any other
            // exception propagates.
            try
            {
                jsonValue = JsonSerializer.Serialize(deserializedValue);
                return true;
            }
            catch (ArgumentException ae) // Thrown on mal-formed strings.
            {
                jsonValue = null;
                if (log.IsErrorEnabled)
                {
                    string errorMessage =
                        Localization.FormatInvariant("Unable to deserialize preference (category={0}, sub category={1}, name={2})", category, type, name);

                    log.Error(errorMessage, ae);
                }
                return false;
            }
            catch (InvalidOperationException ioe) // Thrown at unserializable data, such as Stream etc.
            {
                jsonValue = null;
                string errorMessage =
                    Localization.FormatInvariant("Unable to deserialize preference (category={0}, sub category={1}, name={2})", category, type, name);

                log.Error(errorMessage, ioe);
                return false;
            }
        }
    }
}
