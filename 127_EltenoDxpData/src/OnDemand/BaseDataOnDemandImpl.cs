using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using log4net;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.DataOverview;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.NameMappers;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.OnDemand
{
	/// <summary>
	///		Implementation of data on demand (on demand tables like web data using parameters).
	/// </summary>
	[PersistenceVersion(13, 0)]
	[Serializable]
	internal abstract class BaseDataOnDemandImpl : DataFunctionImpl
	{
		private static readonly ILog log = LogManager.GetLogger(typeof (BaseDataOnDemandImpl));

		private readonly UndoableList<DataOnDemandFunctionInputReference> inputReferences;

		private readonly UndoableProperty<DataOnDemandMetadata> metadata;

		/// <summary>
		///		Initializes a new instance of the <see cref="BaseDataOnDemandImpl"/> class.
		/// </summary>
		/// <param name="metaData">Meta data or <see langword="null"/>.</param>
		/// <param name="inputReferences">Input references - which is in no meaningfull order.</param>
		/// <param name="functionDefinition">Function definition.</param>
		[DoNotUseOutsideAssembly]
		internal BaseDataOnDemandImpl(DataOnDemandMetadata metaData, IEnumerable<DataOnDemandFunctionInputReference> inputReferences, DataFunctionDefinition functionDefinition)
			: base(functionDefinition)
		{
			CreateProperty(PrivatePropertyNames.Metadata, out this.metadata, metaData);
			CreateProperty(PrivatePropertyNames.InputReferences, out this.inputReferences);
			// Input references have no meaningful order. Their order only decides the order in
			// which parameters appear in settings and history.
			this.inputReferences.AddRange(inputReferences);
		}

		/// <summary>
		///		Initializes a new instance of the <see cref="BaseDataOnDemandImpl"/> class.
		/// </summary>
		/// <param name="info">SerializationInfo to populate with data.</param>
		/// <param name="context">The destination (see <see cref="StreamingContext"/>) for this serialization.</param>
		protected BaseDataOnDemandImpl(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PrivatePropertyNames.Metadata, out this.metadata);
			DeserializeProperty(info, context, PrivatePropertyNames.InputReferences, out this.inputReferences);
		}

		/// <summary>
		///		Gets a value indicating whether a result producer exists.
		/// </summary>
		internal abstract bool HasResultProducer
		{
			get;
		}

		/// <summary>
		///		Gets the name.
		/// </summary>
		internal abstract override string Name
		{
			get;
		}

		/// <summary>
		///		Gets a value indicating whether this on demand can be edited.
		/// </summary>
		protected abstract override bool IsEditable
		{
			get;
		}

		/// <summary>
		///		Gets the transformations.
		/// </summary>
		protected abstract IList<DataTransformation> Transformations
		{
			get;
		}

		/// <summary>
		///		Gets the notifications from the transformations.
		/// </summary>
		protected abstract IDictionary<Guid, DataExecutionInfo> TransformationNotifications
		{
			get;
		}

		/// <summary>
		///		Creates a producer using the given transformations.
		/// </summary>
		/// <param name="transformations">Transformations.</param>
		/// <returns>The created producer.</returns>
		public abstract DataColumnProducer CreateProducer(IList<DataTransformation> transformations);

		/// <summary>
		///		Sets the settings.
		/// </summary>
		/// <param name="settings">Settings.</param>
		/// <param name="allowCaching">Whether caching is allowed.</param>
		public abstract void SetSettings(DataOnDemandSettings settings, bool allowCaching);

		/// <summary>
		///		Validates this on demand.
		/// </summary>
		public abstract void Validate();

		/// <summary>
		///		Edits the query using the prompt service.
		/// </summary>
		/// <param name="promptService">Prompt service.</param>
		/// <returns><see langword="true"/> if edit was OK.</returns>
		protected abstract bool EditCore(PromptService promptService);

		/// <summary>
		///		Gets the library dependencies.
		/// </summary>
		/// <returns>The library dependencies.</returns>
		protected abstract override HashSet<Guid> GetLibraryDependenciesCore();

		/// <summary>
		///		Gets the data source node.
		/// </summary>
		/// <returns>The data source node.</returns>
		protected abstract override DataSourceNode GetDataSourceNodeCore();

		/// <summary>
		///		Gets a value indicating if this data function supports both individual data referencing (e.g. treatment of each
		///		data set separately) and data referencing on a data table level (e.g. treatment of a merged data set).
		/// </summary>
		/// <value><see langword="true"/> if this data function supports both data reference types.</value>
		public override DataPoolReferenceType DataPoolReferenceType
		{
			get { return DataPoolReferenceType.OnDemand; }
		}

		/// <summary>
		///		Gets the settings.
		/// </summary>
		/// <value>Settings.</value>
		internal DataOnDemandSettings Settings
		{
			// A new settings object is built from freshly evaluated parameter values on every
			// read.
			get { return new DataOnDemandSettings(GetParameterValues()); }
		}

		/// <summary>
		///		Gets the maximum cache time.
		/// </summary>
		/// <value>The maximum cache time.</value>
		internal override TimeSpan MaxCacheTime
		{
			// The maximum cache time comes from the application settings and is shared by all
			// on-demand functions.
			get { return Elteno.Dxp.Data.Properties.Settings.Default.DataOnDemand_MaxCacheTime; }
		}

		/// <summary>
		///		Gets the result table.
		/// </summary>
		/// <value>The result table.</value>
		internal DataTable ResultTable
		{
			get { return GetResultProducer()?.Context.GetAncestor<DataTable>(); }
		}

		/// <summary>
		///		Gets or sets the metadata.
		/// </summary>
		/// <value>Meta data.</value>
		internal DataOnDemandMetadata Metadata
		{
			get { return metadata.Value; }
			set { metadata.Value = value; }
		}

		/// <summary>
		///		Gets the prompt collection identifier.
		/// </summary>
		/// <value>
		///		The prompt collection identifier.
		/// </value>
		internal virtual Guid PromptCollectionId
		{
			get { return Guid.Empty; }
		}

		#region Overridden

		/// <summary>
		///		Gets the name of a component used in error message output.
		/// </summary>
		/// <value>Component name.</value>
		protected override string DependentComponentDisplayName
		{
			get { return Elteno.Dxp.Data.Properties.Resources.DependentComponentDisplayNameOnDemand; }
		}

		/// <summary>
		///		Gets the result producer.
		/// </summary>
		/// <returns>The result producer.</returns>
		protected virtual DataColumnProducer GetResultProducer()
		{
			DataOnDemandOutputMapping outputMapping = null;
			DataFunctionOutputImpl outputImpl;

			// Only the first declared output parameter is looked at; an on-demand function is
			// treated as having a single result table. If that output is missing or is not a
			// DataOnDemandOutputMapping, the result is null.
			if (OutputsImpl.TryGetValue(FunctionDefinition.OutputParameters[0], out outputImpl))
			{
				outputMapping = outputImpl as DataOnDemandOutputMapping;
			}

			// A null result here makes ResultTable null, so the message properties fall back to
			// their table-less resource strings.
			return outputMapping?.ProducerReference.Producer;
		}

		/// <summary>
		///		Gets the string that describes the error when data could not be retrieved.
		///		This is used for reporting errors related to cyclic dependencies and when failing to execute the function.
		/// </summary>
		internal override string FailedToExecuteMessage
		{
			get
			{
				var table = ResultTable;
				return table != null
						   ? Localization.Format(Resources.DataOnDemandFailedToLoadDataForTable, table.Name)
						   : Resources.DataOnDemandFailedToLoadData;
			}
		}

		/// <summary>
		///		Gets the title text for the progress dialog shown when retrieving data.
		/// </summary>
		/// <value>
		///		The progress title.
		/// </value>
		protected override string ProgressTitle
		{
			get
			{
				var table = ResultTable;
				return table != null
						   ? Localization.Format(Resources.DataOnDemandFetchingDataForTable, table.Name)
						   : Resources.DataOnDemandFetchingData;
			}
		}

		/// <summary>
		///		Gets the message to show in the dialog when cyclic dependencies are detected
		/// </summary>
		protected override string CyclicDependencyMessage
		{
			get { return Resources.DataOnDemandCyclicDependency; }
		}

		/// <summary>
		///		Gets the message to show when a table has streaming functions as dependencies.
		/// </summary>
		protected override string StreamingDependencyMessage
		{
			get { return Resources.StreamingDataSwitchingToManualUpdateForOnDemand; }
		}

		/// <summary>
		///		Gets the message string used when switching the data to be manual updated if you
		///		choose to abort the operation.
		/// </summary>
		protected override string SwitchingToManualUpdate
		{
			get
			{
				var table = ResultTable;
				return table != null
						   ? Localization.Format(Resources.DataOnDemandSwitchingToManualUpdateForTable, table.Name)
						   : Resources.DataOnDemandSwitchingToManualUpdate;
			}
		}

		#endregion

		/// <summary>
		///		Gets or sets the input references.
		/// </summary>
		/// <value>Input references.</value>
		protected IList<DataOnDemandFunctionInputReference> InputReferences
		{
			get { return inputReferences; }
			// ReplaceAll keeps the same undoable list instance, so undo tracking and serialization
			// still refer to it.
			set { inputReferences.ReplaceAll(value); }
		}

		/// <summary>
		///		Determines whether this on demand depends on having parameters that have no selections combined with
		///		no active filtering option.
		/// </summary>
		/// <returns><see langword="true"/> if any parameters are in this potentionally long running state, <see langword="false"/> otherwise.</returns>
		internal bool HasParametersWithoutSelections()
		{
			// Only filter parameters bound to expressions are checked. One with no selections and
			// no active filtering is unrestricted, which can make the query long running.
			foreach (var iRef in InputReferences.OfType<DataOnDemandFunctionInputReferenceExpression>().Where(iRef => iRef.Parameter is DataOnDemandFilterParameter))
			{
				// The cast assumes expression references always yield an expression value.
				var value = (DataOnDemandParameterExpressionValue)iRef.UpdateValue(InputsImpl);
				if (value.SelectionNames.Count == 0 && value.IncludeActiveFiltering == false)
					return true;
			}

			return false;
		}

		/// <summary>
		///		Sets the output mapping.
		/// </summary>
		/// <param name="outputMapping">Output mapping of result table.</param>
		internal void SetOutputMapping(DataOnDemandOutputMapping outputMapping)
		{
			OutputsImpl[FunctionDefinition.OutputParameters[0]] = outputMapping;
		}

		/// <summary>
		///		Determines whether this on demand is stale, meaning it has been stub implementated during load causing it
		///		to load the saved data rather than the data function. This occurs when you save a document with on demand data,
		///		a new version of Elteno is installed and you open the document in that new version.
		///	</summary>
		/// <returns><see langword="true"/> if this on demand data function is stale.</returns>
		public virtual bool IsStale()
		{
			// Having no outputs is taken as the sign of a stale function, that is one that loads
			// saved data instead of running.
			return OutputsImpl.Count == 0;
		}

		/// <summary>
		///		Tries to update data connection dependencies and virtual join view ids. If a data connection or virtual join view id is
		///		updated in this call, any referring parameter expressions are also updated. For example, a call to
		///		<see cref="DataOnDemandFunctionInputReferenceVirtualJoinViewId.DependsOn(Elteno.Dxp.Data.Access.Modeling.ManagedDataConnection)"/>
		///		is made with <paramref name="dataConnection"/> set to the oldest data connection version. This means that if
		///		<see cref="DataOnDemandFunctionInputReferenceVirtualJoinViewId.DependsOn(Elteno.Dxp.Data.Access.Modeling.ManagedDataConnection)"/>
		///		returns <see langword="true"/>, the all latest data connection version use tables with the same ids as the old
		///		data connection version and meta data are updated accordingly.
		/// </summary>
		/// <param name="dataConnection">The data connection to replace or <see langword="null"/>.</param>
		/// <param name="virtualJoinViewsIdsToUpdate">Collection containing old and new virtual join view ids to update in parameters. Can be <see langword="null"/>.</param>
		/// <param name="actionsToPerformBeforeLoadingOnDemand">Collection of actions to perform before load. Can be <see langword="null"/>.</param>
		/// <returns><code>true</code> if at least one parameter was updated.</returns>
		internal virtual bool TryUpdateVirtualJoinViewId(ManagedDataConnection dataConnection, Dictionary<Guid, Guid> virtualJoinViewsIdsToUpdate, List<Action> actionsToPerformBeforeLoadingOnDemand)
		{
			return false;
		}

		/// <summary>
		///		Checks if the on demand depends on any virtual join view id in a parameter.
		/// </summary>
		/// <param name="virtualJoinViewsIds">Collection containing ids of virtual join views to check. Can't be <see langword="null"/>.</param>
		/// <returns><see langword="true"/> if one or more virtual join view ids is found.</returns>
		internal virtual bool DependsOnAnyVirtualJoinViewId(HashSet<Guid> virtualJoinViewsIds)
		{
			return false;
		}

		/// <summary>
		///		Checks if the <paramref name="dataConnection"/> is used in a parameter.
		/// </summary>
		/// <param name="dataConnection">Data connection to check.</param>
		/// <returns><see langword="true"/> if <paramref name="dataConnection"/> is found in a parameter.</returns>
		internal virtual bool DependsOnDataConnection(ManagedDataConnection dataConnection)
		{
			return false;
		}

		/// <summary>
		///		Calls the prompt service to edit the query.
		/// </summary>
		/// <returns><see langword="true"/> if edit was OK.</returns>
		internal override bool Edit()
		{
			var promptService = Context.GetService<PromptService>();

			// When prompting is off, editing cannot be offered, so the edit counts as not done.
			if (promptService.PromptMode == PromptMode.NotAllowed)
				return false;

			try
			{
				return EditCore(promptService);
			}
			catch (Exception ex)
			{
				// The whole InnerException chain is searched, so an ImportException wrapped at any
				// depth still gets the error dialog. Any other exception is rethrown unchanged
				// with its original stack.
				do
				{
					if (ex is ImportException)
					{
						var errorPromptModel = new ErrorDialogPromptModel(Resources.DataOnDemandFailedToEdit, 
                            ExceptionHelper.GetUserMessage(ex), null, null, ex, 
                            ErrorDialogPromptModel.Severity.Error, string.Empty, string.Empty);
						promptService.Prompt(errorPromptModel);
						return false;
					}

					ex = ex.InnerException;
				} while (ex != null);

				// Reached only when no ImportException is found anywhere in the chain.
				throw;
			}
		}

		///<summary>
		///		Converts input settings for a new set of meta data by calling the prompt service with
		///		special prompt model for updating reference. This is used for example when updating a OData
		///		file based source, in which the schema/entityset may differ.
		///	</summary>
		///<param name="newMetadata">New meta data.</param>
		///<param name="prompt">Set to true to let the user match columns that could not be matched automatically.</param>
		///<param name="canCancel">Set to true to allow user to cancel matching, thus receiving null as result.</param>
		///<returns>Converted settings or null if user cancelled and <paramref name="canCancel"/> is <see langword="true"/>.</returns>
		internal DataOnDemandSettings ConvertSettingsForNewMetadata(DataOnDemandMetadata newMetadata, bool prompt, bool canCancel)
		{
			var oldMetadata = Metadata;
			var oldSettings = Settings;

			var oldColumnSignatures = new List<DataColumnSignature>();
			var newColumnSignatures = new List<DataColumnSignature>();

			// Only filter parameters that have a value in the current settings take part in the
			// matching. Unset ones are never carried over.
			foreach (var fp in oldMetadata.FilterParameters)
			{
				if (oldSettings.ContainsKey(fp))
					oldColumnSignatures.Add(fp.ColumnSignature);
			}

			foreach (var fp in newMetadata.FilterParameters)
				newColumnSignatures.Add(fp.ColumnSignature);

			Dictionary<DataColumnSignature, DataColumnSignature> matches;
			HashSet<DataColumnSignature> missingColumnSignatures;
			HashSet<DataColumnSignature> extraColumnSignatures;
			// Columns are matched by signature and the data types must agree. Old columns with no
			// counterpart end up in missingColumnSignatures, and unused new columns end up in
			// extraColumnSignatures.
			DataColumnSignature.Match(oldColumnSignatures, newColumnSignatures, DataColumnSignature.MatchBehavior.DataTypeMustMatch, out matches, out missingColumnSignatures, out extraColumnSignatures);
			
			var promptService = Context.GetService<PromptService>();
			
			// The prompt request is dropped when either the prompt service or the user prompt
			// service cannot show a MatchingModel, so matching then stays purely automatic.
			if (promptService.PromptMode == PromptMode.NotAllowed)
				prompt = false;

			if (false == Context.GetService<IPromptUserService>().CanPrompt(typeof (MatchingModel)))
				prompt = false;

			// The dialog is shown only when some old column went unmatched. ResultTable.Name is
			// read here without a null check, so a result table must exist at this point.
			if (prompt && missingColumnSignatures.Count > 0)
			{
				var model = new MatchingModel(matches, missingColumnSignatures, extraColumnSignatures, oldColumnSignatures, newColumnSignatures, ResultTable.Name, true);

				var result = promptService.Prompt(model);
				// A cancel is honoured only when canCancel is set. Otherwise the conversion goes
				// on with whatever matches exist.
				if (result == PromptResult.Cancel && canCancel)
					return null;
			}

			var newSettings = new DataOnDemandSettings();
	
			// Set filter parameters.
			foreach (var fp in oldMetadata.FilterParameters)
			{
				DataColumnSignature newColumnSignature;

				// The value is keyed by the new column's external identifier. Filters whose column
				// did not match are dropped.
				if (matches.TryGetValue(fp.ColumnSignature, out newColumnSignature))
					newSettings.SetFilterParameterValue(newColumnSignature.ExternalIdentifier, oldSettings[fp]);
			}

			// Set named parameters.
			foreach (var op in oldMetadata.NamedParameters)
			{
				DataOnDemandParameterValue value;

				// Named parameters are carried over by name, and only if the new metadata declares
				// the same name. The same rule applies to procedure parameters, using the
				// procedure id together with the name.
				if (oldSettings.TryGetValue(op, out value) && newMetadata.FindNamedParameter(op.ParameterName) != null)
					newSettings.SetNamedParameterValue(op.ParameterName, value);
			}

			// Set procedure parameters.
			foreach (var op in oldMetadata.ProcedureParameters)
			{
				DataOnDemandParameterValue value;

				if (oldSettings.TryGetValue(op, out value) && newMetadata.FindProcedureParameter(op.ProcedureId, op.ParameterName) != null)
					newSettings.SetProcedureParameterValue(op.ProcedureId, op.ParameterName, value);
			}

			return newSettings;
		}

		/// <summary>
		///		Declare any internal event handlers using the specified manager to avoid having to foward
		///		different notifications.
		///	</summary>
		///	<param name="eventManager">Event manager to use.</param>
		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
		{
			base.DeclareInternalEventHandlers(eventManager);

			// CheckTableUsage must run again when a mapped property changes or when active
			// filtering changes, because both can change which tables the filter expressions
			// depend on.
			var mapperObserver = Trigger.CreateSubTreeTrigger(this, typeof (PropertyReference), MapperReference.PropertyNames.Values);
			var activeFilteringObserver = Context.GetService<IActiveFilteringProvider>().GetActiveFilteringChangedTrigger();
			var observer = Trigger.CreateCompositeTrigger(mapperObserver, activeFilteringObserver);
			// CheckTableUsage must be executed after all other handlers to guarantee that mapped
			// filtering is up to date.
			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInAffectedViews, CheckTableUsage, observer);

			// Remove function if referred to columns are removed manually (only on-demand bound columns are allowed for dominating mode)
			var mappingObserver = Trigger.CreateSubTreeTrigger(OutputsImpl, typeof (MapperReference), MapperReference.PropertyNames.Reference);
			// This handler runs directly, not deferred, so the function is removed as soon as a
			// mapped output loses its reference.
			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteWithoutView, RemoveFunctionIfNeeded, mappingObserver);
		}

		/// <summary>
		///		Populates <see cref="SerializationInfo"/> with the data needed to serialize the target object.
		/// </summary>
		/// <param name="info">SerializationInfo to populate with data.</param>
		/// <param name="context">The destination (see <see cref="StreamingContext"/>) for this serialization.</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, metadata);
			SerializeProperty(info, context, inputReferences);
		}

		/// <summary>
		///		Handles serialization of the <see cref="DataFunctionImpl.Context"/> property.
		/// </summary>
		/// <param name="info">SerializationInfo to populate with data.</param>
		/// <param name="context">The destination (see <see cref="StreamingContext"/>) for this serialization.</param>
		protected override void SerializeContext(SerializationInfo info, StreamingContext context)
		{
			// A missing result table counts as not embedded, so the context is then kept only when
			// the optimization settings allow saving on-demand data.
			bool resultTableIsEmbedded = ResultTable?.EmbedAllSourceData() ?? false;
			// The real producer context is written when saving on-demand data is allowed, or when
			// the result table embeds all source data and this function's producer is the table's
			// own producer. Otherwise an empty UniqueProducerContext is written in its place.
			// After loading, that produces no outputs, which IsStale reports.
			if (Context.GetService<DataOptimizationSettings>().AllowSavingOnDemandData
				|| (resultTableIsEmbedded && GetResultProducer() == ResultTable?.Producer))
				base.SerializeContext(info, context);
			else
				info.AddValue("Context", new UniqueProducerContext(), typeof(ColumnProducerContext));
		}

		protected void RemoveSelf()
		{
			// The DataOnDemand ancestor is removed from its collection. Without the collection an
			// exception is thrown, and nothing is removed.
			var collection = Context.GetAncestor<DataOnDemandCollection>();
			var onDemand = Context.GetAncestor<DataOnDemand>();

			if (collection == null)
				throw ExceptionHelper.InvalidOperation("Could not find data on demand collection.");

			collection.Remove(onDemand);
		}

		/// <summary>
		///		Removes a function if the referred to columns are removed manually (only on-demand bound columns are allowed for dominating mode).
		/// </summary>
		/// <param name="node">Document node with the triggered property.</param>
		/// <param name="name">Triggered property.</param>
		private void RemoveFunctionIfNeeded(DocumentNode node, PropertyName name)
		{
			// Only if all outputs have been removed
			bool outputsWasRemoved = true;
			// Removal happens only when every output has lost its reference. Note that an empty
			// OutputsImpl also counts as all removed.
			foreach (var output in OutputsImpl)
			{
				if (!output.HasRemovedReference)
				{
					outputsWasRemoved = false;
					break;
				}
			}

			if (outputsWasRemoved)
			{
				RemoveSelf();
			}
		}

		#region Typed helpers

		/// <summary>
		///		Gets the history entries about this data loading in a structured form using
		///		calls to the specific indexed history detail.
		/// </summary>
		/// <returns>The data loading history.</returns>
		protected override DataHistoryBuilder GenerateDataHistoryCore()
		{
			var builder = GenerateInitialImplementationSpecificHistoryBuilder();

			var group = builder.AddDetailGroup(Resources.DataTableHistory_OnDemandSettings);
			var parameters = GetParameterValues();
			// Parameters are written in the order of InputReferences. The visitor's Value is set
			// before each Accept, because the visitor handles one parameter at a time.
			if (parameters.Count > 0)
			{
				var visitor = new DataHistoryParameterVisitor(Metadata, group);

				foreach (var item in parameters)
				{
					visitor.Value = item.Value;
					item.Key.Accept(visitor);
				}
			}
			group.AddDetail(Resources.DataTableHistory_UpdateBehavior, UpdateBehavior == DataFunctionUpdateBehavior.Automatic ? Resources.DataTableHistory_Automatic : Resources.DataTableHistory_Manual);
			group.AddDetail(Resources.DataTableHistory_Caching, FunctionDefinition.AllowCaching ? Resources.Yes : Resources.No);

			if (Transformations != null)
			{
				builder.AddTransformations(Transformations, TransformationNotifications);
			}

			return builder;
		}
		
		protected abstract DataHistoryBuilder GenerateInitialImplementationSpecificHistoryBuilder();

		#endregion

		#region Errors, warnings and info

		/// <summary>
		///		Gets the execution status (errors, warnings, info messages) that has occurred when
		///		validating and interpreting the parameters sent in to the data function executor.
		/// </summary>
		/// <param name="inputParameter">The input parameter.</param>
		/// <param name="statusCode">The status code.</param>
		/// <param name="ex">The exception for codes where one is available.</param>
		/// <param name="args">The a variable length list of arguments to format user and log strings with.</param>
		/// <returns>An execution status.</returns>
		internal override ExecutionStatus GetExecutionStatus(InputParameter inputParameter, ExecutionStatusCode statusCode, Exception ex, object[] args)
		{
			ParamType parameterType = DataOnDemandFunctionExecutor.GetParameterType(inputParameter);
			string parameterDescription;
			switch (parameterType)
			{
				case ParamType.FilterParameter:
					// ColumnNames is preferred over ColumnIds for filter parameters, because names
					// read better in messages. The ColumnIds key must exist when ColumnNames is
					// absent, or the indexer throws.
					if (!inputParameter.Settings.TryGetValue("ColumnNames", out parameterDescription))
					{
						parameterDescription = inputParameter.Settings["ColumnIds"];
					}
					break;
				case ParamType.NamedParameter:
					parameterDescription = inputParameter.Settings["ParameterName"];
					break;
				case ParamType.ProcedureParameter:
					string procedureName;
					// The procedure name is optional. When it is missing, the description starts
					// with a bare "." before the parameter name.
					inputParameter.Settings.TryGetValue("ProcedureName", out procedureName);
					parameterDescription = Localization.FormatInvariant("{0}.{1}", procedureName, inputParameter.Settings["ParameterName"]);
					break;
				default:
					throw ExceptionHelper.NotImplemented("Parameter type {0} not implemented.", parameterType);
			}
			// The table name and parameter description become {1} and {0} in the final format.
			// Because of that, several cases below pass "{0}" and "{1}" through as literal
			// arguments, so those placeholders survive the first formatting pass.
			string tableName = ResultTable != null ? ResultTable.Name : Resources.DataOnDemand_Unknown;

			NotificationType notificationType = NotificationType.Error;
			string logString;
			string userString;

			switch (statusCode)
			{
				// Argument
				case ExecutionStatusCode.ArgumentHasReferencesToMultipleTables:
					logString = AppendLines("The on-demand parameter '{0}' for table {1} should only refer to one table but found tables:", args, 0);
					userString = AppendLines(Resources.DataOnDemand_ParameterHasReferencesToMultipleTables, args, 0);
					break;
				case ExecutionStatusCode.ArgumentCouldNotBeParsedCorrectly:
					logString = AppendLines("The on-demand parameter '{0}' for table {1} could not be parsed correctly. Details: ", new[] {ex.Message}, 0);
					userString = AppendLines(Resources.DataOnDemand_ParameterCouldNotBeParsedCorrectly, new[] {ExceptionHelper.GetUserMessageOrMessage(ex)}, 0);
					break;
				case ExecutionStatusCode.ExpectedSingleValueButGotMultiple:
					logString = "Got multiple values for the on-demand parameter '{0}' for table {1} but expected a single value.";
					userString = Resources.DataOnDemand_ParameterExpectedSingleValueButGotMultiple;
					break;
				case ExecutionStatusCode.CouldNotFindMarkingOrFiltering:
					logString = "The on-demand parameter '{0}' for table {1} referenced a marking or filtering that could not be found.";
					userString = Resources.DataOnDemand_ParameterCouldNotFindMarkingOrFiltering;
					break;
				case ExecutionStatusCode.ArgumentCouldNotBeTypeChecked:
					logString = AppendLines("The on-demand parameter '{0}' for table {1} could not be type checked. Details:", new[] {ex.Message}, 0);
					userString = AppendLines(Resources.DataOnDemand_ParameterCouldNotBeTypeChecked, new[] {ExceptionHelper.GetUserMessageOrMessage(ex)}, 0);
					break;
				case ExecutionStatusCode.ArgumentReturnedAnInvalidDataType:
					// args[0] holds the offending data type and is placed into the header text.
					// The remaining args, from index 1, are listed as the allowed types.
					logString = AppendLines("The on-demand parameter '{0}' for table {1} is of data type " + args[0] + " which is not automatically castable to any of the allowed datatypes:", args, 1);
					userString = AppendLines(Localization.Format(Resources.DataOnDemand_ParameterReturnedAnInvalidDataType, "{0}", "{1}", args[0]), args, 1);
					break;
					// Limit
				case ExecutionStatusCode.RowCountLimitExceededForArgument:
					// A row count limit is only a warning, because the query still runs. All other
					// codes are errors.
					notificationType = NotificationType.Warning;
					// For example, with args[0] = 1000 the pre-formatted string reads "Row count
					// limit (1000) exceeded for the on-demand parameter '{0}' for table {1}.", and
					// the final format then fills in {0} and {1}.
					logString = Localization.FormatInvariant("Row count limit ({2}) exceeded for the on-demand parameter '{0}' for table {1}.", "{0}", "{1}", args[0]);
					userString = Localization.Format(Resources.DataOnDemand_ParameterRowCountLimitExceeded, "{0}", "{1}", args[0]);
					break;
				case ExecutionStatusCode.ExpectedOneExpression:
					logString = Localization.FormatInvariant("Expected one expression for on-demand parameter '{0}' for table {1} since it is of type {2}, but found {3} expressions instead", "{0}", "{1}", inputParameter.ParameterType, args[0]);
					userString = Localization.Format(Resources.DataOnDemand_ParameterExpectedOneExpression, "{0}", "{1}", inputParameter.ParameterType, args[0]);
					break;
				case ExecutionStatusCode.CouldNotFindProperty:
					logString = "The on-demand parameter '{0}' for table {1} referenced a property that could not be found.";
					userString = Resources.DataOnDemand_ParameterCouldNotFindProperty;
					break;
				case ExecutionStatusCode.EmptyExpressionProbablyDueToNoMatchingCSearchColumns:
					logString = "The on-demand parameter '{0}' for table {1} evaluated to an empty expression - probably due to not finding any matching columns";
					userString = Resources.DataOnDemand_ParameterEmptyExpressionPossiblyDueToColumnSearch;
					break;
				case ExecutionStatusCode.GroupingWithoutColumns:
					logString = "Grouping expression for parameter '{0}' for table '{1}' contains no columns.";
					// No localized resource is used here, so the user sees the same English text
					// as the log.
					userString = logString;
					break;
				case ExecutionStatusCode.NonAggregatedExpressionWithGrouping:
					logString = "Expression for parameter '{0}' for table '{1}' is not aggregated.";
					userString = logString;
					break;
				case ExecutionStatusCode.DataTablePropertyWithoutTableReference:
					logString = "On-demand parameter '{0}' for table '{1}' contains a data table property function call which cannot be used since the expression doesn't contain any reference to a data table.";
					userString = Resources.DataOnDemand_DataTablePropertyWithoutTableReference;
					break;
				case ExecutionStatusCode.FilterCannotBeApplied:
					logString = "Filtering cannot be applied to the on-demand parameter '{0}' for table {1}.";
					userString = Resources.DataOnDemand_FilteringCannotBeApplied;
					break;
				case ExecutionStatusCode.OverExpressionsNotAllowed:
					throw ExceptionHelper.NotImplemented("Ondemand unexpectedly stopped supporting over expressions");
				default:
					throw new EnumNotImplementedException<ExecutionStatusCode>(statusCode);
			}

			// The log text uses invariant formatting and the user text uses culture formatting.
			// Both receive the parameter description as {0} and the table name as {1}.
			return ExecutionStatus.InvalidInput(notificationType, Localization.FormatInvariant(logString, parameterDescription, tableName), Localization.Format(userString, parameterDescription, tableName));
		}
		#endregion

		/// <summary>
		///		Gets the parameter values.
		/// </summary>
		/// <returns>An ordered list of the parameter values.</returns>
		protected IList<KeyValuePair<DataOnDemandParameter, DataOnDemandParameterValue>> GetParameterValues()
		{
			IList<KeyValuePair<DataOnDemandParameter, DataOnDemandParameterValue>> result = new List<KeyValuePair<DataOnDemandParameter, DataOnDemandParameterValue>>();
			foreach (var iRef in InputReferences)
			{
				// Each value is re-evaluated against the current inputs on every call, so Settings
				// and the history always reflect the present state rather than a cached one.
				result.Add(new KeyValuePair<DataOnDemandParameter, DataOnDemandParameterValue>(iRef.Parameter, iRef.UpdateValue(InputsImpl)));
			}
			return result;
		}

		/// <summary>
		///		Gets a value indicating whether automatic query is allowed.
		/// </summary>
		/// <returns><see langword="true"/> if can be updated automatically by the system,
		///		<see langword="false"/> otherwise.</returns>
		protected override bool CanAutoUpdate()
		{
			if (!Context.GetService<DataOptimizationSettings>().DisableAutomaticOnDemandInEmbeddedTables)
				return true;

			// Automatic updates are blocked only when the setting is on and at least one output
			// table embeds all its source data. This assumes every output producer has a DataTable
			// ancestor.
			return !GetOutputProducers().Any(p => p.Context.GetAncestor<DataTable>().EmbedAllSourceData());
		}

		/// <summary>
		/// Checks if the on demand should be rebuilt.
		/// </summary>
		/// <returns>Returns true if the data on demand should be rebuilt, false otherwise.</returns>
		/// <remarks>
		///		Cases when this method returns true:
		///		<list type="bullet">
		///			<item><description>Filter parameter has an invalid expression</description></item>
		///			<item><description>Filter parameter includes active filtering</description></item>
		///			<item><description>Filter parameter has no table and table reference is not null</description></item>
		///			<item><description>Filter parameter has one table that does not match the table reference</description></item>
		///			<item><description>Filter parameter has more than one table</description></item>
		///		</list>
		/// </remarks>
		private bool IsRebuildNeeded()
		{
			var manager = Context.GetService<DataManager>();

			foreach (var iRef in InputReferences)
			{
				if (iRef.Parameter is DataOnDemandFilterParameter)
				{
					var iRefExp = iRef as DataOnDemandFunctionInputReferenceExpression;

					if (iRefExp != null)
					{
						var val = (DataOnDemandParameterExpressionValue) iRef.UpdateValue(InputsImpl);
						// The parameter is rebuilt when its expression is invalid, or when it uses
						// active filtering. It is also rebuilt when the tables it refers to no
						// longer agree with the stored TableReference, comparing by name.
						var exp = ColumnExpressionParsed.Create(val.Expression, manager);

						if (!exp.IsValid)
						{
							BaseDataOnDemandImpl.log.DebugFormat("Rebuilding {0} because the expression '{1}' is invalid", Name, val.Expression);
							return true;
						}

						if (val.IncludeActiveFiltering)
						{
							BaseDataOnDemandImpl.log.DebugFormat("Rebuilding {0} because it depends on active filtering", Name);
							return true;
						}

						var tables = new List<string>(exp.TableNames);

						// An expression that refers to no table is fine only if no table was
						// recorded for it.
						if (tables.Count == 0)
						{
							if (iRefExp.TableReference != null)
							{
								BaseDataOnDemandImpl.log.DebugFormat("Rebuilding {0} because it used to depend on table '{1}' but no longer does", Name, iRefExp.TableReference.Name);
								return true;
							}
						}
						else if (tables.Count == 1)
						{
							if (iRefExp.TableReference == null)
							{
								BaseDataOnDemandImpl.log.DebugFormat("Rebuilding {0} because it didn't use to depend on a table, but now depends on '{1}'", Name, tables[0]);
								return true;
							}
							else if (iRefExp.TableReference.Name != tables[0])
							{
								BaseDataOnDemandImpl.log.DebugFormat("Rebuilding {0} because it used to depend on table '{1}', but now depends on '{2}'", Name, iRefExp.TableReference.Name, tables[0]);
								return true;
							}
						}
						else
						{
							BaseDataOnDemandImpl.log.DebugFormat("Rebuilding {0} because it depends on multiple tables", Name);
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Event handler method verifying correct table usage.
		/// </summary>
		/// <param name="node">Dispatcher</param>
		/// <param name="propertyName">PropertyName</param>
		private void CheckTableUsage(DocumentNode node, PropertyName propertyName)
		{
			// During a document load, the rebuild is deferred by adding this function to the load
			// transaction's set. Outside a load, the current settings are reapplied at once, which
			// rebuilds the function.
			if (IsRebuildNeeded())
			{
				HashSet<BaseDataOnDemandImpl> requiringSync;
				if (TransactionContext.TryGetInfo(DataManager.LoadTransactionMarker, "OnDemandsRequiringRebuild", out requiringSync))
				{
					requiringSync.Add(this);
				}
				else
				{
					SetSettings(Settings, FunctionDefinition.AllowCaching);
				}
			}
		}

		#region PropertyNames

		/// <summary>
		///		Public property names for a BaseDataOnDemandImpl.
		/// </summary>
		public abstract class PropertyNames : DataFunctionImpl.PropertyNames
		{
			/// <summary>
			///		Prevents a default instance of the <see cref="PropertyNames"/> class from being created.
			/// </summary>
			protected PropertyNames()
			{
			}
		}

		/// <summary>
		///		Private property names.
		///		Used by the data source.
		/// </summary>
		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			public static readonly PropertyName InputReferences = CreatePropertyName("InputReferences");

			public static readonly PropertyName Metadata = CreatePropertyName("Metadata");

			/// <summary>
			///		Prevents a default instance of the <see cref="PrivatePropertyNames"/> class from being created.
			/// </summary>
			protected PrivatePropertyNames()
			{
			}
		}

		#endregion

		#region DataHistoryParameterVisitor

		/// <summary>
		///		Implements the visitation of an ondemand parameter.
		/// </summary>
		protected class DataHistoryParameterVisitor : IDataOnDemandParameterVisitor
		{
			private readonly DataOnDemandMetadata metaData;
			private readonly DataHistoryBuilder historyBuilder;
			private readonly DataHistoryParameterValueVisitor valueVisitor;

			/// <summary>
			///		Initializes a new instance of the <see cref="DataHistoryParameterVisitor"/> class.
			/// </summary>
			/// <param name="metaData">Meta data.</param>
			/// <param name="entry">The entry to which the parameter will contribute sub entries.</param>
			public DataHistoryParameterVisitor(DataOnDemandMetadata metaData, DataHistoryBuilder entry)
			{
				this.metaData = metaData;
				this.historyBuilder = entry;
				this.valueVisitor = new DataHistoryParameterValueVisitor();
			}

			/// <summary>
			///		Gets or sets the parameter value.
			/// </summary>
			/// <value>Value.</value>
			public DataOnDemandParameterValue Value
			{
				get;
				set;
			}

			#region IDataOnDemandParameterVisitor Members

			/// <summary>
			///		Visitor pattern visiting the proper method in the visiting client.
			/// </summary>
			/// <param name="parameter">Parameter to visit.</param>
			public void Visit(DataOnDemandNamedParameter parameter)
			{
				// FindNamedParameter and FindProcedureParameter are assumed to succeed, so each
				// parameter must exist in the metadata that was passed in.
				var np = metaData.FindNamedParameter(parameter.ParameterName);
				var name = Localization.Format(Resources.DataTableHistory_OnDemandNamedParameter, np.ParameterName);

				valueVisitor.Entry = historyBuilder.AddDetailGroup(name);
				Value.Accept(valueVisitor);
			}

			/// <summary>
			///		Visitor pattern visiting the proper method in the visiting client.
			/// </summary>
			/// <param name="parameter">Parameter to visit.</param>
			public void Visit(DataOnDemandProcedureParameter parameter)
			{
				var pp = metaData.FindProcedureParameter(parameter.ProcedureId, parameter.ParameterName);
				var name = Localization.Format(Resources.DataTableHistory_OnDemandProcedureParameter, pp.ProcedureName, pp.ParameterName);

				valueVisitor.Entry = historyBuilder.AddDetailGroup(name);
				Value.Accept(valueVisitor);
			}

			/// <summary>
			///		Visitor pattern visiting the proper method in the visiting client.
			/// </summary>
			/// <param name="parameter">Parameter to visit.</param>
			public void Visit(DataOnDemandFilterParameter parameter)
			{
				// The column filter entry uses the column name from the metadata, so the
				// parameter's ColumnId must be present there.
				var fp = metaData.FindFilterParameter(parameter.ColumnId);

				valueVisitor.Entry = historyBuilder.AddDetail(Resources.DataTableHistory_OnDemandColumnFilter, fp.ColumnName);
				Value.Accept(valueVisitor);
			}

			#endregion
		}

		#endregion
		#region DataHistoryParameterValueVisitor

		/// <summary>
		///		Implements the visitation of an ondemand parameter value visitation.
		/// </summary>
		private class DataHistoryParameterValueVisitor : IDataOnDemandParameterValueVisitor
		{
			/// <summary>
			///		Gets or sets the history entry to use.
			/// </summary>
			public DataHistoryBuilder Entry
			{
				get;
				set;
			}

			#region IDataOnDemandParameterValueVisitor Members

			/// <summary>
			///		Visitor pattern visiting the proper method in the visited client.
			/// </summary>
			/// <param name="value">Value to visit.</param>
			public void Visit(DataOnDemandParameterExpressionValue value)
			{
				Entry.AddDetail(Resources.DataTableHistory_OnDemandParameterExpression, value.Expression);
				this.GenerateLimitationEntries(value);
			}

			/// <summary>
			///		Visitor pattern visiting the proper method in the visited client.
			/// </summary>
			/// <param name="value">Value to visit.</param>
			public void Visit(DataOnDemandParameterPropertyValue value)
			{
				switch (value.PropertyClass)
				{
					case DataPropertyClass.Analysis:
						Entry.AddDetail(Resources.DataTableHistory_DocumentPropertyHeader, value.PropertyName);
						break;
					case DataPropertyClass.Table:
						Entry.AddDetail(Resources.DataTableHistory_DataTablePropertyHeader, Localization.Format(Resources.DataTableHistory_TableProperty, value.PropertyName, value.TableName));
						break;
					case DataPropertyClass.Column:
						Entry.AddDetail(Resources.DataTableHistory_ColumnPropertyHeader, Localization.Format(Resources.DataTableHistory_ColumnProperty, value.PropertyName, value.ColumnName, value.TableName));
						break;
					default:
						throw new EnumNotImplementedException<DataPropertyClass>(value.PropertyClass);
				}
			}

			/// <summary>
			///		Visitor pattern visiting the proper method in the visited client.
			/// </summary>
			/// <param name="value">Value to visit.</param>
			public void Visit(DataOnDemandParameterValueRange value)
			{
				DataOnDemandParameterExpressionValue exp;

				QualifiedName qualifiedName;
				// A range taken from a column is shown by its qualified column name, together with
				// its limitations. Otherwise each non-null bound is written as its own Min or Max
				// group.
				if (value.TryGetRangeFromExpressionValue(out exp) && exp.TryGetQualifiedColumnName(out qualifiedName))
				{
					Entry.AddDetail(Resources.DataTableHistory_OnDemandRangeFromColumn, qualifiedName.PrettyPrint());
					this.GenerateLimitationEntries(exp);
				}
				else
				{
					// The parent entry is captured first, so both bound groups are siblings;
					// without it, Max would nest under Min. Entry is left pointing at the last
					// group afterwards.
					var currentEntry = Entry;

					if (value.LowerBound != null)
					{
						Entry = currentEntry.AddDetailGroup(Resources.DataTableHistory_OnDemandRangeMin);
						value.LowerBound.Accept(this);
					}

					if (value.UpperBound != null)
					{
						Entry = currentEntry.AddDetailGroup(Resources.DataTableHistory_OnDemandRangeMax);
						value.UpperBound.Accept(this);
					}
				}
			}

			private void GenerateLimitationEntries(DataOnDemandParameterExpressionValue value)
			{
				Entry.AddDetail(Resources.DataTableHistory_OnDemandParameterLimitedByActiveFiltering, value.IncludeActiveFiltering ? Resources.Yes : Resources.No);
				Entry.AddDetail(Resources.DataTableHistory_OnDemandParameterLimitedBySelections, new ImmutableList<string>(value.SelectionNames));
				// A row count limit of zero or less means no limit, so no entry is written for it.
				if (value.RowCountLimit > 0)
				{
					Entry.AddDetail(Resources.DataTableHistory_OnDemandParameterRowCountLimit, Localization.Format("{0}", value.RowCountLimit));
				}
			}

			#endregion
		}

		#endregion
    }
}
