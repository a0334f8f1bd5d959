/*
 * Exposes the rows of the source table in two ways: row by row through cursors, or as a Cxx view
 * that the engine builds itself. The constructor resolves the table by id; if it is found, it
 * makes one reader column per included column, with its origin and value cursor, and keeps the
 * selection. If it is missing, it creates an empty Cxx table and no columns. ResetCore builds the
 * row cursor, filtered by the selection, that MoveNextCore advances; it runs once at construction.
 * TryCreateCxxRepresentation builds a CREATE VIEW query instead, and Dispose releases the cursor,
 * the selection resources and the empty table.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Hub;

namespace Elteno.Dxp.Data.Import;

[DoNotUseOutsideAssembly]
internal sealed class DataTableDataSourceReader : DataRowReader
{
	/// <summary>
	/// Kept in step with cursors: cursors[i] is columns[i].Cursor.
	/// </summary>
	private readonly List<DataRowReaderColumn> columns;

	private readonly DataValueCursor[] cursors;

	private readonly DataTable dataTable;

	private readonly ImmutableList<DataColumn> columnsToInclude;

	/// <summary>
	/// Set only when the source table was not found; Dispose removes it from the session.
	/// </summary>
	private CxxTable emptyTable;
	private readonly GlobalMethodRegistry methodRegistry;

	private readonly IDataPropertyRegistry propertyRegistry;

	private readonly ResultProperties resultProperties;

	private readonly Selection selection;

	private readonly CxxSession session;

	private DataRowCursor2 rowCursor;

	/// <summary>
	/// Collects resources registered while building selection filters and views; Dispose releases
	/// them and sets it to null.
	/// </summary>
	private DisposableCollection disposable = new DisposableCollection();

	public DataTableDataSourceReader(DataTableDataSource dataSource, ImportContext importContext)
	{
		DataManager manager = importContext.GetServiceInternal<DataManager>();
		this.session = importContext.GetService<CxxSession>();
		this.methodRegistry = importContext.GetService<GlobalMethodRegistry>();
		this.propertyRegistry = importContext.GetService<IDataPropertyRegistry>();
		this.columns = new List<DataRowReaderColumn>();

		// On a miss, dataTable is null and columnsToInclude stays null.
		if (manager.Tables.TryGetValue(dataSource.DataTableId, out dataTable))
		{
			columnsToInclude = dataSource.GetIncludedColumnsAndProperties(manager.Properties, dataTable, out resultProperties);
			foreach (DataColumn column in columnsToInclude)
			{
				ColumnOrigin origin;
				// Uses the implementation column's origin when there is one; otherwise it combines
				// the origin of each metadata hierarchy level, so three levels give one origin
				// built from three.
				if (column.ImplementationColumn != null)
				{
					origin = column.ImplementationColumn.ColumnOrigin;
				}
				else
				{
					var hierarchy = column.GetMetadataHierarchy();
					var levelOrigins = new ImmutableListBuilder<ColumnOrigin>();
					for (var i = 0; i < hierarchy.LevelCount; i++)
					{
						levelOrigins.Add(hierarchy.GetLevelOrigin(i));
					}
					origin = ColumnOrigin.Combine(levelOrigins.Build());
				}

				DataRowReaderColumn col = new DataRowReaderColumn(column.Name, column.DataType, column.Properties.Propagate(importContext), DataValueCursor.Create(column), origin);
				columns.Add(col);
			}
			this.selection = dataSource.Selection;
		}
		else
		{
			resultProperties = new ResultProperties();
			emptyTable = CxxTable.CreateEmptyTable(session);
		}

		// Zero-length when the table is missing or no columns are included, which makes ResetCore
		// build an empty cursor.
		this.cursors = new DataValueCursor[this.columns.Count];
		for (var i = 0; i < this.columns.Count; i++)
		{
			this.cursors[i] = this.columns[i].Cursor;
		}

		this.ResetCore();
	}

	/// <summary>
	/// Builds CREATE VIEW &lt;unique name&gt; AS SELECT cols FROM (SELECT cols FROM table WHERE
	/// selection) AS SubQuery&lt;guid&gt; with an optional row-index range. A fresh GUID in each
	/// name keeps views and subquery aliases distinct across calls.
	/// </summary>
	internal static CxxCreateViewResult CreateView(DataTable dataTable, IDataPropertyRegistry propertyRegistry, Selection selection, ImmutableList<DataColumn> columnsToInclude, CxxSession session, DisposableCollection disposableCollection, long exclusiveStartRowIndex, ulong maxRowsThatWillBeRead)
	{
		if (columnsToInclude.Count == 0)
		{
			return CxxCreateViewResult.CreateEmptyTable(session);
		}

		var qualifiedTypeCheckContextBase = new QualifiedTypeCheckContext(dataTable);
		qualifiedTypeCheckContextBase.Add(dataTable.TableGroup);

		var metaDataBuilder = new MetadataBuilder(propertyRegistry);
		metaDataBuilder.Add(dataTable.TableGroup);

		StringBuilder stringBuilder = new StringBuilder("CREATE VIEW ");

		StringBuilder subQueryBuilder = new StringBuilder("SELECT ");

		string subQueryName = "SubQuery" + Guid.NewGuid().ToString();

		Computations.Internals.Utilities.AppendIdentifier(stringBuilder, "DataTableDataSource" + Guid.NewGuid().ToString());
		stringBuilder.Append(" AS SELECT ");

		bool first = true;
		// One function per selected column, in select-list order, applied by index to the view's
		// column properties below.
		List<Func<ImmutableDataColumnProperties, ImmutableDataColumnProperties>> propertyDefaults = new List<Func<ImmutableDataColumnProperties, ImmutableDataColumnProperties>>();
		foreach (DataColumn column in columnsToInclude)
		{
			if (first)
			{
				first = false;
			}
			else
			{
				stringBuilder.Append(", ");
				subQueryBuilder.Append(", ");
			}

			Computations.Internals.Utilities.AppendIdentifier(subQueryBuilder, column.Name, dataTable.Name);
			Computations.Internals.Utilities.AppendAlias(subQueryBuilder, column.Name); //Ensures keywords are escaped

			Computations.Internals.Utilities.AppendIdentifier(stringBuilder, column.Name, subQueryName);
			Computations.Internals.Utilities.AppendAlias(stringBuilder, column.Name); //Ensures keywords are escaped

			propertyDefaults.Add((initialProps) =>
			{
				ImmutableDataColumnPropertiesBuilder builder = new ImmutableDataColumnPropertiesBuilder(initialProps);
				builder.ExternalId = column.Properties.ExternalId;
				builder.ExternalName = column.Properties.ExternalName;
				// Copies the external id and name from the source column and resets the comparer
				// to the data type's default.
				builder.Comparer = builder.DataType.DefaultComparer;
				return builder.Build();
			});
		}

		subQueryBuilder.Append(" FROM ");
		Computations.Internals.Utilities.AppendIdentifier(subQueryBuilder, dataTable.Name);

		if (selection != null)
		{
			subQueryBuilder.Append(" WHERE ");

			// The callback registers any extra columns the selection's filter introduces with both
			// the type check context and the metadata.
			string result = selection.GetWhereQuery(dataTable, disposableCollection,
				(name, type, id, origin) =>
				{
					qualifiedTypeCheckContextBase.AddAdditionalColumn(name, type.DefaultProperties, origin);
					metaDataBuilder.AddAdditionalColumn(name, id, type.DefaultProperties);
				});

			subQueryBuilder.Append(result);
		}

		stringBuilder.Append(" FROM (");
		stringBuilder.Append(subQueryBuilder);
		stringBuilder.Append(") AS ");
		Computations.Internals.Utilities.AppendIdentifier(stringBuilder, subQueryName);


		// A range is added only when the row count is bounded. For example start 100 and max 50
		// give _InternalRowIndex() > 100 AND _InternalRowIndex() <= 150; start 0 gives only <= 50.
		if (maxRowsThatWillBeRead < UInt64.MaxValue)
		{
			stringBuilder.Append(" WHERE ");
			if (exclusiveStartRowIndex > 0)
			{
				stringBuilder.Append("_InternalRowIndex");
				stringBuilder.Append("() > ");
				stringBuilder.Append(exclusiveStartRowIndex);
				stringBuilder.Append(" AND ");
			}
			stringBuilder.Append("_InternalRowIndex");
			stringBuilder.Append("() <= ");
			stringBuilder.Append(exclusiveStartRowIndex + (long)maxRowsThatWillBeRead);
		}

		var query = CxxCreateViewResult.Create(
			CreateViewExpressionParsed.Create(
				stringBuilder.ToString()).CreateTypecheckedExpression(qualifiedTypeCheckContextBase, dataTable.Name),
			metaDataBuilder.Build(),
			session,
			true);

		var propertiesBuilder = new ImmutableListBuilder<ImmutableDataColumnProperties>();
		// Relies on the view having one property entry per included column, in the same order as
		// propertyDefaults.
		for (int i = 0; i < query.Properties.Count; i++)
		{
			propertiesBuilder.Add(propertyDefaults[i](query.Properties[i]));
		}

		var result2 = query.WithNewProperties(propertiesBuilder.Build());
		return result2;
	}

	[DoNotUseOutsideAssembly]
	internal override bool TryCreateCxxRepresentation(CxxSession session, long exclusiveStartRowIndex, ulong maxRowsThatWillBeRead, AsyncImport.PendingViewRequestsManager pendingViewRequestsManager, out CxxTable table)
	{
		if (pendingViewRequestsManager != null)
		{
			throw ExceptionHelper.InvalidOperation("Data table data source should be represented with an existing view and not need import.");
		}

		if (emptyTable != null)
		{
			table = this.session.ColumnManager.CloneTable(emptyTable);
			return true;
		}

		if (this.columnsToInclude.Count == 0)
		{
			table = null;
			return false;
		}

		var result = CreateView(dataTable, propertyRegistry, selection, columnsToInclude, this.session, this.disposable, exclusiveStartRowIndex, maxRowsThatWillBeRead);
		table = new CxxTable(result.ViewId, result.ColumnIds);
		return true;
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			// The row cursor goes first; the collection of resources and the empty table follow.
			this.rowCursor?.Dispose();
			if (this.disposable != null)
			{
				this.disposable.Dispose();
				this.disposable = null;
			}

			if (emptyTable != null)
			{
				new CxxColumnManager(session).Tables.Remove(emptyTable.Id);
				emptyTable = null;
			}
		}
		base.Dispose(disposing);
	}

	protected override IEnumerable<DataRowReaderColumn> GetColumnsCore()
	{
		return this.columns;
	}

	protected override ResultProperties GetResultPropertiesCore()
	{
		return this.resultProperties;
	}

	protected override bool MoveNextCore()
	{
		// Throws when no row cursor has been built.
		if (this.rowCursor == null)
		{
			throw new System.InvalidOperationException("MoveNext called with no row cursor.");
		}

		return this.rowCursor.MoveNext();
	}

	/// <summary>
	/// Disposes any previous cursor and builds a fresh one, so a reset restarts enumeration. With
	/// no columns it creates an empty cursor keyed to the table's low-level id, or to the empty
	/// table's id when the table is missing.
	/// </summary>
	protected override void ResetCore()
	{
		if (this.rowCursor != null)
		{
			this.rowCursor.Dispose();
			this.rowCursor = null;
		}

		if (this.cursors.Length != 0)
		{
			var builder = new DataRowCursorBuilder(this.dataTable);
			builder.Add(this.cursors);
			builder.Where(this.selection, this.dataTable, this.disposable);
			this.rowCursor = builder.Build();
		}
		else
		{
			//For now emptyTable cannot be null here
			this.rowCursor = DataRowCursor2.CreateEmpty(methodRegistry, propertyRegistry, session, this.dataTable != null ? dataTable.LowLevelId : emptyTable.Id);
		}
	}

}
