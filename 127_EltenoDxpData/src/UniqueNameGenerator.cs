using System;
using System.Collections.Generic;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data
{
    /// <summary>
    /// A helper class for generating new, valid column names given a suggested name and names that are already taken.
    /// Keeps track of column names given out so that it's safe to associate new names with columns before adding a column to a data table.
    /// </summary>
    sealed class UniqueNameGenerator
    {
        /// <summary>
        /// Holds every name given out or added. Each Create method adds its result, so a later call
        /// with the same suggestion is checked against earlier results.
        /// </summary>
        readonly HashSet<string> takenNames;
        
        public  UniqueNameGenerator(StringComparer comparer = null)
        {
            // Defaults to case-insensitive ordinal comparison, so "Sales" and "sales" count as the
            // same name.
            takenNames = new HashSet<string>(comparer ?? StringComparer.OrdinalIgnoreCase);
        }

        public UniqueNameGenerator(IEnumerable<string> collection, StringComparer comparer = null) : this(comparer)
        {
            // Duplicates in the collection collapse into one entry.
            takenNames.AddRange(collection);
        }

        /// <summary>
        /// Creates a new, valid and unique column name given a suggested name and names that are already taken.
        /// </summary>
        public string CreateUniqueName(string suggestedName)
        {
            bool _;
            var validColumnName = NameString.CreateUniqueNameUsingSet(suggestedName, takenNames, out _);
            takenNames.Add(validColumnName);
            return validColumnName;
        }

        public string CreateUniqueNameWithRenamedColumnwarning(string suggestedName, PartialDataLoadReport loadReport)
        {
            bool renamed;
            var validColumnName = NameString.CreateUniqueNameUsingSet(suggestedName, takenNames, out renamed);
            takenNames.Add(validColumnName);
            loadReport.WarnIfRenamed(suggestedName, validColumnName, renamed);
            return validColumnName;        
        }
 
        public string CreateUniqueNameAllowEmpty(string suggestedName)
        {
            bool _;
            var validColumnName = NameString.CreateUniqueNameAllowEmpty(suggestedName, takenNames, out _);
            takenNames.Add(validColumnName);
            return validColumnName;
		}

		public string CreateUniqueValidCustomPropertyName(string suggestedName, DataPropertyClass propertyClass)
		{
			var validName = Robustness.CreateValidCustomPropertyName(suggestedName);
			// The reserved check runs on the already validated name, and the suffix is added
			// before the name is made unique.
			if (DataPropertyRegistry.ReservedPropertyName(propertyClass, validName))
			{
				validName += ".IsAReservedName";
			}
			bool _;
            var validColumnName = NameString.CreateUniqueNameUsingSet(validName, takenNames, ".No", string.Empty, out _);
            takenNames.Add(validColumnName);
            return validColumnName;
		}

		public void Add(string name)
		{
			// Marks the name as taken exactly as given, without validation.
			takenNames.Add(name);
		}

        /// <summary>
        /// Removes a value from the internal collection of taken names.
        /// </summary>
        /// <param name="name">The name to remove.</param>
        public void Remove(string name)
        {
            // Makes the name available again to later Create calls.
            takenNames.Remove(name);
        }
    }
}
