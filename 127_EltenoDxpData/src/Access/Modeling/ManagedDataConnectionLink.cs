/*
 * Keeps a document-side copy of a data connection's modelling (table selection, adapter schema,
 * user relations, virtual join views, custom queries) and its cache, streaming and performance
 * settings as undoable properties, converting to and from the plain DataConnectionLink value. A
 * runtime property derives an extended adapter schema by adding custom queries as tables and user
 * relations as joins, and recomputes it when the schema, relations or custom queries change.
 * SynchronizeModelling replaces the stored modelling, remaps join view ids for dependent producers
 * and, when asked, refreshes tables and auto-adds new ones while yielding prompts lazily. Mashup
 * queries are rewritten against the extended schema's relations before going to the data source
 * link.
 */
namespace Elteno.Dxp.Data.Access.Modeling {
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;
	using System.Runtime.Serialization;
	using System.Security.Permissions;
	using Elteno.Dxp.Data.Access.Adapters;
	using Elteno.Dxp.Data.Access.AddData;
	using Elteno.Dxp.Data.Access.Loader;
	using Elteno.Dxp.Data.Properties;
	using Elteno.Dxp.Data.Access.QueryExecution;
	using Elteno.Dxp.Data.Cxx;
	using Elteno.Dxp.Data.Import;
	using Elteno.Dxp.Framework.ApplicationModel;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Framework.ImmutableCollections;
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;
	using Elteno.Dxp.Data.Access.Query;

	/// <summary>
	/// Instances may be serialized but not persisted: both the deserialization constructor and
	/// GetObjectData throw when the context is a persistence one.
	/// </summary>
	[Serializable]
	[NotPersisted]
	sealed class ManagedDataConnectionLink : DocumentNode {
		readonly UndoableProperty<TableIdentityCollection> tableSelection;
		private readonly UndoableProperty<SerializableAdapterDataSchema> adapterDataSchema;
		private readonly UndoableProperty<CacheSettingsForDataAccessSource> cacheSettings;
		private readonly UndoableProperty<StreamingDataSettings> streamingSettings;
		private readonly UndoableProperty<PerformanceSettings> performanceSettings;
		private readonly UndoableProperty<ImmutableList<DataAccessRelation>> userDefinedRelations;
		private readonly UndoableProperty<ImmutableList<VirtualJoinView>> virtualJoinViews;
		private readonly UndoableProperty<ImmutableList<SerializableDataTableSchema>> customQueries;
		private readonly RuntimeProperty<AdapterDataSchema> extendedAdapterDataSchema;
		private readonly ManagedDataAccessDataSource managedDataSource;

		public ManagedDataConnectionLink(
			SerializationInfo info,
			StreamingContext context) : base(info, context) {
			// Runs before any property is read, so a persistence stream is rejected without
			// partially restoring the node.
			if (context.IsPersistenceSerialization()) {
				throw new InvalidOperationException("A data connection was unexpectedly deserialized for persistence");
			}

			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.DataSource, out managedDataSource);
			DeserializeProperty(info, context, PrivatePropertyNames.TableSelection, out tableSelection);
			DeserializeProperty(info, context, PrivatePropertyNames.CacheSettings, out cacheSettings);
			DeserializeProperty(info, context, PrivatePropertyNames.StreamingSettings, out streamingSettings);
			DeserializeProperty(info, context, PrivatePropertyNames.PerformanceSettings, out performanceSettings);
			DeserializeProperty(info, context, PrivatePropertyNames.UserDefinedRelations, out userDefinedRelations);
			DeserializeProperty(info, context, PrivatePropertyNames.AdapterDataSchema, out adapterDataSchema);
			DeserializeProperty(info, context, PrivatePropertyNames.VirtualJoinViews, out virtualJoinViews);
			DeserializeProperty(info, context, PrivatePropertyNames.CustomQueries, out customQueries);
			// The extended schema is not serialized; it is set up again as a runtime property and
			// derived from the restored properties.
			InitRuntimeProperties(out extendedAdapterDataSchema);
		}

		/// <summary>
		/// Convenience overload that passes null for all three settings, which the main constructor
		/// replaces with new default settings objects.
		/// </summary>
		public ManagedDataConnectionLink(DataAccessDataSource dataSource,
			ReadOnlyCollection<TableIdentity> tableSelection,
			AdapterDataSchema adapterDataSchema,
			ImmutableList<DataAccessRelation> userDefinedRelations,
			ImmutableList<VirtualJoinView> virtualJoinViews,
			ImmutableList<DataTableSchema> customQueries)
			: this(dataSource, tableSelection, adapterDataSchema, userDefinedRelations, virtualJoinViews, customQueries, null, null, null) {
		}

		/// <summary>
		/// Wraps the plain table selection in a TableIdentityCollection tagged with the data source
		/// link's type id, then defers to the main constructor.
		/// </summary>
		public ManagedDataConnectionLink(DataAccessDataSource dataSource,
			ReadOnlyCollection<TableIdentity> tableSelection,
			AdapterDataSchema adapterDataSchema,
			ImmutableList<DataAccessRelation> userDefinedRelations,
			ImmutableList<VirtualJoinView> virtualJoinViews,
			ImmutableList<DataTableSchema> customQueries,
			CacheSettingsForDataAccessSource cacheSettings,
			StreamingDataSettings streamingSettings,
			PerformanceSettings performanceSettings)
			: this(
			dataSource,
			new TableIdentityCollection(tableSelection, dataSource.DataSourceLink.TypeId),
			adapterDataSchema,
			userDefinedRelations,
			virtualJoinViews,
			customQueries,
			cacheSettings,
			streamingSettings,
			performanceSettings) {
		}

		/// <summary>
		/// Copies every modelling part and all three settings objects out of an existing link, so
		/// CreateDataConnectionLink on the result rebuilds an equivalent link.
		/// </summary>
		public ManagedDataConnectionLink(DataConnectionLink dataConnectionLink)
			: this(dataConnectionLink.DataSource,
			dataConnectionLink.Modelling.TableSelection,
			dataConnectionLink.Modelling.AdapterDataSchema,
			dataConnectionLink.Modelling.UserDefinedRelations,
			dataConnectionLink.Modelling.VirtualJoinViews,
			dataConnectionLink.Modelling.CustomQueries,
			dataConnectionLink.CacheSettings,
			dataConnectionLink.StreamingSettings,
			dataConnectionLink.PerformanceSettings) {
		}

		/// <summary>
		/// Main constructor; customQueries must not be null because it is enumerated, while null
		/// settings fall back to new defaults.
		/// </summary>
		public ManagedDataConnectionLink(DataAccessDataSource dataSource,
			TableIdentityCollection tableSelection,
			AdapterDataSchema adapterDataSchema,
			ImmutableList<DataAccessRelation> userDefinedRelations,
			ImmutableList<VirtualJoinView> virtualJoinViews,
			ImmutableList<DataTableSchema> customQueries,
			CacheSettingsForDataAccessSource cacheSettings,
			StreamingDataSettings streamingSettings,
			PerformanceSettings performanceSettings) {
			// The node keeps its own ManagedDataAccessDataSource built from the source's
			// description, library item and link rather than holding the given source object.
			ManagedDataAccessDataSource mds =
				new ManagedDataAccessDataSource(dataSource.Description, dataSource.LibraryItem, dataSource.DataSourceLink);
			CreateReadOnlyProperty(PrivatePropertyNames.DataSource, mds, out managedDataSource);
			CreateProperty(PrivatePropertyNames.TableSelection, out this.tableSelection, tableSelection);
			// The schema is stored with the data source link's type id; the AdapterDataSchema
			// setter wraps values the same way.
			CreateProperty(PrivatePropertyNames.AdapterDataSchema, out this.adapterDataSchema,
				new SerializableAdapterDataSchema(adapterDataSchema, dataSource.DataSourceLink.TypeId));
			CreateProperty(PrivatePropertyNames.UserDefinedRelations, out this.userDefinedRelations, userDefinedRelations);
			CreateProperty(PrivatePropertyNames.VirtualJoinViews, out this.virtualJoinViews, virtualJoinViews);
			
			CreateProperty(PrivatePropertyNames.CacheSettings, out this.cacheSettings, cacheSettings ?? new CacheSettingsForDataAccessSource());
			CreateProperty(PrivatePropertyNames.StreamingSettings, out this.streamingSettings, streamingSettings ?? new StreamingDataSettings());
			CreateProperty(PrivatePropertyNames.PerformanceSettings, out this.performanceSettings, performanceSettings ?? new PerformanceSettings());
			// Custom queries are stored in serializable form; CreateDataConnectionModelling
			// unwraps them again through DataTableSchema.
			ImmutableListBuilder<SerializableDataTableSchema> builder = new ImmutableListBuilder<SerializableDataTableSchema>();
			foreach (DataTableSchema schema in customQueries) {
				builder.Add(new SerializableDataTableSchema(schema));
			}
			CreateProperty(PrivatePropertyNames.CustomQueries, out this.customQueries, builder.Build());
			// Must come after the stored properties exist, since the runtime property's computer
			// and trigger read them.
			InitRuntimeProperties(out extendedAdapterDataSchema);
		}

		public ManagedDataAccessDataSource ManagedDataSource {
			get {
				return managedDataSource;
			}
		}

		public ImmutableList<VirtualJoinView> VirtualJoinViews {
			get {
				return virtualJoinViews.Value;
			}
			private set {
				virtualJoinViews.Value = value;
			}
		}

		/// <summary>
		/// The DataSchema part of the derived extended adapter schema, so it includes custom query
		/// tables and the user relations that could be resolved.
		/// </summary>
		public DataSchema ExtendedDataSchema {
			get {
				return ExtendedAdapterDataSchema.DataSchema;
			}
		}

		public AdapterDataSchema ExtendedAdapterDataSchema {
			get {
				return extendedAdapterDataSchema.Value;
			}
		}

		public ImmutableList<SerializableDataTableSchema> CustomQueries {
			get {
				return customQueries.Value;
			}
			set {
				customQueries.Value = value;
			}
		}

		public PerformanceSettings PerformanceSettings {
			get {
				return performanceSettings.Value;
			}
			// A null value is stored as a new default settings object, matching the constructor's
			// handling of null.
			set {
				performanceSettings.Value = value ?? new PerformanceSettings();
			}
		}

		TableIdentityCollection TableSelection {
			get {
				return tableSelection.Value;
			}
			set {
				tableSelection.Value = value;
			}
		}

		ImmutableList<DataAccessRelation> UserDefinedRelations {
			get {
				return userDefinedRelations.Value;
			}
			set {
				userDefinedRelations.Value = value;
			}
		}

		AdapterDataSchema AdapterDataSchema {
			get {
				return adapterDataSchema.Value.AdapterDataSchema;
			}
			// Wraps the value with the current data source link's type id, so ManagedDataSource
			// must already be assigned; the constructors do this before any setter can run.
			set {
				adapterDataSchema.Value = new SerializableAdapterDataSchema(value, ManagedDataSource.DataSourceLink.TypeId);
			}
		}

		CacheSettingsForDataAccessSource CacheSettings {
			get {
				return cacheSettings.Value;
			}
			set {
				cacheSettings.Value = value ?? new CacheSettingsForDataAccessSource();
			}
		}

		StreamingDataSettings StreamingSettings {
			get {
				return streamingSettings.Value;
			}
			set {
				streamingSettings.Value = value ?? new StreamingDataSettings();
			}
		}

		/// <summary>
		/// Combines the data source's own trigger with a property trigger on most stored modelling
		/// properties and settings, so consumers hear about either kind of change through one
		/// trigger.
		/// </summary>
		public static Trigger CreateDataConnectionLinkTrigger(DocumentNode node) {
			Trigger dataSourceTrigger = ((ManagedDataConnectionLink)node).ManagedDataSource.CreateDataSourceTrigger();
			Trigger schemaTrigger = Trigger.CreatePropertyTrigger(node, new[] { PrivatePropertyNames.TableSelection, PrivatePropertyNames.UserDefinedRelations, PrivatePropertyNames.AdapterDataSchema, PrivatePropertyNames.CustomQueries, PrivatePropertyNames.VirtualJoinViews, PrivatePropertyNames.CacheSettings, PrivatePropertyNames.PerformanceSettings });
			return Trigger.CreateCompositeTrigger(dataSourceTrigger, schemaTrigger);
		}

		/// <summary>
		/// Works on a mutable copy and returns an immutable result; the input schema object is not
		/// changed.
		/// </summary>
		public static DataSchema BuildExtendedDataSchema(DataSchema schema,
			IEnumerable<DataAccessRelation> userDefinedRelations,
			IEnumerable<DataTableSchema> customQueries) {
			var mutableSchema = schema.AsMutable();
			ExtendDataSchema(mutableSchema, userDefinedRelations, customQueries);
			return mutableSchema.AsImmutable();
		}

		static AdapterDataSchema BuildExtendedAdapterDataSchema(AdapterDataSchema schema,
			IEnumerable<DataAccessRelation> userDefinedRelations,
			IEnumerable<DataTableSchema> customQueries) {
			var mutableSchema = schema.AsMutable();
			ExtendDataSchema(mutableSchema.DataSchema, userDefinedRelations, customQueries);
			return mutableSchema.AsImmutable();
		}

		/// <summary>
		/// Custom queries are added as tables first so that user relations can name them as left or
		/// right table.
		/// </summary>
		static void ExtendDataSchema(MutableDataSchema mutableDataSchema,
			IEnumerable<DataAccessRelation> userDefinedRelations,
			IEnumerable<DataTableSchema> customQueries) {
			foreach (DataTableSchema cq in customQueries) {
				mutableDataSchema.Tables.Add(cq.AsMutable());
			}

			// A relation whose left or right table is not found is skipped silently;
			// SingleOrDefault throws if two tables share the name.
			foreach (DataAccessRelation rr in userDefinedRelations) {
				MutableDataTableSchema leftTable = mutableDataSchema.Tables.SingleOrDefault(t => t.Name == rr.LeftTableName);
				MutableDataTableSchema rightTable = mutableDataSchema.Tables.SingleOrDefault(t => t.Name == rr.RightTableName);
				if (leftTable != null && rightTable != null) {
					MutableDataRelationSchema newRelation = mutableDataSchema.AddRelation(rr.RelationName, rr.JoinType,
						leftTable, rightTable);
					// Columns are paired one coupling at a time. For a relation with couplings
					// (A.id, B.id) and (A.code, B.missing), the first pair is added, the second
					// lookup fails, and the whole relation is removed again, so a relation is kept
					// only when every coupling resolves.
					foreach (DataAccessRelationCoupling rc in rr.RelationCouplings) {
						MutableDataColumnSchema leftColumn = leftTable.Columns.SingleOrDefault(c => c.Name == rc.LeftColumn);
						MutableDataColumnSchema rightColumn = rightTable.Columns.SingleOrDefault(c => c.Name == rc.RightColumn);
						if (leftColumn == null || rightColumn == null) {
							mutableDataSchema.Relations.Remove(newRelation);
							break;
						}
						newRelation.AddColumnPair(leftColumn, rightColumn);
					}
				}
			}
		}
		/// <summary>
		/// Shared computer and dependency declarer for the ExtendedDataSchema runtime property;
		/// both hold no state and get the node as their argument.
		/// </summary>
		static readonly StatelessPropertyComputer<AdapterDataSchema> ExtendedAdapterSchemaComputer = new StatelessPropertyComputer<AdapterDataSchema>(ComputeExtendedAdapterSchema);
		static readonly StatelessDependencyDeclarer ExtendedAdapterDataSchemaTriggerDeclarer = new StatelessDependencyDeclarer(CreateExtendedAdapterSchemaTrigger);

		private static AdapterDataSchema ComputeExtendedAdapterSchema(DocumentNode node) {
			ManagedDataConnectionLink c = (ManagedDataConnectionLink)node;
			// Custom queries are unwrapped to DataTableSchema before extension, and the stored
			// adapter schema is copied, not modified.
			return BuildExtendedAdapterDataSchema(c.AdapterDataSchema, c.UserDefinedRelations, c.CustomQueries.Select(cq => cq.DataTableSchema));
		}

		/// <summary>
		/// Lists exactly the three inputs ComputeExtendedAdapterSchema reads, so the derived schema
		/// is recomputed when any of them changes.
		/// </summary>
		private static Trigger CreateExtendedAdapterSchemaTrigger(DocumentNode node) {
			return Trigger.CreatePropertyTrigger((ManagedDataConnectionLink)node,
				PrivatePropertyNames.AdapterDataSchema, PrivatePropertyNames.UserDefinedRelations,
				PrivatePropertyNames.CustomQueries);
		}

		/// <summary>
		/// Builds a new data source from the managed one and pairs it with the current modelling
		/// and settings; it is the reverse of the DataConnectionLink constructor.
		/// </summary>
		public DataConnectionLink CreateDataConnectionLink() {
			return new DataConnectionLink(ManagedDataSource.CreateDataSource(), CreateDataConnectionModelling(), CacheSettings, StreamingSettings, this.PerformanceSettings);
		}

		public DataConnectionModelling CreateDataConnectionModelling() {
			ImmutableListBuilder<DataTableSchema> builder = new ImmutableListBuilder<DataTableSchema>();
			foreach (SerializableDataTableSchema schema in CustomQueries) {
				builder.Add(schema.DataTableSchema);
			}
			return new DataConnectionModelling(TableSelection, this.AdapterDataSchema, UserDefinedRelations, VirtualJoinViews, builder.Build());
		}

		/// <summary>
		/// Returns a schema holding one table: the view's schema created over the extended schema
		/// (so custom queries and user relations are visible to it), combined with the stored
		/// adapter schema info.
		/// </summary>
		public AdapterDataSchema GetVisibleSchema(VirtualJoinView vjv) {
			var mutableSchema = new MutableDataSchema {
				Tables = { vjv.CreateSchema(ExtendedDataSchema, true, true).AsMutable() }
			}.AsImmutable();
			return new AdapterDataSchema(mutableSchema, AdapterDataSchema.AdapterSchemaInfo);
		}

		public void UpdateVirtualJoinViews(TableIdentityCollection tableSelection,
			AdapterDataSchema adapterDataSchema,
			ImmutableList<DataAccessRelation> userDefinedRelations,
			ImmutableList<VirtualJoinView> virtualJoinViews,
			ImmutableList<DataTableSchema> customQueries) {
			// All five assignments happen in one transaction so dependents do not see, for
			// example, new views with old relations; a null adapterDataSchema keeps the current
			// one.
			Transactions.ExecuteTransaction(() => {
				TableSelection = tableSelection;
				if (adapterDataSchema != null) {
					AdapterDataSchema = adapterDataSchema;
				}
				UserDefinedRelations = userDefinedRelations;
				VirtualJoinViews = virtualJoinViews;
				// customQueries must not be null, as it is projected directly into serializable
				// schemas.
				CustomQueries = new ImmutableList<SerializableDataTableSchema>(customQueries.Select(c => new SerializableDataTableSchema(c)));
			});
		}

		/// <summary>
		/// The data source and the three settings are updated right away, while the returned
		/// modelling sync is lazy and does nothing until the caller enumerates it.
		/// </summary>
		public IEnumerable<PromptRequest> SynchronizeWithConnectionLink(ManagedDataConnection dataConnection, DataConnectionLink dataConnectionLink, DataConnectionSyncOptions syncOptions, List<Action> actionsToPerformBeforeLoadingOnDemand) {
			ManagedDataSource.SynchronizeWithDataSource(dataConnectionLink.DataSource);

			CacheSettings = dataConnectionLink.CacheSettings;
			StreamingSettings = dataConnectionLink.StreamingSettings;
			this.PerformanceSettings = dataConnectionLink.PerformanceSettings;

			return SynchronizeModelling(dataConnection, dataConnectionLink.Modelling, syncOptions, actionsToPerformBeforeLoadingOnDemand);
		}

		/// <summary>
		/// An iterator method: none of its body, including the property assignments, runs until the
		/// result is enumerated, and the caller must drain it for the transaction below to be
		/// flagged for commit.
		/// </summary>
		public IEnumerable<PromptRequest> SynchronizeModelling(ManagedDataConnection dataConnection, DataConnectionModelling modelling, DataConnectionSyncOptions syncOptions, List<Action> actionsToPerformBeforeLoadingOnDemand = null) {
			actionsToPerformBeforeLoadingOnDemand = actionsToPerformBeforeLoadingOnDemand ?? new List<Action>();
			Dictionary<VirtualJoinView, VirtualJoinView> matchedJoinViews;
			List<VirtualJoinView> removedJoinViews;
			List<VirtualJoinView> addedJoinViews;
			// Pairs current views with incoming ones; views found only on the current side are
			// reported as removed, and those found only on the incoming side as added.
			VirtualJoinView.Match(VirtualJoinViews, modelling.VirtualJoinViews, out matchedJoinViews,
				out removedJoinViews, out addedJoinViews);

			// The map sends removed view ids to Guid.Empty and matched views whose id changed to
			// the new id. With current views A (id1) and B (id2) and incoming B' (id3) matched to
			// B, the map is {id1: Empty, id2: id3}; matched views with an unchanged id are not
			// listed.
			var idMap = removedJoinViews.ToDictionary(v => v.Id, v => Guid.Empty);
			foreach (var match in matchedJoinViews) {
				VirtualJoinView currentVjv = match.Key;
				VirtualJoinView newVjv = match.Value;
				if (currentVjv.Id != newVjv.Id) {
					idMap.Add(currentVjv.Id, newVjv.Id);
				}
			}

			// Collected before the modelling is replaced, so the refresh below covers the tables
			// that depended on the connection beforehand.
			List<DataTable> tablesUsingThisDataSource = dataConnection.GetDataTablesDependingOnThisConnection();

			TableSelection = modelling.TableSelection;
			AdapterDataSchema = modelling.AdapterDataSchema;
			UserDefinedRelations = modelling.UserDefinedRelations;
			VirtualJoinViews = modelling.VirtualJoinViews;
			var cqBuilder = new ImmutableListBuilder<SerializableDataTableSchema>();
			foreach (DataTableSchema schema in modelling.CustomQueries) {
				cqBuilder.Add(new SerializableDataTableSchema(schema));
			}
			CustomQueries = cqBuilder.Build();

			// Producer updates, refreshes and table additions share one internal transaction,
			// committed only if the flag below is reached.
			var dataManager = Context.GetAncestor<DataManager>();
			using (TransactionHandle transactionHandle = BeginInternalTransaction()) {
				var dependentProducers = dataManager.Tables.UpdateConnectionDependentProducers(dataConnection, idMap, syncOptions.RefreshData, actionsToPerformBeforeLoadingOnDemand);
				if (syncOptions.RefreshData) {
					// Queued actions run before loading; the list is then cleared, so a caller
					// reusing the same list does not run them again.
					foreach (Action action in actionsToPerformBeforeLoadingOnDemand) {
						action.Invoke();
					}
					actionsToPerformBeforeLoadingOnDemand.Clear();

					var loadSettings = new DataLoadSettings(false, false, this, false, new HashSet<Guid>());
					// A producer is refreshed only if the connection update reported it as
					// dependent and its owning table's producer says it can be refreshed.
					IEnumerable<PromptRequest> requests = dataManager.Tables.RefreshProducersYield(tablesUsingThisDataSource, reportColumnsChangedResultToNotificationService: false,
						isLeafAffected: producer => dependentProducers.Contains(producer)
							&& producer.Context.GetAncestor<DataTable>().Producer.CanProducerBeRefreshed(producer), loadSettings:loadSettings);
					foreach (PromptRequest e in requests) {
						yield return e;
					}

					// Tables are added automatically only for incoming views whose ids appear in
					// AutoAddTables, and only when RefreshData is set, because this code sits
					// inside that branch.
					if (syncOptions.AutoAddTables.Any()) {
						DataSchema extendedSchema = modelling.BuildExtendedSchema();
						
						foreach (VirtualJoinView vjv in modelling.VirtualJoinViews.Where(vjv => syncOptions.AutoAddTables.Contains(vjv.Id))) {
							// A unique name derived from the view name keeps an added table from
							// clashing with an existing one.
							string tableName = dataManager.Tables.CreateUniqueName(vjv.Name);
							var subtask = new Subtask(Localization.Format(Resources.AddingDataTable, tableName));
							using (ProgressService.CurrentProgress.BeginSubtask(subtask)) {
								DataTableSchema schema = vjv.CreateSchema(extendedSchema, true, true);
								DataColumnProducer producer = vjv.CreateDefaultProducer(dataConnection, DataDestination.AddData);
								
								
								Guid promptCollactionId = producer.PromptCollectionId;
								// The reuse choice is stored under the producer's prompt
								// collection id before prompts are gathered for that same id.
								dataConnection.SaveReuseSettingsWithoutPrompting(promptCollactionId, syncOptions.ReuseSettingsWithoutPrompting);
								IEnumerable<PromptRequest> reqs = dataConnection.GetAllPromptRequests(loadSettings, promptCollactionId, vjv.Name, schema, null, vjv.NamedParameterValues);
								
								foreach (PromptRequest req in reqs) {
									// Each prompt is handed to the consumer first and validated
									// only when enumeration resumes, so the consumer can answer it
									// in between; a failed validation throws out of the iterator
									// before the table is added.
									yield return req;
									req.ValidateAndThrowExceptionIfNecessary();
								}
								dataManager.Tables.Add(tableName, producer, syncOptions.AutoCreateFilters, includeInAxisControls: true);
							}
						}
					}

				}
				// Reached only when enumeration finishes without an exception; if the iterator is
				// disposed early, the handle is disposed without this flag.
				transactionHandle.FlagForCommit();
			}
		}

		public DataAdapterMethodResult<DataAdapterQueryResultContent> ExecuteMashupQuery(SqlQuery query, DataTableSchema schema, DataAdapterExecutionContext executionContext, AdapterCredentials transientCredentials, IDictionary<string, string> logContext, PartialTableCallback partialTableCallback, System.Threading.CancellationToken? cancellationToken)
		{
			// The query is rewritten using the extended schema's relations, so joins to
			// user-defined relations and custom query tables can be resolved.
			query = VirtualJoinViewQueryTransformer.AnalyzeAndTransform(query, schema, ExtendedDataSchema.Relations);
			CacheSettingsForDataAccessSource cacheSettings = CacheSettings;
			// For adapters that support continuous queries, the stored cache settings are replaced
			// by a settings object built from fixed arguments and a new update schedule; other
			// adapters use the node's own settings.
			if (ManagedDataSource.DataSourceLink.DataAdapter.Capabilities.SupportsContinuousQueries) {
				cacheSettings = new CacheSettingsForDataAccessSource(false, true, new UpdateScheduleForDataAccessSource());
			}
			return ManagedDataSource.DataSourceLink.ExecuteQuery(query, ExtendedAdapterDataSchema, cacheSettings, executionContext, transientCredentials, logContext, partialTableCallback, cancellationToken);
		}

		public StreamingQueryHandle ExecuteMashupStreamingQuery(SqlQuery query, DataTableSchema schema, DataAdapterExecutionContext executionContext, AdapterCredentials transientCredentials, IDictionary<string, string> logContext, bool triggeredByUser, StreamingQueryCallback resultCallback, System.Threading.CancellationToken? cancellationToken)
		{
			// Same rewrite as the non-streaming path, but the node's streaming settings are passed
			// instead of cache settings.
			query = VirtualJoinViewQueryTransformer.AnalyzeAndTransform(query, schema, ExtendedDataSchema.Relations);
			return ManagedDataSource.DataSourceLink.ExecuteStreamingQuery(query, ExtendedAdapterDataSchema,  StreamingSettings, executionContext, transientCredentials, logContext, resultCallback, cancellationToken, triggeredByUser);
		}

		[SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1809")]
		protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
			// The base data is written first; the persistence check then throws, so nothing of
			// this node's own state is written for persistence.
			base.GetObjectData(info, context);
			if (context.IsPersistenceSerialization()) {
				throw new InvalidOperationException("A managed data connection should not be persisted.");
			}

			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.DataSource, managedDataSource);
			SerializeProperty(info, context, tableSelection);
			SerializeProperty(info, context, userDefinedRelations);
			SerializeProperty(info, context, adapterDataSchema);
			SerializeProperty(info, context, virtualJoinViews);
			SerializeProperty(info, context, cacheSettings);
			SerializeProperty(info, context, streamingSettings);
			SerializeProperty(info, context, performanceSettings);
			SerializeProperty(info, context, customQueries);
		}

		/// <summary>
		/// Hides the base PropertyNames so this node's names sit beside the inherited ones; each
		/// name comes from nameof and so matches the property it identifies.
		/// </summary>
		new abstract class PrivatePropertyNames : DocumentNode.PropertyNames {
			public static readonly PropertyName TableSelection =
			DocumentNode.PropertyNames.CreatePropertyName(nameof(TableSelection));
			public static readonly PropertyName CacheSettings =
			DocumentNode.PropertyNames.CreatePropertyName(nameof(CacheSettings));
			public static readonly PropertyName StreamingSettings =
			DocumentNode.PropertyNames.CreatePropertyName(nameof(StreamingSettings));
			public static readonly PropertyName UserDefinedRelations =
			DocumentNode.PropertyNames.CreatePropertyName(nameof(UserDefinedRelations));
			public static readonly PropertyName AdapterDataSchema =
			DocumentNode.PropertyNames.CreatePropertyName(nameof(AdapterDataSchema));
			public static readonly PropertyName DataSource =
			DocumentNode.PropertyNames.CreatePropertyName(nameof(DataSource));
			public static readonly PropertyName VirtualJoinViews =
			DocumentNode.PropertyNames.CreatePropertyName(nameof(VirtualJoinViews));
			/// <summary>
			/// Names the runtime property only; it is never serialized or deserialized.
			/// </summary>
			public static readonly PropertyName ExtendedDataSchema =
			DocumentNode.PropertyNames.CreatePropertyName(nameof(ExtendedDataSchema));
			public static readonly PropertyName CustomQueries =
			DocumentNode.PropertyNames.CreatePropertyName(nameof(CustomQueries));
			public static readonly PropertyName PerformanceSettings =
			DocumentNode.PropertyNames.CreatePropertyName(nameof(PerformanceSettings));
		}

		/// <summary>
		/// Registers the derived schema property with its shared trigger declarer and computer, and
		/// is called by both constructors that set fields.
		/// </summary>
		private void InitRuntimeProperties(out RuntimeProperty<AdapterDataSchema> schemaWithUserRelations) {
			CreateRuntimeProperty(
				PrivatePropertyNames.ExtendedDataSchema,
				out schemaWithUserRelations,
				ExtendedAdapterDataSchemaTriggerDeclarer,
				ExtendedAdapterSchemaComputer);
		}
	}
}
