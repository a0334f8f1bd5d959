/*
 * Pairs a table id with a fixed list of column ids that is copied once, at construction. The list
 * comes from the session's column manager, from reading a native table handle column by column, or
 * is empty for the error and empty-table factories. Enumeration and the indexer both read that
 * list, so later changes to the underlying table do not show up in an existing instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Elteno.Dxp.Data.Cxx.Internal;

namespace Elteno.Dxp.Data.Cxx
{
    /// <summary>
    /// Represents a table in Cxx.
    /// </summary>
    internal sealed class CxxTable : IEnumerable<CxxColumnId>
    {
        private readonly CxxTableId id;
        private readonly List<CxxColumnId> explicitColumns;

        internal CxxTable(CxxTableId id, IEnumerable<CxxColumnId> explicitColumns)
        {
            this.id = id;
            // ToList takes a copy, so changing the caller's sequence afterwards does not change
            // this table's columns.
            this.explicitColumns = explicitColumns.ToList();
        }

        internal static CxxTable WithAllCurrentColumns(CxxTableId tableId, CxxSession session)
        {
            return new CxxTable(tableId, session.ColumnManager.Tables.GetAllCurrentColumnIds(tableId));
        }

        internal static CxxTable WithAllCurrentColumns(TableHandle handle)
        {
            // The table id, then the column count, then each column by position are read from the
            // same handle, giving the columns in the handle's index order.
            CxxTableId tableId = new CxxTableId(NativeMethods.Instance.DataTableGetId(handle));
            ulong numberOfColumns = NativeMethods.Instance.DataTableGetColumnCount(handle);
            List<CxxColumnId> columnIds = new List<CxxColumnId>((int)numberOfColumns);
            for (ulong columnIndex = 0; columnIndex < numberOfColumns; ++columnIndex)
                columnIds.Add(NativeMethods.Instance.DataTableGetColumnFromIndex(handle, columnIndex));

            return new CxxTable(tableId, columnIds);
        }

        public CxxTableId Id { get { return this.id; } }

        public UInt64 Count { get { return (UInt64)explicitColumns.Count; } }

        public CxxColumnId this[UInt64 index]
        {
            get
            {
                // Valid indexes run from 0 to Count minus one; with Count 3, index 2 returns the
                // last column and index 3 throws ArgumentException.
                if ((int)index < explicitColumns.Count)
                    return this.explicitColumns[(int)index];
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Index {0} not a valid index.", index));
            }
        }

        public static CxxTable CreateErrorTable()
        {
            // CxxTableId.None with no columns marks a failed result without creating anything on
            // the native side.
            return new CxxTable(CxxTableId.None, new List<CxxColumnId>());
        }

        public static CxxTable CreateEmptyTable(CxxSession session)
        {
            // The builder is disposed once BuildTable returns; the new table records no explicit
            // columns.
            using (CxxTableBuilder builder = new CxxTableBuilder(session))
            {
                return new CxxTable(builder.BuildTable(), new List<CxxColumnId>());
            }
        }

        /// <inheritdoc />
        public IEnumerator<CxxColumnId> GetEnumerator()
        {
            return explicitColumns.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Table [ id = {0} ]", Id.LowLevelRepresentation);
        }
    }
}
