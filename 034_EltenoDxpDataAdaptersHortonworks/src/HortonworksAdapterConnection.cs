/*
 * Connects to a Hive data source over ODBC to list databases and tables, build column schemas,
 * validate custom SQL and stream query results into SBDF table writers. Each operation opens its
 * own OdbcConnection from the adapter's connection string and timeout, turns open failures into
 * error values through TryOpenConnection, and disposes the connection before returning. Schema
 * discovery branches on the installed driver and on whether `select version()` reports an impalad
 * server, then maps Hive type names to DataValueType through the AddColumnToTable overloads. Query
 * execution transforms the SqlQuery, formats it using the server version cached in
 * dataSourceVersion, runs it through the native query tracker and converts each value with a
 * per-column writer delegate. ODBC failures mostly come back as DataAdapterMethodError values, but
 * if the cancellation token is set a failure surfaces as OperationCanceledException instead.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Formats.Sbdf;
using Elteno.Dxp.Data.Formats.Stdf;
using log4net;
using Visitors = Elteno.Dxp.Data.Access.Query.Visitors;

namespace Elteno.Dxp.Data.Adapters.Hortonworks
{
	// System.Data's table and row, which Elteno.Dxp.Data's DataTable and DataRow would hide here.
	using DataTable = System.Data.DataTable;
	using DataRow = System.Data.DataRow;

	/// <summary>
	/// Implements the DatabaseAdapterConnection overrides for one adapter and one set of
	/// credentials. It holds no open connection between calls; the only mutable state is the cached
	/// server version.
	/// </summary>
	internal sealed class HortonworksAdapterConnection : DatabaseAdapterConnection
	{
		private readonly HortonworksAdapter adapter;
		/// <summary>
		/// Passed to the adapter to build the connection string; when null, the query log records
		/// the current Windows identity as the database user.
		/// </summary>
		private readonly AdapterCredentialsValue credentials;
		/// <summary>
		/// Null until RetrieveDataSourceVersion succeeds once. A failed lookup is not cached, so
		/// the next access opens a new connection and tries again.
		/// </summary>
		private Version dataSourceVersion;

		/// <summary>
		/// Hive type names accepted for each DataValueType. GetExternalTypeNames uses only the
		/// first name of each array, so reordering an array changes the external type reported for
		/// columns that carry no ExternalDataType attribute, for example Int would become
		/// "smallint".
		/// </summary>
		internal static readonly IDictionary<DataValueType, string[]> TypeMappings = new Dictionary<DataValueType, string[]>()
		{
            { DataValueType.String, new string[] { "string", "varchar", "char" } },
            { DataValueType.Int, new string[] { "int", "smallint", "tinyint" } },
            { DataValueType.Long, new string[] { "bigint" } },
            { DataValueType.Float, new string[] { "float" } },
            { DataValueType.Double, new string[] { "double" } },
            { DataValueType.Decimal, new string[] { "decimal" } },
            { DataValueType.DateTime, new string[] { "timestamp" } },
            { DataValueType.Date, new string[] { "date" } },
            { DataValueType.Bool, new string[] { "boolean" } }
		};

		private static readonly ILog Logger = LogManager.GetLogger(typeof(HortonworksAdapterConnection));
		private static readonly Type BytesType = typeof(byte[]);

		public HortonworksAdapterConnection(HortonworksAdapter adapter, IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials)
			: base(executionContext)
		{
			this.adapter = adapter;
			this.credentials = credentials;
		}

		public HortonworksAdapter Adapter { get { return adapter; } }

		private static bool IsUsingHortonworksDriver
		{
			// Compared against a static value read from the factory, so every connection instance
			// sees the same result; the Cloudera-specific listing and describe paths run only when
			// this is true.
			get { return "Hortonworks Hive ODBC Driver" == HortonworksAdapterFactory.InstalledDriver; }
		}

		/// <summary>
		/// Rebuilt from the adapter on every access, so each new OdbcConnection picks up the
		/// adapter's current settings.
		/// </summary>
		private String ConnectionString { get { return adapter.GetConnectionString(credentials); } }

		private bool VersionLessThanV13
		{
			get
			{
				// An unknown version counts as older than 0.13, which makes DECIMAL columns map to
				// Decimal. The second call returns the value cached by the first when that one
				// succeeded.
				return RetrieveDataSourceVersion() == null || RetrieveDataSourceVersion() < new Version(0, 13);
			}
		}

		/// <summary>
		/// Opens a throwaway connection and returns the first column of every SHOW DATABASES row.
		/// On success the error is null and the list may be empty; on an OdbcException the list is
		/// null and the error is classified by CreateConnectionError. Other exceptions propagate.
		/// </summary>
		internal static DataAdapterMethodError ConnectAndGetDatabaseNames(string connectionString,
			out List<string> databases)
		{
			try
			{
				databases = new List<string>();
				using (var odbcConnection = new OdbcConnection(connectionString))
				{
					odbcConnection.Open();
					OdbcCommand odbcCommand = odbcConnection.CreateCommand();
					odbcCommand.CommandText = "SHOW DATABASES";
					odbcCommand.CommandType = CommandType.Text;
					using (OdbcDataReader dataReader = odbcCommand.ExecuteReader())
					{
						while (dataReader.Read())
						{
							string value = dataReader.GetString(0);
							databases.Add(value);
						}
					}
					// The using block disposes the connection before the null error reaches the
					// caller.
					return null;
				}
			}
			catch (OdbcException oex)
			{
				Logger.Debug("Failed to open connection.", oex);
				databases = null;
				return CreateConnectionError(oex);
			}
		}

		/// <summary>
		/// Opens the given connection and returns null on success, leaving it open for the caller.
		/// Only OdbcException is turned into an error; the elapsed time is logged either way so
		/// slow or timed-out opens show in debug logs.
		/// </summary>
		internal static DataAdapterMethodError TryOpenConnection(OdbcConnection connection)
		{
			var watch = new Stopwatch();
			watch.Start();

			try
			{
				connection.Open();
				watch.Stop();
				Logger.DebugFormat(CultureInfo.InvariantCulture, "Connection opened after {0} ms", watch.ElapsedMilliseconds);
				return null;
			}
			catch (OdbcException oex)
			{
				watch.Stop();
				if (Logger.IsDebugEnabled)
				{
					Logger.Debug(Strings.FormatInvariant("Failed to connect (after {0} ms).", watch.ElapsedMilliseconds), oex);
				}
				// CreateConnectionError classifies by native error code, so an exception with no
				// error records gets the generic connection error straight away.
				if (oex.Errors == null || oex.Errors.Count == 0)
				{
					return DataAdapterMethodError.CreateConnectionUnknownError(oex.Message);
				}

				return CreateConnectionError(oex);
			}
		}

		/// <summary>
		/// Only the first OdbcError is examined: every branch of the switch returns on the first
		/// pass of the loop. Native code 34 becomes a host error, 35 and 38 become login errors,
		/// and any other code, or an empty collection, becomes an unknown connection error. All of
		/// them carry the exception message.
		/// </summary>
		internal static DataAdapterMethodError CreateConnectionError(OdbcException ex)
		{
			foreach (OdbcError odbcError in ex.Errors)
			{
				switch (odbcError.NativeError)
				{
					case 34:
						return DataAdapterMethodError.CreateConnectionHostError(ex.Message);
					case 35:
						return DataAdapterMethodError.CreateConnectionLoginError(ex.Message);
					case 38:
						return DataAdapterMethodError.CreateConnectionLoginError(ex.Message);
					default:
						return DataAdapterMethodError.CreateConnectionUnknownError(ex.Message);
				}
			}

			return DataAdapterMethodError.CreateConnectionUnknownError(ex.Message);
		}

		/// <summary>
		/// Produces one (column name, Hive type name) pair per select-list column, in select order.
		/// QueryExecution indexes the result by reader ordinal, so it relies on the reader
		/// returning columns in the same order and number as the transformed query's select clause.
		/// </summary>
		internal static IList<Tuple<string, string>> GetExternalTypeNames(SqlQuery query)
		{
			var externalHortonworksTypeNames = new List<Tuple<string, string>>();
			foreach (SqlColumnReference column in query.SelectClause.Columns)
			{
				string extDataType = null;
				string name = null;

				// A column reference with metadata contributes its name plus its ExternalDataType
				// attribute, or else the first Hive name mapped for its value type. A constant
				// contributes a null name and an empty type. Any other expression contributes null
				// for both.
				var referenceExpression = column.Expression as SqlColumnName;
				if (referenceExpression != null && referenceExpression.Metadata != null)
				{
					name = referenceExpression.ColumnName;

					if (!referenceExpression.Metadata.Attributes.TryGetValue("ExternalDataType", out extDataType))
					{
						string[] hortonworksTypeNames;
						// A value type missing from TypeMappings, such as Binary, cannot be
						// expressed in Hive terms, so the whole query fails with a transformation
						// error rather than skipping the column.
						if (!TypeMappings.TryGetValue(referenceExpression.Metadata.ValueType, out hortonworksTypeNames))
						{
							throw new DataAdapterMethodException(DataAdapterMethodError.CreateQueryTransformationError(
								string.Format(CultureInfo.CurrentCulture, Properties.Resources.UnsupportedTypeConversionErrorMessage,
									referenceExpression.Metadata.ValueType)));
						}

						extDataType = hortonworksTypeNames[0];
					}
				}
				else if (column.Expression is SqlConstantValue)
				{
					extDataType = string.Empty;
				}
				externalHortonworksTypeNames.Add(new Tuple<string, string>(name, extDataType));
			}
			return externalHortonworksTypeNames;
		}

		/// <summary>
		/// Collects table identifiers into a local list and hands it out only on success, so
		/// callers never see a partly filled list. Only OdbcException is converted here; other
		/// exceptions from the listing propagate unchanged.
		/// </summary>
		protected override DataAdapterMethodError GetTablesCore(CancellationToken cancellationToken,
			out IReadOnlyList<TableIdentifier> tables)
		{
			var tablesBuilder = new List<TableIdentifier>();

			try
			{
				// GetTablesCoreImpl fills tablesBuilder as a side effect; the returned error is
				// non-null when the connection or a metadata query failed.
				DataAdapterMethodError error = CancellationHelper.Execute(cancellationToken, () => GetTablesCoreImpl(tablesBuilder));

				if (error != null)
				{
					tables = null;
					return error;
				}

				tables = tablesBuilder;
				return null;
			}
			catch (OdbcException ex)
			{
				tables = null;
				Logger.Error("Failed to list tables.", ex);
				return DataAdapterMethodError.CreateUnknownExternalError(ex.Message);
			}
		}

		/// <summary>
		/// Builds every requested table into one MutableDataSchema and returns its immutable table
		/// list. Any DbException becomes an unknown external error; other exceptions are rethrown
		/// after the cancellation check.
		/// </summary>
		protected override DataAdapterMethodError GetTableSchemasCore(CancellationToken cancellationToken,
			IEnumerable<TableIdentifier> tables, out IReadOnlyList<DataTableSchema> tableSchemas)
		{
			var schema = new MutableDataSchema();
			try
			{
				DataAdapterMethodError error = CancellationHelper.Execute(cancellationToken, () => GetTableSchemasCoreImpl(tables, schema));

				if (error != null)
				{
					tableSchemas = null;
					return error;
				}

				tableSchemas = schema.AsImmutable().Tables.ToList();
				return null;
			}
			catch (Exception ex)
			{
				// Checked first so that a failure caused by cancelling surfaces as
				// OperationCanceledException instead of a data source error.
				cancellationToken.ThrowIfCancellationRequested();
				Logger.Info("Failed to retrieve database schema.", ex);
				if (ex is DbException)
				{
					tableSchemas = null;
					return DataAdapterMethodError.CreateUnknownExternalError(ex.Message);
				}
				else
				{
					throw;
				}
			}
		}

		protected override DataAdapterMethodError GetTableRelationsCore(CancellationToken cancellationToken, IEnumerable<TableIdentifier> tables,
			bool recursive, out IReadOnlyList<DataRelationSchema> relations)
		{
			// Hive exposes no foreign keys here, so the result is always an empty list and never
			// an error.
			relations = Array.Empty<DataRelationSchema>();
			return null;
		}

		protected override DataAdapterMethodError GetAdapterSchemaInfoCore(CancellationToken cancellationToken,
			DataSchema dataSchema, out AdapterSchemaInfo adapterSchemaInfo)
		{
			// No adapter-specific schema information exists; a null result with a null error is
			// the normal answer.
			adapterSchemaInfo = null;
			return null;
		}

		/// <summary>
		/// Validates a custom query in two round trips. The first wraps it as a zero-row subquery
		/// aliased by name and reads only the schema to learn column names; the second selects
		/// those columns explicitly so that the server must resolve each one. Column types come
		/// from the first pass's schema table.
		/// </summary>
		protected override DataAdapterMethodError ValidateCustomQueryCore(CancellationToken cancellationToken, string name, string query,
			SqlParameterCollection parameters, out DataTableSchema schema)
		{
			schema = null;

			// WHERE 1 = 0 lets the server plan the query and report its columns without returning
			// rows; the backticks quote the name as a Hive identifier.
			var validationQuery = "SELECT * FROM (" + query + ") `" + name + "` WHERE 1 = 0";
			string commonQuery;
			DataTable schemaTable;
			var columns = new List<string>();

			// Parameters are substituted into the wrapped text before anything is sent; any
			// unknown ?name stops validation with a parameter mismatch error.
			DataAdapterMethodError error = MapAndValidateParameters(validationQuery, parameters, out commonQuery);
			if (error != null)
			{
				return error;
			}

			try
			{
				if (Logger.IsDebugEnabled)
				{
					Logger.DebugFormat(CultureInfo.InvariantCulture, "Running Hortonworks custom query validation: {0}", commonQuery);
				}

				using (OdbcConnection connection = new OdbcConnection(ConnectionString))
				{
					connection.ConnectionTimeout = adapter.ConnectionTimeout;
					error = TryOpenConnection(connection);
					if (error != null)
					{
						return error;
					}

					using (OdbcCommand command = connection.CreateCommand())
					{
						// Cancelling the token asks the running command to cancel. The
						// registration is disposed in finally so that a later cancel cannot reach
						// a command that has already been disposed.
						CancellationTokenRegistration cancellationTokenRegistration = cancellationToken.Register(() => command.TryCancel(Logger));

						try
						{
							command.CommandText = commonQuery;
							command.CommandType = CommandType.Text;
							command.CommandTimeout = adapter.CommandTimeout;

							// SchemaOnly asks the driver for column metadata without fetching
							// data; schemaTable stays in use after this block for the type mapping
							// in the second pass.
							using (OdbcDataReader reader = command.ExecuteReader(CommandBehavior.SchemaOnly))
							{
								schemaTable = reader.GetSchemaTable();

								foreach (string columnName in schemaTable.AsEnumerable().Select(o => o.Field<string>("ColumnName")))
								{
									// Drivers may report names as "alias.column"; only the part
									// after the first dot is kept. A name that starts with the
									// alias but has no dot is kept whole.
									if (columnName.StartsWith(name, StringComparison.OrdinalIgnoreCase) && columnName.ContainsOrdinal('.'))
									{
										// Example with name "q": a driver name "q.price" becomes
										// `q`.`price`. Only the second dot-separated segment is
										// kept, so "q.a.b" would yield `q`.`a`.
										columns.Add("`" + name + "`.`" + columnName.Split('.')[1] + "`");
									}
									else
									{
										// Example with name "q": "total" becomes `q`.`total`, and
										// "quantity" also lands here because it has no dot, even
										// though it starts with "q".
										columns.Add("`" + name + "`.`" + columnName + "`");
									}
								}
							}
						}
						finally
						{
							cancellationTokenRegistration.Dispose();
						}
					}
				}
			}
			catch (OdbcException ex)
			{
				cancellationToken.ThrowIfCancellationRequested();
				if (Logger.IsErrorEnabled)
				{
					Logger.Error(string.Format(CultureInfo.InvariantCulture, "Cannot execute valid query: {0}", query), ex);
				}
				// The original query text, not the wrapped one, is attached to the error so the
				// message points at what the user wrote.
				return DataAdapterMethodError.CreateUnknownExternalQueryError(ex.Message, query);
			}
			catch (Exception)
			{
				cancellationToken.ThrowIfCancellationRequested();
				throw;
			}

			// Second pass: only reached when the first pass produced schemaTable and the column
			// list.
			try
			{
				using (OdbcConnection connection = new OdbcConnection(ConnectionString))
				{
					connection.ConnectionTimeout = adapter.ConnectionTimeout;
					error = TryOpenConnection(connection);
					if (error != null)
					{
						return error;
					}

					var stopwatch = Stopwatch.StartNew();

					using (OdbcCommand command = connection.CreateCommand())
					{
						// Example with columns `q`.`a` and `q`.`b`: the text becomes "SELECT
						// `q`.`a`,`q`.`b` , FALSE FROM (query) `q` WHERE 1=0". Parameters are
						// substituted again because this is new text built from the raw query.
						error = MapAndValidateParameters(string.Format(CultureInfo.InvariantCulture,
							"SELECT {0} , FALSE FROM (" + query + ") `" + name + "` WHERE 1=0", string.Join(",", columns)), parameters, out commonQuery);
						if (error != null)
						{
							return error;
						}

						CancellationTokenRegistration cancellationTokenRegistration = cancellationToken.Register(() => command.TryCancel(Logger));

						try
						{
							command.CommandText = commonQuery;
							command.CommandType = CommandType.Text;
							command.CommandTimeout = adapter.CommandTimeout;

							// Executing is what makes the server resolve every listed column; the
							// reader's rows are never read, only its FieldCount for the log.
							using (OdbcDataReader reader = command.ExecuteReader())
							{
								var output = new MutableDataTableSchema(name, name);
								// Types come from the first pass's schema table and the provider
								// type list of this connection, not from this reader.
								error = MapColumnsFromCustomQueryToDxp(connection, output, schemaTable);
								if (error != null)
								{
									return error;
								}

								schema = output.AsImmutable();
								stopwatch.Stop();

								if (Logger.IsDebugEnabled)
								{
									Logger.DebugFormat(CultureInfo.InvariantCulture,
										"Hortonworks custom query validation completed in {0} ms. Retrieved {1} columns.",
										stopwatch.ElapsedMilliseconds, reader.FieldCount);
								}
							}
						}
						finally
						{
							cancellationTokenRegistration.Dispose();
						}
					}
				}
			}
			catch (OdbcException ex)
			{
				cancellationToken.ThrowIfCancellationRequested();
				if (Logger.IsErrorEnabled)
				{
					Logger.Error(string.Format(CultureInfo.InvariantCulture, "Cannot execute valid query: {0}", query), ex);
				}
				// The whole exception text is searched for 'EXPR_ so that this failure is reported
				// with the resource message about an undefined column alias instead of the raw
				// driver message.
				if (ex.ToString().ContainsOrdinal("'EXPR_"))
				{
					return DataAdapterMethodError.CreateUnknownExternalQueryError(Properties.Resources.CustomQueryUndefinedColumnAliasName, query);
				}
				return DataAdapterMethodError.CreateUnknownExternalQueryError(ex.Message, query);
			}
			catch (Exception)
			{
				cancellationToken.ThrowIfCancellationRequested();
				throw;
			}

			return null;
		}

		/// <summary>
		/// Captures result metadata and per-column target types from the original query, transforms
		/// the query and formats it as Hive SQL, then runs QueryExecution under the native query
		/// tracker, which receives the query text and data source details for its records.
		/// </summary>
		protected override DataAdapterMethodError ExecuteQueryCore(SqlQuery query, AdapterDataSchema schema,
			QueryResultWriter resultWriter, CancellationToken cancellationToken, IDictionary<string, string> logContext)
		{
			var columnRuntimeTypes = new List<Type>();
			// Fills columnRuntimeTypes with one type per result column; QueryExecution indexes
			// this list by reader ordinal.
			StdfTableMetadata tableMetadata = TypeInformation.GetSbdfTableMetadata(query, columnRuntimeTypes);

			SqlQuery transformedQuery = Transform(query);
			if (transformedQuery == null)
			{
				return DataAdapterMethodError.CreateQueryTransformationError();
			}

			// Example: with Kerberos authentication and database "sales", the formatter receives
			// "sales"; with database "default" or any other authentication mode it receives an
			// empty string.
			string queryDatabase = adapter.AuthenticationMode == HortonworksAuthenticationType.Kerberos &&
			!adapter.Database.Equals("default", StringComparison.OrdinalIgnoreCase)
				? adapter.Database : string.Empty;
			// The first call with no cached version opens a separate connection just to read the
			// server version.
			string queryString = HortonworksQueryFormatter.FormatQuery(transformedQuery, schema.DataSchema, queryDatabase,
				RetrieveDataSourceVersion());

			if (Logger.IsDebugEnabled)
			{
				Logger.DebugFormat(CultureInfo.InvariantCulture, "Running Hortonworks query: {0}", queryString);
			}

			var logAttributes = new ReadOnlyAttributes(
			new Dictionary<string, string>()
			{
				{"DatabaseUser", credentials != null ? credentials.Username : DotNetRuntime.GetCurrentWindowsIdentityName()},
				{"Database", Adapter.Database},
				{"Server", Adapter.DataSource}
			});

			QueryExecutionInfo info = new MutableQueryExecutionInfo
			{
				QueryString = queryString,
				DataSourceType = HortonworksAdapterFactory.TypeIdSingleton,
				DataSourceInfo = logAttributes,
				LogContext = new ReadOnlyAttributes(logContext),
			}.AsImmutable();

			return ExecutionContext.GetService<INativeQueryTrackerService>().ExecuteQuery(info, executionDia =>
				QueryExecution(query, transformedQuery, queryString, columnRuntimeTypes, tableMetadata, resultWriter, executionDia,
					cancellationToken), cancellationToken);
		}

		/// <summary>
		/// Runs the query rewrites in a fixed order, each step consuming the previous step's
		/// output, and returns null if the union or drop-first/last rewrite reports any failure.
		/// ExecuteQueryCore turns that null into a transformation error.
		/// </summary>
		private static SqlQuery Transform(SqlQuery query)
		{
			SqlQuery transformedQuery;
			Visitors.AdapterSpecificTransformations.Types errors =
				Visitors.AdapterSpecificTransformations.TryTransform(query,
					Visitors.AdapterSpecificTransformations.Types.Union | Visitors.AdapterSpecificTransformations.Types.DropFirstLast, out transformedQuery);
			// Errors is a flags value; anything other than None means at least one requested
			// rewrite could not be applied, and the flag names are logged.
			if (errors != Visitors.AdapterSpecificTransformations.Types.None)
			{
				Logger.Error(string.Format(CultureInfo.InvariantCulture,
					"Unable to apply the {0} transformation to the supplied query.", errors.ToString()));
				return null;
			}

			transformedQuery = Visitors.UnnestSqlQueryTransformation.Unnest(transformedQuery);
			if (Logger.IsDebugEnabled)
			{
				Logger.DebugFormat(CultureInfo.InvariantCulture, "Query after unnest transformation '{0}'", transformedQuery);
			}

			transformedQuery = Visitors.ConstantFoldingAndPropagation.Execute(transformedQuery);
			if (Logger.IsDebugEnabled)
			{
				Logger.DebugFormat(CultureInfo.InvariantCulture, "Query after constant folding and propagation transformation '{0}'",
					transformedQuery);
			}

			IDictionary<string, string> identifierMapping;
			const int Limit = 128;
			// Identifiers longer than 128 characters are shortened. The mapping from new to old
			// names is produced but not read anywhere in this class.
			transformedQuery = Visitors.LimitIdentifierNameLengths.Transform(transformedQuery, Limit, out identifierMapping);
			if (Logger.IsDebugEnabled)
			{
				Logger.DebugFormat(CultureInfo.InvariantCulture, "Query after limit identifier name length transformation: {0}",
					transformedQuery);
			}

			transformedQuery = Visitors.SqlQuerySimplifier.Simplify(transformedQuery);
			if (Logger.IsDebugEnabled)
			{
				Logger.DebugFormat(CultureInfo.InvariantCulture, "Query after simplification transform '{0}'", transformedQuery);
			}

			// Runs last, after simplification, so that GetExternalTypeNames reads the
			// ExternalDataType attributes from the final select list.
			transformedQuery = Visitors.ExternalTypePropagation.Execute(transformedQuery);
			if (Logger.IsDebugEnabled)
			{
				Logger.DebugFormat(CultureInfo.InvariantCulture, "Query after external type propagation transformation '{0}'",
					transformedQuery);
			}

			return transformedQuery;
		}

		/// <summary>
		/// Adds a column tagged with its Hive type name. A name already present keeps the first
		/// definition and the new one is only logged, so duplicate names never throw.
		/// </summary>
		private static void AddColumnToTable(MutableDataTableSchema table, string columnName, string externalDataType,
			DataValueType valueType)
		{
			if (table.Columns.Contains(columnName))
			{
				Logger.Warn(string.Format(CultureInfo.InvariantCulture,
					"A column with the name {0} already exists in table {1}. Discarding this column.", columnName,
					table.Name));
				return;
			}

			MutableDataColumnSchema col = table.AddColumn(columnName, valueType);
			col.Attributes.Add("ExternalDataType", externalDataType);
		}

		/// <summary>
		/// Same as the overload above, but also stores charOctetLength as the ExternalPrecision
		/// attribute; the CHAR and VARCHAR mappings use it to carry the declared length.
		/// </summary>
		private static void AddColumnToTable(MutableDataTableSchema table, string columnName, string externalDataType,
			DataValueType valueType, int charOctetLength)
		{
			if (table.Columns.Contains(columnName))
			{
				Logger.Warn(string.Format(CultureInfo.InvariantCulture,
					"A column with the name {0} already exists in table {1}. Discarding this column.", columnName,
					table.Name));
				return;
			}

			MutableDataColumnSchema col = table.AddColumn(columnName, valueType);
			col.Attributes.Add("ExternalDataType", externalDataType);
			col.Attributes.Add("ExternalPrecision", charOctetLength.ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Replaces each ?name or ?name.part token, matched case-insensitively, with the formatted
		/// constant values of the matching parameter. A token with no parameter is recorded in
		/// errors and replaced by its bare name without the question mark; callers treat any
		/// recorded name as failure, so that text is never executed.
		/// </summary>
		private static string MapAndValidateParameters(string query, SqlParameterCollection parameters,
			ICollection<string> errors)
		{
			MatchEvaluator m = match =>
			{
				// The match starts with the question mark, so Substring(1) gives the lookup key;
				// for "?region.id" the key is "region.id".
				string variableName = match.Value.Substring(1);
				SqlParameterValue parameterValue;
				if (!parameters.TryGetValue(variableName, out parameterValue))
				{
					errors.Add(variableName);
					return variableName;
				}
				return HortonworksQueryFormatter.FormatConstantValues(parameterValue.AsSqlConstantValues());
			};

			string transformedQuery = Regex.Replace(query, @"\?[a-z]+[a-z0-9_]*(\.[a-z]+[a-z0-9_]*)*", m, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
			return transformedQuery;
		}

		/// <summary>
		/// Wraps the substitution: returns null with the rewritten text when every token had a
		/// parameter, otherwise an error listing each missing name on its own line. A
		/// DataAdapterMethodException thrown during substitution is returned as its error with a
		/// null query.
		/// </summary>
		private static DataAdapterMethodError MapAndValidateParameters(string query, SqlParameterCollection parameters,
			out string commonQuery)
		{
			try
			{
				var missingVariableNames = new List<string>();

				commonQuery = MapAndValidateParameters(query, parameters, missingVariableNames);

				if (missingVariableNames.Count == 0)
				{
					return null;
				}
				if (Logger.IsDebugEnabled)
				{
					foreach (string variableName in missingVariableNames)
					{
						Logger.DebugFormat(CultureInfo.InvariantCulture, "SQL parameter missmatch '{0}.", variableName);
					}
				}

				var detailedError = new StringBuilder();
				detailedError.AppendLine(Properties.Resources.CustomQueryParameterMismatch);

				foreach (string variableName in missingVariableNames)
				{
					detailedError.AppendFormat(CultureInfo.InvariantCulture,
						Properties.Resources.CustomQueryParameterMismatchDetailedError, variableName).AppendLine();
				}

				// On this path commonQuery still holds the substituted text, but callers stop as
				// soon as the error is non-null.
				return DataAdapterMethodError.CreateUnknownExternalQueryError(query, detailedError.ToString());
			}
			catch (DataAdapterMethodException ex)
			{
				commonQuery = null;
				return ex.Error;
			}
		}

		/// <summary>
		/// Builds a map from provider type number to type name from the connection's DataTypes
		/// metadata. Rows without a ProviderDbType are skipped, and where several rows share a
		/// number the first in metadata order wins, since the sort is stable and later duplicates
		/// are ignored.
		/// </summary>
		private static DataAdapterMethodError GetProviderDatatypeMapping(OdbcConnection connection, out IDictionary<int, string> dataTypeMapping)
		{
			dataTypeMapping = new Dictionary<int, string>();
			DataTable dataTypesMetaData;

			DataAdapterMethodError error = MetadataLoader.GetMetadata(connection, "DataTypes", out dataTypesMetaData, Logger);
			if (error != null)
			{
				return error;
			}

			var typeMetaData =
				(from row in dataTypesMetaData.Rows.Cast<DataRow>()
				 where !(row["ProviderDbType"] is DBNull)
				 orderby (int)row["ProviderDbType"]
				 select new { ProviderDbType = (int)row["ProviderDbType"], TypeName = row["TypeName"].ToString() });

			foreach (var odbcType in typeMetaData)
			{
				if (!dataTypeMapping.ContainsKey(odbcType.ProviderDbType))
				{
					dataTypeMapping.Add(odbcType.ProviderDbType, odbcType.TypeName);
				}
			}
			return null;
		}

		/// <summary>
		/// Returns a delegate that converts one non-null reader value and writes it to the table
		/// writer. The switch is keyed on the type passed as schemaColumnType, with an inner case
		/// per type passed as runtimeColumnType; a pair not handled falls through to
		/// Convert.ChangeType with the invariant culture. QueryExecution passes the reader's field
		/// type as the second argument and the target type from TypeInformation as the third.
		/// </summary>
		private static Action<object> CreateValueWriter(SbdfTableWriter writer, Type runtimeColumnType, Type schemaColumnType, string externalTypeName)
		{
			TypeCode schemaTypeCode = Type.GetTypeCode(schemaColumnType);
			TypeCode runtimeTypeCode = Type.GetTypeCode(runtimeColumnType);

			switch (schemaTypeCode)
			{
				case TypeCode.Double:
					switch (runtimeTypeCode)
					{
						// Each cast unboxes to the exact source type first; unboxing a boxed value
						// straight to another numeric type would throw InvalidCastException.
						case TypeCode.Single: return o => writer.AddValue((double)(float)o);
						case TypeCode.Double: return o => writer.AddValue((double)o);
						case TypeCode.Decimal: return o => writer.AddValue((double)(decimal)o);
						case TypeCode.Int16: return o => writer.AddValue((double)(short)o);
						case TypeCode.Int32: return o => writer.AddValue((double)(int)o);
						case TypeCode.Int64: return o => writer.AddValue((double)(long)o);
					}
					break;
				case TypeCode.String:
					if (runtimeTypeCode == TypeCode.String)
					{
						// Only Hive CHAR and VARCHAR values get the backslash handling; STRING
						// values are written unchanged.
						var externalDataType = (externalTypeName ?? string.Empty).ToUpperInvariant();
						if (externalDataType == "CHAR" || externalDataType == "VARCHAR")
						{
							return o =>
							{
								var value = (string)o;
								// Example: the value a\\b becomes a\b. The replacement runs only
								// when the first doubled backslash is past index 0, so a value
								// that begins with \\ is written as is.
								if ((value != null) && (value.IndexOf("\\\\", StringComparison.Ordinal) > 0))
									value = value.ReplaceOrdinal("\\\\", "\\");
								writer.AddValue(value);
							};
						}
						return o => writer.AddValue((string)o);
					}
					if (runtimeColumnType == BytesType)
					{
						return o =>
						{
							// Bytes are decoded with the platform's default ANSI encoding, so the
							// resulting text depends on the machine's code page.
							string value = Encoding.Default.GetString((byte[])o);
							writer.AddValue(value);
						};
					}
					break;
				case TypeCode.DateTime:
					if (runtimeTypeCode == TypeCode.DateTime)
					{
						return o => writer.AddValue((DateTime)o);
					}
					if (runtimeTypeCode == TypeCode.String)
					{
						return o =>
						{
							DateTime parsedDateTime;
							// Parsed with the current culture; text that does not parse is written
							// as the DateTime invalid value rather than failing the row.
							if (DateTime.TryParse(o.ToString(), out parsedDateTime))
							{
								writer.AddValue(parsedDateTime);
							}
							else
							{
								writer.AddValue(StdfValueType.DateTime.InvalidValue);
							}
						};
					}
					break;
				case TypeCode.Boolean:
					if (runtimeTypeCode == TypeCode.Boolean)
					{
						return o => writer.AddValue((bool)o);
					}
					break;
				case TypeCode.Single:
					switch (runtimeTypeCode)
					{
						case TypeCode.Single: return o => writer.AddValue((float)o);
						case TypeCode.Double: return o => writer.AddValue((float)(double)o);
						case TypeCode.Decimal: return o => writer.AddValue((float)(float)(decimal)o);
						case TypeCode.Int16: return o => writer.AddValue((float)(short)o);
						case TypeCode.Int32: return o => writer.AddValue((float)(int)o);
						case TypeCode.Int64: return o => writer.AddValue((float)(long)o);
					}
					break;
				case TypeCode.Int32:
					switch (runtimeTypeCode)
					{
						// Casts from floating point truncate toward zero, so 2.7 becomes 2 and
						// -2.7 becomes -2. A decimal too large for the target integer type throws
						// OverflowException.
						case TypeCode.Single: return o => writer.AddValue((int)(float)o);
						case TypeCode.Double: return o => writer.AddValue((int)(double)o);
						case TypeCode.Decimal: return o => writer.AddValue((int)(decimal)o);
						case TypeCode.Int16: return o => writer.AddValue((int)(short)o);
						case TypeCode.Int32: return o => writer.AddValue((int)o);
						case TypeCode.Int64: return o => writer.AddValue((int)(long)o);
					}
					break;
				case TypeCode.Int64:
					switch (runtimeTypeCode)
					{
						case TypeCode.Single: return o => writer.AddValue((long)(float)o);
						case TypeCode.Double: return o => writer.AddValue((long)(double)o);
						case TypeCode.Decimal: return o => writer.AddValue((long)(decimal)o);
						case TypeCode.Int16: return o => writer.AddValue((long)(short)o);
						case TypeCode.Int32: return o => writer.AddValue((long)(int)o);
						case TypeCode.Int64: return o => writer.AddValue((long)o);
					}
					break;
				case TypeCode.Decimal:
					switch (runtimeTypeCode)
					{
						case TypeCode.Single: return o => writer.AddValue((decimal)(float)o);
						case TypeCode.Double: return o => writer.AddValue((decimal)(double)o);
						case TypeCode.Decimal: return o => writer.AddValue((decimal)o);
						case TypeCode.Int16: return o => writer.AddValue((decimal)(short)o);
						case TypeCode.Int32: return o => writer.AddValue((decimal)(int)o);
						case TypeCode.Int64: return o => writer.AddValue((decimal)(long)o);
					}
					break;
				default:
					// Byte arrays pass through unchanged only when both types are byte[]; other
					// combinations reach the generic conversion.
					if (schemaColumnType == BytesType && runtimeColumnType == BytesType)
					{
						return value => writer.AddValue((byte[])value);
					}
					break;
			}

			if (Logger.IsDebugEnabled)
			{
				Logger.DebugFormat("Using generic ChangeType for {0}:{1} combination", schemaColumnType.Name, runtimeColumnType.Name);
			}

			// The generic path throws when ChangeType cannot convert the value; in QueryExecution
			// that exception is rethrown after the cancellation check.
			return value =>
			{
				object converted = System.Convert.ChangeType(value, schemaColumnType, CultureInfo.InvariantCulture);
				writer.AddValue(converted);
			};
		}

		/// <summary>
		/// Runs select version() on the open connection and treats a single row whose first value
		/// starts with "impalad" as a Cloudera server. Any OdbcException, or a row count other than
		/// one, yields false.
		/// </summary>
		private static bool IsClouderaHiveDatabase(OdbcConnection connection)
		{
			const string SqlPropertyLiteral = "select version()";
			try
			{
				using (OdbcCommand odbcCommand = connection.CreateCommand())
				{
					odbcCommand.CommandText = SqlPropertyLiteral;
					using (var odbcDataAdapter = new OdbcDataAdapter(odbcCommand))
					{
						var dt = new DataTable { Locale = CultureInfo.InvariantCulture };
						odbcDataAdapter.Fill(dt);
						if (dt.Rows.Count != 1) return false;
						var versionInfo = (string)dt.Rows[0][0];
						return versionInfo.StartsWith("impalad", StringComparison.OrdinalIgnoreCase);
					}
				}
			}
			catch (OdbcException)
			{
				return false;
			}
		}

		private static string EscapeIdentifier(string identifier)
		{
			// Doubles every backtick so the value can sit inside a backtick-quoted Hive
			// identifier; for example a`b becomes a``b. Null stays null.
			return identifier == null ? null : identifier.Replace("`", "``");
		}

		/// <summary>
		/// Maps the rows of a Hive describe result, name in column 0 and type text in column 1, to
		/// schema columns. Unsupported types are logged and left out; this mapping handles no DATE
		/// or BINARY types.
		/// </summary>
		private static void MapColumnsFromClouderaToDxp(DataTable describeData, MutableDataTableSchema table)
		{
			// The pattern splits type text such as "decimal(12,2)" into name decimal, precOrLen 12
			// and scale 2, and "varchar(50)" into name varchar and precOrLen 50. It is not
			// anchored, so "array<int>" matches the name "array" and then hits the default case.
			var precAndScaleRegEx = new Regex(@"(?<name>\w+)(\s*\(\s*(?<precOrLen>\d+)(\s*\,\s*(?<scale>\d+)\s*\))?)?");
			foreach (DataRow dataRow in describeData.Rows)
			{
				var colName = (string)dataRow[0];
				var typeName = (string)dataRow[1];
				Match match = precAndScaleRegEx.Match(typeName);
				bool add = match.Success;
				if (match.Success)
				{
					string dataType = match.Groups["name"].Value;
					switch (dataType.ToUpperInvariant())
					{
						case "BIGINT":
							AddColumnToTable(table, colName, dataType, DataValueType.Long);
							break;
						case "BOOLEAN":
							AddColumnToTable(table, colName, dataType, DataValueType.Bool);
							break;
						case "VARCHAR":
						case "CHAR":
							AddColumnToTable(table, colName, dataType, DataValueType.String,
								int.Parse(match.Groups["precOrLen"].Value, CultureInfo.InvariantCulture));
							break;
						case "DECIMAL":
							// The declared precision is used directly here, with no version check.
							// Example: decimal(5,0) maps to Int, decimal(10,0) to Long,
							// decimal(12,2) to Double and decimal(20,2) to Decimal; a missing
							// scale counts as 0.
							int precision = int.Parse(match.Groups["precOrLen"].Value, CultureInfo.InvariantCulture);
							int scale = string.IsNullOrWhiteSpace(match.Groups["scale"].Value)
								? 0
								: int.Parse(match.Groups["scale"].Value, CultureInfo.InvariantCulture);
							if (precision <= 9 && scale == 0)
							{
								AddColumnToTable(table, colName, dataType, DataValueType.Int);
							}
							else if (precision <= 18 && scale == 0)
							{
								AddColumnToTable(table, colName, dataType, DataValueType.Long);
							}
							else if (precision <= 15)
							{
								AddColumnToTable(table, colName, dataType, DataValueType.Double);
							}
							else
							{
								AddColumnToTable(table, colName, dataType, DataValueType.Decimal);
							}
							break;
						case "DOUBLE":
						case "REAL":
							AddColumnToTable(table, colName, dataType, DataValueType.Double);
							break;
						case "FLOAT":
							AddColumnToTable(table, colName, dataType, DataValueType.Float);
							break;
						case "TINYINT":
						case "INT":
						case "SMALLINT":
							AddColumnToTable(table, colName, dataType, DataValueType.Int);
							break;
						case "STRING":
							AddColumnToTable(table, colName, dataType, DataValueType.String);
							break;
						case "TIMESTAMP":
							AddColumnToTable(table, colName, dataType, DataValueType.DateTime);
							break;
						default: add = false; break;
					}
				}
				if (!add)
				{
					Logger.WarnFormat(CultureInfo.InvariantCulture,
						"The column {0} in table {1} has an unsupported type ({2}). The column is removed from schema and cannot be used.",
						colName,
						table.Name,
						typeName);
				}
			}
		}

		/// <summary>
		/// Lists tables into tablesBuilder. With the Hortonworks driver against an impalad server
		/// it runs show tables in the adapter's database; otherwise it merges the ODBC Tables and
		/// Views metadata restricted to that database. Name and display name are both the table
		/// name.
		/// </summary>
		private DataAdapterMethodError GetTablesCoreImpl(List<TableIdentifier> tablesBuilder)
		{
			using (OdbcConnection connection = new OdbcConnection(ConnectionString))
			{
				connection.ConnectionTimeout = this.adapter.ConnectionTimeout;
				var error = TryOpenConnection(connection);
				if (error != null) return error;

				if (IsUsingHortonworksDriver && IsClouderaHiveDatabase(connection))
				{
					using (var tabelCmd = new OdbcDataAdapter("show tables in `" + EscapeIdentifier(this.adapter.Database) + "`",
						connection))
					{
						var dt = new DataTable { Locale = CultureInfo.InvariantCulture };
						tabelCmd.Fill(dt);
						var tablies = dt.Rows.Cast<DataRow>()
							.Select(dataRow => new TableIdentifier((string)dataRow[0], (string)dataRow[0], null));
						tablesBuilder.AddRange(tablies);
					}

					return null;
				}
				DataTable tables;
				// The restriction array is catalog then schema; null leaves the catalog
				// unrestricted and the database name is used as the schema.
				error = MetadataLoader.GetMetadata(connection, "Tables", new string[] { null, this.adapter.Database },
					out tables,
					Logger);
				if (error != null)
				{
					return error;
				}

				DataTable views;
				error = MetadataLoader.GetMetadata(connection, "Views", new string[] { null, this.adapter.Database },
					out views,
					Logger);
				if (error != null)
				{
					return error;
				}

				// Merging puts views into the same table so that a single TABLE_NAME projection
				// covers both.
				tables.Merge(views);
				IEnumerable<TableIdentifier> selectedTables =
					tables.Rows.Cast<DataRow>()
						.Select(dataRow => new TableIdentifier((string)dataRow["TABLE_NAME"], (string)dataRow["TABLE_NAME"], null));
				tablesBuilder.AddRange(selectedTables);
				return null;
			}
		}

		/// <summary>
		/// Adds one schema table per selected table on a single connection. The Hortonworks driver
		/// against impalad uses describe; every other case uses ODBC Columns metadata, plus a show
		/// columns name filter when the server is not impalad. Each table is marked with a
		/// case-sensitive collation.
		/// </summary>
		private DataAdapterMethodError GetTableSchemasCoreImpl(IEnumerable<TableIdentifier> selectedTables,
			MutableDataSchema schema)
		{
			using (OdbcConnection connection = new OdbcConnection(ConnectionString))
			{
				connection.ConnectionTimeout = this.adapter.ConnectionTimeout;
				var error = TryOpenConnection(connection);
				if (error != null) return error;

				// Probed once per call rather than once per table, since it costs a round trip.
				bool isClouderaDatabase = IsClouderaHiveDatabase(connection);

				foreach (TableIdentifier selectedTable in selectedTables)
				{
					MutableDataTableSchema table;
					if (isClouderaDatabase && IsUsingHortonworksDriver)
					{
						using (
							var cols =
								new OdbcDataAdapter("describe `" + EscapeIdentifier(adapter.Database) + "`.`" + EscapeIdentifier(selectedTable.DisplayName) + "`",
									connection))
						{
							var cwds = new DataTable { Locale = CultureInfo.InvariantCulture };
							cols.Fill(cwds);
							table = schema.AddTable(selectedTable.Name, selectedTable.DisplayName);
							MapColumnsFromClouderaToDxp(cwds, table);
						}
					}
					else
					{
						DataTable columnsMetaData;
						error = MetadataLoader.GetMetadata(connection, "Columns", new string[] { null, this.adapter.Database, selectedTable.DisplayName },
							out columnsMetaData, Logger);
						if (error != null)
						{
							return error;
						}

						HashSet<string> columnNames;
						// On impalad the show columns filter is skipped and every metadata row is
						// kept; null tells the filter below to accept everything.
						if (isClouderaDatabase)
						{
							columnNames = null;
						}
						else
						{
							columnNames = new HashSet<string>();
							using (OdbcCommand cmd = connection.CreateCommand())
							{
								cmd.CommandText = "show columns in `" + EscapeIdentifier(adapter.Database) + "`.`" + EscapeIdentifier(selectedTable.DisplayName) + "`";
								cmd.CommandTimeout = adapter.CommandTimeout;
								using (OdbcDataReader reader = cmd.ExecuteReader())
								{
									while (reader.Read())
									{
										columnNames.Add(reader.GetValue(0).ToString());
									}
								}
							}
						}

						// Groups metadata rows by TABLE_NAME. If no row matches the display name,
						// the lookup below throws KeyNotFoundException, which GetTableSchemasCore
						// rethrows because it is not a DbException.
						var columnLookup =
							columnsMetaData.Rows.Cast<DataRow>()
								.GroupBy(dataRow => new
								{
									TableName = (string)dataRow["TABLE_NAME"]
								})
								.Select(group => new
								{
									TableName = group.Key.TableName,
									Columns = group.ToArray()
								}).ToDictionary(m => m.TableName);

						table = schema.AddTable(selectedTable.Name, selectedTable.DisplayName);

						// Only columns that show columns also reports are kept when the filter is
						// active.
						IEnumerable<DataRow> columns = columnLookup[selectedTable.DisplayName].Columns.Where(
							row => columnNames == null || columnNames.Contains((string)row["COLUMN_NAME"]));
						MapColumnsFromHortonworksToDxp(columns, table);
					}

					// Added after the columns so that even a table with no supported columns is
					// returned, with a warning logged.
					table.Attributes.Add("CaseInsensitiveCollation", bool.FalseString);
					if (!table.Columns.Any())
					{
						Logger.WarnFormat(CultureInfo.InvariantCulture, "All columns for table {0} have unsupported types.",
							selectedTable.DisplayName);
					}
				}

				return null;
			}
		}

		/// <summary>
		/// Runs the formatted query on a fresh connection and streams every row into an SBDF table
		/// writer. One converter per column is built before the first row, from the reader's field
		/// type, the expected runtime type and the external type name. Cancellation is checked
		/// after each row and once more before the writer is disposed and the diagnostics are
		/// filled in.
		/// </summary>
		private DataAdapterMethodError QueryExecution(SqlQuery query, SqlQuery transformedQuery, string queryString,
			List<Type> columnRuntimeTypes, StdfTableMetadata tableMetadata, QueryResultWriter resultWriter,
			NativeQueryExecutionDiagnostics executionDiagnostics, CancellationToken cancellationToken)
		{
			try
			{
				Stopwatch stopwatch = Stopwatch.StartNew();
				using (OdbcConnection connection = new OdbcConnection(ConnectionString))
				{
					connection.ConnectionTimeout = this.adapter.ConnectionTimeout;
					DataAdapterMethodError openConnectionError = TryOpenConnection(connection);
					if (openConnectionError != null)
					{
						return openConnectionError;
					}

					using (OdbcCommand command = connection.CreateCommand())
					using (CancellationTokenRegistration _ = cancellationToken.Register(() => command.TryCancel(Logger)))
					{
						command.CommandType = CommandType.Text;
						command.CommandText = queryString;
						command.CommandTimeout = this.adapter.CommandTimeout;
						using (OdbcDataReader reader = command.ExecuteReader())
						{
							int rowCount = 0;
							SbdfTableWriter tableWriter = resultWriter.AcquireSbdfTableWriter(tableMetadata);
							int count = reader.FieldCount;
							var columnWriters = new List<Action<object>>(count);
							// One buffer is reused for every row; GetValues overwrites all count
							// slots on each read.
							var values = new object[count];
							IList<Tuple<string, string>> externalTypeNames =
								GetExternalTypeNames(transformedQuery);
							for (int i = 0; i < count; i++)
							{
								Type schemaColumnType = reader.GetFieldType(i);
								Type runtimeColumnType = columnRuntimeTypes[i];
								// columnRuntimeTypes and externalTypeNames must have at least
								// FieldCount entries, or indexing them throws
								// ArgumentOutOfRangeException.
								columnWriters.Add(CreateValueWriter(tableWriter, schemaColumnType, runtimeColumnType,
									externalTypeNames[i].Item2));
							}
							while (reader.Read())
							{
								rowCount++;
								reader.GetValues(values);
								for (int i = 0; i < count; i++)
								{
									var value = values[i];
									if (value is DBNull)
									{
										// DBNull skips the column's converter and is written as
										// the Int invalid value.
										tableWriter.AddValue(StdfValueType.Int.InvalidValue);
									}
									else
									{
										columnWriters[i].Invoke(value);
									}
								}
								cancellationToken.ThrowIfCancellationRequested();
							}
							cancellationToken.ThrowIfCancellationRequested();
							// Disposing the writer ends the table; on an exception this line is
							// skipped and the writer is not disposed here.
							tableWriter.Dispose();
							stopwatch.Stop();
							executionDiagnostics.NumberOfColumns = count;
							executionDiagnostics.RecordsReturned = rowCount;
							if (Logger.IsDebugEnabled)
							{
								Logger.DebugFormat(CultureInfo.InvariantCulture,
									"Hortonworks query completed in {0} ms. Retrieved {1} columns and {2} rows.",
									stopwatch.ElapsedMilliseconds,
									count,
									rowCount);
							}

							return null;
						}
					}
				}
			}
			catch (OdbcException ex)
			{
				cancellationToken.ThrowIfCancellationRequested();
				if (Logger.IsErrorEnabled)
				{
					Logger.Error(
						string.Format(CultureInfo.InvariantCulture,
							"Cannot execute query '{0}', generated from SQLQuery '{1}'", queryString, query), ex);
				}
				// A timeout SQLSTATE from the driver is reported as a query timeout. Every other
				// ODBC error is reported as a generic external query error.
				if (ex.Errors.Cast<OdbcError>().Any(e => e.SQLState == "HYT00" || e.SQLState == "HYT01"))
				{
					return DataAdapterMethodError.CreateQueryTimeoutError(ex.Message, queryString);
				}
				return DataAdapterMethodError.CreateUnknownExternalQueryError(ex.Message, queryString);
			}
			catch (InvalidOperationException ex)
			{
				cancellationToken.ThrowIfCancellationRequested();
				return DataAdapterMethodError.CreateUnknownExternalError(ex.Message);
			}
			catch (DataAdapterMethodException ex)
			{
				cancellationToken.ThrowIfCancellationRequested();
				// Errors raised as DataAdapterMethodException inside the read loop are returned as
				// values, not rethrown.
				return ex.Error;
			}
			catch (Exception)
			{
				cancellationToken.ThrowIfCancellationRequested();
				throw;
			}
		}

		/// <summary>
		/// Maps ODBC Columns metadata rows through the six-argument AddColumnToTable. A null
		/// sequence does nothing, and each unsupported type is logged and left out.
		/// </summary>
		private void MapColumnsFromHortonworksToDxp(IEnumerable<DataRow> columnsRows, MutableDataTableSchema table)
		{
			if (columnsRows == null)
			{
				return;
			}

			foreach (DataRow row in columnsRows)
			{
				string columnName = row["COLUMN_NAME"].ToString();
				string columnDataType = row["TYPE_NAME"].ToString().ToUpperInvariant();
				// Absent lengths become 0. BUFFER_LENGTH serves as the precision for the DECIMAL
				// rules, and DECIMAL_DIGITS is read as a short.
				int charOctetLength = row["CHAR_OCTET_LENGTH"] is DBNull ? 0 : (int)row["CHAR_OCTET_LENGTH"];
				int precision = row["BUFFER_LENGTH"] is DBNull ? 0 : (int)row["BUFFER_LENGTH"];
				int scale = row["DECIMAL_DIGITS"] is DBNull ? 0 : (short)row["DECIMAL_DIGITS"];

				if (!AddColumnToTable(table, columnName, columnDataType, charOctetLength, precision, scale))
				{
					Logger.WarnFormat(CultureInfo.InvariantCulture,
						"The column {0} in table {1} has an unsupported type ({2}). The column is removed from schema and cannot be used.",
						columnName,
						table.Name,
						columnDataType);
				}
			}
		}

		/// <summary>
		/// Maps each schema-table row of a custom query to a column by looking up its ProviderType
		/// in the connection's type list. Unmapped provider numbers are skipped silently, while
		/// names the type switch does not recognise are collected into one error that lists every
		/// such column.
		/// </summary>
		private DataAdapterMethodError MapColumnsFromCustomQueryToDxp(OdbcConnection connection, MutableDataTableSchema table,
			DataTable schemaTable)
		{
			var detailedError = new StringBuilder();
			detailedError.AppendLine(Properties.Resources.CustomQueryTypeMappingError);

			bool errors = false;

			IDictionary<int, string> typeMapping;
			DataAdapterMethodError dataMappingError = GetProviderDatatypeMapping(connection, out typeMapping);
			if (dataMappingError != null) return dataMappingError;

			foreach (DataRow row in schemaTable.Rows)
			{
				string columnName = (string)row["ColumnName"];
				var columnSize = row["NumericPrecision"] is DBNull ? (short)0 : (short)row["NumericPrecision"];
				int scale = row["NumericScale"] is DBNull ? 0 : (short)row["NumericScale"];

				// Example: "q.price" becomes "price"; only the second dot-separated segment is
				// kept.
				if (columnName.ContainsOrdinal('.')) // remove table prefix
				{
					columnName = columnName.Split('.')[1];
				}

				var columnTypeNumber = (int)row["ProviderType"];
				string dataType;
				if (typeMapping.TryGetValue(columnTypeNumber, out dataType))
				{
					// Precision comes from NumericPrecision and the character length is always 0
					// here, so CHAR and VARCHAR columns from a custom query get an
					// ExternalPrecision of "0".
					if (!AddColumnToTable(table, columnName, dataType, 0, columnSize, scale))
					{
						if (Logger.IsDebugEnabled)
						{
							Logger.DebugFormat(
								"Unable to map custom query column '{0}' in table '{1}' with provider type '{2}' to a Elteno type.",
								columnName,
								table.Name,
								columnTypeNumber);
						}

						errors = true;
						detailedError.AppendFormat(CultureInfo.InvariantCulture,
							Properties.Resources.CustomQueryTypeMappingDetailedError, columnName, columnTypeNumber).AppendLine();
					}
				}
			}

			if (!errors)
			{
				return null;
			}

			return DataAdapterMethodError.CreateUnknownExternalError(detailedError.ToString());
		}

		/// <summary>
		/// Chooses the DataValueType for a Hive type name, compared case-insensitively, and adds
		/// the column. It returns false only for an unrecognised name; a duplicate column that is
		/// discarded still returns true.
		/// </summary>
		private bool AddColumnToTable(MutableDataTableSchema table, string columnName, string columnDataType,
			int charOctetLength, int precision, int scale)
		{
			bool typeFoundAndMapped = true;
			switch (columnDataType.ToUpperInvariant())
			{
				case "TINYINT":
				case "SMALLINT":
				case "INT":
					AddColumnToTable(table, columnName, columnDataType, DataValueType.Int);
					break;
				case "BIGINT":
					AddColumnToTable(table, columnName, columnDataType,
						DataValueType.Long);
					break;
				case "FLOAT":
					AddColumnToTable(table, columnName, columnDataType, DataValueType.Float);
					break;
				case "DOUBLE":
					AddColumnToTable(table, columnName, columnDataType, DataValueType.Double);
					break;
				case "DECIMAL":
					// For servers older than 0.13, or of unknown version, every DECIMAL maps to
					// Decimal. Otherwise it follows the precision and scale rules: decimal(9,0)
					// becomes Int, decimal(18,0) Long, decimal(15,4) Double and decimal(16,4)
					// Decimal.
					if (VersionLessThanV13)
					{
						AddColumnToTable(table, columnName, columnDataType, DataValueType.Decimal);
					}
					else if (precision <= 9 && scale == 0)
					{
						AddColumnToTable(table, columnName, columnDataType, DataValueType.Int);
					}
					else if (precision <= 18 && scale == 0)
					{
						AddColumnToTable(table, columnName, columnDataType, DataValueType.Long);
					}
					else if (precision <= 15)
					{
						AddColumnToTable(table, columnName, columnDataType, DataValueType.Double);
					}
					else
					{
						AddColumnToTable(table, columnName, columnDataType, DataValueType.Decimal);
					}
					break;
				case "STRING":
					AddColumnToTable(table, columnName, columnDataType, DataValueType.String);
					break;
				case "VARCHAR":
				case "CHAR":
					AddColumnToTable(table, columnName, columnDataType, DataValueType.String,
						charOctetLength);
					break;
				case "BOOLEAN":
					AddColumnToTable(table, columnName, columnDataType, DataValueType.Bool);
					break;
				case "DATE":
					AddColumnToTable(table, columnName, columnDataType,
						DataValueType.Date);
					break;
				case "TIMESTAMP":
					AddColumnToTable(table, columnName, columnDataType,
						DataValueType.DateTime);
					break;
				case "BINARY":
					AddColumnToTable(table, columnName, columnDataType,
						DataValueType.Binary);
					break;
				default: typeFoundAndMapped = false; break;
			}
			return typeFoundAndMapped;
		}

		/// <summary>
		/// Returns the cached server version, or opens a connection and parses
		/// DataSourceProductVersion from the DataSourceInformation metadata. A failure to open or
		/// read metadata returns null without caching, so later calls try again.
		/// </summary>
		private Version RetrieveDataSourceVersion()
		{
			if (dataSourceVersion == null)
			{
				try
				{
					using (OdbcConnection odbcConnection = new OdbcConnection(ConnectionString))
					{
						odbcConnection.ConnectionTimeout = this.adapter.ConnectionTimeout;
						if (TryOpenConnection(odbcConnection) != null)
						{
							return null;
						}

						DataTable dataSourceInfo;
						if (MetadataLoader.GetMetadata(odbcConnection, "DataSourceInformation", out dataSourceInfo, Logger) != null)
						{
							return null;
						}

						var dsInfo = new DataSourceInformation(adapter.GetType().Name, dataSourceInfo);

						var stringBuilder = new StringBuilder();
						int dotCount = 0;
						foreach (var c in dsInfo.DataSourceProductVersion.ToCharArray())
						{
							if (char.IsDigit(c))
							{
								stringBuilder.Append(c);
							}
							else if (c == '.')
							{
								if (dotCount >= 3)
								{
									break;
								}
								stringBuilder.Append(c);
								++dotCount;
							}
						}
						dataSourceVersion = new Version(stringBuilder.ToString());
					}
				}
				catch (OdbcException oex)
				{
					Logger.Info("Failed to get DataSourceInformation.", oex);
					return null;
				}
			}

			return dataSourceVersion;
		}
	}
}
