using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Framework.Scripting;

using Elteno.Dxp.Data.DataProperties;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Expressions;

namespace Elteno.Dxp.Data
{
	/// <summary>
	/// This class is an enumerable and an enumerator of <see cref="DataRow"/>s. No explicit work is done when constructing an instance of
	/// this class, cursor positioning over the underlying table and data retrieval only happen when the enumerator is moved.
	/// </summary>
	[ApiVersion("2.0")]
	public sealed class DataRowCursor : IEnumerable<DataRow>, IEnumerator<DataRow>
	{
		/// <summary>
		/// One DataRow instance is shared for every step; it reflects whatever position the cursor
		/// has now.
		/// </summary>
		private readonly DataRow row;
		private readonly global::Elteno.Dxp.Data.Cursors.DataRowCursor2 implCursor;

		private readonly IEnumerable<int> rowIndexes;
		private CxxDataColumn dummyColumn;
		private IEnumerator<int> rowindicesEnumerator;



		/// <summary>
		/// Create a new <see cref="DataRowCursor"/> with an explicit set of row indices as underlying filter.
		/// </summary>
		/// <param name="rowIndexes">The row indices to filter on. If this parameter is null then no filter is applied and all rows are iterated.</param>
		/// <param name="values">The <see cref="DataValueCursor"/>s to use.</param>
		[ApiVersion("2.0")]
		public DataRowCursor(IEnumerable<int> rowIndexes, params DataValueCursor[] values)
			: this(rowIndexes, Create(rowIndexes, Create(values), values), null)
		{
		}

		/// <summary>
		/// Takes ownership of dummyColumn: Dispose removes that column's table from the session.
		/// </summary>
		internal DataRowCursor(IEnumerable<int> rowIndexes, DataValueCursor dummyColumnCursor, CxxDataColumn dummyColumn)
			: this(rowIndexes, Create(rowIndexes, Create(new[] { dummyColumnCursor }), new[] { dummyColumnCursor }), dummyColumn)
		{
		}

		/// <summary>
		/// Iterates row indices 0 to firstN - 1; the range is not passed to the builder as a
		/// filter.
		/// </summary>
		internal DataRowCursor(int firstN, params DataValueCursor[] values)
			: this(new global::Elteno.Dxp.Data.Cursors.RangeEnumerable(0, firstN - 1), Create(null, Create(values), values), null)
		{
		}

		internal DataRowCursor(params DataValueCursor[] values)
			: this(new global::Elteno.Dxp.Data.Cursors.AllRowsEnumerable(), Create(null, Create(values), values), null)
		{
		}

		internal DataRowCursor(DataRowCursorBuilderContext context, params DataValueCursor[] values)
			: this(new global::Elteno.Dxp.Data.Cursors.AllRowsEnumerable(), Create(null, context, values), null)
		{

		}

		/// <summary>
		/// Construction only builds the implementation cursor and index enumerator; no rows are
		/// fetched until MoveNext.
		/// </summary>
		internal DataRowCursor(IEnumerable<int> rowIndexes, DataRowCursorBuilder builder, CxxDataColumn dummyColumn)
		{
			this.row = new DataRow(this);

			this.implCursor = builder.Build();

			this.rowIndexes = rowIndexes;
			if (this.rowIndexes != null)
			{
				rowindicesEnumerator = this.rowIndexes.GetEnumerator();
			}
			this.dummyColumn = dummyColumn;

			// Registered with the script execution context so it can be disposed along with it.
			ScriptExecutionContext.AddDisposable(this);
		}

		private static DataRowCursorBuilder Create(
				IEnumerable<int> rowIndexes,
				DataRowCursorBuilderContext context,
				params DataValueCursor[] cursors)

		{
			DataRowCursorBuilder builder = new DataRowCursorBuilder(context);

			builder.Add(cursors);

			if (rowIndexes != null)
			{
				// The indices are handed over as possibly unordered, so callers need not sort
				// them.
				builder.WherePossiblyUnorderedEnumerable(rowIndexes);
			}

			return builder;
		}

		private static DataRowCursorBuilderContext Create(params DataValueCursor[] cursors)
		{
			// At least one value cursor is required, since the table context comes from them.
			if (cursors.Length == 0)
			{
				throw ExceptionHelper.InvalidOperation("A datarowcursor need at least one datavaluecursor to work with. If you have zero that's typically an indication that you can bail out before reaching the rowcursor creation or iterate over something else than the rowcursor.");
			}

			Dictionary<string, TableMetadata> tableMetadataStore = new Dictionary<string, TableMetadata>();

			// Retrieval of the original type check context. We can't just take the first one of these as it's possible that the cursors we're given represent result set data 
			// (which doesn't have a type check context inside the cursor) and/or that they represent two different data tables (which is an error we want to detect). The end result is a short loop here:
			QualifiedTypeCheckContext origTypeCheckContext = null;
			string origTableId = null;
			List<ApiCompatibilityDataRowCursorContext> validColumnCursorContexts = new List<ApiCompatibilityDataRowCursorContext>(); // Will only be used if we didn't find any real contexts. Collected on the fly.
			// Stops at the first cursor that has its own type check context; cursors seen before
			// it are kept in case none has one.
			foreach (DataValueCursor cursor in cursors)
			{
				IDataRowCompatibleCursor apiRowCompatibleCursor = cursor as IDataRowCompatibleCursor;
				if (apiRowCompatibleCursor == null)
				{
					throw ExceptionHelper.InvalidOperation("Cursors of the type {0} is not supported by datarowcursor", cursor.GetType().FullName);
				}
				ApiCompatibilityDataRowCursorContext cursorContext = apiRowCompatibleCursor.GetApiCompatibilityContext();

				TableMetadata tableMetadata;
				if (cursorContext.TryGetOriginalTypeCheckContext(out origTypeCheckContext, out tableMetadata, out origTableId) == true)
				{
					tableMetadataStore.Add(origTableId, tableMetadata);
					break;
				}
				validColumnCursorContexts.Add(cursorContext);
			}
			
			// This branch is only taken when dealing with cursors from result set data.
			if (origTypeCheckContext == null)
			{
				// Result set cursors carry no type check context, so one is built from the first
				// cursor and shared with all the others.
				origTypeCheckContext = validColumnCursorContexts[0].CreateTypeCheckContext();
				origTableId = origTypeCheckContext.GetTableNames().First();
				
				TableMetadata tableMetadata = new TableMetadata(origTypeCheckContext.PropertyRegistry, new ResultProperties(), validColumnCursorContexts[0].TableId, new IDataPropertiesAccessor[0], new CxxColumnId[0]);
				tableMetadataStore.Add(origTableId, tableMetadata);
				foreach (ApiCompatibilityDataRowCursorContext cursorContext in validColumnCursorContexts)
				{
					cursorContext.PopulateContext(origTypeCheckContext, tableMetadata, origTableId);
				}
			}
			return new DataRowCursorBuilderContext(origTypeCheckContext, origTableId, new MetadataBuilder(origTypeCheckContext.PropertyRegistry,tableMetadataStore));
		}

		/// <summary>
		/// Gets the current row index of the cursor. This index represents the absolute row in the table this cursor uses as source.
		/// </summary>
		public int CurrentIndex
		{
			[ApiVersion("2.0")]
			get
			{
				if (rowindicesEnumerator == null)
				{
					// Returns -1 when no index enumerator exists, which happens only when null row
					// indices were passed in.
					return -1;
				}
				return rowindicesEnumerator.Current;
			}
		}

		/// <summary>
		/// Gets the number of data value cursors this row cursor can bind - i.e. the number of columns in its output rows.
		/// </summary>
		public int ValueCount
		{
			[ApiVersion("2.0")]
			get { return implCursor.Cursors.Count; }
		}

#region IEnumerable

		#region IEnumerable<DataRow>

		/// <summary>
		/// Returns an enumerator that iterates through the <see cref="DataRow"/>s.
		/// </summary>
		/// <returns> An object that can be used to iterate through the row cursor. </returns>
		[ApiVersion("2.0")]
		IEnumerator<DataRow> IEnumerable<DataRow>.GetEnumerator()
		{
			// The cursor is its own enumerator, so enumerating it twice shares one position; call
			// Reset to start over.
			return this;
		}

		#endregion

		#region IEnumerable

		/// <summary>
		/// Returns an enumerator that iterates through the <see cref="DataRow"/>s.
		/// </summary>
		/// <returns> An object that can be used to iterate through the row cursor. </returns>
		[ApiVersion("2.0")]
		IEnumerator IEnumerable.GetEnumerator()
		{
			return this;
		}

		#endregion

#endregion IEnumerable

#region IEnumerator

		#region IEnumerator<DataRow>

		/// <summary>
		/// Gets the current element in the collection. If the row filter cursor is not
		/// positioned (i.e. MoveNext has not been called or it has returned false) then this
		/// property will return a filtered row positioned at row index -1.
		/// </summary>
		/// <returns>The element in the collection at the current position of the enumerator.</returns>
		DataRow IEnumerator<DataRow>.Current
		{
			[ApiVersion("2.0")]
			get { return row; }
		}

		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		[ApiVersion("2.1.0")]
		public void Dispose()
		{
			this.implCursor.Dispose();
			if (rowindicesEnumerator != null)
			{
				rowindicesEnumerator.Dispose();
			}
			if (this.dummyColumn != null)
			{
				// Removes the table that holds the dummy column from the session, then clears the
				// field so a second Dispose skips this step.
				this.dummyColumn.CxxSession.ColumnManager.Tables.Remove(this.dummyColumn.TableId);
				dummyColumn = null;
			}
		}
		#endregion

		#region IEnumerator

		/// <summary>
		/// Gets the current element in the collection. If the row filter cursor is not
		/// positioned (i.e. MoveNext has not been called or it has returned false) then this
		/// property will return a filtered row positioned at row index -1.
		/// </summary>
		/// <returns>The element in the collection at the current position of the enumerator.</returns>
		object IEnumerator.Current
		{
			[ApiVersion("2.0")]
			get { return ((IEnumerator<DataRow>)this).Current; }
		}

		/// <summary>
		/// Advances the enumerator to the next element of the collection.
		/// </summary>
		/// <returns>
		/// true if the enumerator was successfully advanced to the next element; false if the enumerator has passed the end of the collection.
		/// </returns>
		/// <exception cref="System.InvalidOperationException">The collection was modified after the enumerator was created.</exception>
		[ApiVersion("2.0")]
		public bool MoveNext()
		{
			// The implementation cursor sets the end; the index enumerator is only moved after it
			// to keep CurrentIndex in step.
			if (this.implCursor.MoveNext() == false)
			{
				return false;
			}

			if (rowindicesEnumerator != null)
			{
				rowindicesEnumerator.MoveNext();
			}
			return true;

		}

		/// <summary>
		/// Sets the enumerator to its initial position, which is before the first element in the collection.
		/// </summary>
		[ApiVersion("2.0")]
		public void Reset()
		{
			if (rowIndexes != null)
			{
				// A fresh enumerator is needed because the previous one cannot be rewound.
				rowindicesEnumerator = rowIndexes.GetEnumerator();
			}

			this.implCursor.Reset();
		}
		#endregion

#endregion IEnumerator
	}
}
