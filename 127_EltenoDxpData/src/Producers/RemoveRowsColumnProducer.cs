/*
 * Produces a table with every column of a child producer but only the rows not listed in a stored
 * index set. It does this by building a view over the child's view whose WHERE clause reads a
 * temporary boolean column. The computed result lives in the shared DataPool under ProducerKey,
 * and the runtime property dataReference fetches it. Its trigger fires when RowsToRemove,
 * ProducerKey or the child's Columns change. Refreshing the child, replacing it or refreshing this
 * producer clears RowsToRemove and assigns a new key, after which the result is a plain copy of
 * the child's rows. Most tree, connection and settings queries are forwarded to the child.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Internals;

namespace Elteno.Dxp.Data.Producers
{
    /// <summary>
    /// A <see cref="DataColumnProducer"/> representing a table do to remove rows from another table.
    /// </summary>
    [Serializable]
    [PersistenceVersion(33, 0)]
    [PersistenceCompatibilityFieldAdded(33, 0, "RemoveOperationWasSkipped", typeof(bool))]
    [PersistenceCompatibilityFieldAdded(33, 0, "NumberOfRemovedRows", typeof(int?))]
    internal sealed class RemoveRowsColumnProducer : FilteredColumnProducer
    {
        /// <summary>
        /// The child producer whose rows are filtered. ColumnsCoreTrigger watches its Columns
        /// property, and GetHardDependenciesCore reports it as the only hard dependency.
        /// </summary>
        private readonly UndoableCrossReferenceProperty<DataColumnProducer> originalData;
        /// <summary>
        /// Row indices into the child's result that are to be dropped, stored read-only. Null means
        /// nothing is removed, and GetColumnsAndProperties then copies every row. The set is
        /// cleared whenever the child's rows may have changed, because the indices only fit the
        /// data they were taken from.
        /// </summary>
        private readonly UndoableProperty<IndexSet> rowsToRemove;
        /// <summary>
        /// GUID string under which the DataPool stores this producer's result. Assigning a new
        /// value makes ReferenceTrigger fire and forces a fresh computation.
        /// </summary>
        private readonly UndoableProperty<string> producerKey;
        /// <summary>
        /// Set to true once the removal has been dropped by a refresh or a linked-data load,
        /// meaning the rows shown are all of the child's rows.
        /// </summary>
        private readonly UndoableProperty<bool> removeOperationWasSkipped;
        /// <summary>
        /// Count shown in the data history. It is null when unknown, as for documents persisted
        /// before version 33.0, and zero after the removal is dropped.
        /// </summary>
        private readonly UndoableProperty<int?> numberOfRemovedRows;

        /// <summary>
        /// Cached DataPool entry for this producer. It is not serialized, so both constructors
        /// recreate it through InitRuntimeProperties.
        /// </summary>
        [NonSerialized]
        private readonly RuntimeProperty<DataPoolReference> dataReference;

        /// <summary>
        /// Held as static delegates so one instance serves every producer; each casts the node it
        /// receives back to this type.
        /// </summary>
        private static readonly StatelessPropertyComputer<DataPoolReference> GetDataReference = GetDataReference_;

        private static readonly StatelessDependencyDeclarer ReferenceTrigger = ReferenceTrigger_;

        #region Property names

        /// <summary>
        /// Re-exposes the inherited public property names, including ColumnsCore, which names the
        /// runtime property.
        /// </summary>
        public new abstract class PropertyNames : FilteredColumnProducer.PropertyNames
        {
            protected PropertyNames() { }
        }

        /// <summary>
        /// Keys of the private undoable properties. The two names added in 33.0 match the field
        /// names given in the PersistenceCompatibilityFieldAdded attributes on the class.
        /// </summary>
        private new abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            protected PrivatePropertyNames() { }

            public static readonly PropertyName ProducerKey = CreatePropertyName("ProducerKey");

            public static readonly PropertyName RowsToRemove = CreatePropertyName("RowsToRemove");
            public static readonly PropertyName OriginalData = CreatePropertyName("OriginalData");
            public static readonly PropertyName RemoveOperationWasSkipped = CreatePropertyName("RemoveOperationWasSkipped");
            public static readonly PropertyName NumberOfRemovedRows = CreatePropertyName("NumberOfRemovedRows");
        }

        #endregion

        /// <summary>
        /// NumberOfRemovedRows starts as the size of the index set, so removing rows 2, 5 and 7
        /// records 3. A fresh GUID gives each new producer its own DataPool slot.
        /// </summary>
        public RemoveRowsColumnProducer(DataColumnProducer originalData, IndexSet rowsToRemove)
        {
            Robustness.ValidateArgumentNotNull("originalData", originalData);
            Robustness.ValidateArgumentNotNull("rowsToRemove", rowsToRemove);

            CreateProperty(PrivatePropertyNames.OriginalData, out this.originalData, originalData);
            CreateProperty(PrivatePropertyNames.RowsToRemove, out this.rowsToRemove, rowsToRemove.AsReadOnly());
            CreateProperty(PrivatePropertyNames.ProducerKey, out producerKey, Guid.NewGuid().ToString());
            CreateProperty(PrivatePropertyNames.RemoveOperationWasSkipped, out removeOperationWasSkipped, false);
            CreateProperty(PrivatePropertyNames.NumberOfRemovedRows, out numberOfRemovedRows, rowsToRemove.Count);

            InitRuntimeProperties(out dataReference);
        }

        /// <summary>
        /// Reads back what GetObjectData wrote: the row indices only outside Persistence contexts,
        /// and the two 33.0 fields only when the stored version is at least 33.0.
        /// </summary>
        private RemoveRowsColumnProducer(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            DeserializeProperty(info, context, PrivatePropertyNames.OriginalData, out originalData);
            if (context.State != StreamingContextStates.Persistence)
            {
                DeserializeProperty(info, context, PrivatePropertyNames.RowsToRemove, out rowsToRemove);
            }
            else
            {
                // When persisting with ReloadCheckBoxChecked = false, serialization initiates a refresh unless we provide an empty rowsToRemove.
                CreateProperty(PrivatePropertyNames.RowsToRemove, out rowsToRemove, default(IndexSet));
            }
            DeserializeProperty(info, context, PrivatePropertyNames.ProducerKey, out producerKey);

            // Data written before 33.0 lacks the two fields, so they get defaults: not skipped,
            // and an unknown removed count, which GenerateDataHistory shows as unknown.
            if (context.GetPersistedVersion(info, typeof(RemoveRowsColumnProducer)).IsLessThan(33, 0))
            {
                CreateProperty(PrivatePropertyNames.RemoveOperationWasSkipped, out removeOperationWasSkipped, false);
                CreateProperty(PrivatePropertyNames.NumberOfRemovedRows, out numberOfRemovedRows, default(int?));
            }
            else
            {
                DeserializeProperty(info, context, PrivatePropertyNames.RemoveOperationWasSkipped, out removeOperationWasSkipped);
                DeserializeProperty(info, context, PrivatePropertyNames.NumberOfRemovedRows, out numberOfRemovedRows);
            }

            InitRuntimeProperties(out dataReference);
        }

        public override DataPoolReferenceType DataPoolReferenceType
        {
            get { return DataPoolReferenceType.RemoveRows; }
        }

        /// <summary>
        /// This producer has no settings of its own that could be invalid, so validation always
        /// passes.
        /// </summary>
        public override ValidationResult IsValid
        {
            get { return ValidationResult.Valid; }
        }

        public override bool UseStickyData
        {
            get { return true; }
        }

        public override ResultProperties ResultProperties
        {
            get { return dataReference.Value.ResultProperties; }
        }

        /// <summary>
        /// Refreshes reach this producer through the child via Refresh and RefreshSynchronously, so
        /// it never reports a need of its own.
        /// </summary>
        public override bool IsRefreshableByNeed => false;

        public override bool NeedsRefresh => false;

        /// <summary>
        /// Per-user reload is not offered: reading always yields false and any assignment throws
        /// NotSupported.
        /// </summary>
        public override bool ReloadDataForEachUser
        {
            get
            {
                return false;
            }
            set
            {
                throw ExceptionHelper.NotSupported("Reload data for each user is not supported for this producer.");
            }
        }

        public override string DisplayString
        {
            get { return String.Empty; }
        }

        public override string ProducerKey
        {
            get { return producerKey.Value; }
        }

        public override bool SavePersistentData
        {
            get { return true; }
        }

        /// <summary>
        /// Asks the shared DataPool whether it holds an entry for this producer.
        /// </summary>
        public override bool HasData
        {
            get { return Context.GetService<DataPool>().HasData(this); }
        }

        public override bool IsLeafProducer
        {
            get { return false; }
        }

        /// <summary>
        /// Replacing the child is refused while row indices are stored, since those indices refer
        /// to rows of the current child and would pick the wrong rows in another one.
        /// </summary>
        internal DataColumnProducer OriginalData
        {
            get
            {
                return originalData.Value;
            }
            set
            {
                if (RowsToRemove != null)
                {
                    throw ExceptionHelper.InvalidOperation("OriginalData can only be replaced when there are no rows to remove.");
                }
                originalData.Value = value;
            }
        }

        private IndexSet RowsToRemove
        {
            get { return rowsToRemove.Value; }
        }

        internal int? NumberOfRemovedRows
        {
            get { return numberOfRemovedRows.Value; }
            set { numberOfRemovedRows.Value = value; }
        }

        internal bool RemoveOperationWasSkipped
        {
            get { return removeOperationWasSkipped.Value; }
            set { removeOperationWasSkipped.Value = value; }
        }

        public override bool CanUseLinkedData()
        {
            return OriginalData.CanUseLinkedData();
        }

        /// <summary>
        /// Loading linked data does not reapply the removal. It records that the step was skipped
        /// with zero rows removed and yields no prompt requests.
        /// </summary>
        internal override IEnumerable<PromptRequest> LoadLinkedData(DataLoadSettings loadSettings)
        {
            RemoveOperationWasSkipped = true;
            NumberOfRemovedRows = 0;
            yield break;
        }

        public override bool IsRefreshable(bool refreshEmbeddedSources)
        {
            return OriginalData.IsRefreshable(refreshEmbeddedSources);
        }

        /// <summary>
        /// Returns the child's refreshable producers and, only if there is at least one, appends
        /// this producer after them. An empty list therefore means nothing in this chain can be
        /// refreshed.
        /// </summary>
        public override ICollection<DataColumnProducer> GetRefreshableProducers(bool refreshEmbeddedSources)
        {
            var originalProducers = new List<DataColumnProducer>();
            originalProducers.AddRange(OriginalData.GetRefreshableProducers(refreshEmbeddedSources));

            if (originalProducers.Count > 0)
            {
                originalProducers.Add(this);
            }

            return originalProducers;
        }

        public override HashSet<DataColumnProducer> GetAllFrozenChildren()
        {
            return OriginalData.GetAllFrozenChildren();
        }

        public override HashSet<DataColumnProducer> GetProducersThatAllowsReloadForEachUser()
        {
            return OriginalData.GetProducersThatAllowsReloadForEachUser();
        }

        /// <summary>
        /// Only the top embedded producer adds its own embedded-source data; the child is always
        /// asked to add its persistent data with the same flags.
        /// </summary>
        public override void AddPersistentData(PersistentDataContainerBuilder container, bool topEmbedded, bool isFrozenChild)
        {
            if (topEmbedded)
            {
                AddEmbeddedSourceDataIfTopProducer(container);
            }

            OriginalData.AddPersistentData(container, topEmbedded, isFrozenChild);
        }

        /// <summary>
        /// For this producer the answer depends on whether the child currently has data, because a
        /// refresh here recomputes from the child's result. Any other producer is looked up in the
        /// child's subtree.
        /// </summary>
        public override bool CanProducerBeRefreshed(DataColumnProducer producer)
        {
            return producer == this
                       ? OriginalData.HasData // If the original data is available we can refresh this producer
                       : OriginalData.CanProducerBeRefreshed(producer);
        }

        public override bool ContainsProducer(DataColumnProducer producer)
        {
            return base.ContainsProducer(producer) || OriginalData.ContainsProducer(producer);
        }

        public override void RefreshThisProducerOnly()
        {
            UpdateProducerKeyAndForceRuntimePropertyEvaluation();
        }

        /// <summary>
        /// A synchronous refresh loads nothing here. It resets the removal, forces recomputation
        /// and yields no prompts.
        /// </summary>
        public override IEnumerable<PromptRequest> RefreshSynchronously(DataLoadSettings loadSettings)
        {
            UpdateProducerKeyAndForceRuntimePropertyEvaluation();
            yield break;
        }

        /// <summary>
        /// Refreshes the child and wraps the caller's continuation. The removal is reset only when
        /// the child finished without an exception and reported a change, because the stored row
        /// indices would no longer match the new rows. The caller's continuation then runs with the
        /// child's arguments unchanged.
        /// </summary>
        public override IEnumerable<PromptRequest> Refresh(Func<Exception, bool, ViewHandle, IEnumerable<PromptRequest>> continuation, bool callContinuationAsync, Predicate<DataColumnProducer> isLeafAffected, ViewHandle primaryKeyTable, bool refreshEmbeddedSources, DataLoadSettings loadSettings)
        {
            return OriginalData.Refresh((exception, changed, primaryKeys) =>
                                            {
                                                if (exception == null && changed)
                                                {
                                                    UpdateProducerKeyAndForceRuntimePropertyEvaluation();
                                                }
                                                return continuation(exception, changed, primaryKeys);
                                            }, callContinuationAsync, isLeafAffected, primaryKeyTable, refreshEmbeddedSources, loadSettings);
        }

        public override bool HasEditableSettings(bool topEmbedded)
        {
            return OriginalData.HasEditableSettings(topEmbedded);
        }

        public override bool EditSettings(bool topEmbedded)
        {
            return OriginalData.EditSettings(topEmbedded);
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
        /// A new key is assigned first, so the empty data is pushed under a key no earlier result
        /// used. It is pushed with the same context GetProducerContext builds for regular results.
        /// </summary>
        internal override void AssignEmptyData()
        {
            var dataPool = Context.GetService<DataPool>();
            producerKey.Value = Guid.NewGuid().ToString();
            dataPool.PushData(ProducerKey, GetProducerContext(), GenerateEmptyData());
        }

        /// <summary>
        /// When the child has a result key, the context is keyed on it; otherwise a plain
        /// ColumnProducerContext is returned.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal override ColumnProducerContext GetProducerContext()
        {
            string resultKey = originalData.Value.ResultKey;
            if (resultKey != null)
            {
                return new ResultKeyBasedProducerContext(resultKey);
            }
            return new ColumnProducerContext();
        }

        /// <summary>
        /// Casts the pool's result to CxxViewResult, which is the type every branch of
        /// GetColumnsAndProperties returns.
        /// </summary>
        protected override CxxViewResult GetViewResultCore()
        {
            return (CxxViewResult)dataReference.Value.ProducerResult;
        }

        internal override HashSet<string> RemoveErroneusExternalIdsPre50()
        {
            return OriginalData.RemoveErroneusExternalIdsPre50();
        }

        /// <summary>
        /// Computes the result stored in the DataPool in one of three shapes: an empty table when
        /// the child has no columns, an unfiltered copy of all child columns when RowsToRemove is
        /// null, or a view that filters out the listed rows.
        /// </summary>
        internal override ProducerResult GetColumnsAndProperties()
        {
            CorePerformanceCounters.Data.IncrementRemoveRowsExecutionCount();
            var session = Context.GetService<CxxSession>();
            var columnManager = session.ColumnManager;
            var registry = Context.GetService<GlobalMethodRegistry>();

            // The child's result properties are cloned once and reused by whichever of the three
            // shapes is returned.
            var resultProperties = originalData.Value.ResultProperties.Clone();
            // Enumerating the child yields its columns. If the first MoveNext fails there is
            // nothing to select, so an empty table is returned.
            var enumerator = originalData.Value.GetEnumerator();
            if (!enumerator.MoveNext())
            {
                return new CxxViewResult(CxxCreateViewResult.CreateEmptyTable(session), resultProperties, session, registry, false, null, null);
            }

            // No index set means the removal was dropped. Each child column is copied into a new
            // table while four lists are filled in step, so entry i of names, ids, properties and
            // origins describes the same column.
            if (RowsToRemove is null)
            {
                CxxTableId table;
                using (CxxTableBuilder tableBuilder = new CxxTableBuilder(session))
                {
                    table = tableBuilder.BuildTable();
                }

                var names = new ImmutableListBuilder<string>();
                var ids = new ImmutableListBuilder<CxxColumnId>();
                var props = new ImmutableListBuilder<ImmutableDataColumnProperties>();
                var origins = new ImmutableListBuilder<ColumnOrigin>();
                foreach (IDataColumn tableColumn in originalData.Value)
                {
                    var implCol = DataColumn.GetImplementationColumn(tableColumn);
                    var newColId = columnManager.AddColumnCopy(table, implCol.Id);
                    names.Add(tableColumn.Properties.Name);
                    ids.Add(newColId);
                    props.Add(new ImmutableDataColumnProperties(tableColumn.Properties));
                    origins.Add(implCol.ColumnOrigin);
                }
                return new CxxViewResult(
                    new CxxCreateViewResult(
                        Guid.NewGuid().ToString(),
                        table,
                        names.Build(), ids.Build(),
                        props.Build(),
                        origins.Build(),
                        CxxQueryExecutionInfoCodes.None, CxxQueryExecutionErrorCodes.None),
                    resultProperties,
                    session,
                    registry,
                    false,
                    null, null);
            }

            IDataPropertyRegistry dataPropertyRegistry = Context.GetService<IDataPropertyRegistry>();
            QualifiedTypeCheckContext typechecking = new QualifiedTypeCheckContext(registry, dataPropertyRegistry, session);

            // Builds CREATE VIEW [new GUID] AS SELECT each child column aliased to its own name,
            // FROM the child view, WHERE the rows-to-keep column is true. For child columns A and
            // B over view V, this selects A and B from V.
            var query = new StringBuilder("CREATE VIEW [");
            query.Append(Guid.NewGuid().ToString());
            query.Append("] AS SELECT ");

            // The child's view is registered with the type checker and described by table
            // metadata, so the query text can be resolved against it.
            var computedInput = originalData.Value.GetViewResult();
            string tableName = computedInput.View.ViewName;
            string escapedTableName = ExpressionUtilities.EscapeIdentifier(tableName);
            typechecking.Add(computedInput.View);
            TableMetadata tableMetadata = new TableMetadata(dataPropertyRegistry, computedInput.ResultProperties, session, registry, computedInput.View);

            // notFirst starts true and is cleared after the first column, so the ", " separator is
            // written only before the second and later columns.
            bool notFirst = true;
            foreach (IDataColumn tableColumn in originalData.Value)
            {
                if (notFirst)
                {
                    notFirst = false;
                }
                else
                {
                    query.Append(", ");
                }
                string column = ExpressionUtilities.EscapeIdentifier(DataColumn.GetImplementationColumn(tableColumn).Properties.Name);
                Utilities.AppendEscapedIdentifier(query, column, escapedTableName);
                Utilities.AppendEscapedAlias(query, column);
            }

            query.Append(" FROM ");
            query.Append(escapedTableName);

            // The disposable collection removes the temporary index-set column when the block
            // ends, including when parsing or view creation throws.
            using (var disposableCollection = new DisposableCollection())
            {
                // The complement of RowsToRemove is written as a boolean column on the child's
                // view. With five rows and rows 1 and 3 removed, rows 0, 2 and 4 are marked to
                // keep.
                CxxColumnId indexSetColumn = CxxDataTransfer.TransferIndexSet(computedInput.View, IndexSet.Not(RowsToRemove), session);
                disposableCollection.Add(() => session.ColumnManager.RemoveColumn(indexSetColumn));

                // Both the type checker and the table metadata must know this extra column, or the
                // WHERE clause could not resolve it. It is typed Boolean with an IndexSet origin.
                var rowsToKeepColumnName = "__RowsToKeep__";
                typechecking.AddAdditionalColumn(tableName, rowsToKeepColumnName, DataType.Boolean.DefaultProperties, ColumnOrigin.IndexSet);
                tableMetadata.AddExtraColumn(rowsToKeepColumnName, DataType.Boolean.DefaultProperties, indexSetColumn);

                query.Append(" WHERE ");
                Utilities.AppendEscapedIdentifier(query, ExpressionUtilities.EscapeIdentifier(rowsToKeepColumnName), escapedTableName);

                // The query text is parsed and type-checked against the child's table name.
                // CxxCreateViewResult.Create then builds the view, using metadata that maps that
                // name to the table metadata holding the extra column.
                var typechecked = CreateViewExpressionParsed.Create(query.ToString()).CreateTypecheckedExpression(typechecking, tableName);

                var viewMetadata = new Metadata(dataPropertyRegistry, new Dictionary<string, TableMetadata>
                                                                      {
                                                                          { tableName, tableMetadata },
                                                                      });

                return new CxxViewResult(CxxCreateViewResult.Create(typechecked, viewMetadata, session), resultProperties, session, registry, false, null, null);
            }
        }

        /// <summary>
        /// Reports the origin column only when the child has one, this producer has data, and the
        /// column exists among this producer's columns; otherwise the out value is reset to null.
        /// </summary>
        public override bool TryGetAddRowsOriginColumn(out string columnName)
        {
            if (OriginalData.TryGetAddRowsOriginColumn(out columnName) && HasData && TryGetColumn(columnName, out var col))
            {
                return true;
            }
            columnName = null;
            return false;
        }

        /// <summary>
        /// The entry shows the removed-row count as a number, or the Unknown text when the count is
        /// null. With child producers, the entry is appended after the child's history, and the
        /// removed-columns entry is added after it.
        /// </summary>
        internal override DataHistoryBuilder GenerateDataHistory(bool includeChildProducers)
        {
            var currentEntry = DataHistoryBuilder.Create(Resources.DataTableHistory_RemoveRowDescription, NumberOfRemovedRows.HasValue ? Localization.Format("{0}", NumberOfRemovedRows.Value) : Resources.Unknown);
            if (includeChildProducers)
            {
                var historyBuilder = originalData.Value.GenerateDataHistory(includeChildProducers);
                historyBuilder.AddNextEntry(currentEntry);
                GenerateRemovedColumnsEntry(historyBuilder);
                return historyBuilder;
            }

            GenerateRemovedColumnsEntry(currentEntry);
            return currentEntry;
        }

        [DoNotUseOutsideAssembly]
        internal override void GetAllProducersInTree(HashSet<DataColumnProducer> producers)
        {
            producers.Add(this);

            OriginalData.GetAllProducersInTree(producers);
        }

        /// <summary>
        /// This producer is added before the target check, so the path always includes it, even
        /// when it is the target itself.
        /// </summary>
        internal override void GetAllProducersInPathTo(DataColumnProducer producer, HashSet<DataColumnProducer> producersInPath)
        {
            producersInPath.Add(this);

            if (producer == this)
            {
                return;
            }

            OriginalData.GetAllProducersInPathTo(producer, producersInPath);
        }

        internal override void UpdateConnectionDependent(ManagedDataConnection dataConnection, Dictionary<Guid, Guid> virtualJoinViewsIdsToUpdate, HashSet<DataColumnProducer> affectedLeafProducers, List<Action> actionsToPerformBeforeLoadingOnDemand)
        {
            OriginalData.UpdateConnectionDependent(dataConnection, virtualJoinViewsIdsToUpdate, affectedLeafProducers, actionsToPerformBeforeLoadingOnDemand);
        }

        internal override bool DependsOnAnyVirtualJoinViewId(HashSet<Guid> virtualJoinViewsIds)
        {
            return OriginalData.DependsOnAnyVirtualJoinViewId(virtualJoinViewsIds);
        }

        internal override bool DependsOnDataConnection(ManagedDataConnection dataConnection)
        {
            return OriginalData.DependsOnDataConnection(dataConnection);
        }

        /// <summary>
        /// Replacing the direct child writes the field rather than going through OriginalData,
        /// whose setter throws while rows are stored; RefreshThisProducerOnly then clears the rows.
        /// A replacement deeper in the tree triggers the same reset, since the child's rows may
        /// differ.
        /// </summary>
        internal override bool ReplaceChildWith(DataColumnProducer oldChild, DataColumnProducer newChild)
        {
            if (oldChild == OriginalData)
            {
                originalData.Value = newChild;
                // Using previous source column to get new columns for this producer.
                RefreshThisProducerOnly();
                return true;
            }

            bool replacedChildOrGrandChild = OriginalData.ReplaceChildWith(oldChild, newChild);
            if (replacedChildOrGrandChild)
            {
                // Using previous source column to get new columns for this producer.
                RefreshThisProducerOnly();
            }

            return replacedChildOrGrandChild;
        }

        /// <summary>
        /// Writes the row indices only outside Persistence contexts, matching the deserializing
        /// constructor. The 33.0 fields are written only for target versions of at least 33.0, so
        /// data written for an older version keeps that version's layout.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            SerializeProperty(info, context, originalData);
            if (context.State != StreamingContextStates.Persistence)
            {
                SerializeProperty(info, context, rowsToRemove);
            }

            if (context.GetPersistingVersion().IsGreaterThanOrEqual(33, 0))
            {
                SerializeProperty(info, context, removeOperationWasSkipped);
                SerializeProperty(info, context, numberOfRemovedRows);
            }
            SerializeProperty(info, context, producerKey);
        }

        /// <summary>
        /// Reference equality makes the set track the child instance itself, regardless of how
        /// producers compare with Equals.
        /// </summary>
        protected override ICollection<IDependentComponent> GetHardDependenciesCore()
        {
            return new HashSet<IDependentComponent>(ReferenceEqualityComparer<IDependentComponent>.Default) { OriginalData };
        }

        /// <summary>
        /// Columns come from the cached pool entry; ColumnsCoreTrigger decides when that entry is
        /// recomputed.
        /// </summary>
        protected override IList<CxxDataColumn> ColumnsCoreCompute()
        {
            return dataReference.Value.Columns;
        }

        protected override Trigger ColumnsCoreTrigger(DocumentNode node)
        {
            return ReferenceTrigger(node);
        }

        /// <summary>
        /// Computes dataReference by asking the DataPool for this producer's data of reference type
        /// RemoveRows.
        /// </summary>
        private static DataPoolReference GetDataReference_(DocumentNode node)
        {
            var @this = (RemoveRowsColumnProducer)node;
            return @this.Context.GetService<DataPool>().GetData(@this, @this.DataPoolReferenceType);
        }

        /// <summary>
        /// Fires when RowsToRemove or ProducerKey changes on this node, or when the Columns
        /// property of whichever producer OriginalData currently points to changes.
        /// </summary>
        private static Trigger ReferenceTrigger_(DocumentNode node)
        {
            Trigger propertyTrigger = Trigger.CreateMutablePropertyTrigger<DataColumnProducer>(node, PrivatePropertyNames.OriginalData,
                                                           DataColumnProducer.PropertyNames.Columns);
            return Trigger.CreateCompositeTrigger(
                Trigger.CreatePropertyTrigger(node, PrivatePropertyNames.RowsToRemove, PrivatePropertyNames.ProducerKey),
                propertyTrigger);
        }

        /// <summary>
        /// Binds the runtime property to the ColumnsCore name with the shared trigger and computer,
        /// so both constructors build it identically.
        /// </summary>
        private void InitRuntimeProperties(out RuntimeProperty<DataPoolReference> dataReference)
        {
            CreateRuntimeProperty(PropertyNames.ColumnsCore, out dataReference, ReferenceTrigger, GetDataReference);
        }

        /// <summary>
        /// Resets the producer to an unfiltered copy of the child: no rows to remove, marked as
        /// skipped with zero rows removed, and a new key so the pool holds a fresh entry. Reading
        /// dataReference at the end makes the runtime property evaluate right away.
        /// </summary>
        private void UpdateProducerKeyAndForceRuntimePropertyEvaluation()
        {
            rowsToRemove.Value = null;
            RemoveOperationWasSkipped = true;
            NumberOfRemovedRows = 0;
            producerKey.Value = Guid.NewGuid().ToString();
            // Flag that we need computation.
            DataPoolReference reference = dataReference.Value;
        }
    }
}
