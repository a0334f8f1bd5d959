/*
 * Presents a captured column on top of a base producer as a producer that never refreshes,
 * validates or edits. The constructor snapshots the column's id, properties and origin and assigns
 * a GUID key. Columns, the view result and result properties all come from a runtime property that
 * fetches a DataPool entry by producer; it is re-evaluated when the base producer reference or
 * that producer's Columns change. GetColumnsAndProperties builds the table from the base
 * producer's view with the captured column appended. Tree, path, dependency and connection queries
 * all pass through to the base producer.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Hierarchies;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Producers
{
    /// <summary>
    /// Defines a producer which encapsulates a frozen column. That is, a column that we no longer compute.
    /// </summary>
    [Serializable, DoNotUseOutsideAssembly, PersistenceVersion(10, 10)]
    internal sealed class FrozenColumnProducer : FilteredColumnProducer
    {
        #region PropertyNames
        /// <summary>
        /// Constants used to refer to properties on a <see cref="FrozenColumnProducer"/> object.
        /// </summary>
        public abstract class PropertyNames : FilteredColumnProducer.PropertyNames { }

        /// <summary>
        /// Keys for this class's own properties, used both when the properties are created and when
        /// they are serialized; they are not exposed through the public PropertyNames.
        /// </summary>
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            public static readonly PropertyName ProducerKey = CreatePropertyName("ProducerKey");
            public static readonly PropertyName BaseProducer = CreatePropertyName("BaseProducer");

            public static readonly PropertyName FrozenColumnId = CreatePropertyName("FrozenColumnId");
            public static readonly PropertyName FrozenColumnProperties = CreatePropertyName("FrozenColumnProperties");
            public static readonly PropertyName FrozenColumnOrigin = CreatePropertyName("FrozenColumnOrigin");
        }
        #endregion

        #region Fields and properties

        /// <summary>
        /// A GUID string set at construction and replaced in AssignEmptyData; ProducerKey returns
        /// it and AssignEmptyData pushes data into the DataPool under it.
        /// </summary>
        private readonly UndoableProperty<string> producerKey;
        /// <summary>
        /// The one producer beneath this one; it is the only hard dependency, and its Columns
        /// property drives the trigger of the data reference.
        /// </summary>
        private readonly UndoableCrossReferenceProperty<DataColumnProducer> baseProducer;
        /// <summary>
        /// The captured column's properties; this and the next two fields are null after
        /// deserialization in the Persistence state, and GetColumnsAndProperties then appends no
        /// extra column.
        /// </summary>
        private readonly ImmutableDataColumnProperties frozenColumnProperties;
        private readonly CxxColumnId frozenColumnId;
        private readonly ColumnOrigin frozenColumnOrigin;

        /// <summary>
        /// Not serialized; both constructors rebuild it through InitRuntimeProperties.
        /// </summary>
        [NonSerialized]
        private readonly RuntimeProperty<DataPoolReference> dataReference;

        /// <summary>
        /// Static delegates shared by every instance and handed to CreateRuntimeProperty, so each
        /// instance computes its data reference the same way.
        /// </summary>
        private static readonly StatelessPropertyComputer<DataPoolReference> GetDataReference = GetDataReference_;
        private static readonly StatelessDependencyDeclarer ReferenceTrigger = ReferenceTrigger_;

        #endregion

        #region Construction

        public FrozenColumnProducer(CxxDataColumn frozenColumn, DataColumnProducer baseProducer)
        {
            // Both arguments are required; the column is read at once and the base producer
            // becomes the permanent child.
            Robustness.ValidateArgumentNotNull("frozenColumn", frozenColumn);
            Robustness.ValidateArgumentNotNull("baseProducer", baseProducer);

            CreateReadOnlyProperty(FrozenColumnProducer.PrivatePropertyNames.FrozenColumnId, frozenColumn.Id, out this.frozenColumnId);
            // The properties are copied into an immutable snapshot, so later edits through the
            // live column do not reach this producer.
            CreateReadOnlyProperty(FrozenColumnProducer.PrivatePropertyNames.FrozenColumnProperties, new ImmutableDataColumnProperties(frozenColumn.Properties), out this.frozenColumnProperties);
            CreateReadOnlyProperty(FrozenColumnProducer.PrivatePropertyNames.FrozenColumnOrigin, frozenColumn.ColumnOrigin, out this.frozenColumnOrigin);
            CreateProperty(FrozenColumnProducer.PrivatePropertyNames.BaseProducer, out this.baseProducer, baseProducer);
            CreateProperty(FrozenColumnProducer.PrivatePropertyNames.ProducerKey, out this.producerKey, System.Guid.NewGuid().ToString());
            // The runtime property is created last, after the base producer property that its
            // trigger observes.
            this.InitRuntimeProperties(out this.dataReference);
        }

        private FrozenColumnProducer(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // Only outside the Persistence state are the captured column's id, properties and
            // origin read back; GetObjectData writes them under the same condition, so in that
            // state they stay null.
            if (context.State != StreamingContextStates.Persistence)
            {
                DeserializeReadOnlyProperty(info, context, FrozenColumnProducer.PrivatePropertyNames.FrozenColumnId, out this.frozenColumnId);
                DeserializeReadOnlyProperty(info, context, FrozenColumnProducer.PrivatePropertyNames.FrozenColumnProperties, out this.frozenColumnProperties);
                DeserializeReadOnlyProperty(info, context, FrozenColumnProducer.PrivatePropertyNames.FrozenColumnOrigin, out this.frozenColumnOrigin);
            }
            else
            {
                this.frozenColumnId = null;
                this.frozenColumnProperties = null;
                this.frozenColumnOrigin = null;
            }
            
            // Base producer and key are read in every state, matching the two unconditional writes
            // in GetObjectData.
            DeserializeProperty(info, context, FrozenColumnProducer.PrivatePropertyNames.BaseProducer, out this.baseProducer);
            DeserializeProperty(info, context, FrozenColumnProducer.PrivatePropertyNames.ProducerKey, out this.producerKey);
            this.InitRuntimeProperties(out this.dataReference);
        }

        #endregion

        #region IDataColumnProducer implementation

        public override DataPoolReferenceType DataPoolReferenceType
        {
            // GetDataReference_ passes this value to DataPool.GetData, so the pool entry is looked
            // up as frozen data.
            get { return DataPoolReferenceType.Frozen; }
        }

        public override ValidationResult IsValid
        {
            get { return ValidationResult.Valid; }
        }

        public override bool IsRefreshableByNeed
        {
            get { return false; }
        }

        public override bool NeedsRefresh
        {
            get { return false; }
        }

        public override bool ReloadDataForEachUser
        {
            get
            {
                return false;
            }
            // The getter always reports false, and any attempt to switch per-user reloading on is
            // rejected.
            set
            {
                throw ExceptionHelper.NotSupported("Reload data for each user is not supported for this producer.");
            }
        }

        public override string DisplayString
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Reading Value evaluates the runtime property, so result properties come from the stored
        /// pool entry rather than from the base producer.
        /// </summary>
        public override ResultProperties ResultProperties { get { return this.dataReference.Value.ResultProperties; } }

        public override bool UseStickyData
        {
            get { return true; }
        }

        public override string ProducerKey
        {
            get { return this.producerKey.Value; }
        }

        public override bool SavePersistentData
        {
            get { return true; }
        }

        /// <summary>
        /// Asks the DataPool whether it holds an entry for this producer; CanUseLinkedData and
        /// AddPersistentData both rely on this.
        /// </summary>
        public override bool HasData { get { return this.Context.GetService<DataPool>().HasData(this); } }

        public override bool IsLeafProducer
        {
            get { return false; }
        }

        internal DataColumnProducer BaseProducer
        {
            get { return this.baseProducer.Value; }
        }

        public override bool CanUseLinkedData()
        {
            return this.HasData;
        }

        public override HashSet<DataColumnProducer> GetProducersThatAllowsReloadForEachUser()
        {
            return new HashSet<DataColumnProducer>();
        }

        public override bool IsRefreshable(bool refreshEmbeddedSources)
        {
            return false;
        }
        
        public override ICollection<DataColumnProducer> GetRefreshableProducers(bool refreshEmbeddedSources)
        {
            return new DataColumnProducer[] {};
        }

        /// <summary>
        /// Every producer in the base producer's tree counts as a frozen child of this one.
        /// </summary>
        public override HashSet<DataColumnProducer> GetAllFrozenChildren()
        {
            return BaseProducer.AllProducersInTree;
        }
        
        /// <summary>
        /// Three cases: when top embedded, embedded data is added only if this is the top producer;
        /// when not top embedded and not itself a frozen child, the pool must hold data or the save
        /// fails; a frozen child adds nothing itself. The base producer is always visited with
        /// isFrozenChild set to true.
        /// </summary>
        public override void AddPersistentData(PersistentDataContainerBuilder container, bool topEmbedded, bool isFrozenChild)
        {
            if (topEmbedded)
            {
                this.AddEmbeddedSourceDataIfTopProducer(container);
            }
            else if (!isFrozenChild)
            {
                if (!this.HasData)
                {
                    throw ExceptionHelper.InvalidOperation("Trying to save non-existing embedded data for producer of type {0}", this.GetType().Name);
                }
                container.AddEmbeddedSourceData(this);
            }
            this.BaseProducer.AddPersistentData(container, topEmbedded, true);
        }

        /// <summary>
        /// Succeeds only when the base producer names an origin column, this producer has data, and
        /// that column exists here; otherwise the out name is reset to null.
        /// </summary>
        public override bool TryGetAddRowsOriginColumn(out string columnName)
        {
            IDataColumn idc;
            if (this.BaseProducer.TryGetAddRowsOriginColumn(out columnName) && this.HasData &&
                this.TryGetColumn(columnName, out idc))
            {
                return true;
            }
            columnName = null;
            return false;
        }

        public override bool HasEditableSettings(bool topEmbedded)
        {
            return false;
        }

        public override bool EditSettings(bool topEmbedded)
        {
            throw ExceptionHelper.NotSupported("Editing settings is not supported for this producer.");
        }

        public override IEnumerable<PromptRequest> RefreshSynchronously(DataLoadSettings loadSettings)
        {
            throw ExceptionHelper.InvalidOperation("Cannot be refreshed");
        }

        /// <summary>
        /// A producer is contained if the base class finds it or it lies anywhere under the base
        /// producer.
        /// </summary>
        public override bool ContainsProducer(DataColumnProducer producer)
        {
            return base.ContainsProducer(producer) || this.BaseProducer.ContainsProducer(producer);
        }

        #endregion

        #region IDataColumnProducerVisitable implementation

        internal override T Accept<T>(IDataColumnProducerVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        internal override void Accept(IDataColumnProducerVisitor visitor)
        {
            visitor.Visit(this);
        }
        #endregion

        #region DataProducer Overrides

        /// <summary>
        /// The key changes before the push, so the empty data is stored under a new key, not the
        /// one in use before.
        /// </summary>
        internal override void AssignEmptyData()
        {
            DataPool dataPool = Context.GetService<DataPool>();
            producerKey.Value = System.Guid.NewGuid().ToString();
            dataPool.PushData(ProducerKey, GetProducerContext(), GenerateEmptyData());
        }

        protected override CxxViewResult GetViewResultCore()
        {
            // The pool entry's producer result is cast to CxxViewResult, so it must have been
            // stored as one.
            return (CxxViewResult)this.dataReference.Value.ProducerResult;
        }

        internal override bool ReplaceChildWith(DataColumnProducer oldChild, DataColumnProducer newChild)
        {
            throw new InvalidOperationException("Cannot replace producers in a frozen producer");
        }

        internal override HashSet<string> RemoveErroneusExternalIdsPre50()
        {
            return new HashSet<string>();
        }

        /// <summary>
        /// Builds a table from the base producer's current view, with the captured column appended
        /// as the last column. For base columns A and B and captured column F, names come out as
        /// [A, B, F].
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal override ProducerResult GetColumnsAndProperties()
        {
            CxxSession session = Context.GetService<CxxSession>();
            GlobalMethodRegistry registry = Context.GetService<GlobalMethodRegistry>();
            CxxColumnManager columnManager = new CxxColumnManager(session);

            CxxViewResult baseResult = this.BaseProducer.GetViewResult();

            ImmutableListBuilder<string> allColumnNames = new ImmutableListBuilder<string>(new string[0]);
            ImmutableListBuilder<CxxColumnId> allColumnIds = new ImmutableListBuilder<CxxColumnId>(new CxxColumnId[0]);
            ImmutableListBuilder<ImmutableDataColumnProperties> allColumnProperties = new ImmutableListBuilder<ImmutableDataColumnProperties>(new ImmutableDataColumnProperties[0]);
            ImmutableListBuilder<ColumnOrigin> allColumnOrigins = new ImmutableListBuilder<ColumnOrigin>(new ColumnOrigin[0]);

            
            // The four lists stay parallel: entry i of each describes the same column.
            foreach (CxxDataColumn column in baseResult.Columns)
            {
                allColumnNames.Add(column.Properties.Name);
                allColumnIds.Add(column.Id);
                allColumnProperties.Add(column.Properties);
                allColumnOrigins.Add(column.ColumnOrigin);
            }

            CxxTableId tableId;
            // The empty table is built and its builder disposed before a column is added through
            // the column manager.
            if (allColumnNames.Count == 0)
            {
                //If the base result has no columns we want a table which only contains the frozen column, so we create an empty one.
                using (CxxTableBuilder builder = new CxxTableBuilder(session))
                {
                    tableId = builder.BuildTable();
                }

                if (this.frozenColumnProperties != null)
                {
                    // The empty table receives a copy of the captured column, so the listed id is
                    // the copy's id, not frozenColumnId.
                    CxxColumnId cloneId = columnManager.AddColumnCopy(tableId, this.frozenColumnId);
                    allColumnNames.Add((string)this.frozenColumnProperties.GetProperty(DataColumnProperties.DefaultProperties.Name));
                    allColumnIds.Add(cloneId);
                    allColumnProperties.Add(this.frozenColumnProperties);
                    allColumnOrigins.Add(this.frozenColumnOrigin);
                }
            }
            else
            {
                // With base columns present, the base view's table is cloned and the captured
                // column is listed under its original id, not as a copy.
                tableId = columnManager.CloneTable(baseResult.View.ViewId);

                // The null check covers the Persistence-state case; with an empty base it leaves a
                // table with no columns.
                if (this.frozenColumnProperties != null)
                {
                    allColumnNames.Add((string)this.frozenColumnProperties.GetProperty(DataColumnProperties.DefaultProperties.Name));
                    allColumnIds.Add(this.frozenColumnId);
                    allColumnProperties.Add(this.frozenColumnProperties);
                    allColumnOrigins.Add(this.frozenColumnOrigin);
                }
            }

            // The table id serves as both the low-level representation and the view id, and no
            // execution info or error codes are reported.
            CxxCreateViewResult result = new CxxCreateViewResult(tableId.LowLevelRepresentation, tableId, allColumnNames.Build(), allColumnIds.Build(), allColumnProperties.Build(), allColumnOrigins.Build(), CxxQueryExecutionInfoCodes.None, CxxQueryExecutionErrorCodes.None);

            // Result properties here come from the base producer, while the ResultProperties
            // property reads the pool entry.
            return new CxxViewResult(result, this.BaseProducer.ResultProperties, session, registry);
        }

        /// <summary>
        /// With children included, the freeze entry is appended after the base producer's history
        /// and that whole chain is returned; without, only the freeze entry. In both cases the
        /// removed-columns entry is added to the freeze entry.
        /// </summary>
        internal override DataHistoryBuilder GenerateDataHistory(bool includeChildProducers)
        {
            DataHistoryBuilder frozenColumnEntry =
                DataHistoryBuilder.CreateMenuPath(Resources.DataTableHistory_FreezeColumnsMenuPath);

            if (includeChildProducers)
            {
                DataHistoryBuilder baseHistory = this.BaseProducer.GenerateDataHistory(includeChildProducers);
                baseHistory.AddNextEntry(frozenColumnEntry);
                this.GenerateRemovedColumnsEntry(frozenColumnEntry);
                return baseHistory;
            }
            else
            {
                this.GenerateRemovedColumnsEntry(frozenColumnEntry);
                return frozenColumnEntry;
            }
        }
        
        internal override void GetAllProducersInTree(HashSet<DataColumnProducer> producers)
        {
            // Adds itself first, then the whole tree beneath the base producer.
            producers.Add(this);
            this.BaseProducer.GetAllProducersInTree(producers);
        }

        internal override void GetAllProducersInPathTo(DataColumnProducer producer, HashSet<DataColumnProducer> producersInPath)
        {
            // This producer is added before the check, so it is in the path set even when the walk
            // below it does not reach the target.
            producersInPath.Add(this);
            if (producer == this)
            {
                return;
            }
            this.BaseProducer.GetAllProducersInPathTo(producer, producersInPath);
        }

        internal override void UpdateConnectionDependent(ManagedDataConnection dataConnection,
                                                         Dictionary<Guid, Guid> virtualJoinViewsIdsToUpdate,
                                                         HashSet<DataColumnProducer> affectedLeafProducers,
                                                         List<Action> actionsToPerformBeforeLoadingOnDemand)
        {
            // Connection and virtual join view handling is done entirely by the base producer.
            BaseProducer.UpdateConnectionDependent(dataConnection, virtualJoinViewsIdsToUpdate, affectedLeafProducers, actionsToPerformBeforeLoadingOnDemand);
        }
        
        internal override bool DependsOnAnyVirtualJoinViewId(HashSet<Guid> virtualJoinViewsIds)
        {
            return BaseProducer.DependsOnAnyVirtualJoinViewId(virtualJoinViewsIds);
        }

        internal override bool DependsOnDataConnection(ManagedDataConnection dataConnection)
        {
            return BaseProducer.DependsOnDataConnection(dataConnection);
        }
        #endregion
        #region Overrides
        protected override ICollection<IDependentComponent> GetHardDependenciesCore()
        {
            // Reference equality makes the set hold the base producer object itself, whatever its
            // Equals does.
            return new HashSet<IDependentComponent>(ReferenceEqualityComparer<IDependentComponent>.Default) { this.BaseProducer };
        }

        protected override void OnConfigured()
        {
            base.OnConfigured();
            //Runtime property so need to enumerate once
            foreach (IDataColumn idc in this)
            {
            }
        }

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Base state first, then the base producer and key always, then the captured column's
            // fields only outside the Persistence state, matching the deserialization constructor.
            base.GetObjectData(info, context);
            
            SerializeProperty(info, context, this.baseProducer);
            SerializeProperty(info, context, this.producerKey);

            if (context.State != StreamingContextStates.Persistence)
            {
                SerializeReadOnlyProperty(info, context, FrozenColumnProducer.PrivatePropertyNames.FrozenColumnId, this.frozenColumnId);
                SerializeReadOnlyProperty(info, context, FrozenColumnProducer.PrivatePropertyNames.FrozenColumnProperties, this.frozenColumnProperties);
                SerializeReadOnlyProperty(info, context, FrozenColumnProducer.PrivatePropertyNames.FrozenColumnOrigin, this.frozenColumnOrigin);
            }
        }

        protected override IList<CxxDataColumn> ColumnsCoreCompute()
        {
            // Columns come from the stored pool entry, not from the base producer's current
            // columns.
            return this.dataReference.Value.Columns;
        }

        protected override Trigger ColumnsCoreTrigger(DocumentNode node)
        {
            // Uses the same trigger as the runtime property, so the columns are recomputed under
            // the same conditions as the data reference.
            return ReferenceTrigger.Invoke(node);
        }

        #region Property Delegates

        private static DataPoolReference GetDataReference_(DocumentNode node)
        {
            // Works for any DataColumnProducer; the reference type is read from the producer,
            // which is Frozen here.
            var producer = (DataColumnProducer)node;
            return producer.Context.GetService<DataPool>().GetData(producer, producer.DataPoolReferenceType);
        }

        private static Trigger ReferenceTrigger_(DocumentNode node)
        {
            // Builds the trigger from this node's BaseProducer property and the referenced
            // producer's Columns property.
            return Trigger.CreateMutablePropertyTrigger<DataColumnProducer>(node, FrozenColumnProducer.PrivatePropertyNames.BaseProducer, DataColumnProducer.PropertyNames.Columns);
        }
        #endregion

        #region Other Methods

        void InitRuntimeProperties(out RuntimeProperty<DataPoolReference> dataReference)
        {
            // Registers the data reference under the ColumnsCore property name with the shared
            // trigger and computer; both constructors call this as their last step.
            CreateRuntimeProperty(FilteredColumnProducer.PropertyNames.ColumnsCore, out dataReference, ReferenceTrigger, GetDataReference);
        }
        #endregion


        #endregion
    }
}
