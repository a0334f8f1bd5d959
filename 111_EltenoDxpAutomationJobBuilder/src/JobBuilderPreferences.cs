/*
 * Keeps per-user, locally persisted settings for the job builder: a name-to-value map of values
 * entered in prompts during task execution, and a recently used list whose entries each carry a
 * flag and a string. The map is read with a caller-supplied fallback and written back whole with a
 * change notification. The recently used list has two stores. The first GetMru call that finds
 * entries in the older plain string list moves them into the flagged list, clears the old list and
 * saves.
 */
using System;
using System.Collections.Generic;

using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Application.Extension;


namespace Elteno.Dxp.Automation.JobBuilder
{
    [PersistenceVersion(1, 2)]
    internal class JobBuilderPreferences : CustomPreference
    {
        public override string Category => @"Automation Services";

        public override string SubCategory => @"Automation Services Settings";

        private readonly PreferenceProperty<Dictionary<string, string>> taskPreferences;

        public JobBuilderPreferences()
        {
            // Each factory gives an empty collection as the default value, which GetTaskPreference
            // and GetMru read without a null check.
            this.taskPreferences = AddPreference(new PreferenceProperty<Dictionary<string, string>>("taskPreferences", "1.1", PreferencePersistenceScope.Local, PreferenceUsage.SingleUser, () => new Dictionary<string, string>()));
            this.mru = AddPreference(new PreferenceProperty<List<string>>(nameof(mru), "1.2", PreferencePersistenceScope.Local, PreferenceUsage.SingleUser, () => new List<string>()));
            this.mru2 = AddPreference(new PreferenceProperty<List<Tuple<bool, string>>>(nameof(mru2),"7.9", PreferencePersistenceScope.Local, PreferenceUsage.SingleUser, () => new List<Tuple<bool, string>>()));
        }

        public string GetTaskPreference(string preferenceName, string defaultValue)
        {
            var value = defaultValue;
            if (taskPreferences.Value.ContainsKey(preferenceName))
            {
                value = taskPreferences.Value[preferenceName];
            }
            return value;
        }

        public void SetTaskPreference(string preferenceName, string value)
        {
            var values = taskPreferences.Value;
            // The indexer adds or overwrites, so setting the same name twice keeps only the latest
            // value.
            values[preferenceName] = value;
            taskPreferences.Value = values;
            // Reassigning and signalling the change marks the preference as modified; saving is
            // left to the caller, and JobExecuterLocal calls Save right after.
            taskPreferences.OnValueChanged();
        }

        private readonly PreferenceProperty<List<string>> mru;
        private readonly PreferenceProperty<List<Tuple<bool, string>>> mru2;

        internal IReadOnlyList<Tuple<bool, string>> GetMru()
        {
            if (mru.Value.Count > 0)
            {
                // migrate old data
                var item = new List<Tuple<bool, string>>();
                // Each old string becomes (false, string), in the same order.
                foreach (var i in mru.Value)
                {
                    item.Add(new Tuple<bool, string>(false, i));
                }
                mru.Value = new List<string>();
                mru2.Value = item;
                mru2.OnValueChanged();
                mru.OnValueChanged();
                // Saving at once persists the migration, so later calls find the old list empty
                // and skip this block.
                Save();
            }
            return mru2.Value.AsReadOnly();
        }

        internal void SetMru(IEnumerable<Tuple<bool, string>> items)
        {
            // The items are copied into a new list, so later changes to the caller's sequence do
            // not reach the stored preference.
            mru2.Value = new List<Tuple<bool, string>>(items);
            mru2.OnValueChanged();
            Save();
        }

    }
}
