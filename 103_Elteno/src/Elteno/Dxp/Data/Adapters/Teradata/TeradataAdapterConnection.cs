/*
 * Connects the data adapter to a Teradata database through the Teradata .NET provider, opening a
 * new TdConnection for each operation. It reads catalog metadata to list tables, procedures and
 * macros and to build their column schemas, primary keys and foreign-key relations. It runs
 * queries and streams each result row into an SBDF table writer. Most overridden Core methods run
 * a private Impl method under CancellationHelper; the Impl fills a mutable builder, which is
 * frozen and returned only when no error came back. Failures travel as DataAdapterMethodError
 * return values: provider exceptions are classified by error number, but once cancellation is
 * requested they are replaced by the token's OperationCanceledException.
 */
namespace Elteno.Dxp.Data.Adapters.Teradata
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Data.Common;
	using System.Diagnostics;
	using System.Globalization;
	using System.Linq;
	using System.Security.Principal;
	using System.Text;
	using System.Text.RegularExpressions;
	using System.Threading;

	using log4net;

	using Elteno.Dxp.Data.Access;
	using Elteno.Dxp.Data.Access.Adapters;
	using Elteno.Dxp.Data.Access.Query;
	using Elteno.Dxp.Data.Access.Query.Visitors;
	using Elteno.Dxp.Data.Adapters.Internals;
	using Elteno.Dxp.Data.Adapters.Internals.Common;
	using Elteno.Dxp.Data.Adapters.Internals.TypeMapping;
	using Elteno.Dxp.Data.Formats.Sbdf;
	using Elteno.Dxp.Data.Formats.Stdf;

	using global::Teradata.Client.Provider;

	using Resources = Elteno.Dxp.Data.Adapters.Teradata.Properties.Resources;

	internal sealed class TeradataAdapterConnection : DatabaseAdapterConnection
	{
		/// <summary>
		/// Provider types whose values are read directly as TimeSpan. CreateValueWriter checks this
		/// set to pick a plain TimeSpan cast for interval columns.
		/// </summary>
		private static readonly Type[] TeradataIntervalTypes = new[]
		{
			typeof(TdIntervalDay), typeof(TdIntervalDayToHour), typeof(TdIntervalDayToMinute), typeof(TdIntervalDayToSecond),
			typeof(TdIntervalHour), typeof(TdIntervalHourToMinute), typeof(TdIntervalHourToSecond), typeof(TdIntervalMinute),
			typeof(TdIntervalMinuteToSecond), typeof(TdIntervalSecond)
		};

		/// <summary>
		/// Only the major part is compared in CheckServerVersion. For example, "11.x" is rejected,
		/// while "12.x", "13.x" and later pass whatever their minor parts are.
		/// </summary>
		private static readonly Version SupportedVersion = new Version(12, 0);

		/// <summary>
		/// Table attribute keys whose values are "True" or "False" text. GetTableSchemasCoreImpl
		/// and GetTablesCoreImpl write them, and they are read back with bool.Parse.
		/// </summary>
		private const string IsStoredProcedureAttributeName = "IsStoredProcedure";
		private const string IsMacroAttributeName = "IsMacro";

		private static readonly ILog Logger = LogManager.GetLogger(typeof(TeradataAdapterConnection));

		/// <summary>
		/// The owning adapter supplies the database name, the connection information (command
		/// timeout, data source) and the connection string builder.
		/// </summary>
		private readonly TeradataAdapter adapter;

		/// <summary>
		/// These three values and the credentials are handed unchanged to the adapter's
		/// GetConnectionString for each new connection.
		/// </summary>
		private readonly string currentUsername;
		private readonly string currentDomain;
		private readonly string currentVersion;

		/// <summary>
		/// When this is null, the tracked query info reports the current Windows identity (empty
		/// off Windows) as DatabaseUser instead of a username.
		/// </summary>
		private readonly AdapterCredentialsValue credentials;

		public TeradataAdapterConnection(TeradataAdapter adapter, string currentUsername, string currentDomain, string currentVersion, IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials)
			: base(executionContext)
		{
			this.adapter = adapter;
			this.currentUsername = currentUsername;
			this.currentDomain = currentDomain;
			this.currentVersion = currentVersion;
			this.credentials = credentials;
		}

		/// <summary>
		/// Opens a throwaway connection, checks that the server version is supported, then reads
		/// the "Schemata" collection. The first failing step's error is returned and databases
		/// stays null. A TdException raised outside TryOpenConnection and GetMetadata becomes a
		/// generic external error.
		/// </summary>
		internal static DataAdapterMethodError TestConnectionAndListDatabases(string connectionString, out string[] databases)
		{
			databases = null;

			try
			{
				using (var connection = new TdConnection(connectionString))
				{
					var openError = TryOpenConnection(connection);
					if (openError != null)
					{
						return openError;
					}

					var versionError = CheckServerVersion(connection.ServerVersion);
					if (versionError != null)
					{
						return versionError;
					}

					DataTable dataTable;
					var metaDataError = GetMetadata(connection, "Schemata", null, out dataTable);
					if (metaDataError != null)
					{
						return metaDataError;
					}

					// Schema names are sorted with the default string comparer. On success the
					// error result is null.
					databases = dataTable.Rows.Cast<DataRow>().Select(row => (string)row["SCHEMA_NAME"]).OrderBy(x => x).ToArray();
					return null;
				}
			}
			catch (TdException ex)
			{
				Logger.Debug("Failed to connect and list databases.", ex);
				return DataAdapterMethodError.CreateUnknownExternalError(ex.Message);
			}
		}

		/// <summary>
		/// Converts a TdException from Open into a classified error through CreateConnectionError,
		/// and lets other exceptions propagate. The connection is not disposed here; callers own it
		/// through their using blocks.
		/// </summary>
		internal static DataAdapterMethodError TryOpenConnection(TdConnection connection)
		{
			try
			{
				connection.Open();
				return null;
			}
			catch (TdException ex)
			{
				Logger.Debug("Failed to connect.", ex);
				return CreateConnectionError(ex);
			}
		}

		/// <summary>
		/// The builder is filled inside the cancellable delegate and is built only on success. On
		/// error, adapterSchemaInfo is null and no partial info escapes.
		/// </summary>
		protected override DataAdapterMethodError GetAdapterSchemaInfoCore(CancellationToken cancellationToken, DataSchema dataSchema, out AdapterSchemaInfo adapterSchemaInfo)
		{
			var info = new TeradataAdapterSchemaInfoBuilder();
			var error = CancellationHelper.Execute(cancellationToken, () => GetAdapterSchemaInfoCoreImpl(dataSchema, info));
			if (error != null)
			{
				adapterSchemaInfo = null;
				return error;
			}

			adapterSchemaInfo = info.Build();
			Logger.Trace(adapterSchemaInfo);
			return null;
		}

		protected override DataAdapterMethodError GetCompleteTableSchemaCore(CancellationToken cancellationToken, DataTableSchema partialSchema, out DataTableSchema schema)
		{
			// The Impl adds result-set columns to a mutable copy of the partial schema. The copy
			// is frozen only if execution and mapping succeeded.
			var mutableSchema = partialSchema.AsMutable();
			var error = CancellationHelper.Execute(cancellationToken, () => GetCompleteTableSchemaCoreImpl(partialSchema, mutableSchema, cancellationToken));
			if (error != null)
			{
				schema = null;
				return error;
			}

			schema = mutableSchema.AsImmutable();
			Logger.Trace(schema);
			return null;
		}

		/// <summary>
		/// GetTablesCoreImpl appends to the list in the order tables, procedures, macros. On
		/// success that same list instance becomes the result.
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
			Logger.Trace(tables);
			return null;
		}

		protected override DataAdapterMethodError GetTableSchemasCore(CancellationToken cancellationToken, IEnumerable<TableIdentifier> selectedTables, out IReadOnlyList<DataTableSchema> tableSchemas)
		{
			// The tables that GetTableSchemasCoreImpl removed because none of their columns could
			// be mapped are absent from the returned list.
			var schema = new MutableDataSchema();
			var error = CancellationHelper.Execute(cancellationToken, () => GetTableSchemasCoreImpl(selectedTables, schema));
			if (error != null)
			{
				tableSchemas = null;
				return error;
			}

			tableSchemas = schema.AsImmutable().Tables.ToList();
			Logger.Trace(tableSchemas);
			return null;
		}

		/// <summary>
		/// A query over a table flagged as a stored procedure or macro calls that object directly.
		/// Any other query is transformed and sent as SQL text. When both flags are set, the macro
		/// path wins inside ExecuteProcedureQuery.
		/// </summary>
		protected override DataAdapterMethodError ExecuteQueryCore(SqlQuery query, AdapterDataSchema schema, QueryResultWriter resultWriter, CancellationToken cancellationToken, IDictionary<string, string> logContext)
		{
			var procedureType = GetProcedureType(query, schema);
			if (procedureType.isProcedure || procedureType.isMacro)
			{
				return ExecuteProcedureQuery(query, schema, resultWriter, procedureType.isMacro, logContext, cancellationToken);
			}

			return ExecuteTextQuery(query, schema, resultWriter, logContext, cancellationToken);
		}

		/// <summary>
		/// Wraps the custom query as "SELECT * FROM (query) name WHERE 1 = 0". The server then
		/// describes the result columns without returning any rows. Parameters are inlined as
		/// literals rather than bound, and a reference to an undeclared parameter fails before any
		/// connection is opened.
		/// </summary>
		protected override DataAdapterMethodError ValidateCustomQueryCore(CancellationToken cancellationToken, string name, string query, SqlParameterCollection parameters, out DataTableSchema schema)
		{
			schema = null;

			var formattedName = TeradataSqlQueryFormatter.FormatIdentifier(null, name);
			string validationQuery;
			var validationError = MapAndValidateParameters("SELECT * FROM (" + query + ") " + formattedName + " WHERE 1 = 0", parameters, out validationQuery);
			if (validationError != null)
			{
				return validationError;
			}

			try
			{
				if (Logger.IsDebugEnabled)
				{
					Logger.DebugFormat(CultureInfo.InvariantCulture, "Running Teradata custom query validation: {0}", validationQuery);
				}

				// Validation connections carry no query bands, unlike ExecuteQueryCommon.
				var connectionString = GetConnectionString(new Dictionary<string, string>());
				using (var connection = new TdConnection(connectionString))
				{
					var openError = TryOpenConnection(connection);
					if (openError != null)
					{
						return openError;
					}

					var stopwatch = Stopwatch.StartNew();
					using (var command = connection.CreateCommand())
					using (cancellationToken.Register(command.Cancel))
					{
						command.CommandText = validationQuery;
						command.CommandType = CommandType.Text;
						command.CommandTimeout = adapter.ConnectionInformation.CommandTimeout;

						using (var reader = command.ExecuteReader())
						{
							var columnCount = reader.FieldCount;

							var tableSchema = new MutableDataTableSchema(name, name);
							var schemaTable = reader.GetSchemaTable();

							// Passing false maps the columns in the CustomQuery schema context,
							// not the stored-procedure result context.
							var mapError = MapColumnsFromResultSet(tableSchema, schemaTable, false);
							if (mapError != null)
							{
								return mapError;
							}

							schema = tableSchema.AsImmutable();
							Logger.Trace(schema);

							stopwatch.Stop();

							Logger.DebugFormat("Teradata custom query validation completed in {0} ms. Retrieved {1} columns.", stopwatch.ElapsedMilliseconds, columnCount);
						}
					}
				}
			}
			catch (TdException ex)
			{
				// A provider exception that follows a cancellation surfaces as
				// OperationCanceledException, not as a query error. This keeps the caller from
				// seeing a cancelled statement as a query failure.
				cancellationToken.ThrowIfCancellationRequested();
				if (Logger.IsErrorEnabled)
				{
					Logger.Error(Localization.FormatInvariant("Failed to execute validation query: '{0}'", query), ex);
				}

				return DataAdapterMethodError.CreateUnknownExternalQueryError(ex.Message, query);
			}
			catch (Exception)
			{
				// Any other exception is rethrown unchanged unless the token was cancelled, in
				// which case the cancellation exception replaces it.
				cancellationToken.ThrowIfCancellationRequested();
				throw;
			}

			return null;
		}

		/// <summary>
		/// The Impl may add tables reached through foreign keys, but only the relations of the
		/// filled schema are returned here.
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
			Logger.Trace(relations);
			return null;
		}

		/// <summary>
		/// Only a FROM clause that names a table is considered. For joins or subqueries both flags
		/// are false. The table must exist in the schema, and bool.Parse throws if a flag holds
		/// anything but "True" or "False" (ignoring case).
		/// </summary>
		private static (bool isProcedure, bool isMacro) GetProcedureType(SqlQuery query, AdapterDataSchema schema)
		{
			if (!(query.FromClause.TableReference is SqlTableNameReference sqlTableNameReference))
			{
				return (isProcedure: false, isMacro: false);
			}

			var table = schema.DataSchema.Tables[sqlTableNameReference.TableName.Name];
			bool isProcedure = table.Attributes.TryGetValue(IsStoredProcedureAttributeName, out string isProcedureString) && bool.Parse(isProcedureString);
			bool isMacro = IsMacro(table.Attributes);

			return (isProcedure, isMacro);
		}

		private static DataAdapterMethodError CheckServerVersion(string versionString)
		{
			int[] versions = null;
			if (versionString != null)
			{
				try
				{
					versions = versionString.Split('.').Select(x => int.Parse(x, CultureInfo.InvariantCulture)).ToArray();
				}
				catch (FormatException)
				{
				}
			}

			if (versions == null || versions.Length < 1)
			{
				Logger.WarnFormat("Failed to get server version information '{0}'.", versionString ?? string.Empty);
				return DataAdapterMethodError.CreateConnectionVersionError(Resources.UnknownServerVersion);
			}

			if (versions[0] < SupportedVersion.Major)
			{
				Logger.InfoFormat("Trying to connect to unsupported server version: {0}.", versionString);
				return DataAdapterMethodError.CreateConnectionVersionError(Localization.Format(Resources.UnsupportedServerVersion, versionString, SupportedVersion));
			}

			if (Logger.IsDebugEnabled)
			{
				Logger.DebugFormat("Connecting to Teradata database version '{0}'.", versionString);
			}

			return null;
		}

		/// <summary>
		/// The identifier's Name is the escaped unique key from GetQualifiedUniqueName, and the
		/// plain table and schema names are kept as display name and group.
		/// </summary>
		private static TableIdentifier CreateTableIdentifier(string schemaName, string tableName, IReadOnlyDictionary<string, string> attributes = null)
		{
			return new TableIdentifier(GetQualifiedUniqueName(schemaName, tableName), tableName, schemaName, attributes);
		}

		/// <summary>
		/// Generates a table name that is guaranteed to be unique, by escaping the # in Teradata table name as ## and separating with #.
		/// </summary>
		/// <param name="schemaName">The name of the table schema.</param>
		/// <param name="tableName">The name of the table</param>
		/// <returns>A unique name built from the schema and table names.</returns>
		private static string GetQualifiedUniqueName(string schemaName, string tableName)
		{
			// For example, schema "a#b" and table "c" give "a##b#c", while schema "a" and table
			// "b#c" give "a#b##c". Both pairs would otherwise both be "a#b#c". Null parts count as
			// empty strings.
			return (schemaName ?? string.Empty).ReplaceOrdinal("#", "##") + "#" + (tableName ?? string.Empty).ReplaceOrdinal("#", "##");
		}

		/// <summary>
		/// Delegates to MetadataLoader and supplies a classifier for its exceptions. A TdException
		/// carrying error 3523 is logged at Info and reported as "Insufficient privileges". For any
		/// other exception the classifier returns null, and MetadataLoader decides what follows.
		/// </summary>
		private static DataAdapterMethodError GetMetadata(DbConnection connection, string collectionName, string[] restrictions, out DataTable dataTable)
		{
			return MetadataLoader.GetMetadata(connection, collectionName, restrictions, out dataTable, Logger, ex =>
			{
				if (ex is TdException tdException)
				{
					foreach (TdError error in tdException.Errors)
					{
						if (error.Number == 3523)
						{
							Logger.InfoFormat("Insufficient privileges, cannot retrieve metadata for '{0}' with restrictions '{1}'. Error message: {2}", collectionName, restrictions != null ? string.Join(",", restrictions) : "NULL", error.Message);
							return DataAdapterMethodError.CreateUnknownExternalError("Insufficient privileges");
						}
					}
				}
				return null;
			});
		}

		/// <summary>
		/// Replaces each "?name" token with the literal text of that parameter's value. Names start
		/// with a letter, may contain digits and underscores, may have dotted segments, and match
		/// regardless of case. For example, "?Region.code" looks up "Region.code". An unknown name
		/// is added to errors and its token replaced with an empty string.
		/// </summary>
		private static string MapAndValidateParameters(string query, SqlParameterCollection parameters, ICollection<string> errors)
		{
			var usedParameters = new Dictionary<string, SqlParameterValue>();
			var evaluator = new MatchEvaluator(match =>
			{
				string name = match.Value.Substring(1);
				SqlParameterValue parameterValue;
				if (!parameters.TryGetValue(name, out parameterValue))
				{
					errors.Add(name);
					return string.Empty;
				}

				usedParameters[name] = parameterValue;
				// Only the first constant of a multi-valued parameter is formatted into the query.
				var constant = parameterValue.AsSqlConstantValues().FirstOrDefault();
				return TeradataSqlQueryFormatter.Format(constant);
			});
			string validationQuery = Regex.Replace(query, @"\?[a-z]+[a-z0-9_]*(\.[a-z]+[a-z0-9_]*)*", evaluator, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
			// Declared parameters that the query never references are only logged, and only when
			// debug logging is on. They are not errors.
			if (Logger.IsDebugEnabled && usedParameters.Count != parameters.Count)
			{
				var difference = parameters.Select(key => key.Key).Except(usedParameters.Select(key => key.Key));
				string diffs = string.Join(", ", difference);
				Logger.DebugFormat("The following explicitly declared parameter(s) '{0}' did not map to any parameter(s) in the supplied query '{1}'", diffs, query);
			}

			return validationQuery;
		}

		/// <summary>
		/// Collects every unresolved "?name" and reports them all in one error. parameterizedQuery
		/// is assigned even when an error is returned, but callers stop on the error.
		/// </summary>
		private static DataAdapterMethodError MapAndValidateParameters(string query, SqlParameterCollection parameters, out string parameterizedQuery)
		{
			var errors = new List<string>();
			parameterizedQuery = MapAndValidateParameters(query, parameters, errors);

			if (errors.Count != 0)
			{
				if (Logger.IsDebugEnabled)
				{
					foreach (string error in errors)
					{
						Logger.DebugFormat("SQL parameter mismatch '{0}'.", error);
					}
				}

				var errorBuilder = new StringBuilder();
				errorBuilder.AppendLine(Resources.CustomQueryParameterMismatch);
				foreach (var error in errors)
				{
					errorBuilder.AppendFormat(CultureInfo.CurrentCulture, Resources.CustomQueryParameterMismatchDetailedError, error).AppendLine();
				}

				return DataAdapterMethodError.CreateUnknownExternalQueryError(errorBuilder.ToString(), query);
			}

			return null;
		}

		/// <summary>
		/// Sets CommandText and then binds every value. The call fails with one error listing each
		/// name and value that could not be typed or converted, and the parameters that did bind
		/// stay on the command.
		/// </summary>
		private static DataAdapterMethodError AssignParameterValues(TdCommand command, string query, Dictionary<string, SqlConstantValue> parameters)
		{
			command.CommandText = query;

			var errors = new List<KeyValuePair<string, SqlConstantValue>>();
			AssignParameterValues(command, parameters, errors);

			if (errors.Count > 0)
			{
				var errorBuilder = new StringBuilder();
				errorBuilder.AppendLine(Resources.ParameterAssignmentError);
				foreach (var error in errors)
				{
					errorBuilder.AppendFormat(CultureInfo.CurrentCulture, Resources.ParameterAssignmentDetailedError, error.Key, error.Value.BoxedValue).AppendLine();
				}

				return DataAdapterMethodError.CreateUnknownExternalQueryError(errorBuilder.ToString(), query);
			}

			return null;
		}

		/// <summary>
		/// The ignored set holds the names already bound, plus each PERIOD end-value name that
		/// TryConvertParameterValue consumed together with its begin value. A key found in the set
		/// when the loop reaches it is skipped, so it is not bound a second time.
		/// </summary>
		private static void AssignParameterValues(TdCommand command, Dictionary<string, SqlConstantValue> parameters, ICollection<KeyValuePair<string, SqlConstantValue>> errors)
		{
			var ignored = new HashSet<string>();

			foreach (var pair in parameters)
			{
				if (ignored.Contains(pair.Key))
				{
					continue;
				}

				var name = pair.Key;
				var value = pair.Value;
				// The provider type is chosen from the value's data type and, when present, its
				// external Teradata type name. A value without a mapping is reported as an error
				// and skipped.
				var valueType = value.ExpectedType;
				var externalType = value.ExpectedExternalTypeInfo?.TypeName;
				TdType providerType = default;

				if (!TeradataCapabilities.TypeMappings.TryGetProviderType(valueType, externalType, out providerType))
				{
					errors.Add(pair);
					Logger.DebugFormat("Unable to add prepared statement parameter '{0}' of type '{1}'", name, valueType);
					continue;
				}

				object convertedValue;
				if (!TryConvertParameterValue(parameters, ignored, name, value, providerType, out convertedValue))
				{
					errors.Add(pair);
					Logger.DebugFormat("Unable to convert prepared statement parameter '{0}' of type '{1}' to provider type '{2}'", name, valueType, providerType);
					continue;
				}

				var parameter = new TdParameter(name, providerType)
				{
					Value = convertedValue
				};
				ignored.Add(name);
				command.Parameters.Add(parameter);

				Logger.DebugFormat("Added prepared statement parameter '{0}' of provider type '{1}'", name, providerType);
			}
		}

		/// <summary>
		/// Builds the provider object for types that need one. Interval types wrap the TimeSpan
		/// value. Zoned time and timestamp types parse the value's text image with the invariant
		/// culture. PERIOD types combine this value with its companion end value. An
		/// OverflowException makes the conversion fail. Dates become TdDate, and every other type
		/// passes the boxed value through unchanged.
		/// </summary>
		private static bool TryConvertParameterValue(IDictionary<string, SqlConstantValue> parameters, ISet<string> usedParameters, string parameterName, SqlConstantValue value, TdType type, out object convertedValue)
		{
			convertedValue = null;
			try
			{
				switch (type)
				{
					case TdType.IntervalDay:
						convertedValue = new TdIntervalDay((TimeSpan)value.BoxedValue);
						return true;

					case TdType.IntervalDayToHour:
						convertedValue = new TdIntervalDayToHour((TimeSpan)value.BoxedValue);
						return true;

					case TdType.IntervalDayToMinute:
						convertedValue = new TdIntervalDayToMinute((TimeSpan)value.BoxedValue);
						return true;

					case TdType.IntervalDayToSecond:
						convertedValue = new TdIntervalDayToSecond((TimeSpan)value.BoxedValue);
						return true;

					case TdType.IntervalHour:
						convertedValue = new TdIntervalHour((TimeSpan)value.BoxedValue);
						return true;

					case TdType.IntervalHourToMinute:
						convertedValue = new TdIntervalHourToMinute((TimeSpan)value.BoxedValue);
						return true;

					case TdType.IntervalHourToSecond:
						convertedValue = new TdIntervalHourToSecond((TimeSpan)value.BoxedValue);
						return true;

					case TdType.IntervalMinute:
						convertedValue = new TdIntervalMinute((TimeSpan)value.BoxedValue);
						return true;

					case TdType.IntervalMinuteToSecond:
						convertedValue = new TdIntervalMinuteToSecond((TimeSpan)value.BoxedValue);
						return true;

					case TdType.IntervalSecond:
						convertedValue = new TdIntervalSecond((TimeSpan)value.BoxedValue);
						return true;

					case TdType.TimestampWithZone:
						var timestampWithTimeZone = default(TdTimestampWithTimeZone);
						if (TdTimestampWithTimeZone.TryParse(value.Image, CultureInfo.InvariantCulture, out timestampWithTimeZone))
						{
							convertedValue = timestampWithTimeZone;
							return true;
						}
						return false;

					case TdType.TimeWithZone:
						var timeWithTimeZone = default(TdTimeWithTimeZone);
						if (TdTimeWithTimeZone.TryParse(value.Image, CultureInfo.InvariantCulture, out timeWithTimeZone))
						{
							convertedValue = timeWithTimeZone;
							return true;
						}
						return false;

					case TdType.PeriodDate:
					case TdType.PeriodTime:
					case TdType.PeriodTimeWithTimeZone:
					case TdType.PeriodTimestamp:
					case TdType.PeriodTimestampWithTimeZone:
						// Due to splitting of tabled PERIOD columns are we missing the final value.
						// Use the created variable name to search for it in the dictionary of supplied values.
						var finalParameterName = TeradataTypeMappings.FormatPeriodEnd(parameterName);
						SqlConstantValue finalValue;
						Robustness.Validate(parameters.TryGetValue(finalParameterName, out finalValue), "Parameter '{0}' was supplied, but '{1}' was not.", parameterName, finalParameterName);
						// Marking the end name as used makes AssignParameterValues skip it, so it
						// is not bound as a separate parameter.
						usedParameters.Add(finalParameterName);

						object periodValue;
						if (TryCreatePeriodValue(type, value, finalValue, out periodValue))
						{
							convertedValue = periodValue;
							return true;
						}
						return false;

					default:
						break;
				}
			}
			catch (OverflowException)
			{
				return false;
			}

			// Reached only for types the switch did not handle.
			if (value.ExpectedType == DataValueType.Date)
			{
				convertedValue = new TdDate((DateTime)value.BoxedValue);
				return true;
			}

			convertedValue = value.BoxedValue;
			return true;
		}

		/// <summary>
		/// Builds the PERIOD literal "(B, E)" from the text images of the two values and parses it
		/// with the provider type that matches the column. For a PERIOD of TIME WITH TIME ZONE,
		/// each end gets "+00:00", so begin "10:00:00" and end "11:00:00" become "(10:00:00+00:00,
		/// 11:00:00+00:00)".
		/// </summary>
		private static bool TryCreatePeriodValue(TdType type, SqlConstantValue periodBegin, SqlConstantValue periodEnd, out object createdPeriodValue)
		{
			// adding +00:00 does not work for all types of PERIOD columns
			string givenPeriodValue;
			if (type == TdType.PeriodTimeWithTimeZone)
			{
				givenPeriodValue = Localization.FormatInvariant("({0}+00:00, {1}+00:00)", periodBegin.Image, periodEnd.Image);
			}
			else
			{
				givenPeriodValue = Localization.FormatInvariant("({0}, {1})", periodBegin.Image, periodEnd.Image);
			}

			createdPeriodValue = null;
			try
			{
				switch (type)
				{
					case TdType.PeriodDate:
						var periodDate = default(TdPeriodDate);
						if (TdPeriodDate.TryParse(givenPeriodValue, out periodDate))
						{
							createdPeriodValue = periodDate;
							return true;
						}
						return false;

					case TdType.PeriodTime:
						var periodTime = default(TdPeriodTime);
						if (TdPeriodTime.TryParse(givenPeriodValue, out periodTime))
						{
							createdPeriodValue = periodTime;
							return true;
						}
						return false;

					case TdType.PeriodTimeWithTimeZone:
						var periodTimeWithTimeZone = default(TdPeriodTimeWithTimeZone);
						if (TdPeriodTimeWithTimeZone.TryParse(givenPeriodValue, out periodTimeWithTimeZone))
						{
							createdPeriodValue = periodTimeWithTimeZone;
							return true;
						}
						return false;

					case TdType.PeriodTimestamp:
						var periodTimestamp = default(TdPeriodTimestamp);
						if (TdPeriodTimestamp.TryParse(givenPeriodValue, out periodTimestamp))
						{
							createdPeriodValue = periodTimestamp;
							return true;
						}
						return false;

					case TdType.PeriodTimestampWithTimeZone:
						var periodTimestampWithTimeZone = default(TdPeriodTimestampWithTimeZone);
						if (TdPeriodTimestampWithTimeZone.TryParse(givenPeriodValue, out periodTimestampWithTimeZone))
						{
							createdPeriodValue = periodTimestampWithTimeZone;
							return true;
						}
						return false;
				}
			}
			catch (OverflowException)
			{
				return false;
			}

			// Should not happen
			Logger.WarnFormat("Could not convert to PERIOD: '{0}'-'{1}' ({2}).", periodBegin.Image, periodEnd.Image, type);
			return false;
		}

		/// <summary>
		/// Chooses one conversion delegate per column before any rows are read. The choice uses the
		/// schema's .NET type and the provider-specific field type. Null and DBNull values never
		/// reach the delegate, because ExecuteQueryCommon writes the invalid marker for them
		/// itself. A delegate's cast throws if a value arrives in a different runtime type.
		/// </summary>
		private static Action<object> CreateValueWriter(DbDataReader reader, SbdfTableWriter writer, Type schemaColumnType, int columnOrdinal, bool isPeriodBegin)
		{
			Type providerColumnType = reader.GetProviderSpecificFieldType(columnOrdinal);

			if (Logger.IsDebugEnabled)
			{
				Logger.DebugFormat("Adding value writer for column index {0}, .NET type {1}, Teradata type {2}.", columnOrdinal, schemaColumnType, providerColumnType);
			}

			// It is very important to check 'to' types since Teradata types often can convert to
			// a wide range of types e.g. TdDecimal to Int32 and single to UInt8.
			if (schemaColumnType == typeof(bool))
			{
				// Boolean columns are read as a short, and any nonzero value is true.
				return o => writer.AddValue((short)o != 0);
			}

			if (schemaColumnType == typeof(int))
			{
				if (providerColumnType == typeof(short))
				{
					return o => writer.AddValue((int)(short)o);
				}
				if (providerColumnType == typeof(byte))
				{
					return o => writer.AddValue((int)(byte)o);
				}
				if (providerColumnType == typeof(TdDecimal))
				{
					// Values of provider type TdDecimal arrive as System.Decimal from GetValues.
					// Casting to int truncates toward zero, so 12.7 becomes 12, and a value out of
					// range throws OverflowException.
					return o => writer.AddValue((int)(decimal)o);
				}

				// The method group binds to the writer's AddValue overload that takes an object,
				// and passes the value as read.
				return writer.AddValue;
			}

			if (schemaColumnType == typeof(long))
			{
				if (providerColumnType == typeof(TdDecimal))
				{
					return o => writer.AddValue((long)(decimal)o);
				}

				return writer.AddValue;
			}

			if (schemaColumnType == typeof(float))
			{
				return writer.AddValue;
			}

			if (schemaColumnType == typeof(string))
			{
				// - TdTimeWithTimeZone and TdPeriodTimeWithTimeZone: Information is lost, just output UTC in a string
				if (providerColumnType == typeof(TdTimeWithTimeZone))
				{
					// The provider returns the zoned time as text. It is parsed, converted to UTC
					// and written as a string, so the original offset is lost. Text that fails to
					// parse is written as the DateTime invalid marker.
					return o =>
					{
						var tdTime = default(TdTimeWithTimeZone);
						if (TdTimeWithTimeZone.TryParse((string)o, out tdTime))
						{
							writer.AddValue(tdTime.ToUtcTime().ToString());
						}
						else
						{
							writer.AddValue(StdfValueType.DateTime.InvalidValue);
						}
					};
				}

				if (providerColumnType == typeof(TdIntervalMonth))
				{
					// The text is parsed with TimeSpan.TryParse and written back in TimeSpan's own
					// string form. Text that fails to parse gets the DateTime invalid marker.
					return o =>
					{
						if (TimeSpan.TryParse((string)o, out TimeSpan timeSpan))
						{
							writer.AddValue(timeSpan.ToString());
						}
						else
						{
							writer.AddValue(StdfValueType.DateTime.InvalidValue);
						}
					};
				}

				if (providerColumnType == typeof(TdPeriodTimeWithTimeZone))
				{
					// A PERIOD column is split into two schema columns that read the same field.
					// isPeriodBegin decides whether this writer outputs the begin or the end
					// bound.
					return o =>
					{
						var tdPeriodTimeTZ = default(TdPeriodTimeWithTimeZone);
						if (TdPeriodTimeWithTimeZone.TryParse((string)o, out tdPeriodTimeTZ))
						{
							if (isPeriodBegin)
							{
								writer.AddValue(tdPeriodTimeTZ.Begin.ToUtcTime().ToString());
							}
							else
							{
								writer.AddValue(tdPeriodTimeTZ.End.ToUtcTime().ToString());
							}
						}
						else
						{
							writer.AddValue(StdfValueType.DateTime.InvalidValue);
						}
					};
				}

				return writer.AddValue;
			}

			if (schemaColumnType == typeof(double))
			{
				if (providerColumnType == typeof(TdDecimal))
				{
					return o => writer.AddValue((double)(decimal)o);
				}

				return writer.AddValue;
			}

			if (schemaColumnType == typeof(decimal))
			{
				if (providerColumnType == typeof(double))
				{
					return o => writer.AddValue((decimal)(double)o);
				}

				return writer.AddValue;
			}

			if (schemaColumnType == typeof(DateTime))
			{
				if (providerColumnType == typeof(TdTimestampWithTimeZone))
				{
					// The value arrives as a DateTimeOffset and is written as the equivalent UTC
					// DateTime.
					return o => writer.AddValue(new TdTimestampWithTimeZone((DateTimeOffset)o).ToUtcDateTime());
				}

				if (providerColumnType == typeof(TdDate))
				{
					return writer.AddValue;
				}

				if (providerColumnType == typeof(TdTimestamp))
				{
					return o => writer.AddValue((DateTime)o);
				}

				if (providerColumnType == typeof(TdTime))
				{
					// A time of day is stored as that time on DateTime.MinValue, so 13:45 becomes
					// 13:45 on the first day of year one.
					return o => writer.AddValue(DateTime.MinValue.Add((TimeSpan)o));
				}

				if (providerColumnType == typeof(TdTimeWithTimeZone))
				{
					// Zoned time values can arrive either as text or as TdTimeWithTimeZone. Both
					// are converted to UTC and placed on DateTime.MinValue. Any other runtime
					// type, or text that fails to parse, writes the invalid marker.
					return o =>
					{
						if (o is string)
						{
							var tdTime = default(TdTimeWithTimeZone);
							if (TdTimeWithTimeZone.TryParse((string)o, out tdTime))
							{
								writer.AddValue(DateTime.MinValue.Add(tdTime.ToUtcTime()));
							}
							else
							{
								writer.AddValue(StdfValueType.DateTime.InvalidValue);
							}
						}
						else if (o is TdTimeWithTimeZone)
						{
							writer.AddValue(DateTime.MinValue.Add(((TdTimeWithTimeZone)o).ToUtcTime()));
						}
						else
						{
							writer.AddValue(StdfValueType.DateTime.InvalidValue);
						}
					};
				}

				if (providerColumnType == typeof(TdPeriodDate))
				{
					// PERIOD values arrive as text. After parsing, the same field feeds both the
					// begin and the end column, picked by isPeriodBegin.
					return o =>
					{
						var tdPeriod = default(TdPeriodDate);
						if (TdPeriodDate.TryParse((string)o, out tdPeriod))
						{
							if (isPeriodBegin)
							{
								writer.AddValue((DateTime)tdPeriod.Begin);
							}
							else
							{
								writer.AddValue((DateTime)tdPeriod.End);
							}
						}
						else
						{
							writer.AddValue(StdfValueType.DateTime.InvalidValue);
						}
					};
				}

				if (providerColumnType == typeof(TdPeriodTime))
				{
					return o =>
					{
						var tdPeriodTime = default(TdPeriodTime);
						if (TdPeriodTime.TryParse((string)o, out tdPeriodTime))
						{
							if (isPeriodBegin)
							{
								writer.AddValue(DateTime.MinValue.Add((TimeSpan)tdPeriodTime.Begin));
							}
							else
							{
								writer.AddValue(DateTime.MinValue.Add((TimeSpan)tdPeriodTime.End));
							}
						}
						else
						{
							writer.AddValue(StdfValueType.DateTime.InvalidValue);
						}
					};
				}

				if (providerColumnType == typeof(TdPeriodTimeWithTimeZone))
				{
					return o =>
					{
						var tdPeriodTimeTZ = default(TdPeriodTimeWithTimeZone);
						if (TdPeriodTimeWithTimeZone.TryParse((string)o, out tdPeriodTimeTZ))
						{
							if (isPeriodBegin)
							{
								writer.AddValue(DateTime.MinValue.Add(tdPeriodTimeTZ.Begin.ToUtcTime()));
							}
							else
							{
								writer.AddValue(DateTime.MinValue.Add(tdPeriodTimeTZ.End.ToUtcTime()));
							}
						}
						else
						{
							writer.AddValue(StdfValueType.DateTime.InvalidValue);
						}
					};
				}

				if (providerColumnType == typeof(TdPeriodTimestamp))
				{
					return o =>
					{
						var tdPeriodTimestamp = default(TdPeriodTimestamp);
						if (TdPeriodTimestamp.TryParse((string)o, out tdPeriodTimestamp))
						{
							if (isPeriodBegin)
							{
								writer.AddValue((DateTime)tdPeriodTimestamp.Begin);
							}
							else
							{
								writer.AddValue((DateTime)tdPeriodTimestamp.End);
							}
						}
						else
						{
							writer.AddValue(StdfValueType.DateTime.InvalidValue);
						}
					};
				}

				if (providerColumnType == typeof(TdPeriodTimestampWithTimeZone))
				{
					return o =>
					{
						var tdPeriodTimestampTZ = default(TdPeriodTimestampWithTimeZone);
						if (TdPeriodTimestampWithTimeZone.TryParse((string)o, out tdPeriodTimestampTZ))
						{
							if (isPeriodBegin)
							{
								// Each bound is converted to UTC through TdTimestampWithTimeZone,
								// like a plain zoned timestamp column.
								writer.AddValue(new TdTimestampWithTimeZone((DateTimeOffset)tdPeriodTimestampTZ.Begin).ToUtcDateTime());
							}
							else
							{
								writer.AddValue(new TdTimestampWithTimeZone((DateTimeOffset)tdPeriodTimestampTZ.End).ToUtcDateTime());
							}
						}
						else
						{
							writer.AddValue(StdfValueType.DateTime.InvalidValue);
						}
					};
				}
			}

			if (schemaColumnType == typeof(TimeSpan))
			{
				if (providerColumnType == typeof(TdIntervalMonth))
				{
					// The text is parsed with TdIntervalMinute.TryParse and its Value is written.
					// Text that fails to parse gets the TimeSpan invalid marker.
					return o =>
					{
						var minutes = default(TdIntervalMinute);
						if (TdIntervalMinute.TryParse((string)o, out minutes))
						{
							writer.AddValue(minutes.Value);
						}
						else
						{
							writer.AddValue(StdfValueType.TimeSpan.InvalidValue);
						}
					};
				}

				if (TeradataIntervalTypes.Contains(providerColumnType))
				{
					return o => writer.AddValue((TimeSpan)o);
				}
			}

			if (schemaColumnType == typeof(byte[]))
			{
				if (providerColumnType == typeof(TdBlob) || providerColumnType == typeof(byte[]))
				{
					return writer.AddValue;
				}
			}

			// Any combination not matched above, including a DateTime or TimeSpan column of an
			// unlisted provider type, falls back to the writer's AddValue overload that takes an
			// object.
			Logger.DebugFormat("Potentially unknown combination {0}:{1}", schemaColumnType, providerColumnType);
			return writer.AddValue;
		}

		/// <summary>
		/// Writer i handles schema column i and reads reader ordinal columnOrdinals[i]. The count
		/// comes from schemaColumnTypes, so both arrays must be at least that long.
		/// </summary>
		private static List<Action<object>> CreateValueWriters(DbDataReader reader, SbdfTableWriter writer, int[] columnOrdinals, List<Type> schemaColumnTypes, bool[] indexToIsPeriodBegin)
		{
			var count = schemaColumnTypes.Count;
			var valueWriters = new List<Action<object>>(count);
			for (int i = 0; i < count; ++i)
			{
				var columnOrdinal = columnOrdinals[i];
				Type schemaColumnType = schemaColumnTypes[i];
				var isPeriodBegin = indexToIsPeriodBegin[i];
				valueWriters.Add(CreateValueWriter(reader, writer, schemaColumnType, columnOrdinal, isPeriodBegin));
			}

			return valueWriters;
		}

		/// <summary>
		/// Adds one schema parameter for each macro parameter, and for each procedure parameter
		/// except the output-only ones (mode "O"). Precision and scale become -1 when the catalog
		/// has no value.
		/// </summary>
		private static void AddParametersForProcedureQuery(MutableDataTableSchema tableSchema, DataTable paramsTable)
		{
			bool isMacro = IsMacro(tableSchema.Attributes);

			foreach (DataRow row in paramsTable.Rows)
			{
				// Macros and procedures only accept input parameters (can be modified locally in the procedure which is OK as these 
				// can not be retrieved from calling context, see comment below)
				if (isMacro || (string)row["PARAMETER_MODE"] != "O")
				{
					var parameterName = (string)row["PARAMETER_NAME"];
					var dataType = (string)row["DATA_TYPE"];
					var numericPrecision = row["NUMERIC_PRECISION"] is DBNull ? -1 : (short)row["NUMERIC_PRECISION"];
					var numericScale = row["NUMERIC_SCALE"] is DBNull ? -1 : (short)row["NUMERIC_SCALE"];

					// Note: we support mapping parameters to variables/columns of the result set with
					// the same name, but that is just something we support, not something Teradata
					// actually supports. In Teradata there is no relationship between parameters and
					// the result set. The main use case is Boolean, which does not exist in Teradata.
					TeradataCapabilities.TypeMappings.AddParameters(tableSchema, parameterName, new TypeInfo(dataType, numericPrecision, numericScale, null, SchemaContext.NamedParameter));
				}
			}
		}

		/// <summary>
		/// Builds a placeholder parameter from the catalog description. It carries the type
		/// mapping's default value and the given length, precision and scale. Such placeholders are
		/// used to execute a procedure for its result shape, or as output parameters later. Mode
		/// letters I, B and O set the direction; any other letter leaves the direction unchanged. A
		/// type without a provider mapping fails.
		/// </summary>
		private static DataAdapterMethodError CreateDummyParameter(string parameterName, string dataType, string mode, int maximumLength, byte precision, byte scale, out TdParameter parameter)
		{
			var parameterMapping = TeradataCapabilities.TypeMappings.GetMapping(new TypeInfo(dataType, -1, -1, null, SchemaContext.NamedParameter));
			TdType type = default;
			if (parameterMapping == null || !parameterMapping.TryGetProviderType(out type))
			{
				parameter = null;
				return DataAdapterMethodError.CreateKnownRuntimeError(Localization.Format(Resources.UnsupportedParameterType, dataType));
			}

			parameter = new TdParameter(parameterName, type, maximumLength)
			{
				Value = parameterMapping.DefaultValue,
				Precision = precision,
				Scale = scale
			};

			switch (mode.ToUpperInvariant())
			{
				case "I":
					parameter.Direction = ParameterDirection.Input;
					break;
				case "B":
					parameter.Direction = ParameterDirection.InputOutput;
					break;
				case "O":
					parameter.Direction = ParameterDirection.Output;
					break;
				default:
					break;
			}

			return null;
		}

		/// <summary>
		/// Rewrites the query in a fixed order: remove first/last, unnest, fold constants, apply
		/// Teradata-specific rewrites, convert Boolean expressions, simplify, shorten identifiers
		/// to 30 characters, then propagate external types. A nonzero result from the first step
		/// aborts with null, which ExecuteTextQuery turns into a transformation error.
		/// </summary>
		private static SqlQuery Transform(SqlQuery query)
		{
			SqlQuery transformed;
			AdapterSpecificTransformations.Types resultType = AdapterSpecificTransformations.TryTransform(query, AdapterSpecificTransformations.Types.DropFirstLast, out transformed);
			if (resultType != 0)
			{
				Logger.ErrorFormat("Unable to apply the {0} transformation to the supplied query.", resultType);

				return null;
			}

			Logger.DebugFormat("Query after DropFirstLast transformation '{0}'", transformed);

			transformed = UnnestSqlQueryTransformation.Unnest(transformed);
			Logger.DebugFormat("Query after unnest transformation '{0}'", transformed);

			// Needed to get case expressions as early as possible for constants
			transformed = ConstantFoldingAndPropagation.Execute(transformed);
			Logger.DebugFormat("Query after constant folding and propagation transformation '{0}'", transformed);

			transformed = TeradataSqlQueryTransformer.Transform(transformed);
			Logger.DebugFormat("Query after Teradata specific transformation '{0}'", transformed);

			transformed = BooleanExpressionConversions.Transform(transformed);
			Logger.DebugFormat("Query after Boolean expression transformation '{0}'", transformed);

			transformed = SqlQuerySimplifier.Simplify(transformed);
			Logger.DebugFormat("Query after simplification transform '{0}'", transformed);

			IDictionary<string, string> identifierMapping;
			transformed = LimitIdentifierNameLengths.Transform(transformed, 30, out identifierMapping);
			Logger.DebugFormat("Query after limit identifier name length transformation '{0}'", transformed);

			transformed = ExternalTypePropagation.Execute(transformed);
			Logger.DebugFormat("Query after external type propagation transformation '{0}'", transformed);

			return transformed;
		}

		/// <summary>
		/// Runs only when trace logging is enabled. It prefixes the query with "explain", binds the
		/// same parameter values, and logs the first column of every returned row. A failed bind is
		/// only logged and the explain still runs. A TdException is logged and swallowed, so the
		/// real query proceeds on the same connection.
		/// </summary>
		private static void LogExplainPlan(string query, TdConnection connection, Dictionary<string, SqlConstantValue> parameters)
		{
			if (Logger.IsTraceEnabled())
			{
				string explainQuery = "explain " + query;
				using (var command = connection.CreateCommand())
				{
					var error = AssignParameterValues(command, explainQuery, parameters);
					if (error != null)
					{
						Logger.TraceFormat("Unable to assign parameter values for explain plan query: {0}", explainQuery);
					}

					// The explain statement has a fixed 600-second timeout instead of the
					// configured command timeout.
					command.CommandTimeout = 600;

					try
					{
						using (var reader = command.ExecuteReader())
						{
							var explain = new StringBuilder();
							explain.AppendLine(Localization.FormatInvariant("Explain plan for query: {0}", query));
							while (reader.Read())
							{
								explain.AppendLine((string)reader[0]);
							}

							Logger.Trace(explain.ToString());
						}
					}
					catch (TdException ex)
					{
						Logger.Trace("Unable to execute explain plan.", ex);
					}
				}
			}
		}

		/// <summary>
		/// With no name list, reader field i maps to schema column i and no column is a PERIOD
		/// begin. Otherwise each requested name is resolved through the table schema to a reader
		/// ordinal. All names that cannot be resolved are gathered into one error.
		/// </summary>
		private static DataAdapterMethodError GetColumnOrdinals(DbDataReader reader, DataTableSchema tableSchema, IList<string> columnNames, out int[] columnOrdinals, out bool[] indexToIsPeriodBegin)
		{
			// All columns should be mapped
			if (columnNames == null)
			{
				columnOrdinals = Enumerable.Range(0, reader.FieldCount).ToArray();
				indexToIsPeriodBegin = Enumerable.Repeat(false, reader.FieldCount).ToArray();
				return null;
			}

			columnOrdinals = new int[columnNames.Count];
			indexToIsPeriodBegin = new bool[columnNames.Count];

			var missingColumnNames = new List<string>();
			for (int i = 0; i < columnNames.Count; ++i)
			{
				DataColumnSchema column;

				if (tableSchema.Columns.TryGet(columnNames[i], out column))
				{
					// A PERIOD column component is mapped using the name of its source column
					string sourceColumnName;
					// For example, if PERIOD column P was split into two schema columns, both
					// carry "P" as PeriodColumnName. Both get the ordinal of "P" and differ only
					// in indexToIsPeriodBegin.
					var ordinalName = column.Attributes.TryGetValue("PeriodColumnName", out sourceColumnName) ? sourceColumnName : columnNames[i];
					try
					{
						// GetOrdinal throws IndexOutOfRangeException for a name that is not in the
						// result set. That case is caught below and counted as missing.
						columnOrdinals[i] = reader.GetOrdinal(ordinalName);
						indexToIsPeriodBegin[i] = TeradataTypeMappings.IsPeriodBegin(column);
						continue;
					}
					catch (IndexOutOfRangeException)
					{
						// The column is not part of the result set and is reported as missing
					}
				}

				missingColumnNames.Add(columnNames[i]);
			}

			if (missingColumnNames.Count == 0)
			{
				return null;
			}

			// Reaching this point means one or more names could not be resolved and will give an error
			columnOrdinals = null;
			string errorMessage = Localization.FormatInvariant(Resources.StoredProcedureMissingColumns, string.Join(", ", missingColumnNames));
			Logger.Warn(errorMessage);
			return DataAdapterMethodError.CreateKnownRuntimeError(errorMessage);
		}

		/// <summary>
		/// Maps each row of the reader's schema table to columns through the provider type number.
		/// Rows whose type has no external name are collected, and all of them are reported in one
		/// error. The columns that did map stay in the table even when the error is returned.
		/// </summary>
		private static DataAdapterMethodError MapColumnsFromResultSet(MutableDataTableSchema table, DataTable schemaTable, bool isStoredProcedure)
		{
			var invalidColumns = new StringBuilder();
			var mode = isStoredProcedure ? SchemaContext.StoredProcedureResultSetColumn : SchemaContext.CustomQuery;
			foreach (DataRow row in schemaTable.Rows)
			{
				var columnName = (string)row["ColumnName"];
				var providerType = (int)row["ProviderType"];
				var precision = row["NumericPrecision"] is DBNull ? -1 : (short)row["NumericPrecision"];
				var scale = row["NumericScale"] is DBNull ? -1 : (short)row["NumericScale"];
				var columnOrdinal = (row["ColumnOrdinal"] is DBNull ? -1 : (int)row["ColumnOrdinal"]);

				string tdType = null;
				if (TeradataCapabilities.TypeMappings.TryGetExternalName(providerType, out tdType))
				{
					AddColumnToTable(table, columnName, columnOrdinal, new TypeInfo(tdType, precision, scale, null, mode));
				}
				else
				{
					if (Logger.IsDebugEnabled)
					{
						Logger.DebugFormat("Unable to map custom query column '{0}' in table '{1}' with provider type '{2}' to a Elteno type.", columnName, table.Name, providerType);
					}
					invalidColumns.AppendFormat(CultureInfo.CurrentCulture, Resources.ColumnTypeMappingDetailedError, columnName, providerType).AppendLine();
				}
			}

			if (invalidColumns.Length == 0)
			{
				return null;
			}

			var message = isStoredProcedure ? Resources.StoredProcedureContainsUnsupportedDataTypes : Resources.CustomQueryContainsUnsupportedDataTypes;
			var errorDetails = new List<LocalizedKeyValuePair> { new LocalizedKeyValuePair(Resources.ColumnTypeMappingError, invalidColumns.ToString()) };
			return DataAdapterMethodError.CreateKnownRuntimeError(message, errorDetails);
		}

		/// <summary>
		/// Rows without a column name or type are dropped. For example, a TIMESTAMP(6) column uses
		/// precision 6 from DATETIME_PRECISION. A DECIMAL(10,2) column has no datetime precision
		/// (-1), so it uses numeric precision 10.
		/// </summary>
		private static void MapColumnsFromTeradataToDxp(IEnumerable<DataRow> columnsTable, MutableDataTableSchema table)
		{
			var teradataColumns = from row in columnsTable.Cast<DataRow>()
			                      where !(row["COLUMN_NAME"] is DBNull) &&
			                            !(row["COLUMN_TYPE"] is DBNull)
			                      select new
			                      {
				                      Name = (string)row["COLUMN_NAME"],
				                      Type = (string)row["COLUMN_TYPE"],
				                      Precision = row["NUMERIC_PRECISION"] is DBNull ? -1 : (short)row["NUMERIC_PRECISION"],
				                      Scale = row["NUMERIC_SCALE"] is DBNull ? -1 : (short)row["NUMERIC_SCALE"],
				                      DateTimePrecision = row["DATETIME_PRECISION"] is DBNull ? -1 : (short)row["DATETIME_PRECISION"],
				                      Ordinal = row["ORDINAL_POSITION"] is DBNull ? -1 : (short)row["ORDINAL_POSITION"]
			                      };

			foreach (var column in teradataColumns)
			{
				// Use the date/time precision when it is available, otherwise the numeric precision.
				var precision = column.DateTimePrecision > 0 ? column.DateTimePrecision : column.Precision;
				var typeInfo = new TypeInfo(column.Type, precision, column.Scale, null, SchemaContext.TableColumn);
				AddColumnToTable(table, column.Name, column.Ordinal, typeInfo);
			}
		}

		/// <summary>
		/// The type mapping may turn one source column into several schema columns, for example the
		/// two bounds of a PERIOD. Each gets the compatibility attributes for the source column's
		/// ordinal.
		/// </summary>
		private static void AddColumnToTable(MutableDataTableSchema table, string columnName, int columnOrdinal, TypeInfo typeInfo)
		{
			foreach (MutableDataColumnSchema column in TeradataCapabilities.TypeMappings.AddColumns(table, columnName, typeInfo))
			{
				Compatibility.AddPre711CompatibilityAttributes(column, columnOrdinal);
			}
		}

		/// <summary>
		/// Walks the provider errors in order, and the first recognised number decides the
		/// category: login, host, or one of three known runtime messages. For error 115022 the
		/// inner exception's message is preferred when present. Without any recognised number, the
		/// result is an unknown connection error carrying the exception message.
		/// </summary>
		private static DataAdapterMethodError CreateConnectionError(TdException ex)
		{
			if ((ex.Errors == null) || (ex.Errors.Count == 0))
			{
				return DataAdapterMethodError.CreateConnectionUnknownError(ex.Message);
			}

			foreach (TdError error in ex.Errors)
			{
				switch (error.Number)
				{
					case 8017:
						return DataAdapterMethodError.CreateConnectionLoginError(ex.Message);

					case 115022:
						// Use original exception as it is more detailed
						return DataAdapterMethodError.CreateConnectionLoginError(ex.InnerException != null ? ex.InnerException.Message : ex.Message);

					case 10061:
					case 115006:
					case 115025:
						return DataAdapterMethodError.CreateConnectionHostError(ex.Message);

					case 9203:
						return DataAdapterMethodError.CreateKnownRuntimeError(Resources.ConnectThroughNotGranted);

					case 9204:
						return DataAdapterMethodError.CreateKnownRuntimeError(Resources.ProxyRoleNotGranted);

					case 3916:
						return DataAdapterMethodError.CreateKnownRuntimeError(Resources.ProxyRoleDoesNotExist);

					default:
						break;
				}
			}

			return DataAdapterMethodError.CreateConnectionUnknownError(ex.Message);
		}

		/// <summary>
		/// Same first-match scan as CreateConnectionError. Recognised numbers become an
		/// unsupported-query error, an invalid-parameter-value error with the provider text as
		/// detail, or a timeout. Anything else becomes an unknown external query error.
		/// </summary>
		private static DataAdapterMethodError CreateQueryError(TdException ex, string queryString)
		{
			if ((ex.Errors == null) || (ex.Errors.Count == 0))
			{
				return DataAdapterMethodError.CreateUnknownExternalQueryError(ex.Message, queryString);
			}

			foreach (TdError error in ex.Errors)
			{
				switch (error.Number)
				{
					case 5326:
						return DataAdapterMethodError.CreateUnsupportedExternalQueryError(error.Message, queryString);

					case 5405:
						var errorDetails = new List<LocalizedKeyValuePair> { new LocalizedKeyValuePair(Resources.ExternalError, error.ToString()) };
						return DataAdapterMethodError.CreateKnownRuntimeError(Resources.ParameterAssignmentInvalidValueError, errorDetails);

					case 100038:
						return DataAdapterMethodError.CreateQueryTimeoutError(error.Message, queryString);

					default:
						break;
				}
			}

			return DataAdapterMethodError.CreateUnknownExternalQueryError(ex.Message, queryString);
		}

		/// <summary>
		/// A missing attribute means the table is not a macro. Text other than "True" or "False"
		/// (ignoring case) makes bool.Parse throw.
		/// </summary>
		private static bool IsMacro(IDictionary<string, string> attributes)
		{
			if (attributes.TryGetValue(IsMacroAttributeName, out string isMacroString))
			{
				return bool.Parse(isMacroString);
			}
			return false;
		}

		/// <summary>
		/// Creates a macro execution query string.
		/// </summary>
		/// <param name="escapedMacroName">The escaped macro name.</param>
		/// <param name="parameterCount">The number of parameters.</param>
		/// <returns>A macro execution query string.</returns>
		private static string CreateMacroQueryString(string escapedMacroName, int parameterCount)
		{
			var buffer = new StringBuilder("exec ");
			buffer.Append(escapedMacroName);
			if (parameterCount > 0)
			{
				buffer.Append('(');
				buffer.Append(string.Join(", ", Enumerable.Repeat('?', parameterCount)));
				buffer.Append(')');
			}

			return buffer.ToString();
		}

		/// <summary>
		/// Fetches the "Indexes" metadata for each selected table from the adapter's database and
		/// merges it into one table. It then groups the rows by index name, primary-key flag and
		/// table, and orders each group's columns by ordinal position. Only primary-key groups
		/// produce constraints.
		/// </summary>
		private DataAdapterMethodError BuildPrimaryKeys(TdConnection connection, IEnumerable<TableIdentifier> selectedTables, MutableDataSchema schema)
		{
			// Tables are keyed by DisplayName, so display names must be unique within the schema;
			// Dictionary.Add throws on a duplicate.
			var tableLookup = new Dictionary<string, MutableDataTableSchema>();
			foreach (var table in schema.Tables)
			{
				tableLookup.Add(table.DisplayName, table);
			}

			var allIndexes = new DataTable { Locale = CultureInfo.InvariantCulture };
			foreach (var table in selectedTables)
			{
				DataTable indexes;
				var error = GetMetadata(connection, "Indexes", new[] { adapter.Database, table.DisplayName }, out indexes);
				if (error != null)
				{
					return error;
				}

				if (indexes.Rows.Count > 0)
				{
					allIndexes.Merge(indexes);
				}
			}

			var indexesQuery = from row in allIndexes.Rows.Cast<DataRow>()
			                   group row by new
			                   {
				                   Name = row["INDEX_NAME"] is DBNull ? null : (string)row["INDEX_NAME"],
				                   IsPrimaryKey = (short)row["PRIMARY_KEY"] == -1,
				                   Table = (string)row["TABLE_NAME"]
			                   }
			                   into @group
			                   select new
			                   {
				                   @group.Key.Name,
				                   @group.Key.IsPrimaryKey,
				                   @group.Key.Table,
				                   Columns = from row in @group
				                             orderby (short)row["ORDINAL_POSITION"]
				                             select (string)row["COLUMN_NAME"] into columnName
				                             select columnName
			                   };

			foreach (var index in indexesQuery)
			{
				MutableDataTableSchema table;
				if (tableLookup.TryGetValue(index.Table, out table))
				{
					if (index.IsPrimaryKey)
					{
						// An unnamed key gets "Elteno_PK_<table>". A named key is renamed to
						// "Elteno_PK_<table>_<cols>", for example "Elteno_PK_T_A_B".
						var constraintName = index.Name ?? Localization.FormatInvariant("Elteno_PK_{0}", index.Table);
						if (index.Name != null)
						{
							constraintName = Localization.FormatInvariant("Elteno_PK_{0}_{1}", index.Table, string.Join("_", index.Columns));
						}

						MutableDataColumnSchema[] primaryKeyColumns = (from column in index.Columns
							select table.Columns.SingleOrDefault(x => x.Name == column)).ToArray();

						// A key is added only when every one of its columns exists in the mapped
						// table and no constraint of that name exists yet. A key over an unmapped
						// column is therefore dropped.
						if (primaryKeyColumns.All(c => c != null) && table.Constraints.All(c => c.Name != constraintName))
						{
							table.AddConstraint(constraintName, DataTableConstraintType.PrimaryKey, primaryKeyColumns);
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Each query parameter must hold exactly one constant, because Single throws otherwise. A
		/// macro runs as "exec name(?, ...)" text with positional parameters. A procedure runs as a
		/// StoredProcedure command with the output parameters recorded for its qualified unique
		/// name, and its result columns are resolved by the selected column names.
		/// </summary>
		private DataAdapterMethodError ExecuteProcedureQuery(SqlQuery query, AdapterDataSchema schema, QueryResultWriter resultWriter, bool isMacro, IDictionary<string, string> logContext, CancellationToken cancellationToken)
		{
			// Validate should have been run at this point, so there is no need for further validation
			var tableName = (SqlTableNameReference)query.FromClause.TableReference;
			var table = schema.DataSchema.Tables[tableName.TableName.Name];

			var procedureName = TeradataSqlQueryFormatter.FormatIdentifier(table);
			var qualifiedUniqueName = GetQualifiedUniqueName(table.Group, table.TableDisplayName);

			var tableColumns = (from column in query.SelectClause.Columns select ((SqlColumnName)column.Expression).ColumnName).ToList();

			var parameters = new Dictionary<string, SqlConstantValue>();
			foreach (var parameter in query.Parameters)
			{
				parameters[parameter.Key] = parameter.Value.AsSqlConstantValues().Single();
			}

			// The TeradataAdapterSchemaInfo contains a dictionary from input table name to output parameters.
			var adapterSchemaInfo = (TeradataAdapterSchemaInfo)schema.AdapterSchemaInfo;
			if (isMacro)
			{
				string commandText = CreateMacroQueryString(procedureName, parameters.Count);
				return ExecuteQueryCommon(query, CommandType.Text, commandText, parameters, null, null, resultWriter, logContext, cancellationToken, table);
			}

			// We map the column names back to their appropriate procedure result column counterpart, if any, which can
			// contain the same column names multiple times, as the construction of the SqlQuery will ensure that 
			// an ordinal alias is added if present
			return ExecuteQueryCommon(query, CommandType.StoredProcedure, procedureName, parameters, adapterSchemaInfo.GetOutputParameters(qualifiedUniqueName), tableColumns, resultWriter, logContext, cancellationToken, table);
		}

		/// <summary>
		/// Metadata calls pass an empty dictionary. Only query execution adds query bands naming
		/// the analysis and visualization.
		/// </summary>
		private string GetConnectionString(IReadOnlyDictionary<string, string> queryBands)
		{
			return this.adapter.GetConnectionString(this.credentials, this.currentUsername, this.currentDomain, this.currentVersion, queryBands);
		}

		/// <summary>
		/// Common method for executing queries to Teradata.
		/// </summary>
		/// <param name="query">The Elteno query to execute.</param>
		/// <param name="commandType">The Teradata command type.</param>
		/// <param name="queryString">The Teradata query string to execute.</param>
		/// <param name="parameters">The parameters to bind to the query.</param>
		/// <param name="outParameters">An optional list of out parameters.</param>
		/// <param name="storedProcedureColumns">An optional list of columns expected to be returned by the stored procedure.</param>
		/// <param name="resultWriter">The result writer used to output the result.</param>
		/// <param name="logContext">The DXP log context, which is saved with the query.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <param name="tableSchema">The schema of the table.</param>
		/// <returns>The method status.</returns>
		private DataAdapterMethodError ExecuteQueryCommon(SqlQuery query, CommandType commandType, string queryString, Dictionary<string, SqlConstantValue> parameters, IReadOnlyList<TdParameter> outParameters, IList<string> storedProcedureColumns, QueryResultWriter resultWriter, IDictionary<string, string> logContext, CancellationToken cancellationToken, DataTableSchema tableSchema = null)
		{
			// The tracked parameter list holds the image of each input value, then the current
			// value of each pure output parameter formatted with the invariant culture. In/out
			// parameters are already listed among the inputs, so they are not added again.
			var queryParameters = new List<QueryParameterInfo>();
			foreach (var parameter in parameters)
			{
				queryParameters.Add(new QueryParameterInfo(parameter.Key, parameter.Value.Image));
			}
			if (outParameters != null)
			{
				foreach (var parameter in outParameters)
				{
					if (parameter.Direction != ParameterDirection.InputOutput)
					{
						object value = parameter.Value;
						queryParameters.Add(new QueryParameterInfo(parameter.ParameterName, (value as IConvertible)?.ToString(CultureInfo.InvariantCulture) ?? value?.ToString()));
					}
				}
			}

			var userName = DotNetRuntime.IsWindows ? WindowsIdentity.GetCurrent().Name : string.Empty;
			var serverIdentity = new ReadOnlyAttributes(new Dictionary<string, string>
			{
				["DatabaseUser"] = this.credentials != null ? this.credentials.Username : userName,
				["Database"] = this.adapter.ConnectionInformation.DatabaseName,
				["Server"] = this.adapter.ConnectionInformation.DataSource
			});

			var queryExecutionInfo = new MutableQueryExecutionInfo
			{
				QueryString = queryString,
				QueryParameters = queryParameters.Count == 0 ? null : queryParameters,
				DataSourceType = TeradataAdapterFactory.TypeIdSingleton,
				DataSourceInfo = serverIdentity,
				LogContext = new ReadOnlyAttributes(logContext)
			}.AsImmutable();

			// The tracker service runs the delegate and receives its result. The delegate records
			// the column and row counts in executionDiagnostics.
			return this.ExecutionContext.GetService<INativeQueryTrackerService>().ExecuteQuery(
				queryExecutionInfo,
				executionDiagnostics =>
				{
					// Optimization: Generate one (overestimated) type array than is used for each row
					var columnTypes = new List<Type>();

					// Fills columnTypes with one .NET type per output column of the query.
					// CreateValueWriters indexes the writers by this list.
					StdfTableMetadata metaData = TypeInformation.GetSbdfTableMetadata(query, columnTypes);

					if (Logger.IsDebugEnabled)
					{
						Logger.DebugFormat("Running Teradata query: {0}", queryString);

						Logger.Debug("Parameters:");
						foreach (var parameter in parameters)
						{
							Logger.DebugFormat("Name = '{0}'; Value = '{1}'", parameter.Key, parameter.Value.BoxedValue);
						}
					}

					var stopwatch = Stopwatch.StartNew();

					try
					{
						var analysisNameWithoutLocalPath = queryExecutionInfo.GetAnalysisNameWithoutLocalPath();
						var queryBands = new Dictionary<string, string>
						                 {
							                 { "Elteno.Analysis", analysisNameWithoutLocalPath },
							                 { "Elteno.Visualization", queryExecutionInfo.Visualization }
						                 };
						var connectionString = this.GetConnectionString(queryBands);

						using (var connection = new TdConnection(connectionString))
						{
							var openError = TryOpenConnection(connection);
							if (openError != null)
							{
								return openError;
							}

							LogExplainPlan(queryString, connection, parameters);

							using (var command = connection.CreateCommand())
							using (cancellationToken.Register(command.Cancel))
							{
								command.CommandType = commandType;
								// AssignParameterValues sets CommandText and binds the inputs. It
								// must run before the out-parameter step below, because that step
								// reaches in/out parameters by name through the command's
								// parameter collection.
								var parameterError = AssignParameterValues(command, queryString, parameters);
								if (parameterError != null)
								{
									return parameterError;
								}

								command.CommandTimeout = this.adapter.ConnectionInformation.CommandTimeout;

								// Parameters already bound as input are switched to in/out, pure output
								// parameters are added to the command.
								if (commandType == CommandType.StoredProcedure && outParameters != null)
								{
									foreach (var outParameter in outParameters)
									{
										if (outParameter.Direction == ParameterDirection.InputOutput)
										{
											// An in/out parameter was bound as an input value
											// already, so only its direction and size settings
											// change here.
											command.Parameters[outParameter.ParameterName].Direction = ParameterDirection.InputOutput;
											command.Parameters[outParameter.ParameterName].Size = outParameter.Size;
											command.Parameters[outParameter.ParameterName].Precision = outParameter.Precision;
											command.Parameters[outParameter.ParameterName].Scale = outParameter.Scale;
										}
										else
										{
											command.Parameters.Add(outParameter);
										}
									}
								}

								command.Prepare();

								using (var reader = command.ExecuteReader())
								{
									long rowCount = 0L;
									var columnCount = reader.FieldCount;
									// One buffer is reused for every row. GetValues fills it by
									// reader ordinal, and columnOrdinals selects which entries are
									// written and in what order.
									var values = new object[columnCount];

									var writer = resultWriter.AcquireSbdfTableWriter(metaData);

									int[] columnOrdinals;
									bool[] periodIsBegin;
									var getOrdinalError = GetColumnOrdinals(reader, tableSchema, storedProcedureColumns, out columnOrdinals, out periodIsBegin);
									if (getOrdinalError != null)
									{
										return getOrdinalError;
									}

									var valueWriters = CreateValueWriters(reader, writer, columnOrdinals, columnTypes, periodIsBegin);

									while (reader.Read())
									{
										rowCount++;
										reader.GetValues(values);

										for (int i = 0; i < valueWriters.Count; ++i)
										{
											object value = values[columnOrdinals[i]];
											// Null and DBNull bypass the typed writers and are
											// written as StdfValueType.Int.InvalidValue, whatever
											// the column's type.
											if ((value == null) || (value is DBNull))
											{
												writer.AddValue(StdfValueType.Int.InvalidValue);
											}
											else
											{
												valueWriters[i].Invoke(value);
											}
										}

										// Checking after each row lets a cancellation stop a long
										// result stream between rows, not only while the command
										// is still running.
										cancellationToken.ThrowIfCancellationRequested();
									}

									cancellationToken.ThrowIfCancellationRequested();

									// The writer is disposed only after all rows were read and no
									// cancellation was seen; the early error returns above skip
									// this.
									writer.Dispose();

									stopwatch.Stop();

									executionDiagnostics.NumberOfColumns = columnCount;
									executionDiagnostics.RecordsReturned = rowCount;
									if (Logger.IsDebugEnabled)
									{
										Logger.DebugFormat("Teradata query completed in {0} ms. Retrieved {1} columns and {2} items.", stopwatch.ElapsedMilliseconds, columnCount, rowCount);
									}
								}
							}
						}
					}
					catch (InvalidOperationException)
					{
						// If cancellation was requested, OperationCanceledException replaces the
						// InvalidOperationException. Otherwise the original exception is rethrown.
						cancellationToken.ThrowIfCancellationRequested();
						throw;
					}
					catch (TdException ex)
					{
						cancellationToken.ThrowIfCancellationRequested();

						if (Logger.IsErrorEnabled)
						{
							Logger.Error(Localization.FormatInvariant("Cannot execute query '{0}', generated from SQLQuery '{1}'", queryString, query), ex);
						}

						return CreateQueryError(ex, queryString);
					}
					return null;
				}, cancellationToken);
		}

		/// <summary>
		/// Transforms the query and formats it with "?" placeholders while collecting their values
		/// in order. The untransformed query is still passed on for result metadata and logging. No
		/// table schema or column list is given, so every reader column is written in reader order.
		/// </summary>
		private DataAdapterMethodError ExecuteTextQuery(SqlQuery query, AdapterDataSchema schema, QueryResultWriter resultWriter, IDictionary<string, string> logContext, CancellationToken cancellationToken)
		{
			// Transform the query
			var transformedQuery = Transform(query);
			if (transformedQuery == null)
			{
				return DataAdapterMethodError.CreateQueryTransformationError();
			}

			// Format the query
			Dictionary<string, SqlConstantValue> parameterValues;
			var queryString = TeradataSqlQueryFormatter.FormatQueryQuestionMark(transformedQuery, schema.DataSchema, out parameterValues);

			// Run the query
			return ExecuteQueryCommon(query, CommandType.Text, queryString, parameterValues, null, null, resultWriter, logContext, cancellationToken);
		}

		/// <summary>
		/// Gathers output and in/out parameters for the tables flagged as stored procedures. Macros
		/// without that flag are not covered. Each such table's non-input parameters become
		/// placeholder TdParameters stored under the table's Name, where ExecuteProcedureQuery
		/// later finds them. Any failure aborts the whole build.
		/// </summary>
		private DataAdapterMethodError GetAdapterSchemaInfoCoreImpl(DataSchema dataSchema, TeradataAdapterSchemaInfoBuilder builder)
		{
			// No sense to do work for schemas without stored procedures
			var tablesWithProcedures = dataSchema.Tables.Where(t => t.Attributes.ContainsKey(IsStoredProcedureAttributeName)).ToList();
			if (!tablesWithProcedures.Any())
			{
				return null;
			}

			try
			{
				var connectionString = this.GetConnectionString(new Dictionary<string, string>());
				using (var connection = new TdConnection(connectionString))
				{
					var openError = TryOpenConnection(connection);
					if (openError != null)
					{
						return openError;
					}

					// Populate out parameter list
					foreach (var table in tablesWithProcedures)
					{
						DataTable paramTable;
						string[] restriction = { table.Group, table.DisplayName, null };
						var metaDataError = GetMetadata(connection, "ProcedureParameters", restriction, out paramTable);
						if (metaDataError != null)
						{
							return metaDataError;
						}

						var procParameters = from row in paramTable.Rows.Cast<DataRow>()
						                     where (string)row["PARAMETER_MODE"] != "I"
						                     select new
						                            {
							                            ProcedureName = (string)row["PROCEDURE_NAME"],
							                            Name = (string)row["PARAMETER_NAME"],
							                            Type = (string)row["DATA_TYPE"],
							                            Mode = (string)row["PARAMETER_MODE"],
							                            MaximumLength = row["CHARACTER_MAXIMUM_LENGTH"] is DBNull ? 0 : (int)row["CHARACTER_MAXIMUM_LENGTH"],
							                            Precision = row["NUMERIC_PRECISION"] is DBNull ? 0 : (short)row["NUMERIC_PRECISION"],
							                            Scale = row["NUMERIC_SCALE"] is DBNull ? 0 : (short)row["NUMERIC_SCALE"],
							                            DateTimePrecision = row["DATETIME_PRECISION"] is DBNull ? 0 : (short)row["DATETIME_PRECISION"]
						                            };

						var outputParameters = new List<TdParameter>();
						// The groups by procedure name are all flattened into a single list for
						// the table.
						foreach (var procedure in procParameters.GroupBy(x => x.ProcedureName))
						{
							foreach (var openParam in procedure)
							{
								// The date/time precision is used as the parameter's scale when
								// positive, otherwise the numeric scale. For example, TIME(6)
								// gives 6 and DECIMAL(10,2) gives 2.
								int paramPrecision = openParam.DateTimePrecision > 0 ? openParam.DateTimePrecision : openParam.Scale;

								TdParameter parameter;
								var parameterError = CreateDummyParameter(openParam.Name, openParam.Type, openParam.Mode, openParam.MaximumLength, (byte)openParam.Precision, (byte)paramPrecision, out parameter);
								if (parameterError != null)
								{
									return parameterError;
								}
								outputParameters.Add(parameter);
							}
						}
						builder.OutParameters[table.Name] = outputParameters;
					}

					builder.Compatibility = new Compatibility(tablesWithProcedures);

					return null;
				}
			}
			catch (TdException ex)
			{
				Logger.Info("Failed to retrieve adapter schema info.", ex);
				return DataAdapterMethodError.CreateUnknownExternalError(ex.Message);
			}
		}

		/// <summary>
		/// Finds the result shape of a procedure or macro by running it once. It passes placeholder
		/// parameters holding the type mappings' default values, and asks only for the first result
		/// set. Parameter metadata is read from the adapter's database by display name. Macro
		/// parameters are always treated as inputs.
		/// </summary>
		private DataAdapterMethodError GetCompleteTableSchemaCoreImpl(DataTableSchema partialSchema, MutableDataTableSchema tableSchema, CancellationToken cancellationToken)
		{
			string name = tableSchema.DisplayName;
			string schemaName = TeradataSqlQueryFormatter.FormatIdentifier(partialSchema);
			string[] restrictions = { this.adapter.Database, name, null };
			var isMacro = IsMacro(partialSchema.Attributes);
			var procedureParameters = isMacro ? "MacroParameters" : "ProcedureParameters";

			try
			{
				var connectionString = this.GetConnectionString(new Dictionary<string, string>());
				using (var connection = new TdConnection(connectionString))
				{
					var openError = TryOpenConnection(connection);
					if (openError != null)
					{
						return openError;
					}

					DataTable paramTable;
					var metaDataError = GetMetadata(connection, procedureParameters, restrictions, out paramTable);
					if (metaDataError != null)
					{
						return metaDataError;
					}

					var teradataParameters = new List<TdParameter>();
					foreach (var row in paramTable.Rows.Cast<DataRow>())
					{
						var parameterName = (string)row["PARAMETER_NAME"];
						var parameterType = (string)row["DATA_TYPE"];
						var parameterMode = isMacro ? "I" : (string)row["PARAMETER_MODE"];
						var parameterMaximumLength = row["CHARACTER_MAXIMUM_LENGTH"] is DBNull ? 0 : (int)row["CHARACTER_MAXIMUM_LENGTH"];
						var parameterPrecision = row["NUMERIC_PRECISION"] is DBNull ? 0 : (short)row["NUMERIC_PRECISION"];
						var parameterScale = row["NUMERIC_SCALE"] is DBNull ? 0 : (short)row["NUMERIC_SCALE"];
						var parameterDateTimePrecision = row["DATETIME_PRECISION"] is DBNull ? 0 : (short)row["DATETIME_PRECISION"];

						int paramPrecision = parameterDateTimePrecision > 0 ? parameterDateTimePrecision : parameterScale;

						TdParameter parameter;
						var createError = CreateDummyParameter(parameterName, parameterType, parameterMode, parameterMaximumLength, (byte)parameterPrecision, (byte)paramPrecision, out parameter);
						if (createError != null)
						{
							return createError;
						}
						teradataParameters.Add(parameter);
					}

					using (var command = connection.CreateCommand())
					using (cancellationToken.Register(command.Cancel))
					{
						if (isMacro)
						{
							command.CommandType = CommandType.Text;
							command.CommandText = CreateMacroQueryString(schemaName, teradataParameters.Count);
						}
						else
						{
							command.CommandType = CommandType.StoredProcedure;
							command.CommandText = schemaName;
						}

						command.CommandTimeout = this.adapter.ConnectionInformation.CommandTimeout;
						command.Parameters.AddRange(teradataParameters.ToArray());
						using (var reader = command.ExecuteReader(CommandBehavior.SingleResult))
						{
							var schemaTable = reader.GetSchemaTable();

							// A null schema table means the call produced no result set, which is
							// reported as a known runtime error.
							if (schemaTable == null)
							{
								return DataAdapterMethodError.CreateKnownRuntimeError(Localization.Format(Resources.StoredProcedureReturnedNoResultSet, schemaName));
							}


							var mapError = MapColumnsFromResultSet(tableSchema, schemaTable, true);
							if (mapError != null)
							{
								return mapError;
							}

							// Added after for each in order to only have attributes on the mapped columns 
							foreach (var columnSchema in tableSchema.Columns)
							{
								// Every column of a procedure result is marked as not supporting
								// on-demand data filtering.
								columnSchema.Attributes["SupportsDataOnDemandFilter"] = bool.FalseString;
							}
						}
					}

					return null;
				}
			}
			catch (TdException ex)
			{
				cancellationToken.ThrowIfCancellationRequested();

				if (Logger.IsErrorEnabled)
				{
					Logger.Error(Localization.FormatInvariant("Cannot execute stored procedure: {0}", schemaName), ex);
				}

				return CreateQueryError(ex, schemaName);
			}
		}

		/// <summary>
		/// Lists ordinary tables first, then procedures, then macros, all from the adapter's
		/// database. Procedure and macro identifiers carry SupportsCustomDefinition, which
		/// GetTableSchemasCoreImpl uses to treat them as callable objects. Only macro identifiers
		/// also carry IsMacro. A failure in any of the three metadata reads discards the whole
		/// listing.
		/// </summary>
		private DataAdapterMethodError GetTablesCoreImpl(List<TableIdentifier> tablesBuilder)
		{
			try
			{
				// Connection does not support database changing we need to qualify all queries.
				var connectionString = this.GetConnectionString(new Dictionary<string, string>());
				using (var connection = new TdConnection(connectionString))
				{
					var openError = TryOpenConnection(connection);
					if (openError != null)
					{
						return openError;
					}

					DataTable tablesTable;
					var metaDataError = GetMetadata(connection, "Tables", new[] { this.adapter.Database }, out tablesTable);
					if (metaDataError != null)
					{
						return metaDataError;
					}

					var tables = tablesTable.Rows.Cast<DataRow>().Select(dataRow => CreateTableIdentifier((string)dataRow["TABLE_SCHEMA"], (string)dataRow["TABLE_NAME"]));
					tablesBuilder.AddRange(tables);

					metaDataError = GetMetadata(connection, "Procedures", new[] { this.adapter.Database }, out tablesTable);
					if (metaDataError != null)
					{
						return metaDataError;
					}

					var procedureAttributes = new Dictionary<string, string>
					{
						{"SupportsCustomDefinition", bool.TrueString},
						{"SupportsCustomRelations", bool.FalseString}
					};

					tables = tablesTable.Rows.Cast<DataRow>().Select(dataRow => CreateTableIdentifier((string)dataRow["PROCEDURE_SCHEMA"], (string)dataRow["PROCEDURE_NAME"], procedureAttributes));
					tablesBuilder.AddRange(tables);

					metaDataError = GetMetadata(connection, "Macros", new[] { this.adapter.Database }, out tablesTable);
					if (metaDataError != null)
					{
						return metaDataError;
					}

					var macroAttributes = new Dictionary<string, string>
					{
						{"SupportsCustomDefinition", bool.TrueString},
						{"SupportsCustomRelations", bool.FalseString},
						{IsMacroAttributeName, bool.TrueString}
					};

					tables = tablesTable.Rows.Cast<DataRow>().Select(dataRow => CreateTableIdentifier((string)dataRow["MACRO_SCHEMA"], (string)dataRow["MACRO_NAME"], macroAttributes));
					tablesBuilder.AddRange(tables);
				}

				return null;
			}
			catch (TdException ex)
			{
				Logger.Error("Failed to list tables.", ex);
				return DataAdapterMethodError.CreateUnknownExternalError(ex.Message);
			}
		}

		private DataAdapterMethodError GetTableSchemasCoreImpl(IEnumerable<TableIdentifier> selectedTables, MutableDataSchema schema)
		{
			try
			{
				// The sequence is materialised because it is enumerated twice, here and in
				// BuildPrimaryKeys.
				selectedTables = selectedTables as IReadOnlyList<TableIdentifier> ?? selectedTables.ToList();
				// Connection does not support database changing we need to qualify all queries!
				var connectionString = this.GetConnectionString(new Dictionary<string, string>());
				using (var connection = new TdConnection(connectionString))
				{
					var openError = TryOpenConnection(connection);
					if (openError != null)
					{
						return openError;
					}

					foreach (var table in selectedTables)
					{
						var tableName = table.DisplayName;
						var groupName = table.DisplayGroup;

						// The table's Name becomes the schema key. The display name and group are
						// also stored as attributes, which later code reads back through Group and
						// TableDisplayName.
						var tableSchema = schema.AddTable(table.Name, tableName);

						tableSchema.Attributes.Add("CaseInsensitiveCollation", bool.FalseString);

						tableSchema.Attributes.Add("Group", groupName);
						tableSchema.Attributes.Add("TableDisplayName", tableName);

						if (!table.SupportsCustomDefinition)
						{
							DataTable columns;
							var columnError = GetMetadata(connection, "Columns", new[] { this.adapter.Database, tableName }, out columns);
							if (columnError != null)
							{
								return columnError;
							}

							MapColumnsFromTeradataToDxp(columns.Rows.Cast<DataRow>(), tableSchema);

							// No columns could be mapped
							if (!tableSchema.Columns.Any())
							{
								Logger.WarnFormat(CultureInfo.InvariantCulture, "The table/view {0} does not contain any columns, this might be the result of a broken view or unsupported column types.", tableName);
								// A table whose columns all failed to map is dropped from the
								// schema. It is still passed to BuildPrimaryKeys, but that method
								// finds no entry for it in its lookup.
								schema.Tables.Remove(tableSchema);
							}
						}
						else // Stored Procedure
						{
							tableSchema.Attributes.Add("SupportsRelations", bool.FalseString);
							tableSchema.Attributes.Add("SupportsCustomDefinition", bool.TrueString);
							// Procedures and macros can only be imported. Their columns come later
							// from GetCompleteTableSchemaCoreImpl; here only their input
							// parameters are added.
							tableSchema.AllowedImportModes = AllowedImportModes.Import;

							DataTable paramsTable;
							if (IsMacro((IDictionary<string, string>)table.Attributes))
							{
								tableSchema.Attributes.Add(IsMacroAttributeName, bool.TrueString);
								var paramsTableError = GetMetadata(connection, "MacroParameters", new[] { this.adapter.Database, tableName }, out paramsTable);
								if (paramsTableError != null)
								{
									return paramsTableError;
								}
							}
							else
							{
								tableSchema.Attributes.Add(IsStoredProcedureAttributeName, bool.TrueString);
								var paramsTableError = GetMetadata(connection, "ProcedureParameters", new[] { this.adapter.Database, tableName }, out paramsTable);
								if (paramsTableError != null)
								{
									return paramsTableError;
								}
							}

							AddParametersForProcedureQuery(tableSchema, paramsTable);
						}
					}

					return BuildPrimaryKeys(connection, selectedTables, schema);
				}
			}
			catch (TdException ex)
			{
				Logger.Error("Failed to retrieve table schemas.", ex);
				return DataAdapterMethodError.CreateUnknownExternalError(ex.Message);
			}
		}

		/// <summary>
		/// Reads every foreign key in the adapter's database and widens the selected set with
		/// referenced tables. It builds schemas for the widened set, then adds one relation per
		/// constraint whose tables and columns were all mapped. Each row's PK_TABLE side becomes
		/// the referenced table identifier.
		/// </summary>
		private DataAdapterMethodError GetTableRelationsCoreImpl(IEnumerable<TableIdentifier> selectedTables, bool recursive, MutableDataSchema schema)
		{
			try
			{
				selectedTables = selectedTables as IReadOnlyList<TableIdentifier> ?? selectedTables.ToList();
				var relatedTableIdentifier = selectedTables.ToList();

				// Connection does not support database changing, we need to qualify all queries.
				var connectionString = this.GetConnectionString(new Dictionary<string, string>());
				using (var connection = new TdConnection(connectionString))
				{
					var openError = TryOpenConnection(connection);
					if (openError != null)
					{
						return openError;
					}

					DataTable foreignKeyTable;

					var metaDataError = GetMetadata(connection, "ForeignKeys", new[] { this.adapter.Database }, out foreignKeyTable);
					if (metaDataError != null)
					{
						return metaDataError;
					}

					var outstandingConstraints = (from DataRow dataRow in foreignKeyTable.Rows
					                              group dataRow by new
					                              {
						                              ConstraintName = dataRow["INDEX_NAME"] is DBNull ? null : (string)dataRow["INDEX_NAME"],
						                              PrimaryTable = (string)dataRow["PK_TABLE_NAME"],
						                              ForeignTable = (string)dataRow["FK_TABLE_NAME"],
						                              ForeignTableSchema = (string)dataRow["FK_TABLE_SCHEMA"],
						                              ForeignTableIdentifier = CreateTableIdentifier((string)dataRow["PK_TABLE_SCHEMA"], (string)dataRow["PK_TABLE_NAME"])
					                              }
					                              into grouping
					                              select new
					                                     {
						                                     grouping.Key.ConstraintName,
						                                     grouping.Key.PrimaryTable,
						                                     grouping.Key.ForeignTable,
						                                     grouping.Key.ForeignTableSchema,
						                                     grouping.Key.ForeignTableIdentifier,
						                                     Columns = from r in grouping
						                                               orderby (string)r["FK_COLUMN_NAME"]
						                                               select new
						                                                      {
							                                                      PrimaryColumn = (string)r["PK_COLUMN_NAME"],
							                                                      ForeignColumn = (string)r["FK_COLUMN_NAME"]
						                                                      }
					                                     }).ToList();

					// Keep adding referenced tables until no new ones are found
					bool foundNewTable;
					// A non-recursive call makes one pass over the constraint list, although
					// tables added during that pass can match later constraints in the same pass.
					// A recursive call repeats passes until one adds nothing new. Tables are
					// compared by their unique Name, so none is added twice.
					do
					{
						foundNewTable = false;
						foreach (var moreTable in outstandingConstraints.Where(o => relatedTableIdentifier.Any(t => t.DisplayName == o.ForeignTable && t.DisplayGroup == o.ForeignTableSchema)))
						{
							if (relatedTableIdentifier.All(m => m.Name != moreTable.ForeignTableIdentifier.Name))
							{
								relatedTableIdentifier.Add(moreTable.ForeignTableIdentifier);
								foundNewTable = true;
							}
						}
					}
					while (recursive && foundNewTable);


					var schemaError = GetTableSchemasCoreImpl(relatedTableIdentifier, schema);
					if (schemaError != null)
					{
						return schemaError;
					}

					// ToDictionary throws on duplicate display names, so the filled schema must
					// not hold two tables with the same display name.
					var tableMapping = schema.Tables.ToDictionary(t => t.DisplayName);
					foreach (var constraint in outstandingConstraints.Where(o => relatedTableIdentifier.Any(t => t.DisplayName.Equals(o.ForeignTable, StringComparison.Ordinal) && t.DisplayGroup.Equals(o.ForeignTableSchema, StringComparison.Ordinal))))
					{
						// An unnamed constraint gets "Elteno_FK_<table>_<cols>", with columns
						// sorted by foreign-key column name.
						string name = constraint.ConstraintName ??
						              Localization.FormatInvariant("Elteno_FK_{0}_{1}", constraint.ForeignTable,
							              string.Join("_", constraint.Columns.Select(s => s.ForeignColumn)));

						MutableDataTableSchema primaryTable;
						MutableDataTableSchema foreignTable;
						if (tableMapping.TryGetValue(constraint.PrimaryTable, out primaryTable) && tableMapping.TryGetValue(constraint.ForeignTable, out foreignTable))
						{
							var relation = schema.AddRelation(name, primaryTable, foreignTable);
							foreach (var columnPair in constraint.Columns)
							{
								var primaryColumn = primaryTable.Columns.SingleOrDefault(c => c.Name == columnPair.PrimaryColumn);
								var foreignColumn = foreignTable.Columns.SingleOrDefault(c => c.Name == columnPair.ForeignColumn);

								if (primaryColumn == null || foreignColumn == null)
								{
									if (Logger.IsDebugEnabled)
									{
										Logger.DebugFormat(CultureInfo.InvariantCulture, "Not adding relation {0} to schema. Column(s) not found.", name);
									}
									// A relation is all-or-nothing: if any column pair is missing,
									// the partly built relation is removed from the schema.
									schema.Relations.Remove(relation);
									relation = null;
									break;
								}

								relation.AddColumnPair(primaryColumn, foreignColumn);
							}

							if (relation != null && Logger.IsDebugEnabled)
							{
								Logger.DebugFormat(CultureInfo.InvariantCulture, "Added relation {0}: {1} ({2}) -> {3} ({4})", name, constraint.ForeignTable, string.Join(", ", constraint.Columns.Select(c => c.ForeignColumn)), constraint.PrimaryTable, string.Join(", ", constraint.Columns.Select(c => c.PrimaryColumn)));
							}
						}
						else if (Logger.IsDebugEnabled)
						{
							Logger.DebugFormat(CultureInfo.InvariantCulture, "Not adding relation {0} to schema. Table(s) not found.", name);
						}
					}
				}

				return null;
			}
			catch (TdException ex)
			{
				Logger.Info("Failed to retrieve foreign keys.", ex);
				return DataAdapterMethodError.CreateUnknownExternalError(ex.Message);
			}
		}
	}
}
