using System;
using log4net;
using Elteno.Dxp.Application.Calculations;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Internal;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Application.Calculations
{
    /// <summary>
    /// A dependency that has true value if any of its FilterCollections change its filtering.
    /// Is also sensitive to changes in column hierarchy and the DataTable.Rows, which means
    /// that the filters have to support such changes
    /// </summary>
    [DoNotUseOutsideAssembly, Serializable]
    [PersistenceVersion(3, 0)]
    internal class TableFilterSetCalculationDependency : CalculationDependency<FilterCollection>
    {
        /// <summary>
        /// Shared by all instances; used from the worker thread delegate in CheckChange as well as
        /// the UI thread.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(TableFilterSetCalculationDependency));

        /// <summary>
        /// Set to the last seen IsFull state so that a full-to-full refresh does not flip the
        /// signal even if the row hash differs.
        /// </summary>
        readonly UndoableProperty<bool> lastFilteringWasFull;
        /// <summary>
        /// Set to the last seen IsEmpty state so that an empty-to-empty refresh does not flip the
        /// signal.
        /// </summary>
        readonly UndoableProperty<bool> lastFilteringWasEmpty;
        /// <summary>
        /// Hash of the filtered rows at the last check; a change is signalled only when a new hash
        /// differs from this one.
        /// </summary>
        readonly UndoableProperty<HashValue> lastFilteringHashValue;
        /// <summary>
        /// Toggled rather than set to true, so every detected change is a property change that
        /// subtree triggers on FilteredRowsChanged can see, with no reset step needed.
        /// </summary>
        readonly UndoableProperty<bool> signalFilterRowsChanged;

        /// <summary>
        /// Event handlers are rebuilt at runtime by WPS_SetupExternalEventHandlers, so this field
        /// is not persisted.
        /// </summary>
        [NonSerialized]
        ExternalEventManager externalEventManager;

        #region Constructors and perfoming methods

        /// <summary>
        /// Takes the baseline hash and the full and empty states from the current filtering, so the
        /// first check after creation only signals if the rows actually changed since then.
        /// </summary>
        public TableFilterSetCalculationDependency(CalculationDependencyIdentifier dependencyIdentifier, FilterCollection filterCollection)
            : base(dependencyIdentifier, filterCollection)
        {
            HashValueBuilder hashValue = HashValueBuilder.CreateHashValueBuilder();
            filterCollection.FilteredRows.AddToHashValue(hashValue);
            HashValue filterReadyHashValue = hashValue.Build();

            bool filteringFull = filterCollection.FilteredRows.IsFull;
            bool filteringEmpty = filterCollection.FilteredRows.IsEmpty;

            CreateProperty(PropertyNames.FilteredRowsChanged,
                out signalFilterRowsChanged,
                false);

            CreateProperty(PropertyNames.LastFilteringHashValue,
                out lastFilteringHashValue,
                filterReadyHashValue);

            CreateProperty(PropertyNames.LastFilteringWasFull,
                out lastFilteringWasFull,
                filteringFull);

            CreateProperty(PropertyNames.LastFilteringWasEmpty,
                out lastFilteringWasEmpty,
                filteringEmpty);
        }


        /// <summary>
        /// A shared node keeps its manager in the session overrides instead of the field, so each
        /// session tears down its own handlers.
        /// </summary>
        internal override void WPS_SetupExternalEventHandlers()
        {
            ExternalEventManager newExternalEventManager = new ExternalEventManager();
            if (((INode)this).IsSharedNode)
            {
                SessionOverrides.CurrentOverrides.SetValue<ExternalEventManager>(this, newExternalEventManager);
            }
            else
            {
                externalEventManager = newExternalEventManager;
            }

            // Both handlers call CheckChange; the first covers filter settings inside the
            // referenced collection, rebuilt whenever DependencyReference points to another
            // collection.
            newExternalEventManager.AddEventHandlerWithoutView(this.CheckChange,
                Trigger.CreateMutablePropertyTrigger<FilterCollection>(this,
                    PropertyNames.DependencyReference,
                    (filterCollection) => Trigger.CreateCompositeTrigger(
                        // In a filter collection, if the type of a filter changes, the filter might have filtered rows.
                        Trigger.CreateSubTreeTrigger(filterCollection, typeof(Filter), Filter.PropertyNames.TypeId),

                        // In a filter collection, if filters in a Range filter change, the filter might have filtered rows.
                        Trigger.CreateSubTreeTrigger(filterCollection, typeof(RangeFilter),
                            RangeFilter.PropertyNames.NumericRange,
                            RangeFilter.PropertyNames.ValueRange,
                            RangeFilter.PropertyNames.IncludeEmpty),
                        // In a filter collection, if filters in a CheckBox filter change, the filter might have filtered rows.
                        Trigger.CreateSubTreeTrigger(filterCollection, typeof(CheckBoxFilter),
                            CheckBoxFilter.PropertyNames.CheckedValues,
                            CheckBoxFilter.PropertyNames.IncludeEmpty),
                        // An item filter.
                        Trigger.CreateSubTreeTrigger(filterCollection, typeof(ItemFilter), SingleValueColumnFilter.PropertyNames.Value),
                        // A radiobutton filter.
                        Trigger.CreateSubTreeTrigger(filterCollection, typeof(RadioButtonFilter), SingleValueColumnFilter.PropertyNames.Value),
                        // In a filter collection, if filters in a ListBox filter change, the filter might have filtered rows.
                        Trigger.CreateSubTreeTrigger(filterCollection, typeof(ListBoxFilter),
                            ListBoxFilter.PropertyNames.SelectedValues,
                            ListBoxFilter.PropertyNames.IncludeEmpty,
                            ListBoxFilter.PropertyNames.IncludeAllValues),
                        // In a filter collection, if filters in a Text filter changes, the filter might have filtered rows.
                        Trigger.CreateSubTreeTrigger(filterCollection, typeof(TextFilter), TextFilter.PropertyNames.Value),
                        // In a filter collection, if filters in a Hierarchy filter changes, the filter might have filtered rows.
                        Trigger.CreateSubTreeTrigger(filterCollection, typeof(HierarchyFilterCheckStateNodeCollection), DocumentNodeDictionary<DistinctDataValue, HierarchyFilterCheckStateNode>.PropertyNames.Items),
                        Trigger.CreateSubTreeTrigger(filterCollection, typeof(HierarchyFilterCheckStateNode), HierarchyFilterCheckStateNode.PropertyNames.IsCheckStateDifferentFromParent),
                        Trigger.CreateSubTreeTrigger(filterCollection, typeof(CheckBoxHierarchyFilter), new PropertyName[] { CheckBoxHierarchyFilter.PropertyNames.CheckState }),
                        // In a filter collection if the data column reference changes.
                        Trigger.CreateSubTreeTrigger(filterCollection, typeof(CheckBoxHierarchyFilter), HierarchyFilter.PropertyNames.DataColumnReference)
                    )
                )
            );

            // Listens to changes in the hierarchy and row values of the data columns.
            newExternalEventManager.AddEventHandlerWithoutView(this.CheckChange,
                Trigger.CreateSubTreeTrigger(Context.GetService<DataManager>().Tables, typeof(DataColumn), new PropertyName[]
                    { DataColumn.PropertyNames.Hierarchy, DataColumn.PropertyNames.RowValues }));
        }


        /// <summary>
        /// The manager is passed through the factory so the field is set to the copy that belongs
        /// to the shared or unshared node.
        /// </summary>
        internal override void ShareNode(Framework.DocumentModel.State.SharedComponentFactory sharedComponentFactory)
        {
            base.ShareNode(sharedComponentFactory);
            sharedComponentFactory.Get(externalEventManager, value => this.externalEventManager = value);
        }

        internal override void UnshareNode(Framework.DocumentModel.State.SharedComponentFactory sharedComponentFactory)
        {
            base.UnshareNode(sharedComponentFactory);
            sharedComponentFactory.Get(externalEventManager, value => this.externalEventManager = value);
        }

        /// <summary>
        /// Looks in the session overrides first, matching where setup stored the manager for a
        /// shared node, then falls back to the field.
        /// </summary>
        internal override void WPS_TearDownExternalEventHandlers()
        {
            ExternalEventManager localExternalEventManager;
            if (!SessionOverrides.CurrentOverrides.TryGetValue(this, out localExternalEventManager))
                localExternalEventManager = this.externalEventManager;
            // Null when setup never ran for this node.
            if (localExternalEventManager != null)
                localExternalEventManager.Dispose();
        }

        /// <summary>
        /// Reads the filtered rows on a worker thread, then compares and stores the result on the
        /// application thread inside an invisible transaction.
        /// </summary>
        void CheckChange()
        {
            // Only check change if loading is allowed.
            if (!CommandHistory.IsOnDemandLoadingAllowed)
                return;

            // Only check change if load transaction is completed.
            DataManager dataManager = Context.GetService<DataManager>();
            if (!dataManager.LoadTransactionCompleted)
                return;

            // Only check change if the load was successful.
            Exception initalLoadException;
            // A recorded initial load exception means the data is incomplete, so comparing rows
            // would signal a false change.
            if (TransactionContext.TryGetInfo(dataManager, "InitialLoadException", out initalLoadException))
                if (initalLoadException != null)
                    return;

            // Create a snapshot of the necessary information since this will be computed on
            // the worker thread and we need to retrieve information from another thread.
            Snapshot<TableFilterSetCalculationDependency> calculationDependencySnapshot = Snapshot<TableFilterSetCalculationDependency>.Create(this);
            // Create returns null for a detached or disposed node; there is then nothing to
            // compare.
            if (calculationDependencySnapshot is null)
            {
                log.Warn("EventHandler called when Detached or Disposed.");
                return;
            }

            ApplicationThread applicationThread = Context.GetService<ApplicationThread>();
            // Create a handle to this node so that it can be updated on the UI thread,
            // even if the node is removed
            DocumentNodeHandle<TableFilterSetCalculationDependency> thisDependencyHandle = new DocumentNodeHandle<TableFilterSetCalculationDependency>(this);

            // The row set is read from the snapshot off the application thread; writing the
            // properties needs the node, so that part is sent back through Invoke.
            applicationThread.ExecuteOnWorkerThread(
                "Calculate refresh button",
                delegate
                {
                    try
                    {
                        HashValueBuilder hashValueBuilder = HashValueBuilder.CreateHashValueBuilder();
                        IndexSet filteredRows = null;
                        calculationDependencySnapshot.Read(
                            delegate (TableFilterSetCalculationDependency tableFilterSetCalculationDependency)
                            {
                                // A missing reference is treated as an empty row set, so losing
                                // the collection compares like "nothing kept".
                                filteredRows = tableFilterSetCalculationDependency.DependencyNodeReference?.FilteredRows ?? new IndexSet();
                            });
                        // Disposed as soon as the rows are read, so the snapshot is not kept alive
                        // while waiting for the application thread.
                        calculationDependencySnapshot.Dispose();
                        calculationDependencySnapshot = null;

                        applicationThread.Invoke(delegate
                        {
                            TableFilterSetCalculationDependency thisNode = thisDependencyHandle.LiveNode;
                            // There is no need to set the calculation result if the node has been removed.
                            if (thisNode == null || !thisNode.IsAttached)
                            {
                                return;
                            }

                            // Invisible so the bookkeeping writes do not show up as user actions.
                            thisNode.Transactions.ExecuteInvisibleTransaction(delegate
                            {
                                filteredRows.AddToHashValue(hashValueBuilder);
                                HashValue filterReadyHashValue = hashValueBuilder.Build();

                                // If the filtering was full and is still full, no change is signalled.
                                if (!thisNode.lastFilteringWasFull.Value || !filteredRows.IsFull)
                                {
                                    // If the filtering was empty and is still empty, no change is signalled.
                                    if (!thisNode.lastFilteringWasEmpty.Value || !filteredRows.IsEmpty)
                                    {
                                        // Reached only when the state is not full-to-full or
                                        // empty-to-empty; for example, going from full to a
                                        // partial set with a new hash flips the signal.
                                        if (!filterReadyHashValue.Equals(thisNode.lastFilteringHashValue.Value))
                                        {
                                            thisNode.signalFilterRowsChanged.Value = !thisNode.signalFilterRowsChanged.Value;
                                        }
                                    }
                                }

                                // The stored state is always updated, even when no change was
                                // signalled, so the next check compares with the latest filtering.
                                thisNode.lastFilteringWasFull.Value = filteredRows.IsFull;
                                thisNode.lastFilteringWasEmpty.Value = filteredRows.IsEmpty;
                                thisNode.lastFilteringHashValue.Value = filterReadyHashValue;
                            });
                        });
                    }
                    catch (Exception ex)
                    {
                        if (log.IsErrorEnabled)
                            log.Error("Failed to calculate refresh button in for filter calculation dependency.", ex);
                        // Logged here because the worker thread gives no other context; then
                        // rethrown so the failure is not hidden.
                        throw;
                    }
                });
        }

        #endregion

        #region PropertyNames

        /// <exclude/>
        [DoNotUseOutsideAssembly]
        public new abstract class PropertyNames : CalculationDependency<FilterCollection>.PropertyNames
        {
            /// <exclude/>
            protected PropertyNames() { }

            #region Property names list

            /// <exclude/>
            public static readonly PropertyName FilteredRowsChanged = DocumentNode.PropertyNames.CreatePropertyName("FilteredRowsChanged");
            /// <exclude/>
            public static readonly PropertyName LastFilteringHashValue = DocumentNode.PropertyNames.CreatePropertyName("LastFilteringHashValue");
            /// <exclude/>
            public static readonly PropertyName LastFilteringWasFull = DocumentNode.PropertyNames.CreatePropertyName("LastFilteringWasFull");
            /// <exclude/>
            public static readonly PropertyName LastFilteringWasEmpty = DocumentNode.PropertyNames.CreatePropertyName("LastFilteringWasEmpty");
            #endregion
        }

        #endregion

        #region Serialization

        /// <exclude/>
        protected TableFilterSetCalculationDependency(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            DeserializeProperty<bool>(info, context,
                TableFilterSetCalculationDependency.PropertyNames.FilteredRowsChanged,
                out signalFilterRowsChanged);
            DeserializeProperty<HashValue>(info, context,
                TableFilterSetCalculationDependency.PropertyNames.LastFilteringHashValue,
                out lastFilteringHashValue);
            DeserializeProperty<bool>(info, context,
                TableFilterSetCalculationDependency.PropertyNames.LastFilteringWasEmpty,
                out lastFilteringWasEmpty);
            DeserializeProperty<bool>(info, context,
                TableFilterSetCalculationDependency.PropertyNames.LastFilteringWasFull,
                out lastFilteringWasFull);

        }

        /// <exclude/>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Write order differs from the read order in the deserializing constructor; each value
            // is looked up by its property name.
            base.GetObjectData(info, context);
            SerializeProperty(info, context, this.lastFilteringWasFull);
            SerializeProperty(info, context, this.lastFilteringWasEmpty);
            SerializeProperty(info, context, this.lastFilteringHashValue);
            SerializeProperty(info, context, this.signalFilterRowsChanged);

        }
        #endregion

    }
}
