/*
 * Presents a fixed set of CxxDataColumn objects as a DataRowReader. Each input column becomes a
 * DataRowReaderColumn with its own DataValueCursor, and one row cursor built over all of those
 * value cursors advances them row by row. ResetCore, which the constructor also calls, disposes
 * any previous row cursor and builds a new one, so a reset starts iteration over. Disposing
 * releases the row cursor and, for an owning reader, removes the table from the session's column
 * manager.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Framework.ImmutableCollections;

namespace Elteno.Dxp.Data.Import
{
	internal sealed class DataColumnDataRowReader : DataRowReader
	{
		private readonly GlobalMethodRegistry methodRegistry;
		private readonly IDataPropertyRegistry propertyRegistry;
		private readonly CxxSession session;
		private readonly CxxTableId tableId;
		private readonly DataValueCursor[] cursors;
		private readonly List<DataRowReaderColumn> columns;
		private readonly ResultProperties resultProperties;
		private readonly ImmutableList<CxxDataColumn> inputColumns;

		private DataRowCursor2 rowCursor;

		/// <summary>
		/// When true, disposing this reader also removes the table identified by tableId from
		/// session.ColumnManager.Tables.
		/// </summary>
		private readonly bool owning;

		public DataColumnDataRowReader(IEnumerable<CxxDataColumn> inputColumns, GlobalMethodRegistry methodRegistry, IDataPropertyRegistry propertyRegistry, CxxSession session, CxxTableId tableId, bool owning = false)
		{
			this.owning = owning;
			this.methodRegistry = methodRegistry;
			this.propertyRegistry = propertyRegistry;
			this.session = session;
			this.tableId = tableId;

			// A null argument becomes an empty list, so the reader then has zero columns and
			// ResetCore takes its empty-cursor branch.
			this.inputColumns = new ImmutableList<CxxDataColumn>(inputColumns ?? new List<CxxDataColumn>());

			resultProperties = new ResultProperties();

			// Create the columns
			columns = new List<DataRowReaderColumn>();
			// Each column takes its name, data type, origin and wrapped properties from the input
			// column, plus a value cursor created for that column.
			foreach (CxxDataColumn c in this.inputColumns)
			{
				DataRowReaderColumn col = new DataRowReaderColumn(c.Properties.Name, c.Properties.DataType, new DataColumnProperties(new WrappedPropertyContainer(c.Properties)), DataValueCursor.Create(c), c.ColumnOrigin);
				columns.Add(col);
			}

			// The index of each cursor in this array matches its column's index, and the builder
			// receives the whole array at once.
			cursors = new DataValueCursor[columns.Count];
			for (int i = 0; i < columns.Count; i++)
			{
				cursors[i] = columns[i].Cursor;
			}

			// Building the row cursor here means MoveNextCore has a cursor from the first call,
			// without an explicit reset beforehand.
			ResetCore();
		}

		protected override ResultProperties GetResultPropertiesCore()
		{
			return resultProperties;
		}

		protected override IEnumerable<DataRowReaderColumn> GetColumnsCore()
		{
			return columns;
		}

		protected override bool MoveNextCore()
		{
			return rowCursor.MoveNext();
		}

		protected override void ResetCore()
		{
			// On the constructor's call rowCursor is still null, so nothing is disposed.
			rowCursor?.Dispose();

			// With no columns there are no value cursors to combine, so an empty cursor bound to
			// the session and table id is used.
			if (cursors.Length == 0)
			{
				rowCursor = DataRowCursor2.CreateEmpty(methodRegistry, propertyRegistry, session, tableId);
			}
			else
			{
				// The builder context is given the input columns as an array, together with an
				// invented table name.
				CxxDataColumn[] array = new CxxDataColumn[inputColumns.Count];
				inputColumns.CopyTo(array, 0);
				DataRowCursorBuilder builder = new DataRowCursorBuilder(DataRowCursorBuilderContext.CreateWithInventedTableName(propertyRegistry, methodRegistry, array));
				builder.Add(cursors);
				rowCursor = builder.Build();
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing == true)
			{
				// The constructor's ResetCore call assigns rowCursor, so it is disposed here
				// without a null check.
				rowCursor.Dispose();
				if (owning == true)
				{
					session.ColumnManager.Tables.Remove(tableId);
				}
			}
			base.Dispose(disposing);
		}
	}
}
