/*
 * Holds the pinned-function preference as a JSON array string. Under a lock on the preferences
 * object it copies that string into threadSafePreferenceValue, so GetEntries can parse it from any
 * thread, while Reset, Save and Synchronize touch the preference store only on the application
 * thread. Each entry carries an id, path, display name and modified date ticks; ToJsonArray and
 * Entry.ToJson write the format that FromJsonBundle reads back. GetEntries sees the stored value
 * only after Reset, Save or Synchronize has copied it, because the field starts null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using log4net;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Services;

namespace Elteno.Dxp.Data.DataFunctions
{
    /// <summary>
    /// Facade to synchronize the pinned function definitions state with preferences. Is thread-safe.
    /// </summary>
    internal sealed class PinnedFunctionDefinitionsPreference : IPinnedFunctionDefinitionsPreference
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(PinnedFunctionDefinitionsPreference));

        private readonly DataFunctionPreferences preferences;
        /// <summary>
        /// Snapshot of the preference string. While it is null or empty, GetEntries yields nothing.
        /// </summary>
        private string threadSafePreferenceValue;

        public PinnedFunctionDefinitionsPreference(InternalPreferenceManager preferenceManager)
        {
            this.preferences =
                Robustness.ValidateNotNull(preferenceManager.GetPreference<DataFunctionPreferences>());
        }

        /// <summary>
        /// Gets a list of entries representing the preference of pinned functions.
        /// The list is a snapshot from the time of calling this function, ordered by the order in which they were pinned.
        /// </summary>
        /// <returns>a list of entries</returns>
        public IEnumerable<Entry> GetEntries()
        {
            string jsonList;
            // Because GetEntries is an iterator, this copy is taken when enumeration starts, not
            // when the method is called.
            lock (this.preferences)
            {
                jsonList = this.threadSafePreferenceValue;
            }

            if (!string.IsNullOrEmpty(jsonList))
            {
                JsonBundle[] bundles = null;

                // An ArgumentException from parsing is logged and yields no entries; other
                // exception types reach whoever enumerates.
                try
                {
                    bundles = JsonSerializer.Deserialize<JsonBundle[]>(jsonList);
                }
                catch (ArgumentException e)
                {
                    if (Log.IsWarnEnabled)
                    {
                        Log.Warn("Failed to read preference value for pinned function definitions: " + jsonList, e);
                    }
                }

                if (bundles != null)
                {
                    foreach (var bundle in bundles)
                    {
                        var entry = Entry.FromJsonBundle(bundle);
                        // Bundles missing a required field are logged at info level and skipped,
                        // while the rest are still yielded.
                        if (entry == null)
                        {
                            Log.InfoFormat("Failed to parse pinned function definition entry: '{0}'", bundle.ToJson());
                        }
                        else
                        {
                            yield return entry;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resets the pinned function definition preference, including sharing with other machines.
        /// The function always operates on the application thread.
        /// </summary>
        public void Reset()
        {
            ApplicationThread.ValidateCurrentThreadIsApplicationThread();

            lock (this.preferences)
            {
                this.preferences.ResetPinnedFunctions();
                this.threadSafePreferenceValue = this.preferences.PinnedFunctionDefinitions;
            }
        }

        /// <summary>
        /// Saves a list of pinned function definitions to the preference, including sharing with other machines.
        /// The function always operates on the application thread.
        /// </summary>
        public void Save(IEnumerable<PinnedFunctionDefinition> pinnedFunctions)
        {
            ApplicationThread.ValidateCurrentThreadIsApplicationThread();

            // The JSON is built before locking; the lock only keeps the snapshot and the stored
            // preference updated together.
            var json = ToJsonArray(pinnedFunctions.Select(Entry.Create));

            lock (this.preferences)
            {
                this.threadSafePreferenceValue = json;
                this.preferences.PinnedFunctionDefinitions = json;
                this.preferences.Save();
            }
        }

        public static string GetPreferenceJson(IEnumerable<PinnedFunctionDefinition> pinnedFunctionDefinitions)
        {
            return ToJsonArray(pinnedFunctionDefinitions.Select(Entry.Create));
        }

        /// <summary>
        /// For example, two entries give "[{...},{...}]" and no entries give "[]".
        /// </summary>
        public static string ToJsonArray(IEnumerable<Entry> entries)
        {
            var stringBuilder = new StringBuilder("[");
            var separator = string.Empty;

            foreach (var entry in entries)
            {
                stringBuilder.Append(separator);
                separator = ",";
                stringBuilder.Append(entry.ToJson());
            }

            stringBuilder.Append(']');

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Synchronizes the pinned function definition with the preference to make sure we have the latest list
        /// </summary>
        public void Synchronize()
        {
            ApplicationThread.ValidateCurrentThreadIsApplicationThread();

            lock (this.preferences)
            {
                this.threadSafePreferenceValue = this.preferences.PinnedFunctionDefinitions;
            }
        }

        internal sealed class Entry
        {
            private Entry(Guid libraryId, string libraryPath, string displayName, DateTime modifiedDate)
            {
                this.LibraryId = libraryId;
                this.LibraryPath = libraryPath;
                this.DisplayName = displayName;
                this.ModifiedDate = modifiedDate;
            }

            public Guid LibraryId { get; }

            public string LibraryPath { get; }

            public string DisplayName { get; }

            public DateTime ModifiedDate { get; }

            public static Entry Create(PinnedFunctionDefinition pinnedFunction)
            {
                return new Entry(pinnedFunction.LibraryIdentifier, pinnedFunction.LibraryPath, pinnedFunction.DisplayName, pinnedFunction.ModifiedDate);
            }

            /// <summary>
            /// All four keys are required, otherwise the result is null. ModifiedDate is read as a
            /// tick count, so ticks 0 become DateTime.MinValue.
            /// </summary>
            public static Entry FromJsonBundle(JsonBundle bundle)
            {
                if (!bundle.TryGet("Id", out string id))
                {
                    return null;
                }

                if (!bundle.TryGet("Path", out string path))
                {
                    return null;
                }

                if (!bundle.TryGet("DisplayName", out string displayName))
                {
                    return null;
                }

                if (!bundle.TryGet("ModifiedDate", out long ticks))
                {
                    return null;
                }

                return new Entry(
                    GuidConverter.Convert(id),
                    path,
                    displayName,
                    new DateTime(ticks));
            }

            /// <summary>
            /// Writes the same four keys that FromJsonBundle reads. Only Ticks is stored, so
            /// DateTimeKind is not preserved, and a round trip gives an Unspecified kind.
            /// </summary>
            public string ToJson()
            {
                var entryBundle = new JsonBundle
                {
                    ["Id"] = GuidConverter.Convert(this.LibraryId),
                    ["Path"] = this.LibraryPath,
                    ["DisplayName"] = this.DisplayName,
                    ["ModifiedDate"] = this.ModifiedDate.Ticks,
                };

                return entryBundle.ToJson();
            }
        }
    }
}
