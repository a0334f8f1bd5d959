/*
 * Connects a Spark SQL adapter to a server over ODBC. Every operation opens its own OdbcConnection
 * from a connection string that the adapter builds. Through that connection the class lists
 * databases, tables and views, including temporary and global temporary views chosen by server
 * version. It maps Spark column type names to platform value types, validates parameterized custom
 * queries, and streams query results into an SBDF table writer. Static helpers do the ODBC work
 * and turn ODBC exceptions into DataAdapterMethodError values. The instance methods add the
 * adapter's timeouts, database name and credentials, and rethrow cancellation only when the token
 * was actually cancelled.
 */
namespace Elteno.Dxp.Data.Adapters.SparkSql
{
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

	using log4net;

	using Elteno.Dxp.Data.Access;
	using Elteno.Dxp.Data.Access.Adapters;
	using Elteno.Dxp.Data.Access.Query;
	using Elteno.Dxp.Data.Adapters.Internals;
	using Elteno.Dxp.Data.Adapters.Internals.Common;
	using Elteno.Dxp.Data.Formats.Sbdf;
using Elteno.Dxp.Data.Formats.Stdf;

	using DbCommandExtensions = Elteno.Dxp.Data.Adapters.Internals.Common.DbCommandExtensions;

	/// <summary>
	/// The connection between a running SparkSqlAdapter and an executable Spark SQL server.
	/// 
	/// Some terminology used in this class:
	///   Database, i.e. a Spark SQL database
	///   DisplayableDatabase, a Database which can be displayed in the data selection dialog, i.e. not a system table.
	///   Table, i.e. a Spark SQL table.
	///     Schema, the schema which the table belongs to, also known as database.
	///     Name, the actual name of a table.
	///     FullName, the name including the database, i.e. [database].[name].
	///   View, i.e. a Spark SQL view.
	///     Name, the actual name of a view.
	/// </summary>
	internal sealed class SparkSqlAdapterConnection : DatabaseAdapterConnection
	{
		/// <summary>
		/// Lists, for each platform value type, the Spark SQL type names that correspond to it;
		/// String and Int have more than one name each.
		/// </summary>
		internal static readonly IDictionary<DataValueType, string[]> TypeMappings = new Dictionary<DataValueType, string[]>
			{
				{ DataValueType.String, new[] { "STRING", "VARCHAR" } },
				{ DataValueType.Int, new[] { "INT", "SMALLINT", "TINYINT" } },
				{ DataValueType.Double, new[] { "DOUBLE" } },
				{ DataValueType.Date, new[] { "DATE" } },
				{ DataValueType.DateTime, new[] { "TIMESTAMP" } },
				{ DataValueType.Long, new[] { "BIGINT" } },
				{ DataValueType.Float, new[] { "FLOAT" } },
				{ DataValueType.Bool, new[] { "BOOLEAN" } },
				{ DataValueType.Decimal, new[] { "DECIMAL" } },
			};

		private static readonly ILog Logger = LogManager.GetLogger(typeof(SparkSqlAdapterConnection));
	    /// <summary>
	    /// Used in CreateValueWriter to spot reader columns that arrive as raw byte arrays, since
	    /// byte[] has no TypeCode of its own.
	    /// </summary>
	    private static readonly Type BytesType = typeof(byte[]);

		private readonly SparkSqlAdapter adapter;

		/// <summary>
		/// May be null; ExecuteQueryCore then reports the current Windows identity as the database
		/// user instead of a username.
		/// </summary>
		private readonly AdapterCredentialsValue credentials;

		public SparkSqlAdapterConnection(SparkSqlAdapter adapter, IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials)
			: base(executionContext)
			{
			this.adapter = adapter;
			this.credentials = credentials;
		}

		/// <summary>
		/// Rebuilt by the adapter on every read, so each new OdbcConnection reflects the current
		/// credentials and execution context.
		/// </summary>
		private string ConnectionString
			{
			get { return this.adapter.BuildConnectionString(this.credentials, this.ExecutionContext); }
		}

		/// <summary>
		/// Tries to open the specified connection and returns any error that might occur.
		/// </summary>
		/// <param name="connection">Connection to open.</param>
		/// <param name="connectionTimeout">Timeout for the connection to open (in seconds).</param>
		/// <returns>Error that occurred or null in case no error occurred.</returns>
		internal static DataAdapterMethodError TryOpenConnection(OdbcConnection connection, int connectionTimeout)
		{
			try
			{
				// The timeout must be set before Open for it to apply to this attempt. On success
				// the connection is left open, and the caller owns and disposes it.
				connection.ConnectionTimeout = connectionTimeout;
				connection.Open();
				return null;
			}
			catch (OdbcException ex)
			{
				Logger.Debug("Failed to connect.", ex);

				// An ODBC exception without error records cannot be classified by native code, so
				// only its message is reported as an unknown connection error.
				if (ex.Errors == null || ex.Errors.Count == 0)
				{
					return DataAdapterMethodError.CreateConnectionUnknownError(ex.Message);
				}

				return CreateConnectionError(ex);
			}
		}

		/// <summary>
		/// Creates a connection using the specified connection string and retrieves the name of all databases.
		/// </summary>
		/// <param name="connectionString">Connection string.</param>
		/// <param name="connectionTimeout">Timeout for the connection to open (in seconds).</param>
		/// <param name="databases">Receives the names of all databases.</param>
		/// <returns>Error that occurred or null in case no error occurred.</returns>
		internal static DataAdapterMethodError ConnectAndGetDatabaseNames(string connectionString, int connectionTimeout, out List<string> databases)
		{
			try
			{
				// Assigned before opening so that the out parameter is set on every path. If
				// opening fails the caller gets this empty list; if an OdbcException is thrown it
				// gets null.
				databases = new List<string>();
				using (var connection = new OdbcConnection(connectionString))
				{
					DataAdapterMethodError error = TryOpenConnection(connection, connectionTimeout);
					if (error != null)
					{
						return error;
					}

					using (OdbcCommand command = connection.CreateCommand())
					{
						command.CommandText = "SHOW DATABASES";
						command.CommandType = CommandType.Text;
						// A fixed 1800-second limit that does not use the adapter's
						// CommandTimeout; the same value appears in the other metadata commands in
						// this class.
						command.CommandTimeout = 1800;

						using (OdbcDataReader reader = command.ExecuteReader())
						{
							while (reader.Read())
							{
								// Only the first column of each SHOW DATABASES row is read, and it
								// is taken as the database name.
								string databaseName = reader.GetString(0);
								databases.Add(databaseName);
							}
						}
					}
				}
			}
			catch (OdbcException ex)
			{
				Logger.Debug("Failed to connect and get database names.", ex);
				databases = null;
				return CreateConnectionError(ex);
			}

			return null;
		}

		protected override DataAdapterMethodError GetTablesCore(CancellationToken cancellationToken, out IReadOnlyList<TableIdentifier> tables)
		{
			var tablesBuilder = new List<TableIdentifier>();
			// The lambda fills tablesBuilder as it runs, so the list is only exposed to the caller
			// after the call reports no error.
			DataAdapterMethodError error = CancellationHelper.Execute(cancellationToken, () => this.GetTablesCoreImpl(tablesBuilder));
			if (error != null)
			{
				// On error the out value is null rather than a partial list.
				tables = null;
				return error;
			}

			tables = tablesBuilder.AsReadOnly();
			return null;
		}

		protected override DataAdapterMethodError GetTableSchemasCore(CancellationToken cancellationToken, IEnumerable<TableIdentifier> tables, out IReadOnlyList<DataTableSchema> tableSchemas)
		{
			var schema = new MutableDataSchema();
			DataAdapterMethodError error = CancellationHelper.Execute(cancellationToken, () => this.GetTableSchemaCoreImpl(tables, schema));
			if (error != null)
			{
				tableSchemas = null;
				return error;
			}

			// return schema information for the selected tables
			tableSchemas = schema.AsImmutable().Tables.ToList();
			// Tables appear in the order they were added to the mutable schema by
			// GetTableSchemaCoreImpl.
			return null;
		}

		protected override DataAdapterMethodError GetTableRelationsCore(CancellationToken cancellationToken, IEnumerable<TableIdentifier> tables, bool recursive, out IReadOnlyList<DataRelationSchema> relations)
		{
			// return an empty relation list
			relations = new MutableDataSchema().AsImmutable().Relations.ToList();
			// The schema is new and empty, so the result is always an empty list; the tables and
			// recursive arguments are not consulted.
			return null;
		}

		protected override DataAdapterMethodError GetAdapterSchemaInfoCore(CancellationToken cancellationToken, DataSchema dataSchema, out AdapterSchemaInfo adapterSchemaInfo)
		{
			// No adapter-specific schema information is produced, and this is not treated as an
			// error.
			adapterSchemaInfo = null;
			return null;
		}

		protected override DataAdapterMethodError ValidateCustomQueryCore(CancellationToken cancellationToken, string name, string query, SqlParameterCollection parameters, out DataTableSchema schema)
		{
			schema = null;

			// Wrapping makes the server describe the result without returning rows. For example,
			// query "SELECT a FROM t" with name "Q" becomes "SELECT * FROM (SELECT a FROM t) AS Q
			// WHERE 1 = 0".
			string testQuery = $"SELECT * FROM ({query}) AS {name} WHERE 1 = 0";
			// Placeholders are rewritten and checked before any connection is opened, so an
			// unknown parameter name fails without contacting the server.
			DataAdapterMethodError error = MapAndValidateParameters(testQuery, parameters, out string commandText, out IEnumerable<KeyValuePair<string, SqlParameterValue>> usedParameters);
			if (error != null)
			{
				return error;
			}

			try
			{
				if (Logger.IsDebugEnabled)
				{
					Logger.DebugFormat(CultureInfo.InvariantCulture, "Running Spark SQL custom query validation: {0}", commandText);
					Logger.Debug("Parameters:");
					foreach (KeyValuePair<string, SqlParameterValue> parameterPair in parameters)
					{
						// Only the first value of each declared parameter is logged, which matches
						// the single value later bound for it.
						object value = parameterPair.Value.Values.FirstOrDefault(); 
						Logger.DebugFormat(CultureInfo.InvariantCulture, "Name = '{0}; Value = '{1}'", parameterPair.Key, value ?? "Null value");
					}
				}

				using (var connection = new OdbcConnection(this.ConnectionString))
				{
					error = TryOpenConnection(connection, this.adapter.ConnectionTimeout);
					if (error != null)
					{
						return error;
					}

					var stopwatch = Stopwatch.StartNew();
					// Disposing the registration at the end of the using block stops a late
					// cancellation from touching a disposed command.
					using (OdbcCommand command = connection.CreateCommand())
					using (cancellationToken.Register(() => command.TryCancel(Logger)))
					{
						command.CommandType = CommandType.Text;
						command.CommandTimeout = this.adapter.CommandTimeout;
						// The text holds positional ? markers in place of the ?name placeholders,
						// one per occurrence, in the order usedParameters lists them.
						command.CommandText = commandText;

						// Add the parameters.
						error = AssignParameterValues(command, usedParameters);
						if (error != null)
						{
							return error;
						}

						// With the WHERE 1 = 0 filter the reader yields no rows; only its schema
						// table is used to build the column list.
						using (OdbcDataReader reader = command.ExecuteReader())
						{
							var tableSchema = new MutableDataTableSchema(name, name);
							DataTable schemaTable = reader.GetSchemaTable();
							// Columns are mapped through the provider type id rather than through
							// the .NET field type; any unmapped column turns the whole validation
							// into an error.
							error = MapColumnsFromCustomQueryToDxp(connection, tableSchema, schemaTable);
							if (error != null)
							{
								return error;
							}

							schema = tableSchema.AsImmutable();
							stopwatch.Stop();

							if (Logger.IsDebugEnabled)
							{
								Logger.DebugFormat(CultureInfo.InvariantCulture, "Spark SQL custom query validation completed in {0} ms. Retrieved {1} columns.", stopwatch.ElapsedMilliseconds, reader.FieldCount);
							}
						}
					}
				}
			}
			catch (OdbcException ex)
			{
				// If the token was cancelled, the cancellation exception wins over the ODBC error
				// that the cancelled command produced.
				cancellationToken.ThrowIfCancellationRequested();
				if (Logger.IsErrorEnabled)
				{
					Logger.Error(string.Format(CultureInfo.InvariantCulture, "Cannot execute valid query: {0}", query), ex);
				}

				// The error carries the caller's original query text rather than the wrapped,
				// parameterized command.
				return DataAdapterMethodError.CreateUnknownExternalQueryError(ex.Message, query);
			}
			catch (Exception)
			{
				// Make sure that we report cancellation as an exceptions only if there have been a cancellation.
				cancellationToken.ThrowIfCancellationRequested();
				throw;
			}

			return null;
		}

		/// <summary>
		/// Queries the server using the SQL query given by <paramref name="query"/> and writes the results to
		/// <paramref name="resultWriter"/>.
		/// </summary>
		/// <param name="query">The query to execute.</param>
		/// <param name="schema">The schema of the data that will be created.</param>
		/// <param name="resultWriter">The object that will be given the result of the query.</param>
		/// <param name="cancellationToken">A cancellation token that may be used to cancel ongoing operations.</param>
		/// <param name="logContext">The logging context.</param>
		/// <returns>An object describing the error that occurred during the query, or <c>null</c> if no error occurred.</returns>
		protected override DataAdapterMethodError ExecuteQueryCore(SqlQuery query, AdapterDataSchema schema, QueryResultWriter resultWriter, CancellationToken cancellationToken, IDictionary<string, string> logContext)
		{
			var columnRuntimeTypes = new List<Type>();
			// Also fills columnRuntimeTypes as a side effect. QueryExecution later indexes that
			// list by result column position, so its order must match the columns the formatted
			// query returns.
			StdfTableMetadata tableMetadata = TypeInformation.GetSbdfTableMetadata(query, columnRuntimeTypes);

			// A null result means the query cannot be expressed for Spark SQL, and it is reported
			// as a transformation error before anything is sent.
			SqlQuery transformedQuery = SparkSqlQueryTransformer.Transform(query);
			if (transformedQuery == null)
			{
				return DataAdapterMethodError.CreateQueryTransformationError();
			}

			string queryString = SparkSqlQueryFormatter.FormatQuery(transformedQuery, schema.DataSchema, this.adapter.System);
			if (Logger.IsDebugEnabled)
			{
				Logger.DebugFormat(CultureInfo.InvariantCulture, "Running Spark SQL query: {0}", queryString);
			}

			// These attributes describe the source to the query tracker: the user, the adapter's
			// database and its data source.
			var dataSourceInfo = new ReadOnlyAttributes(
				new Dictionary<string, string>
				{
					{ "DatabaseUser", this.credentials != null ? this.credentials.Username : DotNetRuntime.GetCurrentWindowsIdentityName() },
					{ "Database", this.adapter.Database },
					{ "Server", this.adapter.DataSource },
				});

			QueryExecutionInfo queryExecutionInfo = new MutableQueryExecutionInfo
			{
				QueryString = queryString,
				DataSourceType = this.adapter.TypeIdentifier,
				DataSourceInfo = dataSourceInfo,
				LogContext = new ReadOnlyAttributes(logContext),
			}.AsImmutable();

			// The tracker service runs the callback and hands it a diagnostics object, which
			// QueryExecution fills with column and row counts.
			return this.ExecutionContext.GetService<INativeQueryTrackerService>().ExecuteQuery(
				queryExecutionInfo,
				executionDia => this.QueryExecution(query, queryString, columnRuntimeTypes, tableMetadata, resultWriter, executionDia, cancellationToken),
				cancellationToken);
		}

		private static DataAdapterMethodError GetMetadata(DbConnection connection, string collectionName, string[] restrictions, out DataTable dataTable)
		{
			try
			{
				if (Logger.IsDebugEnabled)
				{
					Logger.DebugFormat(
						CultureInfo.InvariantCulture,
						"Retrieving  metadata for '{0}' with restrictions '{1}'.",
						collectionName,
						restrictions != null ? string.Join(",", restrictions) : "NULL");
				}

				var stopwatch = Stopwatch.StartNew();
				// A null or empty restriction array uses the overload without restrictions.
				// Restrictions are positional, so a null entry such as the first one used by
				// callers leaves that level unfiltered.
				dataTable = restrictions != null && restrictions.Length > 0 ? connection.GetSchema(collectionName, restrictions) : connection.GetSchema(collectionName);
				stopwatch.Stop();

				if (Logger.IsDebugEnabled)
				{
					Logger.DebugFormat(
						CultureInfo.InvariantCulture,
						"Retrieved metadata for '{0}' with restrictions '{1}'. {2} columns and {3} records retrieved in {4} ms.",
						collectionName,
						restrictions != null ? string.Join(",", restrictions) : "NULL",
						dataTable.Columns.Count,
						dataTable.Rows.Count,
						stopwatch.ElapsedMilliseconds);
				}

				// Trace logging dumps the whole metadata table, one comma-separated line per row,
				// which can be large for column collections.
				if (Logger.IsTraceEnabled())
				{
					var sb = new StringBuilder();
					sb.AppendFormat(CultureInfo.CurrentCulture, "The columns is :{0}\r\n", string.Join(",", dataTable.Columns.Cast<DataColumn>().Select(s => s.ColumnName).ToArray()));
					sb.AppendFormat(CultureInfo.CurrentCulture, "{0}:\r\n", "The table content is");

					foreach (DataRow row in dataTable.Rows)
					{
						var rowsb = new StringBuilder();
						foreach (DataColumn column in dataTable.Columns)
						{
							rowsb.AppendFormat(CultureInfo.CurrentCulture, "{0},", ToStringValue(row[column.ColumnName]));
						}

						// Drops the trailing comma that the inner loop appends after the last
						// value.
						sb.AppendFormat(CultureInfo.CurrentCulture, "{0}\r\n", rowsb.ToString().Substring(0, rowsb.Length - 1));
					}

					Logger.TraceFormat("The metadata retrieved for Spark SQL is: \r\n{0}", sb);
				}

				return null;
			}
			catch (OdbcException ex)
			{
				dataTable = null;

				Logger.InfoFormat(
					"Failed to read metedata information from Spark SQL for '{0}' with restrictions '{1}'. Error message: '{2}'",
					collectionName,
					restrictions != null ? string.Join(",", restrictions) : "NULL",
					ex.Message);

				// Failures are logged at Info level and returned as errors, not thrown.
				return DataAdapterMethodError.CreateUnknownExternalError(ex.Message);
			}
		}

		/// <summary>
		/// Builds, once per column, a delegate that casts a reader value to the type the SBDF
		/// writer expects for that column. The outer switch picks the schema type and the inner
		/// test picks the reader type. Pairs not listed here fall through to Convert.ChangeType at
		/// the end.
		/// </summary>
		private static Action<object> CreateValueWriter(SbdfTableWriter writer, Type runtimeColumnType, Type schemaColumnType)
		{
			TypeCode schemaTypeCode = Type.GetTypeCode(schemaColumnType);
			TypeCode runtimeTypeCode = Type.GetTypeCode(runtimeColumnType);

			switch (schemaTypeCode)
				{
				case TypeCode.Double:
					switch (runtimeTypeCode)
					{
						case TypeCode.Double:
							return o => writer.AddValue((double)o);
						case TypeCode.Decimal:
							// Unboxing requires the exact boxed type, so a decimal is unboxed
							// first and then converted; for example 1.25m becomes 1.25.
							return o => writer.AddValue((double)(decimal)o);
						case TypeCode.Int64:
							return o => writer.AddValue((double)(long)o);
					}

					break;
				case TypeCode.String:
					if (runtimeTypeCode == TypeCode.String)
					{
						return o => writer.AddValue((string)o);
						}
					else if (runtimeColumnType == BytesType)
						{
						return o =>
							{
								// The bytes are decoded with the platform default encoding; no
								// charset from the server is consulted.
								var sb = Encoding.Default.GetString((byte[])o);
								writer.AddValue(sb);
							};
					}

					break;
				case TypeCode.DateTime:
					switch (runtimeTypeCode)
					{
						case TypeCode.DateTime:
							return o => writer.AddValue((DateTime)o);
						case TypeCode.String:
							// DateTime.TryParse without a provider uses the current culture, so
							// the same text can parse differently on machines with different
							// regional settings.
							return o =>
								{
								// A string that does not parse as a date is written as a missing
								// value, the same as a null cell.
								if (DateTime.TryParse(o.ToString(), out DateTime date))
								{
									writer.AddValue(date);
								}
								else
								{
									// This is the same invalid-value marker that QueryExecution
									// writes for DBNull cells.
									writer.AddValue(StdfValueType.Int.InvalidValue);
								}
							};
					}

					break;
					case TypeCode.Boolean:
					// Parhaps Tinyint type in Spark sql.
					switch (runtimeTypeCode)
						{
						case TypeCode.Boolean:
							return o => writer.AddValue((bool)o);

						case TypeCode.Int16:
							// Any non-zero number is true; for example 2 becomes true and 0
							// becomes false.
							return o => writer.AddValue((short)o != 0);

						case TypeCode.Int32:
							return o => writer.AddValue((int)o != 0);

						case TypeCode.String: // According to http://msdn.microsoft.com/en-us/library/ms187746.aspx.
							return o =>
								{
								string s = (string)o;
								// True unless the string is null or empty, equals "0", or its
								// upper-cased first character is F or N. For example "false" and
								// "no" give false, while "1", "yes" and "T" give true.
								bool value = !string.IsNullOrEmpty(s) && !s.Equals("0", StringComparison.Ordinal) && !"FN".ContainsOrdinal(s.Substring(0, 1).ToUpperInvariant());
								writer.AddValue(value);
								};
					}

					break;
				case TypeCode.Single:
					if (runtimeTypeCode == TypeCode.Single)
						{
						return o => writer.AddValue((float)o);
					}

					break;
				case TypeCode.Int32:
					switch (runtimeTypeCode)
					{
						// Byte and UInt16 readers have no direct cast here and break out to the
						// Convert.ChangeType fallback.
						case TypeCode.Byte:
						case TypeCode.UInt16:
							break;
						case TypeCode.Int32:
							return o => writer.AddValue((int)o);
						case TypeCode.Int16:
							return o => writer.AddValue((int)(short)o);
						case TypeCode.SByte:
							return o => writer.AddValue((int)(sbyte)o);
						case TypeCode.Decimal:
							// The decimal-to-int conversion drops the fraction, so 12.7m becomes
							// 12; a value outside the int range throws OverflowException.
							return o => writer.AddValue((int)(decimal)o);
					}

					break;
				case TypeCode.Int64:
					switch (runtimeTypeCode)
					{
						case TypeCode.Int64:
							return o => writer.AddValue((long)o);
						case TypeCode.Decimal:
							// Same truncation as the Int32 case, within the long range.
							return o => writer.AddValue((long)(decimal)o);
					}

					break;
				case TypeCode.Decimal:
					if (runtimeTypeCode == TypeCode.Decimal)
					{
						return o => writer.AddValue((decimal)o);
					}

					break;
			}

			if (Logger.IsDebugEnabled)
			{
				Logger.DebugFormat(CultureInfo.InvariantCulture, "Convert data value from type '{0}' to type '{1}' by default conversion.", runtimeColumnType.Name, schemaColumnType.Name);
			}

			// Fallback for every pair not matched above, for example a Double schema column read
			// as Int32. ChangeType uses the invariant culture and throws if the value cannot be
			// converted.
			return value =>
				{
				object convertValue = Convert.ChangeType(value, schemaColumnType, CultureInfo.InvariantCulture);
				writer.AddValue(convertValue);
			};
		}

		private static DataAdapterMethodError CreateConnectionError(OdbcException ex)
		{
			// Only the first ODBC error record decides the result, because every branch of the
			// switch returns.
			foreach (OdbcError error in ex.Errors)
			{
				switch (error.NativeError)
				{
					// Native error 34 is reported as a host error, 35 and 38 as login errors, and
					// any other code as an unknown connection error.
					case 34:
						return DataAdapterMethodError.CreateConnectionHostError(ex.Message);
					case 35:
					case 38:
						return DataAdapterMethodError.CreateConnectionLoginError(ex.Message);
					default:
						return DataAdapterMethodError.CreateConnectionUnknownError(ex.Message);
				}
			}

			return DataAdapterMethodError.CreateConnectionUnknownError(ex.Message);
		}

		/// <summary>
		/// Maps information about Spark SQL columns to Elteno DataTableSchema.
		/// </summary>
		/// <param name="tableInfo">Information about the columns obtained from the Columns metadata collection.</param>
		/// <param name="table">The table to add the columns to.</param>
		private static void MapColumnsFromSparkSqlToDxp(IEnumerable<DataRow> tableInfo, MutableDataTableSchema table)
		{
			// An empty or null column collection leaves the table without columns, and it is not
			// reported as an error.
			if (tableInfo == null || !tableInfo.Any())
			{
				return;
			}

			foreach (DataRow column in tableInfo)
			{
				var columnName = (string)column["COLUMN_NAME"];
				var columnType = ((string)column["TYPE_NAME"]).ToUpperInvariant();
				// A DBNull size or digit count becomes 0. For DECIMAL, precision 0 with scale 0
				// maps to the Decimal value type.
				var precision = column["COLUMN_SIZE"] is DBNull ? 0 : Convert.ToInt32(column["COLUMN_SIZE"], CultureInfo.InvariantCulture);
				// The cast assumes the driver returns DECIMAL_DIGITS boxed as a short.
				var scale = column["DECIMAL_DIGITS"] is DBNull ? 0 : (short)column["DECIMAL_DIGITS"];
				// An unsupported type name only causes a warning; the column is skipped and the
				// table is still added.
				if (!AddColumnToTable(table, columnName, columnType, precision, scale))
				{
					Logger.WarnFormat(CultureInfo.InvariantCulture, "Column [{0}].[{1}] has unsupported SparkSql type {2}. Not importing column.", columnName, table.Name, columnType);
				}
			}
		}

		/// <summary>
		/// Maps information from the custom query result to Elteno DataTableSchema.
		/// </summary>
		/// <param name="connection">Connection to the Spark SQL server.</param>
		/// <param name="table">The table to add the columns to.</param>
		/// <param name="schemaTable">The table schema from a DataReader object representing the custom query result.</param>
		/// <returns>Null if the column mappings succeeded, otherwise the error that was encountered.</returns>
		private static DataAdapterMethodError MapColumnsFromCustomQueryToDxp(OdbcConnection connection, MutableDataTableSchema table, DataTable schemaTable)
		{
			var builder = new StringBuilder();
			// The heading goes in first and detail lines are appended per unmapped column, so a
			// single error lists all of them.
			builder.AppendLine(Properties.Resources.CustomQueryTypeMappingError);

			bool foundError = false;
			// The DataTypes metadata links the numeric provider type in the schema table to a type
			// name that AddColumnToTable understands.
			DataAdapterMethodError error = GetProviderDatatypeMapping(connection, out var typeDictionary);
			if (error != null)
			{
				return error;
			}

			foreach (DataRow row in schemaTable.Rows)
			{
				var columnName = (string)row["ColumnName"];
				int providerDataTypeId = (int)row["ProviderType"];
				// A missing precision or scale becomes -1. For a DECIMAL column, (-1, -1) fails
				// every scale == 0 test and, since -1 <= 15, maps to Double.
				short precision = row["NumericPrecision"] is DBNull ? (short)-1 : (short)row["NumericPrecision"];
				int scale = row["NumericScale"] is DBNull ? -1 : (short)row["NumericScale"];

				if (typeDictionary.TryGetValue(providerDataTypeId, out var columnType))
				{
					// The bool result is not checked on this path, so a type name found in the
					// dictionary but not handled by AddColumnToTable gives no column and no error.
					AddColumnToTable(table, columnName, columnType, precision, scale);
				}
				else
				{
					if (Logger.IsDebugEnabled)
					{
						Logger.DebugFormat("Unable to map custom query column '{0}' in table '{1}' with provider type '{2}' to a Elteno type.", columnName, table.Name, providerDataTypeId);
					}

					foundError = true;
					builder.AppendFormat(CultureInfo.InvariantCulture, Properties.Resources.CustomQueryTypeMappingDetailedError, columnName, providerDataTypeId)
					.AppendLine();
				}
			}

			// Returns null only if every column's provider type was found in the dictionary.
			return foundError ? DataAdapterMethodError.CreateUnknownExternalError(builder.ToString()) : null;
		}

		private static void AddColumnToTable(MutableDataTableSchema table, string columnName, string externalDataType, DataValueType valueType)
		{
			// The first column with a given name wins; later duplicates are dropped with a
			// warning.
			if (table.Columns.Contains(columnName))
			{
				Logger.Warn(string.Format(CultureInfo.InvariantCulture, "A column with the name {0} already exists in table {1}. Discarding this column.", columnName, table.Name));
			}
			else
			{
				MutableDataColumnSchema column = table.AddColumn(columnName, valueType);
				column.DisplayName = columnName;
				// Keeps the Spark type text as given, for example "varchar" if it arrived in lower
				// case.
				column.Attributes.Add("ExternalDataType", externalDataType);
			}
		}

		private static bool AddColumnToTable(MutableDataTableSchema table, string columnName, string columnType, int precision, int scale)
		{
			bool found = true;

			// The match is case-insensitive and returns false only for type names not listed
			// below.
			switch (columnType.ToUpperInvariant())
			{
				case "BIGINT":
					AddColumnToTable(table, columnName, columnType, DataValueType.Long);
					break;
				case "BINARY":
					AddColumnToTable(table, columnName, columnType, DataValueType.Binary);
					break;
				case "BOOLEAN":
					AddColumnToTable(table, columnName, columnType, DataValueType.Bool);
					break;
				case "STRING":
				case "VARCHAR":
				case "CHAR":
					AddColumnToTable(table, columnName, columnType, DataValueType.String);
					break;
				case "DOUBLE":
					AddColumnToTable(table, columnName, columnType, DataValueType.Double);
					break;
				case "TIMESTAMP":
					AddColumnToTable(table, columnName, columnType, DataValueType.DateTime);
					break;
				case "DATE":
					AddColumnToTable(table, columnName, columnType, DataValueType.Date);
					break;
				case "FLOAT":
					AddColumnToTable(table, columnName, columnType, DataValueType.Float);
					break;
				case "INTEGER":
				case "TINYINT":
				case "INT":
				case "SMALLINT":
					AddColumnToTable(table, columnName, columnType, DataValueType.Int);
					break;
				case "DECIMAL":
					// Worked choices: (0,0) gives Decimal, (9,0) gives Int, (18,0) gives Long,
					// (10,2) gives Double, and (20,4) gives Decimal.
					if (precision == 0 && scale == 0)
					{
						// NOTE: It's not guaranteed that a Elteno Integer can represents the values
						//       returned so a decimal type is used to ensure compatibility.
						AddColumnToTable(table, columnName, columnType, DataValueType.Decimal);
					}
					else if (precision <= 9 && scale == 0)
					{
						AddColumnToTable(table, columnName, columnType, DataValueType.Int);
					}
					else if (precision <= 18 && scale == 0)
					{
						AddColumnToTable(table, columnName, columnType, DataValueType.Long);
					}
					else if (precision <= 15)
					{
						AddColumnToTable(table, columnName, columnType, DataValueType.Double);
					}
					else
					{
						AddColumnToTable(table, columnName, columnType, DataValueType.Decimal);
					}

					break;
				default:
					found = false;
					break;
			}

			return found;
		}

		/// <summary>
		/// Generates a named custom query, validating parameters and generating parameters with constant values.
		/// </summary>
		/// <param name="query">Custom query.</param>
		/// <param name="parameters">Parameters to expand.</param>
		/// <param name="errors">Will contain any parameters processing errors.</param>
		/// <param name="usedParameters">Receives the (possibly) duplicated parameters.</param>
		/// <returns>The expanded query.</returns>
		private static string MapAndValidateParameters(string query, SqlParameterCollection parameters, ICollection<string> errors, out IEnumerable<KeyValuePair<string, SqlParameterValue>> usedParameters)
		{
			// The evaluator below fills this list in match order while Regex.Replace runs. The out
			// parameter refers to the same list, so it is complete once the method returns.
			var temp = new List<KeyValuePair<string, SqlParameterValue>>();
			var counter = 0;
			MatchEvaluator evaluator = match =>
				{
					// Lookup the parameter using its name.
					var name = match.Value.Substring(1);
					if (!parameters.TryGetValue(name, out SqlParameterValue parameter))
					{
						// An unknown name is recorded as an error but still added to the list with
						// a null value, so positions stay aligned with the markers.
						errors.Add(name);
					}

					// The running counter keeps keys unique when a name repeats; "?a ... ?a" gives
					// the keys "a0" and "a1".
					temp.Add(new KeyValuePair<string, SqlParameterValue>(name + counter++, parameter));
					if (parameter != null && parameter.ExternalType != null && parameter.ExternalType.TypeName.ToUpperInvariant() == "TIMESTAMP")
					{
						// A parameter whose external type is TIMESTAMP gets its marker wrapped in
						// single quotes; all others get a bare marker.
						return "'?'";
					}

				// Placeholder for sql parameter.
				return "?";
			};

			if (Logger.IsDebugEnabled && temp.Count != parameters.Count)
			{
				var result = temp.ToDictionary(key => key.Key, value => value.Value);
				IEnumerable<string> missingKeys = parameters.Select(key => key.Key).Except(result.Select(key => key.Key));
				var missingKeyString = string.Join(", ", missingKeys);

				Logger.DebugFormat(CultureInfo.InvariantCulture, "The following explicitly declared parameter(s) '{0}' did not map to any parameter(s) in the supplied query '{1}'", missingKeyString, query);
			}

			usedParameters = temp;

			// The pattern needs a letter right after the ?, so a lone ? or ?1 is left unchanged;
			// matching ignores case.
			return Regex.Replace(query, @"\?[a-z]+[a-z0-9_]*(\.[a-z]+[a-z0-9_]*)*", evaluator, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
		}

		private static void AssignParameterValues(OdbcCommand command, Dictionary<string, SqlConstantValue> parameters, ICollection<KeyValuePair<string, SqlConstantValue>> errors)
		{
			// Add the parameters.
			foreach (KeyValuePair<string, SqlConstantValue> parameter in parameters)
			{
				// Each expected value type is mapped to one OdbcType. A type not listed here, or a
				// null one, is collected in errors and its parameter is not added.
				DataValueType valueExpectedType = parameter.Value.ExpectedType;
				OdbcType type;
				if (DataValueType.Int.Equals(valueExpectedType))
				{
					type = OdbcType.Int;
				}
				else if (DataValueType.String.Equals(valueExpectedType))
				{
					type = OdbcType.Text;
				}
				else if (DataValueType.Binary.Equals(valueExpectedType))
				{
					type = OdbcType.Binary;
				}
				else if (DataValueType.Long.Equals(valueExpectedType))
				{
					type = OdbcType.BigInt;
				}
				else if (DataValueType.Bool.Equals(valueExpectedType))
				{
					type = OdbcType.Bit;
				}
				else if (DataValueType.DateTime.Equals(valueExpectedType))
				{
					type = OdbcType.DateTime;
				}
				else if (DataValueType.Time.Equals(valueExpectedType))
				{
					type = OdbcType.Time;
				}
				else if (DataValueType.Date.Equals(valueExpectedType))
				{
					type = OdbcType.Date;
				}
				else if (DataValueType.Double.Equals(valueExpectedType))
				{
					type = OdbcType.Double;
				}
				else if (DataValueType.Decimal.Equals(valueExpectedType))
				{
					type = OdbcType.Decimal;
				}
				else if (DataValueType.Float.Equals(valueExpectedType))
				{
					type = OdbcType.Real;
				}
				else
				{
					if (Logger.IsDebugEnabled)
					{
						Logger.DebugFormat(CultureInfo.InvariantCulture, "Unable to add prepared statement parameter '{0}' of type '{1}'", parameter.Key, valueExpectedType != null ? valueExpectedType.ToString() : "Unknown");
					}

					errors.Add(parameter);
					continue;
				}

				if (Logger.IsDebugEnabled)
				{
					Logger.DebugFormat(CultureInfo.InvariantCulture, "Added prepared statement parameter '{0}' of type '{1}'", parameter.Key, type);
				}

				// The ODBC provider binds parameters by position to ? markers rather than by name,
				// so the order of additions must match the markers in the command text.
				var oleParameter = new OdbcParameter(parameter.Key, type);
				oleParameter.Value = parameter.Value.BoxedValue;

				command.Parameters.Add(oleParameter);
			}
		}

		/// <summary>
		/// Assigns the parameters and prepares them.
		/// </summary>
		/// <param name="command">OdbcCommand to add parameters to.</param>
		/// <param name="parameters">Parameters to expand.</param>
		/// <returns>Null if the parameters processed successfully; Otherwise an error.</returns>
		private static DataAdapterMethodError AssignParameterValues(OdbcCommand command, Dictionary<string, SqlConstantValue> parameters)
		{
			var errors = new List<KeyValuePair<string, SqlConstantValue>>();
			// Errors are collected before anything is reported, so the resulting message names
			// every parameter with an unsupported type.
			AssignParameterValues(command, parameters, errors);

			if (errors.Count > 0)
			{
				var builder = new StringBuilder();
				builder.AppendLine(Properties.Resources.CustomQueryParameterAssignmentError);
				foreach (KeyValuePair<string, SqlConstantValue> error in errors)
				{
					builder
					.AppendFormat(CultureInfo.InvariantCulture, Properties.Resources.CustomQueryParameterAssignmentDetailedError, error.Key, error.Value.BoxedValue)
					.AppendLine();
				}

				// The command text and the detailed message are passed in the opposite order to
				// the other query error calls in this class.
				return DataAdapterMethodError.CreateUnknownExternalQueryError(command.CommandText, builder.ToString());
			}

			// Prepare runs only when every parameter was added.
			command.Prepare();
			return null;
		}

		/// <summary>
		/// Assigns the parameters and prepares them.
		/// </summary>
		/// <param name="command">OdbcCommand to add parameters to.</param>
		/// <param name="parameters">Parameters to expand.</param>
		/// <returns>Null if the parameters processed successfully; Otherwise an error.</returns>
		private static DataAdapterMethodError AssignParameterValues(OdbcCommand command, IEnumerable<KeyValuePair<string, SqlParameterValue>> parameters)
		{
			var builder = new StringBuilder();
			builder.AppendLine(Properties.Resources.CustomQueryNoValueAssignedError);

			bool hasError = false;
			var m = new Dictionary<string, SqlConstantValue>();
			foreach (KeyValuePair<string, SqlParameterValue> parameter in parameters)
			{
				// A parameter with no values fails; one with several values binds only its first.
				if (parameter.Value.Values.Count > 0)
				{
					// Adding to the dictionary cannot clash on keys, because
					// MapAndValidateParameters makes each key unique with its counter.
					m.Add(parameter.Key, parameter.Value.AsSqlConstantValues().First());
				}
				else
				{
					hasError = true;
					builder.AppendFormat(CultureInfo.InvariantCulture, Properties.Resources.CustomQueryParameterMismatchDetailedError, parameter.Key).AppendLine();
				}
			}

			// Type mapping and Prepare run only if every parameter has a value; otherwise the
			// missing-value error is returned and the command is left without parameters.
			return !hasError ? AssignParameterValues(command, m) : DataAdapterMethodError.CreateUnknownExternalError(builder.ToString());
		}

		/// <summary>
		/// Generates a named custom query using '?[param_name](.property_name)' as parameter placeholders, validating parameters and generating parameters with constant values.
		/// </summary>
		/// <param name="query">Custom query.</param>
		/// <param name="parameters">Parameters to expand.</param>
		/// <param name="parameterizedQuery">Receives the parameterized query.</param>
		/// <param name="usedParameters">Receives the parameter names and their values.</param>
		/// <returns>Null if the query processed successfully; The error that prevented the query from being processed.</returns>
		private static DataAdapterMethodError MapAndValidateParameters(string query, SqlParameterCollection parameters, out string parameterizedQuery, out IEnumerable<KeyValuePair<string, SqlParameterValue>> usedParameters)
		{
			var errors = new List<string>();
			// Rewriting runs fully even when names are missing, so the error message can list
			// every unknown parameter at once.
			parameterizedQuery = MapAndValidateParameters(query, parameters, errors, out usedParameters);

			if (errors.Count == 0)
			{
				return null;
			}

			if (Logger.IsDebugEnabled)
			{
				foreach (string error in errors)
				{
					Logger.DebugFormat(CultureInfo.InvariantCulture, "SQL parameter missmatch '{0}.", error);
				}
			}

			var errorBuilder = new StringBuilder();
			errorBuilder.AppendLine(Properties.Resources.CustomQueryParameterMismatch);
			foreach (string error in errors)
			{
				errorBuilder.AppendFormat(CultureInfo.InvariantCulture, Properties.Resources.CustomQueryParameterMismatchDetailedError, error).AppendLine();
			}

			// The error carries the query as it was passed in, which for custom query validation
			// is the wrapped test query.
			return DataAdapterMethodError.CreateUnknownExternalQueryError(query, errorBuilder.ToString());
		}

		/// <summary>
		/// Gets the mapping of the provider specific datatypes to proper datatypes names.
		/// </summary>
		/// <param name="connection">The OdbcConnection.</param>
		/// <param name="dictionary">Providers datatypes mapped dictionary.</param>
		/// <returns>Null if mapping succeeded; Otherwise the error that occured.</returns>
		private static DataAdapterMethodError GetProviderDatatypeMapping(OdbcConnection connection, out Dictionary<int, string> dictionary)
		{
			dictionary = new Dictionary<int, string>();

			// Reads the DataTypes metadata collection of the open connection; its failure is
			// passed straight back to the caller.
			DataAdapterMethodError error = GetMetadata(connection, "DataTypes", null, out DataTable table);
			if (error != null)
			{
				return error;
			}

			// Map the provider datatype id to datatype name.
			foreach (var type in from row in table.Rows.Cast<DataRow>()
								where !(row["ProviderDbType"] is DBNull)
								orderby (int)row["ProviderDbType"]
								select new
								{
									// Rows are sorted by provider type id; rows with a DBNull id
									// are skipped, and the first name seen for each id is the one
									// kept.
									ProviderDbType = (int)row["ProviderDbType"],
									TypeName = row["TypeName"].ToString(),
								})
			{
				// exclude duplicates
				if (!dictionary.ContainsKey(type.ProviderDbType))
				{
					dictionary.Add(type.ProviderDbType, type.TypeName);
				}
			}

			return null;
		}

		private static string ToStringValue(object value)
		{
			return value != null ? value.ToString() : string.Empty;
		}

		private static string QuoteIdentifier(string identifier)
		{
			// Wraps in backticks and doubles any backtick inside, so a`b becomes `a``b`; null
			// gives ``.
			return "`" + (identifier ?? string.Empty).Replace("`", "``") + "`";
		}

		private static void AddTempTablesToList(OdbcConnection connection, List<TableIdentifier> tablesBuilder)
		{
			using (OdbcCommand command = connection.CreateCommand())
			{
				// Lists the current database's tables; only rows flagged as temporary are added.
				command.CommandText = "SHOW TABLES";
				command.CommandType = CommandType.Text;
				command.CommandTimeout = 1800;

				using (OdbcDataReader reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						// The result columns are read by name, so the server must return tableName
						// and isTemporary columns.
						var tableName = (string)reader["tableName"];
						var isTempTable = (bool)reader["isTemporary"];

						if (isTempTable)
						{
							var attributes = new Dictionary<string, string>();
							attributes["TableType"] = "TEMPTABLE";
							// The display group is the fixed label "Temporary tables", and the
							// TEMPTABLE type later selects the #temp column lookup.
							tablesBuilder.Add(new TableIdentifier(tableName, tableName, "Temporary tables", attributes));
						}
					}
				}
			}
		}

		private static void AddTempViewsToList(OdbcConnection connection, List<TableIdentifier> tablesBuilder)
		{
			using (OdbcCommand command = connection.CreateCommand())
			{
				command.CommandText = "SHOW TABLES";
				command.CommandType = CommandType.Text;
				command.CommandTimeout = 1800;

				using (OdbcDataReader reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						var tableName = (string)reader["tableName"];
						var isTempTable = (bool)reader["isTemporary"];

						if (isTempTable)
						{
							var attributes = new Dictionary<string, string>();
							attributes["TableType"] = "TEMPVIEW";
							// Same listing as AddTempTablesToList, but entries are tagged TEMPVIEW
							// and grouped under "Temporary views".
							tablesBuilder.Add(new TableIdentifier(tableName, tableName, "Temporary views", attributes));
						}
					}
				}
			}
		}

		private static void AddGlobalTemporaryViewsToList(OdbcConnection connection, List<TableIdentifier> tablesBuilder)
		{
			// Default database name used when the query below returns no row.
			var database = "global_temp";
			using (OdbcCommand command = connection.CreateCommand())
			{
				// Asks the server to fill in its spark.sql.globalTempDatabase setting. An empty
				// result is filtered out by the WHERE clause and keeps the default.
				command.CommandText = @"SELECT * FROM ( SELECT '${spark.sql.globalTempDatabase}' AS c1) WHERE c1 != ''";
				command.CommandType = CommandType.Text;
				command.CommandTimeout = 1800;

				using (OdbcDataReader reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						database = reader.GetString(0);
					}
				}
			}

			// If the placeholder comes back unchanged, the setting was not filled in, and no
			// global temporary views are listed.
			if (database == "${spark.sql.globalTempDatabase}")
			{
				return;
			}

			using (OdbcCommand command = connection.CreateCommand())
			{
				// The database name is quoted so that names with special characters or backticks
				// stay one identifier.
				command.CommandText = Localization.FormatInvariant(@"SHOW TABLES IN {0}", QuoteIdentifier(database));
				command.CommandType = CommandType.Text;
				command.CommandTimeout = 1800;

				using (OdbcDataReader reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						var tableDatabase = (string)reader["database"];
						var isTempTable = (bool)reader["isTemporary"];

						// Only temporary entries whose database equals the global temporary
						// database are added, compared without regard to case.
						if (isTempTable && string.Equals(tableDatabase, database, StringComparison.OrdinalIgnoreCase))
						{
							var tableName = (string)reader["tableName"];

							var attributes = new Dictionary<string, string>();
							attributes["TableType"] = "GLOBALTEMPVIEW";
							tablesBuilder.Add(new TableIdentifier(tableName, tableName, database, attributes));
						}
					}
				}
			}
		}

		private static Version GetServerVersion(OdbcConnection connection)
		{
			var version = new Version(0, 0, 0, 0);
			try
			{
				if (connection.ServerVersion != null)
				{
					// Only the first two dot-separated parts are used; for example "2.3.1" gives
					// 2.3, and "2.x" gives 2.0.
					var versionDigits = connection.ServerVersion.Split('.');
					var majorVersion = 0;
					if (int.TryParse(versionDigits[0], out majorVersion))
					{
						var minorVersion = 0;

						if (versionDigits.Length > 1 && !int.TryParse(versionDigits[1], out minorVersion))
						{
							minorVersion = 0;
						}

						version = new Version(majorVersion, minorVersion);
						return version;
					}
				}
			}
			catch (InvalidOperationException ex)
			{
				if (Logger.IsDebugEnabled)
				{
					Logger.Debug("Unable to get server version from driver. Trying direct server call.", ex);
				}
			}

			// Reached when ServerVersion is null or its first part is not a number, as well as
			// after the exception above.
			using (OdbcCommand command = connection.CreateCommand())
			{
				command.CommandText = "SELECT * FROM SPARK.spark_system.spark_system WHERE envkey LIKE 'sys.env.server.version'";
				command.CommandType = CommandType.Text;
				command.CommandTimeout = 1800;

				using (OdbcDataReader reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						var versionString = reader.GetString(1);
						// The value is read from the second column. If several rows are returned,
						// the last one decides the result, and a string that fails to parse sets
						// the version to null.
						var isVersionParsed = Version.TryParse(versionString, out version);
						if (!isVersionParsed && Logger.IsDebugEnabled)
						{
							Logger.Debug($"Unable to parse server version from string {versionString}");
						}
					}
				}
			}

			return version;
		}

		private DataAdapterMethodError GetTablesCoreImpl(List<TableIdentifier> tablesBuilder)
		{
			try
			{
				using (var connection = new OdbcConnection(this.ConnectionString))
				{
					DataAdapterMethodError error = TryOpenConnection(connection, this.adapter.ConnectionTimeout);
					if (error != null)
					{
						return error;
					}

					// The version decides below which extra listings of temporary objects are
					// added.
					var version = GetServerVersion(connection);

					// The restrictions filter on the adapter's database at the schema level; the
					// catalog level is left unrestricted.
					error = GetMetadata(connection, "Tables", new[] { null, this.adapter.Database }, out DataTable items);
					if (error != null)
					{
						return error;
					}

					foreach (DataRow row in items.Rows)
					{
						// Get the schema and table name.
						var schema = ToStringValue(row["TABLE_SCHEM"]);
						var tableName = ToStringValue(row["TABLE_NAME"]);
						var attributes = new Dictionary<string, string>();
						attributes["TableType"] = ToStringValue(row["TABLE_TYPE"]);

						// The table name is used both as the name and as the display name, and its
						// schema becomes the display group.
						tablesBuilder.Add(new TableIdentifier(tableName, tableName, schema, attributes));
					}

					error = GetMetadata(connection, "Views", new[] { null, this.adapter.Database }, out DataTable views);
					if (error != null)
					{
						return error;
					}

					foreach (DataRow row in views.Rows)
					{
						// Get the schema and view name.
						var schema = ToStringValue(row["TABLE_SCHEM"]);
						var tableName = ToStringValue(row["TABLE_NAME"]);
						var attributes = new Dictionary<string, string>();
						attributes["TableType"] = ToStringValue(row["TABLE_TYPE"]);

						tablesBuilder.Add(new TableIdentifier(tableName, tableName, schema, attributes));
					}

					// SHOW TABLES does not include temporary tables prior to version 2.0
					if (version < new Version(2, 0))
					{
						// Before 2.0 temporary entries are tagged as tables; from 2.0 the same
						// SHOW TABLES rows are tagged as views.
						AddTempTablesToList(connection, tablesBuilder);
					}
					else
					{
						AddTempViewsToList(connection, tablesBuilder);
					}

					// in some systems after version 2.1, global temporary views do not show up in SHOW TABLES
					if (version >= new Version(2, 1))
					{
						// Runs in addition to the branch above for versions 2.1 and later.
						AddGlobalTemporaryViewsToList(connection, tablesBuilder);
					}
				}
			}
			catch (OdbcException ex)
			{
				// Any ODBC failure while listing loses all entries gathered so far, since the
				// caller discards the builder on error.
				Logger.Info("Failed to list tables.", ex);
				return DataAdapterMethodError.CreateUnknownExternalError(ex.Message);
			}

			return null;
		}

		private DataAdapterMethodError GetTableSchemaCoreImpl(IEnumerable<TableIdentifier> selectedTables, MutableDataSchema schema)
		{
			try
			{
				using (var connection = new OdbcConnection(this.ConnectionString))
				{
					DataAdapterMethodError error = TryOpenConnection(connection, this.adapter.ConnectionTimeout);
					if (error != null)
					{
						return error;
					}

					foreach (TableIdentifier table in selectedTables)
					{
						// Each selected table becomes a schema table named after its identifier;
						// the DisplayName is what is passed to the server below.
						MutableDataTableSchema tableSchema = schema.AddTable(table.Name, table.DisplayName);
						tableSchema.Attributes.Add("SupportsRelations", bool.TrueString);
						tableSchema.Attributes.Add("CaseInsensitiveCollation", bool.FalseString);
						tableSchema.Attributes.Add("Group", table.DisplayGroup);

						string database;
						// How columns are looked up depends on the TableType attribute set when
						// the tables were listed.
						if (table.Attributes["TableType"] == "GLOBALTEMPVIEW")
						{
							database = table.DisplayGroup;
							using (OdbcCommand command = connection.CreateCommand())
							{
								// DESCRIBE reports a type name but no precision or scale, so a
								// DECIMAL column here always maps to the Decimal value type.
								command.CommandText = Localization.FormatInvariant(@"DESCRIBE {0}.{1}", QuoteIdentifier(database), QuoteIdentifier(table.DisplayName));
								command.CommandType = CommandType.Text;
								command.CommandTimeout = 1800;

								using (OdbcDataReader reader = command.ExecuteReader())
								{
									while (reader.Read())
									{
										// Unsupported type names are dropped silently here, since
										// the bool result is ignored.
										AddColumnToTable(tableSchema, (string)reader["col_name"], (string)reader["data_type"], 0, 0);
									}
								}
							}
						}
						else
						{
							if (table.Attributes["TableType"] == "TEMPTABLE" || table.Attributes["TableType"] == "TEMPVIEW")
							{
								// "#temp" is passed as the schema restriction for session
								// temporary tables and views, and is also recorded as their
								// DATABASE attribute.
								database = "#temp";
								var restrictions = new[] { null, database, table.DisplayName };

								error = GetMetadata(connection, "Columns", restrictions, out DataTable columns);
								if (error != null)
								{
									return error;
								}

								MapColumnsFromSparkSqlToDxp(columns.Rows.Cast<DataRow>(), tableSchema);
							}
							else
							{
								var restrictions = new[] { null, this.adapter.Database, table.DisplayName };
								database = this.adapter.Database;

								error = GetMetadata(connection, "Columns", restrictions, out DataTable columns);
								if (error != null)
								{
									return error;
								}

								MapColumnsFromSparkSqlToDxp(columns.Rows.Cast<DataRow>(), tableSchema);
							}
						}

						// Records the database used for the lookup: the global temporary database,
						// "#temp", or the adapter's database.
						tableSchema.Attributes.Add("DATABASE", database);
					}
				}
			}
			catch (OdbcException ex)
			{
				Logger.Info("Failed to retrieve database schema.", ex);
				return DataAdapterMethodError.CreateUnknownExternalError(ex.Message);
			}

			return null;
		}

		private DataAdapterMethodError QueryExecution(SqlQuery query, string queryString, List<Type> columnRuntimeTypes, StdfTableMetadata tableMetadata, QueryResultWriter resultWriter, NativeQueryExecutionDiagnostics executionDiagnostics, CancellationToken cancellationToken)
		{
			var stopwatch = Stopwatch.StartNew();

			try
			{
				using (var connection = new OdbcConnection(this.ConnectionString))
				{
					DataAdapterMethodError error = TryOpenConnection(connection, this.adapter.ConnectionTimeout);
					if (error != null)
					{
						return error;
					}

					using (OdbcCommand command = connection.CreateCommand())
					using (cancellationToken.Register(() => command.TryCancel(Logger)))
					{
						command.CommandType = CommandType.Text;
						command.CommandTimeout = this.adapter.CommandTimeout;
						command.CommandText = queryString;

						using (OdbcDataReader reader = command.ExecuteReader())
						{
							var count = 0;

							// The writer is acquired only after the query has started returning
							// data.
							SbdfTableWriter tableWriter = resultWriter.AcquireSbdfTableWriter(tableMetadata);

							// Get the current number of data columns
							int numColumns = reader.FieldCount;

							// First, configure the value writers. This will take care of any column type conversions.
							var valueWriters = new List<Action<object>>(numColumns);
							// One writer per column is built up front, so the per-row loop does no
							// type checks. It assumes the result has no more columns than
							// columnRuntimeTypes.
							for (var i = 0; i < numColumns; ++i)
							{
								Type readerColumnType = reader.GetFieldType(i);
								Type adapterColumnType = columnRuntimeTypes[i];
								valueWriters.Add(CreateValueWriter(tableWriter, readerColumnType, adapterColumnType));
							}

							// Carry out the actual data transfer.
							var dataValueArr = new object[numColumns];
							while (reader.Read())
							{
								count++;

								// Read all the values from the current row.
								reader.GetValues(dataValueArr);

								for (var i = 0; i < numColumns; i++)
								{
									// Get the value.
									object dataValue = dataValueArr[i];

									// A database null is written as the invalid-value marker
									// whatever the column type, and the converter is skipped.
									if (dataValue is DBNull)
									{
										// We assume that we can handle null values for all types
										tableWriter.AddValue(StdfValueType.Int.InvalidValue);
										continue;
									}

									// Add the value to the SBDF file using the configured value writer.
									valueWriters[i](dataValue);
								}

								// Allow cancelation during the scanning process.
								cancellationToken.ThrowIfCancellationRequested();
							}

							cancellationToken.ThrowIfCancellationRequested();
							// Disposing the writer completes the SBDF table; this only happens
							// after a full read with no cancellation.
							tableWriter.Dispose();
							stopwatch.Stop();

							// These counts reach the tracker service that ExecuteQueryCore passed
							// this callback to.
							executionDiagnostics.NumberOfColumns = numColumns;
							executionDiagnostics.RecordsReturned = count;
							if (Logger.IsDebugEnabled)
							{
								Logger.DebugFormat(CultureInfo.InvariantCulture, "Spark SQL query completed in {0} ms. Retrieved {1} columns and {2} rows.", stopwatch.ElapsedMilliseconds, numColumns, count);
							}

							return null;
						}
					}
				}
			}
			catch (OdbcException ex)
			{
				// Make sure that we report cancellation as an exception only if there has been an actual cancellation.
				cancellationToken.ThrowIfCancellationRequested();

				if (Logger.IsErrorEnabled)
				{
					Logger.Error(string.Format(CultureInfo.InvariantCulture, "Cannot execute query '{0}', generated from SQLQuery '{1}'", queryString, query), ex);
				}

				// An ODBC exception with this error code is reported as a query timeout; every
				// other code gives a general query error.
				if (ex.ErrorCode == unchecked((int)0x80004005))
				{
					return DataAdapterMethodError.CreateQueryTimeoutError(ex.Message, queryString);
				}

				return DataAdapterMethodError.CreateUnknownExternalQueryError(ex.Message, queryString);
			}
			catch (InvalidOperationException ex)
			{
				// Make sure that we report cancellation as an exceptions only if there have been a cancellation.
				cancellationToken.ThrowIfCancellationRequested();

				// An invalid operation, such as a failed cast inside a value writer or on the
				// reader, is returned as an external error rather than thrown.
				return DataAdapterMethodError.CreateUnknownExternalError(ex.Message);
			}
			catch (Exception)
			{
				// Make sure that we report cancellation as an exceptions only if there have been a cancellation.
				cancellationToken.ThrowIfCancellationRequested();
				// Any other exception is rethrown unchanged once cancellation has been ruled out.
				throw;
			}
		}
	}
}
