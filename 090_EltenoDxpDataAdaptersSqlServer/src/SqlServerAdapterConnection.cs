/*
 * Connects the data adapter framework to SQL Server. It lists databases, tables and stored
 * procedures, builds table schemas from catalog metadata and embedded SQL resources, derives
 * relations from foreign keys, and runs queries whose rows are streamed into an SBDF table writer.
 * Each protected Core override runs a private Impl method through CancellationHelper.Execute, and
 * each Impl opens and disposes its own SqlConnection using the connection string supplied by the
 * adapter. Query execution splits in ExecuteQueryCore: text queries go through Transform and the
 * query formatter, while stored procedures are called directly. Both paths meet in
 * ExecuteQueryCommon, which hands QueryExecution to the native query tracker. The instance keeps
 * only three readonly fields, so calls share no connection or reader state.
 */
namespace Elteno.Dxp.Data.Adapters.SqlServer {
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Data;
	using System.Diagnostics;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Reflection;
	using System.Text;
	using System.Text.RegularExpressions;
	using System.Threading;
	using Elteno.Dxp.Data;
	using Elteno.Dxp.Data.Access;
	using Elteno.Dxp.Data.Access.Adapters;
	using Elteno.Dxp.Data.Access.Query;
	using Elteno.Dxp.Data.Access.Query.Visitors;
	using Elteno.Dxp.Data.Adapters.Internals;
	using Elteno.Dxp.Data.Adapters.Internals.Common;
	using Elteno.Dxp.Data.Adapters.SqlServer.Properties;
	using Elteno.Dxp.Data.Formats.Sbdf;
	using log4net;
	using Microsoft.Data.SqlClient;
	using Microsoft.SqlServer.Types;
	using DataRow = System.Data.DataRow;
	using DataTable = System.Data.DataTable;
	using QueryExecutor = Elteno.Dxp.Data.Access.QueryExecutor;
	using SqlParameterCollection = Elteno.Dxp.Data.Access.Query.SqlParameterCollection;
	using Elteno.Dxp.Data.Formats.Stdf;

	/// <summary>
	/// One instance serves one adapter and credential pair. No connection is held between calls, so
	/// the methods can run in any order.
	/// </summary>
	internal sealed class SqlServerAdapterConnection : DatabaseAdapterConnection {
		/// <summary>
		/// Attribute key that GetTableSchemasCoreImpl writes onto stored procedure schemas.
		/// IsStoredProcedure and GetAdapterSchemaInfoCoreImpl read it back, so every lookup has to
		/// use this exact key.
		/// </summary>
		private const string IsStoredProcedureAttributeName = "IsStoredProcedure";

		/// <summary>
		/// Maps each value type to the SQL Server type names it covers. "numeric" and "decimal"
		/// appear under both Double and Decimal, so a reverse lookup by type name gives no single
		/// answer.
		/// </summary>
		internal static readonly IDictionary<DataValueType, string[]> TypeMappings = new Dictionary<DataValueType, string[]> {
			{ DataValueType.String, new[] { "varchar", "char", "nvarchar", "nchar", "ntext", "text", "uniqueidentifier" } },
			{ DataValueType.Int, new[] { "int", "smallint", "tinyint" } },
			{ DataValueType.Double, new[] { "float", "numeric", "decimal" } },
			{ DataValueType.Decimal, new[] { "money", "smallmoney", "numeric", "decimal" } },
			{ DataValueType.DateTime, new[] { "datetime", "datetime2", "smalldatetime" } },
			{ DataValueType.Long, new[] { "bigint" } },
			{ DataValueType.Float, new[] { "real" } },
			{ DataValueType.Date, new[] { "date" } },
			{ DataValueType.Time, new[] { "time" } },
			{ DataValueType.Bool, new[] { "bit" } },
		};

		private static readonly ILog Logger = LogManager.GetLogger(typeof(SqlServerAdapterConnection));

		private readonly SqlServerAdapter adapter;
		private readonly AdapterCredentialsValue credentials;
		/// <summary>
		/// Resolved once in the constructor and applied to query and stored procedure commands.
		/// Metadata commands call GetCommandTimeout themselves and ignore the adapter's own
		/// setting.
		/// </summary>
		private readonly int commandTimeout;

		public SqlServerAdapterConnection(SqlServerAdapter adapter, IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials)
			: base(executionContext) {
			this.adapter = adapter;
			this.credentials = credentials;
			// A timeout set on the adapter wins. Otherwise the preference value is used, or 1800
			// when no preferences service exists.
			this.commandTimeout = this.adapter.CommandTimeout ?? GetCommandTimeout(executionContext);
		}

		#region Connection Management

		/// <summary>
		/// Opens one connection and reads every database name and compatibility level from
		/// sys.databases, sorted by name. It then keeps only the databases that can actually be
		/// reached. On success it returns null with the list filled, possibly empty. When the
		/// connection cannot be opened, or another SqlException escapes, the list is null and the
		/// mapped connection error is returned.
		/// </summary>
		internal static DataAdapterMethodError ConnectAndGetDatabaseNames(string connectionString, out List<string> databases) {
			try {
				using (var connection = new SqlConnection(connectionString)) {
					DataAdapterMethodError error = TryOpenConnection(connection);
					if (error != null) {
						databases = null;
						return error;
					}

					using (var adapter = new SqlDataAdapter("select name, compatibility_level from sys.databases", connection)) {
						DataTable availableDatabases = new DataTable { Locale = CultureInfo.InvariantCulture };
						adapter.Fill(availableDatabases);
						// The casts expect a string name and a byte (tinyint) compatibility level.
						// Sorting uses the default string comparer.
						var databasesToProcess = availableDatabases.Rows.Cast<DataRow>()
							.Select(row => new { Row = row, Name = (string)row["name"] })
							.Select(c => new { c.Row, Name = c.Name, CompatibilityLevel = (byte)c.Row["compatibility_level"] })
							.OrderBy(c => c.Name)
							.Select(c => new { c.Name, c.CompatibilityLevel });
						databases = new List<string>();
						// When the server reports itself as Azure, every database is probed with a
						// fresh connection from the start, and ChangeDatabase is never tried.
						bool forceAlternateConnection = IsAzureInstance(connection);
						// skip databases with compatibility level lower than 9.0 (and hence don't support DateTimeOffset cell type).
						// Don't include offline databases in the list of databases.
						foreach (var dp in databasesToProcess) {
							if (dp.CompatibilityLevel < 90) {
								Logger.DebugFormat("ConnectAndGetDatabaseNames: Database \"{0}\" has compatibility level {1}. Skipping.", dp.Name, dp.CompatibilityLevel);
							}
							else if (forceAlternateConnection) {
								if (CanConnectToDatabase(connectionString, dp.Name)) {
									databases.Add(dp.Name);
								}
							}
							else {
								// If we are connected to an offline database, use that is given by the initial connection string, then
								// ChangeDatabase will fail with error number 40508.
								// If we are connected to SQL Azure, ChangeDatabase will fail with error number 104455.
								// Azure is not able to utilize the ChangeDatabase to switch databases, because it is forced to use readonly intent.
								// In both cases the error number is checked to ensure that only the add 
								// the correct database names to the list.
								try {
									// ChangeDatabase switches the single shared connection. Each
									// later iteration therefore starts from the database selected
									// by the last successful switch.
									connection.ChangeDatabase(dp.Name);
									databases.Add(dp.Name);
								}
								catch (SqlException ex) when (ex.Number == 40508 || ex.Number == 104455) {
									Logger.Debug($"{nameof(ConnectAndGetDatabaseNames)}: Returned error code: 40508 (\"{dp.Name}\"). Will test to connect by creating a new connection.", ex);
									// Once set, the flag stays set for the rest of the loop. Every
									// later database is then checked through CanConnectToDatabase
									// rather than ChangeDatabase.
									forceAlternateConnection = true;
									// Make a second attempt to list that connection, and only add it if
									// we are able to make a new connection.
									if (CanConnectToDatabase(connectionString, dp.Name)) {
										databases.Add(dp.Name);
									}
								}
								#pragma warning disable SP015
								catch (SqlException ex) {
									Logger.Debug($"{nameof(ConnectAndGetDatabaseNames)}: ChangeDatabase(\"{dp.Name}\") failed. Skipping.", ex);
								}
								#pragma warning restore SP015
							}
						}
						
						return null;
					}
				}
			}
			catch (SqlException ex) {
				Logger.Debug("Failed to retrieve database information.", ex);

				databases = null;
				return CreateConnectionError(ex);
			}
		}

		/// <summary>
		/// Returns null when the connection opened. A SqlException is logged and turned into a
		/// connection error, while other exception types propagate. Either way the caller keeps
		/// ownership of the connection and disposes it.
		/// </summary>
		internal static DataAdapterMethodError TryOpenConnection(SqlConnection connection) {
			try {
				connection.Open();
				return null;
			}
			catch (SqlException ex) {
				Logger.Debug("Failed to connect.", ex);

				return CreateConnectionError(ex);
			}
		}

		/// <summary>
		/// Maps the server error number to an error category. Numbers 2 and 53 become host errors,
		/// 18452 and 18456 login errors, 18487 and 18488 password errors, and 10054 a refused
		/// connection. Every other number becomes an unknown connection error. The exception
		/// message is passed through unchanged in every case.
		/// </summary>
		internal static DataAdapterMethodError CreateConnectionError(SqlException ex) {
			switch (ex.Number) {
				case 2:
				case 53:
					return DataAdapterMethodError.CreateConnectionHostError(ex.Message);
				case 18452:
				case 18456:
					return DataAdapterMethodError.CreateConnectionLoginError(ex.Message);
				case 18487:
				case 18488:
					return DataAdapterMethodError.CreateConnectionPasswordError(ex.Message);
				case 10054:
					return DataAdapterMethodError.CreateConnectionRefusedError(ex.Message);
				default:
					return DataAdapterMethodError.CreateConnectionUnknownError(ex.Message);
			}
		}

		#endregion

		#region Query Transformation

		/// <summary>
		/// Runs the query through a fixed sequence of rewrites, each one taking the previous step's
		/// output and logged at debug level. A null result tells ExecuteTextQuery to report a
		/// transformation error. The steps are order-sensitive: external types are registered
		/// before the rewrites that could lose them, and the length limit is applied last, so names
		/// generated by earlier steps are shortened too.
		/// </summary>
		internal static SqlQuery Transform(SqlQuery query) {
			AdapterSpecificTransformations.Types adapterTransformationsApplied = AdapterSpecificTransformations.TryTransform(
					query,
					AdapterSpecificTransformations.Types.None,
					out SqlQuery newQuery);
			// TryTransform reports which adapter-specific transformations it could not apply. Any
			// value other than None means the query is abandoned.
			if (adapterTransformationsApplied != AdapterSpecificTransformations.Types.None) {
				Logger.ErrorFormat("Unable to apply the {0} transformation to the supplied query.", adapterTransformationsApplied);
				return null;
			}

			Logger.DebugFormat("SqlServer - Query after adapter specific transform '{0}'", newQuery);

			// Determine the external types pre-transformation and register them for each relevant expression.
			newQuery = ExternalTypePropagation.Execute(newQuery);

			Logger.DebugFormat("SqlServer - Query after external type propagation transformation '{0}'", newQuery);

			newQuery = SqlServerQueryTransformer.Transform(newQuery);

			Logger.DebugFormat("SqlServer - Query after SqlServerQueryTransformer.Transform '{0}'", newQuery);

			newQuery = UnnestSqlQueryTransformation.Unnest(newQuery);

			Logger.DebugFormat("SqlServer - Query after unnest transformation '{0}'", newQuery);

			newQuery = ConstantFoldingAndPropagation.Execute(newQuery);

			Logger.DebugFormat("SqlServer - Query after constant folding and propagation transformation '{0}'", newQuery);

			newQuery = BooleanExpressionConversions.Transform(newQuery);

			Logger.DebugFormat("SqlServer - Query after bool expressions transform '{0}'", newQuery);

			newQuery = SqlQuerySimplifier.Simplify(newQuery);

			Logger.DebugFormat("SqlServer - Query after query simplification transform '{0}'", newQuery);
			newQuery = SqlQueryTransformer.Transform(
					newQuery);

			Logger.DebugFormat("SqlServer - Query after SqlServer transformations '{0}'", newQuery);

			// Targeted data source has a max limit for an object name (128) this transformation ensures that we never
			// write invalid query due to large name.
			const int MaxLength = 128;
			// The out value from LimitIdentifierNameLengths is discarded; only the rewritten query
			// is kept.
			newQuery = LimitIdentifierNameLengths.Transform(
					newQuery,
					MaxLength,
					out var _);

			Logger.DebugFormat("SqlServer - Query after identifier name length pruning '{0}'", newQuery);

			return newQuery;
		}

		#endregion

		#region Get/Find

		/// <summary>
		/// Fills a local list inside the cancellable call. If an error comes back, the partly
		/// filled list is dropped and the output is null.
		/// </summary>
		protected override DataAdapterMethodError GetTablesCore(CancellationToken cancellationToken, out IReadOnlyList<TableIdentifier> tables) {
			// Builders
			var tablesBuilder = new List<TableIdentifier>();

			// Core logic
			var error = CancellationHelper.Execute(cancellationToken, () => GetTablesCoreImpl(tablesBuilder));

			// Output
			if (error != null) {
				tables = null;
				return error;
			}

			tables = tablesBuilder;
			return null;
		}

		/// <summary>
		/// The identifiers are materialized once with ToList before the Impl runs. Schemas are made
		/// immutable only when no error occurred.
		/// </summary>
		protected override DataAdapterMethodError GetTableSchemasCore(CancellationToken cancellationToken, IEnumerable<TableIdentifier> tables, out IReadOnlyList<DataTableSchema> tableSchemas) {
			// Builders
			var builder = new List<MutableDataTableSchema>();

			// Core logic
			var error = CancellationHelper.Execute(cancellationToken, () => GetTableSchemasCoreImpl(tables.ToList(), builder));

			// Output
			if (error != null) {
				tableSchemas = null;
				return error;
			}

			tableSchemas = builder.Select(t => t.AsImmutable()).ToList();
			return null;
		}

		/// <summary>
		/// Works on the mutable form of the partial schema. The Impl rebuilds its named parameters
		/// and adds the probed columns, and the result becomes immutable only on success.
		/// </summary>
		protected override DataAdapterMethodError GetCompleteTableSchemaCore(
				CancellationToken cancellationToken,
				DataTableSchema partialSchema,
				out DataTableSchema schema) {
			// Builders
			var mutableSchema = partialSchema.AsMutable();

			// Core logic
			var error = CancellationHelper.Execute(cancellationToken, () => GetCompleteTableSchemaCoreImpl(mutableSchema, cancellationToken));

			// Output
			if (error != null) {
				schema = null;
				return error;
			}

			schema = mutableSchema.AsImmutable();
			return null;
		}

		/// <summary>
		/// The recursive flag is passed through to decide whether foreign keys are followed beyond
		/// the first pass. On error the relation list is null.
		/// </summary>
		protected override DataAdapterMethodError GetTableRelationsCore(CancellationToken cancellationToken, IEnumerable<TableIdentifier> tables, bool recursive, out IReadOnlyList<DataRelationSchema> relations) {
			// Builders
			var builder = new List<DataRelationSchema>();

			// Core logic
			var error = CancellationHelper.Execute(cancellationToken, () => GetTableRelationsCoreImpl(tables.ToList(), recursive, builder));

			// Output
			if (error != null) {
				relations = null;
				return error;
			}

			relations = builder;
			return null;
		}

		/// <summary>
		/// Starts from an empty SqlServerAdapterSchemaInfo. The Impl fills it only when the schema
		/// contains stored procedures, so an empty info is a normal result.
		/// </summary>
		protected override DataAdapterMethodError GetAdapterSchemaInfoCore(CancellationToken cancellationToken, DataSchema dataSchema, out AdapterSchemaInfo adapterSchemaInfo) {
			// Builders
			var info = new SqlServerAdapterSchemaInfo();

			// Core logic
			var error = CancellationHelper.Execute(cancellationToken, () => GetAdapterSchemaInfoCoreImpl(dataSchema, info));

			// Output
			if (error != null) {
				adapterSchemaInfo = null;
				return error;
			}

			adapterSchemaInfo = info;
			return null;
		}

		/// <summary>
		/// Learns a custom query's columns without fetching data. The query is wrapped as a derived
		/// table under "WHERE 1 = 0", so the server returns column metadata and no rows, and that
		/// metadata is mapped into a schema. On any error the out schema stays null.
		/// </summary>
		protected override DataAdapterMethodError ValidateCustomQueryCore(
				CancellationToken cancellationToken,
				string name,
				string query,
				SqlParameterCollection parameters,
				out DataTableSchema schema) {
			schema = null;

			// Use the table hint to get a result set but surpress all data from it. We can then iterate over the columns and determine their type.
			string tableHints = "[" + name.ReplaceOrdinal("]", "]]") + "]";
			string sql = "SELECT * FROM (" + query + ") AS " + tableHints + " WHERE 1 = 0";

			// Turns ?name placeholders into @name. Names with no matching declared parameter are
			// reported before any connection is opened.
			DataAdapterMethodError error = MapAndValidateParameters(sql, parameters, out string parameterizedQuery, out IEnumerable<KeyValuePair<string, SqlParameterValue>> usedParameters);
			if (error != null) {
				return error;
			}

			if (Logger.IsDebugEnabled) {
				Logger.DebugFormat("Running validation query for custom query '{0}' ('{1}')", name, sql);
				Logger.DebugFormat("Original validation query '{0}", query);
				Logger.DebugFormat("Parameterized validation query '{0}", parameterizedQuery);
				Logger.Debug("Parameters:");
				// Logs every declared parameter, used or not. The cast expects Values to implement
				// IList<object>.
				foreach (KeyValuePair<string, SqlParameterValue> parameter in parameters) {
					object firstValue = ((IList<object>)parameter.Value.Values).FirstOrDefault();
					Logger.DebugFormat("Name = '{0}; Value = '{1}'", parameter.Key, firstValue ?? "Null value");
				}
			}

			error = this.adapter.GetConnectionString(this.ExecutionContext, this.credentials, out var connectionString);
			if (error != null) {
				return error;
			}

			try {
				using (var connection = new SqlConnection(connectionString)) {
					error = TryOpenConnection(connection);
					if (error != null) {
						return error;
					}

					var stopwatch = Stopwatch.StartNew();
					using (var command = connection.CreateCommand()) {
						// Cancelling the token calls command.Cancel. The registration is disposed
						// before the command, so the callback cannot fire on a disposed command.
						using (var registration = cancellationToken.Register(command.Cancel)) {
							command.CommandText = parameterizedQuery;
							error = CreateParameterValues(usedParameters, out var sqlParameterValues);
							if (error != null) {
								return error;
							}

							// Only parameters that actually appear in the query text become
							// SqlParameters.
							command.Parameters.AddRange(sqlParameterValues.ToArray());

							using (var reader = command.ExecuteReader()) {
								var table = new MutableDataTableSchema(name, name);

								var schemaTable = reader.GetSchemaTable();
								// Fails on a repeated column name or on any column type that
								// cannot be mapped; the schema then stays null.
								error = MapColumnsFromSchemaTableToDxp(table, schemaTable);
								if (error != null) {
									return error;
								}

								schema = table.AsImmutable();

								stopwatch.Stop();
								if (Logger.IsDebugEnabled) {
									Logger.DebugFormat("SqlServer custom query validation completed in {0} ms. Retrieved {1} columns.", stopwatch.ElapsedMilliseconds, reader.FieldCount);
								}
							}
						} // finish register
					} // finish command
				} // finish connection
			}
			catch (SqlException ex) {
				// If the token was cancelled, an OperationCanceledException replaces the
				// SqlException, so the caller sees cancellation rather than a query error.
				cancellationToken.ThrowIfCancellationRequested();

				Logger.Error(string.Format(CultureInfo.InvariantCulture, "Cannot execute custom query: {0}", query), ex);

				// Error number -2 is reported as a timeout. Every other number becomes an unknown
				// query error carrying the user's original query text.
				if (ex.Number == -2) {
					return DataAdapterMethodError.CreateQueryTimeoutError(ex.Message, query);
				}

				return DataAdapterMethodError.CreateUnknownExternalQueryError(ex.Message, query);
			}
			catch (Exception) {
				cancellationToken.ThrowIfCancellationRequested();
				throw;
			}

			return null;
		}

		#endregion

		protected override DataAdapterMethodError ExecuteQueryCore(
				SqlQuery query,
				AdapterDataSchema schema,
				QueryResultWriter resultWriter,
				CancellationToken cancellationToken,
				IDictionary<string, string> logContext) {
			// A query over a table marked as a stored procedure bypasses the transformation
			// pipeline and calls the procedure directly.
			if (IsStoredProcedure(query, schema)) {
				return ExecuteStoredProcedureQuery(query, schema, resultWriter, logContext, cancellationToken);
			}

			return ExecuteTextQuery(query, schema, resultWriter, logContext, cancellationToken);
		}

		/// <summary>
		/// Copies the connection string with Initial Catalog set to the given database and tries to
		/// open it. Returns true on success and false on a SqlException; other exceptions
		/// propagate.
		/// </summary>
		private static bool CanConnectToDatabase(string connectionString, string databaseName) {
			var builder = new SqlConnectionStringBuilder(connectionString) { InitialCatalog = databaseName };

			try {
				using (var secondaryConnection = new SqlConnection(builder.ToString())) {
					secondaryConnection.Open();
					return true;
				}
			}
			catch (SqlException ex) {
				Logger.Debug($"Could not connect to database '{databaseName}'. Skipping.", ex);
				return false;
			}
		}

		/// <summary>
		/// Runs SERVERPROPERTY('Edition') on the already-open connection and compares the first
		/// cell exactly with "SQL Azure". Any exception, including a failed cast of a NULL cell,
		/// yields false.
		/// </summary>
		private static bool IsAzureInstance(SqlConnection connection) {
			try {
				using (var adapter = new SqlDataAdapter("select SERVERPROPERTY('Edition')", connection)) {
					var edition = new DataTable { Locale = CultureInfo.InvariantCulture };
					adapter.Fill(edition);

					return (string)edition.Rows[0][0] == "SQL Azure";
				}
			}
			#pragma warning disable SP004
			// This catch is not logged because the its purpose is to observe Azure state.
			catch (Exception) {
				// If the query fails, we are not connected to azure, or we are not allowed
				// to run it due to permissions.
				return false;
			}
			#pragma warning restore SP004
		}

		/// <summary>
		/// Only a FROM clause that names a table directly can be a stored procedure; joins and
		/// subqueries return false. The table must exist in the schema, and its attribute must
		/// parse as a Boolean, otherwise Boolean.Parse throws.
		/// </summary>
		private static bool IsStoredProcedure(SqlQuery query, AdapterDataSchema schema) {
			var tableName = query.FromClause.TableReference as SqlTableNameReference;
			if (tableName == null) {
				return false;
			}

			var dataTable = schema.DataSchema.Tables[tableName.TableName.Name];
			return dataTable.Attributes.TryGetValue(IsStoredProcedureAttributeName, out var value)
					&& Boolean.Parse(value);
		}

		#region Support

		/// <summary>
		/// Builds a parameter with a placeholder value for a declared SQL type name.
		/// GetCompleteTableSchemaCoreImpl uses it to probe procedures, and the output parameter
		/// code reads only its SqlDbType. The placeholders are zero, false, an empty string,
		/// 1970-01-01, a zero TimeSpan, or the empty GUID as text. The type name is matched
		/// case-insensitively. An unknown name returns an unsupported-type error and a null
		/// parameter.
		/// </summary>
		private static DataAdapterMethodError CreateSqlParameter(string parameterName, string dataType, out SqlParameter sqlParameter) {
			switch (dataType.ToUpperInvariant()) {
				case "BIGINT":
					sqlParameter = new SqlParameter(parameterName, SqlDbType.BigInt) { Value = 0 };
					break;
				case "BIT":
					sqlParameter = new SqlParameter(parameterName, SqlDbType.Bit) { Value = false };
					break;
				case "CHAR":
				case "TEXT":
				case "NCHAR":
				case "NTEXT":
				case "NVARCHAR":
				case "VARCHAR":
					// Every character type, including the Unicode ones, is probed as
					// SqlDbType.Char with an empty string.
					sqlParameter = new SqlParameter(parameterName, SqlDbType.Char) { Value = string.Empty };
					break;
				case "DATE":
					sqlParameter = new SqlParameter(parameterName, SqlDbType.Date) { Value = new DateTime(1970, 1, 1) };
					break;
				case "DATETIME":
				case "SMALLDATETIME":
				case "DATETIME2":
					// The three date-time names are all probed as SqlDbType.DateTime.
					sqlParameter = new SqlParameter(parameterName, SqlDbType.DateTime) { Value = new DateTime(1970, 1, 1) };
					break;
				case "DECIMAL":
					sqlParameter = new SqlParameter(parameterName, SqlDbType.Decimal) { Value = 0M };
					break;
				case "FLOAT":
					sqlParameter = new SqlParameter(parameterName, SqlDbType.Float) { Value = 0D };
					break;
				case "INT":
				case "SMALLINT":
				case "TINYINT":
					sqlParameter = new SqlParameter(parameterName, SqlDbType.Int) { Value = 0 };
					break;
				case "MONEY":
				case "SMALLMONEY":
					sqlParameter = new SqlParameter(parameterName, SqlDbType.Money) { Value = 0M };
					break;
				case "REAL":
					sqlParameter = new SqlParameter(parameterName, SqlDbType.Real) { Value = 0F };
					break;
				case "TIME":
					sqlParameter = new SqlParameter(parameterName, SqlDbType.Time) { Value = TimeSpan.Zero };
					break;
				case "UNIQUEIDENTIFIER":
					sqlParameter = new SqlParameter(parameterName, SqlDbType.Char) { Value = Guid.Empty.ToString("D", CultureInfo.InvariantCulture) };
					break;
				default:
					sqlParameter = null;
					var message = string.Format(CultureInfo.CurrentCulture, Resources.UnsupportedParameterType, dataType);
					return DataAdapterMethodError.CreateUnknownExternalError(message);
			}

			return null;
		}

		/// <summary>
		/// Maps a procedure parameter's declared type to a value type and keeps the original name
		/// in ExternalTypeInfo, which CreateSqlParameter later reads back. FLOAT maps to Double,
		/// REAL to Float, DECIMAL and MONEY to Decimal, and UNIQUEIDENTIFIER to String. NUMERIC has
		/// no case here, so a numeric parameter returns the unsupported-type error.
		/// </summary>
		private static DataAdapterMethodError CreateNamedParameter(string parameterName, string dataType, out MutableDataTableNamedParameter namedParameter) {
			switch (dataType.ToUpperInvariant()) {
				case "BIGINT":
					namedParameter = new MutableDataTableNamedParameter(parameterName, DataValueType.Long, new ExternalTypeInfo(dataType));
					break;
				case "BIT":
					namedParameter = new MutableDataTableNamedParameter(parameterName, DataValueType.Bool, new ExternalTypeInfo(dataType));
					break;
				case "CHAR":
				case "TEXT":
				case "NCHAR":
				case "NTEXT":
				case "NVARCHAR":
				case "VARCHAR":
					namedParameter = new MutableDataTableNamedParameter(parameterName, DataValueType.String, new ExternalTypeInfo(dataType));
					break;
				case "DATE":
					namedParameter = new MutableDataTableNamedParameter(parameterName, DataValueType.Date, new ExternalTypeInfo(dataType));
					break;
				case "DATETIME":
				case "SMALLDATETIME":
				case "DATETIME2":
					namedParameter = new MutableDataTableNamedParameter(parameterName, DataValueType.DateTime, new ExternalTypeInfo(dataType));
					break;
				case "DECIMAL":
					namedParameter = new MutableDataTableNamedParameter(parameterName, DataValueType.Decimal, new ExternalTypeInfo(dataType));
					break;
				case "FLOAT":
					namedParameter = new MutableDataTableNamedParameter(parameterName, DataValueType.Double, new ExternalTypeInfo(dataType));
					break;
				case "INT":
				case "SMALLINT":
				case "TINYINT":
					namedParameter = new MutableDataTableNamedParameter(parameterName, DataValueType.Int, new ExternalTypeInfo(dataType));
					break;
				case "MONEY":
				case "SMALLMONEY":
					namedParameter = new MutableDataTableNamedParameter(parameterName, DataValueType.Decimal, new ExternalTypeInfo(dataType));
					break;
				case "REAL":
					namedParameter = new MutableDataTableNamedParameter(parameterName, DataValueType.Float, new ExternalTypeInfo(dataType));
					break;
				case "TIME":
					namedParameter = new MutableDataTableNamedParameter(parameterName, DataValueType.Time, new ExternalTypeInfo(dataType));
					break;
				case "UNIQUEIDENTIFIER":
					namedParameter = new MutableDataTableNamedParameter(parameterName, DataValueType.String, new ExternalTypeInfo(dataType));
					break;
				default:
					namedParameter = null;
					var message = string.Format(CultureInfo.CurrentCulture, Resources.UnsupportedParameterType, dataType);
					return DataAdapterMethodError.CreateUnknownExternalError(message);
			}

			return null;
		}

		/// <summary>
		/// Only rows whose mode is exactly "IN" become named parameters; INOUT rows are handled as
		/// output parameters elsewhere. The first unsupported type stops the loop with an error,
		/// and parameters added before it stay in the table.
		/// </summary>
		private static DataAdapterMethodError AddParametersForStoredProcedure(MutableDataTableSchema table, DataTable paramsTable) {
			foreach (DataRow row in paramsTable.Rows) {
				var mode = (string)row["parameter_mode"];
				if (mode != "IN") {
					continue;
				}

				var paramName = (string)row["parameter_name"];
				var dataType = (string)row["data_type"];

				DataAdapterMethodError error = CreateNamedParameter(paramName, dataType, out MutableDataTableNamedParameter namedParameter);
				if (error != null) {
					return error;
				}

				table.NamedParameters.Add(namedParameter);
			}

			return null;
		}

		/// <summary>
		/// Returns 1800, in seconds because it is assigned to SqlCommand.CommandTimeout, when no
		/// preferences service exists. Otherwise the value comes from the SQL Server preferences,
		/// and the cast requires GetPreference to return SqlServerPreferences.
		/// </summary>
		private static int GetCommandTimeout(IDataAdapterExecutionContext executionContext) {
			int timeout = 1800;
			var preferences = executionContext.GetService<IAdapterPreferences>();
			if (preferences != null) {
				timeout = ((SqlServerPreferences) preferences.GetPreference(typeof(SqlServerPreferences))).CommandTimeout;
			}

			return timeout;
		}

		/// <summary>
		/// Brackets both name parts and doubles any closing bracket, so schema dbo and table a]b
		/// become [dbo].[a]]b]. That text fills the placeholder in the embedded
		/// GetTablePermissions.sql script. The first column of each returned row is collected into
		/// a set, which the caller checks for "SELECT".
		/// </summary>
		private static ISet<string> GetTablePermissions(SqlConnection connection, string schemaName, string tableName, IDataAdapterExecutionContext executionContext) {
			Logger.DebugFormat("Checking permissions for table '{0}.{1}'.", schemaName, tableName);
			var qualifiedTableName = Localization.FormatInvariant(
					"[{0}].[{1}]",
					schemaName.ReplaceOrdinal("]", "]]"),
					tableName.ReplaceOrdinal("]", "]]"));

			using (var command = connection.CreateCommand()) {
				command.CommandType = CommandType.Text;
				command.CommandText = Localization.FormatInvariant(LoadResource("GetTablePermissions.sql"), qualifiedTableName);
				command.CommandTimeout = GetCommandTimeout(executionContext);

				using (var reader = command.ExecuteReader()) {
					return reader.Cast<IDataRecord>().Select(x => (string)x[0]).ToHashSet();
				}
			}
		}

		/// <summary>
		/// Groups the rows of GetAllPrimaryKeys.sql by constraint name. Schema and table come from
		/// each group's first row, and the columns are ordered by key_ordinal, which must be a
		/// tinyint (byte).
		/// </summary>
		private static IList<PrimaryKey> GetPrimaryKeys(SqlConnection connection, IDataAdapterExecutionContext executionContext) {
			using (var command = connection.CreateCommand()) {
				command.CommandType = CommandType.Text;
				command.CommandText = LoadResource("GetAllPrimaryKeys.sql");
				command.CommandTimeout = GetCommandTimeout(executionContext);
				using (var reader = command.ExecuteReader()) {
					return reader
							.Cast<IDataRecord>()
							.GroupBy(row => (string)row["name"])
							.Select(g => new PrimaryKey {
								KeyName = g.Key,
								Schema = (string)g.First()["schema"],
								Table = (string)g.First()["table"],
								Columns = g
									.OrderBy(row => (byte)row["key_ordinal"])
									.Select(row => (string)row["column"])
									.ToArray(),
							})
							.ToList();
				}
			}
		}

		/// <summary>
		/// Groups the rows of GetAllForeignKeyConstraints.sql by constraint name. Both column
		/// arrays keep the reader's row order, and the relation code pairs them by index, so the
		/// script's row order decides which columns are matched.
		/// </summary>
		private static IList<ForeignKey> GetForeignKeys(SqlConnection connection, IDataAdapterExecutionContext executionContext) {
			using (var command = connection.CreateCommand()) {
				command.CommandType = CommandType.Text;
				command.CommandText = LoadResource("GetAllForeignKeyConstraints.sql");
				command.CommandTimeout = GetCommandTimeout(executionContext);
				using (var reader = command.ExecuteReader()) {
					return reader
							.Cast<IDataRecord>()
							.GroupBy(row => (string)row["CONSTRAINT_KEY_NAME"])
							.Select(g => new ForeignKey {
								KeyName = g.Key,
								ForeignSchema = (string)g.First()["FOREIGN_SCHEMA_NAME"],
								ForeignTable = (string)g.First()["FOREIGN_TABLE_NAME"],
								ForeignColumns = g.Select(x => (string)x["FOREIGN_COLUMN_NAME"]).ToArray(),
								PrimarySchema = (string)g.First()["PRIMARY_SCHEMA_NAME"],
								PrimaryTable = (string)g.First()["PRIMARY_TABLE_NAME"],
								PrimaryColumns =g.Select(x => (string)x["PRIMARY_COLUMN_NAME"]).ToArray(),
							})
							.ToList();
				}
			}
		}

		/// <summary>
		/// Reads an embedded SQL script whose resource name is this class's namespace, a dot, and
		/// the file name. A missing resource throws InvalidOperationException. Any failure closes
		/// the stream, logs, and rethrows. On success, disposing the reader closes the stream.
		/// </summary>
		private static string LoadResource(string fileName) {
			Stream stream = null;

			try {
				#pragma warning disable SP1001
				stream = Assembly.GetExecutingAssembly().GetManifestResourceStream($"{typeof(SqlServerAdapterConnection).Namespace}.{fileName}");
				#pragma warning restore SP1001

				if (stream == null) {
					throw new InvalidOperationException("Unable to find embedded resources");
				}

				using (var reader = new StreamReader(stream)) {
					return reader.ReadToEnd();
				}
			}
			catch (Exception ex) {
				if (stream != null) {
					stream.Close();
				}

				Logger.Error($"Unable to load resource '{fileName}'.", ex);
				throw;
			}
		}

		private static TableIdentifier CreateTableIdentifier(string schemaName, string tableName, IReadOnlyDictionary<string, string> attributes = null) {
			// The unique name escapes the schema and table so that it can be split back
			// unambiguously.
			string uniqueName = GetQualifiedUniqueName(schemaName, tableName);
			return new TableIdentifier(uniqueName, tableName, schemaName, attributes);
		}

		private static string GetQualifiedUniqueName(string schemaName, string objectName) {
			// Doubles every '#' in each part before joining the parts with a single '#'. Schema
			// "a#b" with table "c" gives "a##b#c", while "a" with "b#c" gives "a#b##c", so the two
			// names never collide.
			return schemaName.ReplaceOrdinal("#", "##") + "#" + objectName.ReplaceOrdinal("#", "##");
		}

		/// <summary>
		/// Each parameter must carry at least one value. Parameters without values are collected
		/// and reported together in one mismatch error. A leading '@' is stripped because
		/// CreateParameterValue adds it back, and only the first value is used. Keys must stay
		/// unique after stripping, or Dictionary.Add throws.
		/// </summary>
		private static DataAdapterMethodError CreateParameterValues(IEnumerable<KeyValuePair<string, SqlParameterValue>> parameters, out List<SqlParameter> sqlParameters) {
			var extractedParameters = new Dictionary<string, SqlConstantValue>();
			var assignmentFailures = new List<string>();

			foreach (var kv in parameters) {
				var valueCount = kv.Value.Values.Count;
				if (valueCount <= 0) {
					assignmentFailures.Add(kv.Key);
					continue;
				}

				var key = kv.Key;
				if (key[0] == '@') {
					key = key.Substring(1);
				}

				extractedParameters.Add(key, kv.Value.AsSqlConstantValues().First());
			}

			if (assignmentFailures.Count > 0) {
				sqlParameters = null;
				var buffer = new StringBuilder(Resources.CustomQueryParameterMismatch);
				assignmentFailures.ForEach(p => buffer.AppendFormat(CultureInfo.CurrentCulture, Resources.CustomQueryParameterMismatchDetailedError, p));
				return DataAdapterMethodError.CreateUnknownExternalError(buffer.ToString());
			}

			return CreateParameterValues(extractedParameters, out sqlParameters);
		}

		/// <summary>
		/// Converts each constant with CreateParameterValue, where a null result means an
		/// unsupported value type. All unsupported parameters are listed in one error, with their
		/// raw values. On error, the out list still holds the parameters that did convert.
		/// </summary>
		private static DataAdapterMethodError CreateParameterValues(IDictionary<string, SqlConstantValue> parameters, out List<SqlParameter> sqlParameters) {
			sqlParameters = new List<SqlParameter>(parameters.Count);

			var unhandledParameters = new List<KeyValuePair<string, SqlConstantValue>>();
			foreach (var pair in parameters) {
				var handledParameter = CreateParameterValue(pair.Key, pair.Value);
				if (handledParameter != null) {
					sqlParameters.Add(handledParameter);
				}
				else {
					unhandledParameters.Add(pair);
				}
			}

			if (unhandledParameters.Count > 0) {
				var message = new StringBuilder();
				message.AppendLine(Resources.CustomQueryParameterAssignmentError);
				foreach (var unhandled in unhandledParameters) {
					message.AppendFormat(CultureInfo.InvariantCulture, Resources.CustomQueryParameterAssignmentDetailedError, unhandled.Key, unhandled.Value.BoxedValue).AppendLine();
				}
				return DataAdapterMethodError.CreateUnknownExternalError(message.ToString());
			}

			return null;
		}

		/// <summary>
		/// Picks the SqlDbType from the expected value type. For String, Double, Decimal, DateTime
		/// and Binary, the external type name refines the choice. An unknown external name throws
		/// InvalidOperationException instead of returning an error. A value type with no branch
		/// returns null, which the caller reports as unassigned.
		/// </summary>
		private static SqlParameter CreateParameterValue(string parameterName, SqlConstantValue parameterValue) {
			SqlParameter parameter;
			var expectedType = parameterValue.ExpectedType;
			var parameterValueRaw = parameterValue.BoxedValue;

			// The size is the length of the value's image, with a minimum of 1, so an empty image
			// still gives size 1.
			var parameterSize = Math.Max(parameterValue.Image.Length, 1);

			if (DataValueType.Int.Equals(expectedType)) {
				parameter = new SqlParameter("@" + parameterName, SqlDbType.Int, parameterSize);
			}
			else if (DataValueType.String.Equals(expectedType)) {
				if (parameterValue.ExpectedExternalTypeInfo != null) {
					ExternalTypeInfo externalTypeInfo = parameterValue.ExpectedExternalTypeInfo;
					switch (externalTypeInfo.TypeName.ToUpperInvariant()) {
						case "CHAR":
							parameter = new SqlParameter("@" + parameterName, SqlDbType.Char, parameterSize);
							break;
						case "NCHAR":
							parameter = new SqlParameter("@" + parameterName, SqlDbType.NChar, parameterSize);
							break;
						case "NTEXT":
							parameter = new SqlParameter("@" + parameterName, SqlDbType.NVarChar, parameterSize);
							break;
						case "NVARCHAR":
							parameter = new SqlParameter("@" + parameterName, SqlDbType.NVarChar, parameterSize);
							break;
						case "TEXT":
							parameter = new SqlParameter("@" + parameterName, SqlDbType.VarChar, parameterSize);
							break;
						case "UNIQUEIDENTIFIER":
							parameter = new SqlParameter("@" + parameterName, SqlDbType.Char, parameterSize);
							break;
						case "VARCHAR":
							parameter = new SqlParameter("@" + parameterName, SqlDbType.VarChar, parameterSize);
							break;
						default:
							throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Unknown expected type '{0}", externalTypeInfo.TypeName.ToUpperInvariant()));
					}
				}
				else {
					// Without external type information, strings are sent as NVarChar.
					parameter = new SqlParameter("@" + parameterName, SqlDbType.NVarChar, parameterSize);
				}
			}
			else if (DataValueType.Double.Equals(expectedType)) {
				if (parameterValue.ExpectedExternalTypeInfo != null) {
					ExternalTypeInfo externalTypeInfo = parameterValue.ExpectedExternalTypeInfo;
					switch (externalTypeInfo.TypeName.ToUpperInvariant()) {
						case "FLOAT":
							parameter = new SqlParameter("@" + parameterName, SqlDbType.Float, parameterSize);
							break;
						case "DECIMAL":
						case "NUMERIC":
							// Decimal parameters are always declared with precision 18 and scale
							// 0, whatever the column's own definition.
							parameter = new SqlParameter("@" + parameterName, SqlDbType.Decimal) {
								Precision = (byte) 18,
								Scale = (byte) 0,
							};
							break;
						default:
							throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Unknown expected type '{0}", externalTypeInfo.TypeName.ToUpperInvariant()));
					}
				}
				else {
					parameter = new SqlParameter("@" + parameterName, SqlDbType.Decimal) {
						Precision = (byte) 18,
						Scale = (byte) 0,
					};
				}
			}
			else if (DataValueType.Decimal.Equals(expectedType)) {
				if (parameterValue.ExpectedExternalTypeInfo != null) {
					ExternalTypeInfo externalTypeInfo = parameterValue.ExpectedExternalTypeInfo;
					switch (externalTypeInfo.TypeName.ToUpperInvariant()) {
						case "MONEY":
							parameter = new SqlParameter("@" + parameterName, SqlDbType.Money, parameterSize);
							break;
						case "SMALLMONEY":
							parameter = new SqlParameter("@" + parameterName, SqlDbType.SmallMoney, parameterSize);
							break;
						case "NUMERIC":
						case "DECIMAL":
							parameter = new SqlParameter("@" + parameterName, SqlDbType.Decimal) {
								Precision = (byte) 18,
								Scale = (byte) 0,
							};
							break;
						default:
							throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Unknown expected type '{0}", externalTypeInfo.TypeName.ToUpperInvariant()));
					}
				}
				else {
					parameter = new SqlParameter("@" + parameterName, SqlDbType.Decimal) {
						Precision = (byte) 18,
						Scale = (byte) 0,
					};
				}
			}
			else if (DataValueType.Float.Equals(expectedType)) {
				parameter = new SqlParameter("@" + parameterName, SqlDbType.Real, parameterSize);
			}
			else if (DataValueType.Long.Equals(expectedType)) {
				parameter = new SqlParameter("@" + parameterName, SqlDbType.BigInt, parameterSize);
			}
			else if (DataValueType.Time.Equals(expectedType)) {
				parameter = new SqlParameter("@" + parameterName, SqlDbType.Time, parameterSize);
				// Time values arrive boxed as DateTime, and only the time of day is sent. For
				// example, a value of 2000-01-01 13:45 is sent as 13:45:00.
				parameterValueRaw = ((DateTime) parameterValueRaw).TimeOfDay;
			}
			else if (DataValueType.Date.Equals(expectedType)) {
				parameter = new SqlParameter("@" + parameterName, SqlDbType.Date, parameterSize);
			}
			else if (DataValueType.DateTime.Equals(expectedType)) {
				if (parameterValue.ExpectedExternalTypeInfo != null) {
					ExternalTypeInfo externalTypeInfo = parameterValue.ExpectedExternalTypeInfo;
					switch (externalTypeInfo.TypeName.ToUpperInvariant()) {
						case "DATETIME":
							parameter = new SqlParameter("@" + parameterName, SqlDbType.DateTime, parameterSize);
							break;
						case "DATETIME2":
							parameter = new SqlParameter("@" + parameterName, SqlDbType.DateTime2, parameterSize);
							break;
						case "SMALLDATETIME":
							parameter = new SqlParameter("@" + parameterName, SqlDbType.SmallDateTime, parameterSize);
							break;
						default:
							throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Unknown expected type '{0}", externalTypeInfo.TypeName.ToUpperInvariant()));
					}
				}
				else {
					// Without external type information, date-times are sent as DateTime2.
					parameter = new SqlParameter("@" + parameterName, SqlDbType.DateTime2, parameterSize);
				}
			}
			else if (DataValueType.Bool.Equals(expectedType)) {
				parameter = new SqlParameter("@" + parameterName, SqlDbType.Bit, parameterSize);
			}
			else if (DataValueType.Binary.Equals(expectedType)) {
				if (parameterValue.ExpectedExternalTypeInfo != null) {
					ExternalTypeInfo externalTypeInfo = parameterValue.ExpectedExternalTypeInfo;
					switch (externalTypeInfo.TypeName.ToUpperInvariant()) {
						case "BINARY":
						case "ROWVERSION":
						case "TIMESTAMP":
							parameter = new SqlParameter("@" + parameterName, SqlDbType.Binary, parameterSize);
							break;
						case "IMAGE":
							parameter = new SqlParameter("@" + parameterName, SqlDbType.Image, parameterSize);
							break;
						default:
							throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Unknown expected type '{0}", externalTypeInfo.TypeName.ToUpperInvariant()));
					}
				}
				else {
					parameter = new SqlParameter("@" + parameterName, SqlDbType.Binary, parameterSize);
				}
			}
			else {
				if (Logger.IsDebugEnabled) {
					Logger.DebugFormat("Unable to add prepared statement parameter '{0}' of type '{1}'", parameterName, expectedType?.ToString() ?? "Unknown");
				}
				// Returning null, rather than an error, lets the caller gather every unsupported
				// parameter before failing.
				return null;
			}

			if (Logger.IsDebugEnabled) {
				Logger.DebugFormat("Added prepared statement parameter '{0}' of type '{1}'", parameterName, parameter.SqlDbType);
			}

			parameter.Direction = ParameterDirection.Input;
			// The raw boxed value is assigned after the type is fixed, leaving conversion to the
			// declared SqlDbType to SqlClient.
			parameter.Value = parameterValueRaw;
			return parameter;
		}

		/// <summary>
		/// Replaces all DxP query parameters (?queryParameter) with SqlServer style parameters (@qyeryParameter). Any DxP parameter replaced will
		/// be added to <paramref name="usedParameters"/>.
		/// </summary>
		/// <param name="query">The sql query with DxP query parameters. E.g "SELECT * FROM Table WHERE A = ?a".</param>
		/// <param name="parameters">The query parameters to replace, e.g a = 10.</param>
		/// <param name="usedParameters">The parameters that were used in the query</param>
		/// <param name="errors">Any replaced parameters that could not be found will be added to this collection.</param>
		/// <returns>The parameterized sql query. E.g "SELECT * FROM Table WHERE A = @a" </returns>
		private static string MapAndValidateParameters(string query, SqlParameterCollection parameters, ICollection<string> errors, out IEnumerable<KeyValuePair<string, SqlParameterValue>> usedParameters) {
			var temp = new Dictionary<string, SqlParameterValue>();
			// Called once for each placeholder found. A name with no declared parameter is
			// recorded as an error but is still added to the used set, with a null value. A name
			// that appears several times is added only once.
			var matchEvaluator = new MatchEvaluator(match => {
				var name = match.Value.Substring(1);
				if (!parameters.TryGetValue(name, out SqlParameterValue value)) {
					errors.Add(name);
				}

				if (!temp.ContainsKey(name)) {
					temp.Add(name, value);
				}

				return "@" + name;
			});
			// A placeholder is '?' followed by a letter and then letters, digits or underscores,
			// optionally repeated after dots. The match ignores case. For example, "A = ?a AND B =
			// ?p.x1" becomes "A = @a AND B = @p.x1", while "?1" is left alone.
			var normalizedQuery = Regex.Replace(query, @"\?[a-z]+[a-z0-9_]*(\.[a-z]+[a-z0-9_]*)*", matchEvaluator, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

			// Used for debugging purposes when there are SqlParameters missing an assignment
			if (Logger.IsDebugEnabled) {
				// Only affects debug logging: it lists declared parameters that never appeared in
				// the query.
				if (temp.Count != parameters.Count) {
					IEnumerable<string> differences = parameters.Select(key => key.Key).Except(temp.Select(key => key.Key));
					var parameterString = string.Join(", ", differences);
					Logger.DebugFormat("The following explicitly declared parameter(s) '{0}' did not map to any parameter(s) in the supplied query '{1}'", parameterString, query);
				}
			}

			usedParameters = temp;
			return normalizedQuery;
		}

		/// <summary>
		/// Collects the missing placeholder names and turns them into a single error that lists
		/// each one. The rewritten query text and the used parameters are set even when an error is
		/// returned.
		/// </summary>
		private static DataAdapterMethodError MapAndValidateParameters(string query, SqlParameterCollection parameters, out string parameterizedQuery, out IEnumerable<KeyValuePair<string, SqlParameterValue>> usedParameters) {
			var errors = new List<string>();

			parameterizedQuery = MapAndValidateParameters(query, parameters, errors, out usedParameters);

			if (errors.Count > 0) {
				if (Logger.IsDebugEnabled) {
					foreach (var missingParameter in errors) {
						Logger.DebugFormat("SQL parameter missmatch '{0}.", missingParameter);
					}
				}

				var message = new StringBuilder();
				message.AppendLine(Resources.CustomQueryParameterMismatch);
				foreach (var missingParameter in errors) {
					message.AppendFormat(CultureInfo.InvariantCulture, Resources.CustomQueryParameterMismatchDetailedError, missingParameter).AppendLine();
				}

				return DataAdapterMethodError.CreateUnknownExternalQueryError(query, message.ToString());
			}

			return null;
		}

		/// <summary>
		/// Builds columns from a data reader's schema table. DBNull precision or scale becomes -1.
		/// A repeated column name aborts at once. Columns whose types cannot be mapped are gathered
		/// into one error, while the columns that did map stay in the table.
		/// </summary>
		private static DataAdapterMethodError MapColumnsFromSchemaTableToDxp(MutableDataTableSchema table, DataTable schemaTable) {
			var errors = new StringBuilder();
			errors.AppendLine(Resources.TypeMappingError);
			var hasError = false;

			foreach (DataRow row in schemaTable.Rows) {
				string columnName = (string)row["ColumnName"];
				string columnType = (string)row["DataTypeName"];
				short numericPrecision = row["NumericPrecision"] is DBNull ? (short)-1 : (short)row["NumericPrecision"];
				int numericScale = row["NumericScale"] is DBNull ? -1 : (short)row["NumericScale"];

				// Qualified type names keep only their last segment, so "sys.geography" becomes
				// "geography" before matching.
				if (columnType.ContainsOrdinal('.')) {
					columnType = columnType.Substring(columnType.LastIndexOf(".", StringComparison.OrdinalIgnoreCase) + 1);
				}

				var anyExisting = table.Columns.Any(c => c.Name == columnName);
				if (anyExisting) {
					return DataAdapterMethodError.CreateUnknownExternalError(string.Format(CultureInfo.InvariantCulture, Resources.DuplicateColumnName, columnName));
				}

				// The scale value is also used as the date-time precision. A DBNull scale becomes
				// -1, which adds no ExternalPrecision attribute.
				var wasSuccessful = AddColumnToTable(table, columnName, columnType, numericPrecision, numericScale, (short) numericScale);
				if (!wasSuccessful) {
					if (Logger.IsDebugEnabled) {
						Logger.DebugFormat("Unable to map column '{0}' in table '{1}' with provider type '{2}' to a Elteno type.", columnName, table.Name, columnType);
					}
					hasError = true;
					errors.AppendFormat(CultureInfo.InvariantCulture, Resources.TypeMappingDetailedError, columnName, columnType).AppendLine();
				}
			}

			if (!hasError) {
				return null;
			}

			return DataAdapterMethodError.CreateUnknownExternalError(errors.ToString());
		}

		/// <summary>
		/// Runs the embedded GetAllColumns.sql with the catalog, schema and table as parameters.
		/// The callers pass the adapter's database as the catalog.
		/// </summary>
		private static void GetDxpColumnMetadata(SqlConnection connection, string catalogName, string schemaName, string tableName, MutableDataTableSchema table, IDataAdapterExecutionContext executionContext) {
			using (var command = connection.CreateCommand()) {
				command.CommandType = CommandType.Text;
				command.CommandText = LoadResource("GetAllColumns.sql");
				command.CommandTimeout = GetCommandTimeout(executionContext);
				command.Parameters.AddRange(new[] {
					new SqlParameter("@table_catalog", catalogName),
					new SqlParameter("@table_schema", schemaName),
					new SqlParameter("@table_name", tableName),
				});

				using (var reader = command.ExecuteReader()) {
					MapColumnsFromSqlServerToDxp(reader.Cast<IDataRecord>(), table);
				}
			}
		}

		private static void MapColumnsFromSqlServerToDxp(IEnumerable<IDataRecord> tableRows, MutableDataTableSchema table) {
			// Sorting by ORDINAL_POSITION keeps the table's declared column order. DBNull
			// precision and scale become 0, and a DBNull date-time precision becomes -1. The casts
			// expect tinyint precision, int scale and smallint date-time precision.
			var allColumns = tableRows
					.OrderBy(row => row["ORDINAL_POSITION"])
					.Select(row => new {
						Name = (string)row["COLUMN_NAME"],
						Type = (string)row["DATA_TYPE"],
						Precision = row["NUMERIC_PRECISION"] is DBNull ? (byte) 0 : (byte)row["NUMERIC_PRECISION"],
						Scale = row["NUMERIC_SCALE"] is DBNull ? 0 : (int)row["NUMERIC_SCALE"],
						DatetimePrecision = row["DATETIME_PRECISION"] is DBNull ? (short)-1 : (short)row["DATETIME_PRECISION"],
					});

			foreach (var sqlColumn in allColumns) {
				var columnAdded = AddColumnToTable(table, sqlColumn.Name, sqlColumn.Type, sqlColumn.Precision, sqlColumn.Scale, sqlColumn.DatetimePrecision);

				if (!columnAdded) {
					// An unsupported column type is only logged and skipped here; the schema-table
					// path treats it as an error.
					Logger.WarnFormat("Column [{0}].[{1}] has unsupported SQL Server type {2}. Not importing column.", table.Name, sqlColumn.Name, sqlColumn.Type);
				}
			}
		}

		/// <summary>
		/// Maps a SQL Server type name, ignoring case, to a value type and adds the column. It
		/// returns false only for an unknown type name. A repeated column name still returns true
		/// even though that column is discarded.
		/// </summary>
		private static bool AddColumnToTable(MutableDataTableSchema table, string columnName, string columnType, short precision, int scale, short dateTimePrecision) {
			bool columnAdded = true;
			switch (columnType.ToUpperInvariant()) {
				case "BIGINT":
					AddColumnToTable(table, columnName, columnType, DataValueType.Long);
					break;
				case "BINARY":
				case "IMAGE":
				case "ROWVERSION":
				case "TIMESTAMP":
				case "VARBINARY":
					AddColumnToTable(table, columnName, columnType, DataValueType.Binary);
					break;
				case "BIT":
					AddColumnToTable(table, columnName, columnType, DataValueType.Bool);
					break;
				case "NCHAR":
				case "NTEXT":
				case "CHAR":
				case "TEXT":
				case "NVARCHAR":
				case "UNIQUEIDENTIFIER":
				case "VARCHAR":
					AddColumnToTable(table, columnName, columnType, DataValueType.String);
					break;
				case "DATE":
					AddColumnToTable(table, columnName, columnType, DataValueType.Date);
					break;
				case "DATETIME2":
				case "DATETIME":
				case "SMALLDATETIME":
					AddColumnToTable(table, columnName, columnType, dateTimePrecision, DataValueType.DateTime);
					break;
				case "DECIMAL":
				case "NUMERIC":
					// Values too large for Decimal fall back to Double. For example,
					// decimal(38,10) becomes Double, while decimal(18,4) stays Decimal. A DBNull
					// precision of 0 also maps to Decimal.
					if (precision > 28 || scale > 26) {
						AddColumnToTable(table, columnName, columnType, DataValueType.Double);
					}
					else {
						AddColumnToTable(table, columnName, columnType, DataValueType.Decimal);
					}
					break;
				case "FLOAT":
					AddColumnToTable(table, columnName, columnType, DataValueType.Double);
					break;
				case "INT":
				case "SMALLINT":
				case "TINYINT":
					AddColumnToTable(table, columnName, columnType, DataValueType.Int);
					break;
				case "MONEY":
				case "SMALLMONEY":
					AddColumnToTable(table, columnName, columnType, DataValueType.Decimal);
					break;
				case "REAL":
					AddColumnToTable(table, columnName, columnType, DataValueType.Float);
					break;
				case "TIME":
					AddColumnToTable(table, columnName, columnType, dateTimePrecision, DataValueType.Time);
					break;
				// Spatial types are stored as binary. The two-argument overload also attaches geo
				// metadata to these columns.
				case "GEOGRAPHY":
				case "GEOMETRY":
					AddColumnToTable(table, columnName, columnType, DataValueType.Binary);
					break;
				default:
					columnAdded = false;
					break;
			}

			return columnAdded;
		}

		/// <summary>
		/// Skips and logs a column whose name already exists. The ExternalDataType attribute keeps
		/// the type name exactly as it was spelled in the metadata.
		/// </summary>
		private static void AddColumnToTable(MutableDataTableSchema table, string columnName, string externalDataType, DataValueType valueType) {
			if (table.Columns.Contains(columnName)) {
				Logger.WarnFormat("A column with the name {0} already exists in table {1}. Discarding this column.", columnName, table.Name);
				return;
			}

			var column = table.AddColumn(columnName, valueType);
			column.Attributes.Add("ExternalDataType", externalDataType);

			if ("GEOGRAPHY" == externalDataType.ToUpperInvariant() || "GEOMETRY" == externalDataType.ToUpperInvariant()) {
				column.AddGeoMetadataToColumn();
			}
		}

		private static void AddColumnToTable(MutableDataTableSchema table, string columnName, string externalDataType, short datetimePrecision, DataValueType valueType) {
			if (table.Columns.Contains(columnName)) {
				Logger.WarnFormat("A column with the name {0} already exists in table {1}. Discarding this column.", columnName, table.Name);
				return;
			}

			var column = table.AddColumn(columnName, valueType);
			column.Attributes.Add("ExternalDataType", externalDataType);
			// A negative precision, the marker for no value, leaves the ExternalPrecision
			// attribute unset.
			if (datetimePrecision >= 0) {
				column.Attributes.Add("ExternalPrecision", datetimePrecision.ToString(CultureInfo.InvariantCulture));
			}
		}

		/// <summary>
		/// Creates one writer for each output column. Writer i reads reader ordinal
		/// columnOrdinals[i] and converts the value to schemaColumnTypes[i], so both collections
		/// must have the same length and order.
		/// </summary>
		private static List<Action<object>> CreateValueWriters(SqlDataReader reader, SbdfTableWriter writer, int[] columnOrdinals, IReadOnlyList<Type> schemaColumnTypes) {
			var result = new List<Action<object>>(schemaColumnTypes.Count);

			for (var i = 0; i < schemaColumnTypes.Count; i++) {
				var columnOrdinal = columnOrdinals[i];
				var runtimeType = reader.GetFieldType(columnOrdinal);
				var schemaType = schemaColumnTypes[i];

				// For some decimal types GetFieldType() returns double, which is not correct
				// according to documentation. We can try to work around this by checking if
				// the underlying type is SqlDecimal. Documentation for GetFieldType() is very
				// ambiguous about what the returned value should be and when, but according to
				// documentation "Decimal" should be used for decimal values.
				if (schemaType == typeof(double) && reader.GetProviderSpecificFieldType(columnOrdinal) == typeof(System.Data.SqlTypes.SqlDecimal)) {
					runtimeType = typeof(decimal);
				}

				result.Add(CreateValueWriter(writer, runtimeType, schemaType));
			}

			return result;
		}

		// All existing value writers, including the ones ignoring type conversion and
		// relying on autoboxing and SbdfTableWriter to handle it, are so fast that adding
		// type validation in Debug mode makes exporting tables 400-500% slower for some
		// types. Currently only CPU limited large table exports are affected, but keeping
		// Debug build exactly as fast as Release is still preferable.
		private static Action<object> CreateValueWriter(SbdfTableWriter writer, Type runtimeColumnType, Type schemaColumnType) {
			// Chooses a conversion delegate once per column, first by the schema type code and
			// then by the reader's runtime type code. The rows then pay no cost for the type
			// dispatch. Combinations that are not listed fall back to Convert.ChangeType.
			var schemaTypeCode = Type.GetTypeCode(schemaColumnType);
			var runtimeTypeCode = Type.GetTypeCode(runtimeColumnType);
			var timeType = typeof(TimeSpan);
			var guid = typeof(Guid);
			var binaryType = typeof(byte[]);

			switch (schemaTypeCode) {
				case TypeCode.Boolean:
					switch (runtimeTypeCode) {
						case TypeCode.Boolean: return value => writer.AddValue((bool)value);
						// Numeric booleans are true when nonzero. For strings, only the exact text
						// "0" is false, so "false" or an empty string are written as true.
						case TypeCode.Int16: return value => writer.AddValue((short)value != 0);
						case TypeCode.Int32: return value => writer.AddValue((int)value != 0);
						case TypeCode.String: return value => writer.AddValue(!((string)value).Equals("0", StringComparison.Ordinal));
					}
					break;
				case TypeCode.Int16:
				case TypeCode.Int32:
					switch (runtimeTypeCode) {
						case TypeCode.Int16: return value => writer.AddValue((int)((short)value));
						case TypeCode.Int32: return value => writer.AddValue((int)value);
						case TypeCode.Int64: return value => writer.AddValue((int)((long)value));
						// Casting a floating or decimal value to int truncates toward zero, so 3.9
						// becomes 3 and -3.9 becomes -3.
						case TypeCode.Double: return value => writer.AddValue((int)((double)value));
						case TypeCode.Single: return value => writer.AddValue((int)((float)value));
						case TypeCode.Decimal: return value => writer.AddValue((int)((decimal)value));
					}
					break;
				case TypeCode.Int64:
					switch (runtimeTypeCode) {
						case TypeCode.Int32: return value => writer.AddValue((long)((int)value));
						case TypeCode.Int64: return value => writer.AddValue((long)value);
					}
					break;
				case TypeCode.Double:
					switch (runtimeTypeCode) {
						case TypeCode.Double: return value => writer.AddValue((double)value);
						case TypeCode.Single: return value => writer.AddValue((double)((float)value));
						case TypeCode.Decimal: return value => writer.AddValue((double)((decimal)value));
					}
					break;
				case TypeCode.Single:
					switch (runtimeTypeCode) {
						case TypeCode.Single: return value => writer.AddValue((float)value);
						case TypeCode.Double: return value => writer.AddValue((float)((double)value));
						case TypeCode.Decimal: return value => writer.AddValue((float)((decimal)value));
					}
					break;
				case TypeCode.Decimal:
					switch (runtimeTypeCode) {
						case TypeCode.Decimal: return value => writer.AddValue((decimal)value);
						case TypeCode.Single: return value => writer.AddValue((decimal)((float)value));
						case TypeCode.Double: return value => writer.AddValue((decimal)((double)value));
					}
					break;
				case TypeCode.String:
					if (runtimeColumnType == guid) {
						return value => writer.AddValue(((Guid)value).ToString());
					}
					if (runtimeTypeCode == TypeCode.String) {
						// Trailing spaces are trimmed, so a char(5) value "ab   " is written as
						// "ab". GUIDs are written in their default string form.
						return value => writer.AddValue(((string)value).TrimEnd(' '));
					}
					break;
				case TypeCode.DateTime:
					if (runtimeColumnType == timeType) {
						// A TimeSpan becomes a DateTime with the same tick count, placed on
						// 0001-01-01. For example, 13:45 becomes 0001-01-01 13:45.
						return value => writer.AddValue(new DateTime(((TimeSpan)value).Ticks));
					}
					if (runtimeTypeCode == TypeCode.DateTime) {
						return value => writer.AddValue((DateTime)value);
					}
					break;
				default:
					// Non-primitive schema types land here: TimeSpan, and binary values from
					// spatial columns. Those are converted to well-known binary through
					// STAsBinary.
					if (schemaColumnType == timeType && runtimeColumnType == timeType) {
						return value => writer.AddValue((TimeSpan)value);
					}
					if (schemaColumnType == binaryType) {
						if (runtimeColumnType == typeof(SqlGeometry)) {
							return value => {
								byte[] result = (byte[])((SqlGeometry) value).STAsBinary().ToSqlBinary();
								writer.AddValue(result);
							};
						}
						if (runtimeColumnType == typeof(SqlGeography)) {
							return value => {
								byte[] result = (byte[])((SqlGeography) value).STAsBinary().ToSqlBinary();
								writer.AddValue(result);
							};
						}
					}
					break;
			}

			if (Logger.IsDebugEnabled) {
				Logger.DebugFormat("Using generic ChangeType for {0}:{1} combination", schemaTypeCode, runtimeTypeCode);
			}

			// The fallback is logged once when the writer is built, not once per value.
			return value => writer.AddValue(Convert.ChangeType(value, schemaColumnType, CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Without column names, as for text queries, the reader's columns are used in order.
		/// Otherwise each name is found with GetOrdinal; for example, names [b, a] against reader
		/// columns a, b, c give [1, 0]. Every missing name is listed in one error, and the ordinals
		/// are then null.
		/// </summary>
		private static DataAdapterMethodError GetColumnOrdinals(SqlDataReader reader, IList<string> columnNames, out int[] columnOrdinals) {
			if (columnNames == null) {
				columnOrdinals = Enumerable.Range(0, reader.FieldCount).ToArray();
				return null;
			}

			columnOrdinals = new int[columnNames.Count];
			var missingColumns = new List<string>();

			for (var i = 0; i < columnNames.Count; i++) {
				try {
					columnOrdinals[i] = reader.GetOrdinal(columnNames[i]);
				}
				catch (IndexOutOfRangeException) {
					missingColumns.Add(columnNames[i]);
				}
			}

			if (missingColumns.Count == 0) {
				return null;
			}

			columnOrdinals = null;
			return DataAdapterMethodError.CreateUnknownExternalError(
					string.Format(CultureInfo.CurrentCulture, Resources.StoredProcedureMissingColumns, string.Join(", ", missingColumns)));
		}

		#region Pull Methods

		/// <summary>
		/// Adds an identifier for every table and view returned by GetSchema. It then adds every
		/// routine whose routine_type is "PROCEDURE", so functions are skipped. The list is filled
		/// in place, and on error the caller discards it.
		/// </summary>
		private DataAdapterMethodError GetTablesCoreImpl(List<TableIdentifier> tablesBuilder) {
			try {
				// Get connection string
				DataAdapterMethodError error = this.adapter.GetConnectionString(ExecutionContext, credentials, out string connectionString);
				if (error != null) {
					return error;
				}

				using (var connection = new SqlConnection(connectionString)) {
					error = TryOpenConnection(connection);
					if (error != null) {
						return error;
					}

					// Tables
					foreach (DataRow row in connection.GetSchema(SqlClientMetaDataCollectionNames.Tables).Rows) {
						tablesBuilder.Add(CreateTableIdentifier((string)row["table_schema"], (string)row["table_name"]));
					}

					// Stored Procedures
					DataTable procedures = connection.GetSchema(SqlClientMetaDataCollectionNames.Procedures);
					// One attribute dictionary instance is shared by every stored procedure
					// identifier.
					var spAttributes = new Dictionary<string, string> {
						{ "SupportsCustomDefinition", Boolean.TrueString },
						{ "SupportsCustomRelations", Boolean.FalseString }
					};
					foreach (DataRow row in procedures.Rows) {
						if ((string)row["routine_type"] != "PROCEDURE") {
							continue;
						}
						tablesBuilder.Add(CreateTableIdentifier((string)row["routine_schema"], (string)row["routine_name"], spAttributes));
					}

					return null;
				}
			}
			catch (SqlException ex) {
				Logger.Info("Failed to retrieve list of tables.", ex);

				return DataAdapterMethodError.CreateUnknownExternalError(ex.Message);
			}
		}

		/// <summary>
		/// Builds full schemas for the requested identifiers. It reads the server's complete table
		/// list and procedure list and keeps only the entries whose unique name matches a requested
		/// identifier's Name. Primary keys are loaded once and indexed by schema and table. The
		/// first missing SELECT permission or unsupported procedure parameter stops the whole call
		/// with an error.
		/// </summary>
		private DataAdapterMethodError GetTableSchemasCoreImpl(IReadOnlyCollection<TableIdentifier> tableIdentifiers, List<MutableDataTableSchema> tableSchemas) {
			try {
				// Get connection string
				DataAdapterMethodError error = this.adapter.GetConnectionString(ExecutionContext, credentials, out string connectionString);
				if (error != null) {
					return error;
				}

				using (var connection = new SqlConnection(connectionString)) {
					error = TryOpenConnection(connection);
					if (error != null) {
						return error;
					}

					// An unknown or unreadable collation is treated as case-insensitive.
					bool supportsCaseInsensitiveCollation = GetCaseInsensitiveCollationAttribute(connection) ?? true;

					var primaryKeys = GetPrimaryKeys(connection, ExecutionContext)
							.ToDictionary(pk => Tuple.Create(pk.Schema, pk.Table));

					// Tables
					foreach (DataRow row in connection.GetSchema(SqlClientMetaDataCollectionNames.Tables).Rows) {
						var table = (string)row["table_name"];
						var group = (string)row["table_schema"];
						// Built exactly as GetQualifiedUniqueName builds it, so names compare
						// equal with the identifiers made by GetTablesCoreImpl.
						var uniqueName = group.ReplaceOrdinal("#", "##") + "#" + table.ReplaceOrdinal("#", "##");
						if (!tableIdentifiers.Any(ti => ti.Name == uniqueName)) {
							continue;
						}

						try {
							// A missing SELECT permission fails the whole request. If the
							// permission check itself fails, the failure is only logged and the
							// table is still processed.
							if (!GetTablePermissions(connection, group, table, ExecutionContext).Contains("SELECT")) {
								return DataAdapterMethodError.CreateKnownRuntimeError(Localization.FormatInvariant(Resources.TablePermissionError, "SELECT", table, connection.Database, group));
							}
						}
						catch (SqlException ex) {
							Logger.Debug("Failed to check table permissions", ex);
						}

						var dxpTable = new MutableDataTableSchema(uniqueName, table);
						dxpTable.Attributes.Add("CaseInsensitiveCollation", supportsCaseInsensitiveCollation ? Boolean.TrueString : Boolean.FalseString);
						dxpTable.Attributes.Add("Group", group);
						dxpTable.Attributes.Add("TableDisplayName", table);

						GetDxpColumnMetadata(connection, adapter.Database, group, table, dxpTable, ExecutionContext);
						if (primaryKeys.TryGetValue(Tuple.Create(group, table), out var primaryKey)) {
							var pkColumns = primaryKey.Columns
									.Select(pkCol => dxpTable.Columns.SingleOrDefault(col => col.Name == pkCol))
									.ToArray();
							// The key becomes a Unique constraint only if every key column was
							// imported. One unsupported key column drops the constraint.
							if (pkColumns.All(c => c != null)) {
								dxpTable.AddConstraint(primaryKey.KeyName, DataTableConstraintType.Unique, pkColumns);
							}
						}

						// Tables left with no supported columns are omitted from the result.
						if (dxpTable.Columns.Any()) {
							tableSchemas.Add(dxpTable);
						}
					}

					// Stored Procedures
					foreach (DataRow row in connection.GetSchema(SqlClientMetaDataCollectionNames.Procedures).Rows) {
						var procedure = (string)row["routine_name"];
						var group = (string)row["routine_schema"];
						var uniqueName = GetQualifiedUniqueName(group, procedure);
						if (!tableIdentifiers.Any(ti => ti.Name == uniqueName)) {
							continue;
						}

						var dxpTable = new MutableDataTableSchema(uniqueName, procedure);
						dxpTable.Attributes.Add("CaseInsensitiveCollation", supportsCaseInsensitiveCollation ? Boolean.TrueString : Boolean.FalseString);
						dxpTable.Attributes.Add("Group", group);
						dxpTable.Attributes.Add("TableDisplayName", procedure);
						dxpTable.Attributes.Add("SupportsRelations", Boolean.FalseString);
						dxpTable.Attributes.Add("SupportsCustomDefinition", Boolean.TrueString);
						dxpTable.Attributes.Add(IsStoredProcedureAttributeName, Boolean.TrueString);

						// Stored procedures allow only import mode. Their IN parameters come from
						// the ProcedureParameters metadata, filtered by database, schema and
						// procedure name.
						dxpTable.AllowedImportModes = AllowedImportModes.Import;

						string[] restrictions = { adapter.Database, group, procedure, null };
						DataTable paramsTable = connection.GetSchema(SqlClientMetaDataCollectionNames.ProcedureParameters, restrictions);
						error = AddParametersForStoredProcedure(dxpTable, paramsTable);
						if (error != null) {
							return error;
						}

						tableSchemas.Add(dxpTable);
					}

					return null;
				}
			}
			catch (SqlException ex) {
				Logger.Info("Failed to retrieve database schema.", ex);

				return DataAdapterMethodError.CreateUnknownExternalError(ex.Message);
			}
		}

		/// <summary>
		/// Completes a stored procedure schema by running the procedure with
		/// CommandBehavior.SchemaOnly. It rebuilds the named parameters, supplies placeholder
		/// values for every IN and INOUT parameter, and maps the returned columns. The schema must
		/// carry Group and TableDisplayName attributes.
		/// </summary>
		private DataAdapterMethodError GetCompleteTableSchemaCoreImpl(MutableDataTableSchema tableSchema, CancellationToken cancellationToken) {
			var catalogName = tableSchema.Attributes["Group"];
			var procedureName = tableSchema.Attributes["TableDisplayName"];
			// Both name parts are bracketed with closing brackets doubled, so schema dbo and
			// procedure p]x give [dbo].[p]]x].
			string tableValueProcedureName = $"[{catalogName.ReplaceOrdinal("]", "]]")}].[{procedureName.ReplaceOrdinal("]", "]]")}]";

			try {
				// Get connection string
				DataAdapterMethodError error = this.adapter.GetConnectionString(ExecutionContext, credentials, out string connectionString);
				if (error != null) {
					return error;
				}

				using (var connection = new SqlConnection(connectionString)) {
					error = TryOpenConnection(connection);
					if (error != null) {
						return error;
					}

					// Cleared first so that repeated calls do not add the same parameters twice.
					tableSchema.NamedParameters.Clear();
					string[] restrictions = { adapter.Database, catalogName, procedureName, null };
					DataTable paramsTable = connection.GetSchema(SqlClientMetaDataCollectionNames.ProcedureParameters, restrictions);
					error = AddParametersForStoredProcedure(tableSchema, paramsTable);
					if (error != null) {
						return error;
					}

					var sqlParameters = new List<SqlParameter>();
					foreach (var param in tableSchema.NamedParameters) {
						error = CreateSqlParameter(param.Name, param.ExternalType.TypeName, out var sqlParam);
						if (error != null) {
							return error;
						}

						sqlParameters.Add(sqlParam);
					}

					// We also have to add OUT parameters to make the query work.
					var outParameters = paramsTable.Rows.Cast<DataRow>()
							.Where(row => (string)row["parameter_mode"] == "INOUT")
							.Select(row => new { Name = (string)row["parameter_name"], Type = (string)row["data_type"] });

					foreach (var outParameter in outParameters) {
						error = CreateSqlParameter(outParameter.Name, outParameter.Type, out var sqlParam);
						if (error != null) {
							return error;
						}

						// Only the SqlDbType is taken from the placeholder. The real parameter is
						// declared as Output with size 1, because the procedure call needs it
						// present.
						sqlParameters.Add(new SqlParameter(outParameter.Name, sqlParam.SqlDbType, 1) { Direction = ParameterDirection.Output });
					}

					using (var command = connection.CreateCommand()) {
						using (var registration = cancellationToken.Register(command.Cancel)) {
							command.CommandType = CommandType.StoredProcedure;
							command.CommandTimeout = this.commandTimeout;
							command.CommandText = tableValueProcedureName;
							command.Parameters.AddRange(sqlParameters.ToArray());

							using (var reader = command.ExecuteReader(CommandBehavior.SchemaOnly)) {
								var schemaTable = reader.GetSchemaTable();
								// A procedure that returns no result set cannot describe any
								// columns, so it is reported as an error.
								if (schemaTable == null) {
									return DataAdapterMethodError.CreateUnknownExternalQueryError(Resources.StoredProcedureReturnedNoResultSet, tableValueProcedureName);
								}
								error = MapColumnsFromSchemaTableToDxp(tableSchema, schemaTable);
								if (error != null) {
									return error;
								}

								// Disallow data on demand filtering unless supported.
								foreach (var column in tableSchema.Columns) {
									// Procedure columns never allow data-on-demand filtering.
									column.Attributes["SupportsDataOnDemandFilter"] = Boolean.FalseString;
								}
							}
						} // finish register
					} // finish command

					return null;
				}
			}
			catch (SqlException ex) {
				cancellationToken.ThrowIfCancellationRequested();

				Logger.Error($"Cannot execute stored procedure: {tableValueProcedureName}", ex);

				if (ex.Number == -2) {
					return DataAdapterMethodError.CreateQueryTimeoutError(ex.Message, tableValueProcedureName);
				}

				return DataAdapterMethodError.CreateUnknownExternalQueryError(ex.Message, tableValueProcedureName);
			}
			catch (Exception) {
				cancellationToken.ThrowIfCancellationRequested();
				throw;
			}
		}

		/// <summary>
		/// Collects relations for the requested tables. It first widens the table set by following
		/// foreign keys from each table in the set to the table it references. It then loads
		/// schemas for the widened set and turns each followed key into a relation whose columns
		/// all exist. Keys pointing into the set from outside are not followed.
		/// </summary>
		private DataAdapterMethodError GetTableRelationsCoreImpl(IReadOnlyCollection<TableIdentifier> tableIdentifiers, bool recursive, List<DataRelationSchema> relationSchemas) {
			try {
				// Get connection string
				DataAdapterMethodError error = this.adapter.GetConnectionString(ExecutionContext, credentials, out string connectionString);
				if (error != null) {
					return error;
				}

				using (var connection = new SqlConnection(connectionString)) {
					error = TryOpenConnection(connection);
					if (error != null) {
						return error;
					}

					IList<ForeignKey> allForeignKeys = GetForeignKeys(connection, ExecutionContext);

					var tablesToGet = new HashSet<TableIdentifier>(tableIdentifiers);

					var followedForeignKeys = new List<ForeignKey>();
					bool tablesAdded;
					do {
						tablesAdded = false;
						// The filter runs lazily while the set grows, so even one non-recursive
						// pass can follow a chain when a later key starts from a newly added
						// table. Keys already followed are skipped, so every key is taken at most
						// once.
						foreach (var foreignKey in allForeignKeys.Where(fk => !followedForeignKeys.Contains(fk) && tablesToGet.Any(t => t.DisplayGroup == fk.ForeignSchema && t.DisplayName == fk.ForeignTable))) {
							TableIdentifier addedTableIdentifier = CreateTableIdentifier(foreignKey.PrimarySchema, foreignKey.PrimaryTable);
							// tablesAdded becomes true only when the set accepts a new identifier.
							// Recursive mode stops after a pass that adds nothing.
							tablesAdded = tablesToGet.Add(addedTableIdentifier) || tablesAdded;
							followedForeignKeys.Add(foreignKey);
						}
					} while (recursive && tablesAdded);

					// Retrieve tables schemas (including all columns, but not the relations)
					var tableSchemas = new List<MutableDataTableSchema>();
					// Reuses the schema loader, which opens a second connection while this one
					// stays open.
					error = this.GetTableSchemasCoreImpl(tablesToGet.ToList(), tableSchemas);
					if (error != null) {
						return error;
					}

					var mutableSchema = new MutableDataSchema();
					foreach (var tableSchema in tableSchemas) {
						mutableSchema.Tables.Add(tableSchema);
					}

					// Add relations
					foreach (var foreignKey in followedForeignKeys) {
						// A relation is skipped if a referenced table was filtered out, for example
						// because all its columns are unsupported; SingleOrDefault still throws if
						// two tables share the same group and display name.
						MutableDataTableSchema primaryTable = tableSchemas.SingleOrDefault(t => t.Attributes["Group"] == foreignKey.PrimarySchema && t.DisplayName == foreignKey.PrimaryTable);
						MutableDataTableSchema foreignTable = tableSchemas.SingleOrDefault(t => t.Attributes["Group"] == foreignKey.ForeignSchema && t.DisplayName == foreignKey.ForeignTable);
						if (primaryTable == null || foreignTable == null) {
							Logger.InfoFormat("Foreign key '{0}' references a table that was not imported and will not be added.", foreignKey.KeyName);
							continue;
						}

						var columnPairs = new List<Tuple<MutableDataColumnSchema, MutableDataColumnSchema>>();

						bool ignoreRelation = false;
						// Columns are paired by index. A single missing column on either side
						// drops the whole relation.
						for (int i = 0; i < foreignKey.PrimaryColumns.Length; i++) {
							var primaryColumnName = foreignKey.PrimaryColumns[i];
							var foreignColumnName = foreignKey.ForeignColumns[i];
							if (!primaryTable.Columns.Contains(primaryColumnName) || !foreignTable.Columns.Contains(foreignColumnName)) {
								Logger.InfoFormat("Foreign key '{0}' references unsupported column(s) and will not be added. Primary column: '{1}', foreign column: '{2}'.", foreignKey.KeyName, primaryColumnName, foreignColumnName);
								ignoreRelation = true;
								break;
							}

							columnPairs.Add(Tuple.Create(primaryTable.Columns[primaryColumnName], foreignTable.Columns[foreignColumnName]));
						}

						if (ignoreRelation) {
							continue;
						}

						MutableDataRelationSchema mdrs = mutableSchema.AddRelation(foreignKey.KeyName, primaryTable, foreignTable);
						foreach (var columnPair in columnPairs) {
							mdrs.AddColumnPair(columnPair.Item1, columnPair.Item2);
						}
					}

					// Relations are read from the immutable form of the temporary schema, which
					// holds only the tables loaded for this call.
					relationSchemas.AddRange(mutableSchema.AsImmutable().Relations);
					return null;
				}
			}
			catch (SqlException ex) {
				Logger.Info("Failed to retrieve database relations.", ex);

				return DataAdapterMethodError.CreateUnknownExternalError(ex.Message);
			}
		}

		/// <summary>
		/// Records each stored procedure's INOUT parameters, keyed by its unique name, so that
		/// ExecuteStoredProcedureQuery can add them as outputs. A single metadata call fetches the
		/// parameters of every procedure in the database, and the result is filtered to the
		/// procedures in the schema. Procedures without INOUT parameters get no entry.
		/// </summary>
		private DataAdapterMethodError GetAdapterSchemaInfoCoreImpl(DataSchema dataSchema, SqlServerAdapterSchemaInfo adapterSchemaInfo) {
			var storedProcedureNames = new HashSet<string>(dataSchema.Tables
					.Where(t => t.Attributes.ContainsKey(IsStoredProcedureAttributeName))
					.Select(t => t.Name));

			// Quick exit if no SPs
			if (storedProcedureNames.Count == 0) {
				return null;
			}
			try {
				// Get connection string
				DataAdapterMethodError error = this.adapter.GetConnectionString(ExecutionContext, credentials, out string connectionString);
				if (error != null) {
					return error;
				}

				using (var connection = new SqlConnection(connectionString)) {
					error = TryOpenConnection(connection);
					if (error != null) {
						return error;
					}

					// Get general sp info
					string[] restrictions = { adapter.Database, null, null, null };
					DataTable paramsTable = connection.GetSchema(SqlClientMetaDataCollectionNames.ProcedureParameters, restrictions);

					// Loop through parmsTable and add the Out params as the adapter schema info
					var outParameters = paramsTable.Rows.Cast<DataRow>()
							.Select(row => new { Row = row, Name = QualifiedUniqueName(row) })
							.Where(item => (string)item.Row["parameter_mode"] == "INOUT" && storedProcedureNames.Contains(item.Name))
							.Select(item => new {
								item.Row,
								item.Name,
							})
							.Select(item => new {
								Procedure = item.Name,
								Parameter = (string)item.Row["parameter_name"],
								Type = (string)item.Row["data_type"],
							});
					foreach (var procData in outParameters.GroupBy(item => item.Procedure)) {
						var outParametersPerSp = new List<SqlServerAdapterSchemaInfo.OutParameter>();
						foreach (var param in procData) {
							// Only the SqlDbType of the placeholder parameter is kept. An
							// unsupported type aborts with an error, leaving the procedures
							// recorded so far in place.
							error = CreateSqlParameter(param.Parameter, param.Type, out var sqlParameter);
							if (error != null) {
								return error;
							}

							outParametersPerSp.Add(new SqlServerAdapterSchemaInfo.OutParameter(param.Parameter, sqlParameter.SqlDbType));
						}
						adapterSchemaInfo.SetOutputParameters(procData.Key, outParametersPerSp);
					}
					return null;
				}
			}
			catch (SqlException ex) {
				Logger.Info("Failed to retrieve adapter schema info.", ex);

				return DataAdapterMethodError.CreateUnknownExternalError(ex.Message);
			}
		}

		/// <summary>
		/// Asks the server for the database collation, quoting the name by doubling single quotes,
		/// so O'Brien becomes 'O''Brien'. "_CI" is checked before "_CS", so Latin1_General_CI_AS
		/// gives true and Latin1_General_CS_AS gives false. A collation with neither marker, a NULL
		/// result or a SqlException gives null.
		/// </summary>
		private bool? GetCaseInsensitiveCollationAttribute(SqlConnection connection) {
			try {
				const string query = "SELECT DATABASEPROPERTYEX('{0}', 'Collation') AS 'CollationName'";
				string commandText = string.Format(CultureInfo.InvariantCulture, query, adapter.Database.ReplaceOrdinal("'", "''"));
				using (var command = connection.CreateCommand()) {
					command.CommandText = commandText;
					command.CommandType = CommandType.Text;
					var result = command.ExecuteScalar();
					if (result != null) {
						var collationString = result.ToString().ToUpperInvariant();
						if (collationString.ContainsOrdinal("_CI")) {
							return true;
						}

						if (collationString.ContainsOrdinal("_CS")) {
							return false;
						}

						return null;
					}
				}

				return null;
			}
			catch (SqlException ex) {
				Logger.Error("Failed to get database collation information.", ex);

				return null;
			}
		}

		#endregion

		#region Execute Query

		/// <summary>
		/// Uses the specific_schema and specific_name columns, building the same unique-name keys
		/// that the schema loader assigns to procedure tables.
		/// </summary>
		private static string QualifiedUniqueName(DataRow row) {
			return GetQualifiedUniqueName((string)row["specific_schema"], (string)row["specific_name"]);
		}

		/// <summary>
		/// Calls a stored procedure by its bracketed schema and name. The query's constants become
		/// input parameters, and the recorded INOUT parameters are added as outputs. Every selected
		/// expression must be a plain column name, because the cast throws otherwise; the names
		/// then locate the procedure's result columns by name.
		/// </summary>
		private DataAdapterMethodError ExecuteStoredProcedureQuery(SqlQuery query, AdapterDataSchema schema, QueryResultWriter resultWriter, IDictionary<string, string> logContext, CancellationToken cancellationToken) {
			var table = (SqlTableNameReference) query.FromClause.TableReference;
			var dataTable = schema.DataSchema.Tables[table.TableName.Name];

			string quotedName = $"[{dataTable.Group.ReplaceOrdinal("]", "]]")}].[{dataTable.TableDisplayName.ReplaceOrdinal("]", "]]")}]";
			var uniqueName = GetQualifiedUniqueName(dataTable.Group, dataTable.TableDisplayName);

			// Create parameters
			DataAdapterMethodError error = CreateParameterValues(query.Parameters, out var parameters);
			if (error != null) {
				return error;
			}

			var adapterSchemaInfo = (SqlServerAdapterSchemaInfo) schema.AdapterSchemaInfo;
			foreach (var item in adapterSchemaInfo.GetOutputParameters(uniqueName)) {
				// Outputs are declared with size 1 and only their type, because the procedure call
				// requires them to be present.
				parameters.Add(new SqlParameter(item.Name, item.Type, 1) { Direction = ParameterDirection.Output });
			}

			var columnNames = query.SelectClause.Columns.Select(c => ((SqlColumnName) c.Expression).ColumnName).ToList();

			// Run query
			return ExecuteQueryCommon(
				query, 
				CommandType.StoredProcedure, 
				quotedName,
				parameters.ToArray(), 
				columnNames, 
				resultWriter,
				logContext,
				cancellationToken);
		}

		/// <summary>
		/// Rewrites the query for SQL Server, formats it with named parameters and converts the
		/// parameter constants. NotSupportedException from the rewrite becomes an unsupported-query
		/// error. Passing null column names makes the results map one-to-one onto the reader's
		/// columns.
		/// </summary>
		private DataAdapterMethodError ExecuteTextQuery(SqlQuery query, AdapterDataSchema schema, QueryResultWriter resultWriter, IDictionary<string, string> logContext, CancellationToken cancellationToken) {
			SqlQuery transformedQuery;
			try {
				transformedQuery = Transform(query);
			}
			catch (NotSupportedException ex) {
				return DataAdapterMethodError.CreateUnsupportedExternalQueryError(ex.Message, query.ToString());
			}

			if (transformedQuery == null) {
				return DataAdapterMethodError.CreateQueryTransformationError();
			}

			var queryString = SqlServerQueryFormatter.FormatQueryNamedParameters(transformedQuery, schema.DataSchema, out var parameters);

			DataAdapterMethodError error = CreateParameterValues(parameters, out var preparedStatementParameters);
			if (error != null) {
				return error;
			}

			// Run query
			return ExecuteQueryCommon(
					query,
					CommandType.Text,
					queryString,
					preparedStatementParameters.ToArray(), 
					null,
					resultWriter,
					logContext,
					cancellationToken);
		}

		/// <summary>
		/// Describes the execution for the native query tracker: the SQL text, each parameter as
		/// name and value text, the database user, the database and the server. The user is the
		/// credential's user name or, without credentials, the current Windows identity. The work
		/// itself is wrapped in a QueryExecutor that the tracker invokes with a diagnostics object.
		/// </summary>
		private DataAdapterMethodError ExecuteQueryCommon(
				SqlQuery query, 
				CommandType commandType, 
				string queryString, 
				SqlParameter[] parameters, 
				IList<string> storedProcedureColumns, 
				QueryResultWriter resultWriter, 
				IDictionary<string, string> logContext,
				CancellationToken cancellationToken) {
			var queryParameterInfoList = new List<QueryParameterInfo>();
			foreach (var parameter in parameters) {
				queryParameterInfoList.Add(new QueryParameterInfo(parameter.ParameterName, parameter.Value?.ToString()));
			}

			var dataSourceInfo = new ReadOnlyAttributes(
				new Dictionary<string, string> {
					{ "DatabaseUser", credentials != null ? credentials.Username : DotNetRuntime.GetCurrentWindowsIdentityName() },
					{ "Database", adapter.Database },
					{ "Server", adapter.DataSource },
				});

			var queryExecutionInfo = new MutableQueryExecutionInfo() {
				QueryString = queryString,
				QueryParameters = queryParameterInfoList.Count != 0 ? queryParameterInfoList : null,
				DataSourceType = SqlServerAdapterFactory.TypeIdSingleton,
				DataSourceInfo = dataSourceInfo,
				LogContext = new ReadOnlyAttributes(logContext),
			}.AsImmutable();

			var nativeQueryTracker = ExecutionContext.GetService<INativeQueryTrackerService>();
			var queryExecutor = new QueryExecutor(executionDia => QueryExecution(query, commandType, queryString, parameters, storedProcedureColumns, resultWriter, executionDia, cancellationToken));
			return nativeQueryTracker.ExecuteQuery(queryExecutionInfo, queryExecutor, cancellationToken);
		}

		private DataAdapterMethodError QueryExecution(
				SqlQuery query, 
				CommandType commandType, 
				string queryString, 
				SqlParameter[] parameters, 
				IList<string> storedProcedureColumns, 
				QueryResultWriter resultWriter, 
				NativeQueryExecutionDiagnostics executionDiagnostics, 
				CancellationToken cancellationToken) {
			// Column metadata and the target value types come from the original query, not from
			// the rewritten SQL. runtimeColumnTypes is filled by GetSbdfTableMetadata and then
			// drives the choice of value writers.
			var runtimeColumnTypes = new List<Type>();
			var tableMetadata = TypeInformation.GetSbdfTableMetadata(query, runtimeColumnTypes);

			if (Logger.IsDebugEnabled) {
				Logger.DebugFormat("Running SqlServer query: {0}", queryString);
				Logger.Debug("Parameters:");
				foreach (var parameter in parameters) {
					Logger.DebugFormat("Name = '{0}'; Value = '{1}'", parameter.ParameterName, parameter.Value);
				}
			}

			var stopwatch = Stopwatch.StartNew();

			try {
				// Get connection string
				DataAdapterMethodError error = this.adapter.GetConnectionString(ExecutionContext, credentials, out string connectionString);
				if (error != null) {
					return error;
				}

				using (var connection = new SqlConnection(connectionString)) {
					error = TryOpenConnection(connection);
					if (error != null) {
						return error;
					}

					using (var command = connection.CreateCommand()) {
						using (var registration = cancellationToken.Register(command.Cancel)) {
							command.CommandType = commandType;
							command.CommandText = queryString;
							command.CommandTimeout = this.commandTimeout;
							command.Parameters.AddRange(parameters);
							using (var reader = command.ExecuteReader()) {
								// A single buffer sized to the reader's field count is reused for
								// every row.
								var row = new object[reader.FieldCount];
								var rowCount = 0;
								// The writer is acquired before column ordinals are resolved.
								var sbdfTableWriter = resultWriter.AcquireSbdfTableWriter(tableMetadata);

								error = GetColumnOrdinals(reader, storedProcedureColumns, out var columnOrdinals);
								if (error != null) {
									return error;
								}
								
								var valueWriters = CreateValueWriters(reader, sbdfTableWriter, columnOrdinals, runtimeColumnTypes);

								while (reader.Read()) {
									rowCount++;
									reader.GetValues(row);
									for (int i = 0; i < valueWriters.Count; i++) {
										object val = row[columnOrdinals[i]];
										if (val == null || val is DBNull) {
											// A database NULL is written as the Int type's invalid
											// marker, whatever the column's actual type.
											sbdfTableWriter.AddValue(StdfValueType.Int.InvalidValue);
										}
										else {
											valueWriters[i](val);
										}
									}

									// Checked once per row, so cancellation raises
									// OperationCanceledException at a row boundary.
									cancellationToken.ThrowIfCancellationRequested();
								}

								cancellationToken.ThrowIfCancellationRequested();
								// The writer is disposed only after the final cancellation check
								// succeeds, completing the table.
								sbdfTableWriter.Dispose();

								stopwatch.Stop();
								// Column and row counts are handed to the tracker through the
								// diagnostics object.
								executionDiagnostics.NumberOfColumns = reader.FieldCount;
								executionDiagnostics.RecordsReturned = rowCount;
								if (Logger.IsDebugEnabled) {
									Logger.DebugFormat("SqlServer query completed in {0} ms. Retrieved {1} columns and {2} rows.", stopwatch.ElapsedMilliseconds, reader.FieldCount, rowCount);
								}

								return null;
							}
						} // finish register
					} // finish command
				} // finish connection
			}
			catch (SqlException ex) {
				cancellationToken.ThrowIfCancellationRequested();

				Logger.Error($"Cannot execute query '{queryString}', generated from SQLQuery '{query}'", ex);

				if (ex.Number == -2) {
					return DataAdapterMethodError.CreateQueryTimeoutError(ex.Message, queryString);
				}

				return DataAdapterMethodError.CreateUnknownExternalQueryError(ex.Message, queryString);
			}
			catch (Exception) {
				cancellationToken.ThrowIfCancellationRequested();
				throw;
			}
		}

		#endregion
		#endregion

		/// <summary>
		/// Primary key read from the catalog, with Columns in key-ordinal order.
		/// </summary>
		private class PrimaryKey {
			public string KeyName { get; set; }

			public string Schema { get; set; }

			public string Table { get; set; }

			public string[] Columns { get; set; }
		}

		/// <summary>
		/// Foreign key read from the catalog. ForeignColumns[i] pairs with PrimaryColumns[i].
		/// </summary>
		private class ForeignKey {
			public string KeyName { get; set; }

			public string ForeignSchema { get; set; }

			public string ForeignTable { get; set; }

			public string[] ForeignColumns { get; set; }

			public string PrimarySchema { get; set; }

			public string PrimaryTable { get; set; }

			public string[] PrimaryColumns { get; set; }
		}
	}
}
