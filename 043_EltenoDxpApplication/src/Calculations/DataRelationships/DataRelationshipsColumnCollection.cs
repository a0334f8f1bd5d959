using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Calculations.DataRelationships
{
    /// <summary>
    /// Represents the collection of columns in a table used in/created by a <see cref="DataRelationshipsCalculation"/> calculation.
    /// </summary>
    [ApiVersion("2.1.0")]
    [Facade]
    public sealed class DataRelationshipsColumnCollection : ICollection<DataColumn>
    {
        /// <summary>
        /// Holds no columns of its own; every read and write goes through these settings under this
        /// identifier, so each call sees the current stored state.
        /// </summary>
        private readonly DataRelationshipsCalculationSettings settings;
        private readonly CalculationDependencyIdentifier identifier;

        [DoNotUseOutsideAssembly]
        internal DataRelationshipsColumnCollection(DataRelationshipsCalculationSettings settings, CalculationDependencyIdentifier identifier)
        {
            this.settings = settings;
            this.identifier = identifier;
        }

        /// <summary>
        /// Inserts the columns of the specified collection to the end of this collection. Duplicate columns are omitted.
        /// </summary>
        [ApiVersion("2.1.0")]
        public void AddRange(IEnumerable<DataColumn> columns)
        {
            // Reference equality is used, so two distinct column objects that compare equal are
            // both kept, while the same instance is added only once.
            Set<DataColumn> set = new Set<DataColumn>(ReferenceEqualityComparer<DataColumn>.Default);
            // Existing columns are loaded first so their order is kept and new columns are only
            // appended after them.
            set.AddRange(settings.GetColumns(identifier));
            foreach (DataColumn column in columns)
            {
                if (!set.Contains(column))
                {
                    set.Add(column);
                }
            }

            // The whole merged set is written back in one call; an empty input still rewrites the
            // stored columns unchanged.
            settings.SetColumns(identifier, set);
        }

        /// <summary>
        /// Replaces all columns with the columns in the specified collection.
        /// </summary>
        [ApiVersion("2.1.0")]
        public void ReplaceAll(IEnumerable<DataColumn> columns)
        {
            // No duplicate check is done here, unlike Add and AddRange, so repeated columns in the
            // input are stored as given.
            settings.SetColumns(identifier, columns);
        }

        /// <summary>
        /// Inserts the column to the end of this collection. If this instance already contains an equal column that collection
        /// will not be changed by this call.
        /// </summary>
        [ApiVersion("2.1.0")]
        public void Add(DataColumn item)
        {
            // Each Add rebuilds the full set and writes it back, so adding many columns one by one
            // costs a full read and write per column.
            Set<DataColumn> set = new Set<DataColumn>(ReferenceEqualityComparer<DataColumn>.Default);
            set.AddRange(settings.GetColumns(identifier));
            if (!set.Contains(item))
            {
                set.Add(item);
            }

            settings.SetColumns(identifier, set);
        }

        /// <summary>
        /// Removes all columns from this collection.
        /// </summary>
        [ApiVersion("2.1.0")]
        public void Clear()
        {
            settings.SetColumns(identifier, new List<DataColumn>());
        }

        /// <summary>
        /// Returns a boolean indicating whether or not this collection contains the specified column.
        /// </summary>
        [ApiVersion("2.1.0")]
        public bool Contains(DataColumn item)
        {
            // Contains uses the default equality of the stored collection, not the reference
            // comparer used by Add.
            return settings.GetColumns(identifier).Contains(item);
        }

        /// <summary>
        /// Copies all columns from this collection to the specified array.
        /// </summary>
        [ApiVersion("2.1.0")]
        public void CopyTo(DataColumn[] array, int arrayIndex)
        {
            settings.GetColumns(identifier).CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Gets the number of columns present in this collection.
        /// </summary>
        [ApiVersion("2.1.0")]
        public int Count
        {
            [ApiVersion("2.1.0")]
            get { return settings.GetColumns(identifier).Count; }
        }

        /// <summary>
        /// Gets a boolean value indicating whether or not this collection is read only.
        /// </summary>
        [ApiVersion("2.1.0")]
        public bool IsReadOnly
        {
            [ApiVersion("2.1.0")]
            get { return false; }
        }

        /// <summary>
        /// Removes the specified column from this collection.
        /// </summary>
        [ApiVersion("2.1.0")]
        public bool Remove(DataColumn item)
        {
            // A copy is taken so the stored columns are only replaced when a column was actually
            // removed; only the first match goes.
            List<DataColumn> list = new List<DataColumn>(settings.GetColumns(identifier));
            if (list.Remove(item))
            {
                settings.SetColumns(identifier, list);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets an enumerator over all the columns contained in this collection.
        /// </summary>
        [ApiVersion("2.1.0")]
        public IEnumerator<DataColumn> GetEnumerator()
        {
            return settings.GetColumns(identifier).GetEnumerator();
        }

        [ApiVersion("2.1.0")]
        IEnumerator IEnumerable.GetEnumerator()
        {
            return settings.GetColumns(identifier).GetEnumerator();
        }
    }
}
