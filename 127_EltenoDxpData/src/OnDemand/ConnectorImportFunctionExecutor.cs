/*
 * Runs a connector-backed on-demand data function. It finds the managed data connection and
 * virtual join view named in the function definition's settings, builds a filtered SQL query from
 * the invocation's input arguments and runs it through the connection's mashup query execution.
 * The resulting row reader is assigned to the function's single output parameter. When the view id
 * is missing, the view cannot be found, the schema has no columns or the parameter builder
 * declines, an empty reader is assigned instead. The query fetches one row past the configured row
 * limit, so overflow can be detected, the reader trimmed and a warning raised.
 */
using Elteno.Dxp.Data.Formats.Sbdf;
using System.IO;
namespace Elteno.Dxp.Data.OnDemand
{
	using Elteno.Dxp.Framework.ApplicationModel;
	using Elteno.Dxp.Framework.Services;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Diagnostics;
	using Elteno.Dxp.Internal.Utilities;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Elteno.Dxp.Data.Access;
	using Elteno.Dxp.Data.Access.Adapters;
	using Elteno.Dxp.Data.Access.QueryExecution;
	using Elteno.Dxp.Data.Access.Query;
	using Elteno.Dxp.Data.Access.Modeling;
	using Elteno.Dxp.Data.Computations;
	using Elteno.Dxp.Data.Cxx;
	using Elteno.Dxp.Data.DataProperties;
	using Elteno.Dxp.Data.Formats.Stdf;
	using Elteno.Dxp.Framework.ImmutableCollections;
	using Elteno.Dxp.Data.DataFunctions;
	using Elteno.Dxp.Data.Persistence;
	using Elteno.Dxp.Data.Transformations;
	using log4net;
	using Elteno.Dxp.Data.Import;
	using Elteno.Dxp.Data.Producers;
	using Elteno.Dxp.Data.AsyncImport;

	/// <summary>
	/// Executes an on-demand function for connectors using prompts.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class ConnectorImportFunctionExecutor : DataOnDemandFunctionExecutor
	{
		/// <summary>
		/// Keys looked up in DataFunctionDefinition.Settings to find the connection, view, prompt
		/// collection and JSON lists of assigned parameter names.
		/// </summary>
		public const string ManagedDataConnectionId = "ManagedDataConnectionId";
		public const string VirtualJoinViewId = "VirtualJoinViewId";
		public const string PromptCollectionId = "PromptCollectionId";
		public const string AssignedFilterParameters = "AssignedFilterParameters";
		public const string AssignedNamedParameters = "AssignedNamedParameters";

		private static readonly ILog Log = LogManager.GetLogger(typeof(ConnectorImportFunctionExecutor));

		#region Overrides
		/// <summary>
		/// Executes a function for connectors using prompts.
		/// </summary>
		/// <param name="invocation">Function invocation containing operation result from analysis</param>
		/// <returns>Array of prompt requests</returns>
		public override IEnumerable<PromptRequest> ExecuteFunction(DataFunctionInvocation invocation)
		{
			// The static overload is an iterator, so the returned sequence is lazy and nothing
			// runs until the caller enumerates it.
			return ExecuteFunction(invocation, null);
		}

		/// <summary>
		/// Executes a function for connectors using prompts.
		/// </summary>
		/// <param name="invocation">Function invocation containing operation result from analysis</param>
		/// <param name="pendingViewRequestsManager"></param>
		/// <returns>Array of prompt requests</returns>
		public static IEnumerable<PromptRequest> ExecuteFunction(DataFunctionInvocation invocation, PendingViewRequestsManager pendingViewRequestsManager)
		{
			// Because this method uses yield, its whole body, including the counter increment,
			// runs only on enumeration; it yields no elements, and its result reaches the caller
			// through invocation.SetOutput.
			Log.Debug("Executing connector import function executor.");
			CorePerformanceCounters.Data.IncrementOnDemandExecutionCount();

			Log.Debug("Get the ManagedDataConnection.");
			// GetDataConnection indexes the settings directly, so a missing connection id is not
			// treated like the missing view id below.
			ManagedDataConnection dataConnection = GetDataConnection(invocation.ImportContext, invocation.DataFunctionDefinition);

			string virtualJoinViewIdString;
			// A missing view id counts as a removed view and produces an empty output with an
			// empty schema, before the output count is checked.
			if (!invocation.DataFunctionDefinition.Settings.TryGetValue(VirtualJoinViewId, out virtualJoinViewIdString))
			{
				Log.Debug("Function executor referencing a removed view, produce empty output.");
				SetEmptyOutputResult(DataTableSchema.CreateEmpty(), invocation, dataConnection);
				yield break;
			}
			// Exactly one output parameter is required because every result path assigns to
			// OutputParameters[0].
			if (invocation.DataFunctionDefinition.OutputParameters.Count != 1)
			{
				if (Log.IsDebugEnabled)
				{
					Log.DebugFormat("Unexpected number of output results {0} for connection {1} function.", invocation.DataFunctionDefinition.OutputParameters.Count, dataConnection.Name);
				}

				throw ExceptionHelper.InvalidOperation("Unexpected number of output results.");
			}

			VirtualJoinView view;

			Log.Debug("Retrieving virtual join view.");
			if (!dataConnection.TryGetVirtualJoinView(Services.GuidConverter.Convert(virtualJoinViewIdString), out view))
			{
				Log.Debug("Function executor referencing a removed view, produce empty output.");
				SetEmptyOutputResult(DataTableSchema.CreateEmpty(), invocation, dataConnection);
				yield break;
			}

			Log.Debug("Creating schema.");
			// The view schema is built against the connection's extended data schema; its column
			// order drives the select list, the column properties and the result names.
			DataTableSchema viewSchema = view.CreateSchema(dataConnection.ManagedDataConnectionLink.ExtendedDataSchema, true, true);
			// A view with no columns yields an empty reader that still carries the view schema,
			// which also guarantees SetOutputResult can read Columns[0].
			if (viewSchema.Columns.Count == 0)
			{
				Log.Debug("The schema does not contain any columns, produce empty result.");
				SetEmptyOutputResult(viewSchema, invocation, dataConnection);

				yield break;
			}

			Log.Debug("Creating on demand metadata from connector.");
			var onDemandMetadata = DataOnDemandMetadata.CreateFromConnector(viewSchema);
			var builder = new ConnectorWhereQueryParametersBuilder(DataOnDemandFunctionExecutor.GetInputArguments(invocation, dataConnection.Name), onDemandMetadata, dataConnection, viewSchema, invocation.ImportContext);
			// When Build returns false, no query is sent and an empty reader with the view schema
			// is assigned.
			if (builder.Build())
			{
				Log.Debug("Creating the where clause.");
				var whereExpression = builder.BuildWhereExpression();
				// A null where expression leaves the query without a WHERE clause, so all rows of
				// the view are selected.
				var whereClause = whereExpression == null ? null : SqlQueryFactory.CreateWhereClause(whereExpression);

				Log.Debug("Retrieving the row limit setting.");
				// A limit of zero or less means no limit, both for the TOP clause and for trimming
				// the result.
				var rowLimit = GetRowLimit(invocation.ImportContext);

				SetOutputResult(dataConnection, viewSchema, view.Name, whereClause, builder.Parameters, invocation, rowLimit, pendingViewRequestsManager);
			}
			else
			{
				Log.Debug("Assigning empty result.");
				SetEmptyOutputResult(viewSchema, invocation, dataConnection);
			}

			yield break;
		}

		/// <summary>
		/// This function does not need to get prompt requests and for now just returns an empty enumerator.
		/// </summary>
		/// <param name="importContext">The import context.</param>
		/// <param name="functionDefinition">The function definition.</param>
		/// <returns>An empty enumerable of the prompt requests.</returns>
		public override IEnumerable<PromptRequest> GetPromptRequests(ImportContext importContext, DataFunctionDefinition functionDefinition)
		{
			// Connector functions take their values from input arguments and settings, so no
			// prompts are requested.
			yield break;
		}
		#endregion

		/// <summary>
		/// Gets the managed data connection referenced by the function definition.
		/// </summary>
		/// <param name="serviceProvider">The service provider.</param>
		/// <param name="functionDefinition">The function definition holding the connection id.</param>
		/// <returns>The managed data connection.</returns>
		private static ManagedDataConnection GetDataConnection(IServiceProvider serviceProvider, DataFunctionDefinition functionDefinition)
		{
			// Resolves the connection by converting the stored id string and looking it up in the
			// data manager's managed data access plan.
			DataManager dataManager = serviceProvider.GetService<DataManager>();
			var managedDataConnectionId = functionDefinition.Settings[ManagedDataConnectionId];
			return dataManager.ManagedDataAccessPlan.DataConnections.GetConnection(Services.GuidConverter.Convert(managedDataConnectionId));
		}

		private static int GetRowLimit(IServiceProvider serviceProvider)
		{
			return serviceProvider.GetService<DataImportSettings>().ConnectorImportRowLimit;
		}

		/// <summary>
		/// Checks for cancellation first, so a cancelled operation stops before any data source is
		/// created or connected.
		/// </summary>
		private static void SetEmptyOutputResult(DataTableSchema schema, DataFunctionInvocation invocation, ManagedDataConnection dataConnection)
		{
			ProgressService.CurrentProgress.CheckCancel();

			var dataSource = EmptyColumnsDataSource.Create(schema, dataConnection);
			var dataSourceConnection = dataSource.Connect(invocation.ImportContext, DataSourcePromptMode.None);
			// must use invocation.AddDisposable() here since
			// the reader can not be disposed before the assigned function result has been built.
			invocation.AddDisposable(dataSourceConnection);

			// The empty data source is queried so the output is still a real reader carrying the
			// given schema but no rows.
			var rowReader = dataSourceConnection.ExecuteQuery2();
			var outputParameterResult = invocation.DataFunctionDefinition.OutputParameters[0];
			invocation.SetOutput(outputParameterResult.Name, rowReader);
		}

		private static void SetOutputResult(
			ManagedDataConnection dataConnection, DataTableSchema schema, string viewName,
			SqlWhereClause whereClause, SqlParameterCollection parameters,
			DataFunctionInvocation invocation, int rowLimit, PendingViewRequestsManager pendingViewRequestsManager)
		{
			Log.Debug("Building properties.");
			var columnPropertiesBuilder = new ImmutableListBuilder<ImmutableDataColumnProperties>();
			var resultNameBuilder = new ImmutableListBuilder<string>();

			// One generator is shared across all columns so the property names stay unique; the
			// name list is filled in the same order as the properties.
			var generator = new UniqueNameGenerator();
			foreach (DataColumnSchema column in schema.Columns)
			{
				var properties = new ImmutableDataColumnProperties(DataColumnProperties.Create(column, generator, false));
				columnPropertiesBuilder.Add(properties);
				resultNameBuilder.Add(properties.Name);
			}

			Log.Debug("Creating the query.");
			// One extra row is requested to detect overflow: a limit of 1000 gives TOP 1001, while
			// a limit of 0 gives no TOP clause.
			var topCount = rowLimit <= 0 ? (int?)null : rowLimit + 1;

			// Each column is qualified by the schema name and aliased with its display name.
			var selectClause = SqlQueryFactory.CreateSelectClause(
				schema.Columns
					.Select(c => SqlQueryFactory.CreateAliasColumnReference(
						SqlQueryFactory.CreateQualifiedColumnName(schema.Name, c.Name, c.ValueType), c.GetDisplayName()))
					.ToList(),
				false, topCount);
			var fromClause = SqlQueryFactory.CreateFromClause(SqlQueryFactory.CreateTableNameReference(SqlQueryFactory.CreateTableName(schema.Name), schema.Name));

			// The remaining clause arguments are passed as null, and the parameters from the where
			// builder travel with the query.
			var query = SqlQueryFactory.CreateQuery(selectClause, fromClause, whereClause, null, null, null, parameters);

			var documentPath = DataManager.GetDocumentPath(dataConnection);
			var logContext = Elteno.Dxp.Data.Access.LogHelper.CreateQueryLogContextFromVisualization("ConnectorImportOnDemand", documentPath, string.Empty);

			// Prompt parameters are appended first and named parameter default values second; each
			// step returns the query unchanged when its settings are absent.
			query = AppendPromptParameters(query, schema, invocation, dataConnection);
			query = AppendNamedParametersDefaultValues(query, invocation, dataConnection);

			Log.Debug("Executing the query.");
			var columnProperties = columnPropertiesBuilder.Build();
			var resultColumnNames = resultNameBuilder.Build();
			var resultProperties = ResultProperties.Create(schema);
			var cxxSession = invocation.ImportContext.GetService<CxxSession>();
			var globalDataAdapterRegistry = dataConnection.Context.GetService<GlobalDataAdapterRegistry>();
			var managedDataConnectionLink = dataConnection.ManagedDataConnectionLink;
			var extendedDataSchema = managedDataConnectionLink.ExtendedDataSchema;
			var dataSourceLink = managedDataConnectionLink.ManagedDataSource.DataSourceLink;
			var dataAdapterExecutionContext = new DataAdapterExecutionContext(invocation.ImportContext);
			var columnOrigins = ColumnOrigin.Create(globalDataAdapterRegistry, dataAdapterExecutionContext, dataSourceLink, extendedDataSchema, schema);
			// Gets a partial-table callback that the mashup execution receives together with the
			// schema and result names.
			var partialTableCallback = ConnectorImportColumnProducer.RunZeroRowsViewRequestsAndGetPartialTableCallback(
				pendingViewRequestsManager, cxxSession, dataConnection, schema, resultColumnNames,
				columnProperties, columnOrigins, resultProperties);
			var qeResult = dataConnection.ExecuteMashupQuery(query, schema, dataAdapterExecutionContext, logContext, partialTableCallback);

			// A failed query becomes an ImportException with the detailed error as its message and
			// the short display message as the user message.
			if (!qeResult.Successful)
			{
				Log.Debug("The external query failed.");
				throw ExceptionHelper
					.SetUserMessage(new Exceptions.ImportException(qeResult.Error.GetDetailedError()),
						qeResult.Error.GetShortDisplayMessage(), true);
			}

			Log.Debug("Handling result.");
			var sbdfMetadata = qeResult.Content.Metadata;
			var resultIds = new ImmutableListBuilder<CxxColumnId>();
			// Collects one column id per metadata column, in the order the data holds them, for
			// the view result.
			for (ulong i = 0; i < (ulong)sbdfMetadata.Columns.Count; i++)
			{
				resultIds.Add(qeResult.Content.Data[i]);
			}

			Log.Debug("Creating result properties.");
			var globalMethodRegistry = invocation.ImportContext.GetService<GlobalMethodRegistry>();

			Log.Debug("Creating CxxViewResult.");
			var viewResult = new CxxViewResult(new CxxCreateViewResult(schema.Name, qeResult.Content.Data.Id, resultColumnNames, resultIds.Build(), columnProperties, columnOrigins), resultProperties, cxxSession, globalMethodRegistry);
			Log.Debug("Creating CxxViewReader.");
			// The reader is created as owning, so it is the object responsible for the view result
			// it reads from.
			DataRowReader rowReader = CxxViewReader.CreateOwningReader(viewResult, null);

			// If we have enough rows, filter out the non-required rows.
			var rowsInResult =  viewResult.Columns[0].RowCount;
			// With a limit of 1000 and 1001 rows fetched, the reader is wrapped to return only the
			// first 1000 rows and a warning naming the view is posted.
			if (rowLimit > 0 && rowsInResult > rowLimit)
			{
				Log.DebugFormat(System.Globalization.CultureInfo.InvariantCulture, "{0} rows were fetched but will be limited to {1}.", rowsInResult, rowLimit);
				rowReader = new FirstNRowsReader(rowReader, rowLimit, true);
				var notificationService = invocation.ImportContext.GetService<NotificationService>();
				// When no notification service is available the rows are still trimmed, only the
				// warning is skipped.
				if (notificationService != null)
				{
					var message = Localization.Format(Properties.Resources.ConnectorImportOnDemandRowsLimitedSummary, rowLimit, viewName);
					notificationService.AddWarningNotification(Properties.Resources.ConnectorImportOnDemandRowsLimitedTitle, message);
				}
			}

			Log.Debug("Assigning output to invocation.");
			var outputParameterResult = invocation.DataFunctionDefinition.OutputParameters[0];
			invocation.SetOutput(outputParameterResult.Name, rowReader);
		}

		/// <summary>
		/// Only applies prompt parameters when all four settings are present; otherwise the query
		/// passes through unchanged.
		/// </summary>
		private static SqlQuery AppendPromptParameters(SqlQuery query, DataTableSchema schema, DataFunctionInvocation invocation, ManagedDataConnection dataConnection)
		{
			var settings = invocation.DataFunctionDefinition.Settings;
			if (settings.TryGetValue(VirtualJoinViewId, out string virtualJoinViewIdString) &&
				settings.TryGetValue(PromptCollectionId, out string promptCollectionIdString) &&
				settings.TryGetValue(AssignedFilterParameters, out string assignedFilterParameters) &&
				settings.TryGetValue(AssignedNamedParameters, out string assignedNamedParameters))
			{
				var promptCollectionId = Services.GuidConverter.Convert(promptCollectionIdString);
				// The assigned parameter names are stored as JSON string lists; turning them into
				// sets collapses duplicates.
				var assignedFilterParametersSet = new HashSet<string>(Json.JsonSerializer.Deserialize<List<string>>(assignedFilterParameters));
				var assignedNamedParametersSet = new HashSet<string>(Json.JsonSerializer.Deserialize<List<string>>(assignedNamedParameters));

				return dataConnection.AppendPromptParameters(query, schema, promptCollectionId, assignedFilterParametersSet, assignedNamedParametersSet);
			}

			return query;
		}

		/// <summary>
		/// Needs only the view id and the named parameter list; if either is missing the query is
		/// returned as is.
		/// </summary>
		private static SqlQuery AppendNamedParametersDefaultValues(SqlQuery query, DataFunctionInvocation invocation, ManagedDataConnection dataConnection)
		{
			var settings = invocation.DataFunctionDefinition.Settings;
			if (settings.TryGetValue(VirtualJoinViewId, out string virtualJoinViewIdString) && settings.TryGetValue(AssignedNamedParameters, out string assignedNamedParameters))
			{
				var assignedNamedParametersSet = new HashSet<string>(Json.JsonSerializer.Deserialize<List<string>>(assignedNamedParameters));

				// The view is looked up again here, with the id parsed by the Guid constructor
				// rather than the converter used elsewhere.
				if (dataConnection.TryGetVirtualJoinView(new Guid(virtualJoinViewIdString), out VirtualJoinView view))
				{
					return view.AppendNamedParametersDefaultValues(query, assignedNamedParametersSet);
				}

				Log.Debug("Function executor referencing a removed view, skip setting named parameters default values.");
				return query;

			}
			return query;
		}

		/// <summary>
		/// Posts an error notification with the adapter error's short message and details when a
		/// notification service is available.
		/// </summary>
		private static void AddErrorNotification(ImportContext importContext, DataAdapterError error)
		{
			var notificationService = importContext.GetService<NotificationService>();
			if (notificationService != null)
			{
				notificationService.AddErrorNotification(Properties.Resources.DataOnDemandFailedToLoadData, error.GetShortDisplayMessage(), error.GetErrorDetails());
			}
		}
	}
}
