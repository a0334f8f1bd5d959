/*
 * Connects to a MySQL server over ODBC to list tables, views and stored procedures, load their
 * column schemas, primary keys and foreign-key relations, validate custom SQL and stream query
 * results into an SBDF table writer. Operations open a short-lived OdbcConnection from the
 * adapter's connection string, and most schema methods run their Impl counterparts through
 * CancellationHelper. Column types flow in as MySQL type names or provider type codes and are
 * turned into DataValueType by AddColumnToTable, while parameters go the other way, from
 * DataValueType and external type names to OdbcType. Queries run through ExecuteQueryCommon, which
 * registers them with the native query tracker before QueryExecution reads rows and converts each
 * value with a writer picked once per column. Most ODBC failures come back as
 * DataAdapterMethodError values, except that a signaled cancellation token turns them into
 * cancellation exceptions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Data.SqlTypes;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using log4net;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.MySql.Properties;
using Elteno.Dxp.Data.Formats.Sbdf;
using Elteno.Dxp.Data.Formats.Stdf;

namespace Elteno.Dxp.Data.Adapters.MySql
{
	using DataRow = System.Data.DataRow;
	using DataTable = System.Data.DataTable;

	/// <summary>
	/// Keeps only the adapter and credentials given at construction; each operation derives its
	/// connection string from them afresh, so no connection outlives the operation that opened it.
	/// </summary>
	internal sealed class MySqlAdapterConnection : DatabaseAdapterConnection
	{
		/// <summary>
		/// Maps each DataValueType to the upper-case MySQL type names accepted for stored procedure
		/// parameters. CreateNamedParameter walks these lists and takes the first one containing
		/// the name, so a name found in no list, such as "BIGINT UNSIGNED", is rejected as
		/// unsupported.
		/// </summary>
		internal static readonly IDictionary<DataValueType, string[]> TypeMappings = new Dictionary<DataValueType, string[]>
		{
			{DataValueType.String, new[] {"CHAR", "NCHAR", "TINYTEXT", "TEXT", "MEDIUMTEXT", "LONGTEXT", "VARCHAR", "NVARCHAR", "ENUM", "SET"}},
			{DataValueType.Int, new[] {"INT", "MEDIUMINT", "SMALLINT", "TINYINT", "YEAR"}},
			{DataValueType.Double, new[] {"DOUBLE"}},
			{DataValueType.Decimal, new[] {"DECIMAL"}},
			{DataValueType.DateTime, new[] {"DATETIME", "TIMESTAMP"}},
			{DataValueType.Long, new[] {"BIGINT"}},
			{DataValueType.Float, new[] {"FLOAT"}},
			{DataValueType.Date, new[] {"DATE"}},
			{DataValueType.Bool, new[] {"BIT"}},
			{DataValueType.TimeSpan, new[] {"TIME"}},
			{DataValueType.Binary, new[] {"TINYBLOB", "BLOB", "MEDIUMBLOB", "LONGBLOB", "BINARY"}}
		};

		/// <summary>
		/// Attribute key written on procedure tables by GetTableSchemasCoreImpl; IsStoredProcedure
		/// parses its value to route queries, while GetAdapterSchemaInfoCoreImpl only checks that
		/// it is present.
		/// </summary>
		private const string IsStoredProcedureAttributeName = "IsStoredProcedure";

		private static readonly ILog Logger = LogManager.GetLogger(typeof(MySqlAdapterConnection));
		/// <summary>
		/// These Type objects are compared by reference in CreateValueWriter, because TimeSpan,
		/// Guid and byte[] all report TypeCode.Object and cannot be told apart by type code alone.
		/// </summary>
		private static readonly Type TimespanType = typeof(TimeSpan);
		private static readonly Type GuidType = typeof(Guid);
		private static readonly Type BytesType = typeof(byte[]);

		/// <summary>
		/// The adapter supplies the database name, data source, timeouts, zero-datetime option and
		/// driver flags read throughout; credentials may be null, in which case ExecuteQueryCommon
		/// reports the current Windows identity as the database user.
		/// </summary>
		private readonly MySqlAdapter adapter;
		private readonly AdapterCredentialsValue credentials;

		public MySqlAdapterConnection(MySqlAdapter adapter, IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials)
			: base(executionContext)
		{
			this.adapter = adapter;
			this.credentials = credentials;
		}

		/// <summary>
		/// Evaluated on every access, so each new connection uses the adapter's current settings
		/// and asks the execution context for the certificate file manager again.
		/// </summary>
		private string ConnectionString => adapter.GetConnectionString(credentials, ExecutionContext.RequireService<ICertificateFileManager>());

		/// <summary>
		/// Missing sizes and digit counts become -1 so callers can treat them as unknown; in the
		/// DECIMAL branch of AddColumnToTable a precision of -1 with scale 0 satisfies the first
		/// test and yields an Int column.
		/// </summary>
		internal static int ToInt32OrDefault(object value)
		{
			return !(value is DBNull) ? Convert.ToInt32(value, CultureInfo.InvariantCulture) : -1;
		}

		/// <summary>
		/// ConnectionTimeout is in seconds and must be set before Open to apply. Returns null when
		/// the connection opened, otherwise the error classified by CreateConnectionError;
		/// exceptions other than OdbcException are not caught here.
		/// </summary>
		internal static DataAdapterMethodError TryOpenConnection(OdbcConnection connection, int timeout)
		{
			connection.ConnectionTimeout = timeout;
			var ex = OpenConnection(connection);
			return ex == null ? null : CreateConnectionError(ex);
		}

		/// <summary>
		/// Hands the ODBC exception back instead of throwing it so callers can classify it; a null
		/// result means the connection is now open.
		/// </summary>
		internal static OdbcException OpenConnection(OdbcConnection connection)
		{
			try
			{
				Logger.Debug("Attempting to connect.");
				connection.Open();
				return null;
			}
			catch (OdbcException ex)
			{
				return ex;
			}
		}

		/// <summary>
		/// Works from a bare connection string with a fixed 15-second login timeout, so it needs no
		/// instance. It lists schemas owning at least one table whose type is not SYSTEM VIEW, one
		/// name per schema because of the GROUP BY, and reports which server family was detected.
		/// On a failed open both outputs stay null; if the listing query fails after opening,
		/// system may already be set while databases stays null.
		/// </summary>
		internal static DataAdapterMethodError ConnectAndGetDatabaseNames(string connectionString, out List<string> databases, out MySqlSystem? system)
		{
			databases = null;
			system = null;

			try
			{
				var schemataTable = new DataTable {Locale = CultureInfo.InvariantCulture};
				using (var connection = new OdbcConnection(connectionString))
				{
					var error = TryOpenConnection(connection, 15);
					if (error != null)
						return error;
					// Detection runs on the open connection before the listing; a null result
					// means plain MySQL or unreadable metadata and is not treated as an error.
					system = TryDetermineUnderlyingSystem(connection);

					var query = "select table_schema from information_schema.`TABLES` where table_type NOT LIKE 'SYSTEM VIEW' group by table_schema";
					using (var adapter = new OdbcDataAdapter(query, connection))
					{
						adapter.Fill(schemataTable);
					}
				}

				// The orderby uses the default string comparer, so the returned list comes out in
				// current-culture order of the schema names.
				var sortedSchemaNames = from row in schemataTable.Rows.Cast<DataRow>()
					select new {row, name = (string)row["table_schema"]}
					into c
					orderby c.name
					select new {c.name};

				databases = new List<string>();
				foreach (var name in sortedSchemaNames)
				{
					databases.Add(name.name);
				}
				Array.Sort(databases.ToArray(), StringComparer.CurrentCultureIgnoreCase);

				return null;
			}
			catch (OdbcException ex)
			{
				Logger.Debug("Failed to open connection.", ex);
				return CreateConnectionError(ex);
			}
		}

		/// <summary>
		/// Instance variant used by every non-static open in this class; it applies the adapter's
		/// configured connection timeout instead of the fixed 15 seconds used by
		/// ConnectAndGetDatabaseNames.
		/// </summary>
		internal DataAdapterMethodError TryOpenConnection(OdbcConnection connection)
		{
			return TryOpenConnection(connection, adapter.ConnectionTimeout);
		}

		/// <summary>
		/// The builder list is filled inside the cancellable call; on error the output is null and
		/// whatever was collected is dropped, so callers never see a partial table list.
		/// </summary>
		protected override DataAdapterMethodError GetTablesCore(CancellationToken cancellationToken, out IReadOnlyList<TableIdentifier> tables)
		{
			var tablesBuilder = new List<TableIdentifier>();

			var error = CancellationHelper.Execute(cancellationToken, () => GetTablesCoreImpl(tablesBuilder));
			if (error != null)
			{
				tables = null;
				return error;
			}

			tables = tablesBuilder;
			return null;
		}

		/// <summary>
		/// The relation lookup also loads table schemas into the builder, because relations attach
		/// to column objects; only the relations are handed back and the loaded tables are
		/// discarded.
		/// </summary>
		protected override DataAdapterMethodError GetTableRelationsCore(CancellationToken cancellationToken, IEnumerable<TableIdentifier> tables, bool recursive, out IReadOnlyList<DataRelationSchema> relations)
		{
			var schema = new MutableDataSchema();

			var error = CancellationHelper.Execute(cancellationToken, () => GetTableRelationsCoreImpl(tables, recursive, schema));
			if (error != null)
			{
				relations = null;
				return error;
			}

			relations = schema.AsImmutable().Relations.ToList();
			return null;
		}

		/// <summary>
		/// The user query is wrapped as a derived table aliased by name with WHERE 1 = 0, so the
		/// server describes the result columns without sending rows; for example query "select a
		/// from t" and name Q become SELECT * FROM (select a from t) AS `Q` WHERE 1 = 0. Named
		/// ?parameters are rewritten to positional markers first, and an unknown name fails here
		/// before any connection is opened.
		/// </summary>
		protected override DataAdapterMethodError ValidateCustomQueryCore(CancellationToken cancellationToken, string name, string query, SqlParameterCollection parameters, out DataTableSchema schema)
		{
			schema = null;
			string parametizedQuery;
			IEnumerable<KeyValuePair<string, SqlParameterValue>> usedParameters;
			var error = MapAndValidateParameters($"SELECT * FROM ({query}) AS `{name}` WHERE 1 = 0", parameters, out parametizedQuery, out usedParameters);
			if (error != null)
				return error;

			try
			{
				if (Logger.IsDebugEnabled)
				{
					Logger.DebugFormat(CultureInfo.InvariantCulture, "Running MySql custom query validation: {0}", parametizedQuery);
					Logger.Debug("Parameters:");
					// Logs each declared parameter with only its first value, matching what is
					// bound later; a parameter without values logs as "Null value".
					foreach (var parameter in parameters)
					{
						var value = parameter.Value.Values.FirstOrDefault();
						Logger.DebugFormat(CultureInfo.InvariantCulture, "Name = '{0}; Value = '{1}'", parameter.Key, value ?? "Null value");
					}
				}

				using (var connection = new OdbcConnection(ConnectionString))
				{
					error = TryOpenConnection(connection);
					if (error != null)
						return error;

					var stopwatch = Stopwatch.StartNew();
					// Registering command.Cancel on the token lets a cancellation interrupt a
					// running statement; the registration is disposed before the command it points
					// at.
					using (var command = connection.CreateCommand())
					using (cancellationToken.Register(command.Cancel))
					{
						// Binding happens after the timeout is set and ends with Prepare; if any
						// used parameter has no value or an unsupported type, the method returns
						// before executing.
						command.CommandTimeout = adapter.DefaultCommandTimeout;
						error = AssignParameterValues(command, parametizedQuery, usedParameters);
						if (error != null)
							return error;
						using (var reader = command.ExecuteReader())
						{
							var fieldCount = reader.FieldCount;

							// The resulting schema uses the query name as both table name and
							// display name; its columns come from the reader's schema table,
							// mapped through provider type codes.
							var tableBuilder = new MutableDataTableSchema(name, name);
							var dt = reader.GetSchemaTable();
							error = MapColumnsFromCustomQueryToDxp(tableBuilder, dt);
							if (error != null)
								return error;

							schema = tableBuilder.AsImmutable();

							// Timing and column count feed only the debug log.
							stopwatch.Stop();
							if (Logger.IsDebugEnabled)
							{
								Logger.DebugFormat(CultureInfo.InvariantCulture, "MySql custom query validation completed in {0} ms. Retrieved {1} columns.", stopwatch.ElapsedMilliseconds, fieldCount);
							}
						}
					}
				}
			}
			catch (OdbcException ex)
			{
				// When the ODBC failure came from a cancellation, this throws
				// OperationCanceledException instead of returning a query error; otherwise the
				// error carries the user's original query, not the wrapped one.
				cancellationToken.ThrowIfCancellationRequested();

				if (Logger.IsErrorEnabled)
				{
					Logger.Error(string.Format(CultureInfo.InvariantCulture, "Cannot execute valid query: {0}", query), ex);
				}
				return DataAdapterMethodError.CreateUnknownExternalQueryError(ex.Message, query);
			}
			catch (Exception)
			{
				// Non-ODBC exceptions propagate, but become a cancellation exception first when
				// the token is already signaled.
				cancellationToken.ThrowIfCancellationRequested();
				throw;
			}

			return null;
		}

		protected override DataAdapterMethodError GetTableSchemasCore(CancellationToken cancellationToken, IEnumerable<TableIdentifier> tables, out IReadOnlyList<DataTableSchema> tableSchemas)
		{
			var schema = new MutableDataSchema();

			var error = CancellationHelper.Execute(cancellationToken, () => GetTableSchemasCoreImpl(tables, schema));
			if (error != null)
			{
				tableSchemas = null;
				return error;
			}

			tableSchemas = schema.AsImmutable().Tables.ToList();
			return null;
		}

		/// <summary>
		/// The partial schema is turned into a builder so the procedure's result columns can be
		/// added, and the finished builder is returned through AsImmutable.
		/// </summary>
		protected override DataAdapterMethodError GetCompleteTableSchemaCore(CancellationToken cancellationToken, DataTableSchema partialSchema, out DataTableSchema schema)
		{
			var mutableSchema = partialSchema.AsMutable();

			var error = CancellationHelper.Execute(cancellationToken, () => GetCompleteTableSchemaCoreImpl(mutableSchema, cancellationToken));
			if (error != null)
			{
				schema = null;
				return error;
			}

			schema = mutableSchema.AsImmutable();
			return null;
		}

		/// <summary>
		/// Collects output-parameter types for the stored procedures already in the data schema;
		/// ExecuteStoredProcedureQuery later reads them back from the schema info to append output
		/// parameters to the call.
		/// </summary>
		protected override DataAdapterMethodError GetAdapterSchemaInfoCore(CancellationToken cancellationToken, DataSchema dataSchema, out AdapterSchemaInfo adapterSchemaInfo)
		{
			var info = new MySqlAdapterSchemaInfo();

			var error = CancellationHelper.Execute(cancellationToken, () => GetAdapterSchemaInfoCoreImpl(dataSchema, info));
			if (error != null)
			{
				adapterSchemaInfo = null;
				return error;
			}

			adapterSchemaInfo = info;
			return null;
		}

		/// <summary>
		/// A query whose FROM clause names a table marked as a stored procedure is executed as a
		/// procedure call; everything else is transformed and sent as SQL text.
		/// </summary>
		protected override DataAdapterMethodError ExecuteQueryCore(SqlQuery query, AdapterDataSchema schema, QueryResultWriter resultWriter, CancellationToken cancellationToken, IDictionary<string, string> logContext)
		{
			return IsStoredProcedure(query, schema)
				? ExecuteStoredProcedureQuery(query, schema, resultWriter, logContext, cancellationToken)
				: ExecuteTextQuery(query, schema, resultWriter, logContext, cancellationToken);
		}

		/// <summary>
		/// Reads the DataSourceInformation metadata collection and looks for product markers in its
		/// name and version strings. A MariaDB marker in either string wins, "mongosql" in the
		/// version alone gives the MongoDB value, and anything else, including a metadata failure,
		/// yields null. Missing strings are replaced by empty ones so the checks never see null.
		/// </summary>
		private static MySqlSystem? TryDetermineUnderlyingSystem(OdbcConnection connection)
		{
			DataTable dataSourceInformation;
			var metadataError = MetadataLoader.GetMetadata(connection, "DataSourceInformation", out dataSourceInformation, Logger);
			if (metadataError != null)
			{
				Logger.Debug("Could not determine the underlying MySQL system.");
				return null;
			}

			var dataSourceInfo = new Internals.Common.DataSourceInformation(MySqlAdapterFactory.TypeIdSingleton.Name, dataSourceInformation);

			// MariaDB is a drop-in replacement for MySQL.
			var dataSourceName = dataSourceInfo.DataSourceProductName ?? string.Empty;
			var dataSourceVersion = dataSourceInfo.DataSourceProductVersion ?? string.Empty;

			if (Logger.IsDebugEnabled)
				Logger.DebugFormat("The data source product version is '{0}'.", dataSourceVersion);

			// These should be canonically checked against the driver name, but it's more reliable just to check the DataSourceProductName
			if (dataSourceName.ContainsOrdinal("MariaDB") || dataSourceVersion.ContainsOrdinal("MariaDB"))
			{
				Logger.Debug("Connected to a MariaDB instance.");
				return MySqlSystem.MariaDB;
			}
			else if (dataSourceVersion.ContainsOrdinal("mongosql"))
			{
				Logger.Debug("Connected to a MongoDB instance.");
				return MySqlSystem.MongoDB;
			}

			return null;
		}

		/// <summary>
		/// Classifies a failed open by the native code of the first ODBC error: 1042 or 2005 become
		/// host errors, 1044 or 1045 login errors, 1130 a refused connection, and everything else
		/// an unknown error carrying the driver message. For example, native code 0 with a message
		/// containing both "Access denied for user" and "using password: YES" is still reported as
		/// a login error, while code 0 without both phrases falls through to unknown.
		/// </summary>
		private static DataAdapterMethodError CreateConnectionError(OdbcException ex)
		{
			// according to http://dev.mysql.com/doc/refman/4.1/en/error-messages-client.html
			if (ex.Errors.Count == 0)
			{
				return DataAdapterMethodError.CreateConnectionUnknownError(ex.Message);
			}

			var nativeError = ex.Errors[0].NativeError; // Errors[0] is OK since all Errors are fatal (see http://support.microsoft.com/kb/310985)
			switch (nativeError)
			{
				case 1042:
				case 2005:
					return DataAdapterMethodError.CreateConnectionHostError(ex.Message);
				case 1044:
				case 1045:
					return DataAdapterMethodError.CreateConnectionLoginError(ex.Message);
				case 1130: // Host is not allowed to connect to DB (i.e. mysql security)
					return DataAdapterMethodError.CreateConnectionRefusedError(ex.Message);
				case 0:
					// MySQL ODBC connector sometimes returns native error 0, despite the source being a login failure
					if (ex.Message.ContainsOrdinal("Access denied for user") && ex.Message.ContainsOrdinal("using password: YES"))
						return DataAdapterMethodError.CreateConnectionLoginError(ex.Message);
					goto default;
				default:
					return DataAdapterMethodError.CreateConnectionUnknownError(ex.Message);
			}
		}

		/// <summary>
		/// Name and DisplayName are both the bare table name and the schema goes only into
		/// DisplayGroup; the relation and primary-key code later matches tables by these fields.
		/// </summary>
		private static TableIdentifier CreateTableIdentifier(string schema, string tableName, IReadOnlyDictionary<string, string> attributes = null)
		{
			return new TableIdentifier(name: tableName, displayName: tableName, displayGroup: schema, attributes: attributes);
		}

		/// <summary>
		/// Projects rows of the ODBC COLUMNS metadata; the field called TABLE_NAME carries
		/// COLUMN_NAME, and missing COLUMN_SIZE or DECIMAL_DIGITS become -1 through
		/// ToInt32OrDefault. The date-time precision is fixed at -1, so columns loaded this way
		/// never get an ExternalPrecision attribute. A null row sequence adds nothing.
		/// </summary>
		private static void MapColumnsFromMySqlToDxp(IEnumerable<DataRow> columnsRow, MutableDataTableSchema table)
		{
			if (null == columnsRow)
			{
				return;
			}

			var dataColumns = from row in columnsRow.Cast<DataRow>()
				select new {TABLE_NAME = (string)row["COLUMN_NAME"], DATA_TYPE = (string)row["TYPE_NAME"], PRECISION = ToInt32OrDefault(row["COLUMN_SIZE"]), SCALE = ToInt32OrDefault(row["DECIMAL_DIGITS"]), DATETIME_PRECISION = (short)-1};

			foreach (var dataRow in dataColumns)
			{
				AddColumnToTable(table, dataRow.TABLE_NAME, dataRow.DATA_TYPE, dataRow.PRECISION, dataRow.SCALE, dataRow.DATETIME_PRECISION);
			}
		}

		/// <summary>
		/// Turns one MySQL type name into a typed column. ExternalTypeParser returns a bare name
		/// plus an optional size and decimals, and non-null ones override the passed precision and
		/// scale; any remaining parenthesised part is cut off so the switch sees the plain name.
		/// Matching is case-insensitive, yet the stored ExternalDataType keeps the name in the case
		/// it arrived. A type matching no case is logged and the column is left out of the table.
		/// </summary>
		private static void AddColumnToTable(MutableDataTableSchema table, string columnName, string typeName, int precision, int scale, short dateTimePrecision)
		{
			var (typeNameWithoutSize, size, decimals) = ExternalTypeParser.Parse(typeName);

			if (typeNameWithoutSize.ContainsOrdinal('('))
			{
				typeNameWithoutSize = typeNameWithoutSize.Substring(0, typeNameWithoutSize.IndexOfOrdinal('('));
			}

			typeName = typeNameWithoutSize;
			scale = decimals ?? scale;
			precision = size ?? precision;

			switch (typeName.ToUpperInvariant())
			{
				// Unsigned 32-bit integers can exceed Int32, so they are stored as Long; BIGINT
				// UNSIGNED can exceed Int64 and is mapped to Decimal further down.
				case "BIGINT":
				case "INT UNSIGNED":
				case "INTEGER UNSIGNED":
					AddColumnToTable(table, columnName, typeName, DataValueType.Long);
					break;
				case "BINARY":
				case "BLOB":
				case "MEDIUMBLOB":
				case "LONGBLOB":
				case "TINYBLOB":
				case "LONG VARBINARY":
					AddColumnToTable(table, columnName, typeName, DataValueType.Binary);
					break;
				case "BIT":
					AddColumnToTable(table, columnName, typeName, DataValueType.Bool);
					break;
				case "LONG VARCHAR":
				case "CHAR":
				case "TEXT":
				case "ENUM":
				case "MEDIUMTEXT":
				case "LONGTEXT":
				case "TINYTEXT":
				case "NVARCHAR":
				case "SET":
				case "NCHAR":
				case "VARCHAR":
				case "VARBINARY":
					AddColumnToTable(table, columnName, typeName, DataValueType.String);
					break;
				case "DATE":
					AddColumnToTable(table, columnName, typeName, DataValueType.Date);
					break;
				case "DATETIME":
				case "TIMESTAMP":
					AddColumnToTable(table, columnName, typeName, dateTimePrecision, DataValueType.DateTime);
					break;
				case "DECIMAL":
					// Traced through: precision 9 with scale 0 gives Int, 12 with 0 gives Long, 12
					// with 2 gives Double, and 20 with 2 or 20 with 0 gives Decimal.
					if (precision <= 9 && 0 == scale)
						AddColumnToTable(table, columnName, typeName, DataValueType.Int);
					else if (precision <= 18 && 0 == scale)
						AddColumnToTable(table, columnName, typeName, DataValueType.Long);
					else if (precision <= 15)
						AddColumnToTable(table, columnName, typeName, DataValueType.Double);
					else
						AddColumnToTable(table, columnName, typeName, DataValueType.Decimal);
					break;
				case "BIGINT UNSIGNED":
					AddColumnToTable(table, columnName, typeName, DataValueType.Decimal);
					break;
				case "DOUBLE":
					AddColumnToTable(table, columnName, typeName, DataValueType.Double);
					break;
				case "FLOAT":
					AddColumnToTable(table, columnName, typeName, DataValueType.Float);
					break;
				case "TINYINT UNSIGNED":
				case "YEAR":
				case "SMALLINT":
				case "INT":
				case "INTEGER":
				case "TINYINT":
				case "MEDIUMINT":
				case "MEDIUMINT UNSIGNED":
				case "SMALLINT UNSIGNED":
					AddColumnToTable(table, columnName, typeName, DataValueType.Int);
					break;
				case "TIME":
					AddColumnToTable(table, columnName, typeName, dateTimePrecision, DataValueType.Time);
					break;
				default:
					Logger.Warn(string.Format(CultureInfo.InvariantCulture, "Column [{0}].[{1}] has unsupported MySQL type {2}. Not importing column.", table.Name, columnName, typeName));
					break;
			}
		}

		/// <summary>
		/// Forwards -1 as the date-time precision, which the next overload treats as no
		/// ExternalPrecision attribute.
		/// </summary>
		private static void AddColumnToTable(MutableDataTableSchema table, string columnName, string externalDataType, DataValueType valueType)
		{
			AddColumnToTable(table, columnName, externalDataType, -1, valueType);
		}

		/// <summary>
		/// The first column with a given name wins and later ones are logged and dropped, so a
		/// custom query returning two columns named id yields a table with one id column. Only a
		/// precision of zero or more is recorded, as invariant-culture text under
		/// ExternalPrecision.
		/// </summary>
		private static void AddColumnToTable(MutableDataTableSchema table, string columnName, string externalDataType, short datetimePrecision, DataValueType valueType)
		{
			if (table.Columns.Contains(columnName))
			{
				Logger.Warn(string.Format(CultureInfo.InvariantCulture, "A column with the name {0} already exists in table {1}. Discarding this column.", columnName, table.Name));
			}
			else
			{
				var column = table.AddColumn(columnName, valueType);
				column.Attributes.Add("ExternalDataType", externalDataType);

				if (datetimePrecision >= 0)
				{
					column.Attributes.Add("ExternalPrecision", datetimePrecision.ToString(CultureInfo.InvariantCulture));
				}
			}
		}

		/// <summary>
		/// Picks, once per result column, a delegate that casts the boxed reader value from its
		/// runtime type to the type the SBDF column expects, so the row loop needs no type
		/// switching. Any pair not matched below breaks out to a final fallback that runs
		/// Convert.ChangeType with invariant culture on every value, which throws for values it
		/// cannot convert.
		/// </summary>
		private static Action<object> CreateValueWriter(SbdfTableWriter writer, Type runtimeColumnType, Type schemaColumnType)
		{
			var schemaColumnTypeCode = Type.GetTypeCode(schemaColumnType);
			var runtimeColumnTypeCode = Type.GetTypeCode(runtimeColumnType);

			switch (schemaColumnTypeCode)
			{
				case TypeCode.Boolean:
					switch (runtimeColumnTypeCode)
					{
						case TypeCode.Boolean:
							return value => { writer.AddValue((bool)value); };
						case TypeCode.String:
							// Any string other than "0" counts as true, so "1", "yes" and even an
							// empty string all become true.
							return value => { writer.AddValue(!((string)value).Equals("0", StringComparison.Ordinal)); };
						case TypeCode.Int32:
							return value => { writer.AddValue(!((int)value).Equals(0)); };
						case TypeCode.UInt64:
							return value => { writer.AddValue(!((ulong)value).Equals(0)); };
					}
					break;

				case TypeCode.Int16:
				case TypeCode.Int32:
					switch (runtimeColumnTypeCode)
					{
						case TypeCode.Boolean:
							// The reader can report a Boolean field type while handing back sbyte
							// values; the type-name check passes those through as integers, e.g.
							// (sbyte)5 becomes 5, while real booleans become 1 or 0.
							return value =>
							{
								if (TypeCode.SByte.ToString().Equals(value.GetType().Name, StringComparison.Ordinal))
								{
									writer.AddValue((int)(sbyte)value);
								}
								else
								{
									writer.AddValue((bool)value ? 1 : 0);
								}
							};
						case TypeCode.Int16:
							return value => { writer.AddValue((int)(short)value); };
						case TypeCode.Int32:
							return value => { writer.AddValue((int)value); };
						case TypeCode.Int64:
							return value => { writer.AddValue((int)(long)value); };
						case TypeCode.Double:
							// Casting a double to int truncates toward zero, so 2.9 becomes 2.
							return value => { writer.AddValue((int)(double)value); };
						case TypeCode.Decimal:
							return value => { writer.AddValue((int)(decimal)value); };
						case TypeCode.String:
							// Strings are parsed with invariant culture; text that is not an
							// integer throws FormatException, which ends the query.
							return value => { writer.AddValue(int.Parse((string)value, CultureInfo.InvariantCulture)); };
						case TypeCode.SByte:
							return value => { writer.AddValue((int)(sbyte)value); };
					}
					break;

				case TypeCode.Int64:
					switch (runtimeColumnTypeCode)
					{
						case TypeCode.Int64:
							return value => { writer.AddValue((long)value); };
						case TypeCode.Decimal:
							return value => { writer.AddValue((long)(decimal)value); };
						case TypeCode.String:
							return value => { writer.AddValue(long.Parse((string)value, CultureInfo.InvariantCulture)); };
					}
					break;
				case TypeCode.Double:
					switch (runtimeColumnTypeCode)
					{
						case TypeCode.Double:
							return value => { writer.AddValue((double)value); };
						case TypeCode.Decimal:
							return value => { writer.AddValue((double)(decimal)value); };
					}
					break;
				case TypeCode.Single:
					switch (runtimeColumnTypeCode)
					{
						case TypeCode.Single:
							return value => { writer.AddValue((float)value); };
					}
					break;
				case TypeCode.Decimal:
					switch (runtimeColumnTypeCode)
					{
						case TypeCode.Decimal:
							return value => { writer.AddValue((decimal)value); };
					}
					break;
				case TypeCode.String:
					// Guid and byte[] have TypeCode.Object, so they are compared against the
					// cached Type objects before the type-code switch.
					if (runtimeColumnType == GuidType)
					{
						return value => { writer.AddValue(((Guid)value).ToString()); };
					}

					if (runtimeColumnType == BytesType)
					{
						// Bytes are decoded with Encoding.Default, whose code page depends on the
						// runtime and machine.
						return value => { writer.AddValue(Encoding.Default.GetString((byte[])value)); };
					}

					switch (runtimeColumnTypeCode)
					{
						case TypeCode.String:
							return value =>
							{
								// Only trailing spaces are removed, so "ab  " becomes "ab" while "
								// ab" keeps its leading spaces.
								var TRIM_CHAR = " ".ToCharArray();
								writer.AddValue(((string)value).TrimEnd(TRIM_CHAR));
							};
					}

					break;
				case TypeCode.DateTime:
					if (runtimeColumnType == TimespanType)
					{
						// A TimeSpan becomes a DateTime with the same tick count, i.e. that time
						// of day on the date of DateTime.MinValue; 13:30:00 maps to 13:30 on that
						// first day.
						return value => { writer.AddValue(new DateTime(((TimeSpan)value).Ticks)); };
					}

					switch (runtimeColumnTypeCode)
					{
						case TypeCode.DateTime:
							return value => { writer.AddValue((DateTime)value); };
						case TypeCode.String:
							return value => { writer.AddValue(DateTime.Parse((string)value, CultureInfo.InvariantCulture)); };
					}
					break;
				default:
					// TimeSpan has TypeCode.Object, so TimeSpan schema columns reach the default
					// branch and are recognised by comparing types.
					if (schemaColumnType == TimespanType)
					{
						if (runtimeColumnType == TimespanType)
						{
							return value => { writer.AddValue((TimeSpan)value); };
						}

						if (runtimeColumnTypeCode == TypeCode.String)
						{
							return value => { writer.AddValue(TimeSpan.Parse((string)value, CultureInfo.InvariantCulture)); };
						}
					}
					break;
			}

			if (Logger.IsDebugEnabled)
				Logger.DebugFormat("Using generic ChangeType for {0}:{1} combination", schemaColumnTypeCode, runtimeColumnTypeCode);

			// The debug message names the type-code pair, so combinations that fall through to
			// this generic conversion can be found in the log.
			return value =>
			{
				var convertedValue = Convert.ChangeType(value, schemaColumnType, CultureInfo.InvariantCulture);
				writer.AddValue(convertedValue);
			};
		}

		/// <summary>
		/// Rewrites named parameters into positional ODBC markers. The pattern matches ? followed
		/// by a letter, then letters, digits or underscores, with optional dot-separated parts,
		/// ignoring case. Each match becomes ? and appends an entry keyed by name plus a running
		/// counter, keeping repeats separate and in marker order: "a = ?p AND b = ?p" becomes "a =
		/// ? AND b = ?" with entries p0 and p1. Names missing from the collection go into errors
		/// and still get an entry with a null value.
		/// </summary>
		private static string MapAndValidateParameters(string query, SqlParameterCollection parameters, ICollection<string> errors, out IEnumerable<KeyValuePair<string, SqlParameterValue>> usedParameters)
		{
			var temp = new List<KeyValuePair<string, SqlParameterValue>>();
			var counter = 0;

			MatchEvaluator addParameter = match =>
			{
				var name = match.Value.Substring(1); // Ignore the ?

				SqlParameterValue parameter;
				if (!parameters.TryGetValue(name, out parameter))
				{
					errors.Add(name);
				}
				temp.Add(new KeyValuePair<string, SqlParameterValue>(name + (counter++), parameter));
				return "?";
			};

			if (Logger.IsDebugEnabled && temp.Count != parameters.Count)
			{
				var usedParametersMap = temp.ToDictionary(key => key.Key, value => value.Value);
				var unusedParameters = parameters.Select(key => key.Key).Except(usedParametersMap.Select(key => key.Key));
				var unusedParametersString = string.Join(", ", unusedParameters);
				Logger.DebugFormat(CultureInfo.InvariantCulture,
					"The following explicitly declared parameter(s) '{0}' did not map to any parameter(s) in the supplied query '{1}'",
					unusedParametersString, query);
			}
			// The list is handed out before Regex.Replace runs; the evaluator fills this same list
			// during the replacement, so it is complete by the time the method returns.
			usedParameters = temp;

			return Regex.Replace(query, @"\?[a-z]+[a-z0-9_]*(\.[a-z]+[a-z0-9_]*)*", addParameter, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
		}

		/// <summary>
		/// ODBC matches parameters to ? markers by the order they are added, so the dictionary's
		/// enumeration order has to follow the marker order; the key only labels the parameter. The
		/// ODBC type comes from the DataValueType, refined for Int and String by the external MySQL
		/// type name when there is one, with unknown names falling back to Int or NVarChar. Values
		/// of any other type are added to errors and skipped.
		/// </summary>
		private static void AssignParameterValues(OdbcCommand command, Dictionary<string, SqlConstantValue> parameters, ICollection<KeyValuePair<string, SqlConstantValue>> errors)
		{
			foreach (var parameter in parameters)
			{
				var parameterType = parameter.Value.ExpectedType;
				var externalType = parameter.Value.ExpectedExternalTypeInfo;

				OdbcType dataType;

				if (DataValueType.Int.Equals(parameterType))
				{
					if (null == externalType)
					{
						dataType = OdbcType.Int;
					}
					else
					{
						switch (externalType.TypeName.ToUpperInvariant())
						{
							case "INTEGER":
								dataType = OdbcType.Int;
								break;
							case "TINYINT":
								dataType = OdbcType.TinyInt;
								break;
							case "SMALLINT":
								dataType = OdbcType.SmallInt;
								break;
							case "MEDIUMINT":
								dataType = OdbcType.Int;
								break;
							case "YEAR":
								dataType = OdbcType.SmallInt;
								break;
							default:
								dataType = OdbcType.Int;
								break;
						}
					}
				}
				else if (DataValueType.String.Equals(parameterType))
				{
					if (null == externalType)
					{
						dataType = OdbcType.NVarChar;
					}
					else
					{
						switch (externalType.TypeName.ToUpperInvariant())
						{
							case "CHAR":
								dataType = OdbcType.Char;
								break;
							case "NCHAR":
								dataType = OdbcType.NChar;
								break;
							case "NVARCHAR":
								dataType = OdbcType.NVarChar;
								break;
							case "VARCHAR":
								dataType = OdbcType.VarChar;
								break;
							case "MEDIUMTEXT":
								dataType = OdbcType.NVarChar;
								break;
							case "TINYTEXT":
								dataType = OdbcType.NVarChar;
								break;
							case "TEXT":
								dataType = OdbcType.Text;
								break;
							case "LONGTEXT":
								dataType = OdbcType.Text;
								break;
							case "ENUM":
								dataType = OdbcType.VarChar;
								break;
							case "SET":
								dataType = OdbcType.VarChar;
								break;
							default:
								dataType = OdbcType.NVarChar;
								break;
						}
					}
				}
				else if (DataValueType.Long.Equals(parameterType))
				{
					dataType = OdbcType.BigInt;
				}
				else if (DataValueType.Bool.Equals(parameterType))
				{
					dataType = OdbcType.Bit;
				}
				else if (DataValueType.DateTime.Equals(parameterType))
				{
					dataType = OdbcType.DateTime;
				}
				else if (DataValueType.Date.Equals(parameterType))
				{
					dataType = OdbcType.Date;
				}
				else if (DataValueType.Double.Equals(parameterType))
				{
					dataType = OdbcType.Double;
				}
				else if (DataValueType.Decimal.Equals(parameterType))
				{
					dataType = OdbcType.Decimal;
				}
				else if (DataValueType.Float.Equals(parameterType))
				{
					// Float parameters are bound as Double.
					dataType = OdbcType.Double;
				}
				else if (DataValueType.TimeSpan.Equals(parameterType))
				{
					dataType = OdbcType.Time;
				}
				else if (DataValueType.Binary.Equals(parameterType))
				{
					dataType = OdbcType.Binary;
				}
				else
				{
					if (Logger.IsDebugEnabled)
						Logger.DebugFormat(CultureInfo.InvariantCulture, "Unable to add prepared statement parameter '{0}' of type '{1}'", parameter.Key, parameterType?.ToString() ?? "Unknown");

					errors.Add(parameter);
					continue;
				}

				if (Logger.IsDebugEnabled)
					Logger.DebugFormat(CultureInfo.InvariantCulture, "Added prepared statement parameter '{0}' of type '{1}'", parameter.Key, dataType);

				var param = new OdbcParameter(parameter.Key, dataType);
				param.Value = parameter.Value.BoxedValue;
				command.Parameters.Add(param);
			}
		}

		/// <summary>
		/// Sets the command text, then binds every value; if any could not be bound, returns one
		/// error listing each failed name with its value and leaves the command unprepared. Prepare
		/// runs only once all parameters are in place.
		/// </summary>
		private static DataAdapterMethodError AssignParameterValues(OdbcCommand command, string query, Dictionary<string, SqlConstantValue> parameters)
		{
			command.CommandText = query;

			var errors = new List<KeyValuePair<string, SqlConstantValue>>();
			AssignParameterValues(command, parameters, errors);

			if (errors.Count > 0)
			{
				var buffer = new StringBuilder();

				buffer.AppendLine(Resources.CustomQueryParameterAssignmentError);

				foreach (var a in errors)
				{
					buffer.AppendFormat(CultureInfo.InvariantCulture, Resources.CustomQueryParameterAssignmentDetailedError, a.Key, a.Value.BoxedValue).AppendLine();
				}

				return DataAdapterMethodError.CreateUnknownExternalQueryError(buffer.ToString(), query);
			}

			command.Prepare();
			return null;
		}

		/// <summary>
		/// Reduces each used parameter to its first value; any parameter with no value at all is
		/// listed in an error and nothing is bound. Keys carry the counter suffix from the rewrite,
		/// so two uses of ?p become distinct entries p0 and p1 with the same value and
		/// Dictionary.Add never meets a duplicate key.
		/// </summary>
		private static DataAdapterMethodError AssignParameterValues(OdbcCommand command, string query, IEnumerable<KeyValuePair<string, SqlParameterValue>> parameters)
		{
			var sb = new StringBuilder();
			sb.AppendLine(Resources.CustomQueryNoValueAssignedError);
			var noValueFound = false;
			var constantParameters = new Dictionary<string, SqlConstantValue>();
			foreach (var keyValuePair in parameters)
			{
				if (keyValuePair.Value.Values.Count > 0)
				{
					constantParameters.Add(keyValuePair.Key, keyValuePair.Value.AsSqlConstantValues().First());
				}
				else
				{
					noValueFound = true;
					sb.AppendFormat(CultureInfo.InvariantCulture, Resources.CustomQueryParameterMismatchDetailedError, keyValuePair.Key).AppendLine();
				}
			}

			if (!noValueFound)
			{
				return AssignParameterValues(command, query, constantParameters);
			}

			return DataAdapterMethodError.CreateUnknownExternalError(sb.ToString());
		}

		/// <summary>
		/// Runs the rewrite and turns all unknown names into a single error listing each one; the
		/// rewritten query and used-parameter list are still produced when it fails.
		/// </summary>
		private static DataAdapterMethodError MapAndValidateParameters(string query, SqlParameterCollection parameters, out string parameterizedQuery, out IEnumerable<KeyValuePair<string, SqlParameterValue>> usedParameters)
		{
			var invalidParameterErrors = new List<string>();
			parameterizedQuery = MapAndValidateParameters(query, parameters, invalidParameterErrors, out usedParameters);
			if (invalidParameterErrors.Count != 0)
			{
				if (Logger.IsDebugEnabled)
				{
					foreach (var error in invalidParameterErrors)
					{
						Logger.DebugFormat(CultureInfo.InvariantCulture, "SQL parameter missmatch '{0}.", error);
					}
				}

				var buffer = new StringBuilder();
				buffer.AppendLine(Resources.CustomQueryParameterMismatch);

				foreach (var parameter in invalidParameterErrors)
				{
					buffer.AppendFormat(CultureInfo.InvariantCulture, Resources.CustomQueryParameterMismatchDetailedError, parameter).AppendLine();
				}

				return DataAdapterMethodError.CreateUnknownExternalQueryError(buffer.ToString(), query);
			}

			return null;
		}

		private static string GetIndexColumns()
		{
			return LoadResource("GetIndexColumns.sql");
		}

		/// <summary>
		/// Reads a SQL text file embedded in this assembly under the adapter namespace, such as
		/// GetIndexColumns.sql. A missing resource raises the exception built by
		/// ExceptionHelper.InvalidOperation; every failure is logged and rethrown. The catch closes
		/// the stream for failures that happen before the reader has taken it over.
		/// </summary>
		private static string LoadResource(string fileName)
		{
			Stream resourceStream = null;
			var fullResourceName = string.Format(CultureInfo.InvariantCulture, "Elteno.Dxp.Data.Adapters.MySql.{0}", fileName);

			try
			{
				resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(fullResourceName);

				if (resourceStream == null)
				{
					throw ExceptionHelper.InvalidOperation("Unable to find embedded resources '{0}'.", fullResourceName);
				}

				using (var sr = new StreamReader(resourceStream))
				{
					return sr.ReadToEnd();
				}
			}
			catch (Exception ex)
			{
				resourceStream?.Close();

				Logger.Error(string.Format(CultureInfo.InvariantCulture, "Unable to load resource '{0}'.", fullResourceName), ex);
				throw;
			}
		}

		/// <summary>
		/// The resource text is used as a composite format string, so {0}, {1} are filled from args
		/// and any literal brace in the SQL would have to be doubled.
		/// </summary>
		private static string LoadResourceFormat(string fileName, params object[] args)
		{
			return string.Format(CultureInfo.InvariantCulture, LoadResource(fileName), args);
		}

		/// <summary>
		/// Builds a placeholder parameter for a procedure parameter type, with a dummy value and,
		/// for string and binary types, a size of 1; it serves when the procedure is run for schema
		/// discovery and when output-parameter types are recorded. Type names match
		/// case-insensitively; any other name returns an unsupported-type error naming the
		/// procedure and leaves the parameter null.
		/// </summary>
		private static DataAdapterMethodError CreateSqlParameter(string parameterName, string dataType, string procedureName, out OdbcParameter odbcParameter)
		{
			switch (dataType.ToUpperInvariant())
			{
				case "CHAR":
					odbcParameter = new OdbcParameter(parameterName, OdbcType.Char) {Value = string.Empty, Size = 1};
					break;
				case "NCHAR":
					odbcParameter = new OdbcParameter(parameterName, OdbcType.NChar) {Value = string.Empty, Size = 1};
					break;
				case "TINYTEXT":
					odbcParameter = new OdbcParameter(parameterName, OdbcType.NVarChar) {Value = string.Empty, Size = 1};
					break;
				case "TEXT":
					odbcParameter = new OdbcParameter(parameterName, OdbcType.Text) {Value = string.Empty, Size = 1};
					break;
				case "MEDIUMTEXT":
					odbcParameter = new OdbcParameter(parameterName, OdbcType.Text) {Value = string.Empty, Size = 1};
					break;
				case "LONGTEXT":
					odbcParameter = new OdbcParameter(parameterName, OdbcType.Text) {Value = string.Empty, Size = 1};
					break;
				case "VARCHAR":
					odbcParameter = new OdbcParameter(parameterName, OdbcType.VarChar) {Value = string.Empty, Size = 1};
					break;
				case "NVARCHAR":
					odbcParameter = new OdbcParameter(parameterName, OdbcType.NVarChar) {Value = string.Empty, Size = 1};
					break;
				case "INT":
					odbcParameter = new OdbcParameter(parameterName, OdbcType.Int) {Value = 0};
					break;
				case "TINYINT":
					odbcParameter = new OdbcParameter(parameterName, OdbcType.TinyInt) {Value = 0};
					break;
				case "SMALLINT":
					odbcParameter = new OdbcParameter(parameterName, OdbcType.SmallInt) {Value = 0};
					break;
				case "MEDIUMINT":
					odbcParameter = new OdbcParameter(parameterName, OdbcType.Int) {Value = 0};
					break;
				case "YEAR":
					odbcParameter = new OdbcParameter(parameterName, OdbcType.SmallInt) {Value = (ushort) 0};
					break;
				case "DOUBLE":
					odbcParameter = new OdbcParameter(parameterName, OdbcType.Double) {Value = (double) 0};
					break;
				case "DECIMAL":
					odbcParameter = new OdbcParameter(parameterName, OdbcType.Decimal) {Value = (double) 0};
					break;
				case "DATETIME":
				case "TIMESTAMP":
					odbcParameter = new OdbcParameter(parameterName, OdbcType.DateTime) {Value = new DateTime(1975, 10, 11, 12, 13, 14)};
					break;
				case "BIGINT":
					odbcParameter = new OdbcParameter(parameterName, OdbcType.BigInt) {Value = 0};
					break;
				case "FLOAT":
					odbcParameter = new OdbcParameter(parameterName, OdbcType.Double) {Value = (double) 0};
					break;
				case "DATE":
					odbcParameter = new OdbcParameter(parameterName, OdbcType.Date) {Value = new DateTime(1970, 1, 1)};
					break;
				case "BIT":
					odbcParameter = new OdbcParameter(parameterName, OdbcType.Bit) {Value = 0};
					break;
				case "TIME":
					odbcParameter = new OdbcParameter(parameterName, OdbcType.Time) {Value = TimeSpan.Zero};
					break;
				case "TINYBLOB":
					odbcParameter = new OdbcParameter(parameterName, OdbcType.Binary) {Value = Array.Empty<byte>(), Size = 1};
					break;
				case "BLOB":
					odbcParameter = new OdbcParameter(parameterName, OdbcType.Binary) {Value = Array.Empty<byte>(), Size = 1};
					break;
				case "MEDIUMBLOB":
					odbcParameter = new OdbcParameter(parameterName, OdbcType.Binary) {Value = Array.Empty<byte>(), Size = 1};
					break;
				case "LONGBLOB":
					odbcParameter = new OdbcParameter(parameterName, OdbcType.Binary) {Value = Array.Empty<byte>(), Size = 1};
					break;
				case "BINARY":
					odbcParameter = new OdbcParameter(parameterName, OdbcType.Binary) {Value = Array.Empty<byte>(), Size = 1};
					break;
				default:
					odbcParameter = null;
					return DataAdapterMethodError.CreateUnsupportedExternalQueryError(string.Format(CultureInfo.CurrentCulture, Resources.UnsupportedParameterType, dataType), procedureName);
			}

			return null;
		}

		/// <summary>
		/// Wraps MetadataLoader so that an ODBC failure with native error 1227 anywhere in its
		/// error list becomes an "Insufficient privileges." error; returning null from the handler
		/// leaves every other exception to MetadataLoader.
		/// </summary>
		private static DataAdapterMethodError GetMetadata(OdbcConnection connection, string collectionName, string[] restrictions, out DataTable dataTable)
		{
			return MetadataLoader.GetMetadata(connection, collectionName, restrictions, out dataTable, Logger, ex =>
			{
				var odbcException = ex as OdbcException;
				if (null != odbcException)
				{
					// Error 1227 happens when the connecting user does not have permission to view the schema from mysql.
					// https://dev.mysql.com/doc/refman/5.7/en/error-messages-server.html#error_er_specificaccessdenied_error
					var errors = odbcException.Errors.Cast<OdbcError>();
					if (errors.Any(e => e.NativeError == 1227))
					{
						return DataAdapterMethodError.CreateUnknownExternalError("Insufficient privileges.");
					}
				}
				return null;
			});
		}

		/// <summary>
		/// Runs the embedded index-column query with the database name substituted for {0}. On an
		/// ODBC failure it logs at info level and returns an error, with the output left as an
		/// empty table.
		/// </summary>
		private static DataAdapterMethodError GetIndexColumnsTable(OdbcConnection connection, string database, out DataTable tableIndexColumns)
		{
			tableIndexColumns = new DataTable
			{
				Locale = CultureInfo.InvariantCulture
			};

			try
			{
				using var command = connection.CreateCommand();
				command.CommandText = string.Format(CultureInfo.InvariantCulture, GetIndexColumns(), database);
				command.CommandType = CommandType.Text;

				var adapter = new OdbcDataAdapter(command);
				adapter.Fill(tableIndexColumns);
				return null;
			}
			catch (OdbcException ex)
			{
				Logger.Info("Failed to get index columns information.", ex);
				return DataAdapterMethodError.CreateUnknownExternalError(ex.Message);
			}
		}

		/// <summary>
		/// Turns the procedure's rows with COLUMN_TYPE 1, the IN parameters, into named parameters
		/// on the table; rows of other kinds are skipped. The first type TypeMappings does not know
		/// ends the loop with its error, leaving the parameters added so far on the table.
		/// </summary>
		private static DataAdapterMethodError AddParametersForStoredProcedure(MutableDataTableSchema table, DataTable paramsTable)
		{
			const int PARAMETER_TYPE = 1;

			foreach (DataRow row in paramsTable.Rows)
			{
				if (Convert.ToInt32(row["COLUMN_TYPE"], CultureInfo.InvariantCulture) == PARAMETER_TYPE)
				{
					var parameterName = (string)row["COLUMN_NAME"];
					var typeName = (string)row["TYPE_NAME"];

					MutableDataTableNamedParameter namedParameter;
					var error = CreateNamedParameter(parameterName, typeName.ToUpperInvariant(), out namedParameter);
					if (error != null)
						return error;

					table.NamedParameters.Add(namedParameter);
				}
			}

			return null;
		}

		/// <summary>
		/// Searches each TypeMappings list for the upper-cased name and takes the first match's
		/// DataValueType, so "YEAR" becomes Int. ExternalTypeInfo keeps dataType as passed, which
		/// AddParametersForStoredProcedure has already upper-cased.
		/// </summary>
		private static DataAdapterMethodError CreateNamedParameter(string parameterName, string dataType, out MutableDataTableNamedParameter namedParameter)
		{
			var upper = dataType.ToUpperInvariant();

			foreach (var pair in TypeMappings)
			{
				if (pair.Value.Contains(upper))
				{
					namedParameter = new MutableDataTableNamedParameter(parameterName, pair.Key, new ExternalTypeInfo(dataType));
					return null;
				}
			}

			namedParameter = null;
			return DataAdapterMethodError.CreateUnknownExternalError(string.Format(CultureInfo.CurrentCulture, Resources.UnsupportedParameterType, dataType));
		}

		/// <summary>
		/// Only a FROM clause that names a table directly can be a procedure; the table's
		/// IsStoredProcedure attribute must be present and parse as true, and bool.Parse throws on
		/// text other than true or false.
		/// </summary>
		private static bool IsStoredProcedure(SqlQuery query, AdapterDataSchema schema)
		{
			var tableNameReference = query.FromClause.TableReference as SqlTableNameReference;
			if (tableNameReference == null)
				return false;

			string value;
			return schema.DataSchema.Tables[tableNameReference.TableName.Name].Attributes.TryGetValue(IsStoredProcedureAttributeName, out value) && bool.Parse(value);
		}

		/// <summary>
		/// Builds an OdbcParameter for each constant; every one CreateParameterValue rejects is
		/// listed in a single error with its name and value.
		/// </summary>
		private static DataAdapterMethodError CreateParameterValues(IDictionary<string, SqlConstantValue> parameters, out List<OdbcParameter> odbcParameters)
		{
			odbcParameters = new List<OdbcParameter>(parameters.Count);

			var invalidParameters = new List<KeyValuePair<string, SqlConstantValue>>();

			foreach (var keyValuePair in parameters)
			{
				var parameter = CreateParameterValue(keyValuePair.Key, keyValuePair.Value);
				if (parameter != null)
					odbcParameters.Add(parameter);
				else
					invalidParameters.Add(keyValuePair);
			}

			if (invalidParameters.Count > 0)
			{
				var buffer = new StringBuilder();

				buffer.AppendLine(Resources.CustomQueryParameterAssignmentError);

				foreach (var parameter in invalidParameters)
				{
					buffer.AppendFormat(CultureInfo.InvariantCulture, Resources.CustomQueryParameterAssignmentDetailedError, parameter.Key, parameter.Value.BoxedValue).AppendLine();
				}

				return DataAdapterMethodError.CreateUnknownExternalError(buffer.ToString());
			}

			return null;
		}

		/// <summary>
		/// Chooses the ODBC type from the expected DataValueType and, for strings, integers,
		/// date-times and binaries, also from the external MySQL type name. The size is the length
		/// of the value's Image with a minimum of 1, so an image of "abc" gives 3 and an empty one
		/// gives 1. Each parameter is input-only; an unsupported DataValueType returns null, which
		/// the caller reports.
		/// </summary>
		private static OdbcParameter CreateParameterValue(string parameterName, SqlConstantValue parameterValue)
		{
			OdbcParameter sqlParameter = null;
			var parameterType = parameterValue.ExpectedType;
			var boxedValue = parameterValue.BoxedValue;
			var size = Math.Max(parameterValue.Image.Length, 1);

			if (DataValueType.String.Equals(parameterType))
			{
				var externalType = parameterValue.ExpectedExternalTypeInfo;
				if (null != externalType)
				{
					switch (externalType.TypeName.ToUpperInvariant())
					{
						case "CHAR":
							sqlParameter = new OdbcParameter(parameterName, OdbcType.Char, size);
							break;
						case "NCHAR":
							sqlParameter = new OdbcParameter(parameterName, OdbcType.NChar, size);
							break;
						case "TINYTEXT":
							sqlParameter = new OdbcParameter(parameterName, OdbcType.NVarChar, size);
							break;
						case "TEXT":
							sqlParameter = new OdbcParameter(parameterName, OdbcType.Text, size);
							break;
						case "MEDIUMTEXT":
							sqlParameter = new OdbcParameter(parameterName, OdbcType.Text, size);
							break;
						case "LONGTEXT":
							sqlParameter = new OdbcParameter(parameterName, OdbcType.Text, size);
							break;
						case "VARCHAR":
							sqlParameter = new OdbcParameter(parameterName, OdbcType.VarChar, size);
							break;
						case "NVARCHAR":
							sqlParameter = new OdbcParameter(parameterName, OdbcType.VarChar, size);
							break;
						case "ENUM":
							sqlParameter = new OdbcParameter(parameterName, OdbcType.VarChar, size);
							break;
						case "SET":
							sqlParameter = new OdbcParameter(parameterName, OdbcType.VarChar, size);
							break;
					}
				}
				else
				{
					sqlParameter = new OdbcParameter(parameterName, OdbcType.NVarChar, size);
				}
			}
			else if (DataValueType.Int.Equals(parameterType))
			{
				var externalType = parameterValue.ExpectedExternalTypeInfo;
				if (null != externalType)
				{
					switch (externalType.TypeName.ToUpperInvariant())
					{
						case "INT":
							sqlParameter = new OdbcParameter(parameterName, OdbcType.Int, size);
							break;
						case "TINYINT":
							sqlParameter = new OdbcParameter(parameterName, OdbcType.TinyInt, size);
							break;
						case "SMALLINT":
							sqlParameter = new OdbcParameter(parameterName, OdbcType.SmallInt, size);
							break;
						case "MEDIUMINT":
							sqlParameter = new OdbcParameter(parameterName, OdbcType.Int, size);
							break;
						case "YEAR":
							sqlParameter = new OdbcParameter(parameterName, OdbcType.Int, size);
							break;
					}
				}
				else
				{
					sqlParameter = new OdbcParameter(parameterName, OdbcType.Int, size);
				}
			}
			else if (DataValueType.Double.Equals(parameterType))
			{
				sqlParameter = new OdbcParameter(parameterName, OdbcType.Double, size);
			}
			else if (DataValueType.Decimal.Equals(parameterType))
			{
				sqlParameter = new OdbcParameter(parameterName, OdbcType.Decimal, size);
			}
			else if (DataValueType.DateTime.Equals(parameterType))
			{
				var externalType = parameterValue.ExpectedExternalTypeInfo;
				if (externalType != null)
				{
					switch (externalType.TypeName.ToUpperInvariant())
					{
						case "DATETIME":
							sqlParameter = new OdbcParameter(parameterName, OdbcType.DateTime, size);
							break;
						case "TIMESTAMP":
							sqlParameter = new OdbcParameter(parameterName, OdbcType.DateTime, size);
							break;
						default:
							sqlParameter = new OdbcParameter(parameterName, OdbcType.DateTime, size);
							break;
					}
				}
				else
				{
					sqlParameter = new OdbcParameter(parameterName, OdbcType.DateTime, size);
				}
			}
			else if (DataValueType.Long.Equals(parameterType))
			{
				sqlParameter = new OdbcParameter(parameterName, OdbcType.BigInt, size);
			}
			else if (DataValueType.Float.Equals(parameterType))
			{
				sqlParameter = new OdbcParameter(parameterName, OdbcType.Double, size);
			}
			else if (DataValueType.Date.Equals(parameterType))
			{
				sqlParameter = new OdbcParameter(parameterName, OdbcType.Date, size);
			}
			else if (DataValueType.Bool.Equals(parameterType))
			{
				sqlParameter = new OdbcParameter(parameterName, OdbcType.Bit, size);
			}
			else if (DataValueType.TimeSpan.Equals(parameterType))
			{
				sqlParameter = new OdbcParameter(parameterName, OdbcType.Time, size);
			}
			else if (DataValueType.Binary.Equals(parameterType))
			{
				var externalType = parameterValue.ExpectedExternalTypeInfo;
				if (externalType != null)
				{
					switch (externalType.TypeName.ToUpperInvariant())
					{
						case "TINYBLOB":
							sqlParameter = new OdbcParameter(parameterName, OdbcType.Binary, size);
							break;
						case "BLOB":
							sqlParameter = new OdbcParameter(parameterName, OdbcType.Binary, size);
							break;
						case "MEDIUMBLOB":
							sqlParameter = new OdbcParameter(parameterName, OdbcType.Binary, size);
							break;
						case "LONGBLOB":
							sqlParameter = new OdbcParameter(parameterName, OdbcType.Binary, size);
							break;
						case "BINARY":
							sqlParameter = new OdbcParameter(parameterName, OdbcType.Binary, size);
							break;
						default:
							sqlParameter = new OdbcParameter(parameterName, OdbcType.Binary, size);
							break;
					}
				}
				else
				{
					sqlParameter = new OdbcParameter(parameterName, OdbcType.Binary, size);
				}
			}
			else
			{
				if (Logger.IsDebugEnabled)
					Logger.DebugFormat("Unable to add prepared statement parameter '{0}' of type '{1}'", parameterName, parameterType?.ToString() ?? "Unknown");

				return null;
			}

			if (Logger.IsDebugEnabled)
				Logger.DebugFormat("Added prepared statement parameter '{0}' of type '{1}'", parameterName, sqlParameter.OdbcType);

			sqlParameter.Direction = ParameterDirection.Input;
			sqlParameter.Value = boxedValue;

			return sqlParameter;
		}

		/// <summary>
		/// With no column list the reader's columns are used in their own order. Otherwise each
		/// expected name is resolved with GetOrdinal, which throws IndexOutOfRangeException for an
		/// unknown name; all unknown names are gathered into one error and the ordinals are nulled.
		/// Expected [b, a] against reader columns a, b, c gives ordinals [1, 0].
		/// </summary>
		private static DataAdapterMethodError GetColumnOrdinals(OdbcDataReader reader, IList<string> columnNames, out int[] columnOrdinals)
		{
			if (columnNames == null)
			{
				columnOrdinals = Enumerable.Range(0, reader.FieldCount).ToArray();
				return null;
			}

			columnOrdinals = new int[columnNames.Count];

			var unknownColumns = new List<string>();

			for (var i = 0; i < columnNames.Count; i++)
			{
				try
				{
					columnOrdinals[i] = reader.GetOrdinal(columnNames[i]);
				}
				catch (IndexOutOfRangeException)
				{
					unknownColumns.Add(columnNames[i]);
				}
			}

			if (unknownColumns.Count == 0)
				return null;

			columnOrdinals = null;
			return DataAdapterMethodError.CreateUnknownExternalError(string.Format(CultureInfo.CurrentCulture, Resources.StoredProcedureMissingColumns, string.Join(", ", unknownColumns)));
		}

		/// <summary>
		/// Builds one writer per schema column, aligned with columnOrdinals so that writer i reads
		/// reader column columnOrdinals[i]; columnOrdinals must have at least as many entries as
		/// schemaColumnTypes.
		/// </summary>
		private static List<Action<object>> CreateValueWriters(OdbcDataReader reader, SbdfTableWriter writer, int[] columnOrdinals, IReadOnlyList<Type> schemaColumnTypes)
		{
			var valueWriters = new List<Action<object>>(schemaColumnTypes.Count);

			for (var i = 0; i < schemaColumnTypes.Count; i++)
			{
				var ordinal = columnOrdinals[i];

				var runtimeType = reader.GetFieldType(ordinal);
				var schemaType = schemaColumnTypes[i];

				// Fix for MySQL Connector/ODBC 5.1, which might return decimal values as SqlDecimal. See ODBCNET-123 in MySQL bug tracker.
				if (schemaType == typeof(double) && reader.GetProviderSpecificFieldType(ordinal) == typeof(SqlDecimal))
				{
					runtimeType = typeof(decimal);
				}

				valueWriters.Add(CreateValueWriter(writer, runtimeType, schemaType));
			}

			return valueWriters;
		}

		/// <summary>
		/// Reduces each parameter to its first value before building ODBC parameters; parameters
		/// without any value are reported together and no parameters are created.
		/// </summary>
		private static DataAdapterMethodError CreateParameterValues(IEnumerable<KeyValuePair<string, SqlParameterValue>> parameters, out List<OdbcParameter> odbcParameter)
		{
			var constantParameters = new Dictionary<string, SqlConstantValue>();
			var invalidParameters = new List<string>();

			foreach (var keyValuePair in parameters)
			{
				if (keyValuePair.Value.Values.Count > 0)
				{
					var parameterName = keyValuePair.Key;
					constantParameters.Add(parameterName, keyValuePair.Value.AsSqlConstantValues().First());
				}
				else
				{
					invalidParameters.Add(keyValuePair.Key);
				}
			}

			if (invalidParameters.Count > 0)
			{
				odbcParameter = null;

				var buffer = new StringBuilder(Resources.CustomQueryParameterMismatch);

				invalidParameters.ForEach(p => { buffer.AppendFormat(CultureInfo.CurrentCulture, Resources.CustomQueryParameterMismatchDetailedError, p); });

				return DataAdapterMethodError.CreateUnknownExternalError(buffer.ToString());
			}

			return CreateParameterValues(constantParameters, out odbcParameter);
		}

		/// <summary>
		/// Uses the ODBC call escape syntax with one ? per parameter; the doubled braces produce
		/// literal braces, so name db.proc with two parameters gives "{call db.proc (?,?)}".
		/// </summary>
		private static string FormatProcedureCall(string escapedProcedureName, IEnumerable<OdbcParameter> parameters)
		{
			return Localization.FormatInvariant("{{call {0} ({1})}}", escapedProcedureName, string.Join(",", parameters.Select(p => "?")));
		}

		/// <summary>
		/// Renders the value as a string constant through MySqlQueryFormatter, so schema and
		/// procedure names can be embedded in the procedure-parameter SQL.
		/// </summary>
		private static string EscapeString(string value)
		{
			return MySqlQueryFormatter.Format(SqlQueryFactory.CreateValue(value, DataValueType.String, null));
		}

		private static bool IsTimeout(OdbcException ex)
		{
			// MariaDB or MySQL (https://mariadb.com/kb/en/mariadb-error-codes-new/)
			int[] timeoutErrors = {3024, 3699};
			return ex.Errors.Cast<OdbcError>().Any(e => timeoutErrors.Contains(e.NativeError));
		}

		/// <summary>
		/// Builds a map from provider type code to MySQL type name using the driver's DataTypes
		/// metadata. Rows are sorted by code and the first name for each code is kept; OrderBy is
		/// stable, so ties keep the driver's order. The Unicode and MariaDB driver flags only add
		/// names for codes still missing. If the open or the metadata read fails, the map comes
		/// back empty and every custom-query column then fails to map.
		/// </summary>
		private IDictionary<int, string> GetProviderDatatypeMapping()
		{
			var map = new Dictionary<int, string>();

			DataTable datatypesTable;
			using (var connection = new OdbcConnection(ConnectionString))
			{
				if (TryOpenConnection(connection) != null)
				{
					return map;
				}

				if (GetMetadata(connection, "DataTypes", null, out datatypesTable) != null)
				{
					return map;
				}
			}

			foreach (var row in datatypesTable.Rows.Cast<DataRow>().OrderBy(row => (int)row["ProviderDbType"]).Select(row => new {ProviderDbType = (int)row["ProviderDbType"], TypeName = row["TypeName"].ToString()}))
			{
				if (!map.ContainsKey(row.ProviderDbType))
				{
					map.Add(row.ProviderDbType, row.TypeName);
				}
			}

			void AddIfMissing(OdbcType type, string externalName)
			{
				if (!map.ContainsKey((int)type))
				{
					map.Add((int)type, externalName);
				}
			}

			if (adapter.UsesUnicodeDriver)
			{
				AddIfMissing(OdbcType.NChar, "NCHAR");
				AddIfMissing(OdbcType.NText, "TEXT");
				AddIfMissing(OdbcType.NVarChar, "NVARCHAR");
			}

			if (adapter.UsesMariaDBDriver)
			{
				AddIfMissing(OdbcType.Real, "FLOAT");
			}

			return map;
		}

		/// <summary>
		/// Maps each column of a reader schema table through the provider-type map and
		/// AddColumnToTable. A code with no name is recorded and the loop continues, so all
		/// unmapped columns are reported together; mapped columns are still added to the table even
		/// when an error is returned. For a DECIMAL type name with no size of its own,
		/// NumericPrecision 10 with scale 0 yields precision 9 and an Int column.
		/// </summary>
		private DataAdapterMethodError MapColumnsFromCustomQueryToDxp(MutableDataTableSchema table, DataTable schemaTable)
		{
			var buffer = new StringBuilder();

			buffer.AppendLine(Resources.CustomQueryTypeMappingError);
			var errorOccured = false;

			var providerDbTypeDictionary = GetProviderDatatypeMapping();

			foreach (DataRow row in schemaTable.Rows)
			{
				var columnName = (string)row["ColumnName"];

				var providerDbType = (int)row["ProviderType"];
				var precision = row["NumericPrecision"] is DBNull ? -1 : (short)row["NumericPrecision"] - 1; // MySQL adds one for the decimal but does not report that (Doesn't count the minus sign eithe)
				var scale = row["NumericScale"] is DBNull ? -1 : (short)row["NumericScale"];

				string typeName;
				if (providerDbTypeDictionary.TryGetValue(providerDbType, out typeName))
				{
					AddColumnToTable(table, columnName, typeName, precision, scale, -1);
				}
				else
				{
					if (Logger.IsDebugEnabled)
					{
						Logger.DebugFormat("Unable to map custom query column '{0}' in table '{1}' with provider type '{2}' to a Elteno type.", columnName, table.Name, providerDbType);
					}

					errorOccured = true;
					buffer.AppendFormat(CultureInfo.InvariantCulture, Resources.CustomQueryTypeMappingDetailedError, columnName, providerDbType).AppendLine();
				}
			}

			return errorOccured ? DataAdapterMethodError.CreateUnknownExternalError(buffer.ToString()) : null;
		}

		/// <summary>
		/// Error-returning variant: an ODBC failure is logged at info level and turned into an
		/// error, with an empty result table.
		/// </summary>
		private DataAdapterMethodError GetMetadataTable(OdbcConnection connection, string sql, out DataTable resultTable)
		{
			try
			{
				resultTable = GetMetadataTable(connection, sql);
				return null;
			}
			catch (OdbcException ex)
			{
				resultTable = new DataTable {Locale = CultureInfo.InvariantCulture};
				Logger.Info("Failed to load metadata information.", ex);
				return DataAdapterMethodError.CreateUnknownExternalError(ex.Message);
			}
		}

		/// <summary>
		/// The SQL is formatted once more with the adapter's database as {0} before it runs.
		/// </summary>
		private DataTable GetMetadataTable(OdbcConnection connection, string sql)
		{
			var resultTable = new DataTable {Locale = CultureInfo.InvariantCulture};

			using var command = connection.CreateCommand();
			command.CommandText = string.Format(CultureInfo.InvariantCulture, sql, adapter.Database);
			command.CommandType = CommandType.Text;

			var dataAdapter = new OdbcDataAdapter(command);
			dataAdapter.Fill(resultTable);

			return resultTable;
		}

		/// <summary>
		/// Loads column schemas for the selected tables over one connection. The selection is
		/// materialised first because BuildPrimaryKeys enumerates it again. The collation check
		/// opens a connection of its own and its result is stamped on every table. Plain tables get
		/// columns from COLUMNS metadata; procedures get IN parameters and flags instead, their
		/// result columns being filled later by GetCompleteTableSchemaCoreImpl. Primary keys are
		/// added once all tables exist.
		/// </summary>
		private DataAdapterMethodError GetTableSchemasCoreImpl(IEnumerable<TableIdentifier> selectedTables, MutableDataSchema schema)
		{
			selectedTables = selectedTables as IReadOnlyList<TableIdentifier> ?? selectedTables.ToList();
			DataAdapterMethodError error;

			bool isInsensitive;
			error = GetCaseInsensitiveCollationAttribute(out isInsensitive);
			if (error != null)
				return error;

			using (var connection = new OdbcConnection(ConnectionString))
			{
				error = TryOpenConnection(connection);

				if (error != null)
					return error;

				foreach (var selectedTable in selectedTables)
				{
					var tableName = selectedTable.DisplayName; // Use displayName as it doesn't contain the prefix
					var schemaTable = schema.AddTable(selectedTable.Name, tableName);

					// Group and TableDisplayName are read back by GetCompleteTableSchemaCoreImpl
					// to build the schema-qualified procedure name.
					schemaTable.Attributes.Add("CaseInsensitiveCollation", isInsensitive ? bool.TrueString : bool.FalseString);
					schemaTable.Attributes.Add("Group", selectedTable.DisplayGroup);
					schemaTable.Attributes.Add("TableDisplayName", tableName);

					if (!selectedTable.SupportsCustomDefinition)
					{
						DataTable columnsTable;
						// Restricts the COLUMNS lookup to the adapter's database and this table.
						error = GetMetadata(connection, "COLUMNS", new[] {null, adapter.Database, tableName}, out columnsTable);
						if (error != null)
							return error;

						MapColumnsFromMySqlToDxp(columnsTable.Rows.Cast<DataRow>(), schemaTable);
					}
					else
					{
						// error is null when this branch starts, so the check after the try only
						// fires when the catch has set it.
						DataTable procedureParamsTable = null;
						try
						{
							procedureParamsTable = LoadProcedureParameters(connection, adapter.Database, tableName);
						}
						catch (OdbcException ex)
						{
							Logger.Info("Failed to retrieve procedure parameters.", ex);
							error = DataAdapterMethodError.CreateUnknownExternalError(ex.Message);
						}

						if (error != null)
							return error;

						schemaTable.Attributes.Add("SupportsRelations", bool.FalseString);
						schemaTable.Attributes.Add("SupportsCustomDefinition", bool.TrueString);
						schemaTable.Attributes.Add(IsStoredProcedureAttributeName, bool.TrueString);
						// Procedure results can only be imported.
						schemaTable.AllowedImportModes = AllowedImportModes.Import;

						// A bad parameter in any procedure stops the schema load at once.
						error = AddParametersForStoredProcedure(schemaTable, procedureParamsTable);
						if (error != null)
							return error;
					}
				}

				// Add the primary keys of the selected tables
				error = BuildPrimaryKeys(connection, selectedTables, schema);
				if (error != null)
					return error;
			}

			return null;
		}

		/// <summary>
		/// Lists tables and views of the adapter's database together with its stored procedures,
		/// all over one connection. View rows are merged into the table rows only when there are
		/// any. Rows missing TABLE_CAT or TABLE_NAME are skipped, and if either column is absent no
		/// tables are listed. Only procedures whose PROCEDURE_TYPE is 1 are kept; a null type also
		/// counts as unsupported.
		/// </summary>
		private DataAdapterMethodError GetTablesCoreImpl(List<TableIdentifier> tablesBuilder)
		{
			DataTable tables;
			DataTable procedures;
			using (var connection = new OdbcConnection(ConnectionString))
			{
				var error = TryOpenConnection(connection);
				if (error != null)
					return error;

				error = GetMetadata(connection, "TABLES", new[] {adapter.Database}, out tables);
				if (error != null)
					return error;

				DataTable views;
				error = GetMetadata(connection, "VIEWS", new[] {adapter.Database}, out views);
				if (error != null)
					return error;

				if (views != null && views.Rows.Count > 0)
				{
					tables.Merge(views);
				}

				error = GetMetadata(connection, "PROCEDURES", new[] {adapter.Database}, out procedures);
				if (error != null)
					return error;
			}

			if (tables.Columns.Contains("TABLE_CAT") && tables.Columns.Contains("TABLE_NAME"))
			{
				foreach (DataRow row in tables.Rows)
				{
					if ((row["TABLE_CAT"] is DBNull) || row["TABLE_NAME"] is DBNull)
						continue;
					tablesBuilder.Add(CreateTableIdentifier((string)row["TABLE_CAT"], (string)row["TABLE_NAME"]));
				}
			}

			if (procedures.Columns.Contains("PROCEDURE_TYPE"))
			{
				foreach (DataRow row in procedures.Rows)
				{
					int? procedureType = null;
					if (!(row["PROCEDURE_TYPE"] is DBNull))
					{
						procedureType = Convert.ToInt32(row["PROCEDURE_TYPE"], CultureInfo.InvariantCulture);
					}

					if (procedureType != 1)
					{
						Logger.DebugFormat("Unsupported procedure type {0}.", procedureType);
						continue;
					}

					// Marks the entry as a procedure that takes a custom definition and has no
					// custom relations.
					var customAttributes = new Dictionary<string, string>
					{
						{"SupportsCustomDefinition", bool.TrueString},
						{"SupportsCustomRelations", bool.FalseString}
					};
					tablesBuilder.Add(CreateTableIdentifier((string)row["PROCEDURE_CAT"], (string)row["PROCEDURE_NAME"], customAttributes));
				}
			}

			return null;
		}

		/// <summary>
		/// Finds foreign keys, widens the selection with the tables they reference, loads schemas
		/// for the whole set into schema, and attaches the relations whose tables and columns exist
		/// there. Identical rows are merged by grouping on every field. Widening follows keys whose
		/// referencing table is selected: if A references B and B references C, selecting A adds B,
		/// and with recursive set a second pass also adds C, stopping after a pass that adds
		/// nothing.
		/// </summary>
		private DataAdapterMethodError GetTableRelationsCoreImpl(IEnumerable<TableIdentifier> selectedTables, bool recursive, MutableDataSchema schema)
		{
			try
			{
				var relatedTableIdentifiers = selectedTables.ToList();
				using (var connection = new OdbcConnection(ConnectionString))
				{
					var error = TryOpenConnection(connection);
					if (error != null)
						return error;

					DataTable rawRows;
					var sql = LoadResourceFormat("GetForeignKeyColumns.sql", adapter.Database);
					error = GetMetadataTable(connection, sql, out rawRows);
					if (error != null)
						return error;

					var foreignKeys = (from constraintName in rawRows.Rows.Cast<DataRow>()
						group constraintName by new
						{
							ConstraintName = (string)constraintName["CONSTRAINT_NAME"],
							PrimaryTable = (string)constraintName["TABLE_NAME"],
							Schema = (string)constraintName["TABLE_SCHEMA"],
							ForeignTable = (string)constraintName["REFERENCED_TABLE_NAME"],
							TableIdentifier = CreateTableIdentifier((string)constraintName["REFERENCED_TABLE_SCHEMA"], (string)constraintName["REFERENCED_TABLE_NAME"]),
							ColumnName = (string)constraintName["COLUMN_NAME"],
							ReferencedColumnName = (string)constraintName["REFERENCED_COLUMN_NAME"]
						}
						into buffer
						select new
						{
							buffer.Key.ConstraintName,
							buffer.Key.PrimaryTable,
							buffer.Key.Schema,
							buffer.Key.ForeignTable,
							buffer.Key.TableIdentifier,
							buffer.Key.ColumnName,
							buffer.Key.ReferencedColumnName
						}).ToList();

					// Determine the full set of tables (including related)
					bool tablesAdded;
					do
					{
						tablesAdded = false;
						// Selected tables are matched by display name and schema; a referenced
						// table counts as new only if no identifier in the list has the same Name.
						foreach (var fk in foreignKeys.Where(foreignKey => relatedTableIdentifiers.Any(t => t.DisplayName == foreignKey.PrimaryTable && t.DisplayGroup == foreignKey.Schema)))
						{
							if (!relatedTableIdentifiers.Any(t => t.Name == fk.TableIdentifier.Name))
							{
								relatedTableIdentifiers.Add(fk.TableIdentifier);
								tablesAdded = true;
							}
						}
					} while (recursive && tablesAdded);

					GetTableSchemasCoreImpl(relatedTableIdentifiers, schema);

					var tableNameToSchema = schema.Tables.ToDictionary(t => t.Name);

					// CreateTableIdentifier gives an identifier whose Name is its second argument,
					// so in this grouping PrimaryTable is the referenced table and ForeignTable
					// the referencing one, the reverse of the row fields with the same names.
					// Column pairs are ordered by referencing column name, and relations whose
					// referenced table did not load are dropped.
					var relations = from row in foreignKeys
						group row by new
						{
							row.ConstraintName,
							PrimaryTable = CreateTableIdentifier(row.ForeignTable, row.ForeignTable).Name,
							ForeignTable = CreateTableIdentifier(row.ForeignTable, row.PrimaryTable).Name,
							ForeignTableIdentifier = CreateTableIdentifier(row.ForeignTable, row.ForeignTable)
						}
						into @group
						select new
						{
							@group.Key.ConstraintName,
							@group.Key.PrimaryTable,
							@group.Key.ForeignTable,
							@group.Key.ForeignTableIdentifier,
							Columns = from row in @group
								orderby row.ColumnName
								select new
								{
									PrimaryColumn = row.ReferencedColumnName,
									ForeignColumn = row.ColumnName
								}
						}
						into s
						where tableNameToSchema.ContainsKey(s.PrimaryTable)
							select s;

					foreach (var relation in relations)
					{
						MutableDataTableSchema pSchema = null;
						MutableDataTableSchema fSchema = null;
						// Used when the constraint has no name, e.g. Elteno_FK_orders_customer_id
						// for referencing table orders and column customer_id.
						var constraintName = relation.ConstraintName ?? string.Format(CultureInfo.InvariantCulture, "Elteno_FK_{0}_{1}", relation.ForeignTable, string.Join("_", relation.Columns.Select(c => c.ForeignColumn)));

						// Both sides must be in the loaded schema; a relation missing either table
						// is logged and skipped.
						if (
							!tableNameToSchema.TryGetValue(relation.PrimaryTable, out pSchema) ||
							!tableNameToSchema.TryGetValue(relation.ForeignTable, out fSchema))
						{
							if (Logger.IsDebugEnabled)
							{
								Logger.DebugFormat(CultureInfo.InvariantCulture, "Not adding relation {0} to schema. Table(s) not found.", constraintName);
							}
							continue;
						}

						var relationBuilder = schema.AddRelation(constraintName, pSchema, fSchema);

						foreach (var columnPair in relation.Columns)
						{
							var pColumn = pSchema.Columns.SingleOrDefault(c => c.Name == columnPair.PrimaryColumn);
							var fColumn = fSchema.Columns.SingleOrDefault(c => c.Name == columnPair.ForeignColumn);

							if (null == pColumn || null == fColumn)
							{
								if (Logger.IsDebugEnabled)
								{
									Logger.DebugFormat(CultureInfo.InvariantCulture, "Not adding relation {0} to schema. Column(s) not found.", constraintName);
								}
								// The relation exists before its columns are checked, so a missing
								// column removes it again; nulling the builder keeps the success
								// message from being logged.
								schema.Relations.Remove(relationBuilder);
								relationBuilder = null;
								break; // One column might have been lost, go to next relation
							}

							relationBuilder.AddColumnPair(pColumn, fColumn);
						}

						if (relationBuilder != null && Logger.IsDebugEnabled)
						{
							Logger.DebugFormat(CultureInfo.InvariantCulture, "Added relation {0}: {1} ({2}) -> {3} ({4})", constraintName, relation.ForeignTable, string.Join(", ", relation.Columns.Select(c => c.ForeignColumn)), relation.PrimaryTable,
								string.Join(", ", relation.Columns.Select(c => c.PrimaryColumn)));
						}
					}
				}
				return null;
			}
			catch (OdbcException ex)
			{
				Logger.Error("Failed to retrieve foreign keys.", ex);
				return DataAdapterMethodError.CreateUnknownExternalError(ex.Message);
			}
		}

		/// <summary>
		/// Adds at most one primary key per non-procedure table, chosen from unique indexes. Loaded
		/// tables are keyed by DisplayName, so two loaded tables sharing a display name make
		/// Dictionary.Add throw. Index metadata is fetched per table and merged, while the index
		/// columns come from one query over the whole database.
		/// </summary>
		private DataAdapterMethodError BuildPrimaryKeys(OdbcConnection connection, IEnumerable<TableIdentifier> selectedTables, MutableDataSchema schema)
		{
			var tables = new Dictionary<string, MutableDataTableSchema>();
			DataAdapterMethodError error;

			foreach (var table in schema.Tables)
			{
				tables.Add(table.DisplayName, table);
			}

			var tableIndexes = new DataTable {Locale = CultureInfo.InvariantCulture};

			foreach (var tableIdentifier in selectedTables)
			{
				if (!tableIdentifier.SupportsCustomDefinition)
				{
					var tableName = tableIdentifier.DisplayName;
					var restrictions = new[] {null, adapter.Database, tableName};
					DataTable tempTable;
					error = GetMetadata(connection, "Indexes", restrictions, out tempTable);
					if (error != null)
						return error;

					if (tempTable.Rows != null && tempTable.Rows.Count > 0)
					{
						tableIndexes.Merge(tempTable);
					}
				}
			}

			DataTable tableIndexColumns;
			error = GetIndexColumnsTable(connection, adapter.Database, out tableIndexColumns);
			if (error != null)
				return error;

			// Unique indexes with their ordered columns; the primary index is taken first
			var indexesQuery = from tablesRow in tableIndexes.Rows.Cast<DataRow>()
				where
					(3 == Convert.ToInt32(tablesRow["TYPE"], CultureInfo.InvariantCulture)) &&
					(Convert.ToInt32(tablesRow["NON_UNIQUE"], CultureInfo.InvariantCulture) == 0)
				join indexRow in tableIndexColumns.Rows.Cast<DataRow>()
					on new
					{
						IndexName = (string)tablesRow["INDEX_NAME"],
						TableName = (string)tablesRow["TABLE_NAME"]
					}
					equals new
					{
						IndexName = (string)indexRow["INDEX_NAME"],
						TableName = (string)indexRow["TABLE_NAME"]
					}
					into indexColumnRows
				select new
				{
					Name = (string)tablesRow["INDEX_NAME"],
					Table = (string)tablesRow["TABLE_NAME"],
					Columns = from row in indexColumnRows
						orderby Convert.ToInt64(row["ORDINAL_POSITION"], CultureInfo.InvariantCulture)
						select (string)row["COLUMN_NAME"]
				};

			// PRIMARY indexes come first because OrderByDescending puts true before false. An
			// index is used only if every column exists on the loaded table, and once a table has
			// a primary key later indexes are ignored: a table with PRIMARY on id and a unique
			// email index gets its key on id, while one with only a unique code index gets its key
			// on code.
			foreach (var index in indexesQuery.Where(s => { return tables.ContainsKey(s.Table); }).OrderByDescending(s => s.Name.ToUpper(CultureInfo.InvariantCulture) == "PRIMARY"))
			{
				var columns = (from indexColumn in index.Columns
					select tables[index.Table].Columns.SingleOrDefault(column => column.Name == indexColumn)).ToArray();

				if (!columns.All(column => column != null))
					continue;

				if (tables[index.Table].Constraints.Any(c => c.ConstraintType == DataTableConstraintType.PrimaryKey))
					continue;

				// Fallback name for an index without one, e.g. Elteno_PK_orders.
				var indexName = index.Name ?? string.Format(CultureInfo.InvariantCulture, "Elteno_PK_{0}", index.Table);
				tables[index.Table].AddConstraint(indexName, DataTableConstraintType.PrimaryKey, columns);
			}

			return null;
		}

		/// <summary>
		/// Reads the default collation of the adapter's database through a parameterised query on
		/// its own connection. A name containing _CI gives true, _CS gives false, and any other
		/// name, a missing schema row or an ODBC failure leaves the default true. Only a failure to
		/// open the connection is returned as an error.
		/// </summary>
		private DataAdapterMethodError GetCaseInsensitiveCollationAttribute(out bool isInsensitive)
		{
			isInsensitive = true; // Assume that each database uses a case insensitive collation in case we don't succeed in retrieving this information.

			try
			{
				var sql = "SELECT DEFAULT_COLLATION_NAME FROM INFORMATION_SCHEMA.`SCHEMATA` WHERE SCHEMA_NAME=?";
				using (var connection = new OdbcConnection(ConnectionString))
				{
					var errorInfo = TryOpenConnection(connection);
					if (errorInfo != null)
					{
						Logger.Info(string.Format(CultureInfo.InvariantCulture, "Failed to open database '{0}'.", adapter.Database));
						return errorInfo;
					}

					using var command = connection.CreateCommand();
					command.CommandText = sql;
					command.CommandType = CommandType.Text;
					command.CommandTimeout = adapter.DefaultCommandTimeout;
					command.Parameters.Add(new OdbcParameter("schemaName", OdbcType.VarChar) {Value = adapter.Database ?? string.Empty});

					var result = command.ExecuteScalar();
					if (result != null)
					{
						// Undocumented: In the MySQL knowledge base it is said that if the collation
						// name include "bin", then it's case-sensitive, or "ci" for case-insensitive
						// http://dev.mysql.com/doc/refman/5.6/en/charset-collation-names.html
						var collation = result.ToString().ToUpperInvariant();

						if (collation.ContainsOrdinal("_CI"))
						{
							isInsensitive = true;
						}
						else if (collation.ContainsOrdinal("_CS"))
						{
							isInsensitive = false;
						}
						else
						{
							// the default is insensitive
							isInsensitive = true;
						}
					}
				}
				return null;
			}
			catch (OdbcException ex)
			{
				Logger.Info("Failed to get database collation information.", ex);
				return null;
			}
		}

		/// <summary>
		/// Both names are escaped as string constants before going into the embedded SQL;
		/// GetMetadataTable then formats the result again with the database name.
		/// </summary>
		private DataTable LoadProcedureParameters(OdbcConnection connection, string schemaName, string procedureName)
		{
			var sql = LoadResourceFormat("GetProcedureParameters.sql", EscapeString(schemaName), EscapeString(procedureName));

			return GetMetadataTable(connection, sql);
		}

		/// <summary>
		/// Fills in a stored procedure's result columns by running it once with the placeholder
		/// values from CreateSqlParameter, so this call executes the procedure on the server.
		/// Parameter rows are filtered to an exact, case-sensitive match on schema and procedure
		/// name. Rows with COLUMN_TYPE 1, 2 or 4 are bound with the matching direction and all
		/// others dropped. Every resulting column is then marked as not supporting on-demand
		/// filtering.
		/// </summary>
		private DataAdapterMethodError GetCompleteTableSchemaCoreImpl(MutableDataTableSchema tableSchema, CancellationToken cancellationToken)
		{
			var schema = tableSchema.Attributes["Group"];
			var procedureName = tableSchema.Attributes["TableDisplayName"];
			var fullName = string.Format(CultureInfo.InvariantCulture, "{0}.{1}", schema, procedureName);

			try
			{
				using (var connection = new OdbcConnection(ConnectionString))
				{
					var error = TryOpenConnection(connection);
					if (error != null)
						return error;

					var dt = LoadProcedureParameters(connection, schema, procedureName);

					var parameters = new List<OdbcParameter>();
					foreach (DataRow row in dt.Rows)
					{
						if ((string)row["PROCEDURE_CAT"] != schema || (string)row["PROCEDURE_NAME"] != procedureName)
							continue;

						var parameterName = (string)row["COLUMN_NAME"];
						var parameterDataType = (string)row["TYPE_NAME"];

						OdbcParameter sqlParameter;
						// A type CreateSqlParameter does not know ends the method with an error,
						// even for a row whose COLUMN_TYPE would later be dropped.
						error = CreateSqlParameter(parameterName, parameterDataType, procedureName, out sqlParameter);
						if (error != null)
							return error;

						switch (Convert.ToInt32(row["COLUMN_TYPE"], CultureInfo.InvariantCulture))
						{
							// IN parameter
							case 1:
								sqlParameter.Direction = ParameterDirection.Input;
								parameters.Add(sqlParameter);
								break;
							// INOUT parameter:
							case 2:
								sqlParameter.Direction = ParameterDirection.InputOutput;
								parameters.Add(sqlParameter);
								break;
							// OUT parameter
							case 4:
								sqlParameter.Direction = ParameterDirection.Output;
								parameters.Add(sqlParameter);
								break;
						}
					}

					// The call text uses the escape syntax from FormatProcedureCall, and the
					// parameters are added in the order the metadata rows listed them.
					using (var command = connection.CreateCommand())
					using (cancellationToken.Register(command.Cancel))
					{
						command.CommandType = CommandType.StoredProcedure;
						command.CommandTimeout = adapter.DefaultCommandTimeout;
						command.CommandText = FormatProcedureCall(fullName, parameters);
						command.Parameters.AddRange(parameters.ToArray());
						command.Prepare();

						using (var reader = command.ExecuteReader())
						{
							var procedureSchema = reader.GetSchemaTable();

							// A missing schema table, or a first column whose name starts with
							// @_cnet_param, is treated as the procedure having returned no result
							// set.
							if (null == procedureSchema || procedureSchema.Rows[0]["ColumnName"].ToString().StartsWith("@_cnet_param", StringComparison.Ordinal))
							{
								return DataAdapterMethodError.CreateUnknownExternalQueryError(Resources.StoredProcedureReturnedNoResultSet, fullName);
							}

							error = MapColumnsFromCustomQueryToDxp(tableSchema, procedureSchema);
							if (error != null)
								return error;

							foreach (var c in tableSchema.Columns)
							{
								// stored procedures does not support SupportsDataOnDemandFilter
								c.Attributes["SupportsDataOnDemandFilter"] = bool.FalseString;
							}
						}
					}
				}
				return null;
			}
			catch (OdbcException ex)
			{
				cancellationToken.ThrowIfCancellationRequested();

				if (Logger.IsErrorEnabled)
				{
					Logger.Error(string.Format(CultureInfo.InvariantCulture, "Cannot execute stored procedure: {0}", fullName), ex);
				}
				// Native errors that IsTimeout recognises become a timeout error; other ODBC
				// failures become a query error naming the procedure.
				return IsTimeout(ex) ? DataAdapterMethodError.CreateQueryTimeoutError(ex.Message, fullName) : DataAdapterMethodError.CreateUnknownExternalQueryError(ex.Message, fullName);
			}
			catch (Exception)
			{
				cancellationToken.ThrowIfCancellationRequested();
				throw;
			}
		}

		/// <summary>
		/// Records, for each stored procedure in the data schema, the ODBC types of its parameters
		/// whose COLUMN_TYPE is not 1, which covers INOUT as well as OUT. A table counts as a
		/// procedure when it carries the IsStoredProcedure attribute at all, whatever its value.
		/// With no procedures no connection is opened. Parameter rows for the whole database are
		/// loaded once and matched by procedure name against table Name.
		/// </summary>
		private DataAdapterMethodError GetAdapterSchemaInfoCoreImpl(DataSchema dataSchema, MySqlAdapterSchemaInfo adapterSchemaInfo)
		{
			var storedProcedureNames = new HashSet<string>(dataSchema.Tables
				.Where(t => t.Attributes.ContainsKey(IsStoredProcedureAttributeName))
				.Select(t => t.Name));

			if (storedProcedureNames.Count == 0)
				return null;

			try
			{
				using (var connection = new OdbcConnection(ConnectionString))
				{
					var error = TryOpenConnection(connection);
					if (error != null)
						return error;

					var procedureParameters = from row in LoadProcedureParameters(connection, adapter.Database, string.Empty).Rows.Cast<DataRow>()
						select new {row, name = (string)row["PROCEDURE_NAME"]}
						into c
						where Convert.ToInt32(c.row["COLUMN_TYPE"], CultureInfo.InvariantCulture) != 1 && storedProcedureNames.Contains(c.name)
						select new
						{
							ParameterName = (string)c.row["COLUMN_NAME"],
							Type = (string)c.row["TYPE_NAME"],
							ProcedureName = c.name
						};

					foreach (var procedureParameterGroup in procedureParameters.GroupBy(p => p.ProcedureName))
					{
						var outParameters = new List<MySqlAdapterSchemaInfo.OutParameter>();
						foreach (var group in procedureParameterGroup)
						{
							OdbcParameter parameter;
							error = CreateSqlParameter(group.ParameterName, group.Type, group.ProcedureName, out parameter);
							if (error != null)
								return error;
							outParameters.Add(new MySqlAdapterSchemaInfo.OutParameter(group.ParameterName, parameter.OdbcType));
						}

						adapterSchemaInfo.SetOutputParameters(procedureParameterGroup.Key, outParameters);
					}
				}
				return null;
			}
			catch (OdbcException ex)
			{
				Logger.Info("Failed to retrieve adapter schema info.", ex);
				return DataAdapterMethodError.CreateUnknownExternalError(ex.Message);
			}
		}

		/// <summary>
		/// Transforms the query for MySQL, honouring the adapter's zero-datetime option, and sends
		/// it as plain text with no parameters and no column list, so result columns are taken in
		/// reader order.
		/// </summary>
		private DataAdapterMethodError ExecuteTextQuery(SqlQuery query, AdapterDataSchema schema, QueryResultWriter resultWriter, IDictionary<string, string> logContext, CancellationToken cancellationToken)
		{
			var transformedQuery = MySqlQueryTransformer.Transform(query, adapter.ConvertZeroDateTime);

			if (null == transformedQuery)
			{
				return DataAdapterMethodError.CreateQueryTransformationError();
			}

			var queryString = MySqlQueryFormatter.FormatQuery(transformedQuery, schema.DataSchema);
			return ExecuteQueryCommon(query, CommandType.Text, queryString, Array.Empty<OdbcParameter>(), null, resultWriter, logContext, cancellationToken);
		}

		/// <summary>
		/// Builds the execution record for the native query tracker: query text, parameter names
		/// with their values as text, and the user, database and server. The tracker runs
		/// QueryExecution and hands it the diagnostics object to fill.
		/// </summary>
		private DataAdapterMethodError ExecuteQueryCommon(SqlQuery query,
			CommandType commandType,
			string queryString,
			OdbcParameter[] parameters,
			IList<string> storedProcedureColumns,
			QueryResultWriter resultWriter,
			IDictionary<string, string> logContext,
			CancellationToken cancellationToken)
		{
			var parameterInfo = parameters
				.Select(parameter => new QueryParameterInfo(identification: parameter.ParameterName, valueText: parameter.Value?.ToString()))
				.ToList();

			var executionInfo = new MutableQueryExecutionInfo
			{
				QueryString = queryString,
				QueryParameters = parameterInfo.Count != 0 ? parameterInfo : null,
				DataSourceType = MySqlAdapterFactory.TypeIdSingleton,
				DataSourceInfo = new ReadOnlyAttributes(new Dictionary<string, string>
				{
					{"DatabaseUser", credentials != null ? credentials.Username : DotNetRuntime.GetCurrentWindowsIdentityName()},
					{"Database", adapter.Database},
					{"Server", adapter.DataSource}
				}),
				LogContext = new ReadOnlyAttributes(logContext)
			}.AsImmutable();

			return ExecutionContext.GetService<INativeQueryTrackerService>().ExecuteQuery(executionInfo,
				executionDiagostics => QueryExecution(query, commandType, queryString, parameters, storedProcedureColumns, resultWriter, executionDiagostics, cancellationToken),
				cancellationToken);
		}

		/// <summary>
		/// Reads the result into the SBDF writer. GetSbdfTableMetadata fills types, which drive the
		/// per-column value writers. The values buffer is reused for every row, and cancellation is
		/// checked after each row, so a cancel stops the read between rows with
		/// OperationCanceledException.
		/// </summary>
		private DataAdapterMethodError QueryExecution(SqlQuery query, CommandType commandType, string queryString, OdbcParameter[] parameters, IList<string> storedProcedureColumns, QueryResultWriter resultWriter,
			NativeQueryExecutionDiagnostics executionDiagnostics, CancellationToken cancellationToken)
		{
			var types = new List<Type>();
			var metadata = TypeInformation.GetSbdfTableMetadata(query, types);

			if (Logger.IsDebugEnabled)
			{
				Logger.DebugFormat("Running MySql query: {0}", queryString);
				Logger.Debug("Parameters:");
				foreach (var parameter in parameters)
					Logger.DebugFormat("Name = '{0}'; Value = '{1}'", parameter.ParameterName, parameter.Value);
			}

			var stopwatch = Stopwatch.StartNew();

			try
			{
				using (var connection = new OdbcConnection(ConnectionString))
				{
					var error = TryOpenConnection(connection);
					if (error != null)
						return error;

					using (var command = connection.CreateCommand())
					using (cancellationToken.Register(command.Cancel))
					{
						command.CommandType = commandType;
						command.CommandText = queryString;
						command.CommandTimeout = adapter.DefaultCommandTimeout;
						command.Parameters.AddRange(parameters);

						using (var reader = command.ExecuteReader())
						{
							var values = new object[reader.FieldCount];

							var rowCount = 0;

							var sbdfWriter = resultWriter.AcquireSbdfTableWriter(metadata);

							int[] columnOrdinals;
							error = GetColumnOrdinals(reader, storedProcedureColumns, out columnOrdinals);
							if (error != null)
								return error;

							var valueWriters = CreateValueWriters(reader, sbdfWriter, columnOrdinals, types);

							while (reader.Read())
							{
								rowCount++;

								reader.GetValues(values);
								for (var i = 0; i < valueWriters.Count; i++)
								{
									var value = values[columnOrdinals[i]];
									if (value == null || value is DBNull)
									{
										sbdfWriter.AddValue(StdfValueType.Int.InvalidValue);
										continue;
									}

									valueWriters[i](value);
								}

								cancellationToken.ThrowIfCancellationRequested();
							}

							cancellationToken.ThrowIfCancellationRequested();

							// The writer is disposed only after every row was read and no
							// cancellation was seen; the diagnostics are filled afterwards.
							sbdfWriter.Dispose();

							stopwatch.Stop();
							executionDiagnostics.NumberOfColumns = reader.FieldCount;
							executionDiagnostics.RecordsReturned = rowCount;
							if (Logger.IsDebugEnabled)
							{
								Logger.DebugFormat("MySql query completed in {0} ms. Retrieved {1} columns and {2} rows.", stopwatch.ElapsedMilliseconds, reader.FieldCount, rowCount);
							}

							return null;
						}
					}
				}
			}
			catch (OdbcException ex)
			{
				// Cancellation takes precedence over the ODBC error raised by a cancelled command.
				cancellationToken.ThrowIfCancellationRequested();

				if (Logger.IsErrorEnabled)
				{
					Logger.Error(string.Format(CultureInfo.InvariantCulture, "Cannot execute query '{0}', generated from SQLQuery '{1}'", queryString, query), ex);
				}
				return IsTimeout(ex) ? DataAdapterMethodError.CreateQueryTimeoutError(ex.Message, queryString) : DataAdapterMethodError.CreateUnknownExternalQueryError(ex.Message, queryString);
			}
			catch (Exception)
			{
				cancellationToken.ThrowIfCancellationRequested();
				throw;
			}
		}

		/// <summary>
		/// Calls a stored procedure marked by GetTableSchemasCoreImpl. The FROM clause is cast
		/// directly because ExecuteQueryCore only routes here after IsStoredProcedure saw a table
		/// name reference. Input parameters come from the query's parameters, then the output
		/// parameters recorded in the schema info are appended with size 1. Every selected
		/// expression must be a plain column name; those names fix which reader columns are written
		/// and in what order.
		/// </summary>
		private DataAdapterMethodError ExecuteStoredProcedureQuery(SqlQuery query, AdapterDataSchema schema, QueryResultWriter resultWriter, IDictionary<string, string> logContext, CancellationToken cancellationToken)
		{
			var tableNameReference = (SqlTableNameReference)query.FromClause.TableReference;
			var schemaTable = schema.DataSchema.Tables[tableNameReference.TableName.Name];
			var fullStoredProcedureName = string.Format(CultureInfo.InvariantCulture, "{0}.{1}", schemaTable.Group, schemaTable.TableDisplayName);
			var schemaName = schemaTable.Name;

			List<OdbcParameter> odbcParameters;
			var error = CreateParameterValues(query.Parameters, out odbcParameters);
			if (error != null)
				return error;

			foreach (var outParameter in ((MySqlAdapterSchemaInfo)schema.AdapterSchemaInfo).GetOutputParameters(schemaName))
			{
				odbcParameters.Add(new OdbcParameter(outParameter.Name, outParameter.Type, 1) {Direction = ParameterDirection.Output});
			}

			var expectedColumns = query.SelectClause.Columns.Select(c => ((SqlColumnName)c.Expression).ColumnName).ToList();
			var escapedProcedureName = fullStoredProcedureName;
			var storedProcedureCall = FormatProcedureCall(escapedProcedureName, odbcParameters);

			return ExecuteQueryCommon(query, CommandType.StoredProcedure, storedProcedureCall, odbcParameters.ToArray(), expectedColumns, resultWriter, logContext, cancellationToken);
		}
	}
}
