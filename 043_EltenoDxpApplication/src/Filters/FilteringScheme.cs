using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using System.Collections;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Filters
{
    /// <summary>
    /// A collection of FilterCollection objects. 
    /// </summary>
    [Serializable]
    [ApiVersion("2.0")]
    [PersistenceVersion(2, 0)]
    public sealed class FilteringScheme : DocumentNodeList<FilterCollection>
    {
        /// <summary>
        /// A base class for containing the property names for <see cref="FilteringScheme"/>.
        /// </summary>
        [ApiVersion("2.0")]
        public abstract new class PropertyNames : DocumentNodeListBase<FilterCollection>.PropertyNames
        {
            /// <summary>
            /// Used internally.
            /// </summary>
            [ApiVersion("2.0")]
            public static readonly PropertyName FilteringSelectionReference = CreatePropertyName("DataSelection");

            /// <summary>
            /// Used internally.
            /// </summary>
            [ApiVersion("2.0")]
            public static readonly PropertyName AutoConfigureFilterCollections = CreatePropertyName("AutoConfigureFilterCollections");
        }

        /// <summary>
        /// Selection providers of newly created filter collections are registered here, one for
        /// each data table.
        /// </summary>
        private readonly UndoableCrossReferenceProperty<DataFilteringSelection> dataSelection;
        private readonly UndoableProperty<bool> autoConfigureFilterCollections;
        
        /// <summary>
        /// A reference to the corresponding data filter selection object.
        /// </summary>
        [ApiVersion("2.0")]
        public DataFilteringSelection FilteringSelectionReference
        {
            [ApiVersion("2.0")]
            get { return dataSelection.Value; }
        }

        /// <summary>
        /// Whether the filter collections should be automatically configured when they are
        /// created for new data tables.
        /// </summary>
        [ApiVersion("2.0")]
        public bool AutoConfigureFilterCollections
        {
            [ApiVersion("2.0")]
            get { return autoConfigureFilterCollections.Value; }
            [ApiVersion("2.0")]
            set { autoConfigureFilterCollections.Value = value; }
        }

        internal DataManager DataManager
        {
            get { return Context.GetService<DataManager>(); }
        }

        internal FilteringScheme(DataFilteringSelection dataSelection)
        {
            CreateProperty(PropertyNames.FilteringSelectionReference, out this.dataSelection,
                           dataSelection);
            CreateProperty(PropertyNames.AutoConfigureFilterCollections, out autoConfigureFilterCollections, false);
            InitRuntimeProperties();
        }

        /// <summary>
        /// Resets all contained filters contained in all filter collections.
        /// </summary>
        [ApiVersion("2.0")]
        public void ResetAllFilters()
        {
            // Resetting every collection inside one transaction makes the whole reset a single
            // undoable step.
            InternalTransaction(delegate
                                    {
                                        foreach (FilterCollection fc in this)
                                        {
                                            fc.ResetAllFilters();
                                        }
                                    });
        }

        /// <summary>
        /// Reset is worth offering as soon as any collection filters away at least one row; with no
        /// collections it is false.
        /// </summary>
        internal bool ResetEnabled
        {
            get 
            {
                bool enabled = false;
                foreach (FilterCollection filterCollection in this)
                {
                    if (!filterCollection.FilteredRows.IsFull)
                    {
                        enabled = true;
                        break;
                    }
                }
                return enabled;
            }
        }

        /// <summary>
        /// Returns the filter collection corresponding to the supplied data table or null if it doesn't exist.
        /// </summary>
        [ApiVersion("2.0")]
        public FilterCollection this[DataTable dataTable]
        {
            [ApiVersion("2.0")]
            get
            {
                Robustness.ValidateArgumentNotNull("dataTable", dataTable);
                // Tables are matched by name, not by reference, and collections whose table is
                // gone are skipped. Gives null when there is no match.
                return Find(delegate(FilterCollection match) { return match.DataTableReference != null && match.DataTableReference.Name == dataTable.Name; });
            }
        }

        /// <summary>
        /// Gets the default filter collection, the one corresponding to the default data table.
        /// </summary>
        [ApiVersion("2.0")]
        public FilterCollection DefaultFilterCollection
        {
            [ApiVersion("2.0")]
            get { return this[DataManager.Tables.DefaultTableReference]; }
        }

        /// <summary>
        /// Takes a snapshot of the current filter collections, ignoring filters
        /// that are set to their initial value.
        /// </summary>
        /// <returns>A FilteringSchemeSnapshot with one entry per filter collection.</returns>
        internal FilteringSchemeSnapshot TakeSnapshot()
        {
            return TakeSnapshot(false);
        }

        /// <summary>
        /// Takes a snapshot of the current filter collections.
        /// </summary>
        /// <param name="includeUnmodifiedFilters">If this is true then also filters set at their initial values are included.</param>
        internal FilteringSchemeSnapshot TakeSnapshot(bool includeUnmodifiedFilters)
        {
            var result = new FilteringSchemeSnapshot();

            foreach (FilterCollection fc in this)
            {
                result.TableFilterSetSnapshots.Add(fc.TakeSnapshot(includeUnmodifiedFilters));
            }

            return result;
        }

        /// <summary>
        /// Applies a filter set snapshot.
        /// </summary>
        /// <param name="executionContext">The execution context.</param>
        /// <param name="filterSetSnapshot">The snapshot.</param>
        /// <param name="resetFirst">Whether to reset all the filters first.</param>
        internal bool ApplySnapshot(ExecutionContext executionContext, FilteringSchemeSnapshot filterSetSnapshot, bool resetFirst)
        {
            bool applied = false;
            Transactions.ExecuteTransaction(delegate
                {
                    if (resetFirst)
                    {
                        ResetAllFilters();
                    }

                    var tableFilterSetSnapshots = new Dictionary<DataTable, TableFilterSetSnapshot>();
                    bool existsDataTableSnapshotEntryWithoutDataTableRef = false;
                    foreach (TableFilterSetSnapshot tableFilterSetSnapshot in filterSetSnapshot.TableFilterSetSnapshots)
                    {
                        var table = tableFilterSetSnapshot.DataTableReference;
                        if (table != null)
                        {
                            // Dictionary.Add throws if two entries in the snapshot refer to the
                            // same table, which aborts the transaction.
                            tableFilterSetSnapshots.Add(table, tableFilterSetSnapshot);
                        }
                        else
                        {
                            // Entries whose table has been deleted cannot be applied; they are
                            // reported once as an error instead of being dropped silently.
                            existsDataTableSnapshotEntryWithoutDataTableRef = true;
                        }
                    }

                    if (existsDataTableSnapshotEntryWithoutDataTableRef)
                    {
                        executionContext.LogErrorMessage(Resources.FilterReferesToDeletedDatatable);
                    }

                    foreach (FilterCollection fc in this)
                    {
                        DataTable table = fc.DataTableReference;
                        TableFilterSetSnapshot snapshot;
                        // Tables are matched here by reference, unlike the name match in the
                        // indexer. Collections with no snapshot entry keep their current filters.
                        if (table != null && tableFilterSetSnapshots.TryGetValue(table, out snapshot))
                        {
                            fc.ApplySnapshot(executionContext, snapshot);
                            // Returns true if at least one collection received a snapshot, even
                            // when nothing actually changed.
                            applied = true;
                        }
                    }
                }
            );

            return applied;
        }


        private static void InitRuntimeProperties()
        {
        }

        #region Serialization
        
        /// <summary>
        /// Used internally.
        /// </summary>
        internal FilteringScheme(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            DeserializeProperty(info, context, PropertyNames.FilteringSelectionReference, out dataSelection);
            DeserializeProperty(info, context, PropertyNames.AutoConfigureFilterCollections, out autoConfigureFilterCollections);
            InitRuntimeProperties();
        }
        
        /// <summary>
        /// Used internally.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            SerializeProperty(info, context, dataSelection);
            SerializeProperty(info, context, autoConfigureFilterCollections);
        }

        #endregion Serialization

        /// <summary>
        /// Declares event handlers for internal events. Used internally.
        /// </summary>
        /// <param name="eventManager">Used internally.</param> 
        protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
        {
            base.DeclareInternalEventHandlers(eventManager);
            // Runs after each transaction that changes the table list, so filter collections
            // follow added and removed tables.
            eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteWithoutView, TableCollectionChanged, Trigger.CreatePropertyTrigger(DataManager.Tables, DataTableCollection.PropertyNames.Items));
        }

        private void TableCollectionChanged(DocumentNode changedNode, PropertyName propertyName)
        {
            SynchronizeFilterCollections();
        }

        /// <summary>
        /// Synchronizes the filter collections with the data tables. This is done by creating filter collections
        /// for new data tables and removing filters collections without corresponding data tables.
        /// If the AutoConfigureFilterCollections flag is set, each new filter collection is auto configured. Used internally.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal void SynchronizeFilterCollections()
        {
            using (Timing.BeginBlock("FilteringScheme.SynchronizeFilterCollections"))
            {
                // Create filter collections for new data tables
                foreach (DataTable dataTable in DataManager.Tables)
                {
                    // A collection is created only for a table without one, so running this twice
                    // does not create duplicates.
                    if (this[dataTable] == null)
                    {
                        FilterCollection filterCollection = new FilterCollection(dataTable);

                        // Added to the scheme before it is configured and registered, so it is
                        // already part of the document when AutoConfigure runs.
                        Add(filterCollection);
                        if (AutoConfigureFilterCollections)
                        {
                            filterCollection.AutoConfigure();
                        }
                        FilteringSelectionReference.AddSelectionProvider(filterCollection.SelectionProvider, dataTable);
                    }
                }

                // Remove filter collections without corresponding data table
                IList<FilterCollection> list = new List<FilterCollection>();
                foreach (FilterCollection filterCollection in this)
                {
                    if (filterCollection.DataTableReference == null)
                    {
                        list.Add(filterCollection);
                    }
                }
                foreach (FilterCollection filterCollection in list)
                {
                    Remove(filterCollection);
                }
            }
        }

        /// <summary>
        /// Enables auto configuration and auto configures each filter collection.
        /// </summary>
        [ApiVersion("2.0")]
        public void AutoConfigure()
        {
            // The flag is set first so that collections created for tables added later are also
            // auto configured.
            AutoConfigureFilterCollections = true;
            foreach (FilterCollection filterCollection in this)
            {
                filterCollection.AutoConfigure();
            }
        }
    }
}
