using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Data.Visuals
{
    /// <summary>
    /// Keeps column names unique, ignoring case, and records the first name given for each display
    /// name.
    /// </summary>
    internal class ColumnNameMap
    {
        /// <summary>
        /// Contains display names to names.
        /// </summary>
        private readonly Dictionary<string, string> displayNameToName;

        /// <summary>
        /// Contains the set of names that are used.
        /// </summary>
        private readonly HashSet<string> usedNames;

        public ColumnNameMap()
        {
            displayNameToName = new Dictionary<string, string>();
            usedNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Strings are immutable, so copying the collections is enough to make the new map
        /// independent of the source.
        /// </summary>
        public ColumnNameMap(ColumnNameMap that)
        {
            // Avoid deep copy for immutable types and value types like string and DateTime and then get a shallow copy instead.
            displayNameToName = new Dictionary<string, string>(that.displayNameToName);
            // The comparer is passed again so the copy also ignores case when checking for
            // duplicates.
            usedNames = new HashSet<string>(that.usedNames, StringComparer.OrdinalIgnoreCase);
        }

        public Dictionary<string, string> DisplayNameToName
        {
            get { return displayNameToName; }
        }

        public void AddNameToDisplayName(string name, string displayName)
        {
            if (usedNames.Contains(name))
            {
                // Duplicate check ignores case, so "Sales" and "sales" collide.
                throw new ArgumentException("The name is not unique.", nameof(name));
            }

            // A display name that is already used keeps its first name; later names are still
            // reserved but cannot be looked up by display name.
            if (displayName != null && !displayNameToName.ContainsKey(displayName))
            {
                displayNameToName.Add(displayName, name);
            }

            usedNames.Add(name);
        }
    }
}
