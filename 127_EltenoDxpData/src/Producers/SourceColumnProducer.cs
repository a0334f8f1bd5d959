/*
 * Loads table columns from a data source through a DataFlow and keeps that flow, its
 * transformations, a producer key and a caching behavior as undoable document properties. A
 * runtime property asks the DataPool for this producer's data reference, and the columns, view
 * result and result properties are all read from that reference. Because the reference is
 * recomputed when DataFlow or ProducerKey changes, the refresh and load paths assign a fresh GUID
 * key and then enumerate the pool's LoadData, yielding prompt requests to the caller. The caching
 * behavior decides what is saved with the document and whether a refresh may keep cached data when
 * the import fails. Serialization writes every property and fills defaults for fields that older
 * persisted versions lack.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using log4net;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataOperations;
using Elteno.Dxp.Data.DataOverview;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Data.OnDemand;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Producers {
	/// <summary>
	/// Data producer for loading data from data sources.
	/// </summary>
	[Serializable]
	[PersistenceVersion(30, 0)]
	[PersistenceCompatibilityFieldAdded(25, 0, "CachingBehavior", typeof(DataCachingBehavior))]
	[PersistenceCompatibilityFieldAdded(25, 0, "DataLoadTimeStamp", typeof(DateTime))]
	[PersistenceCompatibilityFieldAdded(30, 0, "TransformationNotifications", typeof(UndoableDictionary<Guid, DataExecutionInfo>))]
	internal partial class SourceColumnProducer : FilteredColumnProducer, ICacheableSourceDataProducer {
		/// <summary>
		/// Used only for debug messages about producer keys and chosen producer contexts.
		/// </summary>
		private static readonly ILog log = LogManager.GetLogger(typeof(SourceColumnProducer));

		/// <summary>
		/// Contains the names of all properties used in <see cref="SourceColumnProducer"/>.
		/// </summary>
		public abstract class PropertyNames : FilteredColumnProducer.PropertyNames {
			#region Code Analysis suppressions

			static PropertyNames() {
			}

			protected PropertyNames() {
			}

			#endregion
		}

		/// <summary>
		/// Names of the properties that triggers, serialization and CreateProperty refer to but
		/// that are not exposed on the public PropertyNames.
		/// </summary>
		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames {
			public static readonly PropertyName ProducerKey = CreatePropertyName("ProducerKey");
			public static readonly PropertyName ReloadDataForEachUser = CreatePropertyName("ReloadDataForEachUser");
			public static readonly PropertyName DataFlow = CreatePropertyName("DataFlow");
			public static readonly PropertyName TransformationNotifications = CreatePropertyName("TransformationNotifications");

			#region Code Analysis suppressions

			static PrivatePropertyNames() {
			}

			protected PrivatePropertyNames() {
			}

			#endregion
		}

		// properties
		private readonly UndoableProperty<string> producerKey;
		private readonly UndoableProperty<DataFlow> dataFlow;
		/// <summary>
		/// Execution notifications keyed by transformation Guid. GetColumnsAndProperties rebuilds
		/// them from the flow's transformation load reports, and GenerateDataHistory reads them.
		/// </summary>
		private readonly UndoableDictionary<Guid, DataExecutionInfo> transformationNotifications;
		private readonly UndoableProperty<bool> reloadDataForEachUser;
		private readonly UndoableProperty<DataCachingBehavior> cachingBehavior;
		/// <summary>
		/// Starts at new DateTime(0). AddNonDataFlowHistory treats zero ticks as an unknown load
		/// time.
		/// </summary>
		private readonly UndoableProperty<DateTime> dataLoadTimeStamp;

		// compute props
		private static readonly StatelessPropertyComputer<DataPoolReference> GetDataReference =
			new StatelessPropertyComputer<DataPoolReference>(GetDataReference_);

		/// <summary>
		/// Computes the runtime data reference by asking the DataPool for this producer's data with
		/// reference type DataSource. It runs again whenever DataReferenceTrigger fires.
		/// </summary>
		private static DataPoolReference GetDataReference_(DocumentNode node) {
			var producer = (DataColumnProducer)node;
			var manager = producer.Context.GetService<DataPool>();
			return manager.GetData(producer, producer.DataPoolReferenceType);
		}

		/// <summary>
		/// Not serialized. Both constructors rebuild it through InitRuntimeProperties after the
		/// persisted properties exist.
		/// </summary>
		[NonSerialized]
		private readonly RuntimeProperty<DataPoolReference> dataReference;

		private static readonly StatelessDependencyDeclarer DataReferenceTrigger = new StatelessDependencyDeclarer(DataReferenceTrigger_);

		/// <summary>
		/// A change to either DataFlow or ProducerKey invalidates the data reference. Assigning a
		/// new producer key is therefore enough to make the reference, and the columns that depend
		/// on it, recompute.
		/// </summary>
		private static Trigger DataReferenceTrigger_(DocumentNode node) {
			return Trigger.CreatePropertyTrigger(node, PrivatePropertyNames.DataFlow,
										 PrivatePropertyNames.ProducerKey);
		}

		internal SourceColumnProducer(DataFlow dataFlow)
			: this(dataFlow, null, null) {
		}

		/// <summary>
		/// Without an initial key a new GUID string is used, so two producers built this way never
		/// share a key.
		/// </summary>
		internal SourceColumnProducer(DataFlow dataFlow, string initialProducerKey, List<DataExecutionInfo> initialTransformationNotifications) {
			// A null flow is rejected before any property is created; DisplayString and the load
			// paths dereference DataFlow without checks.
			Robustness.ValidateArgumentNotNull("dataFlow", dataFlow);
			
			CreateProperty(PrivatePropertyNames.DataFlow, out this.dataFlow, dataFlow);
			CreateProperty(PrivatePropertyNames.ReloadDataForEachUser, out this.reloadDataForEachUser, false);
			CreateProperty(PrivatePropertyNames.ProducerKey, out this.producerKey, initialProducerKey ?? Guid.NewGuid().ToString());
			CreateProperty(PropertyNames.CachingBehavior, out this.cachingBehavior, DataCachingBehavior.Linked);
			// Zero ticks marks the data as never loaded. The history then shows the unknown-time
			// text instead of a date.
			CreateProperty(PropertyNames.DataLoadTimeStamp, out this.dataLoadTimeStamp, new DateTime(0));
			CreateProperty(PrivatePropertyNames.TransformationNotifications, out this.transformationNotifications);
			
			DataFlow.UseInitialReaderOnce();

			// Initial notifications are matched against the flow's immutable transformations. This
			// needs the dataFlow property created above.
			if (initialTransformationNotifications != null) {
				ProducerReadyResult.UpdateTransformationNotifications(transformationNotifications, initialTransformationNotifications, this.DataFlow.ImmutableTransformations);
			}

			// Registered last, after every property its trigger and computer read has been
			// created.
			InitRuntimeProperties(out this.dataReference);
		}

		[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Serialization constructor can be coupled.")]
		protected SourceColumnProducer(SerializationInfo info, StreamingContext context)
			: base(info, context) {
			// The persisted version decides which fields can be read. Fields added at 25.0 and
			// 30.0 get defaults when reading older data, matching the
			// PersistenceCompatibilityFieldAdded attributes on the class.
			PersistenceVersionAttribute version = context.GetPersistedVersion(info, typeof(SourceColumnProducer));
	
			DeserializeProperty(info, context, PrivatePropertyNames.DataFlow, out dataFlow);
			DeserializeProperty(info, context, PrivatePropertyNames.ProducerKey, out producerKey);
			DeserializeProperty(info, context, PrivatePropertyNames.ReloadDataForEachUser, out reloadDataForEachUser);

			if (version.IsLessThan(25, 0)) {
				// Same defaults as the normal constructor: Linked caching and a zero-tick
				// timestamp, which history shows as unknown.
				CreateProperty(PropertyNames.CachingBehavior, out cachingBehavior, DataCachingBehavior.Linked);
				CreateProperty(PropertyNames.DataLoadTimeStamp, out dataLoadTimeStamp, new DateTime(0));
			}
			else {
				DeserializeProperty(info, context, PropertyNames.CachingBehavior, out cachingBehavior);
				DeserializeProperty(info, context, PropertyNames.DataLoadTimeStamp, out dataLoadTimeStamp);
			}

			if (version.IsLessThan(30, 0)) {
				// Data persisted before 30.0 has no notifications, so an empty dictionary is
				// created instead of being read.
				CreateProperty(PrivatePropertyNames.TransformationNotifications, out transformationNotifications);
			}
			else {
				DeserializeProperty(info, context, PrivatePropertyNames.TransformationNotifications, out transformationNotifications);
			}

			InitRuntimeProperties(out dataReference);
		}
		public UndoableDictionary<Guid, DataExecutionInfo> TransformationNotifications {
			get { return transformationNotifications; }
		}

		public override ValidationResult IsValid {
			get { return ValidationResult.Valid; }
		}

		public override bool IsRefreshableByNeed {
			get { return false; }
		}

		public override bool NeedsRefresh {
			get { return false; }
		}

		public override DataPoolReferenceType DataPoolReferenceType {
			get { return DataPoolReferenceType.DataSource; }
		}

		public override ResultProperties ResultProperties {
			// Goes through the runtime data reference, so it reflects whatever the pool returns
			// for the current DataFlow and ProducerKey.
			get { return dataReference.Value.ResultProperties; }
		}

		public override bool UseStickyData {
			get { return false; }
		}

		/// <summary>
		/// Defines whether the data of this <see cref="SourceColumnProducer"/> should be downloaded at load-time or not.
		/// </summary>
		public override DataCachingBehavior CachingBehavior {
			get { return cachingBehavior.Value; }
			// The setter enforces CanSetCachingBehavior. For example, switching to Cached while
			// the flow is not linkable throws InvalidOperationException, and the stored value
			// stays unchanged.
			set {
				if (!CanSetCachingBehavior(value))
					throw new InvalidOperationException("Cannot set CachingBehavior to " + value);
				cachingBehavior.Value = value;
			}
		}

		public DateTime DataLoadTimeStamp {
			get { return dataLoadTimeStamp.Value; }
		}

		/// <summary>
		/// Determines if data will be reloaded for each user that accesses a shared <see cref="SourceColumnProducer"/>.
		/// </summary>
		public override bool ReloadDataForEachUser {
			get { return reloadDataForEachUser.Value; }
			set { reloadDataForEachUser.Value = value; }
		}

		public override string ProducerKey {
			get { return producerKey.Value; }
		}

		public override bool SavePersistentData {
			get { return true; }
		}

		public override bool HasData {
			// True only when the DataPool holds cached data for this producer. Cached and Embedded
			// caching, saving and refresh fallback all depend on it.
			get { return Context.GetService<DataPool>().HasCachedData(this); }
		}

		public override bool IsLeafProducer {
			get { return true; }
		}

		public override string DisplayString {
			get {
				return DataFlow.DataSource.DocumentTitle;
			}
		}

		internal DataFlow DataFlow {
			get { return dataFlow.Value; }
			set { dataFlow.Value = value; }
		}

		protected override Trigger SettingsTrigger {
			get {
				// Adds this producer's own persisted settings to the base trigger. ProducerKey is
				// not part of it, so a new key alone does not count as a settings change.
				return Trigger.CreateCompositeTrigger(
					base.SettingsTrigger,
					Trigger.CreatePropertyTrigger(this,
										  PrivatePropertyNames.DataFlow,
										  PrivatePropertyNames.ReloadDataForEachUser,
										  PropertyNames.CachingBehavior, PropertyNames.DataLoadTimeStamp)
					);
			}
		}

		#region Settings Changes

		public override HashSet<DataColumnProducer> GetProducersThatAllowsReloadForEachUser() {
			// Only a linkable flow can be reloaded per user. Otherwise an empty set is returned.
			if (!DataFlow.IsLinkable) return new HashSet<DataColumnProducer>();
			return new HashSet<DataColumnProducer> { this };
		}

		public override bool CanUseLinkedData() {
			// Linked data needs a linkable flow; Cached or Embedded data needs data already in the
			// pool.
			if (CachingBehavior == DataCachingBehavior.Linked) {
				return DataFlow.IsLinkable;
			}
			return HasData;
		}

		public override bool CanSetCachingBehavior(DataCachingBehavior cachingBehavior) {
			// Keeping the current value is always allowed, even when its condition no longer
			// holds. Example: Embedded on a non-linkable flow with data can switch to Embedded
			// again but not to Linked or Cached.
			if (cachingBehavior == CachingBehavior) return true;
			switch (cachingBehavior) {
				case DataCachingBehavior.Linked:
					return DataFlow.IsLinkable;
				case DataCachingBehavior.Cached:
					return DataFlow.IsLinkable && HasData;
				case DataCachingBehavior.Embedded:
					return HasData;
				default:
					// Any enum value outside the three handled cases is rejected instead of being
					// allowed.
					throw new ArgumentOutOfRangeException("cachingBehavior", cachingBehavior, null);
			}
		}

		/// <summary>
		/// Each step runs in one internal transaction. The key comes from adding the cloned view to
		/// the pool, so the data reference resolves to that view, and LoadData afterwards checks
		/// that it resolved to a non-null reference.
		/// </summary>
		public void SetNewData(ProducerReadyResult result, DataSource dataSource, string documentTitle) {
			InternalTransaction(() => {
				DataFlow = new DataFlow(dataSource, result.GetClonedTransformations(), documentTitle);
				producerKey.Value = result.AddClonedViewToDataPool();
				UpdateTimeStamp();

				ProducerReadyResult.UpdateTransformationNotifications(transformationNotifications, result.TransformationExecutionInfo, DataFlow.ImmutableTransformations);
				ResolveTypeId();
				ReportIssuesForAttachedProducer(result.NotificationServiceInformation);

				LoadData();
			});
		}

		public void SetProducerKey(string producerKey) {
			this.producerKey.Value = producerKey;
		}

		/// <summary>
		/// Transformations are cloned so the new flow does not share instances with the caller.
		/// </summary>
		public void ReplaceTransformations(IEnumerable<DataTransformation> transformations, bool copyNotifications) {
			var newtransformations = transformations.Select(t => t.Clone()).ToList();
			if (copyNotifications) {
				// Must run before DataFlow is replaced, because it reads the old flow's immutable
				// transformations to map notifications onto the new list.
				ProducerReadyResult.CopyTransformationNotifications(transformationNotifications, DataFlow.ImmutableTransformations, newtransformations);
			}
			DataFlow = new DataFlow(DataFlow.DataSource, newtransformations, DataFlow.DocumentTitle);
			ResolveTypeId();
		}

		/// <summary>
		/// An iterator: nothing here runs, not even the DataFlow assignment, until the caller
		/// enumerates the result. ResetCachingBehavior runs only after every request has been
		/// yielded.
		/// </summary>
		public IEnumerable<PromptRequest> ReplaceDataFlowAndLoadData(DataFlow dataFlow, DataLoadSettings loadSettings, bool resetCachingBehavior) {
			DataFlow = dataFlow;
			DataFlow.UseInitialReaderOnce();
			// A fresh key makes the data reference recompute against the new flow before the pool
			// loads it.
			this.producerKey.Value = Guid.NewGuid().ToString();
			this.ResolveTypeId();

			var manager = Context.GetService<DataPool>();
			foreach (var request in manager.LoadData(this, loadSettings, true)) {
				yield return request;
			}

			// Goes through the CachingBehavior setter, so it throws if the flow's default behavior
			// is not allowed in the current state.
			if (resetCachingBehavior) ResetCachingBehavior();
		}

		public override bool IsRefreshable(bool refreshEmbeddedSources) {
			// Embedded data is refreshed only when the caller asks for embedded sources too.
			if (!refreshEmbeddedSources && CachingBehavior == DataCachingBehavior.Embedded) return false;
			if (DataFlow.OriginalDataSource is DataSourceStandIn && HasData) return false;
			return DataFlow.IsLinkable;
		}

		public override ICollection<DataColumnProducer> GetRefreshableProducers(bool refreshEmbeddedSources) {
			return IsRefreshable(refreshEmbeddedSources) ? new[] { this } : Array.Empty<DataColumnProducer>();
		}

		/// <summary>
		/// Frozen children write nothing. A top embedded producer takes the embedded-source path.
		/// Otherwise Linked writes nothing and Cached or Embedded embeds the pool data.
		/// </summary>
		public override void AddPersistentData(PersistentDataContainerBuilder container, bool topEmbedded, bool isFrozenChild) {
			if (isFrozenChild) return;
			if (topEmbedded) {
				AddEmbeddedSourceDataIfTopProducer(container);
				return;
			}

			switch (CachingBehavior) {
				case DataCachingBehavior.Linked:
					break;
				case DataCachingBehavior.Cached:
				case DataCachingBehavior.Embedded:
					// Cached and Embedded both require pool data; saving without it throws rather
					// than writing an empty entry.
					if (!HasData) throw ExceptionHelper.InvalidOperation("Trying to save non-existing embedded data for producer of type " + nameof(SourceColumnProducer));
					container.AddEmbeddedSourceData(this);
					break;
			}
		}

		public override bool CanProducerBeRefreshed(DataColumnProducer producer) {
			return true;
		}

		public override HashSet<DataColumnProducer> GetAllFrozenChildren() {
			return new HashSet<DataColumnProducer>();
		}

		/// <summary>
		/// Refreshes itself.
		/// </summary>
		/// <param name="loadSettings">Provides some more settings to the range loading</param>
		/// <returns>The list of warnings and errors that were generated during the realization of this operation.</returns>
		public override IEnumerable<PromptRequest> RefreshSynchronously(DataLoadSettings loadSettings) {
			// Computed before the key changes, from the same rule as BeginTryLoadData: the caller
			// allows a try-load, caching is Cached and data exists.
			var tryLoad = loadSettings.CanTryLoad && CachingBehavior == DataCachingBehavior.Cached && HasData;
			// Unlike Refresh, this always opens a real transaction. LoadDataImpl flags it for
			// commit only if enumeration completes.
			using (var handle = BeginInternalTransaction()) {
				producerKey.Value = Guid.NewGuid().ToString();
				DataFlow.ClearCachedInformation();
				foreach (var request in LoadDataImpl(loadSettings, handle, tryLoad)) {
					yield return request;
				}
			}
		}

		/// <summary>
		/// An iterator that always ends by enumerating the continuation. The exception it passes is
		/// null when nothing was loaded or the load succeeded.
		/// </summary>
		public override IEnumerable<PromptRequest> Refresh(Func<Exception, bool, ViewHandle, IEnumerable<PromptRequest>> continuation, bool callContinuationAsync, Predicate<DataColumnProducer> isLeafAffected, ViewHandle primaryKeyTable, bool refreshEmbeddedSources, DataLoadSettings loadSettings) {
			if (!IsRefreshable(refreshEmbeddedSources)) {
				// A producer that is not refreshable skips loading and reports no exception and no
				// change.
				foreach (var request in continuation(null, false, primaryKeyTable)) {
					yield return request;
				}
				yield break;
			}

			// Unaffected leaves pass changed as false and keep their key and data.
			var changed = isLeafAffected(this);
			Exception exception = null;
			if (changed) {
				bool tryLoad;
				// Without a try-load, the new key is set through the callback outside any
				// transaction and a dummy handle is returned. With a try-load, BeginTryLoadData
				// opens a transaction before setting the key.
				using (var handle = BeginTryLoadData(loadSettings, () => producerKey.Value = Guid.NewGuid().ToString(), out tryLoad)) {
					if (log.IsDebugEnabled) {
						log.DebugFormat("Setting producer key to {0} during refresh", producerKey.Value);
					}

					DataFlow.ClearCachedInformation();

					var manager = Context.GetService<DataPool>();
					try {
						// The pool works on a copy carrying this call's try-load flag; the finally
						// block below copies its mutable results back even when enumeration stops
						// early or throws.
						var localLoadSettings = loadSettings.CloneWithNewTryLoad(tryLoad);
						try {
							// Exceptions from the load are stored in exception through the handler
							// lambda, and later steps decide what to do with them.
							foreach (var request in manager.LoadData(this, localLoadSettings, false).EnumerateWithExceptionHandling((Exception e) => exception = e))
								yield return request;
						}
						finally {
							loadSettings.CopyMutablesFrom(localLoadSettings);
						}
						// Only a clean load flags the transaction for commit.
						if (exception == null) {
							handle.FlagForCommit();
						}
					}
					finally {
						// An empty-data load is turned into empty data on the owning table's
						// producer. That producer is recorded as pending in the load transaction
						// info and as having new data, and the transaction is committed anyway.
						if (exception is LoadEmptyDataException) {
							var parent = Context.GetAncestor<DataTable>().Producer;
							var producers = new HashSet<DataColumnProducer>(ReferenceEqualityComparer<DataColumnProducer>.Default) { parent };
							TransactionContext.SetInfo(DataManager.LoadTransactionMarker, "PendingProducers", producers);
							parent.AssignEmptyData();
							loadSettings.ProducersWithNewData.Add(parent);
							handle.FlagForCommit();
						}
					}

					// During a try-load over cached data an ImportException is dropped, so the
					// continuation sees no error. The handle is still not flagged for commit in
					// that case.
					exception = tryLoad && exception is ImportException ? null : exception;
				}
			}

			foreach (var request in continuation(exception, changed, primaryKeyTable)) {
				yield return request;
			}
		}

		#endregion

		public override bool HasEditableSettings(bool topEmbedded) {
			// Editing is refused for top embedded producers and otherwise needs both the owning
			// table's producer and the data source to allow it.
			return !topEmbedded &&
				   Context.GetAncestor<DataTable>().Producer.CanProducerBeRefreshed(this) &&
				   DataFlow.DataSource.ProducerIsEditable(this);
		}

		public override bool EditSettings(bool topEmbedded) {
			DataTable dataTable;
			DataOnDemand dataOnDemand;
			var prompter = Context.GetService<PromptService>();
			// With prompting not allowed, nothing is loaded or changed.
			if (prompter.PromptMode == PromptMode.NotAllowed)
				return false;
			var manager = Context.GetService<DataManager>();
			// For sources that are not information links, GetInformationLinkId returns Guid.Empty.
			var informationLink = DataOnDemandMetadata.LoadInformationLink(manager, GetInformationLinkId());
			var promptModel = EditDataOnDemandPromptModel.CreateFromInformationLink(this, informationLink, manager);

			using (var transaction = Transactions.BeginAggregatedTransaction()) {
				// Returning here leaves the aggregated transaction uncommitted.
				if (prompter.Prompt(promptModel) != PromptResult.Ok)
					return false;
				// When the user chooses not to load all data at once, this source is swapped for
				// an on-demand source. The table's source view replaces this producer's operation
				// with the new on-demand source and the chosen refresh mode.
				if (!promptModel.LoadAllDataAtOnce) { // the user want to switch to an on-demand table
					dataTable = Context.GetAncestor<DataTable>();
					dataOnDemand = manager.DataOnDemand.AddInformationLink(
						promptModel.Metadata,
						informationLink,
						promptModel.Settings,
						promptModel.AllowCaching);

					InternalTransaction(() => {
											SourceView view = dataTable.GenerateSourceView();
											DataOperations.DataOperation op = view.Internals.GetOperation(this);
											view.Internals.ReplaceSourceOperation(op, dataOnDemand, promptModel.RefreshMode);
										});
				}
				transaction.Commit();
			}
			return true;
		}

		internal override T Accept<T>(IDataColumnProducerVisitor<T> visitor) {
			return visitor.Visit(this);
		}

		internal override void Accept(IDataColumnProducerVisitor visitor) {
			visitor.Visit(this);
		}

		internal override DataSourceNode GetDataOverviewDataSourceNode() {
			return DataFlow.GetDataOverviewDataSourceNode();
		}

		/// <summary>
		/// A new key first makes the data reference recompute, then the pool receives the generated
		/// empty data for this producer.
		/// </summary>
		internal override void AssignEmptyData() {
			var manager = Context.GetService<DataPool>();
			producerKey.Value = Guid.NewGuid().ToString();
			manager.AssignEmptyData(this, GenerateEmptyData());
		}

		[DoNotUseOutsideAssembly]
		internal override IEnumerable<PromptRequest> LoadLinkedData(DataLoadSettings loadSettings) {
			// Embedded data is only checked through LoadData. Other behaviors load through the
			// pool, inside a transaction only when a try-load is possible; the empty callback
			// leaves the key unchanged otherwise.
			if (CachingBehavior == DataCachingBehavior.Embedded) {
				LoadData();
			}
			else {
				bool tryLoad;
				using (var handle = BeginTryLoadData(loadSettings, () => { }, out tryLoad)) {
					foreach (var request in LoadDataImpl(loadSettings, handle, tryLoad)) {
						yield return request;
					}
				}
			}
		}

		public override bool TryGetAddRowsOriginColumn(out string columnName) {
			columnName = null;
			return false;
		}

		protected override CxxViewResult GetViewResultCore()
			=> (CxxViewResult)dataReference.Value.ProducerResult;

		internal override ProducerResult GetColumnsAndProperties() {
			// Column loading on this producer needs a connection; callers must use the overload
			// taking a DataSourceConnection.
			throw new InvalidOperationException($"GetColumnsAndProperties() without a connection cannot be used on a {nameof(SourceColumnProducer)}.");
		}

		internal override ColumnProducerContext GetProducerContext() {
			throw new InvalidOperationException($"GetProducerContext() without a connection cannot be used on a {nameof(SourceColumnProducer)}.");
		}

		/// <summary>
		/// Runs the import as a progress subtask. The partial report is a local because a C# lambda
		/// cannot assign an out parameter; it is copied out only after the subtask returns.
		/// </summary>
		private static CxxViewResult CreateView(CxxSession session, DataPropertyRegistry propertyRegistry,
			GlobalMethodRegistry globalMethodRegistry, DataSourceConnection connection,
			IDataPropertyContainer defaultColumnProperties, out PartialDataLoadReport partialLoadReport) {
			CxxViewResult resultProducer = null;
			var partialDataLoadReport = new PartialDataLoadReport();
			ProgressService.CurrentProgress.ExecuteSubtask(Resources.Operations_Import_Name,
			() => {
				// The reader is added to the collection so it is disposed when the block ends,
				// even if column creation throws.
				using (var disposables = new DisposableCollection()) {
					var reader = connection.ExecuteQuery2();
					disposables.Add(reader);

					// Disable reset since some data sources, such as text files, are not fully loaded and needs
					// to be reset when the columns are fully enumerated.
					reader.DisableReset();

					// convert all property values as necessary
					var resultProperties = reader.ResultProperties.Clone();
					propertyRegistry.ConvertValuesAndRegisterResultPropertiesIfNecessary(resultProperties, true, true, partialDataLoadReport);

					resultProducer = ColumnFactory.CreateColumns(
						reader, connection.DocumentTitle, defaultColumnProperties, propertyRegistry,
						globalMethodRegistry, session, true, partialDataLoadReport, resultProperties);

					// Source-level load report items are added after column creation, so the
					// report holds the column issues and the source issues together.
					partialDataLoadReport.AddItems(connection.DataSource.LoadReport.Items);
				}
			});

			partialLoadReport = partialDataLoadReport;
			return resultProducer;
		}

		/// <summary>
		/// Builds the view first, then replaces DataFlow with a copy of the connection's data
		/// source and its load reports. The new flow and key-based triggers therefore follow the
		/// data that was just read.
		/// </summary>
		internal ProducerResult GetColumnsAndProperties(DataSourceConnection connection) {
			var propertyRegistry = Context.GetService<DataManager>().Properties;
			PartialDataLoadReport partialDataLoadReport;
			var view = CreateView(Context.GetService<CxxSession>(),
								  propertyRegistry, Context.GetService<GlobalMethodRegistry>(), connection,
								  propertyRegistry.GetStandardProperties(), out partialDataLoadReport);

			// store the DataFlow
			DataFlow = (DataFlow)connection.DataSource.CloneWithLoadReports();
			// copy updated transformation-level execution notifications
			var newExecutionNotifications = new Dictionary<Guid, DataExecutionInfo>();
			// Each transformation load report becomes one notification under the same key; the old
			// set is then replaced as a whole, not merged.
			foreach (var report in DataFlow.TransformationLoadReports)
				newExecutionNotifications[report.Key] = DataExecutionInfo.Create(report.Value);

			transformationNotifications.ReplaceAll(newExecutionNotifications);

			// store data source and overall execution notifications on this producer
			ReportIssuesForAttachedProducer(new[] { DataExecutionInfo.Create(partialDataLoadReport) });

			return view;
		}

		/// <summary>
		/// Chooses whether loaded data may be shared. Prompted, parameterized or custom-source
		/// connections and missing or never-share schedules get a unique context. Otherwise the
		/// context holds the latest scheduled version and, only for user-dependent data, the
		/// connected user name. For example, two users reading user-independent data at the same
		/// version get the same arguments.
		/// </summary>
		internal virtual ColumnProducerContext GetProducerContext(DataSourceConnection connection, DataUpdateSchedule schedule) {
			if (connection.HasPrompted || connection.HasUsedParameters || connection.HasCustomDataSource) {
				// Force unique context when data import uses parameters
				return new UniqueProducerContext();
			}

			if (schedule == null || schedule.Strategy == DataSharingStrategy.NeverShareData) {
				return new UniqueProducerContext();
			}

			var lastUpdatedVersion = schedule.GetLatestVersion();

			var context = new SourceColumnProducerContext(connection.HasUserDependentData ? connection.ConnectedUserName : string.Empty, lastUpdatedVersion);

			if (log.IsDebugEnabled) {
				log.DebugFormat("GetProducerContext returned SourceColumnProducerContext({0})", context);
			}

			return context;
		}

		[DoNotUseOutsideAssembly]
		internal override DataHistoryBuilder GenerateDataHistory(bool includeChildProducers) {
			// Read through the field so a missing flow yields this message rather than a null
			// dereference in the property.
			if (dataFlow.Value == null) {
				throw ExceptionHelper.InvalidOperation("No Data flow specified.");
			}

			DataHistoryBuilder builder = DataFlow.GenerateDataHistory(TransformationNotifications);
			return AddNonDataFlowHistory(builder);
		}

		[DoNotUseOutsideAssembly]
		internal void LoadData() {
			if (dataReference.Value == null) {
				throw new InvalidOperationException("The data reference should not be null.");
			}
		}

		/// <summary>
		/// The transformations handled by RemoveErroneusExternalIds go into a new DataFlow object.
		/// Assigning it fires the DataFlow triggers, and the returned set comes from the new flow's
		/// transformations.
		/// </summary>
		internal override HashSet<string> RemoveErroneusExternalIdsPre50() {
			var transformations = DataFlow.Transformations;
			RemoveErroneusExternalIds(transformations);
			var newDataFlow = new DataFlow(DataFlow.DataSource, transformations, DataFlow.DocumentTitle);
			DataFlow = newDataFlow;
			return GetApproximateSetOfCalculatedColumnsWithWrongExternalIdPre50(DataFlow.Transformations);
		}

		internal override void UpdateConnectionDependent(ManagedDataConnection dataConnection, Dictionary<Guid, Guid> virtualJoinViewsIdsToUpdate, HashSet<DataColumnProducer> affectedLeafProducers, List<Action> actionsToPerformBeforeLoadingOnDemand) {
		}

		internal override bool DependsOnAnyVirtualJoinViewId(HashSet<Guid> virtualJoinViewsIds) {
			return false;
		}

		internal override bool DependsOnDataConnection(ManagedDataConnection dataConnection) {
			return false;
		}

		internal override bool ReplaceChildWith(DataColumnProducer oldChild, DataColumnProducer newChild) {
			return false;
		}

		protected DataHistoryBuilder AddNonDataFlowHistory(DataHistoryBuilder builder) {
			// Zero ticks shows the unknown-time text. Otherwise the time is formatted with the
			// short "g" pattern in the current culture.
			string lastImport = DataLoadTimeStamp.Ticks > 0 ? DataLoadTimeStamp.ToString("g", Localization.CurrentCulture) : Resources.DataLoadTimestamp_Unknown;
			builder.AddDetail(Resources.DataHistory_DataLoadedAt, lastImport);

			GenerateReloadForEachUserEntry(builder);
			GenerateRemovedColumnsEntry(builder);
			AddColumnOrigins_DebugOnly(builder);

			return builder;
		}

		#region Transaction Helpers

		protected override IList<CxxDataColumn> ColumnsCoreCompute() {
			return dataReference.Value.Columns;
		}

		/// <summary>
		/// Uses the same two properties as DataReferenceTrigger, so the columns recompute along
		/// with the data reference.
		/// </summary>
		protected override Trigger ColumnsCoreTrigger(DocumentNode node) {
			return Trigger.CreatePropertyTrigger(node, PrivatePropertyNames.DataFlow,
										 PrivatePropertyNames.ProducerKey);
		}

		#endregion

		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager) {
			base.DeclareInternalEventHandlers(eventManager);

			// Type ids are resolved again at the completion of each transaction.
			AddTransactionCompletingCallback(ResolveTypeId);
		}

		/// <summary>
		/// Resolves type ids, then loads through the pool with prompting enabled. Each request is
		/// answered and validated only when the prompt service allows prompting. The caching
		/// behavior is reset to the flow's default at the end.
		/// </summary>
		protected override void OnConfigure() {
			base.OnConfigure();
			ResolveTypeId();

			var manager = Context.GetService<DataPool>();
			var promptService = Context.GetService<PromptService>();

			const bool shouldPrompt = true;
			DataLoadSettings loadSettings = new DataLoadSettings(false, false, this, shouldPrompt, new HashSet<Guid>());
			foreach (var request in manager.LoadData(this, loadSettings, true)) {
				if (promptService.IsPromptingAllowed) {
					request.PromptResult = promptService.Prompt(request.PromptModel);
					request.ValidateAndThrowExceptionIfNecessary();
				}
			}
			LoadData();
			ResetCachingBehavior();
		}

		internal void ResetCachingBehavior() {
			// Uses the validating setter, so a default that CanSetCachingBehavior rejects throws.
			CachingBehavior = DataFlow.GetDefaultCachingBehavior(this);
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);
			SerializeProperty(info, context, dataFlow);
			SerializeProperty(info, context, producerKey);
			SerializeProperty(info, context, reloadDataForEachUser);
			SerializeProperty(info, context, cachingBehavior);
			SerializeProperty(info, context, dataLoadTimeStamp);
			SerializeProperty(info, context, transformationNotifications);
		}

		internal void UpdateTimeStamp() {
			// Uses local time; history formats it as is.
			dataLoadTimeStamp.Value = DateTime.Now;
		}

		[SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "Elteno.Dxp.Data.Import.DataSource.GetDataConnection")]
		private void InitRuntimeProperties(out RuntimeProperty<DataPoolReference> dataReference) {
			CreateRuntimeProperty(PropertyNames.ColumnsCore, out dataReference, DataReferenceTrigger, GetDataReference);
		}

		/// <summary>
		/// Skipped when no global data source registry service is present.
		/// </summary>
		private void ResolveTypeId() {
			var dataSourceRegistry = Context.GetService<GlobalDataSourceRegistry>();
			if (dataSourceRegistry != null) {
				DataFlow.ResolveTypeIds(dataSourceRegistry, Context.GetService<GlobalDataTransformationRegistry>());
			}
		}

		/// <summary>
		/// Shared by Refresh and LoadLinkedData. Returns a dummy handle after running the callback
		/// when no try-load is possible. Otherwise it opens an internal transaction and sets a new
		/// key inside it, so a failed try-load is never flagged for commit.
		/// </summary>
		private TransactionHandle BeginTryLoadData(DataLoadSettings loadSettings, Action beforeNonTryLoadAction, out bool tryLoad) {
			tryLoad = loadSettings.CanTryLoad && CachingBehavior == DataCachingBehavior.Cached && HasData;

			if (!tryLoad) {
				beforeNonTryLoadAction();
				return TransactionHandle.CreateDummyHandle();
			}

			var handle = BeginInternalTransaction();
			producerKey.Value = Guid.NewGuid().ToString();

			return handle;
		}

		/// <summary>
		/// Loads the data through the pool with a copy of the settings that carries
		/// <paramref name="tryLoad"/>. What the load gathers in that copy is copied back even when
		/// the enumeration stops early or throws. The handle is flagged for commit only when the
		/// load completes.
		/// </summary>
		private IEnumerable<PromptRequest> LoadDataImpl(DataLoadSettings loadSettings, TransactionHandle handle, bool tryLoad) {
			var manager = Context.GetService<DataPool>();
			var localLoadSettings = loadSettings.CloneWithNewTryLoad(tryLoad);
			try {
				foreach (var request in manager.LoadData(this, localLoadSettings, false)) {
					yield return request;
				}
			}
			finally {
				loadSettings.CopyMutablesFrom(localLoadSettings);
			}
			handle.FlagForCommit();
		}

		/// <summary>
		/// Information-link sources give their own id, empty information-link sources the id of
		/// their link, and any other source Guid.Empty.
		/// </summary>
		private Guid GetInformationLinkId() {
			var source = DataFlow.DataSource;
			if (source is InformationLinkDataSource informationLinkDataSource)
				return informationLinkDataSource.Id;
			if (source is EmptyInformationLinkDataSource emptyInformationLinkDataSource)
				return emptyInformationLinkDataSource.InformationLink.Id;
			return Guid.Empty;
		}
	}
}
