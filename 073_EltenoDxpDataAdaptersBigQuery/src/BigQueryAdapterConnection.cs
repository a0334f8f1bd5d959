/*
 * Connects a data adapter framework to Google BigQuery. It lazily builds one BigQueryClient for
 * the billing project, caches it, and reuses it for every later operation. With that client it
 * lists tables across the selected projects and reads table schemas, flattening nested and
 * repeated fields and turning time partitioning into a pair of date-time named parameters. It also
 * dry-runs custom queries after rewriting their ?name parameters to @name, and runs queries
 * through the native query tracker service. GetPromptDefinitionsCore later turns the partition
 * parameters into prompts. TryGetBillingProjects disposes the cached client and clears it, and
 * Dispose releases whatever client is still cached.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Google;
using Google.Apis.Bigquery.v2.Data;
using Google.Cloud.BigQuery.V2;
using log4net;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.BigQuery.Properties;
using Elteno.Dxp.Data.Adapters.GoogleCommon;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.Internals.TypeMapping;
using TypeInfo = Elteno.Dxp.Data.Adapters.Internals.TypeMapping.TypeInfo;

namespace Elteno.Dxp.Data.Adapters.BigQuery
{
	/// <summary>
	/// Every operation that talks to BigQuery first goes through TryGetClient, so all of them share
	/// the single cached client.
	/// </summary>
	internal sealed class BigQueryAdapterConnection : DataAdapterConnection
	{
		#region fields

		/// <summary>
		/// Stays null until the first successful TryGetClient call, and is set back to null by
		/// TryGetBillingProjects.
		/// </summary>
		private Google.Cloud.BigQuery.V2.BigQueryClient bigQueryClient;

		#endregion

		#region ctor

		/// <summary>
		/// Only stores settings and prepares a credential creator; no network call is made until
		/// TryGetClient runs.
		/// </summary>
		public BigQueryAdapterConnection(GoogleOAuthSettings googleClientSettings, IDataAdapterExecutionContext executionContext, string billingProjectId, bool addExternalProjects, IReadOnlyList<string> externalProjectIds, bool showRepeatedColumns, bool listPublicData, AdapterCredentialsValue credentials) : base(executionContext)
		{
			this.billingProjectId = billingProjectId;
			this.addExternalProjects = addExternalProjects;
			this.externalProjectIds = externalProjectIds;
			this.listPublicData = listPublicData;
			this.credentials = credentials;
			this.showRepeatedColumns = showRepeatedColumns;
			// The password is captured here and passed again when the creator is invoked in
			// TryGetClient.
			createGoogleCredential = GoogleCredentialFactory.GetGoogleCredentialCreator(googleClientSettings, this.credentials.Password);
		}

		#endregion

		#region properties

		/// <summary>
		/// The partition keys below are added as table attributes by GetTableSchemasCore;
		/// GetPromptDefinitionsCore looks for the PartitionColumn key to find partitioned tables.
		/// </summary>
		internal const string PartitionParameterFrom = "PartitionFrom";
		internal const string PartitionParameterTo = "PartitionTo";
		internal const string PartitionColumn = "PartitionColumn";
		internal const string PartitionColumnType = "PartitionColumnType";
		internal const string PartitionColumnName = "PARTITION_COLUMN_NAME";
		/// <summary>
		/// Compared with BigQuery field modes by ordinal, case-sensitive string equality.
		/// </summary>
		private const string ModeRepeated = "REPEATED";
		/// <summary>
		/// Appended to the enumerated projects by GetTablesCore when listPublicData is set.
		/// </summary>
		private const string BigQueryPublicDataProjectId = "bigquery-public-data";
		private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(BigQueryAdapterConnection));
		private readonly string billingProjectId;
		private readonly bool addExternalProjects;
		private readonly IReadOnlyList<string> externalProjectIds;
		private readonly bool listPublicData;
		private readonly bool showRepeatedColumns;
		private readonly AdapterCredentialsValue credentials;
		private readonly GoogleCredentialCreator createGoogleCredential;

		#endregion

		#region methods

		/// <summary>
		/// Returns null and the cached client on success, or an error with a null client.
		/// Cancellation throws before anything is built. If the build fails, the cache stays null,
		/// so the next call tries again.
		/// </summary>
		public DataAdapterMethodError TryGetClient(CancellationToken cancellationToken, out Google.Cloud.BigQuery.V2.BigQueryClient client)
		{
			client = null;
			cancellationToken.ThrowIfCancellationRequested();
			if (bigQueryClient == null)
			{
				try
				{
					Logger.DebugFormat("Trying to create a BigQuery client using billing project '{0}'.", billingProjectId);
					bigQueryClient = new Google.Cloud.BigQuery.V2.BigQueryClientBuilder { ProjectId = billingProjectId, Credential = createGoogleCredential(credentials.Password, cancellationToken) }.Build();
					Logger.Debug("A BigQuery client was successfully created.");
				}
				catch (Exception ex)
				{
					Logger.Error("Failed to create a BigQuery client.", ex);
					return DataAdapterMethodError.CreateKnownRuntimeError(Resources.Error_CouldNotConnectUsingSpecifiedBillingProject);
				}
			}
			client = bigQueryClient;
			return null;
		}
		
		/// <summary>
		/// Enumerates each project's tables with a no-op callback only to provoke access errors.
		/// Errors from all projects are collected instead of stopping at the first one, and an
		/// empty project list yields null.
		/// </summary>
		public DataAdapterMethodError ValidateProjects(IReadOnlyList<string> projectIds, CancellationToken cancellationToken)
		{
			var errorResult = TryGetClient(cancellationToken, out var client);
			if (errorResult != null)
			{
				return errorResult;
			}

			var errorDetails = new List<LocalizedKeyValuePair>();

			foreach (var projectId in projectIds)
			{
				// The message may be null when the exception carries no Error object; it is stored
				// as is.
				client.EnumerateTables(new BigQueryProject(projectId), (project, dataset, table) => { }, cancellationToken, TablePredicate, ex => errorDetails.Add(new LocalizedKeyValuePair(Resources.ErrorDetails_ProjectValidation, ex.Error?.Message)));
			}

			return errorDetails.Count > 0 ? DataAdapterMethodError.CreateKnownRuntimeError(Resources.Error_ProjectValidationFailed, errorDetails) : null;
		}

		/// <summary>
		/// Runs without cancellation and gives up the cached client. A later TryGetClient call
		/// builds a fresh client.
		/// </summary>
		internal DataAdapterMethodError TryGetBillingProjects(out IReadOnlyList<BigQueryProject> billingProjects)
		{
			billingProjects = null;
			var errorResult = TryGetClient(CancellationToken.None, out var client);
			if (errorResult != null)
			{
				return errorResult;
			}

			// The cached reference is cleared before the client is disposed here, so any later
			// TryGetClient on this connection creates a new client.
			bigQueryClient = null;
			using (client)
			{
				// ToList materializes the projects inside the using block, so enumeration finishes
				// before the client is disposed.
				billingProjects = client.ListProjects().Select(project => new BigQueryProject(project)).ToList().AsReadOnly();

				// On this error path, billingProjects has already been set to an empty list rather
				// than left null.
				if (billingProjects.Count == 0)
				{
					Logger.Debug("The user does not have access to any Google BigQuery projects.");
					return DataAdapterMethodError.CreateKnownRuntimeError(Resources.NoAvailableBigQueryData);
				}
			}

			return null;
		}

		/// <summary>
		/// Starts from the base definitions and then adds one single-value, non-auto-loading prompt
		/// for each named parameter of every table that carries the PartitionColumn attribute.
		/// </summary>
		protected override DataAdapterMethodError GetPromptDefinitionsCore(CancellationToken cancellationToken, AdapterDataSchema schema, out IReadOnlyList<PromptDefinition> promptDefinitions)
		{
			var collection = new List<PromptDefinition>();
			base.GetPromptDefinitionsCore(cancellationToken, schema, out promptDefinitions);

			collection.AddRange(promptDefinitions);
			foreach (var table in schema.DataSchema.Tables)
			{
				// For a partitioned table, GetTableSchemasCore adds exactly the "from" and "to"
				// parameters, which gives two prompts per table.
				if (table.Attributes.ContainsKey(PartitionColumn))
				{
					foreach (var parameter in table.NamedParameters)
					{
						var promptingDefinition = new MutablePromptDefinition
						{
							DisplayName = parameter.Name,
							Name = parameter.Name,
							ValueType = parameter.ValueType,
							TableName = table.Name,
							ParameterType = "BigQueryPartitioning",
							OrderPriority = 0,
							LoadDataAutomatically = false
						};
						promptingDefinition.PromptTypes.Add(PromptType.Single);

						collection.Add(promptingDefinition.AsImmutable());
					}

				}
			}

			promptDefinitions = collection;
			return null;
		}

		/// <summary>
		/// Creates a fresh executor for each call and hands it, along with the execution info, to
		/// the tracker service that runs it.
		/// </summary>
		protected override DataAdapterMethodError ExecuteQueryCore(SqlQuery query, AdapterDataSchema schema, QueryResultWriter resultWriter, CancellationToken cancellationToken, IDictionary<string, string> logContext)
		{
			var errorResult = TryGetClient(cancellationToken, out var client);
			if (errorResult != null)
			{
				return errorResult;
			}

			var queryExecutionInfo = GetQueryExecutionInfo(logContext);
			var executor = QueryExecutors.BigQueryExecutor.Create(client, query, schema, resultWriter, cancellationToken);

			return ExecutionContext.GetService<INativeQueryTrackerService>().ExecuteQuery(executor.UpdateQueryExecutionInfo(queryExecutionInfo), diagnostics =>
			{
				try
				{
					return executor.Execute(diagnostics);
				}
				catch (Exception exception) when (!(exception is OperationCanceledException))
				{
					if (Logger.IsDebugEnabled && cancellationToken.IsCancellationRequested)
					{
						Logger.Debug("A " + exception.GetType().Name + " was thrown during cancellation.", exception);
					}

					cancellationToken.ThrowIfCancellationRequested();
					throw;
				}
			}, cancellationToken);
		}

		/// <summary>
		/// Builds a project list from the preference, the external projects and public data,
		/// removes duplicates, and collects every qualifying table. On a GoogleApiException, tables
		/// stays null and anything gathered so far is dropped.
		/// </summary>
		protected override DataAdapterMethodError GetTablesCore(CancellationToken cancellationToken, out IReadOnlyList<TableIdentifier> tables)
		{
			tables = null;
			var tablesBuilder = new List<TableIdentifier>();

			var errorResult = TryGetClient(cancellationToken, out var client);
			if (errorResult != null)
			{
				return errorResult;
			}

			try
			{
				List<BigQueryProject> projects;

				// With the preference set, every project the client can list is enumerated;
				// otherwise only the billing project is.
				if (((BigQueryPreferences) ExecutionContext.RequireService<IAdapterPreferences>().GetPreference(typeof(BigQueryPreferences))).ShouldListAllProjects)
				{
					projects = client.ListProjects().Select(project => new BigQueryProject(project.ProjectId, project.FriendlyName)).ToList();
					Logger.TraceFormat("The user is a member of {0} project(s).", projects.Count);
				}
				else
				{
					// only list billing project
					projects = client.ListProjects()
						         .Where(project => project.ProjectId.Equals(billingProjectId, StringComparison.Ordinal))
						         .Select(project => new BigQueryProject(project.ProjectId, project.FriendlyName)).ToList();

					// if the attempt to list billing projects fails fallback to supplied project id
					if (projects.Count == 0)
					{
						// When the billing project is not among the listed projects, it is still
						// enumerated by its ID alone, with no friendly name.
						projects = new List<BigQueryProject> { new BigQueryProject(billingProjectId) };
					}
					Logger.TraceFormat("We are not listing all projects");
				}
				
				if (addExternalProjects)
				{
					if (Logger.IsTraceEnabled())
					{
						Logger.TraceFormat("Tables from the following additional projects will be included: {0}.", string.Join(", ", externalProjectIds));
					}

					// External IDs are added without friendly names; Distinct below collapses any
					// that repeat entries according to BigQueryProject equality.
					projects.AddRange(externalProjectIds.Select(projectId => new BigQueryProject(projectId)));
				}

				if (listPublicData)
				{
					Logger.TraceFormat("Public data will be included.");
					projects.Add(new BigQueryProject(BigQueryPublicDataProjectId));
				}

				foreach (var project in projects.Distinct())
				{
					Logger.TraceFormat("Enumerating tables for project '{0}' (ID: '{1}').", project.DisplayName, project.ProjectId);
					// No error callback is passed here, and TablePredicate filters out legacy SQL
					// views.
					client.EnumerateTables(project, (p, dataset, table) =>
					{
						Logger.TraceFormat("Adding table '{0}'.", table.FullyQualifiedId);
						var datasetName = dataset.Resource.FriendlyName ?? dataset.Reference.DatasetId;
						// For example, project display name "Sales" and dataset "web" give the
						// group "Sales.web"; missing friendly names fall back to the IDs.
						var group = string.Join(".", (p.DisplayName ?? p.ProjectId), datasetName);
						tablesBuilder.Add(new TableIdentifier(table.FullyQualifiedId, displayName: table.Resource.FriendlyName ?? table.Reference.TableId, displayGroup: group));
					}, cancellationToken, TablePredicate, null);
				}
			}
			catch (Google.GoogleApiException ex)
			{
				Logger.Error("Could not get table list.", ex);
				return DataAdapterMethodError.CreateUnknownExternalError(ex.Message);
			}

			tables = tablesBuilder;
			return null;
		}

		/// <summary>
		/// tableSchemas points at the growing list from the start, so when an error is returned the
		/// caller still sees the schemas built before the failure.
		/// </summary>
		protected override DataAdapterMethodError GetTableSchemasCore(CancellationToken cancellationToken, IEnumerable<TableIdentifier> tables, out IReadOnlyList<DataTableSchema> tableSchemas)
		{
			var returnTablesSchemas = new List<DataTableSchema>();
			tableSchemas = returnTablesSchemas;

			var errorResult = TryGetClient(cancellationToken, out var client);
			if (errorResult != null)
			{
				return errorResult;
			}

			try
			{
				foreach (var tableIdentifier in tables)
				{
					// The name is the fully qualified table ID produced by GetTablesCore.
					var bigQueryTable = client.GetTable(tableIdentifier.Name);
					var schemaTable = bigQueryTable.Schema;

					var tableSchemaBuilder = new MutableDataTableSchema(tableIdentifier.Name, tableIdentifier.DisplayName);
					tableSchemaBuilder.Attributes.Add("Group", tableIdentifier.DisplayGroup);
					tableSchemaBuilder.Attributes.Add("TableDisplayName", tableIdentifier.DisplayName);

					foreach (var fieldSchema in schemaTable.Fields)
					{
						AddColumnSchema(fieldSchema, tableSchemaBuilder);
					}

					// Example: a table partitioned on field "order_date" of type DATE gets
					// parameters "order_date (from)" and "order_date (to)", with column
					// "order_date" and type "DATE". Ingestion-time partitioning has no field, so
					// it gets "_PARTITIONTIME" with type "TIMESTAMP".
					if (bigQueryTable.Resource.TimePartitioning != null)
					{
						var isPartitionedByPartitionTime = string.IsNullOrEmpty(bigQueryTable.Resource.TimePartitioning.Field); // The _PARTITIONTIME when partitioned by ingestion per day

						var isRequired = bigQueryTable.Resource.RequirePartitionFilter ?? false;
						// A null field produces the labels "Partition time (from)" and "Partition
						// time (to)".
						var parameterFrom = Localization.FormatInvariant("{0} (from)", bigQueryTable.Resource.TimePartitioning.Field ?? "Partition time");
						var parameterTo = Localization.FormatInvariant("{0} (to)", bigQueryTable.Resource.TimePartitioning.Field ?? "Partition time");
						var timePartitioning = bigQueryTable.Resource.TimePartitioning.Type;

						var partitionColumn = isPartitionedByPartitionTime ? "_PARTITIONTIME" : bigQueryTable.Resource.TimePartitioning.Field;
						var partitionCloumnType =
							isPartitionedByPartitionTime
								? "TIMESTAMP"
								: bigQueryTable.Schema.Fields.First(c => c.Name == bigQueryTable.Resource.TimePartitioning.Field).Type;

						// The partition granularity reported by BigQuery, such as DAY, is carried
						// as the external type. Both parameters are required only when the table
						// demands a partition filter.
						tableSchemaBuilder.AddNamedParameter(parameterFrom, DataValueType.DateTime, new ExternalTypeInfo(timePartitioning)).IsRequired = isRequired;
						tableSchemaBuilder.AddNamedParameter(parameterTo, DataValueType.DateTime, new ExternalTypeInfo(timePartitioning)).IsRequired = isRequired;
						tableSchemaBuilder.Attributes.Add(PartitionParameterFrom, parameterFrom);
						tableSchemaBuilder.Attributes.Add(PartitionParameterTo, parameterTo);
						tableSchemaBuilder.Attributes.Add(PartitionColumn, partitionColumn);
						tableSchemaBuilder.Attributes.Add(PartitionColumnType, partitionCloumnType);
					}

					returnTablesSchemas.Add(tableSchemaBuilder.AsImmutable());
				}
			}
			catch (Google.GoogleApiException ex)
			{
				Logger.Error("Could not get table schemas.", ex);
				return DataAdapterMethodError.CreateUnknownExternalError(ex.Message);
			}

			return null;
		}

		/// <summary>
		/// Wraps the query as SELECT * FROM (query) AS identifier, rejects legacy SQL, and rewrites
		/// its parameters. It then dry-runs the result so BigQuery reports the output schema
		/// without reading data, and maps that schema.
		/// </summary>
		protected override DataAdapterMethodError ValidateCustomQueryCore(CancellationToken cancellationToken, string name, string query, SqlParameterCollection parameters, out DataTableSchema schema)
		{
			schema = null;

			var rawQueryIdentifier = BigQueryFormatter.BigQuerySqlFormatterVisitor.FormatIdentifier(null, name);
			var rawQueryFormatted = "SELECT * FROM (" + query + ") AS " + rawQueryIdentifier;

			// The check looks at the raw query, ignoring leading whitespace and letter case, so "
			// #legacysql ..." is rejected.
			if (query.TrimStart().StartsWith("#LEGACYSQL", StringComparison.InvariantCultureIgnoreCase))
			{
				return DataAdapterMethodError.CreateKnownRuntimeError(Resources.Error_LegacySQLUnsupported);
			}

			var errorResult = MapAndValidateParameters(rawQueryFormatted, parameters, out var finalQuery);
			if (errorResult != null)
			{
				return errorResult;
			}

			Logger.DebugFormat("Running validation query for custom query '{0}' ('{1}')", name, finalQuery);
			errorResult = TryGetClient(cancellationToken, out var client);
			if (errorResult != null)
			{
				return errorResult;
			}

			try
			{
				// The dry run validates the query and returns statistics and schema; no query
				// parameter values are supplied here.
				var job = client.CreateQueryJob(finalQuery, null, new QueryOptions { DryRun = true, UseLegacySql = false });
				if (Logger.IsDebugEnabled)
				{
					long? totalBytesProcessed = job.Statistics.Query.TotalBytesProcessed;
					Logger.DebugFormat("Total bytes to be processed by custom query: {0}", totalBytesProcessed);
				}

				var schemaTable = job.Statistics.Query.Schema;
				var schemaBuilder = new MutableDataTableSchema(name, name);
				errorResult = MapColumnsFromSchemaTableToDxp(schemaBuilder, schemaTable);
				if (errorResult != null)
				{
					return errorResult;
				}

				schema = schemaBuilder.AsImmutable();
			}
			catch (Google.GoogleApiException ex)
			{
				// Cancellation takes priority: it surfaces as an exception instead of being
				// reported as a query error.
				cancellationToken.ThrowIfCancellationRequested();
				if (Logger.IsErrorEnabled)
				{
					Logger.Error(Localization.FormatInvariant("Cannot execute custom query: {0}", query), ex);
				}
				errorResult = DataAdapterMethodError.CreateUnknownExternalQueryError(ex.Message, query);

				return errorResult;
			}

			return null;
		}

		/// <summary>
		/// The base class is disposed first, then the cached client, if one exists.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			if (disposing)
			{
				bigQueryClient?.Dispose();
			}
		}

		/// <summary>
		/// Keeps ordinary tables and standard SQL views. A view whose UseLegacySql is null also
		/// fails the "== false" test, so it is excluded along with legacy views.
		/// </summary>
		private static readonly Func<BigQueryTable, bool> TablePredicate = table => table.Resource.View == null || table.Resource.View.UseLegacySql == false;

		/// <summary>
		/// Returns false when the type mappings produce no column for the BigQuery type.
		/// RepeatedLevels is attached only to columns that sit under at least one repeated field.
		/// </summary>
		private static bool AddColumnSchemaToTable(MutableDataTableSchema table, string columnName, string externalDataType, string repeatedLevels = null)
		{
			var columnSchemaBuilder = BigQueryCapabilities.TypeMappings.AddColumn(table, columnName, new TypeInfo(externalDataType));
			if (columnSchemaBuilder == null)
			{
				return false;
			}

			if (repeatedLevels != null)
			{
				columnSchemaBuilder.Attributes.Add("RepeatedLevels", repeatedLevels);
			}

			return true;
		}

		/// <summary>
		/// Rewrites the query and, if any ?name had no declared parameter, builds one error that
		/// lists every such name on its own line.
		/// </summary>
		private static DataAdapterMethodError MapAndValidateParameters(string query, SqlParameterCollection parameters, out string parameterizedQuery)
		{
			// match any parameter in the query
			// duplicates should be OK to find
			var problematicParameters = new List<String>();
			parameterizedQuery = MapAndValidateParameters(query, parameters, problematicParameters);

			if (problematicParameters.Count > 0)
			{
				foreach (var problematicParameter in problematicParameters)
				{
					Logger.DebugFormat("SQL parameter mismatch '{0}'.", problematicParameter);
				}

				var errorMessageBuilder = new StringBuilder();
				errorMessageBuilder.AppendLine(Resources.CustomQueryParameterMismatch);
				foreach (var problematicParameter in problematicParameters)
				{
					errorMessageBuilder.AppendFormat(CultureInfo.InvariantCulture, "- '{0}'", problematicParameter).AppendLine();
				}
				return DataAdapterMethodError.CreateUnknownExternalQueryError(errorMessageBuilder.ToString(), query);
			}

			return null;
		}

		private static string MapAndValidateParameters(string query, SqlParameterCollection parameters, ICollection<string> errors)
		{
			var usedParameters = new Dictionary<string, SqlParameterValue>();
			var parameterizedQuery = Regex.Replace(query,
				"\\?[a-z]+[a-z0-9_]*(\\.[a-z]+[a-z0-9_]*)*",
				match =>
				{
					var parameterName = match.Value.Substring(1);
					if (!parameters.TryGetValue(parameterName, out var parameter))
					{
						errors.Add(parameterName);
						return string.Empty;
					}

					usedParameters[parameterName] = parameter;
					return "@" + parameterName;
				},
				RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

			// Declared parameters that the query never uses are only logged at debug level; they
			// do not cause an error.
			if (Logger.IsDebugEnabled && usedParameters.Count != parameters.Count)
			{
				var keys = parameters.Select(key => key.Key).Except(usedParameters.Select(key => key.Key));
				var notUsedParameters = string.Join(", ", keys);
				Logger.DebugFormat("The following explicitly declared parameter(s) '{0}' did not map to any parameter(s) in the supplied query '{1}'", notUsedParameters, query);
			}

			return parameterizedQuery;
		}

		/// <summary>
		/// A nested or repeated column aborts at once with a known error. Columns whose type cannot
		/// be mapped are collected and reported together after all fields have been tried.
		/// </summary>
		private static DataAdapterMethodError MapColumnsFromSchemaTableToDxp(MutableDataTableSchema table, Google.Apis.Bigquery.v2.Data.TableSchema schemaTable)
		{
			var errorMessageBuilder = new StringBuilder();
			errorMessageBuilder.AppendFormat(CultureInfo.CurrentCulture, Resources.Error_UnableToMapSchemaColumns).AppendLine();

			var mappingFailure = false;
			foreach (var fieldSchema in schemaTable.Fields)
			{
				var fieldName = fieldSchema.Name;
				var fieldType = fieldSchema.Type;

				if (TableFieldSchemaExtensions.HasNestedFields(fieldSchema))
				{
					return DataAdapterMethodError.CreateKnownRuntimeError(string.Format(CultureInfo.CurrentCulture, Resources.Error_NestedColumnUnsupported, fieldName, table.Name, fieldType));
				}

				if (fieldSchema.Mode == ModeRepeated)
				{
					return DataAdapterMethodError.CreateKnownRuntimeError(string.Format(CultureInfo.CurrentCulture, Resources.Error_RepeatedColumnUnsupported, fieldName, table.Name, fieldType));
				}

				if (!AddColumnSchemaToTable(table, fieldName, fieldType))
				{
					Logger.DebugFormat("Unable to map column '{0}' in table '{1}' with provider type '{2}' to a Elteno type.", fieldName, table.Name, fieldType);
					mappingFailure = true;
					errorMessageBuilder.AppendFormat(CultureInfo.CurrentCulture, Resources.Error_UnableToMapSchemaColumnFormat, fieldName, fieldType).AppendLine();
				}
			}

			if (!mappingFailure)
			{
				return null;
			}

			return DataAdapterMethodError.CreateUnknownExternalError(errorMessageBuilder.ToString());
		}

		/// <summary>
		/// The username falls back to the current Windows identity when no credentials were given.
		/// KnownKeyLookup links the DatabaseUser key to the Username entry.
		/// </summary>
		private MutableQueryExecutionInfo GetQueryExecutionInfo(IDictionary<string, string> logContext)
		{
			var dataSourceInfo = new ReadOnlyAttributes(new Dictionary<string, string>
			{
				["Billed project id"] = billingProjectId,
				["Username"] = credentials?.Username ?? DotNetRuntime.GetCurrentWindowsIdentityName()
			});

			var knownKeyLookup = new ReadOnlyAttributes(new Dictionary<string, string>
			{
				["DatabaseUser"] = "Username"
			});

			return new MutableQueryExecutionInfo
			{
				DataSourceType = BigQueryAdapterFactory.TypeIdSingleton,
				DataSourceInfo = dataSourceInfo,
				KnownKeyLookup = knownKeyLookup,
				LogContext = new ReadOnlyAttributes(logContext)
			};
		}

		/// <summary>
		/// Recursively flattens a field. A repeated field and all its children are skipped unless
		/// showRepeatedColumns is set, and a record is replaced by its leaf fields; a record "addr"
		/// with child "city" becomes column "addr.city".
		/// </summary>
		private void AddColumnSchema(TableFieldSchema fieldSchema, MutableDataTableSchema tableSchema, TableFieldSchemaInfo parentFieldInfo = null)
		{
			if (fieldSchema.Mode == ModeRepeated && !showRepeatedColumns)
			{
				return;
			}

			var fieldSchemaInfo = new TableFieldSchemaInfo(fieldSchema, parentFieldInfo);

			if (fieldSchema.HasNestedFields())
			{
				foreach (var nestedFieldSchema in fieldSchema.Fields)
				{
					AddColumnSchema(nestedFieldSchema, tableSchema, fieldSchemaInfo);
				}
			}
			else
			{
				AddColumnSchemaToTable(tableSchema, fieldSchemaInfo.DisplayName, fieldSchemaInfo.Type, fieldSchemaInfo.RepeatedLevels);
			}
		}

		/// <summary>
		/// Links a field to its parent record so that names and repetition depths can be derived
		/// from the whole path.
		/// </summary>
		private class TableFieldSchemaInfo
		{
			private readonly TableFieldSchema fieldSchema;
			private TableFieldSchemaInfo ParentFieldInfo { get; }

			public TableFieldSchemaInfo(TableFieldSchema fieldSchema, TableFieldSchemaInfo parentFieldInfo = null)
			{
				this.fieldSchema = fieldSchema;
				ParentFieldInfo = parentFieldInfo;
			}

			public string Type => fieldSchema.Type;

			/// <summary>
			/// Joins the parent's name with this field's name using dots; a repeated record "items"
			/// containing "sku" yields "[items].sku".
			/// </summary>
			public string DisplayName => ParentFieldInfo != null
				? string.Join(".", ParentFieldInfo.DisplayName, FieldDisplayName)
				: FieldDisplayName;

			private string FieldDisplayName => IsRepeated
				? Localization.FormatInvariant("[{0}]", fieldSchema.Name)
				: fieldSchema.Name;

			/// <summary>
			/// Walks from the leaf up to the root and pushes the level of each repeated field, then
			/// converts each level to a depth counted from the root. Example: repeated root "a",
			/// record "b", repeated leaf "c" push 0 and 2 with level ending at 3. The stack yields
			/// 2 then 0, which map to 0 and 2, giving "0;2".
			/// </summary>
			public string RepeatedLevels
			{
				get
				{
					var level = 0;
					var currentInfo = this;
					var repeatedLevels = new Stack<int>();

					while (currentInfo != null)
					{
						if (currentInfo.IsRepeated)
						{
							repeatedLevels.Push(level);
						}

						currentInfo = currentInfo.ParentFieldInfo;
						level++;
					}

					return repeatedLevels.Count > 0 ? string.Join(";", repeatedLevels.Select(l => (level - 1) - l)) : null;
				}
			}

			private bool IsRepeated => fieldSchema.Mode == ModeRepeated;
		}

		#endregion
	}
}
