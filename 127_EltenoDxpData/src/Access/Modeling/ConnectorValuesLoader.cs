/*
 * Reads the values of one column of a table from an external data source and returns them as a
 * plain list, sorted ascending by that column. Either constructor gathers the same five pieces of
 * connection state: execution context, cache settings, transient credentials, data source link and
 * adapter schema. TryLoadDistinctValues uses them to build a query, adapt it for join views and
 * run it. It then wraps the single result column in a temporary view and copies each row's value
 * into the list. Failures come back as a DataAdapterError with the list set to null; success
 * returns null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.QueryExecution;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access.Loader;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Formats.Sbdf;
using Elteno.Dxp.Data.Formats.Stdf;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Modeling
{
	/// <summary>
	/// Loads values from an external data source and expose them as a C# list. Internal use only.
	/// </summary>
	internal class ConnectorValuesLoader
	{
		private readonly DataAdapterExecutionContext executionContext;
		private readonly CacheSettingsForDataAccessSource cacheSettings;
		private readonly AdapterCredentials transientCredentials;
		private readonly DataAccessDataSourceLink dataSourceLink;
		private readonly AdapterDataSchema adapterDataSchema;
		private readonly DataTableSchema schema;

		/// <summary>
		/// Takes every piece of connection state directly, so the caller must pass a table schema
		/// that belongs to the given adapter schema.
		/// </summary>
		public ConnectorValuesLoader(DataAdapterExecutionContext executionContext, CacheSettingsForDataAccessSource cacheSettings, AdapterCredentials transientCredentials, DataAccessDataSourceLink dataSourceLink, AdapterDataSchema adapterDataSchema, DataTableSchema tableSchema)
		{
			this.executionContext = executionContext;
			this.cacheSettings = cacheSettings;
			this.transientCredentials = transientCredentials;
			this.dataSourceLink = dataSourceLink;
			this.adapterDataSchema = adapterDataSchema;
			this.schema = tableSchema;
		}

		/// <summary>
		/// Derives all connection state from a managed connection. CreateDataConnectionLink is
		/// called once, so the cache settings and the data source link come from the same link
		/// object.
		/// </summary>
		public ConnectorValuesLoader(ManagedDataConnection dataConnection, DataTableSchema tableSchema)
		{
			this.executionContext = new DataAdapterExecutionContext(dataConnection);
			var dataSource = dataConnection.ManagedDataConnectionLink.CreateDataConnectionLink();
			this.cacheSettings = dataSource.CacheSettings;
			this.dataSourceLink = dataSource.DataSource.DataSourceLink;
			this.transientCredentials = dataConnection.TransientCredentials;
			this.adapterDataSchema = dataConnection.ManagedDataConnectionLink.ExtendedAdapterDataSchema;
			this.schema = tableSchema;
		}

		/// <summary>
		/// A null filterExpression means no WHERE clause, so every row of the table is read. On
		/// failure values is null and the error is returned; on success values holds one entry per
		/// result row that is valid or null, and the method returns null.
		/// </summary>
		public DataAdapterError TryLoadDistinctValues(string columnName, SqlExpression filterExpression, SqlParameterCollection parameters, CancellationToken? cancellationToken, out IList values)
		{
			var column = this.schema.Columns[columnName];
			// The column is qualified with the table name and aliased back to its own name, and
			// the table reference is aliased to the table name. The select clause is passed true,
			// and the query is ordered ascending by the column, so the list comes back in
			// ascending order.
			var query = SqlQueryFactory.CreateQuery(
				SqlQueryFactory.CreateSelectClause(new List<SqlColumnReference>{
					SqlQueryFactory.CreateAliasColumnReference(SqlQueryFactory.CreateQualifiedColumnName(this.schema.Name, column.Name, column.ValueType), column.Name)
				}, true),
				SqlQueryFactory.CreateFromClause(SqlQueryFactory.CreateTableNameReference(SqlQueryFactory.CreateTableName(this.schema.Name), this.schema.Name)),
				filterExpression == null ? null : SqlQueryFactory.CreateWhereClause(filterExpression),
				null,
				null,
				SqlQueryFactory.CreateOrderByClause(new List<SqlOrderBySpecification> { SqlQueryFactory.CreateOrderBySpecification(column.Name, SqlOrderBySpecification.SortOrdering.Ascending) }),
				parameters);

			// If the table is realized from a join view, normalize the query by removing the column references to the join view.
			query = VirtualJoinViewQueryTransformer.AnalyzeAndTransform(query, this.schema, this.adapterDataSchema.DataSchema.Relations);

			// Runs through the data source link with the stored cache settings, context and
			// transient credentials. An empty dictionary and a null are passed for the remaining
			// arguments.
			var queryResult = this.dataSourceLink.ExecuteQuery(query, this.adapterDataSchema, this.cacheSettings, this.executionContext, this.transientCredentials, new Dictionary<string, string>(), null, cancellationToken);
			// A failed query leaves values null and passes the adapter's error on unchanged.
			if (!queryResult.Successful)
			{
				values = null;

				return queryResult.Error;
			}

			// The reading loop below only reads column 0. A result with any other column count is
			// treated as an internal error rather than read partly.
			if (queryResult.Content.Metadata.Columns.Count != 1)
			{
				values = null;
				return DataAdapterMethodError.CreateInternalError(Localization.FormatInvariant("Expected 1 column, got {0}.", queryResult.Content.Metadata.Columns.Count));
			}

			// The session and method registry come from the execution context and are needed to
			// turn the raw result data into a readable view.
			CxxSession session = this.executionContext.GetService<CxxSession>();
			var methodRegistry = this.executionContext.GetService<Computations.GlobalMethodRegistry>();
			StdfTableMetadata sbdfTableMetadata = queryResult.Content.Metadata;
			var columnName1 = sbdfTableMetadata.Columns[0].Name;
			CxxColumnId columnId = queryResult.Content.Data[0];
			// Builds a one-column temporary view over the result data. Its column properties are
			// the defaults of the SBDF data type mapped back to a value type.
			var createViewResult = new CxxCreateViewResult(schema.Name, queryResult.Content.Data.Id, new ImmutableListBuilder<string>() { columnName1 }.Build(), new ImmutableListBuilder<CxxColumnId>() { columnId }.Build(),
				new ImmutableListBuilder<ImmutableDataColumnProperties>() { new ImmutableDataColumnProperties(new WrappedPropertyContainer(SbdfDataRowReader.UnmapValueType(sbdfTableMetadata.Columns[0].DataType).DefaultProperties)) }.Build(), new ImmutableListBuilder<ColumnOrigin> { ColumnOrigin.Temporary }.Build(),
				0, 0);
			var resultProperties = new ResultProperties();
			// Copies every metadata property of the result table onto the view's result
			// properties.
			foreach (StdfMetadataProperty metadataProperty in sbdfTableMetadata)
			{
                resultProperties.SetProperty(metadataProperty.Name, metadataProperty.Value);
			}

			values = new List<object>();
			// The owning reader is disposed at the end of the using block, together with the view
			// result it was created from.
			using (CxxViewReader reader = CxxViewReader.CreateOwningReader(new CxxViewResult(createViewResult, resultProperties, session, methodRegistry), null))
			{
				while (reader.MoveNext())
				{
					DataValue currentDataValue = reader.Columns[0].Cursor.CurrentDataValue;
					// Values that are neither valid nor null are skipped, so the list can have
					// fewer entries than the result has rows.
					if (currentDataValue.HasValidValue)
					{
						values.Add(currentDataValue.ValidValue);
					}
					else if (currentDataValue.IsNullValue)
					{
						values.Add(null);
					}
				}
			}

			// Null marks success; the caller reads the values from the out parameter.
			return null;
		}
	}
}
