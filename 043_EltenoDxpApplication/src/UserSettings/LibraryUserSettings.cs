/*
 * Persists per-user library folder state: the last save folder, the last open folder, and a
 * most-recently-used list of library item ids capped at ten. The constructor registers the three
 * values with the preference base, and the properties and list methods then read or replace them,
 * with list work serialized on one lock. The static helper fetches the registered instance from a
 * manager, updates the list and saves it.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.UserSettings
{
    [PersistenceVersion(3, 0)]
    class LibraryUserSettings : PreferenceBase
    {
        /// <summary>
        /// MruListAddItem trims the list to this many entries, dropping the oldest.
        /// </summary>
        private const int mruListMaxItems = 10;

        private readonly PreferenceProperty<Guid> lastSaveFolderGuid;
        private readonly PreferenceProperty<Guid> lastOpenFolderGuid;
        private readonly PreferenceProperty<List<Guid>> mruList;

        /// <summary>
        /// Serializes the read-copy-replace steps on mruList; the two folder Guids are not guarded
        /// by it.
        /// </summary>
        private readonly object lockObject = new object();

        public LibraryUserSettings()
        {
            lastSaveFolderGuid = AddPreference(new PreferenceProperty<Guid>(
                "LastSaveFolderGuid", "1.1", PreferencePersistenceScope.Server, PreferenceUsage.NotEditable, Guid.Empty));
            lastOpenFolderGuid = AddPreference(new PreferenceProperty<Guid>(
                "LastOpenFolderGuid", "1.1", PreferencePersistenceScope.Server, PreferenceUsage.NotEditable, Guid.Empty));
            mruList = AddPreference(new PreferenceProperty<List<Guid>>(
                "MruList", "1.1", PreferencePersistenceScope.Server, PreferenceUsage.NotEditable, new List<Guid>()));
        }

        public Guid LastSaveFolderGuid
        {
            get { return lastSaveFolderGuid.Value; }
            set
            {
                Robustness.ValidateArgumentNotNull("value", value);
                Robustness.ValidateArgumentNotEmptyGuid("value", value);

                lastSaveFolderGuid.Value = value;
            }
        }

        public Guid LastOpenFolderGuid
        {
            get { return lastOpenFolderGuid.Value; }
            set
            {
                Robustness.ValidateArgumentNotNull("value", value);
                Robustness.ValidateArgumentNotEmptyGuid("value", value);

                lastOpenFolderGuid.Value = value;
            }
        }

        public Guid[] MruList
        {
            get
            {
                lock (lockObject)
                {
                    // The array copy is taken under the lock, so callers get a snapshot and cannot
                    // alter the stored list through it.
                    return mruList.Value.ToArray();
                }
            }
        }

        public static void AddItemToMruList(InternalPreferenceManager preferenceManager, Guid libraryItemId)
        {
            if (preferenceManager == null)
            {
                return;
            }

            var preference = preferenceManager.GetPreference<LibraryUserSettings>();
            preference.MruListAddItem(libraryItemId);
            // Saves after the add so the persisted list includes the new item; a null manager
            // above makes the whole call a no-op.
            preference.Save();
        }

        public void MruListAddItem(Guid libraryItemId)
        {
            lock (lockObject)
            {
                // Example: ten ids plus a new one gives eleven after Insert, and RemoveRange(10,
                // 1) drops the oldest; an id already at index 5 is removed and reinserted at 0,
                // leaving ten.
                var newList = new List<Guid>(mruList.Value);

                newList.Remove(libraryItemId); // we don't want duplicates!

                newList.Insert(0, libraryItemId);
                if (newList.Count > mruListMaxItems)
                {
                    newList.RemoveRange(mruListMaxItems, newList.Count - mruListMaxItems);
                }

                mruList.Value = newList;
            }
        }

        public void MruListRemoveItems(Guid[] ids)
        {
            lock (lockObject)
            {
                var newList = mruList.Value;

                // Ids not in the list are ignored, as List.Remove just returns false for them.
                foreach (var id in ids)
                {
                    newList.Remove(id);
                }

                mruList.Value = newList;
            }
        }

        public override string Category
        {
            get { return "Library"; }
        }

        public override string SubCategory
        {
            get { return "Folders"; }
        }
    }
}
