/*
 * Obsolete column collection that stores no columns of its own: adds, inserts, removals, moves,
 * counts and lookups are forwarded to the TableColumns collection of the nearest TablePlotBase
 * ancestor. Enumeration builds a new TablePlotVisibleColumn wrapper for each table column that has
 * a data column, so wrappers are not the same objects from one enumeration to the next. MoveUp and
 * MoveDown group several moves into one transaction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// Represents a collection of visible columns for String combined line representation
    /// </summary>
    [Serializable]
    [PersistenceVersion(2, 0)]
    [ApiVersion("2.0")]
    [Obsolete("Use TableColumnCollection instead")]
    public sealed class TablePlotVisibleColumnCollection : TablePlotColumnCollection<TablePlotVisibleColumn>
    {
        /// <summary>
        /// PropertyNames
        /// </summary>
        [ApiVersion("2.0")]
        public new abstract class PropertyNames : TablePlotColumnCollection<TablePlotVisibleColumn>.PropertyNames { }

        internal TablePlotVisibleColumnCollection()
        {
        }

        /// <summary>
        /// Resolved through the context on every access, so the collection must be attached under a
        /// TablePlotBase before any forwarding member is used.
        /// </summary>
        TableColumnCollection NewCollection
        {
            get
            {
                return Context.GetAncestor<TablePlotBase>().TableColumns;
            }
        }
        #region serialization

        /// <summary>   
        /// For internal use.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal TablePlotVisibleColumnCollection(SerializationInfo info, StreamingContext context)
            :base(info, context)
        {
        }

        /// <inheritdoc />
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

        #endregion

        #region * Move, MoveUp & MoveDown methods *
        /// <summary>
        /// For ascending indexes, the loop runs front to back: with 2 and 3 selected, column 2
        /// moves to 1 before column 3 moves to 2, so the block keeps its order.
        /// </summary>
        internal void MoveUp(IList<int> columnsIndexes)
        {
            Transactions.ExecuteTransaction(() =>
            {
                foreach (int i in columnsIndexes)
                    Move(i, i - 1);
            });
        }

        /// <summary>
        /// Walks the indexes from the end: with 2 and 3 selected, column 3 moves to 4 first, then 2
        /// moves to 3, so the block shifts down without overtaking itself.
        /// </summary>
        internal void MoveDown(IList<int> columnsIndexes)
        {
            Transactions.ExecuteTransaction(() =>
            {
                for (int i = columnsIndexes.Count - 1; i >= 0; i--)
                    Move(columnsIndexes[i], columnsIndexes[i] + 1);
            });
        }
        #endregion

        internal override TablePlotVisibleColumn CreateTablePlotColumn(string dataColumnName, DataColumn column)
        {
            var p = Context.GetAncestor<TablePlotBase>();

            // Looks the data column up by name in the plot's data table reference and hands the
            // wrapper the plot's TableColumns as its forwarding target.
            return new TablePlotVisibleColumn(p.Data.DataTableReference.Columns[dataColumnName], p.TableColumns);
        }

        internal override void Add(DataColumn dc)
        {
            NewCollection.Add(dc);
        }

        internal override void AddRangeInternal(IEnumerable<DataColumn> cols)
        {
            NewCollection.AddRangeInternal(cols);
        }

        internal override void ClearCore()
        {
            NewCollection.Clear();
        }

        internal override bool ContainsCore(string columnName)
        {
            foreach (var item in NewCollection)
            {
                // String.Equals(string) is an ordinal, case-sensitive comparison.
                if (item.Name.Equals(columnName))
                    return true;
            }
            return false;
        }

        internal override int GetCount()
        {
            return NewCollection.Count;
        }

        internal override IEnumerator<TablePlotVisibleColumn> GetEnumeratorCore()
        {
            foreach (var item in NewCollection)
            {
                // Table columns without a data column are skipped, so enumeration can yield fewer
                // items than GetCount reports.
                if (item.DataColumn != null)
                    yield return CreateTablePlotColumn(item.DataColumn.Name, item.DataColumn);
            }
        }

        /// <summary>
        /// The index counts every table column, including those skipped by enumeration, so it
        /// matches positions in the underlying collection.
        /// </summary>
        internal override int IndexOfCore(string columnName)
        {
            int i = 0;
            foreach (var item in NewCollection)
            {
                if (item.Name.Equals(columnName))
                    return i;
                i++;
            }
            return -1;
        }

        internal override void InsertCore(int index, DataColumn dc)
        {
            NewCollection.Insert(index, dc);
        }

        internal override void MoveCore(int fromIndex, int toIndex)
        {
            NewCollection.Move(fromIndex, toIndex);
        }

        internal override void RemoveAtCore(int index)
        {
            NewCollection.RemoveAt(index);
        }

        internal override bool RemoveCore(DataColumn dataColumn)
        {
            return NewCollection.Remove(dataColumn);
        }
    }
}
