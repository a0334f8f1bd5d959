/*
 * Connects the data adapter to a Teradata Aster server over ODBC to list tables, read table
 * schemas, validate custom SQL and run generated queries into an SBDF result. Each operation opens
 * its own OdbcConnection from the connection string the adapter builds with the stored
 * credentials. ODBC failures become DataAdapterMethodError values rather than exceptions, except
 * that a requested cancellation surfaces as OperationCanceledException. Schema reading feeds
 * metadata rows through a type switch into a mutable schema and records each table's schema and
 * table name; query execution later needs that mapping through the adapter schema info. Generated
 * queries pass through a chain of rewrites, get ? markers, are bound as typed ODBC parameters and
 * are streamed row by row through per-column value writers.
 */
using log4net;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access.Query.Visitors;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.TeradataAster.Properties;
using Elteno.Dxp.Data.Formats.Sbdf;
using Elteno.Dxp.Data.Formats.Stdf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Elteno.Dxp.Data.Adapters.TeradataAster
{
	using DataRow = System.Data.DataRow;
	using DataTable = System.Data.DataTable;
	using DataColumn = System.Data.DataColumn;

	internal sealed class TeradataAsterAdapterConnection : DatabaseAdapterConnection
	{
		/// <summary>
		/// Timeout in seconds, as OdbcCommand.CommandTimeout counts it, so 600 is ten minutes; in
		/// this class it is set only on the custom-query validation command.
		/// </summary>
		private const int CommandTimeout = 600;
		private static readonly ILog Logger = LogManager.GetLogger(typeof(TeradataAsterAdapterConnection));

		/// <summary>
		/// Maps each platform value type to the Aster type names that hold it, so several names can
		/// share one value type, for example numeric and double precision both sit under Double.
		/// Names here are lower case, while the column switch further down compares upper-cased
		/// names.
		/// </summary>
		internal static readonly IDictionary<DataValueType, string[]> TypeMappings = new Dictionary<DataValueType, string[]>
		{
			{ DataValueType.String, new[] { "varchar", "character", "interval", "ip4", "ip4range", "text", "uuid" } },
			{ DataValueType.Int, new[] { "smallint", "integer", "serial" } },
			{ DataValueType.Long, new[] { "bigint", "bigserial" } },
			{ DataValueType.Float, new[] { "real" } },
			{ DataValueType.Double, new[] { "double precision", "numeric" } },
			{ DataValueType.Date, new[] { "date" } },
			{ DataValueType.Time, new[] { "time with time zone", "time without time zone" } },
			{ DataValueType.DateTime, new[] { "timestamp with time zone", "timestamp without time zone" } },
			{ DataValueType.Bool, new[] { "bool" } }
		};

		/// <summary>
		/// CheckServerVersion compares only the major number, so any 4.x or later server passes and
		/// the minor 0 has no effect.
		/// </summary>
		private static readonly Version SupportedVersion = new Version(4, 0);

		/// <summary>
		/// Provider type ids from the ODBC schema table mapped to Aster type names, read once from
		/// an embedded resource when the class is first used. If loading fails the dictionary stays
		/// empty or partial, and custom-query validation then reports each unmapped column as a
		/// type mapping error.
		/// </summary>
		private static readonly IDictionary<int, string> ProviderTypeToDataTypeMappings = LoadDataTypeMappings();

		private readonly TeradataAsterAdapter adapter;

		/// <summary>
		/// May be null; ExecuteQueryCore then records the current Windows identity name as the
		/// database user.
		/// </summary>
		private readonly AdapterCredentialsValue credentials;

		public TeradataAsterAdapterConnection(TeradataAsterAdapter adapter, IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials)
			: base(executionContext)
		{
			this.adapter = adapter;
			this.credentials = credentials;
		}

		public TeradataAsterAdapter Adapter { get { return adapter; } }

		/// <summary>
		/// Rebuilt on each access, so every operation that opens a connection uses whatever the
		/// adapter returns at that moment.
		/// </summary>
		private string ConnectionString { get { return adapter.GetConnectionString(credentials); } }

		/// <summary>
		/// Opens a connection, refuses servers older than SupportedVersion, and collects distinct
		/// database names in the order the server returns them. On any failure the out list is null
		/// and the error is returned; on success the error is null. Duplicates are dropped with a
		/// linear Contains check, so n names cost up to n squared comparisons.
		/// </summary>
		internal static DataAdapterMethodError ConnectAndGetDatabaseNames(string connectionString, out List<string> databases)
		{
			try
			{
				using (var connection = new OdbcConnection(connectionString))
				{
					var connectionError = TryOpenConnection(connection);
					if (connectionError != null)
					{
						databases = null;
						return connectionError;
					}

					using (var command = new OdbcCommand("select dbname from nc_user_databases;", connection))
					{
						// The version check runs after the command is created but before it
						// executes, so an unsupported server never receives the query.
						var checkResult = CheckServerVersion(connection.ServerVersion);
						if (checkResult != null)
						{
							databases = null;
							return checkResult;
						}

						databases = new List<string>();
						var reader = command.ExecuteReader();
						while (reader.Read())
						{
							if (!databases.Contains(reader.GetString(0)))
							{
								databases.Add(reader.GetString(0));
							}
						}
					}
				}

				return null;
			}
			catch (OdbcException ex)
			{
				// An OdbcException raised while reading is classified the same way as one raised
				// while opening, by its message text in CreateConnectionError.
				Logger.Debug("Failed to open connection.", ex);
				databases = null;
				return CreateConnectionError(ex);
			}
		}

		/// <summary>
		/// Returns null when the connection opens and a classified error otherwise; callers must
		/// check the result before using the connection, since a failed open leaves it closed.
		/// </summary>
		internal static DataAdapterMethodError TryOpenConnection(OdbcConnection connection)
		{
			try
			{
				connection.Open();
				return null;
			}
			catch (OdbcException ex)
			{
				Logger.Debug("Failed to connect.", ex);
				return CreateConnectionError(ex);
			}
		}

		/// <summary>
		/// Classifies by ordinal substring match on the driver message: host check first, then
		/// login, else unknown. A message containing both phrases is therefore reported as a host
		/// error. Matching depends on the exact English wording the driver produces.
		/// </summary>
		internal static DataAdapterMethodError CreateConnectionError(OdbcException ex)
		{
			if (Strings.ContainsOrdinal(ex.Message, "Please check the host address"))
			{
				return DataAdapterMethodError.CreateConnectionHostError(ex.Message);
			}

			if (Strings.ContainsOrdinal(ex.Message, "invalid user name and/or password"))
			{
				return DataAdapterMethodError.CreateConnectionLoginError(ex.Message);
			}

			return DataAdapterMethodError.CreateConnectionUnknownError(ex.Message);
		}

		/// <summary>
		/// Opens and immediately closes a connection. Any OdbcException is reported as a login
		/// error whose text is the full exception string, and no server version check is made here.
		/// </summary>
		internal static DataAdapterMethodError TestConnection(string connectionString)
		{
			try
			{
				using (var connection = new OdbcConnection(connectionString))
				{
					connection.Open();
				}

				return null;
			}
			catch (OdbcException ex)
			{
				return DataAdapterMethodError.CreateConnectionLoginError("Some error " + ex);
			}
		}

		/// <summary>
		/// Runs the listing under CancellationHelper and hands the caller a read-only view of the
		/// collected identities; tables is null whenever an error is returned.
		/// </summary>
		protected override DataAdapterMethodError ListTablesCore(CancellationToken cancellationToken, out ReadOnlyCollection<TableIdentity> tables)
		{
			var tablesBuilder = new List<TableIdentity>();
			var errorResult = CancellationHelper.Execute(cancellationToken, () => ListTablesCoreImpl(tablesBuilder));
			if (errorResult != null)
			{
				tables = null;
				return errorResult;
			}

			tables = tablesBuilder.AsReadOnly();
			return null;
		}

		/// <summary>
		/// Reads the ODBC Tables and Views metadata, merges them into one DataTable, removes
		/// duplicate schema and name pairs and the NC_SYSTEM schema, then groups by table name. A
		/// name that occurs in more than one schema is shown qualified: orders in sales and in dev
		/// become sales.orders and dev.orders, while customers found only in public stays
		/// customers.
		/// </summary>
		private DataAdapterMethodError ListTablesCoreImpl(List<TableIdentity> tablesBuilder)
		{
			try
			{
				using (var connection = new OdbcConnection(ConnectionString))
				{
					var connectionError = TryOpenConnection(connection);
					if (connectionError != null)
					{
						return connectionError;
					}

					DataTable tables;
					connectionError = MetadataLoader.GetMetadata(connection, "Tables", out tables, Logger);
					if (connectionError != null)
					{
						return connectionError;
					}

					DataTable views;
					connectionError = MetadataLoader.GetMetadata(connection, "Views", out views, Logger);
					if (connectionError != null)
					{
						return connectionError;
					}

					// The Distinct below removes any schema and name pair that appears more than
					// once after the merge, such as one reported by both metadata collections.
					tables.Merge(views);
					var tableInfo = from dataRow in tables.Rows.Cast<DataRow>()
						select new { TableSchema = (string)dataRow["TABLE_SCHEM"], TableName = (string)dataRow["TABLE_NAME"] };

					// The NC_SYSTEM test ignores case, while Distinct and grouping use the default
					// case-sensitive string equality, so Orders and orders count as different
					// names.
					var dataItems = from dataItem in tableInfo.Distinct()
						where !dataItem.TableSchema.Equals("NC_SYSTEM", StringComparison.OrdinalIgnoreCase)
						group dataItem by dataItem.TableName;

					foreach (var dataItem in dataItems)
					{
						// The group size counts the schemas sharing this name; above 1, every
						// member of the group is displayed with its schema prefix.
						var numberOfTables = dataItem.Count();
						bool displaySchemaName = numberOfTables > 1;

						foreach (var entry in dataItem)
						{
							tablesBuilder.Add(CreateTableIdentity(entry.TableName, entry.TableSchema, displaySchemaName));
						}
					}
				}

				return null;
			}
			catch (OdbcException ex)
			{
				// Failures after opening are logged at Info and reported as an unknown external
				// error carrying the driver message.
				Logger.Info("Failed to list tables.", ex);
				return DataAdapterMethodError.CreateUnknownExternalError(ex.Message);
			}
		}

		/// <summary>
		/// Relations are not read from the server; callers always get an empty list and no error.
		/// </summary>
		protected override DataAdapterMethodError GetTableRelationsCore(CancellationToken cancellationToken, out List<TableRelation> tableRelations)
		{
			tableRelations = new List<TableRelation>();
			return null;
		}

		/// <summary>
		/// Checks a custom query by running it wrapped so it returns no rows, then builds a table
		/// schema from the reader's schema table. Parameters are not bound; they are substituted as
		/// literal text before execution, and any ?name without a declared parameter aborts before
		/// connecting. The schema is assigned only when every column maps; any failure leaves it
		/// null.
		/// </summary>
		protected override DataAdapterMethodError ValidateCustomQueryCore(CancellationToken cancellationToken, string name, string query, SqlParameterCollection parameters, out DataTableSchema schema)
		{
			schema = null;
			// The query is wrapped in a filter that is always false, so the server returns column
			// metadata but no rows. The name is quoted as the alias.
			var wrappedQuery = "SELECT * FROM (" + query + ") AS \"" + name.Replace("\"", "\"\"") + "\" WHERE 1 = 0";

			string parameterizedQuery;
			IEnumerable<KeyValuePair<string, SqlParameterValue>> usedParameters;
			// Substitution runs on the wrapped text, so a mismatch error built here quotes the
			// wrapped query, not the caller's original text.
			var errorMessage = MapAndValidateParameters(wrappedQuery, parameters, out parameterizedQuery, out usedParameters);
			if (errorMessage != null)
			{
				return errorMessage;
			}

			try
			{
				if (Logger.IsDebugEnabled)
				{
					Logger.DebugFormat(CultureInfo.InvariantCulture, "Running TeradataAster custom query validation: {0}", parameterizedQuery);
				}

				using (var connection = new OdbcConnection(ConnectionString))
				{
					var connectionError = TryOpenConnection(connection);
					if (connectionError != null)
					{
						return connectionError;
					}

					var stopWatch = Stopwatch.StartNew();
					// Registering Cancel makes a cancellation during ExecuteReader ask the driver
					// to abort; the catch below turns the resulting OdbcException into
					// OperationCanceledException.
					using (var command = connection.CreateCommand())
					using (cancellationToken.Register(command.Cancel))
					{
						command.CommandText = parameterizedQuery;
						command.CommandTimeout = CommandTimeout;
						using (var reader = command.ExecuteReader())
						{
							// The custom query name serves as both the invariant and the display
							// name of the resulting table.
							var mutableDataTableSchema = new MutableDataTableSchema(name, name);
							// GetSchemaTable gives one row per result column with ColumnName,
							// ProviderType, NumericPrecision and NumericScale, which is all the
							// mapping step reads.
							var schemaTable = reader.GetSchemaTable();
							errorMessage = MapColumnsFromCustomQueryToDxp(mutableDataTableSchema, schemaTable);
							if (errorMessage != null)
							{
								return errorMessage;
							}

							schema = mutableDataTableSchema.AsImmutable();
							stopWatch.Stop();

							if (Logger.IsDebugEnabled)
							{
								Logger.DebugFormat(CultureInfo.InvariantCulture, "TeradataAster custom query validation completed in {0} ms. Retrieved {1} columns.", stopWatch.ElapsedMilliseconds, reader.FieldCount);
							}
						}
					}
				}
			}
			catch (OdbcException exception)
			{
                // When the token is cancelled, the driver error raised by Cancel is rethrown as
                // OperationCanceledException instead of being reported as a query error.
                cancellationToken.ThrowIfCancellationRequested();

                if (Logger.IsErrorEnabled)
				{
					Logger.Error(string.Format(CultureInfo.InvariantCulture, "Cannot execute valid query: {0}", query), exception);
				}

				// The error carries the driver message and the caller's original, unwrapped query
				// text.
				return DataAdapterMethodError.CreateUnknownExternalQueryError(exception.Message, query);
			}
            catch (Exception)
            {
                // Any other exception is replaced by OperationCanceledException if cancellation
                // was requested, otherwise rethrown unchanged.
                cancellationToken.ThrowIfCancellationRequested();
                throw;
            }

			return null;
		}

		/// <summary>
		/// Builds SBDF metadata and the per-column runtime types from the query, transforms and
		/// formats it into Aster SQL with ? markers, then hands the run to the native query tracker
		/// so it is recorded with its text, parameters and connection attributes.
		/// GetSbdfTableMetadata fills columnRuntimeTypes, and QueryExecution indexes it by reader
		/// column, so its order has to follow the query's select list.
		/// </summary>
		protected override DataAdapterMethodError ExecuteQueryCore(SqlQuery query, AdapterDataSchema schema, QueryResultWriter resultWriter, CancellationToken cancellationToken, IDictionary<string, string> logContext)
		{
			// The formatter's out argument replaces this instance below; the formatter's
			// dictionary is the one bound as parameters.
			var parameters = new Dictionary<string, SqlConstantValue>();
			var columnRuntimeTypes = new List<Type>();
			var tableMetadata = TypeInformation.GetSbdfTableMetadata(query, columnRuntimeTypes);

			// A null result means the drop first/last alias rewrite could not be applied.
			var transformedQuery = Transform(query, schema.DataSchema);
			if (transformedQuery == null)
			{
				return DataAdapterMethodError.CreateQueryTransformationError();
			}

			IDictionary<string, string> mappingTable;
			// Limits identifier names to 128 characters before formatting, so the formatter sees
			// the shortened names.
			transformedQuery = LimitIdentifierNameLengths.Transform(transformedQuery, 128, out mappingTable);

			// The cast throws InvalidCastException unless the schema info is the
			// TeradataAsterAdapterSchemaInfo that GetSchemaCore builds; its TableMapping turns
			// each invariant unique name back into a schema and table for the SQL text.
			var queryString = TeradataAsterQueryFormatter.FormatQueryQuestionMark(transformedQuery, schema.DataSchema, (((TeradataAsterAdapterSchemaInfo)schema.AdapterSchemaInfo)).TableMapping, out parameters);
			var usedParameters = new List<QueryParameterInfo>();
			// This list only feeds the execution record and becomes null when empty, so queries
			// without parameters record none.
			foreach (var parameter in parameters)
			{
				usedParameters.Add(new QueryParameterInfo(parameter.Key, parameter.Value.Image));
			}

			if (Logger.IsDebugEnabled)
			{
				Logger.DebugFormat(CultureInfo.InvariantCulture, "Running TeradataAster query: {0}", queryString);
				if (parameters.Count > 0)
				{
					Logger.Debug("Parameters:");
					foreach (var parameter in parameters)
					{
						Logger.DebugFormat(CultureInfo.InvariantCulture, "Name = '{0}'; Value = '{1}'", parameter.Key, parameter.Value.BoxedValue);
					}
				}
			}

			// Connection attributes for the tracker; with no credentials the user is the current
			// Windows identity name rather than a database login.
			var attributes = new ReadOnlyAttributes(new Dictionary<string, string>
			{
				{ "DatabaseUser", credentials != null ? credentials.Username : DotNetRuntime.GetCurrentWindowsIdentityName() },
				{ "Database", adapter.Database },
				{ "Server", adapter.Server}
			});

			var executionInfo = new MutableQueryExecutionInfo
			{
				QueryString = queryString,
				QueryParameters = usedParameters.Count == 0 ? null : usedParameters,
				DataSourceType = TeradataAsterAdapterFactory.TypeIdSingleton,
				DataSourceInfo = attributes,
				LogContext = new ReadOnlyAttributes(logContext)
			}.AsImmutable();

			// The lambda passes the tracker's diagnostics object through to QueryExecution, which
			// fills in column and row counts on success.
			return this.ExecutionContext.GetService<INativeQueryTrackerService>()
				.ExecuteQuery(executionInfo,
					executionDia => QueryExecution(query, queryString, parameters, columnRuntimeTypes, tableMetadata, resultWriter, executionDia, cancellationToken),
					cancellationToken);
		}

		/// <summary>
		/// Reads column and index metadata for the selected tables into a new schema and records
		/// each table's schema and table name for later query formatting. Only a DbException
		/// becomes an error value; cancellation is rethrown as OperationCanceledException, and any
		/// other exception propagates after logging.
		/// </summary>
		protected override DataAdapterMethodError GetSchemaCore(CancellationToken cancellationToken, ReadOnlyCollection<TableIdentity> tableSelection, out AdapterDataSchema adapterSchema)
		{
			var schema = new MutableDataSchema();
			var mapping = new Dictionary<string, Tuple<string, string>>();

			try
			{
				var errorResult = CancellationHelper.Execute(cancellationToken, () => GetSchemaCoreImpl(tableSelection, schema, mapping));
				if (errorResult != null)
				{
					adapterSchema = null;
					return errorResult;
				}

				// The mapping only holds tables that kept at least one supported column.
				adapterSchema = new AdapterDataSchema(schema.AsImmutable(), new TeradataAsterAdapterSchemaInfo(mapping));
				return null;
			}
			catch (Exception ex)
			{
                cancellationToken.ThrowIfCancellationRequested();

                Logger.Info("Failed to retrieve database schema.", ex);
				// OdbcException derives from DbException, so driver failures while filling the
				// metadata tables end here.
				if (ex is DbException)
				{
					adapterSchema = null;
					return DataAdapterMethodError.CreateUnknownExternalError(ex.Message);
				}

                throw;
			}
		}

		/// <summary>
		/// Replaces every ?name in the query with the literal text of its values, each formatted by
		/// TeradataAsterQueryFormatter.FormatValue and joined with a comma and a space, so a
		/// parameter holding two values becomes two literals separated by a comma. A ?name with no
		/// declared parameter is added to errors and replaced by an empty string, and matching
		/// continues so every missing name is collected.
		/// </summary>
		private static string MapAndValidateParameters(string query, SqlParameterCollection parameters, ICollection<string> errors, out IEnumerable<KeyValuePair<string, SqlParameterValue>> usedParameters)
		{
			var parameterizedValues = new Dictionary<string, SqlParameterValue>();
			var used = new List<KeyValuePair<string, SqlParameterValue>>();
			var evaluator = new MatchEvaluator(match =>
			{
				var name = match.Value.Substring(1); // Skip initial parameter marker '?'
				SqlParameterValue pv;
				if (!parameters.TryGetValue(name, out pv))
				{
					errors.Add(name);
					return string.Empty;
				}

				var sb = new StringBuilder();
				foreach (var value in pv.AsSqlConstantValues())
				{
					if (sb.Length > 0)
					{
						sb.Append(", ");
					}

					sb.Append(TeradataAsterQueryFormatter.FormatValue(value));
				}

				return sb.ToString();
			});

			// The pattern needs a letter right after ?, then letters, digits or underscores, with
			// optional dotted parts, and it ignores case: ?Region and ?p.code_2 match in full, a
			// lone ? or ?1 does not match, and ?a-b matches only ?a.
			var parameterizedQuery = Regex.Replace(query, @"\?[a-z]+[a-z0-9_]*(\.[a-z]+[a-z0-9_]*)*", evaluator, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
			if (Logger.IsDebugEnabled && parameterizedValues.Count != parameters.Count)
			{
				var missingParameters = parameters.Select(key => key.Key).Except(parameterizedValues.Select(key => key.Key));
				var parameterList = string.Join(", ", missingParameters);
				Logger.DebugFormat(CultureInfo.InvariantCulture, "The following explicitly declared parameter(s) '{0}' did not map to any parameter(s) in the supplied query '{1}'", parameterList, query);
			}

			usedParameters = used;
			return parameterizedQuery;
		}

		/// <summary>
		/// Chooses an OdbcType for each parameter from its expected value type, refined by the
		/// external type name for Int, String and Double when one is known, and adds an
		/// OdbcParameter with the boxed value. A type with no case is bound as VarChar and also
		/// added to errors, which the caller turns into an error before the command is prepared.
		/// ODBC binds parameters by position, so the dictionary's enumeration order has to match
		/// the order of the ? markers.
		/// </summary>
		private static void AssignParameterValues(DbCommand command, Dictionary<string, SqlConstantValue> parameters, ICollection<KeyValuePair<string, SqlConstantValue>> errors)
		{
			foreach (var parameter in parameters)
			{
				var expectedType = parameter.Value.ExpectedType;
				var externalType = parameter.Value.ExpectedExternalTypeInfo;
				OdbcType odbcType;

				if (DataValueType.Int.Equals(expectedType))
				{
					if (externalType == null)
					{
						odbcType = OdbcType.Int;
					}
					else
					{
						// Only SMALLINT narrows the type; INTEGER and any other name fall back to
						// Int, so an unknown external name still binds.
						switch (externalType.TypeName.ToUpperInvariant())
						{
							case "SMALLINT":
								odbcType = OdbcType.SmallInt;
								break;
							case "INTEGER":
								odbcType = OdbcType.Int;
								break;
							default:
								odbcType = OdbcType.Int;
								break;
						}
					}
				}
				else if (DataValueType.String.Equals(expectedType))
				{
					if (externalType == null)
					{
						odbcType = OdbcType.VarChar;
					}
					else
					{
						// BIT binds as Bit while VARBIT stays VarChar; CHARACTER binds as
						// fixed-length Char, TEXT as Text, and every other name as VarChar.
						switch (externalType.TypeName.ToUpperInvariant())
						{
							case "BIT":
								odbcType = OdbcType.Bit;
								break;
							case "VARBIT":
							case "VARCHAR":
							case "IP4":
							case "UUID":
							case "INTERVAL":
							case "IP4RANGE":
								odbcType = OdbcType.VarChar;
								break;
							case "CHARACTER":
								odbcType = OdbcType.Char;
								break;
							case "TEXT":
								odbcType = OdbcType.Text;
								break;
							default:
								odbcType = OdbcType.VarChar;
								break;
						}
					}
				}
				else if (DataValueType.Binary.Equals(expectedType))
				{
					odbcType = OdbcType.VarBinary;
				}
				else if (DataValueType.Long.Equals(expectedType))
				{
					odbcType = OdbcType.BigInt;
				}
				else if (DataValueType.Bool.Equals(expectedType))
				{
					odbcType = OdbcType.Bit;
				}
				else if (DataValueType.DateTime.Equals(expectedType))
				{
					odbcType = OdbcType.DateTime;
				}
				else if (DataValueType.Time.Equals(expectedType))
				{
					odbcType = OdbcType.Time;
				}
				else if (DataValueType.Date.Equals(expectedType))
				{
					odbcType = OdbcType.Date;
				}
				else if (DataValueType.Double.Equals(expectedType))
				{
					if (externalType == null)
					{
						odbcType = OdbcType.Double;
					}
					else
					{
						// Only an external NUMERIC type binds as Numeric; all other names,
						// including unknown ones, bind as Double.
						switch (externalType.TypeName.ToUpperInvariant())
						{
							case "NUMERIC":
								odbcType = OdbcType.Numeric;
								break;
							case "DOUBLE PRECISION":
								odbcType = OdbcType.Double;
								break;
							default:
								odbcType = OdbcType.Double;
								break;
						}
					}
				}
				else if (DataValueType.Float.Equals(expectedType))
				{
					odbcType = OdbcType.Real;
				}
				else
				{
					// Reaching this branch means no mapping exists; binding still proceeds as
					// VarChar, but the recorded error stops the caller before Prepare.
					if (Logger.IsDebugEnabled)
					{
						Logger.DebugFormat(CultureInfo.InvariantCulture, "Unable to add prepared statement parameter '{0}' of type '{1}'", parameter.Key, expectedType != null ? expectedType.ToString() : "Unknown");
					}

					odbcType = OdbcType.VarChar;
					errors.Add(parameter);
				}

				if (Logger.IsDebugEnabled)
				{
					Logger.DebugFormat(CultureInfo.InvariantCulture, "Added prepared statement parameter '{0}' of type '{1}'", parameter.Key, odbcType);
				}

				// The boxed constant is passed as it is; the ODBC provider converts it to the
				// chosen OdbcType at execution.
				var dbParameter = new OdbcParameter(parameter.Key, odbcType)
				{
					Value = parameter.Value.BoxedValue
				};

				command.Parameters.Add(dbParameter);
			}
		}

		/// <summary>
		/// Wraps the substitution step. On success it returns null with the rewritten query in
		/// parameterizedQuery. If any ?name had no declared parameter, it returns one error that
		/// lists each such name on its own line after a header, while parameterizedQuery still
		/// holds the text with those names blanked.
		/// </summary>
		private static DataAdapterMethodError MapAndValidateParameters(string query, SqlParameterCollection parameters, out string parameterizedQuery, out IEnumerable<KeyValuePair<string, SqlParameterValue>> usedParameters)
		{
			var errors = new List<string>();
			parameterizedQuery = MapAndValidateParameters(query, parameters, errors, out usedParameters);

			if (errors.Count != 0)
			{
                if (Logger.IsDebugEnabled)
                {
                    foreach (var error in errors)
                    {
                        Logger.DebugFormat(CultureInfo.InvariantCulture, "SQL parameter missmatch '{0}.", error);
                    }
                }
                var errorMessageBuilder = new StringBuilder();
				errorMessageBuilder.AppendLine(Resources.CustomQueryParameterMismatch);

				foreach (var error in errors)
				{
					errorMessageBuilder.AppendFormat(CultureInfo.InvariantCulture, Resources.CustomQueryParameterMismatchDetailedError, error).AppendLine();
				}

				return DataAdapterMethodError.CreateUnknownExternalQueryError(query, errorMessageBuilder.ToString());
			}

			return null;
		}

		/// <summary>
		/// Takes the first value of each parameter and binds those through the dictionary overload.
		/// A parameter with no values at all makes the whole call fail with a message naming every
		/// such parameter, and nothing is bound then. For example, with a holding the values 1 and
		/// 2 and b holding none, the result is an error naming b.
		/// </summary>
		private static DataAdapterMethodError AssignParameterValues(DbCommand command, string query, IEnumerable<KeyValuePair<string, SqlParameterValue>> parameters)
		{
			var sb = new StringBuilder();
			sb.AppendLine(Resources.CustomQueryNoDefaultValueError);
			bool hasMissingValues = false;

			var values = new Dictionary<string, SqlConstantValue>();
			foreach (var parameter in parameters)
			{
				if (parameter.Value.Values.Count > 0)
				{
					values.Add(parameter.Key, parameter.Value.AsSqlConstantValues().First());
				}
				else
				{
					hasMissingValues = true;
					sb.AppendFormat(CultureInfo.InvariantCulture, Resources.CustomQueryParameterMismatchDetailedError, parameter.Key).AppendLine();
				}
			}

			if (!hasMissingValues)
			{
				return AssignParameterValues(command, query, values);
			}

			return DataAdapterMethodError.CreateUnknownExternalError(sb.ToString());
		}

		/// <summary>
		/// Sets the command text, binds all parameters, and prepares the command only when every
		/// parameter had a known type. With any unmapped type it returns an error listing each name
		/// and value, and the command is left unprepared with its parameters already added.
		/// </summary>
		private static DataAdapterMethodError AssignParameterValues(DbCommand command, string query, Dictionary<string, SqlConstantValue> parameters)
		{
			command.CommandText = query;
			var errors = new List<KeyValuePair<string, SqlConstantValue>>();

			AssignParameterValues(command, parameters, errors);

			if (errors.Count > 0)
			{
				var errorMessageBuilder = new StringBuilder();
				errorMessageBuilder.AppendLine(Resources.CustomQueryParameterAssignmentError);
				foreach (var error in errors)
				{
					errorMessageBuilder.AppendFormat(CultureInfo.InvariantCulture, Resources.CustomQueryParameterAssignmentDetailedError, error.Key, error.Value.BoxedValue).AppendLine();
				}

				return DataAdapterMethodError.CreateUnknownExternalQueryError(query, errorMessageBuilder.ToString());
			}

			command.Prepare();
			return null;
		}

		/// <summary>
		/// Maps each schema-table row through its provider type id to an Aster type name, then
		/// through the same column switch used for server metadata, passing precision and scale but
		/// no date precision. Every unmapped row goes into one error message, so the caller sees
		/// all problem columns at once; columns that do map are still added first. A mapped name
		/// that the switch does not support is only logged and skipped.
		/// </summary>
		private static DataAdapterMethodError MapColumnsFromCustomQueryToDxp(MutableDataTableSchema table, DataTable schemaTable)
		{
			var errorMessageBuilder = new StringBuilder();
			errorMessageBuilder.AppendLine(Resources.CustomQueryTypeMappingError);
			bool errorsPresent = false;

			foreach (DataRow row in schemaTable.Rows)
			{
				var columnName = (string)row["ColumnName"];
				var datatypeId = (int)row["ProviderType"];
				// The casts expect the provider to report precision and scale as short; DBNull
				// becomes -1, which the NUMERIC rule reads as unspecified.
				var numericPrecision = row["NumericPrecision"] is DBNull ? -1 : (short)row["NumericPrecision"];
				var numericScale = row["NumericScale"] is DBNull ? -1 : (short)row["NumericScale"];

				string typeName;
				if (ProviderTypeToDataTypeMappings.TryGetValue(datatypeId, out typeName))
				{
					AddColumnToTable(table, columnName, typeName, numericPrecision, numericScale, -1);
				}
				else
				{
					if (Logger.IsDebugEnabled)
					{
						Logger.DebugFormat("Unable to map custom query column '{0}' in table '{1}' with provider type '{2}' to a Elteno type.", columnName, table.Name, datatypeId);
					}

					errorsPresent = true;
					errorMessageBuilder.AppendFormat(CultureInfo.InvariantCulture, Resources.CustomQueryTypeMappingDetailedError, columnName, datatypeId).AppendLine();
				}
			}

			if (!errorsPresent)
			{
				return null;
			}

			return DataAdapterMethodError.CreateUnknownExternalError(errorMessageBuilder.ToString());
		}

		/// <summary>
		/// Parses a dotted version string into integers and accepts it when the first part is at
		/// least SupportedVersion.Major. 5.0.1 passes and 3.2 fails as unsupported. A null string,
		/// or one with a part that is not a number, fails as unknown, and so does an empty string,
		/// because int.Parse rejects its single empty part.
		/// </summary>
		private static DataAdapterMethodError CheckServerVersion(string versionString)
		{
			int[] version = null;
			if (versionString != null)
			{
				try
				{
					// One bad part discards the whole parse, since any FormatException leaves
					// version null.
					version = versionString.Split('.').Select(x => int.Parse(x, CultureInfo.InvariantCulture)).ToArray();
				}
				catch (FormatException)
				{
					// Version recognition is an internal feature, so handle errors internally
				}
			}

			if (version == null || version.Length < 1)
			{
				Logger.Warn(string.Format(CultureInfo.InvariantCulture, "Failed to get server version information '{0}'.", versionString ?? string.Empty));
				return DataAdapterMethodError.CreateConnectionVersionError(Resources.UnknownServerVersion);
			}

			if (version[0] < SupportedVersion.Major)
			{
				Logger.Info(string.Format(CultureInfo.InvariantCulture, "Trying to connect to unsupported server version: {0}", versionString));
				return DataAdapterMethodError.CreateConnectionVersionError(string.Format(CultureInfo.CurrentCulture, Resources.UnsupportedServerVersion, versionString, SupportedVersion));
			}

			if (Logger.IsDebugEnabled)
			{
				Logger.Debug(string.Format(CultureInfo.InvariantCulture, "Connecting to Teradata Aster Server '{0}'.", versionString));
			}

			return null;
		}

		/// <summary>
		/// Joins schema and table with #, doubling any # inside either name so the split point
		/// stays unambiguous: schema a#b with table c gives a##b#c, while schema a with table b#c
		/// gives a#b##c. Listing, schema reading and the table mapping all key on this string, so
		/// it must be built the same way everywhere.
		/// </summary>
		private static string CreateInvariantUniqueName(string dataTableName, string dataSchemaName)
		{
			return dataSchemaName.ReplaceOrdinal("#", "##") + "#" + dataTableName.ReplaceOrdinal("#", "##");
		}

		/// <summary>
		/// The display name carries the schema prefix only on request, but the unique name always
		/// includes the schema, so two tables displayed alike stay distinct.
		/// </summary>
		private static TeradataAsterTableIdentity CreateTableIdentity(string tableName, string schemaName, bool displaySchemaName)
		{
			string displayName;
			if (displaySchemaName)
			{
				displayName = schemaName + "." + tableName;
			}
			else
			{
				displayName = tableName;
			}

			var invariantUniqueName = CreateInvariantUniqueName(tableName, schemaName);
			return new TeradataAsterTableIdentity(displayName, invariantUniqueName);
		}

		/// <summary>
		/// Runs the rewrite passes in a fixed order, each taking the previous result: drop
		/// first/last alias, unnest, constant folding, schema annotation, boolean rewriting,
		/// simplification, external type propagation and the Aster-specific rewrite. Only the first
		/// pass reports failure by value; the method then logs and returns null, which
		/// ExecuteQueryCore reports as a transformation error. Schema annotation is the only pass
		/// given the data schema.
		/// </summary>
		private static SqlQuery Transform(SqlQuery query, DataSchema dataSchema)
		{
			SqlQuery transformedQuery;
			// The returned value names the rewrite that could not be applied, so None means
			// success.
			var result = AdapterSpecificTransformations.TryTransform(query, AdapterSpecificTransformations.Types.DropFirstLastAlias, out transformedQuery);
			if (result != AdapterSpecificTransformations.Types.None)
			{
				Logger.Error(string.Format(CultureInfo.InvariantCulture, "Unable to apply the {0} transformation to the supplied query.", result.ToString()));
				return null;
			}

			if (Logger.IsDebugEnabled)
			{
				Logger.DebugFormat(CultureInfo.InvariantCulture, "Query after adapter specific transformations (drop first/last) '{0}'", transformedQuery);
			}

			transformedQuery = UnnestSqlQueryTransformation.Unnest(transformedQuery);
			if (Logger.IsDebugEnabled)
			{
				Logger.DebugFormat(CultureInfo.InvariantCulture, "Query after unnest transformation '{0}'", transformedQuery);
			}

			transformedQuery = ConstantFoldingAndPropagation.Execute(transformedQuery);
			if (Logger.IsDebugEnabled)
			{
				Logger.DebugFormat(CultureInfo.InvariantCulture, "Query after constant folding and propagation transformation '{0}'", transformedQuery);
			}

			transformedQuery = DataSchemaAnnotationVisitor.Execute(transformedQuery, dataSchema);

			transformedQuery = new BooleanExpressionTransformation().Transform(transformedQuery);
			if (Logger.IsDebugEnabled)
			{
				Logger.DebugFormat(CultureInfo.InvariantCulture, "Query after boolean transformation '{0}'", transformedQuery);
			}

			transformedQuery = SqlQuerySimplifier.Simplify(transformedQuery);
			if (Logger.IsDebugEnabled)
			{
				Logger.DebugFormat(CultureInfo.InvariantCulture, "Query after simplification transform '{0}'", transformedQuery);
			}

			transformedQuery = ExternalTypePropagation.Execute(transformedQuery);
			if (Logger.IsDebugEnabled)
			{
				Logger.DebugFormat(CultureInfo.InvariantCulture, "Query after external type propagation transformation: {0}", transformedQuery);
			}

			transformedQuery = TeradataAsterQueryTransformer.Transform(transformedQuery);
			if (Logger.IsDebugEnabled)
			{
				Logger.DebugFormat(CultureInfo.InvariantCulture, "Query Teradata Aster transformation '{0}'", transformedQuery);
			}

			return transformedQuery;
		}

		/// <summary>
		/// Shorthand for types without a date precision; -1 keeps the ExternalPrecision attribute
		/// off.
		/// </summary>
		private static void AddColumnToTable(MutableDataTableSchema table, string columnName, string externalDataType, DataValueType valueType)
		{
			AddColumnToTable(table, columnName, externalDataType, -1, valueType);
		}

		/// <summary>
		/// Adds the column with its value type and records the Aster type name as ExternalDataType;
		/// a non-negative precision is stored as ExternalPrecision in invariant digits. A later
		/// column with a name the table already reports as present is logged and dropped, keeping
		/// the first.
		/// </summary>
		private static void AddColumnToTable(MutableDataTableSchema table, string columnName, string externalDataType, int datetimePrecision, DataValueType valueType)
		{
			if (table.Columns.Contains(columnName))
			{
				// Teradata allows a column with the exact same name to exist multiple times within the same table. This is not supported by Elteno
				Logger.Warn(string.Format(CultureInfo.InvariantCulture, "A column with the name {0} already exists in table {1}. Discarding this column.", columnName, table.Name));
				return;
			}

			var column = table.AddColumn(columnName, valueType);
			column.Attributes.Add("ExternalDataType", externalDataType);
			if (datetimePrecision >= 0)
			{
				column.Attributes.Add("ExternalPrecision", datetimePrecision.ToString(CultureInfo.InvariantCulture));
			}
		}

		/// <summary>
		/// Turns metadata rows from GetTableColumns into columns. The upper-case names resolve to
		/// the lower-case columns added there because DataRow lookup by name falls back to a
		/// case-insensitive match. Those rows store precision, scale and date precision as strings,
		/// so they are parsed here, with DBNull read as -1.
		/// </summary>
		private static void MapColumnsFromAsterToDxp(IEnumerable<DataRow> columnRows, MutableDataTableSchema table)
		{
			if (columnRows == null)
			{
				return;
			}

			// The query is lazy: rows are parsed as the loop adds each column, so a malformed
			// number throws part-way, with earlier columns already added.
			var columns = from DataRow row in columnRows
				select new
				{
					Name = (string)row["COLUMN_NAME"],
					TypeName = (string)row["TYPE_NAME"],
					Precision = row["PRECISION"] is DBNull ? -1 : int.Parse((string)row["PRECISION"], CultureInfo.InvariantCulture),
					Scale = row["SCALE"] is DBNull ? -1 : int.Parse((string)row["SCALE"], CultureInfo.InvariantCulture),
					DatePrecision = row["DATE_PRECISION"] is DBNull ? -1 : int.Parse((string)row["DATE_PRECISION"], CultureInfo.InvariantCulture)
				};
			foreach (var column in columns)
			{
				AddColumnToTable(table, column.Name, column.TypeName, column.Precision, column.Scale, column.DatePrecision);
			}
		}

		/// <summary>
		/// Reads the embedded DataTypeMappings.txt resource line by line. Lines starting with # are
		/// skipped. Other lines must have the form id=name with an integer id; anything else,
		/// including a name that itself contains =, is silently ignored. A repeated id makes Add
		/// throw, which the catch logs, keeping only the mappings read before it. A missing
		/// resource is logged and yields an empty dictionary.
		/// </summary>
		private static IDictionary<int, string> LoadDataTypeMappings()
		{
			Stream stream = null;
			var dict = new Dictionary<int, string>();
			try
			{
				stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Elteno.Dxp.Data.Adapters.TeradataAster.DataTypeMappings.txt");
				if (stream != null)
				{
					var mappingCount = 0;
					// Disposing the StreamReader also closes the underlying stream on the normal
					// path.
					using (TextReader reader = new StreamReader(stream))
					{
						string readLine;
						while ((readLine = reader.ReadLine()) != null)
						{
							if (readLine.StartsWith("#", StringComparison.OrdinalIgnoreCase))
							{
								continue;
							}

							var parts = readLine.Split('=');
							int intValue;
							if (parts.Length == 2 && int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out intValue))
							{
								++mappingCount;
								dict.Add(intValue, parts[1]);
							}
						}
					}

					if (Logger.IsDebugEnabled)
					{
						Logger.DebugFormat("Read {0} data type mappings for Teradata Aster", mappingCount);
					}
				}
				else
				{
					Logger.Error("Unable to find data type mapping file 'DataTypeMappings.txt' for Teradata Aster.");
				}
			}
			catch (Exception ex)
			{
				//Make sure stream is closed
				if (stream != null)
				{
					stream.Close();
				}

				Logger.Error("Unable to find data type mapping file 'DataTypeMappings.txt' for Teradata Aster.", ex);
			}

			return dict;
		}

		/// <summary>
		/// Chooses the platform value type from the upper-cased Aster type name. NUMERIC depends on
		/// precision and scale: with neither known it is Double; with scale 0 it is Int up to
		/// precision 9 and Long up to 18; otherwise it is Double. So numeric(9,0) is Int,
		/// numeric(18,0) is Long, and numeric(19,0), numeric(10,2) and numeric(5), whose scale is
		/// -1, are Double. Only the time and timestamp forms pass date precision on, and unknown
		/// names are logged and left out.
		/// </summary>
		private static void AddColumnToTable(MutableDataTableSchema table, string columnName, string typeName, int precision, int scale, int dateTimePrecision)
		{
			switch (typeName.ToUpperInvariant())
			{
				case "BYTEA":
					AddColumnToTable(table, columnName, typeName, DataValueType.Binary);
					return;
				case "BIGINT":
					AddColumnToTable(table, columnName, typeName, DataValueType.Long);
					return;
				case "BOOL":
					AddColumnToTable(table, columnName, typeName, DataValueType.Bool);
					return;
				case "BIT":
				case "TEXT":
				case "UUID":
				case "INTERVAL":
				case "IP4":
				case "IP4RANGE":
				case "CHARACTER":
				case "VARBIT":
				case "VARCHAR":
					AddColumnToTable(table, columnName, typeName, DataValueType.String);
					return;
				case "TIMESTAMP WITH TIME ZONE":
				case "TIMESTAMP WITHOUT TIME ZONE":
					AddColumnToTable(table, columnName, typeName, dateTimePrecision, DataValueType.DateTime);
					return;
				case "TIME WITH TIME ZONE":
				case "TIME WITHOUT TIME ZONE":
					AddColumnToTable(table, columnName, typeName, dateTimePrecision, DataValueType.Time);
					return;
				case "DATE":
					AddColumnToTable(table, columnName, typeName, DataValueType.Date);
					return;
				case "DOUBLE PRECISION":
					AddColumnToTable(table, columnName, typeName, DataValueType.Double);
					return;
				case "NUMERIC":
					if (precision == -1 && scale == -1)
					{
						AddColumnToTable(table, columnName, typeName, DataValueType.Double);
						return;
					}

					if (precision <= 9 && scale == 0)
					{
						AddColumnToTable(table, columnName, typeName, DataValueType.Int);
						return;
					}

					if (precision < 19 && scale == 0)
					{
						AddColumnToTable(table, columnName, typeName, DataValueType.Long);
						return;
					}

					AddColumnToTable(table, columnName, typeName, DataValueType.Double);
					return;
				case "INDEX":
				case "SMALLINT":
				case "INTEGER":
					AddColumnToTable(table, columnName, typeName, DataValueType.Int);
					return;
				case "REAL":
					AddColumnToTable(table, columnName, typeName, DataValueType.Float);
					return;
				default:
					Logger.Warn(string.Format(CultureInfo.InvariantCulture, "Column [{0}].[{1}] has unsupported type {2}. Not importing column.", table.Name, columnName, typeName));
					break;
			}
		}

		/// <summary>
		/// Builds, once per column, a delegate that converts a non-null reader value from the
		/// driver's field type to the column's runtime type and writes it to the SBDF writer, so
		/// the row loop repeats no type checks. Numeric pairs use explicit casts: a decimal 12.7
		/// written to an Int32 column becomes 12, and a decimal too large for the target throws
		/// OverflowException. Any pair without a case falls back to Convert.ChangeType with the
		/// invariant culture.
		/// </summary>
		private static Action<object> CreateValueWriter(OdbcDataReader reader, SbdfTableWriter writer, Type schemaColumnType, int columnIndex)
		{
			var driverDataType = reader.GetFieldType(columnIndex);
			var schemaColumnTypeCode = Type.GetTypeCode(schemaColumnType);
			var driverDataTypeCode = Type.GetTypeCode(reader.GetFieldType(columnIndex));

			var timeSpanType = typeof(TimeSpan);
			var byteArrayType = typeof(byte[]);

			switch (schemaColumnTypeCode)
			{
				case TypeCode.Double:
					switch (driverDataTypeCode)
					{
						case TypeCode.Double:
							return value => writer.AddValue((double)value);
						case TypeCode.Single:
							return value => writer.AddValue((double)(Single)value);
						case TypeCode.Decimal:
							return value => writer.AddValue((double)(decimal)value);
						case TypeCode.Int16:
							return value => writer.AddValue((double)(short)value);
						case TypeCode.Int32:
							return value => writer.AddValue((double)(int)value);
						case TypeCode.Int64:
							return value => writer.AddValue((double)(long)value);
						default:
							break;
					}

					break;
				case TypeCode.Single:
					switch (driverDataTypeCode)
					{
						case TypeCode.Double:
							return value => writer.AddValue((float)(double)value);
						case TypeCode.Single:
							return value => writer.AddValue((float)value);
						case TypeCode.Decimal:
							return value => writer.AddValue((float)(decimal)value);
						case TypeCode.Int16:
							return value => writer.AddValue((float)(short)value);
						case TypeCode.Int32:
							return value => writer.AddValue((float)(int)value);
						case TypeCode.Int64:
							return value => writer.AddValue((float)(long)value);
						default:
							break;
					}

					break;
				case TypeCode.Decimal:
					switch (driverDataTypeCode)
					{
						case TypeCode.Double:
							return value => writer.AddValue((decimal)(double)value);
						case TypeCode.Single:
							return value => writer.AddValue((decimal)(float)value);
						case TypeCode.Decimal:
							return value => writer.AddValue((decimal)value);
						case TypeCode.Int16:
							return value => writer.AddValue((decimal)(short)value);
						case TypeCode.Int32:
							return value => writer.AddValue((decimal)(int)value);
						case TypeCode.Int64:
							return value => writer.AddValue((decimal)(long)value);
						default:
							break;
					}

					break;
				case TypeCode.Int32:
					switch (driverDataTypeCode)
					{
						case TypeCode.Double:
							return value => writer.AddValue((int)(double)value);
						case TypeCode.Single:
							return value => writer.AddValue((int)(float)value);
						case TypeCode.Decimal:
							return value => writer.AddValue((int)(decimal)value);
						case TypeCode.Int16:
							return value => writer.AddValue((int)(short)value);
						case TypeCode.Int32:
							return value => writer.AddValue((int)value);
						case TypeCode.Int64:
							return value => writer.AddValue((int)(long)value);
						default:
							break;
					}

					break;
				case TypeCode.Int64:
					switch (driverDataTypeCode)
					{
						case TypeCode.Double:
							return value => writer.AddValue((long)(double)value);
						case TypeCode.Single:
							return value => writer.AddValue((long)(float)value);
						case TypeCode.Decimal:
							return value => writer.AddValue((long)(decimal)value);
						case TypeCode.Int16:
							return value => writer.AddValue((long)(short)value);
						case TypeCode.Int32:
							return value => writer.AddValue((long)(int)value);
						case TypeCode.Int64:
							return value => writer.AddValue((long)value);
						default:
							break;
					}

					break;
				case TypeCode.String:
					if (driverDataTypeCode == TypeCode.String)
					{
						return value => writer.AddValue((String)value);
					}

					break;
				case TypeCode.DateTime:
					if (driverDataTypeCode == TypeCode.DateTime)
					{
						return value => writer.AddValue((DateTime)value);
					}

					// A TimeSpan from the driver becomes a DateTime with the same tick count, that
					// is, its duration added to DateTime.MinValue.
					if (driverDataType == timeSpanType)
					{
						return value => writer.AddValue(new DateTime(((TimeSpan)value).Ticks));
					}

					break;
				case TypeCode.Boolean:
					if (driverDataTypeCode == TypeCode.Boolean)
					{
						return value => writer.AddValue((bool)value);
					}

					break;
				default:
					if (schemaColumnType == timeSpanType && driverDataType == timeSpanType)
					{
						return value => writer.AddValue((TimeSpan)value);
					}

					// In the reverse direction, a DateTime keeps its full ticks, so its date part
					// counts toward the TimeSpan, not only its time of day.
					if (schemaColumnType == timeSpanType && driverDataTypeCode == TypeCode.DateTime)
					{
						return value => writer.AddValue(new TimeSpan(((DateTime)value).Ticks));
					}

					if (schemaColumnType == byteArrayType && driverDataType == byteArrayType)
					{
						return value => writer.AddValue((byte[])value);
					}

					break;
			}

			if (Logger.IsDebugEnabled)
			{
				Logger.DebugFormat("Using generic ChangeType for {0}:{1} combination", schemaColumnTypeCode, driverDataTypeCode);
			}

			// This fallback runs for every value; ChangeType throws InvalidCastException or
			// FormatException when no conversion exists, and the exception propagates out of
			// QueryExecution.
			return value => { var typedValue = Convert.ChangeType(value, schemaColumnType, CultureInfo.InvariantCulture); writer.AddValue(typedValue); };
		}

		/// <summary>
		/// Runs the embedded GetTableColumns.sql and adds four columns derived from each row's
		/// coltype text: the normalized type name and, where the type carries them, precision,
		/// scale and date precision. Long SQL names are shortened to the names the column switch
		/// knows: character varying(20) becomes VARCHAR and boolean becomes BOOL, and the length
		/// argument of such types is not kept.
		/// </summary>
		private static DataTable GetTableColumns(OdbcConnection connection)
		{
			var result = new DataTable { Locale = CultureInfo.InvariantCulture };
			using (var dataAdapter = new OdbcDataAdapter(TeradataAsterAdapter.LoadResource("GetTableColumns.sql"), connection))
			{
				dataAdapter.Fill(result);
				// The columns are added after Fill, so they are not part of the SQL result; a
				// DataColumn created without a type holds strings, which MapColumnsFromAsterToDxp
				// parses.
				result.Columns.Add(new DataColumn("type_name"));
				result.Columns.Add(new DataColumn("precision"));
				result.Columns.Add(new DataColumn("scale"));
				result.Columns.Add(new DataColumn("date_precision"));

				foreach (DataRow row in result.Rows)
				{
					// coltype is split on both parentheses. For example, "numeric(10,2)" gives
					// "numeric", "10,2" and "", so the arguments are "10" and "2". A type with no
					// parentheses gives no arguments. Text after the parentheses stays in the type
					// name, so "timestamp(3) with time zone" is TIMESTAMP WITH TIME ZONE.
					var coltype = ((string)row["coltype"]).Split('(', ')');
					var typeName = (coltype[0] + (coltype.Length > 2 ? coltype[2] : string.Empty)).ToUpperInvariant();
					var arguments = coltype.Length > 1 ? coltype[1].Split(',') : null; // We cannot expect any arguments
					// Only NUMERIC and the time types store arguments; numeric(10) sets precision
					// to 10 and leaves scale DBNull.
					switch (typeName)
					{
						case "NUMERIC":
							if (arguments != null && arguments.Length > 0)
							{
								row["precision"] = arguments[0];
							}

							if (arguments != null && arguments.Length > 1)
							{
								row["scale"] = arguments[1];
							}

							break;
						case "TIME":
						case "TIME WITH TIME ZONE":
						case "TIME WITHOUT TIME ZONE":
						case "TIMESTAMP WITH TIME ZONE":
						case "TIMESTAMP WITHOUT TIME ZONE":
							if (arguments != null && arguments.Length > 0)
							{
								row["date_precision"] = arguments[0];
							}

							break;
						case "CHARACTER VARYING":
							typeName = "VARCHAR";
							break;
						case "BIT VARYING":
							typeName = "VARBIT";
							break;
						case "BOOLEAN":
							typeName = "BOOL";
							break;
					}

					row["type_name"] = typeName;
				}
			}

			return result;
		}

		/// <summary>
		/// Runs GetTableIndexes.sql as is; GetSchemaCoreImpl reads table_schem, table_name,
		/// index_name, collist and isprimary from its rows.
		/// </summary>
		private static DataTable GetTableIndexes(OdbcConnection connection)
		{
			var result = new DataTable { Locale = CultureInfo.InvariantCulture };
			using (var dataAdapter = new OdbcDataAdapter(TeradataAsterAdapter.LoadResource("GetTableIndexes.sql"), connection))
			{
				dataAdapter.Fill(result);
			}

			return result;
		}

		/// <summary>
		/// Loads all column and index metadata in two round trips, then keeps only the selected
		/// tables, matched by invariant unique name. Each kept table gets a display name that is
		/// qualified by schema only when another selected table shares its name. Its columns go
		/// through the type switch, and its first primary index becomes a primary key. A table
		/// whose columns were all unsupported gets a warning and no mapping entry.
		/// </summary>
		private DataAdapterMethodError GetSchemaCoreImpl(ReadOnlyCollection<TableIdentity> tableSelection, MutableDataSchema schema, Dictionary<string, Tuple<string, string>> mapping)
		{
			using (var connection = new OdbcConnection(ConnectionString))
			{
				var connectionError = TryOpenConnection(connection);
				if (connectionError != null)
				{
					return connectionError;
				}

				var stopWatch = Stopwatch.StartNew();
				var columns = GetTableColumns(connection);
				var indexes = GetTableIndexes(connection); // A table can have many indexes, but only one primary index
				stopWatch.Stop();

                if (Logger.IsDebugEnabled)
                {
                    Logger.DebugFormat(CultureInfo.InvariantCulture, "Retrieving columns table and indexs table. {0} records retrieved in {1} ms.", columns.Rows.Count + indexes.Rows.Count, stopWatch.ElapsedMilliseconds);
                }

                var tableInfo = (from dataRow in columns.Rows.Cast<DataRow>() select
					new
					{
						SchemaName = (string)dataRow["table_schem"],
						TableName = (string)dataRow["table_name"],
						InvariantUniqueName = CreateInvariantUniqueName((string)dataRow["table_name"], (string)dataRow["table_schem"]),
						ColumnName = (string)dataRow["column_name"],
						ColumnType = (string)dataRow["coltype"],
						ColumnNumber = (short)dataRow["colnum"],
						RowData = dataRow
					}).ToList();

				// collist is a space-separated list of column numbers, so "1 3" refers to the
				// columns whose colnum is 1 and 3.
				var tableIndex = (from dataRow in indexes.Rows.Cast<DataRow>() select
					new
					{
						SchemaName = (string)dataRow["table_schem"],
						TableName = (string)dataRow["table_name"],
						IndexName = (string)dataRow["index_name"],
						InvariantUniqueName = CreateInvariantUniqueName((string)dataRow["table_name"], (string)dataRow["table_schem"]),
						ColumnNumbers = dataRow["collist"].ToString().Split(' ').Select(n => Int16.Parse(n, CultureInfo.CurrentCulture)).ToList(),
						IsPrimary = (bool)dataRow["isprimary"]
					}).ToList();

				// Every selected identity must be a TeradataAsterTableIdentity, or Cast throws
				// InvalidCastException. The selection is scanned once per column row, so the cost
				// grows with columns times selected tables.
				var query = (from c in tableInfo
					where tableSelection.Cast<TeradataAsterTableIdentity>().Any(t => t.InvariantUniqueName == c.InvariantUniqueName)
					group c by c.InvariantUniqueName
					into r
					select
						new
						{
							InvariantUniqueName = r.Key,
							SchemaName = r.First().SchemaName,
							TableName = r.First().TableName,
							Columns = r.ToList(),
							Indexes = (from i in tableIndex where i.InvariantUniqueName == r.Key select i).ToList()
						}).ToList();

				// String compare collation is the standard in TD-backend.
				string containsCollation = Boolean.FalseString;
				foreach (var table in query)
				{
					// Only tables in this selection are compared, so orders in two schemas shows
					// as sales.orders only when both are selected; an empty schema name never gets
					// a prefix, and the ordinal comparison keeps names that differ in case apart.
					var displayTableName = query.Count(t => t.TableName.Equals(table.TableName, StringComparison.Ordinal)) > 1 && !String.IsNullOrEmpty(table.SchemaName) ? table.SchemaName + "." + table.TableName : table.TableName;

					var mutableTable = schema.AddTable(table.InvariantUniqueName, displayTableName);
					mutableTable.Attributes.Add("CaseInsensitiveCollation", containsCollation);

					MapColumnsFromAsterToDxp(table.Columns.Select(c => c.RowData).ToList(), mutableTable);
					if (mutableTable.Columns.Any())
					{
						// This code will select the first primary index found. Elteno does not support multiple primary indexes, nor complex primary indexes (when more than one column is used).
						var primaryIndex = table.Indexes.FirstOrDefault(i => i.IsPrimary);
						if (primaryIndex != null)
						{
							// Column numbers map to names through colnum in this table's metadata
							// rows, then to the mutable columns by name, keeping the index's
							// column order.
							var indexColumns = primaryIndex.ColumnNumbers.Select(t => table.Columns.FirstOrDefault(c => c.ColumnNumber == t).ColumnName).ToArray();
							var primaryColumns = indexColumns.Select(n => mutableTable.Columns.FirstOrDefault(c => c.Name == n)).ToArray();
							mutableTable.AddConstraint(primaryIndex.IndexName, DataTableConstraintType.PrimaryKey, primaryColumns);
						}

						// Add would throw on a repeated key, but grouping by invariant unique name
						// makes each key appear once.
						mapping.Add(table.InvariantUniqueName, new Tuple<string, string>(table.SchemaName, table.TableName));
					}
					else
					{
						Logger.Warn(string.Format(CultureInfo.InvariantCulture, "All columns for table {0} ({1}) have unsupported types. The table is removed from the schema and cannot be used.", table.InvariantUniqueName, displayTableName));
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Runs the formatted query and streams every row into the SBDF writer acquired from
		/// resultWriter, returning null on success. The thread culture is switched to invariant for
		/// the duration and restored in finally, including on early returns and exceptions.
		/// Cancellation is checked after each row and once more before the writer is disposed.
		/// </summary>
		private DataAdapterMethodError QueryExecution(SqlQuery query, string queryString, Dictionary<string, SqlConstantValue> parameters, List<Type> columnRuntimeTypes, StdfTableMetadata tableMetadata, QueryResultWriter resultWriter, NativeQueryExecutionDiagnostics executionDiagnostics, CancellationToken cancellationToken)
		{
			var stopWatch = Stopwatch.StartNew();
			var currentCulture = Thread.CurrentThread.CurrentCulture;

			try
			{
				Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture; // Temporarily set the culture to the invariant culture so that numbers and other types are mapped correctly

				using (var connection = new OdbcConnection(ConnectionString))
				{
					var connectionError = TryOpenConnection(connection);
					if (connectionError != null)
					{
						return connectionError;
					}

					using (var command = connection.CreateCommand())
					using (cancellationToken.Register(command.Cancel))
					{
						// A binding failure comes back as an error value before any reader is
						// opened.
						connectionError = AssignParameterValues(command, queryString, parameters);
						if (connectionError != null)
						{
							return connectionError;
						}

						using (var executionScope = new QueryExecutionMonitoredScope())
						using (var reader = command.ExecuteReader())
						{
							var tableWriter = resultWriter.AcquireSbdfTableWriter(tableMetadata);
							int counter = 0;
							var fieldCount = reader.FieldCount;
							// The writers are built before the first Read from the reader's field
							// types; columnRuntimeTypes must have at least FieldCount entries, or
							// the index throws.
							var missingValueWriters = new List<Action<object>>(fieldCount);
							var rowValues = new object[fieldCount];

							for (int i = 0; i < fieldCount; i++)
							{
								missingValueWriters.Add(CreateValueWriter(reader, tableWriter, columnRuntimeTypes[i], i));
							}

							while (reader.Read())
							{
								++counter;
								// GetValues fills the reused array in place, so one array serves
								// every row.
								reader.GetValues(rowValues);
								for (int i = 0; i < reader.FieldCount; i++)
								{
									var rowValue = rowValues[i];
									if (rowValue is DBNull)
									{
										tableWriter.AddValue(StdfValueType.Int.InvalidValue);
									}
									else
									{
										missingValueWriters[i](rowValue);
									}
								}

								// Checking after each row lets a cancel stop the read loop
								// promptly, even when the driver has not yet aborted.
								cancellationToken.ThrowIfCancellationRequested();
							}

							cancellationToken.ThrowIfCancellationRequested();
							tableWriter.Dispose();

							// The row count goes to both the monitored scope and the tracker's
							// diagnostics, which also get the column count.
							executionScope.RecordsReturned = counter;
							stopWatch.Stop();
							executionDiagnostics.NumberOfColumns = reader.FieldCount;
							executionDiagnostics.RecordsReturned = counter;

							if (Logger.IsDebugEnabled)
							{
								Logger.DebugFormat(CultureInfo.InvariantCulture, "TeradataAster query completed in {0} ms. Retrieved {1} columns and {2} items.", stopWatch.ElapsedMilliseconds, reader.FieldCount, counter);
							}

							return null;
						}
					}
				}
			}
			catch (OdbcException ex)
			{
                // When cancellation was requested, the driver error is rethrown as an
                // OperationCanceledException wrapping it, rather than reported as a query failure.
                if (cancellationToken.IsCancellationRequested)
			    {
			        throw new OperationCanceledException("Operation was canceled", ex);
			    }

                if (Logger.IsErrorEnabled)
				{
					Logger.Error(string.Format(CultureInfo.InvariantCulture, "Cannot execute query '{0}', generated from SQLQuery '{1}'", queryString, query), ex);
				}

				// The log keeps the full SQL and the source query; the returned error carries only
				// the driver message and a fixed description.
				return DataAdapterMethodError.CreateUnknownExternalQueryError(ex.Message, "Failed to execute Teradata Aster SQL query");
			}
            catch (Exception)
            {
                cancellationToken.ThrowIfCancellationRequested();
                throw;
            }
            finally
			{
				// Restores the culture captured before the try, even when the connection failed or
				// an exception propagates.
				Thread.CurrentThread.CurrentCulture = currentCulture;
			}
		}
	}
}
