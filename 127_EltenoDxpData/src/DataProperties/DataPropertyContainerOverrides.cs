/*
 * Holds a container's value overrides and default overrides, each keyed by a lower-cased name,
 * plus a list of backup containers used for defaults. The main constructor copies its inputs into
 * new collections, so later changes to the caller's dictionaries or sequence do not reach this
 * object. The parameterless constructor and the shared None instance start with all three
 * collections empty.
 */
#pragma warning disable 1591 // Missing XML comment for public visible type or member

using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.DataProperties
{
    /// <summary>
    ///   Contains the input and output custom property overrides for a container.
    /// </summary>
    [DoNotUseOutsideAssembly]
    sealed class DataPropertyContainerOverrides
    {
        /// <summary>
        /// A shared instance with no value overrides, no default overrides and no backup
        /// containers.
        /// </summary>
        public static readonly DataPropertyContainerOverrides None = new DataPropertyContainerOverrides();

        private readonly Dictionary<string, DataPropertyOverride> valueOverrides;
        private readonly Dictionary<string, DataPropertyOverride> defaultOverrides;
        private readonly List<ImmutableBackupContainerOverride> defaultBackupContainers;

        public DataPropertyContainerOverrides()
            : this(new Dictionary<string, DataPropertyOverride>(), new Dictionary<string, DataPropertyOverride>(), new List<ImmutableBackupContainerOverride>())
        {
        }

        public DataPropertyContainerOverrides(IDictionary<string, DataPropertyOverride> valueOverrides, IDictionary<string, DataPropertyOverride> defaultOverrides, IEnumerable<ImmutableBackupContainerOverride> defaultBackupContainers)
        {
            // Note: The case where lower-case names yield duplicate keys will cause exception here!

            this.valueOverrides = new Dictionary<string, DataPropertyOverride>();
            // Keys are lower-cased with invariant rules, so lookups must lower-case their names
            // the same way; for example "MaxRows" is stored as "maxrows".
            foreach (KeyValuePair<String, DataPropertyOverride> Item in valueOverrides)
            {
                DataPropertyOverride value = Item.Value;
                string key = Item.Key.ToLowerInvariant();
                this.valueOverrides.Add(key, value);
            }

            this.defaultOverrides = new Dictionary<string, DataPropertyOverride>();
            foreach (KeyValuePair<String, DataPropertyOverride> Item in defaultOverrides)
            {
                DataPropertyOverride value = Item.Value;
                string key = Item.Key.ToLowerInvariant();
                this.defaultOverrides.Add(key, value);
            }

            // Enumerates the given sequence once and keeps its items in a new list.
            this.defaultBackupContainers = new List<ImmutableBackupContainerOverride>(defaultBackupContainers);
        }

        /// <summary>
        /// Returns the stored dictionary itself rather than a copy, so callers see and share its
        /// current contents.
        /// </summary>
        public Dictionary<string, DataPropertyOverride> ValueOverrides
        {
            get { return valueOverrides; }
        }

        public Dictionary<string, DataPropertyOverride> DefaultOverrides
        {
            get { return defaultOverrides; }
        }

        public List<ImmutableBackupContainerOverride> DefaultBackupContainers
        {
            get { return defaultBackupContainers; }
        }
    }
}
