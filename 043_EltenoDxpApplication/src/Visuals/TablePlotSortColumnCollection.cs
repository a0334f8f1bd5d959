/*
 * Maps each operation of an obsolete sort-column collection onto the SortInfos collection of the
 * nearest TablePlotBase ancestor. That collection is looked up again on every access, so this
 * object keeps no column list of its own. Column names are validated by the base class before
 * these hooks run. Each item handed out is a fresh TablePlotSortColumn that reads and writes its
 * sort mode through SortInfos.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// A collection of <see cref="TablePlotSortColumn"/>s, used when an Expression based table needs to give access to sorting functionality.
    /// </summary>
    [Serializable]
    [ApiVersion(ApiVersions.V2_0)]
    [PersistenceVersion(2, 0)]
    [Obsolete("Use TableSortInfoCollection instead")]
    public sealed class TablePlotSortColumnCollection : TablePlotColumnCollection<TablePlotSortColumn>
    {

        /// <summary>
        /// The property names declared.
        /// </summary>
        [ApiVersion(ApiVersions.V2_0)]
        public new abstract class PropertyNames : TablePlotColumnCollection<TablePlotSortColumn>.PropertyNames { }

        /// <summary>
        /// The default constructor.
        /// </summary>
        internal TablePlotSortColumnCollection()
        {
        }

        /// <summary>
        /// Looked up on every use, so the node must already sit under a TablePlotBase.
        /// </summary>
        private TableSortInfoCollection NewCollection => Context.GetAncestor<TablePlotBase>().SortInfos;

        #region Copy/Serialization

        /// <summary>
        /// Basic copy constructor.
        /// </summary>
        /// <param name="info">Serialization format</param>
        /// <param name="context">Serialization context</param>
        [DoNotUseOutsideAssembly]
        internal TablePlotSortColumnCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Basic serialization callback.
        /// </summary>
        /// <param name="info">Serialization format.</param>
        /// <param name="context">Serialization context.</param>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

        #endregion copyconstructor

        #region Implement base class

        internal override TablePlotSortColumn CreateTablePlotColumn(string dataColumnName, DataColumn column)
        {
            TablePlotBase plot = Context.GetAncestor<TablePlotBase>();
            // The column argument is not used here; the name is looked up again in the plot's data
            // table, and each call builds a new wrapper.
            return new TablePlotSortColumn(plot.SortInfos, plot.Data.DataTableReference.Columns[dataColumnName]);
        }

        internal override void Add(DataColumn dc)
        {
            this.NewCollection.Add(dc);
        }

        internal override void AddRangeInternal(IEnumerable<DataColumn> cols)
        {
            // All adds run in one transaction, so SortInfos receives them together in input order.
            this.InternalTransaction(
                () =>
                    {
                        TableSortInfoCollection sortCollection = this.NewCollection;
                        foreach (DataColumn dc in cols)
                            sortCollection.Add(dc);
                    });
        }

        internal override void ClearCore()
        {
            this.NewCollection.Clear();
        }

        internal override bool ContainsCore(string columnName)
        {
            foreach (TableSortInfo sort in this.NewCollection)
            {
                // Entries with no DataColumn are skipped, and names are compared with the
                // case-sensitive ordinal string equality.
                if (sort.DataColumn != null && sort.DataColumn.Name.Equals(columnName))
                    return true;
            }
            return false;
        }

        internal override int GetCount()
        {
            // The count includes entries whose DataColumn is null, although the enumerator below
            // yields none for them.
            return this.NewCollection.Count;
        }

        internal override IEnumerator<TablePlotSortColumn> GetEnumeratorCore()
        {
            foreach (TableSortInfo sort in NewCollection)
            {
                if (sort.DataColumn != null)
                    yield return CreateTablePlotColumn(sort.DataColumn.Name, sort.DataColumn);
            }
        }

        internal override int IndexOfCore(string columnName)
        {
            TableSortInfoCollection sortCollection = this.NewCollection;
            // The counter also counts entries with a null DataColumn, so the result is a position
            // in SortInfos: with [null, A], IndexOf("A") returns 1.
            int counter = 0;
            foreach (TableSortInfo sort in sortCollection)
            {
                if (sort.DataColumn != null && sort.DataColumn.Name.Equals(columnName))
                    return counter;
                counter++;
            }
            return -1;
        }

        internal override void InsertCore(int index, DataColumn dc)
        {
            // The base class has already checked that the index lies between 0 and Count
            // inclusive.
            this.NewCollection.Insert(index, dc);
        }

        internal override void MoveCore(int fromIndex, int toIndex)
        {
            // There is no range check on this path; both indexes go straight to SortInfos.Move.
            this.NewCollection.Move(fromIndex, toIndex);
        }

        internal override void RemoveAtCore(int index)
        {
            this.NewCollection.RemoveAt(index);
        }

        internal override bool RemoveCore(DataColumn dataColumn)
        {
            // The result of SortInfos.Remove becomes the return value of the public Remove.
            return this.NewCollection.Remove(dataColumn);
        }
        #endregion
    }
}
