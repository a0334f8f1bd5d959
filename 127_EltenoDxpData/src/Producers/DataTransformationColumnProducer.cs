/*
 * Builds a data producer that runs a stored, ordered list of transformations over another
 * producer's view and keeps its own result in the DataPool under a fresh GUID key. Data arrives in
 * one of three ways: from a ready ProducerReadyResult, from a DataFlow reader in the constructor,
 * or by rerunning cloned transformations over OriginalData's view in CreateColumns. Each way
 * pushes a view into the pool and then sets producerKey. That key, or a change to OriginalData's
 * Columns, triggers the runtime dataReference to be looked up again, and columns, result
 * properties and the view result are all read through it. Refresh, tree walks, dependency checks
 * and settings mostly pass straight through to OriginalData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using System.Runtime.Serialization;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Data.Properties;

namespace Elteno.Dxp.Data.Producers
{
	/// <summary>
	/// Represents a producer that gets and filters data from another producer.
	/// </summary>
	/// <remarks>
	/// Unlike FilteredColumnProducer, this type of producer owns the CxxInterchangeableDataView produced by the filtering. It also contains a
	/// step of how to do the filtering. Thus, it is not affected by changes to data or transformations that are done in or added before
	/// its step of filtering.
	/// </remarks>
	[Serializable]
	[PersistenceVersion(30, 0)]
    [PersistenceCompatibilityFieldRemoved(29, 0, "Transformations", typeof(ImmutableList<DataTransformation>))]
    [PersistenceCompatibilityFieldAdded(29, 0, "Transformations", typeof(UndoableList<DataTransformation>))]
    [PersistenceCompatibilityFieldAdded(30, 0, "TransformationNotifications", typeof(UndoableDictionary<Guid, DataExecutionInfo>))]
	internal sealed class DataTransformationColumnProducer : FilteredColumnProducer
	{
		/// <summary>
		/// Input producer: CreateColumns reads its view result, and most overrides delegate to it.
		/// </summary>
		private readonly UndoableCrossReferenceProperty<DataColumnProducer> originalData;

		/// <summary>
		/// GUID string under which the current result was pushed to the DataPool; setting it fires
		/// ColumnsCoreTrigger, so dataReference is looked up again.
		/// </summary>
		private readonly UndoableProperty<string> producerKey;

		/// <summary>
		/// Applied in list order by CreateColumns, each transformation consuming the reader
		/// produced by the one before it.
		/// </summary>
		private readonly UndoableList<DataTransformation> transformations;

		/// <summary>
		/// Per-transformation execution info keyed by transformation Id; it is rebuilt or updated
		/// whenever the transformation list is replaced with new data.
		/// </summary>
		private readonly UndoableDictionary<Guid, DataExecutionInfo> transformationNotifications;

		/// <summary>
		/// Not serialized; InitRuntimeProperties recreates it in both constructors, and its value
		/// is fetched again from the pool on demand.
		/// </summary>
		[NonSerialized]
		private readonly RuntimeProperty<Persistence.DataPoolReference> dataReference;

		/// <summary>
		/// Evaluator for the runtime property: asks the pool for this producer's reference of type
		/// DataTransformation.
		/// </summary>
		private static Persistence.DataPoolReference GetDataReference_(DocumentNode node)
		{
            DataColumnProducer producer = (DataColumnProducer)node;
			return producer.Context.GetService<DataPool>().GetData(producer, DataPoolReferenceType.DataTransformation);
		}

		/// <summary>
		/// Creates a new instance of the <see cref="DataTransformationColumnProducer"/> class.
		/// </summary>
		/// <param name="result">Contains the input data for the transformation.</param>
		/// <param name="originalData">The original <see cref="DataColumnProducer"/> that is transformed.</param>
		public DataTransformationColumnProducer(ProducerReadyResult result, DataManager dataManager, DataTable dataTable, DataColumnProducer originalData)
			: this(originalData)
		{
            // isAttached is false here because the node is not yet in a document, so services come
            // from dataManager's context, ResolveTypeId is skipped and the key is set without
            // forcing dataReference.
            SetNewDataCore(result, false, dataManager.Context.GetService<DataPool>(), dataManager, dataTable);
		}

        public DataTransformationColumnProducer(DataPool pool, DataManager dataManager, DataTable dataTable,
            CxxSession session, GlobalMethodRegistry globalMethodRegistry, DataColumnProducer originalData, DataFlow flow)
			: this(originalData)
		{
            flow.UseInitialReaderOnce();
            DataLoadSettings loadSettings = new DataLoadSettings(
                canTryLoad: false,
                canLoadEmpty: false,
                serviceProvider: dataManager,
                canSkipConnectionLogin: true,
                connectionsWithCachedDataForAllProducers: new HashSet<Guid>());

            // The reader is disposed before the connection, and both only after CreateColumnsCore
            // has pushed the built view into the pool.
            using (DataSourceConnection connection = flow.Connect(new ImportContext(dataManager), DataSourcePromptMode.None,
                updateInternalState: true,
                loadSettings: loadSettings))
            {
                using (DataRowReader dataRowReader = connection.ExecuteQuery2())
                {
                    dataRowReader.DisableReset(); // Prevent sticky reader to be reset.
                    // cloneReports is true so this producer stores clones that carry their load
                    // reports rather than the flow's own transformation instances; forced
                    // evaluation is off because the node is not attached yet.
                    CreateColumnsCore(dataRowReader, dataManager, globalMethodRegistry, session, pool,
                        false, flow.ImmutableTransformations, dataTable, cloneReports: true);
                }
            }
		}

        /// <summary>
        /// Shared setup: the key starts as a random GUID that has no pool data until a data path
        /// replaces it, and the transformation list and notification dictionary start empty.
        /// </summary>
        private DataTransformationColumnProducer(DataColumnProducer originalData)
        {
            CreateProperty(PrivatePropertyNames.OriginalData, out this.originalData, originalData);
            CreateProperty(PrivatePropertyNames.ProducerKey, out this.producerKey, Guid.NewGuid().ToString());
            CreateProperty(PrivatePropertyNames.Transformations, out this.transformations);
            CreateProperty(PrivatePropertyNames.TransformationNotifications, out this.transformationNotifications);
			InitRuntimeProperties(out this.dataReference);
        }

        private DataTransformationColumnProducer(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			DeserializeProperty(info, context, PrivatePropertyNames.OriginalData, out this.originalData);
			DeserializeProperty(info, context, PrivatePropertyNames.ProducerKey, out this.producerKey);
			
			// Documents saved below version 29 stored transformations as an immutable list, so it
			// is read as that type and copied into a new undoable list; below 30 no notifications
			// were saved, so an empty dictionary is created.
			PersistenceVersionAttribute persistedVersion = context.GetPersistedVersion(info, typeof(DataTransformationColumnProducer));
            if (persistedVersion.IsLessThan(29, 0))
            {
                // if the persisted version is less than this version, there is a chance that we have read the immutable
                // compatibility member. Check it before proceeding.
                // Note: it is ok to use the default value and replace the default value. Default value transformations is an empty list.
                ImmutableList<DataTransformation> immutableTransformations;
                DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Transformations, out immutableTransformations);
                CreateProperty(PrivatePropertyNames.Transformations, out this.transformations);
                this.transformations.ReplaceAll(immutableTransformations);
            }
            else
            {
                DeserializeProperty(info, context, PrivatePropertyNames.Transformations, out this.transformations);
            }
            if (persistedVersion.IsLessThan(30, 0))
            {
                CreateProperty(PrivatePropertyNames.TransformationNotifications, out this.transformationNotifications);
            }
            else
            {
                DeserializeProperty(info, context, PrivatePropertyNames.TransformationNotifications, out this.transformationNotifications);
            }

			// The runtime property is rebuilt here because it is not part of the serialized state.
			InitRuntimeProperties(out this.dataReference);
		}


		#region properties

		/// <summary>
		/// Gets a value indicating whether this source is valid.
		/// </summary>
		public override ValidationResult IsValid
		{
			get
            {
                return ValidationResult.Valid;
            }
		}

        /// <summary>
        /// Gets a value indicating whether this producers should use sticky data or not. This value override the value that is set in data load settings.
        /// </summary>
        /// <remarks>
        /// Should return true for transformations and filtering. False otherwise.
        /// </remarks>
        public override bool UseStickyData
        {
            get { return true; }
        }

        public override ResultProperties ResultProperties
        {
            get
            {
                // Reading dataReference.Value may run GetDataReference_ if the trigger has fired
                // since the last evaluation.
                return this.dataReference.Value.ResultProperties;
            }
        }

        public override DataPoolReferenceType DataPoolReferenceType
        {
            get
            {
                return DataPoolReferenceType.DataTransformation;
            }
        }

		public override bool IsRefreshableByNeed
		{
			get
			{
				return false;
			}
		}

		public override bool NeedsRefresh
		{
			get
			{
				return false;
			}
		}

		public override bool ReloadDataForEachUser
		{
			get
			{
                return false;
			}
            // Only the value false is supported; any assignment throws.
            set
            {
                throw ExceptionHelper.NotSupported("Reload data for each user is not supported for this producer.");
            }
		}

		public override string DisplayString
		{
            get
            {
				return String.Empty;
			}
		}

		public ImmutableList<DataTransformation> ImmutableTransformations
		{
			// Wraps the current list in a new ImmutableList; ClonedTransformations instead returns
			// Clone() of each element, so callers can change those without touching this
			// producer's list.
			get { return new ImmutableList<DataTransformation>(this.transformations); }
		}

        public List<DataTransformation> ClonedTransformations
        {
            get
            {
                return new List<DataTransformation>(this.transformations.Select(t => t.Clone()));
            }
        }

        public UndoableDictionary<Guid, DataExecutionInfo> TransformationNotifications
        {
            // Returns the live undoable dictionary itself, so edits by callers change this
            // producer's state.
            get { return this.transformationNotifications; }
        }

		public override bool SavePersistentData
		{
			get
			{
                return true;
			}
		}
		
		public override bool HasData
		{
			get
			{
				// Presence of data is decided by the pool, not by producerKey.
				return Context.GetService<DataPool>().HasData(this);
			}
		}

		public override bool IsLeafProducer
		{
			get
			{
				return false;
			}
		}

		public override string ProducerKey
		{
			get
			{
				return this.producerKey.Value;
			}
		}

		internal DataColumnProducer OriginalData
		{
			get
			{
				return this.originalData.Value;
			}
		}
		#endregion

		#region public methods
        /// <summary>
        /// Clones the given transformations and swaps them in without pushing new data or changing
        /// producerKey, so the columns are not recomputed here.
        /// </summary>
        public void ReplaceTransformations(IEnumerable<DataTransformation> transformations, bool copyNotifications)
        {
            List<DataTransformation> transformationsToApply = transformations.Select(t => t.Clone()).ToList();

            if (copyNotifications)
            {
                // Must run before ReplaceAll, while this.transformations still holds the old list
                // that the notifications are mapped from.
                ProducerReadyResult.CopyTransformationNotifications(this.transformationNotifications, this.transformations, transformationsToApply);
            }

            this.transformations.ReplaceAll(transformationsToApply);

			ResolveTypeId();
		}

	    /// <summary>
	    /// Entry point for an attached producer: services and the table come from this node's own
	    /// context.
	    /// </summary>
	    public void SetNewData(ProducerReadyResult result)
	    {
            var dataPool = Context.GetService<DataPool>();
            var dataManager = Context.GetService<DataManager>();
            var dataTable = Context.GetAncestor<DataTable>();
		    SetNewDataCore(result, true, dataPool, dataManager, dataTable);
	    }
	    
	    private void SetNewDataCore(ProducerReadyResult result, bool isAttached,
	        DataPool dataPool, DataManager dataManager, DataTable dataTable)
	    {
            // All steps run inside one internal transaction, so the list, notifications and key
            // change together.
            InternalTransaction(new Executor(() =>
            {
                this.transformations.ReplaceAll(result.GetClonedTransformations());

                // Prepare the data to be pushed before obtaining the lock
                string data = Guid.NewGuid().ToString();
                // The view is pushed under the new key before the key is published, so when the
                // trigger fires the pool already holds the data.
                dataPool.PushData(data, GetProducerContext(), result.GetClonedView());

                // Called after the list is replaced, so notifications are matched against the new
                // transformations.
                ProducerReadyResult.UpdateTransformationNotifications(this.transformationNotifications, result.TransformationExecutionInfo, this.transformations);
                if (isAttached)
                {
                    ResolveTypeId();
                }
                DataColumnProducer.ReportIssues(result.NotificationServiceInformation, dataManager, dataTable);
                if (isAttached)
                {
                    // An attached producer sets the key and evaluates dataReference at once; a
                    // detached one only stores the key.
                    UpdateProducerKeyAndForceRuntimePropertyEvaluation(data);
                }
                else
                {
                    this.producerKey.Value = data;
                }
            }));
	    }

		public override bool CanUseLinkedData()
		{
			return this.OriginalData.CanUseLinkedData();
		}

		public override bool IsRefreshable(bool refreshEmbeddedSources)
		{
			return this.OriginalData != null && this.OriginalData.IsRefreshable(refreshEmbeddedSources);
		}

		/// <summary>
		/// Collects the child's refreshable producers and adds this one only if the child
		/// contributed any; a non-refreshable source, or a null OriginalData, yields an empty list.
		/// </summary>
		public override ICollection<DataColumnProducer> GetRefreshableProducers(bool refreshEmbeddedSources)
		{
			var result = new List<DataColumnProducer>();
			if (this.OriginalData != null)
			{
				result.AddRange(this.OriginalData.GetRefreshableProducers(refreshEmbeddedSources));
				if (result.Count > 0)
				{
					result.Add(this);
				}
			}

			return result;
		}

		public override void AddPersistentData(PersistentDataContainerBuilder container, bool topEmbedded, bool isFrozenChild)
		{
			// Embedded source data is added only for the top producer; the child is asked to
			// persist its data in every case, with the same flags.
			if (topEmbedded)
			{
				AddEmbeddedSourceDataIfTopProducer(container);
			}

			OriginalData.AddPersistentData(container, topEmbedded, isFrozenChild);
		}

		public override bool HasEditableSettings(bool topEmbedded)
		{
			return this.OriginalData.HasEditableSettings(topEmbedded);
		}

		public override bool EditSettings(bool topEmbedded)
		{
			return this.OriginalData.EditSettings(topEmbedded);
		}

		public override HashSet<DataColumnProducer> GetProducersThatAllowsReloadForEachUser()
		{
			return this.OriginalData.GetProducersThatAllowsReloadForEachUser();
		}

		/// <summary>
		/// This producer can be refreshed when its input has data, because refreshing reruns the
		/// transformations over OriginalData's view.
		/// </summary>
		public override bool CanProducerBeRefreshed(DataColumnProducer producer)
		{
			if (ReferenceEquals(producer, this))
			{
				return this.OriginalData.HasData;
			}
			else
			{
				return this.OriginalData.CanProducerBeRefreshed(producer);
			}
		}

		public override HashSet<DataColumnProducer> GetAllFrozenChildren()
		{
			return this.OriginalData.GetAllFrozenChildren();
		}

		public override bool ContainsProducer(DataColumnProducer producer)
		{
			// Also true when the producer is anywhere below OriginalData in the tree.
			return base.ContainsProducer(producer) || this.OriginalData.ContainsProducer(producer);
		}

		/// <summary>
		/// Reruns every transformation over the current input view and forces dataReference to be
		/// evaluated at once.
		/// </summary>
		public override void RefreshThisProducerOnly()
		{
			var manager = Context.GetService<DataManager>();
			var dataTable = Context.GetAncestor<DataTable>();
			var pool = Context.GetService<DataPool>();
			var session = Context.GetService<CxxSession>();
			var globalMethodRegistry = Context.GetService<GlobalMethodRegistry>();
            this.CreateColumns(pool, manager, dataTable, session, globalMethodRegistry, forceDataPoolReferenceEvaluation: true);
		}

		/// <summary>
		/// This is an iterator, so RefreshThisProducerOnly runs only when the caller enumerates the
		/// result.
		/// </summary>
		public override IEnumerable<PromptRequest> RefreshSynchronously(DataLoadSettings loadSettings)
		{
			RefreshThisProducerOnly();
			yield break;
		}

		/// <summary>
		/// Refreshes the input first; the wrapped continuation reruns the transformations only when
		/// there was no error and the input changed, and it hands any rerun exception to the
		/// caller's continuation instead of throwing it.
		/// </summary>
		public override IEnumerable<PromptRequest> Refresh(Func<Exception, bool, ViewHandle, IEnumerable<PromptRequest>> continuation, bool callContinuationAsync, Predicate<DataColumnProducer> isLeafAffected, ViewHandle primaryKeyTable, bool refreshEmbeddedSources, DataLoadSettings loadSettings)
		{
			return this.OriginalData.Refresh((exception, changed, primaryKeys) =>
			{
				if (exception == null && changed)
				{
					try
					{
						this.RefreshThisProducerOnly();
					}
					catch (Exception refreshException)
					{
						exception = refreshException;
					}
				}
				return continuation(exception, changed, primaryKeys);
			}, callContinuationAsync, isLeafAffected, primaryKeyTable, refreshEmbeddedSources, loadSettings);
		}
		#endregion

		internal override T Accept<T>(IDataColumnProducerVisitor<T> visitor)
		{
			return visitor.Visit(this);
		}

		internal override void Accept(IDataColumnProducerVisitor visitor)
		{
			visitor.Visit(this);
		}

		/// <summary>
		/// Succeeds only if the input reports an origin column, this producer has data, the column
		/// exists in this output and every transformation lets it survive; for example, if the
		/// input reports column X but one transformation drops it, the result is null and false.
		/// </summary>
		public override bool TryGetAddRowsOriginColumn(out string columnName)
		{
			if (this.OriginalData.TryGetAddRowsOriginColumn(out columnName) && this.HasData && TryGetColumn(columnName, out IDataColumn column))
			{
				foreach (DataTransformation transformation in transformations)
				{
					if (!transformation.DoesAddRowsOriginColumnSurvive(columnName))
					{
						columnName = null;
						return false;
					}
				}
				return true;
			}

			columnName = null;
			return false;
		}

		internal override HashSet<string> RemoveErroneusExternalIdsPre50()
		{
			return new HashSet<string>();
		}

		/// <summary>
		/// A direct child is swapped and the transformations are rerun; otherwise the replacement
		/// is passed down, and the transformations are rerun only if a deeper producer was
		/// replaced.
		/// </summary>
		internal override bool ReplaceChildWith(DataColumnProducer oldChild, DataColumnProducer newChild)
		{
			if (ReferenceEquals(oldChild, OriginalData))
			{
				this.originalData.Value = newChild;
				RefreshThisProducerOnly();
				return true;
			}

			var replaced = OriginalData.ReplaceChildWith(oldChild, newChild);
			if (replaced)
			{
				RefreshThisProducerOnly();
			}
			return replaced;
		}

		/// <summary>
		/// This is an iterator, so the work runs on enumeration; the new key is stored without
		/// forcing dataReference to be evaluated.
		/// </summary>
		internal override IEnumerable<PromptRequest> LoadLinkedData(DataLoadSettings loadSettings)
		{
			var manager = Context.GetService<DataManager>();
			var dataTable = Context.GetAncestor<DataTable>();
			var pool = Context.GetService<DataPool>();
			var session = Context.GetService<CxxSession>();
			var globalMethodRegistry = Context.GetService<GlobalMethodRegistry>();
			this.CreateColumns(pool, manager, dataTable, session, globalMethodRegistry, forceDataPoolReferenceEvaluation: false);
            yield break;
		}

		/// <summary>
		/// Pushes an empty view under a new key and stores that key directly, without forcing
		/// evaluation.
		/// </summary>
		internal override void AssignEmptyData()
		{
			var pool = Context.GetService<DataPool>();

			string data = Guid.NewGuid().ToString();
			pool.PushData(data, GetProducerContext(), GenerateEmptyData());
			this.producerKey.Value = data;
		}

        /// <summary>
        /// Columns for this producer come from the pool reference, never from this method.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal override ProducerResult GetColumnsAndProperties()
		{
			throw ExceptionHelper.InvalidOperation("Data should have been pushed.");
		}

		protected override CxxViewResult GetViewResultCore()
		{
            // The cast throws if the pool holds a result of another type for this producer.
            return (CxxViewResult)this.dataReference.Value.ProducerResult;
		}

		internal override void GetAllProducersInTree(HashSet<DataColumnProducer> producers)
		{
			base.GetAllProducersInTree(producers);
			this.OriginalData.GetAllProducersInTree(producers);
		}

		internal override void GetAllProducersInPathTo(DataColumnProducer producer, HashSet<DataColumnProducer> producersInPath)
		{
			// This producer is added before the target check, so the path always includes both
			// this producer and the target.
			producersInPath.Add(this);
			if (ReferenceEquals(producer, this))
			{
				return;
			}

			this.OriginalData.GetAllProducersInPathTo(producer, producersInPath);
		}

        /// <summary>
        /// Without children, returns only this step's entry, with its transformations and
        /// notifications; with children, the input's history comes first and this step is appended
        /// to it.
        /// </summary>
        internal override DataHistoryBuilder GenerateDataHistory(bool includeChildProducers)
		{
			var localPath = DataHistoryBuilder.CreateSelectMenuPath(UIPath.Data.TransformData);
            localPath.AddTransformations(transformations, TransformationNotifications);

			if (includeChildProducers)
			{
                DataHistoryBuilder remote = OriginalData.GenerateDataHistory(includeChildProducers);
                remote.AddNextEntry(localPath);
                GenerateRemovedColumnsEntry(remote);
                return remote;
			}
			else
			{
                GenerateRemovedColumnsEntry(localPath);
                AddColumnOrigins_DebugOnly(localPath);
                return localPath;
			}
		}

        internal override void UpdateConnectionDependent(ManagedDataConnection dataConnection,
            Dictionary<Guid, Guid> virtualJoinViewsIdsToUpdate, HashSet<DataColumnProducer> affectedLeafProducers,
            List<Action> actionsToPerformBeforeLoadingOnDemand)
        {
            OriginalData.UpdateConnectionDependent(dataConnection, virtualJoinViewsIdsToUpdate, affectedLeafProducers, actionsToPerformBeforeLoadingOnDemand);
        }

        internal override bool DependsOnAnyVirtualJoinViewId(HashSet<Guid> virtualJoinViewsIds)
        {
            // We should only check the child since the view in this producer is created from the transformations and 
            // Thus does not depend virtualJoinViewIds directly but through the matching child (based on OriginalView.DataView)
            return OriginalData.DependsOnAnyVirtualJoinViewId(virtualJoinViewsIds);
        }

        internal override bool DependsOnDataConnection(ManagedDataConnection dataConnection)
        {
            return OriginalData.DependsOnDataConnection(dataConnection);
        }

		protected override ICollection<IDependentComponent> GetHardDependenciesCore()
		{
			// Reference equality, so the set holds exactly the OriginalData instance.
			return new HashSet<IDependentComponent>(Elteno.Dxp.Internal.Utilities.Collections.ReferenceEqualityComparer<IDependentComponent>.Default) { this.OriginalData };
		}

		protected override IList<CxxDataColumn> ColumnsCoreCompute()
		{
            return this.dataReference.Value.Columns;
		}

		/// <summary>
		/// Either a new producer key or a change in OriginalData's Columns makes dataReference be
		/// looked up from the pool again; neither reruns the transformations.
		/// </summary>
		protected override Trigger ColumnsCoreTrigger(DocumentNode node)
		{
			return Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(node, PrivatePropertyNames.ProducerKey),
				Trigger.CreateMutablePropertyTrigger<DataColumnProducer>(node, PrivatePropertyNames.OriginalData, DataColumnProducer.PropertyNames.Columns));
		}

		#region serialization implementation

		/// <summary>
		/// Each property is written under its PropertyName, and the deserializing constructor reads
		/// by those names.
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			SerializeProperty(info, context, this.originalData);
			SerializeProperty(info, context, this.producerKey);
			SerializeProperty(info, context, this.transformations);
			SerializeProperty(info, context, this.transformationNotifications);
		}

        protected override void OnConfigure()
		{
			base.OnConfigure();
            // Type ids are resolved after configuration and, through the callback below, again as
            // each transaction completes.
            this.ResolveTypeId();
		}

        protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
		{
			base.DeclareInternalEventHandlers(eventManager);

            this.AddTransactionCompletingCallback(new Executor(this.ResolveTypeId));
		}
		#endregion

		#region private class methods

        private void ResolveTypeId()
        {
            // When no registry service is available, the transformations are left as they are.
            GlobalDataTransformationRegistry registry = Context.GetService<GlobalDataTransformationRegistry>();
            if(registry != null)
            {
                foreach(DataTransformation transformation in transformations)
                {
                    transformation.ResolveTypeId(registry);
                }
            }
        }

        private void InitRuntimeProperties(out RuntimeProperty<Persistence.DataPoolReference> dataReference)
        {
            // Registered under the ColumnsCore name, with ColumnsCoreTrigger deciding when
            // GetDataReference_ must run again.
            CreateRuntimeProperty<Persistence.DataPoolReference>(PropertyNames.ColumnsCore, out dataReference,
                this.ColumnsCoreTrigger,
                GetDataReference_);
        }

        /// <summary>
        /// Runs the cloned transformations in a chain starting from a non-owning reader over the
        /// input view; every connection and reader goes into the collection and is disposed only
        /// after CreateColumnsCore has consumed the final reader.
        /// </summary>
        private void CreateColumns(DataPool pool, DataManager dataManager, DataTable dataTable, CxxSession session,
            GlobalMethodRegistry globalMethodRegistry, bool forceDataPoolReferenceEvaluation)
        {
            DataRowReader readerToUse;
            var importContext = new ImportContext(dataManager);
            using (var disposables = new DisposableCollection())
            {
                readerToUse = CxxViewReader.CreateNonOwningReader(
                    OriginalData.GetViewResult(), null);

                disposables.Add(readerToUse);

                // Clones are run so the stored transformations are not altered during execution;
                // CreateColumnsCore then stores these clones.
                ImmutableList<DataTransformation> clonedTransformations =
                    new ImmutableList<DataTransformation>(transformations.Select(t => t.Clone()));
                try
                {
                    // The lambda reassigns the captured readerToUse, so with two transformations
                    // the input reader feeds T1, T1's output feeds T2, and T2's output reaches
                    // CreateColumnsCore.
                    foreach (DataTransformation transformation in clonedTransformations)
                    {
                        ProgressService.CurrentProgress.ExecuteSubtask(
                            Elteno.Dxp.Internal.Utilities.Localization.Format(Properties.Resources.ProgressForTheTransformation, transformation.Name),
                            () =>
                            {
                                DataTransformationConnection connection = transformation.Connect(importContext, readerToUse);
                                disposables.Add(connection);
                                readerToUse = connection.ExecuteTransformation();
                                disposables.Add(readerToUse);
                            });
                    }
                }
                catch (CanceledException)
                {
                    throw;
                }
                catch (DataException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    throw new ImportException("Failed to execute transformations", e);
                }

                CreateColumnsCore(readerToUse, dataManager, globalMethodRegistry, session, pool, forceDataPoolReferenceEvaluation,
                    clonedTransformations, dataTable, false);
            }
        }

        /// <summary>
        /// Builds the view from the reader, stores the given transformations and their
        /// notifications, reports issues, then pushes the view under a new key.
        /// </summary>
        private void CreateColumnsCore(
            DataRowReader reader, 
            DataManager dataManager, 
            GlobalMethodRegistry globalMethodRegistry, 
            CxxSession session, 
            DataPool pool, 
            bool forceDataPoolReferenceEvaluation, 
            IList<DataTransformation> transformationsWithLoadReports,
            DataTable dataTable,
            bool cloneReports)
        {
            // The reader's result properties are cloned before registration converts their values,
            // so the reader's own copy is left unchanged.
            ResultProperties resultProperties = reader.ResultProperties.Clone();
            DataPropertyRegistry registry = dataManager.Properties;
            registry.ConvertValuesAndRegisterResultPropertiesIfNecessary(resultProperties, true, true, null);
            // Also covers the CreateColumns path, where the final reader comes from a
            // transformation rather than the flow.
            reader.DisableReset(); // Prevent Sticky Reader to be reset.
            PartialDataLoadReport partialReport = new PartialDataLoadReport();
            CxxViewResult viewResult = ColumnFactory.CreateColumns(reader, null, registry.GetStandardProperties(), registry,
                globalMethodRegistry, session, true, partialReport, resultProperties);

            if (cloneReports)
            {
                transformationsWithLoadReports = new List<DataTransformation>(transformationsWithLoadReports.Select(t => t.CloneWithLoadReport()));
            }

            Dictionary<Guid, DataExecutionInfo> transformationNotifications = new Dictionary<Guid, DataExecutionInfo>();
            List<DataExecutionInfo> infos = new List<DataExecutionInfo>();
            foreach (DataTransformation transformation in transformationsWithLoadReports)
            {                
                DataExecutionInfo info = DataExecutionInfo.Create(transformation.LoadReport);
                // If two transformations share an Id, the later one's info overwrites the earlier
                // one in the dictionary, while both are still reported through infos.
                transformationNotifications[transformation.Id] = info;
                infos.Add(info);
            }
            this.transformationNotifications.ReplaceAll(transformationNotifications);

            this.transformations.ReplaceAll(transformationsWithLoadReports);

            DataColumnProducer.ReportIssues(infos, dataManager, dataTable);

            // As in SetNewDataCore, the push happens before the key is set, so the trigger finds
            // the new data.
            string data = Guid.NewGuid().ToString();
            pool.PushData(data, GetProducerContext(), viewResult);

            if (forceDataPoolReferenceEvaluation)
            {
                UpdateProducerKeyAndForceRuntimePropertyEvaluation(data);
            }
            else
            {
                producerKey.Value = data;
            }
        }

        /// <summary>
        /// Reading Value right after the key changes makes the reference be evaluated immediately
        /// instead of on the next access.
        /// </summary>
        private void UpdateProducerKeyAndForceRuntimePropertyEvaluation(string newProducerKey)
        {
            producerKey.Value = newProducerKey;
            
            // Force evaluation of data reference
            _ = dataReference.Value;
        }
        #endregion

        /// <summary>
        /// These names are the persisted property names used to read saved documents, and
        /// ColumnsCoreTrigger listens on ProducerKey and OriginalData.
        /// </summary>
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			public static readonly PropertyName ProducerKey = CreatePropertyName("ProducerKey");
			public static readonly PropertyName OriginalData = CreatePropertyName("OriginalData");
            public static readonly PropertyName Transformations = CreatePropertyName("Transformations");
            public static readonly PropertyName TransformationNotifications = CreatePropertyName("TransformationNotifications");
		}
	}
}
