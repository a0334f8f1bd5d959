/*
 * Records the outcome of materializing a view in the compute engine: the engine table id, four
 * parallel lists (names, column ids, properties, origins) where index i describes the same column
 * in each, and the info and error codes from running the query. Static factories fill it by
 * copying a row reader into a new table, by running a type-checked create-view expression through
 * ExecuteQuery, by building empty tables, or by combining columns of existing tables. Instance
 * methods derive new results rather than changing this one, usually over the same view id and
 * engine columns. Serialization goes through GetObjectData and the private constructor, which must
 * use the same keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Threading;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Cxx
{
	/// <summary>
	/// Result of executing CxxQueryExecutor for create view.
	/// </summary>
	[Serializable, NotPersisted]
	internal sealed class CxxCreateViewResult : ISerializable
	{
        /// <summary>
        /// The four lists are parallel and are not checked for equal length here; ColumnCount,
        /// CreateColumns and StripColumnButDoNotRemoveInEngine size themselves from columnIds, so a
        /// shorter name, property or origin list makes them index past its end.
        /// </summary>
        private readonly ImmutableList<CxxColumnId> columnIds;
	    private readonly ImmutableList<string> columnNames;
        private readonly ImmutableList<ImmutableDataColumnProperties> properties;
	    private readonly ImmutableList<ColumnOrigin> columnOrigins;
        /// <summary>
        /// Engine table that holds every column in columnIds; derived results keep this id, so they
        /// share the same engine columns.
        /// </summary>
        private readonly CxxTableId viewId;
	    /// <summary>
	    /// Factories that are given no name store a fresh Guid string here, so such names do not
	    /// collide.
	    /// </summary>
	    private readonly string viewName;
	    /// <summary>
	    /// Both code fields stay None unless a query ran; the expression-based factories set them,
	    /// the With methods carry them over, and StripColumnButDoNotRemoveInEngine, Concatenate and
	    /// the updater overload of Create reset them to None.
	    /// </summary>
	    private readonly CxxQueryExecutionInfoCodes infoCodes;
	    private readonly CxxQueryExecutionErrorCodes errorCodes;
		/// <summary>
		/// Used only in ExecuteQuery, to log the parsed syntax tree of a query that failed.
		/// </summary>
		private static readonly log4net.ILog Logger =
			log4net.LogManager.GetLogger(typeof(CxxCreateViewResult));

		/// <summary>
		/// Wraps one existing data column as a one-column view over that column's own table, taking
		/// the name from its properties.
		/// </summary>
		internal CxxCreateViewResult(CxxDataColumn dc)
			: this(dc.TableId, dc.Properties.Name, dc.Id, dc.Properties, dc.ColumnOrigin)
		{
		}

		/// <summary>
		/// Builds a one-column result under a random Guid view name with no codes; the properties
		/// accessor is copied into an ImmutableDataColumnProperties so the result does not follow
		/// later changes through the accessor.
		/// </summary>
		internal CxxCreateViewResult(CxxTableId viewId, string columnName, CxxColumnId columnId, IDataPropertiesAccessor properties, ColumnOrigin columnOrigin)
			: this(Guid.NewGuid().ToString(),
				  viewId,
				  new ImmutableList<string>(new[] { columnName }),
				  new ImmutableList<CxxColumnId>(new[] { columnId }),
				  new ImmutableList<ImmutableDataColumnProperties>(new[] { new ImmutableDataColumnProperties(properties) }),
				  new ImmutableList<ColumnOrigin>(new[] { columnOrigin }),
                  CxxQueryExecutionInfoCodes.None,
                  CxxQueryExecutionErrorCodes.None)
		{
		}

        /// <summary>
        /// Stores the given lists as they are, with no copying or validation; every other
        /// constructor and factory ends here.
        /// </summary>
        internal CxxCreateViewResult(string viewName, CxxTableId viewId, ImmutableList<string> columnNames, ImmutableList<CxxColumnId> columnIds, ImmutableList<ImmutableDataColumnProperties> properties, ImmutableList<ColumnOrigin> columnOrigins, CxxQueryExecutionInfoCodes infoCodes = CxxQueryExecutionInfoCodes.None, CxxQueryExecutionErrorCodes errorCodes = CxxQueryExecutionErrorCodes.None)
		{
            this.viewName = viewName;
			this.properties = properties;
			this.columnIds = columnIds;
			this.columnNames = columnNames;
			this.columnOrigins = columnOrigins;
			this.viewId = viewId;
		    this.errorCodes = errorCodes;
		    this.infoCodes = infoCodes;
		}

		/// <summary>
		/// View name, view id, column names, column ids, properties, column origins and info and
		/// error codes are read back.
		/// </summary>
		private CxxCreateViewResult(SerializationInfo info, StreamingContext context)
		{
			viewName = info.GetString("viewName");
			viewId = (CxxTableId)info.GetValue("viewId", typeof(CxxTableId));
			columnNames = (ImmutableList<string>)info.GetValue("columnNames", typeof(ImmutableList<string>));
			columnIds = (ImmutableList<CxxColumnId>)info.GetValue("columnIds", typeof(ImmutableList<CxxColumnId>));
			properties = (ImmutableList<ImmutableDataColumnProperties>)info.GetValue("properties", typeof(ImmutableList<ImmutableDataColumnProperties>));
			columnOrigins = (ImmutableList<ColumnOrigin>)info.GetValue("columnOrigins", typeof(ImmutableList<ColumnOrigin>));
			// The enum codes come back through GetValue and a cast; each key string must match the
			// one written in GetObjectData.
			infoCodes = (CxxQueryExecutionInfoCodes)info.GetValue("infoCodes", typeof(CxxQueryExecutionInfoCodes));
			errorCodes = (CxxQueryExecutionErrorCodes)info.GetValue("errorCodes", typeof(CxxQueryExecutionErrorCodes));
		}

        public CxxQueryExecutionInfoCodes InfoCodes
        {
            get { return infoCodes; }
        }

        public CxxQueryExecutionErrorCodes ErrorCodes
        {
            get { return errorCodes; }
        }

        public ImmutableList<CxxColumnId> ColumnIds
        {
            get { return columnIds; }
        }

        /// <summary>
        /// The number of columns in the view.
        /// </summary>
        public int ColumnCount
        {
            // Counts from columnIds only; the other three lists are taken to have the same length.
            get { return columnIds.Count; }
        }

        public ImmutableList<string> ColumnNames
        {
            get { return columnNames; }
        }

        public ImmutableList<ImmutableDataColumnProperties> Properties
        {
            get { return properties; }
        }

        public CxxTableId ViewId
        {
            get { return viewId; }
        }

        public string ViewName
        {
            get { return viewName; }
        }

        public ImmutableList<ColumnOrigin> ColumnOrigins
        {
            get { return columnOrigins; }
        }

	    public static CxxCreateViewResult Create(
			DataRowReader reader,
			CxxSession session,
            IDataPropertyRegistry propertyRegistry,
			string tableName
			)
        {
            // Passing ulong.MaxValue selects the whole-reader path in the overload below, where
            // the reader is copied with reset requested.
            return Create(reader, session, propertyRegistry, tableName, ulong.MaxValue);
	    }

	    public static CxxCreateViewResult Create(
			DataRowReader reader,
			CxxSession session,
			IDataPropertyRegistry propertyRegistry,
			string tableName,
			ulong maxRowsToConsume
			)
		{
			var columnNames = new ImmutableListBuilder<string>();
			var ids = new ImmutableListBuilder<CxxColumnId>();
			var properties = new ImmutableListBuilder<ImmutableDataColumnProperties>();
			var columnOrigins = new ImmutableListBuilder<ColumnOrigin>();

            // Any limit below ulong.MaxValue copies only rows 0 to maxRowsToConsume - 1 through
            // CreateTableForPartOfReader, for example 1000 gives the first 1000 rows;
            // ulong.MaxValue copies the whole reader with the reset flag set to true.
            var table = maxRowsToConsume < ulong.MaxValue
                ? CxxDataTransfer.CreateTableForPartOfReader(reader, session, new PartialDataLoadReport(), 0, maxRowsToConsume)
                : CxxDataTransfer.CreateTable(reader, session, new PartialDataLoadReport(), true, maxRowsToConsume);

			// Table column i is taken to match the i-th column the reader enumerates; the counter
			// is a ulong because the table indexer takes one.
			ulong column = 0;
			foreach (DataRowReaderColumn readerCol in reader.Columns)
			{
				columnNames.Add(readerCol.Name);
                ids.Add(table[column]);
                // Properties pass through CreateForTypeCheck with the registry, unlike the
                // overload without a registry, which copies them directly.
                properties.Add(ImmutableDataColumnProperties.CreateForTypeCheck(readerCol.Properties, propertyRegistry));
				columnOrigins.Add(readerCol.ColumnOrigin);
				column++;
			}
            // No query ran here, so the codes stay None.
            return new CxxCreateViewResult(tableName, table.Id, columnNames.Build(), ids.Build(), properties.Build(), columnOrigins.Build());
		}

        /// <summary>
        /// Construct a CxxCreateViewResult from a data row reader. <see cref="Create(Elteno.Dxp.Data.DataRowReader,CxxSession,IDataPropertyRegistry,string)"/>
        /// </summary>
        /// <param name="reader">the data</param>
        /// <param name="session">session needed to construct the table from <paramref name="reader"/></param>
        /// <param name="maxRowsToConsume">maximum number of rows we want to consume</param>
        /// <param name="needsReset">if true attempt to reset the reader if this is known to be supported</param>
        /// <param name="tableName">table name</param>
        /// <returns>the result</returns>
        public static CxxCreateViewResult Create(DataRowReader reader,
			CxxSession session,
			string tableName,
            ulong maxRowsToConsume = ulong.MaxValue,
			bool needsReset = false)
		{
            // Same steps as the registry overload above, except that the reset flag is the
            // caller's and the properties are copied without a registry.
            var columnNames = new ImmutableListBuilder<string>();
            var ids = new ImmutableListBuilder<CxxColumnId>();
            var properties = new ImmutableListBuilder<ImmutableDataColumnProperties>();
            var columnOrigins = new ImmutableListBuilder<ColumnOrigin>();

            // needsReset reaches only the whole-reader branch; a row limit below ulong.MaxValue
            // takes the partial path, which has no reset parameter.
            var table = maxRowsToConsume < ulong.MaxValue 
                ?   CxxDataTransfer.CreateTableForPartOfReader(reader, session, new PartialDataLoadReport(), 0, maxRowsToConsume)
                    : CxxDataTransfer.CreateTable(reader, session, new PartialDataLoadReport(), needsReset, maxRowsToConsume);

            ulong column = 0;
            foreach (DataRowReaderColumn readerCol in reader.Columns)
            {
                columnNames.Add(readerCol.Name);
                ids.Add(table[column]);
                properties.Add(new ImmutableDataColumnProperties(readerCol.Properties));
                columnOrigins.Add(readerCol.ColumnOrigin);
                column++;
            }
            return new CxxCreateViewResult(tableName, table.Id, columnNames.Build(), ids.Build(), properties.Build(), columnOrigins.Build());
        }

        public static CxxCreateViewResult Create(
			CreateViewExpressionTypeChecked expression,
			Metadata metaData,
			CxxSession session,
			bool importMode = false,
			CancellationToken? cancellationToken = null)
        {
            // Import mode is the only flag this overload can set; otherwise the query runs with no
            // flags.
            var flags = importMode ? CxxQueryExecutorFlags.ImportMode : CxxQueryExecutorFlags.None;

            // ExecuteQuery either returns a fully created table with at least as many columns as
            // the expression names, or removes the table and throws.
            var viewId = ExecuteQuery(expression, metaData, session, flags, out CxxQueryExecutionInfoCodes infoCodes,
                    out CxxQueryExecutionErrorCodes errorCodes, cancellationToken);
            
            // Takes the first N current column ids of the new table, with N the number of view
            // column names; if the engine created more columns, the extra ones are left out of the
            // result.
            var ids = new ImmutableList<CxxColumnId>(session.ColumnManager.Tables.GetFirstCurrentColumnIds(viewId, (ulong)expression.ViewColumnNames.Count));

            // Names, properties and origins come from the type-checked expression unchanged, so
            // their order must match the engine's column order.
            return new CxxCreateViewResult(expression.ViewName, viewId, expression.ViewColumnNames, ids, expression.ColumnProperties, expression.ColumnOrigins, infoCodes, errorCodes);
        }

        /// <summary>
        /// Like the expression overload, but with no import mode or cancellation, and it appends
        /// one Boolean column built from the marking set after the query columns.
        /// </summary>
        public static CxxCreateViewResult Create(
		    CreateViewExpressionTypeChecked expression,
		    Metadata metaData,
		    CxxSession session,
		    IndexSet markingColumn,
		    string markingColumnName)
		{
	        const CxxQueryExecutorFlags flags =
                CxxQueryExecutorFlags.None;
			var viewId = ExecuteQuery(expression, metaData, session, flags, out CxxQueryExecutionInfoCodes infoCodes,
                    out CxxQueryExecutionErrorCodes errorCodes);
			var names = new ImmutableListBuilder<string>(expression.ViewColumnNames);
			names.Add(markingColumnName);
			var ids = new ImmutableListBuilder<CxxColumnId>(session.ColumnManager.Tables.GetFirstCurrentColumnIds(viewId, (ulong)expression.ViewColumnNames.Count));
			// TransferIndexSet writes the marking into the view table and returns the new column's
			// id; with 3 view columns the marking lands at index 3 in all four lists.
			ids.Add(CxxDataTransfer.TransferIndexSet(viewId, markingColumn, session));
			var properties = new ImmutableListBuilder<ImmutableDataColumnProperties>(expression.ColumnProperties);
			properties.Add(ImmutableDataColumnProperties.Create(DataType.Boolean));
		    var columnOrigins = new ImmutableListBuilder<ColumnOrigin>(expression.ColumnOrigins);
		    // Marks the appended column as coming from an index set, keeping the four lists the
		    // same length.
		    columnOrigins.Add(ColumnOrigin.IndexSet);

			return new CxxCreateViewResult(expression.ViewName, viewId, names.Build(), ids.Build(), properties.Build(), columnOrigins.Build(), infoCodes, errorCodes);
		}

		/// <summary>
		/// Produces an empty table shaped like the expression's columns without running its query.
		/// </summary>
		public static CxxCreateViewResult CreateEmptyTable(CreateViewExpressionTypeChecked createViewExpression, CxxSession session)
		{
            return CreateEmptyTable(session, createViewExpression.ViewName, createViewExpression.ViewColumnNames, createViewExpression.ColumnProperties, createViewExpression.ColumnOrigins);
		}

        /// <summary>
        /// Builds a table with no columns; the builder is disposed once BuildTable has returned the
        /// id.
        /// </summary>
        public static CxxCreateViewResult CreateEmptyTable(CxxSession session)
		{
            using (var builder = new CxxTableBuilder(session))
            {
                return CreateExistingEmptyTable(builder.BuildTable());
            }
        }

	    /// <summary>
	    /// Wraps an existing table id with empty lists and a random name; the table's real columns
	    /// are not read, so ColumnCount is 0 whatever the table holds.
	    /// </summary>
	    public static CxxCreateViewResult CreateExistingEmptyTable(CxxTableId id)
        {
            return new CxxCreateViewResult(
                Guid.NewGuid().ToString(),
                id,
                ImmutableList<string>.Empty,
                ImmutableList<CxxColumnId>.Empty,
                ImmutableList<ImmutableDataColumnProperties>.Empty,
                ImmutableList<ColumnOrigin>.Empty,
                CxxQueryExecutionInfoCodes.None,
                CxxQueryExecutionErrorCodes.None);
	    }

        public static CxxCreateViewResult CreateEmptyTable(CxxSession session, ImmutableList<string> names, ImmutableList<ImmutableDataColumnProperties> properties, ImmutableList<ColumnOrigin> columnOrigins)
        {
            // Same as the private overload, with a fresh Guid as the view name.
            return CreateEmptyTable(session, Guid.NewGuid().ToString(), names, properties, columnOrigins);
        }

	    public static CxxCreateViewResult CreateEmptyTable(CxxSession session, ImmutableList<ImmutableDataColumnProperties> properties, ImmutableList<ColumnOrigin> columnOrigins)
	    {
	        // Column names are taken from each property's Name, so names and properties agree by
	        // construction.
	        return CreateEmptyTable(session, Guid.NewGuid().ToString(), new ImmutableList<string>(properties.Select(p => p.Name)), properties, columnOrigins);
	    }

        /// <summary>
        /// For each property, opens a row writer of the matching engine type and at once ends its
        /// stream, giving one zero-row column per property in list order.
        /// </summary>
        private static CxxCreateViewResult CreateEmptyTable(CxxSession session, string viewName, ImmutableList<string> names, ImmutableList<ImmutableDataColumnProperties> properties, ImmutableList<ColumnOrigin> origins)
        {
            using (var builder = new CxxTableBuilder(session))
            {
                foreach (var colProp in properties)
                {
                    builder.GetRowValuesWriter(colProp.DataType.CxxDataType).SetEndOfStream();
                }
                var id = builder.BuildTable();
                // All current column ids of the new table are read back; their order is taken to
                // follow the order of the writers above, so ids line up with names and properties.
                var ids = new ImmutableList<CxxColumnId>(session.ColumnManager.Tables.GetAllCurrentColumnIds(id));
                return new CxxCreateViewResult(viewName, id, names, ids, properties, origins);
            }
        }

        /// <summary>
        /// Places the columns of several results side by side in one new table (columns are
        /// appended, rows are not): each input column is copied into the fresh table and its
        /// metadata appended in input order. An empty list gives a table with no columns. Codes are
        /// reset to None.
        /// </summary>
        public static CxxCreateViewResult Concatenate(
			CxxSession session,
			string viewName,
			IList<CxxCreateViewResult> viewResults)
		{
			var columnManager = session.ColumnManager;

			CxxTableId tableId;
            // The target table starts with no columns; the copies below are its only columns.
            using (var builder = new CxxTableBuilder(session))
            {
                tableId = builder.BuildTable();
            }

			var names = new ImmutableListBuilder<string>();
			var ids = new ImmutableListBuilder<CxxColumnId>();
			var properties = new ImmutableListBuilder<ImmutableDataColumnProperties>();
			var columnOrigins = new ImmutableListBuilder<ColumnOrigin>();

			foreach (var viewResult in viewResults)
			{
				names.AddRange(viewResult.ColumnNames);
                // AddColumnCopy adds a copy of each source column to the new table and returns the
                // copy's id, so the result does not point into the source tables.
                ids.AddRange(viewResult.ColumnIds.Select(id => columnManager.AddColumnCopy(tableId, id)));
				properties.AddRange(viewResult.Properties);
				columnOrigins.AddRange(viewResult.ColumnOrigins);
			}

			return new CxxCreateViewResult(viewName, tableId, names.Build(), ids.Build(), properties.Build(), columnOrigins.Build());
		}

#pragma warning disable CS1574
        /// <summary>
        /// Note: there may possibly be an issue with reset timing if this is used for data functions
        /// </summary>
        public static CxxCreateViewResult CreateSingleTableFromUnownedColumns(CxxSession session, string viewName, IList<CxxDataColumn> dataColumns)
        {
            // With no columns there is no first table to reuse, so a new empty table is returned.
            if (dataColumns.Count == 0)
            {
                return CreateEmptyTable(session);
            }
            // Table removals below go through this new manager, while the column copies go through
            // session.ColumnManager.
            var columnManager = new CxxColumnManager(session);
		    CxxDataColumn firstColumn = dataColumns[0];
		    CxxTableId tableId = firstColumn.TableId;
		    // Decides the mode: when every column already lives in the first column's table, ids
		    // are reused as they are and nothing is copied or removed.
		    bool allColumnsInFirstColumnsTable = true;
            foreach (CxxDataColumn dc in dataColumns)
            {
                if (dc.TableId != tableId)
                {
                    allColumnsInFirstColumnsTable = false;
                    break;
                }
            }
            var columnNames = new ImmutableListBuilder<string>();
            columnNames.Add(firstColumn.Properties.Name);
            var columnIds = new ImmutableListBuilder<CxxColumnId>();
            columnIds.Add(firstColumn.Id);
            var properties = new ImmutableListBuilder<ImmutableDataColumnProperties>();
            properties.Add(new ImmutableDataColumnProperties(firstColumn.Properties));
            var columnOrigins = new ImmutableListBuilder<ColumnOrigin>();
            columnOrigins.Add(firstColumn.ColumnOrigin);
            // A set, so a source table that supplies several columns is removed once.
            var cloneTablesToRemove = new HashSet<CxxTableId>();
	        var columnManagerForTransfers = session.ColumnManager;
            // Starts at 1 because the first column was added above and its table becomes the
            // result's table in both modes.
            for (int i = 1; i<dataColumns.Count; i++)
            {
                var dc = dataColumns[i];
                // When mixing tables, the first column's table may hold only the first column;
                // tables A, B, A or A, A, B both throw here, while A, B, C passes.
                if (dc.TableId == tableId && !allColumnsInFirstColumnsTable)
                {
                    throw ExceptionHelper.InvalidOperation("If some of the columns to add belong to the same table as the first column they should all belong to that table");
                }
                columnNames.Add(dc.Properties.Name);
                properties.Add(new ImmutableDataColumnProperties(dc.Properties));
                columnOrigins.Add(dc.ColumnOrigin);
                if (allColumnsInFirstColumnsTable)
                {
                    columnIds.Add(dc.Id);
                }
                else
                {
                    // Copies the column into the first column's table and queues its source table
                    // for removal.
                    columnIds.Add(columnManagerForTransfers.AddColumnCopy(tableId, dc.Id));
                    cloneTablesToRemove.Add(dc.TableId);
                }
            }
            // Removal runs only after all copies, so a source table that supplies several columns
            // stays until each has been copied.
            foreach (CxxTableId tableToRemove in cloneTablesToRemove)
            {
                columnManager.Tables.Remove(tableToRemove);
            }
            // The view id is the first column's table, which now also holds any copied columns.
            return new CxxCreateViewResult(viewName, tableId, columnNames.Build(), columnIds.Build(), properties.Build(), columnOrigins.Build());
        }
#pragma warning restore CS1574

        /// <summary>
        /// Drops entry index from all four lists while leaving the engine column in the view table;
        /// index must be in 0 to ColumnCount - 1. With 4 columns and index 1, entries 0, 2 and 3
        /// are kept. Codes are reset to None.
        /// </summary>
        public CxxCreateViewResult StripColumnButDoNotRemoveInEngine(int index)
		{
            int newColumnCount = columnIds.Count - 1;
            var names = new ImmutableListBuilder<string>(newColumnCount);
			var ids = new ImmutableListBuilder<CxxColumnId>(newColumnCount);
			var props = new ImmutableListBuilder<ImmutableDataColumnProperties>(newColumnCount);
			var origs = new ImmutableListBuilder<ColumnOrigin>(newColumnCount);
			for (int i = 0; i < index; i++)
			{
				names.Add(columnNames[i]);
				ids.Add(columnIds[i]);
				props.Add(properties[i]);
				origs.Add(columnOrigins[i]);
			}
			// The second loop skips index itself and copies the rest, keeping their relative
			// order.
			for (int i = index + 1; i < columnIds.Count; i++)
			{
				names.Add(columnNames[i]);
				ids.Add(columnIds[i]);
				props.Add(properties[i]);
				origs.Add(columnOrigins[i]);
			}
			return new CxxCreateViewResult(viewName, viewId, names.Build(), ids.Build(), props.Build(), origs.Build());
		}

        /// <summary>
        /// Applies updater i to the properties of column i, pairing them in step; at least as many
        /// updaters as columns are expected, and any extra updaters are never used. Names, ids and
        /// origins are kept, and codes are reset to None.
        /// </summary>
        public static CxxCreateViewResult Create(CxxCreateViewResult result, IEnumerable<PropertiesUpdater> updaters)
        {
            var properties = new ImmutableListBuilder<ImmutableDataColumnProperties>();
            using (IEnumerator<PropertiesUpdater> enumerator = updaters.GetEnumerator())
            {
                foreach (var prop in result.Properties)
                {
                    enumerator.MoveNext();
                    properties.Add(enumerator.Current(prop));
                }
            }
            return new CxxCreateViewResult(result.ViewName, result.ViewId, result.ColumnNames, result.ColumnIds, properties.Build(), result.ColumnOrigins);
        }

        /// <summary>
        /// Builds a parsed SELECT of the given columns by name, qualified by ViewName, with a where
        /// clause that keeps the first numberOfRows rows, type-checks it against this result and
        /// runs it through Create, giving a new engine table. An empty column list gives an empty
        /// table without a query.
        /// </summary>
        public CxxCreateViewResult CreateLimitedCopy(uint numberOfRows, GlobalMethodRegistry globalMethodRegistry, CxxSession session, List<CxxDataColumn> columns)
        {
            if (columns.Count == 0)
            {
                return CreateEmptyTable(session);
            }
            var items = new ImmutableListBuilder<ParsedSelectItem>();
            foreach (var col in columns)
            {
                var name = col.Properties.Name;
                items.Add(ParsedSelectItem.Column(new QualifiedName(name, ViewName), name));
            }
            var select = new ParsedSelectStatement(
                new ParsedSelectClause(items.Build(), false, false, false, null),
                new ParsedFromClause(new ParsedViewObject(ViewName, null), ImmutableList<ParsedUnpivotExpression>.Empty),
                new ParsedWhereClause(ParsedSelectItem.FirstNWhere((int)numberOfRows)), null,
                null);
            // The limited copy gets a fresh Guid view name so it does not collide with this view's
            // name.
            var cv = CreateViewExpressionParsed.Create(Guid.NewGuid().ToString(), new QueryExpressionParsed(select, null));
            var createViewExpressionTypeChecked =
                cv.CreateTypecheckedExpression(new QualifiedTypeCheckContext(this, EmptyDataPropertyRegistry.Instance, globalMethodRegistry, session), ViewName);
            // The metadata is built from this result so the query can resolve ViewName and its
            // columns.
            var metaData = new MetadataBuilder(EmptyDataPropertyRegistry.Instance);
            metaData.Add(session, globalMethodRegistry, this);
            return Create(createViewExpressionTypeChecked, metaData.Build(), session);
        }

        /// <summary>
        /// Replaces only the properties; the column name list is kept as is, unlike
        /// WithNewColumnNames, which rewrites both. The count is not checked against the other
        /// lists.
        /// </summary>
        public CxxCreateViewResult WithNewProperties(ImmutableList<ImmutableDataColumnProperties> properties)
	    {
            return new CxxCreateViewResult(viewName, viewId, columnNames, columnIds, properties, columnOrigins, infoCodes, errorCodes);
        }

        /// <summary>
        /// Needs exactly one name per column; with 3 properties, 2 names throw. Each property is
        /// rebuilt with its new name, so the name list and the property names agree afterwards.
        /// Codes are kept.
        /// </summary>
        public CxxCreateViewResult WithNewColumnNames(ImmutableList<string> newColumnNames)
        {
            if (newColumnNames.Count != properties.Count)
            {
                throw new InvalidOperationException("Column names count mismatch");
            }

            var updatedProperties = new ImmutableListBuilder<ImmutableDataColumnProperties>();
            for (int i = 0; i < newColumnNames.Count; i++)
            {
                var builder = new ImmutableDataColumnPropertiesBuilder(properties[i]);
                builder.Name = newColumnNames[i];
                updatedProperties.Add(builder.Build());
            }
            return new CxxCreateViewResult(viewName, viewId, newColumnNames, columnIds, updatedProperties.Build(), columnOrigins, infoCodes, errorCodes);
        }
	    /// <summary>
	    /// A count at or above ColumnCount returns this same instance; otherwise the first
	    /// columnCount entries of each list are kept over the same view id, and 0 gives empty
	    /// lists.
	    /// </summary>
	    public CxxCreateViewResult WithNFirstColumns(int columnCount)
        {
            if (columnCount >= columnIds.Count)
                return this;

            return new CxxCreateViewResult(viewName,
                viewId,
                new ImmutableList<string>(columnNames.Take(columnCount)),
                new ImmutableList<CxxColumnId>(columnIds.Take(columnCount)),
                new ImmutableList<ImmutableDataColumnProperties>(properties.Take(columnCount)),
                new ImmutableList<ColumnOrigin>(columnOrigins.Take(columnCount)),
                infoCodes,
                errorCodes);
        }

        /// <summary>
        /// Creates one CxxDataColumn per index, each bound to ViewId and built from the matching
        /// entries of the four lists.
        /// </summary>
        public List<CxxDataColumn> CreateColumns(CxxSession session, GlobalMethodRegistry globalMethodRegistry)
	    {
	        var list = new List<CxxDataColumn>(columnIds.Count);
	        for (int i = 0; i < columnIds.Count; i++)
	        {
	            var column = CxxDataColumn.Create(session, globalMethodRegistry, properties[i], columnIds[i], ViewId, columnNames[i], columnOrigins[i]);
	            list.Add(column);
	        }
            return list;
        }

        /// <summary>
        /// Returns number of rows in the created table.
        /// </summary>
        public int GetRowCount(CxxSession session)
        {
            if (columnIds.Count == 0)
            {
                return 0; // Compute engine doesn't like an empty table anyway, so optimize.
            }
            // Runs a row-count SELECT over the view table as a one-row, one-column query and casts
            // the value to int.
            string innerQuery = SimplifiedQueryBuilder.RowCount<SimplifiedQueryBuilder.SelectItemBuilder>(SimplifiedQueryBuilder.Select).From(viewId).Query;
            return (int)CxxQueryExecutorUtilities.CalculateSingleRowOneColumn(session, new CxxSelectStatement(innerQuery), null);
        }

        /// <summary>
        /// Linear search with ordinal string equality; if a name repeats, the first match wins, and
        /// a missing name throws.
        /// </summary>
        public CxxColumnId GetIdentifier(string name)
        {
            for (int i = 0; i < columnNames.Count; i ++)
            {
                if (columnNames[i] == name)
                {
                    return columnIds[i];
                }
            }
            throw new InvalidOperationException("Invalid name.");
        }

        /// <summary>
        /// Writes only the values that the serialization constructor reads. The key strings
        /// must match those in that constructor. A field added here also has to be read there, or
        /// it is lost on a round trip.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Keys must match those read in the private constructor.
            info.AddValue("viewName", viewName);
            info.AddValue("viewId", viewId);

            info.AddValue("columnNames", columnNames);
            info.AddValue("columnIds", columnIds);
            info.AddValue("properties", properties);
            info.AddValue("columnOrigins", columnOrigins);
            info.AddValue("infoCodes", infoCodes);
            info.AddValue("errorCodes", errorCodes);
        }

        /// <summary>
        /// Runs the type-checked expression as a create-view query and returns the new table id,
        /// which the caller then owns. Any status other than Finished removes a partly built table
        /// and throws: ProgressCanceledException on cancel, QueryExecutionException otherwise. A
        /// successful run that creates too few columns also removes the table and throws.
        /// </summary>
        private static CxxTableId ExecuteQuery(
			CreateViewExpressionTypeChecked expression,
			Metadata metaData,
			CxxSession session,
			CxxQueryExecutorFlags flags,
			out CxxQueryExecutionInfoCodes infoCodes,
			out CxxQueryExecutionErrorCodes errorCodes,
            CancellationToken? cancellationToken = null)
        {
            using (var context = new CxxQueryExecutionContext(session))
            {
                // The low-level query is built inside the execution context, which is disposed
                // only after the executor is.
                CxxSelectStatement low = expression.CreateLowLevelQuery(session, metaData, context);
                try
                {
                    using (var exec = new CxxQueryExecutor(session, low, flags, context, true))
                    {
                        // With no token the executor gets none, so the query cannot be cancelled
                        // this way.
                        if (cancellationToken != null)
                        {
                            exec.SetCancelToken(cancellationToken.Value);
                        }
                        CxxQueryExecutionStatus status = exec.CreateView();
                        // Codes are captured right after CreateView so they are set before any
                        // failure check.
                        infoCodes = exec.InfoCodes;
                        errorCodes = exec.ErrorCodes;
                        CxxTableId tableId = exec.GetMaterializedTable();
                        if (status != CxxQueryExecutionStatus.Finished)
                        {
                            // CxxTableId.None means nothing was materialized, so there is nothing
                            // to remove.
                            if (tableId != CxxTableId.None)
                            {
                                session.ColumnManager.Tables.Remove(tableId);
                            }
                            string message = "Failed to execute query: " + exec.ErrorCodes;
                            // A cancellation throws ProgressCanceledException, which the catch
                            // below does not handle, so it is not logged.
                            if (status == CxxQueryExecutionStatus.Cancelled)
                                throw new ProgressCanceledException();
                                
                            throw new QueryExecutionException(message);

                        }
                        // The engine must have created at least one column per requested view
                        // name; for example 2 columns for 3 names removes the table and throws.
                        int createdColumnCount = (int)session.ColumnManager.Tables.GetCurrentColumnCount(tableId);
                        if (createdColumnCount < expression.ViewColumnNames.Count)
                        {
                            session.ColumnManager.Tables.Remove(tableId);
                            throw ExceptionHelper.InvalidOperation("{0} columns created, {1} requested", createdColumnCount,
                                expression.ViewColumnNames.Count);
                        }
                        // Codes are read again after the checks, so the values returned belong to
                        // the finished run.
                        infoCodes = exec.InfoCodes;
                        errorCodes = exec.ErrorCodes;
                        return tableId;
                    }
                }
                catch (QueryExecutionException)
                {
                    // Only QueryExecutionException is logged here, with the parsed syntax tree,
                    // and then rethrown unchanged.
                    Logger.ErrorFormat("Failed to execute query: {0}", expression.TypecheckedSyntaxTree.Parsed);
                    throw;
                }
            }
        }
	}
}
