/*
 * Connects the data platform to a DB2 database over ODBC. It lists tables and foreign-key links,
 * builds a schema of tables, columns, relations and primary keys, validates custom SQL, and runs
 * generated queries whose rows it streams into an SBDF table writer. Each operation creates its
 * own OdbcConnection from the adapter's connection string, opens it through TryOpenConnection and
 * disposes it before returning, so calls share no connection state. Failures mostly come back as
 * DataAdapterMethodError values, with the DB2 message code from GetDB2ErrorCode choosing the error
 * kind, while cancellation is rethrown as OperationCanceledException. A query passes through
 * Transform, then DB2QueryFormatter, then QueryExecution under the native query tracker, and the
 * table mapping the formatter needs comes from the schema built by GetSchemaCore.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Data.Odbc;
using System.Globalization;

using log4net;

using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access.Query.Visitors;
using Elteno.Dxp.Data.Adapters.DB2.Properties;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Formats.Sbdf;
using Elteno.Dxp.Data.Formats.Stdf;

namespace Elteno.Dxp.Data.Adapters.DB2
{
	// System.Data's table and row, which Elteno.Dxp.Data's DataTable and DataRow would hide here.
	using DataTable = System.Data.DataTable;
	using DataRow = System.Data.DataRow;

	/// <summary>
	/// A DB2 Connection
	/// </summary>
	internal sealed class DB2AdapterConnection : DatabaseAdapterConnection
	{
		/// <summary>
		/// Seconds allowed for OdbcConnection.Open, since ODBC timeouts are counted in seconds.
		/// TryOpenConnection applies it to every connection this class opens, so a host that does
		/// not answer fails after two minutes.
		/// </summary>
		private const int DefaultConnectionTimeOut = 120;
		/// <summary>
		/// Command timeout in seconds, ten minutes, set on the custom-query validation commands and
		/// on query execution commands. The catalog commands run through OdbcDataAdapter and the
		/// collation lookup keep the provider default.
		/// </summary>
		private const int DefaultCommandTimeOut = 600;

		/// <summary>
		/// Maps each platform value type to the DB2 type names that can carry it. The lists
		/// overlap: "decimal" appears under both Decimal and Double, which matches AddColumnToTable
		/// turning wide DECIMAL columns into Double.
		/// </summary>
		internal static readonly IDictionary<DataValueType, string[]> TypeMappings = new Dictionary<DataValueType, string[]>
		{
		   { DataValueType.String, new[]{ "varchar","char","long varchar"} },
		   { DataValueType.Int, new[]{ "integer","smallint"} },
		   { DataValueType.Long, new[]{ "bigint"} },
		   { DataValueType.Decimal, new[]{ "decimal"} },
		   { DataValueType.Double, new[]{ "double","decimal"} },
		   { DataValueType.Float, new[]{ "real"} },
		   { DataValueType.DateTime, new[]{ "timestamp"} },
		   { DataValueType.Date, new[]{ "date"} },
		   { DataValueType.Time, new[]{ "time"} },

   		};

		private static readonly ILog Logger = LogManager.GetLogger(typeof(DB2AdapterConnection));

		private readonly DB2Adapter adapter;
		/// <summary>
		/// May be null. When it is, query tracking reports the current Windows identity as the
		/// database user instead of a credential user name.
		/// </summary>
		private readonly AdapterCredentialsValue credentials;

		/// <summary>
		/// Initializes a new instance of the <see cref="DB2AdapterConnection"/> class.
		/// </summary>
		/// <param name="adapter">The adapter.</param>
		/// <param name="executionContext">The execution context in which the adapter connection has been
		/// instantiated.</param>
		/// <param name="credentials">The credentials with which to connect. <c>null</c> if the adapter type
		/// in which the connection is defined does not need credentials.</param>
		public DB2AdapterConnection(DB2Adapter adapter, IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials)
			: base(executionContext)
		{
			this.adapter = adapter;
			this.credentials = credentials;
		}

		/// <summary>
		/// Gets the associated DB2Adapter
		/// </summary>
		public DB2Adapter Adapter
		{
			get { return this.adapter; }
		}

		/// <summary>
		/// Rebuilt from the adapter on every read, so each new OdbcConnection gets the adapter's
		/// current settings combined with these credentials.
		/// </summary>
		private string ConnectionString
		{
			get { return this.adapter.GetConnectionString(this.credentials); }
		}

		/// <summary>
		/// Applies the connection timeout and opens a connection that the caller created and still
		/// owns; the result is null on success. Only OdbcException is turned into an error value,
		/// classified by CreateConnectionError, and any other exception from Open propagates to the
		/// caller.
		/// </summary>
		internal static DataAdapterMethodError TryOpenConnection(OdbcConnection connection)
		{
			try
			{
				connection.ConnectionTimeout = DB2AdapterConnection.DefaultConnectionTimeOut;
				connection.Open();
			}
			catch (OdbcException ex)
			{
				DB2AdapterConnection.Logger.Debug(@"Failed to connect.", ex);
				return DB2AdapterConnection.CreateConnectionError(ex);
			}

			return null;
		}

		/// <summary>
		/// Opens and immediately disposes a throwaway connection. The result is null when the
		/// connection string works and a classified connection error otherwise.
		/// </summary>
		internal static DataAdapterMethodError TestConnection(string connectionString)
		{
			using (var connection = new OdbcConnection(connectionString))
			{
				return TryOpenConnection(connection);
			}
		}

		internal static DataAdapterMethodError CreateConnectionError(OdbcException ex)
		{
			// Chooses the error kind from the DB2 message code taken from the exception text. A
			// message with no recognisable code yields an empty string and falls through to the
			// unknown-error case. The provider message is kept in every case.
			switch (GetDB2ErrorCode(ex))
			{
				case "SQL30081N":
					return DataAdapterMethodError.CreateConnectionHostError(ex.Message);
				case "SQL30082N":
					return DataAdapterMethodError.CreateConnectionLoginError(ex.Message);
				case "SQL30061N":
					return DataAdapterMethodError.CreateConnectionRefusedError(ex.Message);
				default:
					return DataAdapterMethodError.CreateConnectionUnknownError(ex.Message);
			}
		}

		/// <summary>
		/// Collects table identities into a local list through CancellationHelper. The list is
		/// published read-only only when no error came back, so on error the out value is null and
		/// never a partly filled list.
		/// </summary>
		protected override DataAdapterMethodError ListTablesCore(CancellationToken cancellationToken, out ReadOnlyCollection<TableIdentity> tables)
		{
			var tablesBuilder = new List<TableIdentity>();
			var error = CancellationHelper.Execute(cancellationToken, () => this.ListTablesImpl(tablesBuilder));
			if (error != null)
			{
				tables = null;
				return error;
			}

			tables = tablesBuilder.AsReadOnly();
			return null;
		}

		/// <summary>
		/// Works the same way as ListTablesCore: relations are gathered into a local list, and the
		/// list is handed out only when GetTableRelationsImpl reports no error.
		/// </summary>
		protected override DataAdapterMethodError GetTableRelationsCore(CancellationToken cancellationToken, out List<TableRelation> tableRelations)
		{
			var tableRelationsBuilder = new List<TableRelation>();
			var error = CancellationHelper.Execute(cancellationToken, () => this.GetTableRelationsImpl(tableRelationsBuilder));
			if (error != null)
			{
				tableRelations = null;
				return error;
			}

			tableRelations = tableRelationsBuilder;
			return null;
		}

		/// <summary>
		/// Turns a platform SqlQuery into a parameterised DB2 statement and runs it under the
		/// native query tracker. The steps must keep this order. SBDF metadata and per-column
		/// runtime types come from the untransformed query, the transformed query feeds the
		/// formatter, and the formatter's parameters feed both the tracking record and the command
		/// binding.
		/// </summary>
		protected override DataAdapterMethodError ExecuteQueryCore(SqlQuery query, AdapterDataSchema schema,
			QueryResultWriter resultWriter, CancellationToken cancellationToken,
			IDictionary<string, string> logContext)
		{
			Dictionary<string, SqlConstantValue> parameters;
			var columnRuntimeTypes = new List<Type>();

			// Retrieve metadata information about the input columns to the query. This must be done prior to
			// applying the query transformation for the adapter since certain query constructs lose some 
			// runtime type information at that.
			var tableMetadata = TypeInformation.GetSbdfTableMetadata(query, columnRuntimeTypes);

			// A null result means an adapter-specific transformation failed, which Transform has
			// already logged. Nothing is sent to the server in that case.
			var transformedQuery = Transform(query);
			if (transformedQuery == null)
			{
				return DataAdapterMethodError.CreateQueryTransformationError();
			}

			// Format the transformed query into an SQL string suitable for this data source
			var queryString = DB2QueryFormatter.FormatQuery(transformedQuery, schema.DataSchema,
				((DB2AdapterSchemaInfo)(object)schema.AdapterSchemaInfo).TableMapping, out parameters);
			// Only each parameter's Image goes into the tracking record. The typed values stay in
			// parameters, and QueryExecution binds them from there.
			var parameterInfo = new List<QueryParameterInfo>();
			foreach (var pair in parameters)
			{
				parameterInfo.Add(new QueryParameterInfo(pair.Key, pair.Value.Image));
			}

			if (Logger.IsDebugEnabled)
			{
				Logger.DebugFormat(CultureInfo.InvariantCulture, "Running DB2 query: {0}", queryString);
				if (parameters.Count > 0)
				{
					Logger.Debug("Parameters:");
					foreach (var parameter in parameters)
					{
						Logger.DebugFormat(CultureInfo.InvariantCulture, "Name = '{0}'; Value = '{1}'", parameter.Key, parameter.Value.BoxedValue);
					}
				}
			}

			// Tells the tracker where the query runs: the credential user name, or the process's
			// Windows identity when there are no credentials, plus the adapter's database and data
			// source.
			var dataSourceInfo = new ReadOnlyAttributes(new Dictionary<string,string>
			{
				{ "DatabaseUser", (this.credentials != null) ? this.credentials.Username : DotNetRuntime.GetCurrentWindowsIdentityName() },
				{ "Database", this.adapter.Database },
				{ "Server", this.adapter.DataSource },
			});

			// QueryParameters is null rather than an empty list when the formatted query has no
			// parameters.
			var queryExecutionInfo = new MutableQueryExecutionInfo
			{
				QueryString = queryString,
				QueryParameters = (parameterInfo.Count != 0) ? parameterInfo : null,
				DataSourceType = DB2AdapterFactory.TypeIdSingleton,
				DataSourceInfo = dataSourceInfo,
				LogContext = new ReadOnlyAttributes(logContext),
			}.AsImmutable();

			// The tracker calls back into QueryExecution with its diagnostics object, which
			// QueryExecution fills with column and row counts. The error returned by the callback
			// becomes this method's result.
			DataAdapterMethodError error = ExecutionContext.GetService<INativeQueryTrackerService>()
				.ExecuteQuery(queryExecutionInfo, (executionDia) => QueryExecution(query, queryString, parameters, columnRuntimeTypes, tableMetadata, resultWriter, executionDia, cancellationToken), cancellationToken);
			return error;
		}

		/// <summary>
		/// Builds the schema together with a mapping from each table's unique name to its (schema,
		/// table) pair. The mapping is wrapped in DB2AdapterSchemaInfo, which ExecuteQueryCore
		/// later casts back and passes to the formatter.
		/// </summary>
		protected override DataAdapterMethodError GetSchemaCore(CancellationToken cancellationToken, ReadOnlyCollection<TableIdentity> tableSelection, out AdapterDataSchema adapterSchema)
		{
			var schema = new MutableDataSchema();
			var mapping = new Dictionary<string, Tuple<string, string>>();
			try
			{
				// GetSchemaImpl fills schema and mapping in place. They are wrapped into the
				// result only when it returns no error.
				var error = CancellationHelper.Execute(cancellationToken, () => this.GetSchemaImpl(tableSelection, schema, mapping));
				if (error != null)
				{
					adapterSchema = null;
					return error;
				}

				adapterSchema = new AdapterDataSchema(schema.AsImmutable(), new DB2AdapterSchemaInfo(mapping));
				return null;
			}
			catch (Exception ex)
			{
				// A cancelled token takes precedence over any failure, so a cancelled schema load
				// ends with OperationCanceledException rather than an error value.
				cancellationToken.ThrowIfCancellationRequested();
				Logger.Info(@"Failed to retrieve database schema.", ex);
				// Database exceptions become an external error carrying the provider message. Any
				// other exception is rethrown unchanged.
				if (ex is System.Data.Common.DbException)
				{
					adapterSchema = null;
					return DataAdapterMethodError.CreateUnknownExternalError(ex.Message);
				}

				throw;
			}
		}

		/// <summary>
		/// Checks a user-written query in two round trips and derives its column schema. The first
		/// run wraps the query in a WHERE 1 = 0 filter, which yields column names from the reader's
		/// schema table without fetching rows. The second run selects those columns by explicit
		/// name plus a constant, limited to five rows, so the statement is really executed and
		/// alias errors surface. Before each run, MapAndValidateParameters substitutes parameters
		/// as literals.
		/// </summary>
		protected override DataAdapterMethodError ValidateCustomQueryCore(CancellationToken cancellationToken, string name,
			string query, SqlParameterCollection parameters, out DataTableSchema schema)
		{
			schema = null;
			// Example: name Q and query SELECT ID FROM T give SELECT * FROM (SELECT ID FROM T) AS
			// Q WHERE 1 = 0.
			var dummyQuery = string.Concat("SELECT * FROM (", query, ") AS ", name, " WHERE 1 = 0");
			DataTable schemaTable;
			var columnSelectStatements = new List<string>();
			var parameterMismatches = new List<string>();

			// Every ?name reference must exist in parameters. Unknown names are collected instead
			// of substituted, and any such name stops validation before a connection is opened.
			dummyQuery = MapAndValidateParameters(dummyQuery, parameters, parameterMismatches);

			if (parameterMismatches.Count != 0)
			{
				if (Logger.IsDebugEnabled)
				{
					foreach (var unusedparameter in parameterMismatches)
					{
						Logger.DebugFormat("Parameter SQL mismatch '{0}.", unusedparameter);
					}
				}

				// The error text is one header line followed by one formatted line for each
				// unknown parameter name.
				var errorBuilder = new StringBuilder();
				errorBuilder.AppendLine(Resources.CustomQueryParameterMismatch);
				foreach (var mismatch in parameterMismatches)
				{
					errorBuilder.AppendFormatInvariant(Resources.CustomQueryParameterMismatchDetailed, mismatch).AppendLine();
				}
				return DataAdapterMethodError.CreateUnknownExternalQueryError(errorBuilder.ToString(), query);
			}

			try
			{
				if (Logger.IsDebugEnabled)
				{
					Logger.DebugFormat(CultureInfo.InvariantCulture, "Running DB2 custom query validation: {0}", dummyQuery);

					Logger.Debug("Parameters:");
					foreach (var parameter in parameters)
					{
						var first = parameter.Value.Values.FirstOrDefault();
						Logger.DebugFormat(CultureInfo.InvariantCulture, "Name = '{0}; Value = '{1}'", parameter.Key, first ?? "Null value");
					}
				}

				// This first connection only reads the schema of the filtered query. It is
				// disposed before the second run starts.
				using (var conn = new OdbcConnection(this.ConnectionString))
				{
					var connectionError = TryOpenConnection(conn);
					if (connectionError != null)
					{
						return connectionError;
					}

					// The registration calls Cancel on the command if the token fires while the
					// schema query runs. Disposing the registration at the end of the block
					// removes it.
					using (var command = conn.CreateCommand())
					using (cancellationToken.Register(command.Cancel))
					{
						command.CommandTimeout = DefaultCommandTimeOut;
						command.CommandText = dummyQuery;

						using (var reader = command.ExecuteReader())
						{
							// retrieve schema data using a data table
							schemaTable = reader.GetSchemaTable();

							// Builds the select list for the second run. A reported name that
							// starts with the query name and contains a dot is selected by the
							// part after the dot and aliased back to the full name. Any other name
							// is selected and aliased as it is, e.g. "ID" AS "ID". The double
							// quotes make DB2 treat each name as a delimited identifier, keeping
							// its exact case.
							foreach (var columnName in schemaTable.AsEnumerable().Select(o => o.Field<string>("ColumnName")))
							{
								// order in db2: see https://www-01.ibm.com/support/knowledgecenter/api/content/SSEPEK_11.0.0/com.ibm.db2z11.doc.sqlref/src/tpc/db2z_view_orderbycorrespondingcolumn.html
								if (columnName.StartsWith(name, StringComparison.OrdinalIgnoreCase) && columnName.IndexOf('.') >= 0)
								{
									// With name Q and column Q.NAME, Split('.')[1] gives NAME,
									// producing "NAME" AS "Q.NAME". Any text after a second dot is
									// not included in the selected name.
									columnSelectStatements.Add(string.Concat("\"", columnName.Split('.')[1], "\" AS \"", columnName, "\""));
								}
								else
								{
									columnSelectStatements.Add(string.Concat("\"", columnName, "\" AS \"", columnName, "\""));
								}
							}
						}
					}
				}

				try
				{
					if (Logger.IsDebugEnabled)
					{
						Logger.DebugFormat(CultureInfo.InvariantCulture, "Running DB2 custom query validation: {0}", dummyQuery);

						Logger.Debug("Parameters:");
						foreach (var parameter in parameters)
						{
							var first = parameter.Value.Values.FirstOrDefault();
							Logger.DebugFormat(CultureInfo.InvariantCulture, "Name = '{0}; Value = '{1}'", parameter.Key, first ?? "Null value");
						}
					}

					// A second connection is opened because the first one was disposed after the
					// schema table was read.
					using (var conn = new OdbcConnection(this.ConnectionString))
					{
						var connectionError = TryOpenConnection(conn);
						if (connectionError != null)
						{
							return connectionError;
						}

						var queryValidationStopwatch = Stopwatch.StartNew();
						using (var command = conn.CreateCommand())
						{
							// Example: with columns ID and Q.NAME this becomes SELECT "ID" AS
							// "ID","NAME" AS "Q.NAME",CAST(0 AS INTEGER) FROM (query) Q FETCH
							// FIRST 5 ROWS ONLY. The query text still holds its ?name references,
							// so substitution runs again on this new string.
							dummyQuery = string.Format(CultureInfo.InvariantCulture, string.Concat("SELECT {0},CAST(0 AS INTEGER) FROM (", query, ") ", name, " FETCH FIRST 5 ROWS ONLY"), string.Join(",", columnSelectStatements));

							using (cancellationToken.Register(() => command.TryCancel(DB2AdapterConnection.Logger)))
							{
								// parameterMismatches is still empty at this point, because the
								// first check returned on any mismatch. Only names found in this
								// new string can add to it.
								dummyQuery = MapAndValidateParameters(dummyQuery, parameters, parameterMismatches);

								if (parameterMismatches.Count != 0)
								{
									if (Logger.IsDebugEnabled)
									{
										foreach (var unusedparameter in parameterMismatches)
										{
											Logger.DebugFormat("Parameter SQL mismatch '{0}.", unusedparameter);
										}
									}

									var errorBuilder = new StringBuilder();
									errorBuilder.AppendLine(Resources.CustomQueryParameterMismatch);
									foreach (var mismatch in parameterMismatches)
									{
										errorBuilder.AppendFormatInvariant(Resources.CustomQueryParameterMismatchDetailed, mismatch).AppendLine();
									}
									return DataAdapterMethodError.CreateUnknownExternalQueryError(errorBuilder.ToString(), query);
								}

								command.CommandTimeout = DefaultCommandTimeOut;
								command.CommandText = dummyQuery;

								// No rows of this reader are read; executing the statement is what
								// counts. Columns are mapped from the first run's schemaTable, so
								// the extra CAST column is not added to the schema, but
								// reader.FieldCount logged below does count it.
								using (var reader = command.ExecuteReader())
								{
									// The table's name and its display name are both the custom
									// query name.
									var table = new MutableDataTableSchema(name, name);

									// process schema output and add to table
									var error = MapColumnsFromCustomQueryToDxp(conn, table, schemaTable);

									if (error != null)
									{
										return error;
									}

									// schema is assigned only after every column is mapped. Every
									// earlier return leaves it null, as set at the start of the
									// method.
									schema = table.AsImmutable();
									queryValidationStopwatch.Stop();
									if (Logger.IsDebugEnabled)
									{
										Logger.DebugFormat(CultureInfo.InvariantCulture,
											"DB2 custom query validation completed in {0} ms. Retrieved {1} columns.",
											queryValidationStopwatch.ElapsedMilliseconds, reader.FieldCount);
									}
								}
							}
						}
					}
				}
				catch (OdbcException ex)
				{
					// SQL0206N means an undefined column, usually an alias used outside the select
					// list. Any other ODBC error in this inner block is rethrown to the outer
					// handler.
					if (GetDB2ErrorCode(ex).Equals("SQL0206N", StringComparison.OrdinalIgnoreCase))
					{
						// This happens when group by, where, order by etc is , i.e. other than the select clause; expression is used with an alias name instead of with the corresponding input column name.
						return DataAdapterMethodError.CreateUnknownExternalQueryError(Resources.CustomQueryUndefinedColumnAliasName, query);
					}

					throw;
				}
			}
			catch (OdbcException ex)
			{
				// An ODBC failure after cancellation is reported as cancellation, keeping the ODBC
				// exception as the inner exception.
				if (cancellationToken.IsCancellationRequested)
				{
					throw new OperationCanceledException(@"Operation was canceled", ex);
				}

				if (Logger.IsErrorEnabled)
				{
					Logger.Error(string.Format(CultureInfo.InvariantCulture, @"Cannot execute valid query: {0}", query), ex);
				}

				string errorCode = GetDB2ErrorCode(ex);

				// These three codes map to a timeout error carrying the message and the user's
				// query. Any other code, including the empty string when no code was found, maps
				// to a general query error.
				if (errorCode.Equals("SQL0911N", StringComparison.OrdinalIgnoreCase) // deadlock/timeout
				    || errorCode.Equals("SQL0913N", StringComparison.OrdinalIgnoreCase) // deadlock/timeout
				    || errorCode.Equals("SQL0952N", StringComparison.OrdinalIgnoreCase)) // cancel
				{
					return DataAdapterMethodError.CreateQueryTimeoutError(ex.Message, query);
				}
				return DataAdapterMethodError.CreateUnknownExternalQueryError(ex.Message, query);
			}
			catch (Exception)
			{
				// Non-ODBC exceptions are rethrown, but an OperationCanceledException is thrown
				// first if the token was cancelled.
				cancellationToken.ThrowIfCancellationRequested();
				throw;
			}

			// Success path: schema was set during the second run.
			return null;
		}

		/// <summary>
		/// Transform an SQL query for this specific database provider.
		/// </summary>
		/// <param name="query">The query to transform.</param>
		/// <returns>The transformed query.</returns>
		private static SqlQuery Transform(SqlQuery query)
		{
			SqlQuery transformedQuery;
			// ORDER BY removal in subqueries runs first. Any status other than None names the
			// transformation that failed, and the method then returns null.
			var status = AdapterSpecificTransformations.TryTransform(query, AdapterSpecificTransformations.Types.RemoveOrderByInSubqueries, out transformedQuery);
			if (status != AdapterSpecificTransformations.Types.None)
			{
				Logger.Error(Strings.FormatInvariant("Unable to apply the {0} transformation to the supplied query.", status.ToString()));
				return null;
			}

			// Unnesting, constant folding, boolean conversion and simplification follow. Each step
			// consumes the previous step's result, so their order is fixed here.
			transformedQuery = UnnestSqlQueryTransformation.Unnest(transformedQuery);
			if (Logger.IsDebugEnabled)
			{
				Logger.DebugFormat(CultureInfo.InvariantCulture, "Query after unnest transformation '{0}'", transformedQuery);
			}

			transformedQuery = ConstantFoldingAndPropagation.Execute(transformedQuery);
			if (Logger.IsDebugEnabled)
			{
				Logger.DebugFormat(CultureInfo.InvariantCulture,
					"Query after constant folding and propagation transformation '{0}'",
					transformedQuery);
			}

			// Transform query expressions into expressions that can be executed.
			transformedQuery = BooleanExpressionConversions.Transform(transformedQuery);
			if (Logger.IsDebugEnabled)
			{
				Logger.DebugFormat(CultureInfo.InvariantCulture,
					"Query after bool expressions transformation '{0}'",
					transformedQuery);
			}

			// Simplify the used operations, such as TOP N SORT -> TOP N
			transformedQuery = SqlQuerySimplifier.Simplify(transformedQuery);
			if (Logger.IsDebugEnabled)
			{
				Logger.DebugFormat("DB2 - after query simplification transform '{0}'", transformedQuery);
			}

			// DB2 has limited name lengths for "schemas" and objects. By limiting the identifier name
			// lengths this can be worked around. Note that this transformation should not be used for
			// custom SQL queries, since custom queries have explicit requirements on alias names
			IDictionary<string, string> inverseSqlIdMap;
			// Caps identifier length at 128 characters. The out parameter receives the
			// transformation's inverse identifier map.
			transformedQuery = LimitIdentifierNameLengths.Transform(transformedQuery, 128, out inverseSqlIdMap);
			if (Logger.IsDebugEnabled)
			{
				Logger.DebugFormat(CultureInfo.InvariantCulture,
					"Query after limit identifier name lengths transformation '{0}'",
					transformedQuery);
			}

			// Use type information from external sources
			transformedQuery = ExternalTypePropagation.Execute(transformedQuery);

			if (Logger.IsDebugEnabled)
			{
				Logger.DebugFormat(CultureInfo.InvariantCulture,
					"Query after external type propagation transformation '{0}'",
					transformedQuery);
			}

			return transformedQuery;
		}

		/// <summary>
		/// Takes the catalog rows of one table and adds one column for each supported type. A null
		/// COLUMN_SIZE or DECIMAL_DIGITS becomes 0, and the casts require the values to arrive as
		/// int and short. DECIMAL_DIGITS is passed both as the scale and as the date-time
		/// precision, so a TIMESTAMP with 6 fractional digits gets ExternalPrecision 6.
		/// </summary>
		private static void MapColumnsFromDB2ToDxp(DataRow[] columnsTable, MutableDataTableSchema table)
		{
			var columnDetails = from column in columnsTable.Cast<DataRow>()
								let name = (string)column["COLUMN_NAME"]
								let type = (string)column["TYPE_NAME"]
								let columnSize = column.IsNull("COLUMN_SIZE") ? 0 : (int)column["COLUMN_SIZE"]
								let decimalDigits = column.IsNull("DECIMAL_DIGITS") ? 0 : (short)column["DECIMAL_DIGITS"]
								select new { name, type, columnSize, decimalDigits };

			foreach (var column in columnDetails)
			{
				// An unsupported type returns false, and that column is left out with a warning.
				// The table keeps its other columns.
				if (!AddColumnToTable(table, column.name, column.type, column.columnSize, column.decimalDigits, column.decimalDigits))
				{
					Logger.Warn(Strings.FormatInvariant("Column [{0}].[{1}] has unsupport DB2 type {2}. Not importing column.", table.Name, column.name, column.type));
				}
			}
		}

		/// <summary>
		/// Maps an upper-cased DB2 type name to a value type and adds the column, returning false
		/// only for names it does not know. A known name still returns true when the other overload
		/// drops the column as a duplicate. Custom-query callers pass only the type name, so
		/// precision and scale stay 0 and date-time precision stays null.
		/// </summary>
		private static bool AddColumnToTable(MutableDataTableSchema table, string columnName, string columnType, int numericPrecision = 0, int numericScale = 0, int? dateTimePrecision = null)
		{
			switch (columnType.ToUpperInvariant())
			{
				// These names contain the "()" literally. They match only when the provider's type
				// name text is exactly the same after upper-casing.
				case "CHAR () FOR BIT DATA":
				case "LONG VARCHAR FOR BIT DATA":
				case "VARCHAR () FOR BIT DATA":
					AddColumnToTable(table, columnName, columnType, DataValueType.Binary);
					break;
				case "DATE":
					AddColumnToTable(table, columnName, columnType, DataValueType.Date);
					break;
				case "TIME":
					AddColumnToTable(table, columnName, columnType, DataValueType.Time, dateTimePrecision);
					break;
				case "TIMESTAMP":
					AddColumnToTable(table, columnName, columnType, DataValueType.DateTime, dateTimePrecision);
					break;
				// Example: DECIMAL(31,2) has precision 31 > 28 and becomes Double, while
				// DECIMAL(15,2) stays Decimal. With precision and scale 0, as custom queries pass
				// them, the column is always Decimal.
				case "NUMERIC":
				case "DECIMAL":
					// decimal supports up to 28 digits, default scale is 26
					if (numericPrecision > 28 || numericScale > 26)
					{
						AddColumnToTable(table, columnName, columnType, DataValueType.Double);
					}
					else
					{
						AddColumnToTable(table, columnName, columnType, DataValueType.Decimal);
					}
					break;
				case "FLOAT":
				case "DOUBLE":
					AddColumnToTable(table, columnName, columnType, DataValueType.Double);
					break;
				case "INTEGER":
				case "SMALLINT":
					AddColumnToTable(table, columnName, columnType, DataValueType.Int);
					break;
				case "BIGINT":
					AddColumnToTable(table, columnName, columnType, DataValueType.Long);
					break;
				case "REAL":
					AddColumnToTable(table, columnName, columnType, DataValueType.Float);
					break;
				case "CHAR":
				case "VARCHAR":
				case "LONG VARCHAR":
					AddColumnToTable(table, columnName, columnType, DataValueType.String);
					break;
				default:
					return false;
			}
			return true;
		}

		/// <summary>
		/// Builds one writer delegate per result column, pairing the reader's runtime field type
		/// with the expected type at the same index. schemaColumnTypes comes from
		/// TypeInformation.GetSbdfTableMetadata and must hold at least FieldCount entries, in the
		/// column order of the SELECT.
		/// </summary>
		private static List<Action<object>> CreateValueWriters(OdbcDataReader reader, SbdfTableWriter writer, List<Type> schemaColumnTypes)
		{
			var columnCount = reader.FieldCount;
			var valueWriters = new List<Action<object>>(columnCount);
			for (var i = 0; i < columnCount; i++)
			{
				var runtimeColumnType = reader.GetFieldType(i);
				var schemaColumnType = schemaColumnTypes[i];

				valueWriters.Add(CreateValueWriter(writer, runtimeColumnType, schemaColumnType));
			}

			return valueWriters;
		}

		/// <summary>
		/// Picks a conversion closure once per column, so the per-row loop only unboxes and casts.
		/// The outer switch is on the expected SBDF type and the inner one on the type the reader
		/// produced. A boxed value must first be unboxed to its exact type, which is why casts such
		/// as (int)(short)value are doubled. Any pair not listed falls through to
		/// Convert.ChangeType at the end.
		/// </summary>
		private static Action<object> CreateValueWriter(SbdfTableWriter writer, Type runtimeColumnType, Type schemaColumnType)
		{
			var writerTypeCode = Type.GetTypeCode(schemaColumnType);
			var columnTypeCode = Type.GetTypeCode(runtimeColumnType);

			var timeSpanType = typeof(TimeSpan);
			var guidType = typeof(Guid);

			switch (writerTypeCode)
			{
				case TypeCode.Boolean:
					switch (columnTypeCode)
					{
						case TypeCode.Boolean:
							return (value) => writer.AddValue((bool)value);
						case TypeCode.Int16:
						case TypeCode.Int32:
							// Both Int16 and Int32 land here, so the value is converted rather
							// than unboxed as int.
							return (value) => writer.AddValue(Convert.ToInt32(value, CultureInfo.InvariantCulture) != 0);
						case TypeCode.String:
							// A string counts as true unless it is exactly "0", so "false" and "1"
							// both give true.
							return (value) => writer.AddValue(!((string)value).Equals("0", StringComparison.Ordinal));
					}
					break;
				case TypeCode.Int16:
				case TypeCode.Int32:
					switch (columnTypeCode)
					{
						case TypeCode.Int16:
							return (value) => writer.AddValue((int)(short)value);
						case TypeCode.Int32:
							return (value) => writer.AddValue((int)value);
						case TypeCode.Int64:
							// These are narrowing casts. A fractional double, float or decimal is
							// truncated toward zero, so 3.9 is written as 3.
							return (value) => writer.AddValue((int)(long)value);
						case TypeCode.Double:
							return (value) => writer.AddValue((int)(double)value);
						case TypeCode.Single:
							return (value) => writer.AddValue((int)(float)value);
						case TypeCode.Decimal:
							return (value) => writer.AddValue((int)(decimal)value);
					}
					break;
				case TypeCode.Int64:
					switch (columnTypeCode)
					{
						case TypeCode.Int32:
							return (value) => writer.AddValue((long)(int)value);
						case TypeCode.Int64:
							return (value) => writer.AddValue((long)value);
					}
					break;
				case TypeCode.Double:
					switch (columnTypeCode)
					{
						case TypeCode.Double:
							return (value) => writer.AddValue((double)value);
						case TypeCode.Single:
							return (value) => writer.AddValue((double)(float)value);
						case TypeCode.Decimal:
							return (value) => writer.AddValue((double)(decimal)value);
					}
					break;
				case TypeCode.Single:
					switch (columnTypeCode)
					{
						case TypeCode.Single:
							return (value) => writer.AddValue((float)value);
						case TypeCode.Double:
							return (value) => writer.AddValue((float)(double)value);
						case TypeCode.Decimal:
							return (value) => writer.AddValue((float)(decimal)value);
					}
					break;
				case TypeCode.Decimal:
					switch (columnTypeCode)
					{
						case TypeCode.Decimal:
							return (value) => writer.AddValue((decimal)value);
						case TypeCode.Single:
							return (value) => writer.AddValue((decimal)(float)value);
						case TypeCode.Double:
							return (value) => writer.AddValue((decimal)(double)value);
					}
					break;
				case TypeCode.String:
					// Guid has TypeCode.Object, so it is recognised by comparing types rather than
					// by the type code.
					if (runtimeColumnType == guidType)
					{
						return (value) => writer.AddValue(((Guid)value).ToString());
					}
					else if (columnTypeCode == TypeCode.String)
					{
						return (value) => writer.AddValue((string)(value));
					}
					break;
				case TypeCode.DateTime:
					// The TimeSpan's tick count becomes a DateTime's tick count. A time of 13:30
					// is written as 13:30 on the first day of the DateTime range.
					if (runtimeColumnType == timeSpanType)
					{
						// DB2 time type returned as TimeSpan (".NET Framework Data Provider for DB2" is returning ".NET Framework Data Provider for ODBC" value)
						return (value) => writer.AddValue(new DateTime(((TimeSpan)(value)).Ticks));
					}
					else if (columnTypeCode == TypeCode.DateTime)
					{
						// if Elteno DateTime column, then write data as is
						return (value) => writer.AddValue((DateTime)(value));
					}
					break;
				default:
					// TimeSpan also has TypeCode.Object and lands in this default branch. It is
					// written unchanged only when both the expected and the runtime type are
					// TimeSpan.
					if (schemaColumnType == timeSpanType && runtimeColumnType == timeSpanType)
					{
						return (value) => writer.AddValue((TimeSpan)(value));
					}
					break;
			}
			// Fallback for every other pair, e.g. expected Int64 with a Decimal value.
			// Convert.ChangeType converts each value on every row and throws if the value cannot
			// be converted or does not fit.
			return (value) =>
			{
				var typedValue = Convert.ChangeType(value, schemaColumnType, CultureInfo.InvariantCulture);
				writer.AddValue(typedValue);
			};
		}

		/// <summary>
		/// Adds one column and records its DB2 type name as ExternalDataType. If the name is
		/// already present, the first column is kept and a warning is logged. ExternalPrecision is
		/// added only for a non-null, non-negative precision.
		/// </summary>
		private static void AddColumnToTable(MutableDataTableSchema table, string columnName, string externalDataType,
			DataValueType valueType, int? precision = null)
		{
			if (table.Columns.Contains(columnName))
			{
				Logger.Warn(
					Strings.FormatInvariant(
						"A column with the name {0} already exists in table {1}. Discarding this column.",
						columnName, table.Name));
				return;
			}

			var addedColumn = table.AddColumn(columnName, valueType);
			addedColumn.Attributes.Add(@"ExternalDataType", externalDataType);

			if (precision != null && precision >= 0)
			{
				addedColumn.Attributes.Add(@"ExternalPrecision", precision.Value.ToString(CultureInfo.InvariantCulture));
			}
		}

		/// <summary>
		/// Takes the DB2 message code that follows the closing bracket of the driver prefix, e.g.
		/// "...] SQL0206N ..." gives "SQL0206N". When the message holds no such code the result is
		/// an empty string, so callers can compare it without a null check.
		/// </summary>
		private static string GetDB2ErrorCode(OdbcException ex)
		{
			var group = new Regex(@"\] (?<ErrorCode>SQL\w+) .*");
			return !group.IsMatch(ex.Message) ? string.Empty : group.Match(ex.Message).Groups[@"ErrorCode"].Value;
		}

		/// <summary>
		/// Binds each formatter parameter to the command as a typed OdbcParameter, in the
		/// dictionary's enumeration order. A parameter whose value type is not handled below is
		/// skipped with a debug message and is not bound. With isTesting set, string values are
		/// replaced by a fixed one-letter string; QueryExecution calls this method without it.
		/// </summary>
		private static void AssignQueryParameterValues(OdbcCommand command,
			Dictionary<string, SqlConstantValue> parameters, bool isTesting = false)
		{
			foreach (var parameter in parameters)
			{
				var columnDataType = parameter.Value.ExpectedType;
				var columnValue = parameter.Value.BoxedValue;
				if (isTesting)
				{
					// For testing, use a fixed value for string columns.
					if (DataValueType.String.Equals(columnDataType))
					{
						columnValue = @"t";
					}
				}

				var param = new OdbcParameter();

				// The external type name INTEGER or SMALLINT picks the ODBC type. Any other name,
				// or no external type info, keeps Int.
				if (DataValueType.Int.Equals(columnDataType))
				{
					param.OdbcType = OdbcType.Int;
					if (parameter.Value.ExpectedExternalTypeInfo != null)
					{
						switch (parameter.Value.ExpectedExternalTypeInfo.TypeName.ToUpperInvariant())
						{
							// supports INTEGER, and short SMALLINT
							case "INTEGER":
								param.OdbcType = OdbcType.Int;
								break;
							case "SMALLINT":
								param.OdbcType = OdbcType.SmallInt;
								break;
						}
					}
				}
				else if (DataValueType.String.Equals(columnDataType))
				{
					// CHAR binds as NChar. VARCHAR, LONG VARCHAR and any unlisted name bind as
					// NVarChar.
					param.OdbcType = OdbcType.NVarChar;
					if (parameter.Value.ExpectedExternalTypeInfo != null)
					{
						switch (parameter.Value.ExpectedExternalTypeInfo.TypeName.ToUpperInvariant())
						{
							// supports VARCHAR, LONG VARCHAR and CHAR
							case "VARCHAR":
							case "LONG VARCHAR":
								param.OdbcType = OdbcType.NVarChar;
								break;
							case "CHAR":
								param.OdbcType = OdbcType.NChar;
								break;
						}
					}
				}
				else if (DataValueType.Decimal.Equals(columnDataType))
				{
					param.OdbcType = OdbcType.Decimal;
				}
				else if (DataValueType.Double.Equals(columnDataType))
				{
					param.OdbcType = OdbcType.Double;
				}
				else if (DataValueType.Float.Equals(columnDataType))
				{
					param.OdbcType = OdbcType.Real;
				}
				else if (DataValueType.Long.Equals(columnDataType))
				{
					param.OdbcType = OdbcType.BigInt;
				}
				else if (DataValueType.Time.Equals(columnDataType))
				{
					param.OdbcType = OdbcType.Time;
					// The value arrives as a DateTime, and only its time of day is bound for a
					// TIME parameter. The cast throws if the boxed value is not a DateTime.
					columnValue = ((DateTime)columnValue).TimeOfDay;
				}
				else if (DataValueType.Date.Equals(columnDataType))
				{
					param.OdbcType = OdbcType.Date;
				}
				else if (DataValueType.DateTime.Equals(columnDataType))
				{
					param.OdbcType = OdbcType.DateTime;
				}
				else if (DataValueType.Bool.Equals(columnDataType))
				{
					// Booleans are bound as the integers 1 and 0.
					param.OdbcType = OdbcType.Int;
					columnValue = ((bool)columnValue) ? 1 : 0;
				}
				else
				{
					if (Logger.IsDebugEnabled)
					{
						Logger.DebugFormat(CultureInfo.InvariantCulture, "Unable to add prepared statement parameter '{0}' of type '{1}'",
							parameter.Key, columnDataType != null ? columnDataType.ToString() : @"Unknown");
					}
					continue;
				}

				if (Logger.IsDebugEnabled)
				{
					Logger.DebugFormat(CultureInfo.InvariantCulture, "Added prepared statement parameter '{0}' of type '{1}'", parameter.Key, param.OdbcType);
				}

				param.Direction = ParameterDirection.Input;
				param.Value = columnValue;
				// Size is taken from the length of the parameter's Image, not from the bound
				// value.
				param.Size = parameter.Value.Image.Length;
				command.Parameters.Add(param);
			}
		}

		/// <summary>
		/// Replaces each ?name or ?name.part reference in the query with that parameter's value,
		/// formatted by DB2QueryFormatter as literal SQL text. Matching is case-insensitive, and a
		/// name must start with a letter. Example: with a parameter region, WHERE R = ?region gets
		/// the formatted constant in place of ?region, while ?missing is added to errors and
		/// replaced by the bare text missing.
		/// </summary>
		private static string MapAndValidateParameters(string query, SqlParameterCollection parameters, ICollection<string> errors)
		{
			MatchEvaluator replaceParametersDelegate = match =>
			{
				// the parameter prefix (?) is matched, so we remove this before comparing the parameters
				var parameterName = match.Value.Substring(1);
				SqlParameterValue parameterValue;
				if (!parameters.TryGetValue(parameterName, out parameterValue))
				{
					errors.Add(parameterName);
					return parameterName;
				}

				return DB2QueryFormatter.FormatConstantValues(parameterValue.AsSqlConstantValues());
			};
			// The pattern requires a letter right after '?', so a lone ? marker or ?1 is left
			// untouched.
			return Regex.Replace(query, @"\?[a-z]+[a-z0-9_]*(\.[a-z]+[a-z0-9_]*)*", replaceParametersDelegate, RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
		}

		/// <summary>
		/// Maps each row of the custom query's schema table to a column, using the provider type id
		/// to type name table read from the open connection. A column whose provider type id is
		/// missing from that table is skipped without error. A column whose type name
		/// AddColumnToTable does not support is reported, and all such columns are gathered into
		/// one error returned after the loop.
		/// </summary>
		private static DataAdapterMethodError MapColumnsFromCustomQueryToDxp(OdbcConnection connection, MutableDataTableSchema table, DataTable schemaTable)
		{
			var errorMessageBuilder = new StringBuilder();
			var foundUnsupportedColumnType = false;

			IDictionary<int, string> providerDataTypeMap;
			var error = DB2AdapterConnection.GetProviderDatatypeMapping(connection, out providerDataTypeMap);
			if (error != null)
			{
				return error;
			}

			foreach (DataRow row in schemaTable.Rows)
			{
				var columnName = (string) row["ColumnName"];
				var providerType = (int) row["ProviderType"];

				// addition of columns is not an error case, but the schema can be limited when there are unsupported columns
				string columnDataType;
				if (providerDataTypeMap.TryGetValue(providerType, out columnDataType))
				{
					if (!DB2AdapterConnection.AddColumnToTable(table, columnName, columnDataType))
					{
						if (Logger.IsDebugEnabled)
						{
							Logger.DebugFormat("Unable to map custom query column '{0}' in table '{1}' with provider type '{2}' to a Elteno type.", columnName, table.Name, providerType);
						}
						foundUnsupportedColumnType = true;
						errorMessageBuilder.AppendFormat(CultureInfo.InvariantCulture, Resources.CustomQueryUndefinedColumnAliasName, columnName, providerType).AppendLine();
					}
				}
			}
			return foundUnsupportedColumnType ? DataAdapterMethodError.CreateUnknownExternalError(errorMessageBuilder.ToString()) : null;
		}

		/// <summary>
		/// Reads the database collation name from the configuration and turns it into a
		/// case-insensitivity flag. The tests run in order, so a UCA500R1 name containing _EO is
		/// false even if it also holds another listed suffix. For example, UCA500R1_LEN_S2 gives
		/// true and UCA500R1_LEN_CX gives false. Any other name, and a query that returns no value,
		/// count as true. An ODBC failure returns null, and the caller then adds no attribute.
		/// </summary>
		private static bool? GetCaseInsensitiveCollationAttribute(OdbcConnection connection)
		{
			try
			{
				var cfgQuery = @"SELECT VALUE FROM TABLE(SYSPROC.DB_GET_CFG()) WHERE NAME='db_collname'";

				using (var command = connection.CreateCommand())
				{
					command.CommandText = cfgQuery;
					command.CommandType = CommandType.Text;

					var value = command.ExecuteScalar();
					if (value != null)
					{
						var collationAttribute = value.ToString().ToUpperInvariant();

						// https://www.ibm.com/support/knowledgecenter/en/SSEPEK_11.0.0/com.ibm.db2z11.doc.intro/src/tpc/db2z_collationdescendingvalues.html
						// Additional details are available at:
						// http://dev.mysql.com/doc/refman/5.7/en/charset-unicode-sets.html
						// http://www.unicode.org/reports/tr10/
						// https://www.ibm.com/support/knowledgecenter/SSEPEK_10.0.0/codascii/src/tpc/db2z_orderingrules.html

						// EO - Exact ordering: this collation provides no case, accent, composite or contextual collation support.
						if (collationAttribute.StartsWith("UCA500R1", StringComparison.OrdinalIgnoreCase) &&
							collationAttribute.ContainsOrdinal(@"_EO"))
						{
							return false;
						}
						// CL - Case-insensitive: this collation provides basic accent or case collation support.
						if (collationAttribute.StartsWith("UCA500R1", StringComparison.OrdinalIgnoreCase) &&
							(collationAttribute.ContainsOrdinal(@"_CL") || collationAttribute.ContainsOrdinal(@"_CU")
							 || collationAttribute.ContainsOrdinal(@"_EX")
							 || collationAttribute.ContainsOrdinal(@"_S1") || collationAttribute.ContainsOrdinal(@"_S2")))
						{
							return true;
						}
						// CX - Contextual-sensitive: this culturally-sensitive collation provides a basic case and accent, composite or contextual collation support.
						if (collationAttribute.StartsWith("UCA500R1", StringComparison.OrdinalIgnoreCase) &&
							(collationAttribute.ContainsOrdinal(@"_CX") || collationAttribute.ContainsOrdinal(@"_S3")
							 || collationAttribute.ContainsOrdinal(@"_S4") || collationAttribute.ContainsOrdinal(@"_SI")))
						{
							return false;
						}
						return true;
					}
				}
				return true;
			}
			catch (OdbcException ex)
			{
				Logger.Info(@"Failed to get database collation information.", ex);
			}
			return null;
		}

		/// <summary>
		/// SQL texts are read from embedded resources through DB2Adapter.LoadResource. The three
		/// schema queries below also receive the table selection.
		/// </summary>
		private static string GetTablesSql()
		{
			return DB2Adapter.LoadResource("GetTables.sql");
		}

		private static string GetTableRelationsSql()
		{
			return DB2Adapter.LoadResource("GetTableRelations.sql");
		}

		private static string GetTableColumnsSql(ReadOnlyCollection<TableIdentity> tableSelection)
		{
			return GetStoredSqlWithTableSelection("GetTableColumns.sql", tableSelection);
		}

		private static string GetForeignKeyConstraintsSql(ReadOnlyCollection<TableIdentity> tableSelection)
		{
			return GetStoredSqlWithTableSelection("GetForeignKeyConstraints.sql", tableSelection);
		}

		private static string GetPrimaryAndUniqueKeysSql(ReadOnlyCollection<TableIdentity> tableSelection)
		{
			return GetStoredSqlWithTableSelection("GetPrimaryAndUniqueKeys.sql", tableSelection);
		}

		// caller must have opened connection
		private static DataAdapterMethodError GetProviderDatatypeMapping(OdbcConnection connection, out IDictionary<int, string> dataTypeMapping)
		{
			// The out dictionary is created first, so it is non-null even when an error is
			// returned.
			dataTypeMapping = new Dictionary<int, string>();
			DataTable dataTypesTable;
			// Reads DataTypes metadata from the open connection through MetadataLoader. A failure
			// is returned as it is, leaving the mapping empty.
			var error = MetadataLoader.GetMetadata(connection, @"DataTypes", out dataTypesTable, DB2AdapterConnection.Logger);
			if (error != null)
			{
				return error;
			}

			// Rows without a provider type id are ignored. The ids are sorted with a stable sort,
			// so when several type names share an id, the first in the table's row order is kept.
			var idAndName = from x in dataTypesTable.Rows.Cast<DataRow>()
							where !(x[@"ProviderDbType"] is DBNull)
							orderby (int)x[@"ProviderDbType"]
							select new { ProviderDbType = (int)x[@"ProviderDbType"], TypeName = x[@"TypeName"].ToString() };

			foreach (var typeData in idAndName)
			{
				if (!dataTypeMapping.ContainsKey(typeData.ProviderDbType))
				{
					dataTypeMapping.Add(typeData.ProviderDbType, typeData.TypeName);
				}
			}

			return null;
		}

		/// <summary>
		/// Read and format the provided sql based on the table selection
		/// </summary>
		/// <param name="fileName">the name of the sql resource file</param>
		/// <param name="tableSelection">The table selection</param>
		private static string GetStoredSqlWithTableSelection(string fileName, ReadOnlyCollection<TableIdentity> tableSelection)
		{
			// Each selected table becomes SCHEMA.TABLE with single quotes doubled, and the names
			// are joined with ','. The resource's {0} placeholder therefore receives text such as
			// SALES.ORDERS','HR.STAFF for two tables. Every identity must be a DB2TableIdentity:
			// the as cast gives null otherwise, and the property access then throws. Any other
			// braces in the resource text must be escaped for string.Format.
			var sql = DB2Adapter.LoadResource(fileName);
			var includedTables = tableSelection.Select(m => m as DB2TableIdentity).Select(m => string.Format(CultureInfo.InvariantCulture, @"{0}.{1}", m.SchemaName, m.TableName).Replace("'", "''")).ToArray();
			sql = string.Format(CultureInfo.InvariantCulture, sql, string.Join("','", includedTables));

			return sql;
		}

		/// <summary>
		/// Runs three catalog queries on one connection, for columns, foreign keys, and primary and
		/// unique keys, and fills schema and mapping in that order. Relations and keys are attached
		/// only to tables that came through the column step, so the column query must run first.
		/// ODBC exceptions from these queries are not caught here and go up to GetSchemaCore.
		/// </summary>
		private DataAdapterMethodError GetSchemaImpl(ReadOnlyCollection<TableIdentity> tableSelection, MutableDataSchema schema, Dictionary<string, Tuple<string, string>> mapping)
		{
			// Map for temporary storage of data for the Elteno schema
			var tables = new Dictionary<string, MutableDataTableSchema>();

			// Collects table names, upper-cased, that appear under more than one selected schema.
			// For example, SALES.ORDERS and ARCHIVE.ORDERS both flag ORDERS, and those tables get
			// their schema added to their name.
			var conflicting = new HashSet<string>(tableSelection.GroupBy(m => ((DB2TableIdentity)m).TableName.ToUpperInvariant()).Where(m => m.Count() > 1).Select(m => m.Key).ToArray());

			using (var connection = new OdbcConnection(this.ConnectionString))
			{
				var connectionError = TryOpenConnection(connection);
				if (connectionError != null)
				{
					return connectionError;
				}

				// Read once and attached to every table below. A null value, meaning the lookup
				// failed, adds no attribute.
				bool? caseInsensitive = DB2AdapterConnection.GetCaseInsensitiveCollationAttribute(connection);

				// Fetch tables and columns
				string sql = GetTableColumnsSql(tableSelection);

				if (Logger.IsDebugEnabled)
				{
					Logger.DebugFormat(CultureInfo.InvariantCulture, "Retrieving columns table by sql: {0}", sql);
				}
				var tableColumnStopwatch = Stopwatch.StartNew();
				// Columns for all selected tables come back in one result, filled into a DataTable
				// with the invariant locale.
				using (var adapter = new OdbcDataAdapter(sql, connection))
				{
					var allFoundColumns = new DataTable
					{
						Locale = CultureInfo.InvariantCulture,
					};

					adapter.Fill(allFoundColumns);
					tableColumnStopwatch.Stop();

					if (Logger.IsDebugEnabled)
					{
						Logger.DebugFormat(CultureInfo.InvariantCulture,
							"Retrieving columns table. {0} columns and {1} records retrieved in {2} ms.",
							allFoundColumns.Columns.Count, allFoundColumns.Rows.Count,
							tableColumnStopwatch.ElapsedMilliseconds);
					}

					// Rows are grouped by schema and table, so each group holds one table's
					// columns.
					var tableGroups = from dataRow in allFoundColumns.Rows.Cast<DataRow>()
						group dataRow by new
						{
							SchemaName = (string) dataRow["TABLE_SCHEM"], TableName = (string) dataRow["TABLE_NAME"]
						}
						into group1
						select group1;

					// add tables and related columns to dxp model
					foreach (var tuple in tableGroups.Select(
						group => new {group.Key.SchemaName, group.Key.TableName, Columns = group.ToArray()}))
					{
						var addSchemaNameToTableName = conflicting.Contains(tuple.TableName.ToUpperInvariant());
						var dxpTableId = new DB2TableIdentity(tuple.SchemaName, tuple.TableName, addSchemaNameToTableName);
						// The identity's unique name is the schema key, and the display name is
						// what users see. Group and TableDisplayName keep the raw schema and table
						// names.
						var dxpTable = schema.AddTable(dxpTableId.InvariantUniqueName, dxpTableId.DisplayName);
						dxpTable.Attributes.Add(@"Group", tuple.SchemaName);
						dxpTable.Attributes.Add(@"TableDisplayName", tuple.TableName);

						if (caseInsensitive != null)
						{
							dxpTable.Attributes.Add(@"CaseInsensitiveCollation",
								caseInsensitive.Value.ToString(CultureInfo.InvariantCulture));
						}

						DB2AdapterConnection.MapColumnsFromDB2ToDxp(tuple.Columns, dxpTable);
						// A table left with no columns stays out of the local table lookup and the
						// mapping. The later relation and key steps therefore skip it.
						if (dxpTable.Columns.Any())
						{
							tables.Add(dxpTableId.InvariantUniqueName, dxpTable);
							// keep track of the id, so that table statements can be built later
							mapping.Add(dxpTableId.InvariantUniqueName, new Tuple<string, string>(dxpTableId.SchemaName, dxpTableId.TableName));
						}
						else
						{
							Logger.Warn(Strings.FormatInvariant("All columns for table {0} ({1}) have unsupported types. The table is removed from the schema and cannot be used.", dxpTableId.InvariantUniqueName, dxpTableId.DisplayName));
						}
					}
				}

				// Add table relations
				sql = GetForeignKeyConstraintsSql(tableSelection);

				if (Logger.IsDebugEnabled)
				{
					Logger.DebugFormat(CultureInfo.InvariantCulture,
						"Retrieving foreign Key Constraints table by sql: {0}", sql);
				}
				tableColumnStopwatch = Stopwatch.StartNew();
				using (var adapter = new OdbcDataAdapter(sql, connection))
				{
					var foreignKeyTable = new DataTable
					{
						Locale = CultureInfo.InvariantCulture,
					};

					adapter.Fill(foreignKeyTable);
					tableColumnStopwatch.Stop();

					if (Logger.IsDebugEnabled)
					{
						Logger.DebugFormat(CultureInfo.InvariantCulture,
							"Retrieving foreign Key Constraints table. {0} columns and {1} records retrieved in {2} ms.",
							foreignKeyTable.Columns.Count, foreignKeyTable.Rows.Count,
							tableColumnStopwatch.ElapsedMilliseconds);
					}

					MutableDataTableSchema primaryDxpTable;
					MutableDataTableSchema foreignDxpTable;
					// Rows are grouped by the names of both constraints and both tables, so each
					// group describes one foreign key. KEY_SEQ orders its column pairs.
					var foreignKeyConstraints = from dataRow in foreignKeyTable.Rows.Cast<DataRow>().Distinct()
												group dataRow by new
												{
													ForeignConstraintName = (string)dataRow[@"FK_NAME"],
													ForeignSchemaName = (string)dataRow["FKTABLE_SCHEM"],
													ForeignTableName = (string)dataRow["FKTABLE_NAME"],
													PrimaryConstraintName = (string)dataRow[@"PK_NAME"],
													PrimarySchemaName = (string)dataRow["PKTABLE_SCHEM"],
													PrimaryTableName = (string)dataRow["PKTABLE_NAME"],
												} into foreignKeyResults
												select foreignKeyResults;
					foreach (var result in foreignKeyConstraints.Select(group => new
					{
						group.Key.ForeignConstraintName,
						group.Key.ForeignSchemaName,
						group.Key.ForeignTableName,
						group.Key.PrimaryConstraintName,
						group.Key.PrimarySchemaName,
						group.Key.PrimaryTableName,
						Columns = group.OrderBy(dataRow => (short)dataRow["KEY_SEQ"]).Select(dataRow => new
						{
							ForignColumnName = (string)dataRow[@"FKCOLUMN_NAME"],
							PrimaryColumnName = (string)dataRow[@"PKCOLUMN_NAME"],
						}).ToArray(),
					}))
					{
						var primaryTableId = new DB2TableIdentity(result.PrimarySchemaName, result.PrimaryTableName);

						var foreignTableId = new DB2TableIdentity(result.ForeignSchemaName, result.ForeignTableName);
						// The relation name joins the foreign table, foreign constraint, primary
						// table and primary constraint with '#'. A '#' inside a constraint name is
						// doubled so the separator stays unambiguous, e.g. constraint FK#1 appears
						// as FK##1.
						var dxpRelationName = string.Format(CultureInfo.InvariantCulture, @"{0}#{1}#{2}#{3}", foreignTableId.InvariantUniqueName, result.ForeignConstraintName.ReplaceOrdinal("#", "##"), primaryTableId.InvariantUniqueName, result.PrimaryConstraintName.ReplaceOrdinal("#", "##"));
						// Both tables must be in this schema. A foreign key into an unselected or
						// dropped table is logged and skipped.
						if (tables.TryGetValue(primaryTableId.InvariantUniqueName, out primaryDxpTable) && tables.TryGetValue(foreignTableId.InvariantUniqueName, out foreignDxpTable))
						{
							var dxpRelation = schema.AddRelation(dxpRelationName, primaryDxpTable, foreignDxpTable);
							foreach (var tuple in result.Columns)
							{
								// The primary table is the left side and the foreign table the
								// right. A column pair is added only when both columns came
								// through type mapping.
								if (dxpRelation.LeftTable.Columns.Contains(tuple.PrimaryColumnName) &&
									dxpRelation.RightTable.Columns.Contains(tuple.ForignColumnName))
								{
									dxpRelation.AddColumnPair(dxpRelation.LeftTable.Columns[tuple.PrimaryColumnName],
										dxpRelation.RightTable.Columns[tuple.ForignColumnName]);
								}
								else if (Logger.IsDebugEnabled)
								{
									Logger.DebugFormat(CultureInfo.InvariantCulture,
										"Not adding relation {0} to schema. Column(s) not found.", dxpRelationName);
								}
							}
						}
						else if (Logger.IsDebugEnabled)
						{
							Logger.DebugFormat(CultureInfo.InvariantCulture,
								"Not adding relation {0} to schema. Table(s) not found.", dxpRelationName);
						}
					}
				}

				// table constraints: keys
					sql = GetPrimaryAndUniqueKeysSql(tableSelection);

					if (Logger.IsDebugEnabled)
					{
						Logger.DebugFormat(CultureInfo.InvariantCulture, "Retrieving primary and unique keys table by sql: {0}", sql);
					}
					tableColumnStopwatch = Stopwatch.StartNew();
					using (var adapter = new OdbcDataAdapter(sql, connection))
					{
						var constraintTable = new DataTable
						{
							Locale = CultureInfo.InvariantCulture,
						};

						adapter.Fill(constraintTable);
						tableColumnStopwatch.Stop();

						if (Logger.IsDebugEnabled)
						{
							Logger.DebugFormat(CultureInfo.InvariantCulture,
								"Retrieving primary and unique keys table. {0} columns and {1} records retrieved in {2} ms.",
								constraintTable.Columns.Count, constraintTable.Rows.Count,
								tableColumnStopwatch.ElapsedMilliseconds);
						}

						MutableDataTableSchema primaryTable;
						var groupColumns = from dataRow in constraintTable.Rows.Cast<DataRow>()
										   group dataRow by new
										   {
											   SchemaName = (string)dataRow["TABLE_SCHEM"],
											   TableName = (string)dataRow["TABLE_NAME"],
											   ConstraintType = (string)dataRow["CONSTRAINT_TYPE"],
											   ConstraintName = (string)dataRow["CONSTRAINT_NAME"],
										   }
											   into group1
											   select group1;
						// Groups are ordered by constraint type, and their columns by
						// ORDINAL_POSITION. Only groups whose type is PRIMARY_KEY add a
						// constraint, named by the identity built from the schema and the
						// constraint name.
						foreach (var tuple in groupColumns.OrderBy(m => m.Key.ConstraintType).Select(m => new
						{
							ConstraintName = m.Key.ConstraintName,
							SchemaName = m.Key.SchemaName,
							TableName = m.Key.TableName,
							IsPrimaryKey = m.Key.ConstraintType == @"PRIMARY_KEY",
							IsUnique = m.Key.ConstraintType == @"UNIQUE_INDEX",
							Columns = m.OrderBy(dataRow => (short)dataRow["ORDINAL_POSITION"]).Select(dataRow => (string)dataRow["COLUMN_NAME"]).ToArray(),
						}))
						{
							var constraintId = new DB2TableIdentity(tuple.SchemaName, tuple.ConstraintName);

							var tableId = new DB2TableIdentity(tuple.SchemaName, tuple.TableName);

							if (tables.TryGetValue(tableId.InvariantUniqueName, out primaryTable))
							{
								// Each key column is looked up by its exact name. If any column
								// was dropped during type mapping, the whole key is skipped.
								var constraintColumns = (from column in tuple.Columns select primaryTable.Columns.SingleOrDefault(x => x.Name == column)).ToArray();
								if (constraintColumns.All(c => c != null))
								{
									if (tuple.IsPrimaryKey)
									{
										primaryTable.AddConstraint(constraintId.InvariantUniqueName, DataTableConstraintType.PrimaryKey, constraintColumns);
									}
								}
							}
						}
					}
			}
			return null;
		}

        /// <summary>
        /// Lists foreign-key links among all tables the resource query returns, as table-to-table
        /// pairs without columns: the foreign table is the from side and the primary table the to
        /// side. Unlike GetSchemaImpl, it catches ODBC errors from the query itself and returns
        /// them as external errors.
        /// </summary>
        private DataAdapterMethodError GetTableRelationsImpl(List<TableRelation> tableRelations)
		{
			using (var connection = new OdbcConnection(this.ConnectionString))
			{
				var connectionError = TryOpenConnection(connection);
				if (connectionError != null)
				{
					return connectionError;
				}

				try
				{
					using (var adapter = new OdbcDataAdapter(GetTableRelationsSql(), connection))
					{
						var result = new DataTable
						{
							Locale = CultureInfo.InvariantCulture,
						};
						adapter.Fill(result);

						var relations = result.Rows.Cast<DataRow>()
							.Select(dataRow => new
							{
								ForeignSchemaName = (string) dataRow["FKTABLE_SCHEM"],
								ForeignTableName = (string) dataRow["FKTABLE_NAME"],
								PrimarySchemaName = (string) dataRow["PKTABLE_SCHEM"],
								PrimaryTableName = (string) dataRow["PKTABLE_NAME"]
							})
							.Select(m => new {from = new DB2TableIdentity(m.ForeignSchemaName, m.ForeignTableName), to = new DB2TableIdentity(m.PrimarySchemaName, m.PrimaryTableName)})
							.Select(m => new TableRelation(m.from, m.to));

						tableRelations.AddRange(relations);
					}
				}
				catch (OdbcException ex)
				{
					Logger.Info(@"Failed to retrieve foreign keys.", ex);
					return DataAdapterMethodError.CreateUnknownExternalError(ex.Message);
				}
			}
			return null;
		}

		/// <summary>
		/// Lists every table the resource query returns. Names that are equal when upper-cased
		/// across schemas are all marked conflicting, the same rule GetSchemaImpl applies to the
		/// selection, so SALES.ORDERS and HR.Orders both get the flag.
		/// </summary>
		private DataAdapterMethodError ListTablesImpl(List<TableIdentity> tablesBuilder)
		{
			try
			{
				using (var connection = new OdbcConnection(this.ConnectionString))
				{
					var connectionError = TryOpenConnection(connection);
					if (connectionError != null)
					{
						return connectionError;
					}

					using (var adapter = new OdbcDataAdapter(DB2AdapterConnection.GetTablesSql(), connection))
					{
						var result = new DataTable
						{
							Locale = CultureInfo.InvariantCulture,
						};

						adapter.Fill(result);

						var tablesInfo = result.Rows.Cast<DataRow>()
							.Select(dataRow => new {TableSchema = (string) dataRow["TABLE_SCHEM"], TableName = (string) dataRow["TABLE_NAME"]});

						foreach (var tableGroup in tablesInfo.GroupBy(m => m.TableName.ToUpperInvariant()))
						{
							var isConflicting = tableGroup.Count() > 1;
							foreach (var tableInfo in tableGroup)
							{
								tablesBuilder.Add(new DB2TableIdentity(tableInfo.TableSchema, tableInfo.TableName, isConflicting));
							}
						}
					}

					return null;
				}
			}
			catch (OdbcException ex)
			{
				Logger.Info(@"Failed to list tables.", ex);
				return DataAdapterMethodError.CreateUnknownExternalError(ex.Message);
			}
		}

		/// <summary>
		/// Opens a connection, binds the parameters, and streams every result row into the SBDF
		/// writer taken from resultWriter, then records the column and row counts in the
		/// diagnostics. Cancellation is checked after execution, after each row and at the end. The
		/// token registration also calls Cancel on the command.
		/// </summary>
		private DataAdapterMethodError QueryExecution(SqlQuery query, string queryString, Dictionary<string, SqlConstantValue> parameters, List<Type> columnRuntimeTypes, StdfTableMetadata tableMetadata,  QueryResultWriter resultWriter, NativeQueryExecutionDiagnostics executionDiagnostics, CancellationToken cancellationToken)
		{
			// Execute the query and process the results returned
			var queryExecutionStopwatch = Stopwatch.StartNew();
			using (var conn = new OdbcConnection(this.ConnectionString))
			{
				var connectionError = TryOpenConnection(conn);
				if (connectionError != null)
				{
					return connectionError;
				}

				// Declared outside the try so the catch and finally blocks can cancel and dispose
				// it.
				OdbcCommand command = null;
				try
				{
					command = conn.CreateCommand();
					using (cancellationToken.Register(command.Cancel))
					{
						command.CommandTimeout = DefaultCommandTimeOut;
						command.CommandType = CommandType.Text;
						command.CommandText = queryString;
						AssignQueryParameterValues(command, parameters);
						using (var reader = command.ExecuteReader())
						{
							// A cancellation that arrived while the command was starting is caught
							// here, before any SBDF writer is acquired.
							cancellationToken.ThrowIfCancellationRequested();

							var fieldCount = reader.FieldCount;
							var values = new object[fieldCount];
							var numberOfRowsReturned = 0;

							// The writer is acquired only after the command has produced a reader,
							// and it is disposed only on the success path below.
							var writer = resultWriter.AcquireSbdfTableWriter(tableMetadata);
							var valueWriters = CreateValueWriters(reader, writer, columnRuntimeTypes);

							// The actual processing
							while (reader.Read())
							{
								numberOfRowsReturned++;
								// values is reused for every row, and GetValues overwrites all
								// fieldCount slots.
								reader.GetValues(values);

								for (var i = 0; i < fieldCount; i++)
								{
									var value = values[i];
									// A null cell is written as the SBDF invalid marker whatever
									// the column type, and its typed writer is skipped.
									if (value is DBNull)
									{
										writer.AddValue(StdfValueType.Int.InvalidValue);
									}
									else
									{
										// use value writer to write the typed vaue to the sbdf file
										valueWriters[i].Invoke(value);
									}
								}

								cancellationToken.ThrowIfCancellationRequested();
							}

							cancellationToken.ThrowIfCancellationRequested();
							// Disposed after the final cancellation check and before the
							// diagnostics are set.
							writer.Dispose();

							queryExecutionStopwatch.Stop();
							executionDiagnostics.NumberOfColumns = fieldCount;
							executionDiagnostics.RecordsReturned = numberOfRowsReturned;

							if (Logger.IsDebugEnabled)
							{
								Logger.DebugFormat(CultureInfo.InvariantCulture,
									"DB2 query completed in {0} ms. Retrieved {1} columns and {2} rows.",
									queryExecutionStopwatch.ElapsedMilliseconds, fieldCount, numberOfRowsReturned);
							}

							return null;
						}
					}
				}
				catch (OdbcException ex)
				{
					// An ODBC error after cancellation is rethrown as cancellation before any
					// logging.
					cancellationToken.ThrowIfCancellationRequested();

					if (Logger.IsErrorEnabled)
					{
						Logger.Error(string.Format(CultureInfo.InvariantCulture,
							@"Cannot execute query '{0}', generated from SQLQuery '{1}'", queryString, query), ex);
					}
					string errorCode = GetDB2ErrorCode(ex);
					if (errorCode.Equals(@"SQL0911N", StringComparison.OrdinalIgnoreCase) // deadlock/timeout
						|| errorCode.Equals(@"SQL0913N", StringComparison.OrdinalIgnoreCase) // deadlock/timeout
						|| errorCode.Equals(@"SQL0952N", StringComparison.OrdinalIgnoreCase)) // cancel
					{
						// Timeout-like codes keep the executed query string. Other errors carry a
						// fixed text in place of the query.
						return DataAdapterMethodError.CreateQueryTimeoutError(ex.Message, queryString);
					}
					return DataAdapterMethodError.CreateUnknownExternalQueryError(ex.Message, @"Query failed.");
				}
				catch (Exception)
				{
					// Any other exception, including OperationCanceledException from the checks
					// above, cancels the command before it is rethrown. The finally block then
					// disposes the command.
					if (command != null)
					{
						command.Cancel();
					}
					cancellationToken.ThrowIfCancellationRequested();
					throw;
				}
				finally
				{
					if (command != null)
					{
						command.Dispose();
					}
				}
			}
		}
	}
}
