/*
 * Produces a table's columns by taking the view of a wrapped child producer and dropping the
 * columns that match a stored list of column signatures. Most refresh, persistence, settings and
 * dependency queries are passed straight to the child. This producer's own result is looked up in
 * the DataPool, and its producer key is replaced with a new GUID whenever the result must be
 * recomputed. Three runtime properties chain off that key: dataReference fetches the pool entry,
 * dataColumns wraps that entry's columns, and nameMap indexes them by name. ComputeView is the
 * static step that builds the reduced view from the child's view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.ColumnHeuristics;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Data.Access.Modeling;

namespace Elteno.Dxp.Data.Producers
{
    [Serializable]
    [PersistenceVersion(11, 0)]
    internal sealed class RemoveColumnsColumnProducer : DataColumnProducer
    {
        /// <summary>
        /// Static and stateless: each delegate receives the producer as its node argument, so one
        /// instance serves every RemoveColumnsColumnProducer.
        /// </summary>
        private static readonly StatelessDependencyDeclarer ColumnsTrigger = 
            new StatelessDependencyDeclarer(ColumnsTrigger_);

        private static readonly StatelessPropertyComputer<DataPoolReference> GetDataReference = 
            new StatelessPropertyComputer<DataPoolReference>(GetDataReference_);

        private static readonly StatelessPropertyComputer<IDictionary<string, IDataColumn>> NameMapCompute = 
            new StatelessPropertyComputer<IDictionary<string, IDataColumn>>(NameMapCompute_);

        private static readonly StatelessDependencyDeclarer NameMapTrigger = 
            new StatelessDependencyDeclarer(NameMapTrigger_);

        /// <summary>
        /// Runtime properties are not serialized; InitRuntimeProperties recreates them in both
        /// constructors, and they are recomputed when their triggers fire.
        /// </summary>
        [NonSerialized]
        private readonly RuntimeProperty<DataPoolReference> dataReference;

        [NonSerialized]
        private readonly RuntimeProperty<IDictionary<string, IDataColumn>> nameMap;

        /// <summary>
        /// The child producer whose columns are filtered; replaced through ReplaceChildWith.
        /// </summary>
        private readonly UndoableCrossReferenceProperty<DataColumnProducer> producer;
        /// <summary>
        /// Key for this producer's result; a new GUID is written here each time the result must be
        /// recomputed, which fires ColumnsTrigger_.
        /// </summary>
        private readonly UndoableProperty<string> producerKey;
        /// <summary>
        /// Signatures of the columns to drop; persisted, and the only property watched by
        /// SettingsTrigger.
        /// </summary>
        private readonly UndoableList<DataColumnSignature> removedColumns;

        [NonSerialized]
        private readonly RuntimeProperty<ImmutableList<CachedDataColumn>> dataColumns;

        /// <summary>
        /// The runtime properties are set up after the persisted properties that their triggers
        /// watch (RemovedColumns, Producer and ProducerKey).
        /// </summary>
        public RemoveColumnsColumnProducer(DataColumnProducer originalProducer, IEnumerable<DataColumnSignature> removedColumns)
        {
            CreateProperty(PrivatePropertyNames.RemovedColumns, out this.removedColumns);
            this.removedColumns.AddRange(removedColumns);
            CreateProperty(PrivatePropertyNames.Producer, out producer, originalProducer);
            CreateProperty(PrivatePropertyNames.ProducerKey, out producerKey, Guid.NewGuid().ToString());

            this.InitRuntimeProperties(out dataReference, out nameMap, out dataColumns);
        }

        /// <summary>
        /// Restores only the three persisted properties; the runtime properties are rebuilt, not
        /// read from the stream.
        /// </summary>
        public RemoveColumnsColumnProducer(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            DeserializeProperty(info, context, PrivatePropertyNames.RemovedColumns, out removedColumns);
            DeserializeProperty(info, context, PrivatePropertyNames.Producer, out producer);
            DeserializeProperty(info, context, PrivatePropertyNames.ProducerKey, out producerKey);

            this.InitRuntimeProperties(out dataReference, out nameMap, out dataColumns);
        }

        public override DataPoolReferenceType DataPoolReferenceType
        {
            get { return DataPoolReferenceType.RemoveColumns; }
        }

        public override bool UseStickyData
        {
            get { return true; }
        }

        public override ValidationResult IsValid
        {
            get
            {
                return ValidationResult.Valid;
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

        /// <summary>
        /// Returns a new snapshot on each call, so later edits to removedColumns do not show in a
        /// list that was already returned.
        /// </summary>
        internal ImmutableList<DataColumnSignature> RemovedColumns
        {
            get
            {
                return new ImmutableList<DataColumnSignature>(removedColumns);
            }
        }

        /// <summary>
        /// Taken from the view cached in the DataPool entry, not from the child producer.
        /// </summary>
        public override ResultProperties ResultProperties
        {
            get { return GetViewResult().ResultProperties; }
        }

        public override bool ReloadDataForEachUser
        {
            get
            {
                return false;
            }

            set
            {
                // Setting this property always throws; the getter always reports false.
                throw ExceptionHelper.NotSupported("Reload data for each user is not supported for this producer.");
            }
        }

        public override string DisplayString
        {
            get
            {
                return string.Empty;
            }
        }

        [DoNotUseOutsideAssembly]
        public override string ProducerKey
        {
            get
            {
                return producerKey.Value;
            }
        }

        public override bool SavePersistentData
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Asks the DataPool whether it holds data for this producer.
        /// </summary>
        public override bool HasData
        {
            get { return Context.GetService<DataPool>().HasData(this); }
        }

        public override bool IsLeafProducer
        {
            get { return false; }
        }

        internal DataColumnProducer Producer
        {
            get { return producer.Value; }
        }

        /// <summary>
        /// Only a change to RemovedColumns counts as a settings change; a change of child or key
        /// does not fire this trigger.
        /// </summary>
        protected override Trigger SettingsTrigger
        {
            get
            {
                return Trigger.CreatePropertyTrigger(this, PrivatePropertyNames.RemovedColumns);
            }
        }

        private IEnumerable<CachedDataColumn> Columns
        {
            get
            {
                return dataColumns.Value;
            }
        }

        public override bool CanUseLinkedData()
        {
            return Producer.CanUseLinkedData();
        }

        public override bool IsRefreshable(bool refreshEmbeddedSources)
        {
            return Producer.IsRefreshable(refreshEmbeddedSources);
        }

        /// <summary>
        /// Lists the child chain's refreshable producers and then adds this producer after them,
        /// but only when that list is non-empty. If the child returns nothing, the result is empty.
        /// </summary>
        public override ICollection<DataColumnProducer> GetRefreshableProducers(bool refreshEmbeddedSources)
        {
            var list = new List<DataColumnProducer>();
            list.AddRange(Producer.GetRefreshableProducers(refreshEmbeddedSources));
            if (list.Count > 0)
            {
                list.Add(this);
            }

            return list;
        }

        public override void AddPersistentData(PersistentDataContainerBuilder container, bool topEmbedded, bool isFrozenChild)
        {
            // Embedded source data is added only at the top level; the child is always asked to
            // add its own data.
            if (topEmbedded)
            {
                AddEmbeddedSourceDataIfTopProducer(container);
            }

            Producer.AddPersistentData(container, topEmbedded, isFrozenChild);
        }

        public override bool CanProducerBeRefreshed(DataColumnProducer dataColumnProducer)
        {
            // When asked about itself, the answer depends on whether the child has data; any other
            // producer is looked up through the child.
            return this == dataColumnProducer ?
                Producer.HasData : 
                Producer.CanProducerBeRefreshed(dataColumnProducer);
        }

        public override bool ContainsProducer(DataColumnProducer dataColumnProducer)
        {
            return this == dataColumnProducer || Producer.ContainsProducer(dataColumnProducer);
        }

        public override bool HasEditableSettings(bool topEmbedded)
        {
            return Producer.HasEditableSettings(topEmbedded);
        }

        public override bool EditSettings(bool topEmbedded)
        {
            return Producer.EditSettings(topEmbedded);
        }

        public override HashSet<DataColumnProducer> GetProducersThatAllowsReloadForEachUser()
        {
            return Producer.GetProducersThatAllowsReloadForEachUser();
        }

        /// <summary>
        /// Enumerates the cached columns that are left after removal, with heuristics applied where
        /// DataColumnsCompute ran them.
        /// </summary>
        public override IEnumerator<IDataColumn> GetEnumerator()
        {
            return dataColumns.Value.GetEnumerator();
        }

        /// <summary>
        /// Renews the key and recomputes this producer's view without refreshing the child.
        /// </summary>
        public override void RefreshThisProducerOnly()
        {
            this.UpdateProducerKeyAndForceRuntimePropertyEvaluation();
        }

        /// <summary>
        /// The body is an iterator, so the key renewal runs only when the caller enumerates the
        /// result; it then yields no prompts.
        /// </summary>
        public override IEnumerable<PromptRequest> RefreshSynchronously(DataLoadSettings loadSettings)
        {
            this.UpdateProducerKeyAndForceRuntimePropertyEvaluation();

            yield break;
        }

        /// <summary>
        /// Runs as one InternalTransaction: it stores the key returned by AddClonedViewToDataPool,
        /// reports the notification issues, and then reads dataReference. If the pool has no entry
        /// for the new key, it throws inside the transaction.
        /// </summary>
        public void SetNewData(ProducerReadyResult result)
        {
            InternalTransaction(delegate
            {
                producerKey.Value = result.AddClonedViewToDataPool();
                ReportIssuesForAttachedProducer(result.NotificationServiceInformation);

                if (dataReference.Value == null)
                {
                    throw new InvalidOperationException("The data reference should not be null.");
                }
            });
        }

        /// <summary>
        /// The child is refreshed first. This producer renews its key only when the child finished
        /// without an exception and reported a change; the original continuation is called
        /// afterwards in every case, with the child's arguments.
        /// </summary>
        public override IEnumerable<PromptRequest> Refresh(Func<Exception, bool, ViewHandle, IEnumerable<PromptRequest>> continuation, bool callContinuationAsync, Predicate<DataColumnProducer> isLeafAffected, ViewHandle primaryKeyTable, bool refreshEmbeddedSources, DataLoadSettings loadSettings)
        {
            return Producer.Refresh(delegate(Exception exception, bool changed, ViewHandle primaryKeys)
            {
                if (exception == null && changed)
                {
                    this.UpdateProducerKeyAndForceRuntimePropertyEvaluation();
                }

                return continuation(exception, changed, primaryKeys);
            }, callContinuationAsync, isLeafAffected, primaryKeyTable, refreshEmbeddedSources, loadSettings);
        }

        public override bool TryGetColumn(string name, out IDataColumn column)
        {
            // nameMap uses the default Dictionary comparer, so the name lookup is ordinal and
            // case-sensitive.
            return nameMap.Value.TryGetValue(name, out column);
        }

        public override HashSet<DataColumnProducer> GetAllFrozenChildren()
        {
            return Producer.GetAllFrozenChildren();
        }

        internal override T Accept<T>(IDataColumnProducerVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        internal override void Accept(IDataColumnProducerVisitor visitor)
        {
            visitor.Visit(this);
        }

        /// <summary>
        /// A new key is chosen first, so the empty data is pushed under that key and not under the
        /// previous result's key.
        /// </summary>
        internal override void AssignEmptyData()
        {
            DataPool dataPool = Context.GetService<DataPool>();
            this.producerKey.Value = Guid.NewGuid().ToString();
            dataPool.PushData(this.ProducerKey, this.GetProducerContext(), this.GenerateEmptyData());
        }

        /// <summary>
        /// With child producers included, the removal entry is appended to the child's history.
        /// Without them, the history holds only this step, under the ColumnProperties menu path.
        /// </summary>
        internal override DataHistoryBuilder GenerateDataHistory(bool includeChildProducers)
        {
            if (includeChildProducers)
            {
                DataHistoryBuilder historyBuilder = Producer.GenerateDataHistory(includeChildProducers);

                DataColumnProducer.GenerateRemovedColumnsEntry(historyBuilder, removedColumns);

                return historyBuilder;
            }
            else
            {
                var historyBuilder = DataHistoryBuilder.CreateMenuPath(UIPath.Data.ColumnProperties);

                historyBuilder.AddNames(Resources.DataTableHistory_RemoveColumns, removedColumns);

                return historyBuilder;
            }
        }

        internal override void GetAllProducersInTree(HashSet<DataColumnProducer> producers)
        {
            // This producer is added before it recurses into the child, so the set holds the whole
            // chain from here down.
            producers.Add(this);
            Producer.GetAllProducersInTree(producers);
        }

        internal override void GetAllProducersInPathTo(DataColumnProducer producer, HashSet<DataColumnProducer> producersInPath)
        {
            // This producer is added even when it is the target itself; the walk stops there and
            // does not descend into the child.
            producersInPath.Add(this);

            if (this == producer)
            {
                return;
            }

            Producer.GetAllProducersInPathTo(producer, producersInPath);
        }

        /// <summary>
        /// Succeeds only if the child reports an origin column, this producer has data, and that
        /// column survived the removal. Otherwise columnName is reset to null, even if the child
        /// had set it.
        /// </summary>
        public override bool TryGetAddRowsOriginColumn(out string columnName)
        {
            if (Producer.TryGetAddRowsOriginColumn(out columnName)
                && HasData
                && TryGetColumn(columnName, out IDataColumn _))
            {
                return true;
            }

            columnName = null;
            return false;
        }

        internal override ProducerResult GetColumnsAndProperties()
        {
            // Computes the reduced view directly from the child's current view and the stored
            // signatures, using the session services from Context.
            return ComputeView(Producer.GetViewResult(), RemovedColumns, Context.GetService<GlobalMethodRegistry>(), Context.GetService<CxxSession>());
        }

        /// <summary>
        /// Builds one signature per input column and matches the signatures against the removed
        /// list. The kept columns, in their input order, go into a new view. Every call increments
        /// a performance counter.
        /// </summary>
        internal static CxxViewResult ComputeView(CxxViewResult inputView, ImmutableList<DataColumnSignature> removedColumns,
            GlobalMethodRegistry globalMethodRegistry, CxxSession session)
        {
            CorePerformanceCounters.Data.IncrementRemoveColumnsExecutionCount();

            List<DataColumnSignature> originalColumns = new List<DataColumnSignature>();
            Dictionary<CxxDataColumn, DataColumnSignature> columnToSignatureMap = new Dictionary<CxxDataColumn, DataColumnSignature>();

            foreach (CxxDataColumn column in inputView.Columns)
            {
                DataColumnSignature columnSignature = new DataColumnSignature(column);

                originalColumns.Add(columnSignature);
                // Keeps the exact signature instance made for each column, so the second loop can
                // test membership in columnsToKeep with those same objects.
                columnToSignatureMap[column] = columnSignature;
            }

            // The flags require the data type to match as well as the identity, and they allow the
            // column producer name to be used where it applies. Only columnsToKeep decides which
            // columns stay.
            DataColumnSignature.Match(originalColumns, removedColumns, DataColumnSignature.MatchBehavior.DataTypeMustMatch | DataColumnSignature.MatchBehavior.UseColumnProducerNameIfApplicable,
                out Dictionary<DataColumnSignature, DataColumnSignature> matchedColumns, out HashSet<DataColumnSignature> columnsToKeep, out _);

            CxxColumnManager columnManager = new CxxColumnManager(session);

            ImmutableListBuilder<string> newNames = new ImmutableListBuilder<string>();
            ImmutableListBuilder<CxxColumnId> newIds = new ImmutableListBuilder<CxxColumnId>();
            ImmutableListBuilder<ImmutableDataColumnProperties> newPropertiesList = new ImmutableListBuilder<ImmutableDataColumnProperties>();
            ImmutableListBuilder<ColumnOrigin> newOriginsList = new ImmutableListBuilder<ColumnOrigin>();

            // The second pass keeps the input order and fills the four builders in step, so index
            // i of each describes the same column. For example, input A, B, C with B removed gives
            // names [A, C] together with A's and C's ids, properties and origins.
            foreach (CxxDataColumn column in inputView.Columns)
            {
                if (columnsToKeep.Contains(columnToSignatureMap[column]))
                {
                    newNames.Add(column.Properties.Name);
                    newIds.Add(column.Id);
                    newPropertiesList.Add(column.Properties);
                    newOriginsList.Add(column.ColumnOrigin);
                }
            }

            CxxTableId table;
            // If every column was removed, a new empty table is built. Otherwise the input view's
            // table is cloned; the kept column ids are still those of the input view.
            if (newNames.Count == 0)
            {
                using (var tableBuilder = new CxxTableBuilder(session))
                {
                    table = tableBuilder.BuildTable();
                }
            }
            else
            {
                CxxCreateViewResult inputViewResult = inputView.View;
                table = columnManager.CloneTable(inputViewResult.ViewId);
            }

            // Each computation gets a view name made unique by a new GUID. The result properties
            // are cloned from the input view, so they are not shared with it.
            var result = new CxxCreateViewResult("RemoveColumns" + Guid.NewGuid(), table, newNames.Build(), newIds.Build(), newPropertiesList.Build(), newOriginsList.Build());
            return new CxxViewResult(result, inputView.ResultProperties.Clone(), session, globalMethodRegistry, false, null, null);
        }

        internal override ColumnProducerContext GetProducerContext()
        {
            // When the child has a result key, the context is built from that key; otherwise a
            // plain context is returned.
            string resultKey = Producer.ResultKey;
            if (resultKey != null)
            {
                return new ResultKeyBasedProducerContext(new[] { resultKey });
            }

            return new ColumnProducerContext();
        }

        protected override void OnConfigure()
        {
            base.OnConfigure();

            // Reading dataReference here forces its evaluation once the base configuration is
            // done, and it throws if the pool holds no entry for this producer.
            if (dataReference.Value == null)
            {
                throw new InvalidOperationException("The data reference should not be null.");
            }
        }

        internal override CxxViewResult GetViewResult()
        {
            // Reads the DataPool entry through dataReference and casts its result to
            // CxxViewResult; ResultProperties goes through this method.
            return (CxxViewResult)dataReference.Value.ProducerResult;
        }

        internal override HashSet<string> RemoveErroneusExternalIdsPre50()
        {
            return Producer.RemoveErroneusExternalIdsPre50();
        }

        internal override void HandleColumnRemoval(IEnumerable<DataColumnSignature> removedColumns)
        {
        }

        internal override void UpdateConnectionDependent(ManagedDataConnection dataConnection, 
            Dictionary<Guid, Guid> virtualJoinViewsIdsToUpdate, 
            HashSet<DataColumnProducer> affectedLeafProducers,
            List<Action> actionsToPerformBeforeLoadingOnDemand)
        {
            Producer.UpdateConnectionDependent(dataConnection, virtualJoinViewsIdsToUpdate, affectedLeafProducers, actionsToPerformBeforeLoadingOnDemand);
        }

        internal override bool DependsOnAnyVirtualJoinViewId(HashSet<Guid> virtualJoinViewsIds)
        {
            return Producer.DependsOnAnyVirtualJoinViewId(virtualJoinViewsIds);
        }

        internal override bool DependsOnDataConnection(ManagedDataConnection dataConnection)
        {
            return Producer.DependsOnDataConnection(dataConnection);
        }

        internal override bool ReplaceChildWith(DataColumnProducer oldChild, DataColumnProducer newChild)
        {
            // A direct child is swapped in place and then the key is renewed. A replacement deeper
            // in the chain is delegated to the child, and this producer refreshes only if that
            // replacement succeeded.
            if (oldChild == Producer)
            {
                this.producer.Value = newChild;
                this.RefreshThisProducerOnly();
                return true;
            }

            bool result = Producer.ReplaceChildWith(oldChild, newChild);
            if (result)
            {
                this.RefreshThisProducerOnly();
            }

            return result;
        }

        protected override ICollection<IDependentComponent> GetHardDependenciesCore()
        {
            // Uses reference equality, so the set holds exactly the current child object whatever
            // its Equals does.
            return new HashSet<IDependentComponent>(ReferenceEqualityComparer<IDependentComponent>.Default)
            {
                Producer
            };
        }

        /// <summary>
        /// Writes the same three properties that the deserialization constructor reads.
        /// </summary>
        protected override void GetObjectData (SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData (info, context);
            SerializeProperty (info, context, removedColumns);
            SerializeProperty (info, context, producer);
            SerializeProperty (info, context, producerKey);
        }

        public new abstract class PropertyNames : DataColumnProducer.PropertyNames
        {
            protected PropertyNames()
            {
            }
        }

        /// <summary>
        /// Names for the persisted properties and for the private runtime properties. Columns
        /// itself comes from the public PropertyNames.
        /// </summary>
        new private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            protected PrivatePropertyNames()
            {
            }

            public static readonly PropertyName NameMap = CreatePropertyName("NameMap");
            public static readonly PropertyName Producer = CreatePropertyName("Producer");
            public static readonly PropertyName ProducerKey = CreatePropertyName("ProducerKey");
            public static readonly PropertyName RemovedColumns = CreatePropertyName("RemovedColumns");
            public static readonly PropertyName DataColumns = CreatePropertyName("DataColumns");
        }

        private static Trigger ColumnsTrigger_(DocumentNode node)
        {
            // dataReference must be recomputed when RemovedColumns or ProducerKey changes on this
            // node, or when the Columns of the current child change. The mutable trigger follows
            // Producer, so after a child is replaced, the new child's Columns is watched.
            RemoveColumnsColumnProducer removeColumnProducer = (RemoveColumnsColumnProducer)node;
            Trigger localRemovedColumnsAndProducerKey = Trigger.CreatePropertyTrigger(
                removeColumnProducer, PrivatePropertyNames.RemovedColumns, PrivatePropertyNames.ProducerKey);
            Trigger columns = Trigger.CreateMutablePropertyTrigger(
                removeColumnProducer, PrivatePropertyNames.Producer, delegate(DataColumnProducer p)
                {
                    return Trigger.CreatePropertyTrigger(p, PropertyNames.Columns);
                });

            return Trigger.CreateCompositeTrigger(localRemovedColumnsAndProducerKey, columns);
        }

        private static DataPoolReference GetDataReference_(DocumentNode node)
        {
            // Looks the entry up in the DataPool by this producer and its reference type,
            // RemoveColumns.
            DataColumnProducer column = (DataColumnProducer)node;

            return column.Context.GetService<DataPool>().GetData(column, column.DataPoolReferenceType);
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException if two of the remaining columns share a name.
        /// </summary>
        private static IDictionary<string, IDataColumn> NameMapCompute_(DocumentNode node)
        {
            RemoveColumnsColumnProducer removeColumnProducer = (RemoveColumnsColumnProducer)node;
            var result = new Dictionary<string, IDataColumn>();

            foreach (CachedDataColumn column in removeColumnProducer.Columns)
            {
                result.Add(column.Properties.Name, column);
            }

            return result;
        }

        /// <summary>
        /// Watches Columns, the name that dataReference is registered under, so nameMap is rebuilt
        /// after dataReference changes.
        /// </summary>
        private static Trigger NameMapTrigger_(DocumentNode node)
        {
            return Trigger.CreatePropertyTrigger(node, PropertyNames.Columns);
        }

        private static Trigger DataColumnsTrigger(DocumentNode node)
        {
            // Also watches Columns, so dataColumns follows each new dataReference value.
            return Trigger.CreatePropertyTrigger(node, PropertyNames.Columns);
        }

        private static ImmutableList<CachedDataColumn> DataColumnsCompute(DocumentNode node)
        {
            RemoveColumnsColumnProducer producer = (RemoveColumnsColumnProducer)node;
            // Don't call producer.Columns here, it is an infinite loop.
            IList<CxxDataColumn> columns = producer.dataReference.Value.Columns;
            // Heuristics run only when this is not a table producer, or when it is the top
            // producer of its DataTable; otherwise the pool's columns are wrapped as they are.
            if (!producer.IsTableProducer || producer.Context.GetAncestor<DataTable>().Producer == producer)
            {
                ColumnHeuristicsRegistry heuristicRegistry = producer.Context.GetService<ColumnHeuristicsRegistry>();
                GlobalMethodRegistry methodRegistry = producer.Context.GetService<GlobalMethodRegistry>();
                CxxSession session = producer.Context.GetService<CxxSession>();
                columns = heuristicRegistry.ComputeHeuristics(methodRegistry, session, columns);
            }

            // Each column is wrapped in a CachedDataColumn, and the list is frozen as immutable.
            return new ImmutableList<CachedDataColumn>(columns.Select(c => new CachedDataColumn(c)));
        }

        private void InitRuntimeProperties(out RuntimeProperty<DataPoolReference> dataReference,
                                               out RuntimeProperty<IDictionary<string, IDataColumn>> nameMap,
                                               out RuntimeProperty<ImmutableList<CachedDataColumn>> dataColumns)
        {
            // dataReference is registered under the public Columns name, which the triggers of
            // nameMap and dataColumns watch; that makes them its dependents.
            CreateRuntimeProperty(PropertyNames.Columns, out dataReference, ColumnsTrigger, GetDataReference);
            CreateRuntimeProperty(PrivatePropertyNames.NameMap, out nameMap, NameMapTrigger, NameMapCompute);
            CreateRuntimeProperty(PrivatePropertyNames.DataColumns, out dataColumns, DataColumnsTrigger, DataColumnsCompute);
        }

        private void UpdateProducerKeyAndForceRuntimePropertyEvaluation()
        {
            // Writing a new GUID changes ProducerKey, which fires ColumnsTrigger_ and invalidates
            // dataReference and its dependents.
            producerKey.Value = Guid.NewGuid().ToString();

            // ensure the new data is computed now.
            _ = this.dataReference.Value;
        }
    }
}
