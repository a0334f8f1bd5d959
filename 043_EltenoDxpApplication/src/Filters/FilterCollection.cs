/*
 * Keeps the filters shown for one DataTable, one Filter per column plus a separate
 * AdditionalFilterCollection, and derives row selections from them. An invariant keeper
 * (ColumnCollectionChanged) removes filters whose column left the table and, when both this
 * collection's and the table's AutoCreateFilters are on, adds filters for eligible columns. Lazily
 * computed runtime properties hold the AND of all filter selections (FilteredRows), a per-name
 * selection that leaves out that filter's own selection (FilteredByOthers), the selection from the
 * enclosing FilteringScheme, and a column-node-id to item-index map. That map drives name lookups
 * and routes column change events to the affected filters. Snapshots duplicate FilterBase objects
 * out of the filters and back into them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using log4net;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Filters
{
    /// <summary>
    /// A collection of filters that shows filters for a specific <see cref="DataTable"/>.
    /// </summary>
    [Serializable]
    [ApiVersion("2.0")]
    [PersistenceVersion(33, 0)]
    [PersistenceCompatibilityFieldAdded(33, 0, "AdditionalFilters", typeof(AdditionalFilterCollection))]
    public sealed partial class FilterCollection : DocumentNodeListBase<Filter>, IUniqueNameGenerator
    {
        /// <summary>
        /// Defines the property names on objects of the <see cref="FilterCollection"/> type.
        /// </summary>
        [ApiVersion("2.0")]
        public new abstract class PropertyNames : DocumentNodeListBase<Filter>.PropertyNames
        {
            /// <summary>
            /// Name of the <see cref="AutoCreateFilters"/> property.
            /// </summary>
            [ApiVersion("2.0")]
            public static readonly PropertyName AutoCreateFilters = DocumentNode.PropertyNames.CreatePropertyName("AutoCreateFilters");
            /// <summary>
            /// Name of the <see cref="DataTableReference"/> property.
            /// </summary>
            [ApiVersion("2.0")]
            public static readonly PropertyName DataTableReference = DocumentNode.PropertyNames.CreatePropertyName("DataTable");
            /// <summary>
            /// Name of the <see cref="FilteredRows"/> property.
            /// </summary>
            [ApiVersion("2.0")]
            public static readonly PropertyName FilteredRows = DocumentNode.PropertyNames.CreatePropertyName("FilteredRows");
            /// <summary>
            /// Name of the <see cref="FilteredByOthers"/> property.
            /// </summary>
            [DoNotUseOutsideAssembly]// This property is only used within Visual Analyzer
            internal static readonly PropertyName FilteredByOthers = DocumentNode.PropertyNames.CreatePropertyName("FilteredByOthers");
        }

        /// <summary>
        /// Defines the private property names on objects of the <see cref="FilterCollection"/> type.
        /// </summary>
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            /// <summary>
            /// Property names for state kept out of the public PropertyNames; ColumnNodeIdToIndex
            /// names the columnToFilter runtime property, and RelatedFilteredByOthers is read by
            /// FilteredByOthersCompute.
            /// </summary>
            public static readonly PropertyName ColumnNodeIdToIndex = CreatePropertyName("ColumnNodeIdToIndex");
            public static readonly PropertyName RelatedFilteredByOthers = CreatePropertyName("RelatedFilteredByOthers");
            public static readonly PropertyName SelectionProvider = CreatePropertyName("SelectionProvider");
            public static readonly PropertyName AdditionalFilters = CreatePropertyName("AdditionalFilters");
        }


        /// <summary>
        /// Creates the persisted properties first, then the runtime properties. The selection
        /// provider is built from the table argument and this collection, so it is tied to the
        /// table passed in here.
        /// </summary>
        internal FilterCollection(DataTable dataTable) : base()
        {
            #region Properties
            CreateProperty(PropertyNames.DataTableReference, out this.dataTable, dataTable);
            CreateProperty(PropertyNames.AutoCreateFilters, out autoCreateFilters, false);
            CreateReadOnlyProperty(PrivatePropertyNames.AdditionalFilters, new AdditionalFilterCollection(), out additionalFilters);
            CreateReadOnlyProperty(PrivatePropertyNames.SelectionProvider, new TableFilterSetSelectionProvider(dataTable, this), out selectionProvider);
            #endregion
            // Runtime properties are marked NonSerialized, so both constructors build them through
            // the same helper rather than reading them from a stream.
            InitRuntimeProperties(out filteredRows, out filteredByOthers, out relatedFilteredByOthers, out columnToFilter);
        }

        /// <summary>
        /// Reads the persisted properties back in the order GetObjectData wrote them: selection
        /// provider, table reference, AutoCreateFilters, then AdditionalFilters when the stream has
        /// them.
        /// </summary>
        internal FilterCollection(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.SelectionProvider, out selectionProvider);
            DeserializeProperty(info, context, PropertyNames.DataTableReference, out dataTable);
            DeserializeProperty(info, context, PropertyNames.AutoCreateFilters, out autoCreateFilters);

            // Streams persisted before version 33.0 carry no AdditionalFilters entry, so an empty
            // collection is created instead of being read. This matches the version check in
            // GetObjectData and the PersistenceCompatibilityFieldAdded attribute.
            if (GetPersistedVersion(info, context, typeof(FilterCollection)).IsLessThan(33,0))
            {
                //Older than 33.0.
                CreateReadOnlyProperty(PrivatePropertyNames.AdditionalFilters, new AdditionalFilterCollection(), out additionalFilters);
            }
            else
                DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.AdditionalFilters, out additionalFilters);

            // Derived selections and the column map are recomputed from the restored filters and
            // are not read from the stream.
            InitRuntimeProperties(out filteredRows, out filteredByOthers, out relatedFilteredByOthers, out columnToFilter);
        }


        /// <summary>
        /// Gets or sets a value indicating whether to automatically create filters for all simple columns.
        /// </summary>
        [ApiVersion("2.0")]
        public bool AutoCreateFilters
        {
            [ApiVersion("2.0")]
            get { return autoCreateFilters.Value; }
            [ApiVersion("2.0")]
            set { autoCreateFilters.Value = value; }
        }

        /// <summary>
        /// Gets a value indicating whether filters should be created automatically.
        /// </summary>
        internal bool CreateFiltersAutomatically => AutoCreateFilters && DataTableReference.AutoCreateFilters;

        /// <summary>
        /// Gets the data table reference.
        /// </summary>
        [ApiVersion("2.0")]
        public DataTable DataTableReference
        {
            [ApiVersion("2.0")]
            get { return dataTable.Value; }
        }

        /// <summary>
        /// Gets the uncategorized indexes in the table that have been filtered out by <b>all</b> filters in the collection.
        /// Will never return multicategorized rows excluded in only some filters..
        /// </summary>
        [ApiVersion("2.0")]
        public IndexSet FilteredRows
        {
            // Converts the lazily computed Selection from FilteredRowsCompute into an IndexSet for
            // the current table on each read.
            [ApiVersion("2.0")]
            get { return filteredRows.Value.GetIndexSet(DataTableReference); }
        }

        /// <summary>
        /// Gets the data manager.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal DataManager DataManager => Context.GetService<DataManager>();

        /// <summary>
        /// Raw Selection behind FilteredRows, without the IndexSet conversion;
        /// FilteredByOthersCompute ANDs it into the entries for full filters.
        /// </summary>
        internal Selection FilterSelection => filteredRows.Value;

        /// <summary>
        /// Reads the evaluated-and-valid flag first and only touches Value when the flag is set.
        /// Otherwise the out parameter is null and the result is false.
        /// </summary>
        internal bool TryGetFilterSelectionValidInLive(out Selection selection)
        {
            var v = filteredRows.IsEvaluatedAndValidInLive;
            selection = v ? filteredRows.Value: null;
            return v;
        }

        /// <summary>
        /// Gets the rows that are included in this filtering scheme, but not in this filter set, including rendering settings. 
        /// Multicategorized data with exclusions is taken into account even if all exclusions are covered by the filtering scheme.
        /// Infinity selections must be resolved before calling this!
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal Dictionary<string, Selection> FilteredByOthers => filteredByOthers.Value;

        /// <summary>
        /// Indexes excluded by filters only in other documents
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal Selection RelatedFilteredByOthers => relatedFilteredByOthers.Value;

        /// <summary>
        /// Created in the constructor from the table and this collection, and persisted as a
        /// read-only property.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal TableFilterSetSelectionProvider SelectionProvider => selectionProvider;

        /// <summary>
        /// Filters kept beside the main items. They are ANDed into FilteredRows, included in
        /// FilteredByOthers and reset by ResetAllFilters. They are not in the column map and are
        /// not part of snapshots.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal AdditionalFilterCollection AdditionalFilters => additionalFilters;

        /// <summary>
        /// Gets the <see cref="Filter"/> associated with the specified <see cref="DataColumn"/>.
        /// </summary>
        /// <param name="dataColumn">The data column.</param>
        /// <returns>The filter.</returns>
        [ApiVersion("2.0")]
        public Filter this[DataColumn dataColumn]
        {
            // Delegates to the name indexer, so the filter is found through the column of that
            // name in this collection's table, not through the passed column instance.
            [ApiVersion("2.0")]

            get
            {
                Robustness.ValidateArgumentNotNull("dataColumn", dataColumn);

                return this[dataColumn.Name];
            }
        }

        /// <summary>
        /// Gets the filter for the specified column name.
        /// </summary>
        /// <param name="name">The column name.</param>
        /// <returns>The filter.</returns>
        public Filter this[string name]
        {
            [ApiVersion("2.0")]
            get
            {
                Robustness.ValidateArgumentNotNull("name", name);

                // Both steps must succeed. The name must resolve to a column of the table, and the
                // column's node id must have an entry in the map. For a column with several
                // filters, the map's TryGetFilter gives only the first item index.
                if (dataTable.Value.Columns.TryGetValue(name, out var column) &&
                    columnToFilter.Value.TryGetFilter(column.DocumentNodeId, out var index))
                {
                    // Checks the index from the map against the current Count before reading the
                    // item.
                    Robustness.ValidateArgumentIndexAfterContractBlock("index", Count, index);
                    return this[index];
                }
                else
                {
                    // Thrown both when the name is not a column of the table and when the column
                    // has no filter.
                    throw new ArgumentException("The collection does not contain a filter with the specified name.");
                }
            }
        }

        /// <summary>
        /// Adds a new filter for the specified data column and returns a reference to it.
        /// </summary>
        /// <param name="dataColumn"></param>
        /// <returns>A reference to the new filter.</returns>
        [ApiVersion("2.0")]
        public Filter AddNewFilter(DataColumn dataColumn)
        {
            // Runs the Items invariant first, so columns removed or added since the last change
            // are reconciled before the new filter goes in.
            OnAccessingItems();
            // May return null without adding anything when the column's suggested filter type is
            // None.
            return InternalAddNewFilter(dataColumn);
        }

        /// <summary>
        /// Adds a new filter extension type for the specified data column and returns a reference to it.
        /// </summary>
        /// <param name="filterIdentifier">The type identifier of the filter type to add.</param>
        /// <param name="dataColumn">The data column to add the filter on.</param>
        /// <returns>A reference to the new filter.</returns>
        [ApiVersion("2.0")]
        public Filter AddNewFilter(TypeIdentifier filterIdentifier, DataColumn dataColumn)
        {
            // Unlike the single-argument overload, this path does not call CanShowFilter and adds
            // the filter whatever the column's type or visibility.
            Robustness.ValidateArgumentNotNull(nameof(filterIdentifier), filterIdentifier);
            Robustness.ValidateArgumentNotNull(nameof(dataColumn), dataColumn);

            OnAccessingItems();

            // A second filter on an already filtered column is added as well. The name indexer
            // then still returns the first one.
            var filter = new Filter(filterIdentifier, dataColumn);
            InternalAdd(filter);
            return filter;
        }

        /// <summary>
        /// Automaticaly configures the filters of the filter collection.
        /// </summary>
        [ApiVersion("2.0")]
        public void AutoConfigure()
        {
            // Only if we currently have zero filters.
            if (Count == 0)
            {
                // Runs only when the collection is empty. A timing block wraps the work, and the
                // property change and the added filters share one transaction.
                using (Timing.BeginBlock("FilterCollection.AutoConfigure"))
                {
                    InternalTransaction(() =>
                    {
                        // Must be set before the check below, because CreateFiltersAutomatically
                        // reads this flag together with the table's own AutoCreateFilters.
                        autoCreateFilters.Value = true;
                        if (CreateFiltersAutomatically)
                        {
                            // Goes through the public AddNewFilter for each eligible column, so
                            // every add re-checks the Items invariant.
                            AddFiltersForAllColumns();
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Clear all filters.
        /// </summary>
        [ApiVersion("2.0")]
        public void Clear()
        {
            // The invariant is brought up to date before clearing so the clear acts on the current
            // item list.
            OnAccessingItems();
            InternalClear();
        }


        /// <summary>
        /// Gets a value indicating whether the collection contains a filter for the specified column.
        /// </summary>
        /// <param name="name">The column name.</param>
        /// <returns>True if the collection contains the specified column.</returns>
        [ApiVersion("2.0")]
        public bool Contains(string name)
        {
            // Name-based check. It is false when the table has no column of that name, and also
            // when the column exists but the map has no filter for its node id.
            return dataTable.Value.Columns.TryGetValue(name, out var column) && 
                   columnToFilter.Value.TryGetFilter(column.DocumentNodeId, out _);
        }


        /// <summary>
        /// Gets a value indicating whether the collection contains a filter for the specified column.
        /// </summary>
        /// <param name="column">The data column.</param>
        /// <returns>True if the collection contains the specified column.</returns>
        [ApiVersion("2.0")]
        public bool Contains(DataColumn column)
        {
            // Only the column's name is used, so a column from another table with the same name
            // reports this table's state.
            Robustness.ValidateArgumentNotNull("column", column);
            return Contains(column.Name);
        }

        /// <summary>
        /// Removes the filter from the model.
        /// </summary>
        /// <param name="item">The filter to remove.</param>
        [ApiVersion("2.0")]
        public void Remove(Filter item)
        {
            // Reconciles items with the table before removal, as the other mutating members do.
            OnAccessingItems();
            InternalRemove(item);
        }

        /// <summary>
        /// Reset all filters of the filter collection.
        /// </summary>
        [ApiVersion("2.0")]
        public void ResetAllFilters()
        {
            // Resets both the main filters and the additional filters inside one transaction.
            InternalTransaction(() =>
            {
                foreach (Filter filter in this)
                {
                    filter.Reset();
                }
                foreach (Filter filter in AdditionalFilters)
                {
                    filter.Reset();
                }
            });
        }

        #region IUniqueNameGenerator Members
        /// <summary>
        /// Uniqueness is judged against the table's column names, not against filter names.
        /// </summary>
        string IUniqueNameGenerator.GenerateUniqueName(string suggestedName)
        {
            return NameString.CreateUniqueName(suggestedName, DataTableReference.Columns.Names);
        }

        bool IUniqueNameGenerator.IsUnique(string name)
        {
            foreach (DataColumn column in DataTableReference.Columns)
            {
                // Compares case-insensitively under the current culture, so "Sales" and "sales"
                // clash.
                if (string.Compare(column.Name, name, StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    return false;
                }
            }
            return true;
        }

        string IUniqueNameGenerator.RenameUniqueName(string originalName, string suggestedName)
        {
            // Example: " Axis.Sales " is trimmed to "Axis.Sales" and then rewritten to
            // "Axis_Sales". Replace acts on every occurrence of the prefix text, not only the
            // leading one.
            suggestedName = suggestedName.Trim();
            if (suggestedName.StartsWith("Axis.", StringComparison.OrdinalIgnoreCase))
            {
                suggestedName = suggestedName.Replace("Axis.", "Axis_");
            }

            if (suggestedName.StartsWith("Hierarchy.", StringComparison.OrdinalIgnoreCase))
            {
                suggestedName = suggestedName.Replace("Hierarchy.", "Hierarchy_");
            }

            // The column being renamed is left out of the taken names, so keeping its own name
            // counts as unique.
            List<string> names = new List<string>(DataTableReference.Columns.Count);
            foreach (DataColumn column in DataTableReference.Columns)
            {
                if (column.Name != originalName)
                {
                    names.Add(column.Name);
                }
            }

            return NameString.CreateUniqueName(suggestedName, names);
        }
        #endregion
        /// <summary>
        /// Duplicates each snapshot FilterBase and queues it under its column in snapshot order.
        /// Each filter of this collection then takes the next queued base for its column. Example:
        /// if the snapshot has two filters on column A and the collection has one, the first is
        /// applied and the second is dropped. Filters with no queued base keep their current
        /// FilterBase.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal void ApplySnapshot(ExecutionContext executionContext, TableFilterSetSnapshot filterSnapshot)
        {
            Transactions.ExecuteTransaction(() =>
            {
                Dictionary<DataColumn, Queue<FilterBase>> filterBases = new Dictionary<DataColumn, Queue<FilterBase>>();
                bool removed = false;
                foreach (var originalFilterBase in filterSnapshot.Filters)
                {
                    // The duplicate keeps the snapshot unchanged when the base is later assigned
                    // into a live filter.
                    FilterBase filterBase = originalFilterBase.Duplicate();

                    DataColumn dataColumn = null;
                    ColumnFilter cf = filterBase as ColumnFilter;
                    if (cf != null)
                    {
                        dataColumn = cf.DataColumnReference;
                        // A ColumnFilter that points at a hierarchy column is treated like a
                        // filter on a deleted column and is not queued.
                        if (dataColumn != null && dataColumn.IsHierarchyColumn)
                        {
                            dataColumn = null;
                        }
                    }

                    HierarchyFilter hf = filterBase as HierarchyFilter;
                    if (hf != null)
                    {
                        // A HierarchyFilter is queued under its column even when that column is a
                        // hierarchy column.
                        dataColumn = hf.DataColumnReference;
                    }

                    if (dataColumn != null)
                    {
                        // Snapshot filters on the same column go, in order, to this collection's
                        // filters on that column.
                        if (!filterBases.ContainsKey(dataColumn))
                        {
                            filterBases.Add(dataColumn, new Queue<FilterBase>());
                        }
                        filterBases[dataColumn].Enqueue(filterBase);
                    }
                    else
                    {
                        // Any snapshot filter without a usable column sets this flag. The error
                        // below is logged once however many filters were dropped.
                        removed = true;
                    }
                }

                if (removed)
                {
                    executionContext.LogErrorMessage(Resources.FilterReferesToDeletedColumn);
                }

                foreach (Filter filter in this)
                {
                    FilterBase fb = filter.FilterBase;
                    DataColumn dataColumn = null;
                    ColumnFilter cf = fb as ColumnFilter;
                    if (cf != null)
                    {
                        dataColumn = cf.DataColumnReference;
                    }
                    HierarchyFilter hf = fb as HierarchyFilter;
                    if (hf != null)
                    {
                        dataColumn = hf.DataColumnReference;
                    }

                    // A filter on a column that has no queue, or whose queue is already empty,
                    // keeps its existing FilterBase.
                    if (dataColumn != null && filterBases.TryGetValue(dataColumn, out Queue<FilterBase> queue) && queue.Count > 0)
                    {
                        filter.FilterBase = queue.Dequeue();
                    }
                }
            });
        }

        /// <summary>
        /// After the base work, requires the Items invariant to hold. ColumnCollectionChanged is
        /// registered as the keeper of that invariant in DeclareInternalEventHandlers.
        /// </summary>
        internal override void OnAccessingItems()
        {
            base.OnAccessingItems();
            EnsureInvariantHolds(PropertyNames.Items);
        }

        [DoNotUseOutsideAssembly]
        internal void AddFiltersForAllColumns()
        {
            // The eligible columns are copied into an array before adding. Columns that already
            // have a filter are not skipped here; AutoConfigure calls this only when Count is
            // zero.
            DataColumn[] columns = DataTableReference.Columns.FindAll(CanShowFilter).ToArray();
            foreach (DataColumn column in columns)
            {
                AddNewFilter(column);
            }
        }

        /// <summary>
        /// With includeUnmodifiedFilters false, only filters with ModifiedSymbols or
        /// IncludeInBookmarkWhenNotModified set are captured. Additional filters are never
        /// included.
        /// </summary>
        internal TableFilterSetSnapshot TakeSnapshot(bool includeUnmodifiedFilters)
        {
            TableFilterSetSnapshot result = new TableFilterSetSnapshot(DataTableReference);
            foreach (Filter filter in this)
            {
                if (includeUnmodifiedFilters ||
                    filter.ModifiedSymbols ||
                    filter.IncludeInBookmarkWhenNotModified)
                {
                    // The snapshot holds duplicates, so later changes to the live filters do not
                    // alter it.
                    var duplicate = filter.FilterBase.Duplicate();
                    result.Filters.Add(duplicate);
                }
            }

            return result;
        }

        /// <summary>
        /// Adds the event handlers.
        /// </summary>
        /// <param name="eventManager">The event manager.</param>
        protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
        {
            // Calls the base first so the inherited handlers stay registered.
            base.DeclareInternalEventHandlers(eventManager);

            // The trigger follows DataTableReference as a mutable reference, so when the table
            // changes it listens to the new table's columns instead.
            eventManager.AddInvariantKeeper(ColumnCollectionChanged, PropertyNames.Items,
                                            Trigger.CreateMutablePropertyTrigger(this, PropertyNames.DataTableReference, ColumnCollectionChangedReferenceTrigger));
        }

        /// <summary>
        /// Gets the object data.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The streaming context.</param>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The write order must match the deserialization constructor, which reads these
            // entries back.
            base.GetObjectData(info, context);

            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.SelectionProvider, selectionProvider);
            SerializeProperty(info, context, dataTable);
            SerializeProperty(info, context, autoCreateFilters);

            // AdditionalFilters is written only for target versions 33.0 and later, matching the
            // IsLessThan(33,0) branch on load.
            if (context.GetPersistingVersion().IsGreaterThanOrEqual(33, 0))
                SerializeReadOnlyProperty(info, context, PrivatePropertyNames.AdditionalFilters, additionalFilters);
        }

        /// <summary>
        /// Gets the specified service from the context.
        /// </summary>
        protected override object GetService(Type serviceType)
        {
            // Descendants that ask the context for IUniqueNameGenerator get this collection, so
            // their names are checked against the table's column names.
            if (serviceType == typeof(IUniqueNameGenerator))
            {
                return this;
            }

            return base.GetService(serviceType);
        }

        #region Properties
        /// <summary>
        /// Undoable per-collection switch. Automatic creation needs this flag and the table's
        /// AutoCreateFilters to be true together.
        /// </summary>
        private readonly UndoableProperty<bool> autoCreateFilters;
        #endregion

        #region Properties
        /// <summary>
        /// Undoable cross reference to the table whose columns the filters follow; the column
        /// triggers and row-count triggers are keyed off it.
        /// </summary>
        private readonly UndoableCrossReferenceProperty<DataTable> dataTable;
        #endregion

        #region Properties

        #pragma warning disable 649
        /// <summary>
        /// Rebuilt from the items by ColumnNodeIdToIndexComputer. It maps column node ids to item
        /// indexes for the name indexer, Contains and event routing.
        /// </summary>
        [NonSerialized]
        private readonly RuntimeProperty<DataColumnToFilter> columnToFilter;
        #pragma warning restore 649

        #endregion

        #region Static helper methods and fields
        /// <summary>
        /// Convenience form that discards the reasons a column was rejected.
        /// </summary>
        internal static bool CanShowFilter(DataColumn column)
        {
            return CanShowFilter(column, new FilterCreationInquiry());
        }

        /// <summary>
        /// All checks run without stopping early, so the inquiry records every reason. Example: a
        /// hidden column of a non-simple type sets both NotSimpleType and Hidden and returns false.
        /// Measure and NamedSet exclude each other because of the else-if.
        /// </summary>
        internal static bool CanShowFilter(DataColumn column, FilterCreationInquiry inquiry)
        {
            bool result = true;
            DataType type = column.Properties.DataType;            
            if (!type.IsSimple)
            {
                inquiry.NotSimpleType = true;
                result = false;
            }

            if (!column.Visible)
            {
                inquiry.Hidden = true;
                result = false;
            }

            if (column.Values.IsCubeMeasure)
            {
                inquiry.Measure = true;
                result = false;
            }
            else if (column.Values.IsDynamicNamedSet)
            {
                inquiry.NamedSet = true;
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Collects results across many columns. The flags are only ever set to true, so each flag
        /// means at least one column had that condition.
        /// </summary>
        internal class FilterCreationInquiry
        {
            /// <summary>
            /// True if the column's data type is not simple.
            /// </summary>
            public bool NotSimpleType { get; set; }

            /// <summary>
            /// True if the column is a measure
            /// </summary>
            public bool Measure { get; set; }

            /// <summary>
            /// True if the column is a dynamic named set
            /// </summary>
            public bool NamedSet { get; set; }

            /// <summary>
            /// True if a filter already is created on this column
            /// </summary>
            public bool FilterPresent { get; set; }

            /// <summary>
            /// True if the column is invisible
            /// </summary>
            public bool Hidden { get; set; }

            /// <summary>
            /// Count of valid columns
            /// </summary>
            public int ValidColumnCount { get; set; }
        }

        /// <summary>
        /// Columns that pass CanShowFilter either count as valid or set FilterPresent when the
        /// default filtering scheme already filters them. Example: for a hidden column, an already
        /// filtered column and a new eligible column, the result has Hidden true, FilterPresent
        /// true and ValidColumnCount 1.
        /// </summary>
        internal static FilterCreationInquiry CanCreateFilterForColumns(IEnumerable<DataColumn> columns)
        {
            FilterCreationInquiry result = new FilterCreationInquiry();
            FilteringScheme filteringSchemeReference = null;
            foreach (DataColumn column in columns)
            {
                if (CanShowFilter(column, result))
                {
                    if (filteringSchemeReference == null)
                    {
                        // The default filtering scheme is looked up once, through the context of
                        // the first eligible column, and reused for the rest.
                        filteringSchemeReference = column.Context.GetService<FilteringSchemeCollection>().DefaultFilteringSchemeReference;
                    }
                    DataTable dataTable = column.Context.GetAncestor<DataTable>();

                    // Looks up the filter collection for the column's own table in that scheme;
                    // Contains there matches by column name.
                    if (filteringSchemeReference[dataTable].Contains(column))
                    {
                        result.FilterPresent = true;
                        continue;
                    }

                    result.ValidColumnCount++;
                }
            }

            return result;
        }
        #endregion Static helper methods and fields

        #region Internal Helper Methods

        /// <summary>
        /// Looks up by name, so it behaves like the name indexer.
        /// </summary>
        internal bool TryGetFilter(DataColumn column, out Filter filter)
        {
            return TryGetFilter(column.Name, out filter);
        }

        /// <summary>
        /// Tries to get a filter based on the specified column name.
        /// </summary>
        /// <param name="columnName">The column name of the filter.</param>
        /// <param name="filter">The filter or null.</param>
        /// <returns>True, if the column name exists in the collection.</returns>
        [DoNotUseOutsideAssembly]
        internal bool TryGetFilter(string columnName, out Filter filter)
        {
            // Checks with Contains first so the indexer below cannot throw. For a column with
            // several filters, the first one is returned.
            if (Contains(columnName))
            {
                filter = this[columnName];
                return true;
            }
            else
            {
                filter = null;
                return false;
            }
        }

        /// <summary>
        /// Make sure to unsubscribe an event handler subscribing to the Filter.OnStreamablePropertyChanged event to avoid memory leaks.
        /// </summary>
        /// <returns></returns>
        internal StreamingSubscriptionHandle SubscribeToStreamingData()
        {
            // Tables that are not continuously streaming get a handle that subscribes to nothing.
            if (!DataTableReference.IsContinuousStreaming)
                return new DummyStreamingSubscriptionHandle();

            // Each filter's current FilterBase is the unit that gets subscribed.
            Func<FilterCollection, IEnumerable<FilterBase>> getSubscribables =
                fc => fc.Select(f => f.FilterBase);

            Func<FilterBase, StreamingSubscriptionHandle> getSubscription =
                fb => fb.SubscribeToStreamingDataForFiltering();

            // The dynamic handle refreshes its subscriptions when filters are added or removed, or
            // when any Filter has its FilterBase replaced.
            var trigger = Trigger.CreateCompositeTrigger
                (
                    Trigger.CreatePropertyTrigger(this, PropertyNames.Items),
                    Trigger.CreateSubTreeTrigger(this, typeof(Filter), Filter.PropertyNames.FilterBase)
                );

            return new DynamicStreamingSubscriptionHandle<FilterCollection, FilterBase>(this, getSubscribables, getSubscription, trigger);
        }
        #endregion Internal Helper Methods

        #region Compute and Triggers

        private Filter InternalAddNewFilter(DataColumn dataColumn)
        {
            // Rejects null before any eligibility check.
            Robustness.ValidateArgumentNotNull("dataColumn", dataColumn);

            if (!CanShowFilter(dataColumn))
            {
                // Raised for any reason CanShowFilter rejects the column, including hidden,
                // measure and named-set columns.
                throw ExceptionHelper.Argument("Filters cannot be added on columns of datatype {0}", dataColumn.Properties.DataType);
            }

            Filter newFilter = null;

            // The column's suggested type decides which filter identifier is used. The public
            // overload that takes a TypeIdentifier skips this choice.
            var suggestedFilterType = DataColumnExtensions.GetSuggestedFilterType(dataColumn);
            switch (suggestedFilterType)
            {
                // No filter is created, and the method returns null without adding anything.
                case Data.Visuals.FilterType.None:
                    break;
                case Data.Visuals.FilterType.RangeFilter:
                    newFilter = new Filter(FilterTypeIdentifiers.RangeFilter, dataColumn);
                    break;
                case Data.Visuals.FilterType.ItemFilter:
                    newFilter = new Filter(FilterTypeIdentifiers.ItemFilter, dataColumn);
                    break;
                case Data.Visuals.FilterType.RadioButtonFilter:
                    newFilter = new Filter(FilterTypeIdentifiers.RadioButtonFilter, dataColumn);
                    break;
                case Data.Visuals.FilterType.CheckBoxFilter:
                    newFilter = new Filter(FilterTypeIdentifiers.CheckBoxFilter, dataColumn);
                    break;
                case Data.Visuals.FilterType.TextFilter:
                    newFilter = new Filter(FilterTypeIdentifiers.TextFilter, dataColumn);
                    break;
                case Data.Visuals.FilterType.CheckBoxHierarchyFilter:
                    newFilter = new Filter(FilterTypeIdentifiers.CheckBoxHierarchyFilter, dataColumn);
                    break;
                case Data.Visuals.FilterType.ListBoxFilter:
                    newFilter = new Filter(FilterTypeIdentifiers.ListBoxFilter, dataColumn);
                    break;
                default:
                    // Reached only for a FilterType value that has no case above.
                    throw ExceptionHelper.InvalidOperation("Invalid filter type.");
            }

            // Only a created filter is added, so a None suggestion leaves the collection
            // unchanged.
            if (newFilter != null)
            {
                InternalAdd(newFilter);
            }
            return newFilter;
        }

        /// <summary>
        /// Keeps the filters in step with the columns of the table: a filter whose column has left
        /// the table is removed and, when filters are created automatically, each column that can
        /// show a filter and has none gets one.
        /// </summary>
        private void ColumnCollectionChanged()
        {
            // With no table there is nothing to compare against, so the items stay as they are.
            DataTable table = DataTableReference;
            if (table == null)
            {
                return;
            }

            // Iterates over a copy because InternalRemove changes the list.
            foreach (Filter filter in InternalItems.ToArray())
            {
                DataColumn column = filter.DataColumnReference;
                // Removes a filter when its column is null, when the table no longer has a column
                // of that name, or when that name now belongs to a different column object.
                if (column == null || !table.Columns.TryGetValue(column.Name, out DataColumn current) || !ReferenceEquals(current, column))
                {
                    InternalRemove(filter);
                }
            }

            // Adding requires both this collection's and the table's AutoCreateFilters. Removal
            // above happens regardless.
            if (CreateFiltersAutomatically)
            {
                foreach (DataColumn column in table.Columns.FindAll(CanShowFilter).ToArray())
                {
                    // Existing filters are matched by column reference. Each column scans all
                    // items, so the cost grows with columns times filters.
                    if (!InternalItems.Any(filter => ReferenceEquals(filter.DataColumnReference, column)))
                    {
                        InternalAddNewFilter(column);
                    }
                }
            }
        }

        private static readonly ReferenceTriggerDeclarer<DataTable> ColumnCollectionChangedReferenceTrigger = ColumnCollectionChangedReferenceTrigger_;

        /// <summary>
        /// Fires when the column list changes, when any column's Visible changes, or when the
        /// table's AutoCreateFilters changes. These are inputs that ColumnCollectionChanged reads
        /// through the column lookup, CanShowFilter and CreateFiltersAutomatically.
        /// </summary>
        private static Trigger ColumnCollectionChangedReferenceTrigger_(DataTable dataTable)
        {
            return Trigger.CreateCompositeTrigger(
                Trigger.CreatePropertyTrigger(dataTable.Columns, DataColumnCollection.PropertyNames.Items),
                Trigger.CreateSubTreeTrigger(dataTable.Columns, typeof(DataColumn), DataColumn.PropertyNames.Visible),
                Trigger.CreatePropertyTrigger(dataTable, DataTable.PropertyNames.AutoCreateFilters)
            );
        }

        private readonly TableFilterSetSelectionProvider selectionProvider;

        /// <summary>
        /// Builds a fresh map from the current item list, so indexes match item positions at
        /// computation time.
        /// </summary>
        private static readonly StatelessPropertyComputer<DataColumnToFilter> ColumnNodeIdToIndexComputer =
            node => new DataColumnToFilter(((FilterCollection)node).InternalItems);

        private static readonly StatelessDependencyDeclarer ColumnNodeIdToIndexTrigger = ColumnNodeIdToIndexTrigger_;

        /// <summary>
        /// The map goes out of date when items are added or removed, or when a column or hierarchy
        /// filter is pointed at another column.
        /// </summary>
        private static Trigger ColumnNodeIdToIndexTrigger_(DocumentNode node)
        {
            return Trigger.CreateCompositeTrigger(
                Trigger.CreatePropertyTrigger(node, PropertyNames.Items),
                Trigger.CreateSubTreeTrigger(node, typeof(ColumnFilter), ColumnFilter.PropertyNames.DataColumnReference),
                Trigger.CreateSubTreeTrigger(node, typeof(HierarchyFilter), HierarchyFilter.PropertyNames.DataColumnReference));
        }

        /// <summary>
        /// For each filter name, gives the rows selected by RelatedFilteredByOthers and every other
        /// filter except that one. Prefix and suffix ANDs avoid recomputing each combination.
        /// Example with selections s0, s1, s2 and R for RelatedFilteredByOthers: forwards is [R,
        /// R∧s0, R∧s0∧s1] and reversed ends as [s1∧s2, s2, Full]. So the entry for s1 is R∧s0∧s2.
        /// </summary>
        private static readonly StatelessPropertyComputer<Dictionary<string, Selection>> FilteredByOthersCompute =
            node => 
            {
                FilterCollection collection = (FilterCollection)node;

                var result = new Dictionary<string, Selection>();
                var selections = new List<Selection>();
                var nonFull = new List<Filter>();

                // Collect all selections
                foreach (var filter in collection.Union(collection.AdditionalFilters))
                {
                    // Union is a LINQ set union, so a filter present in both sequences is visited
                    // once.
                    var sel = filter.FilterSelection;
                    // Some filters are full by design, these are put in the result directly.
                    if (sel.IsFull())
                    {
                        // A full filter excludes nothing, so its entry is the related selection
                        // ANDed with the whole collection's selection. Only the first full filter
                        // with a given name sets the entry.
                        if (!result.ContainsKey(filter.Name))
                        {
                            Selection tableValues = collection.RelatedFilteredByOthers.And(collection.FilterSelection);
                            result.Add(filter.Name, tableValues);
                        }
                    }
                    else
                    {
                        selections.Add(sel);
                        nonFull.Add(filter);
                    }
                }
                var forwards = new List<Selection>();
                var selection = collection.RelatedFilteredByOthers;
                forwards.Add(selection);
                // The last selection is never ANDed forward, because forwards[i] must stop before
                // index i.
                for (int i = 0; i < selections.Count - 1; i++)
                {
                    selection = selection.And(selections[i]); // in all but the last case, we don't want to compute the And with the filter in native code.
                    forwards.Add(selection);
                }

                var reversed = new List<Selection>();
                selection = Selection.CreateFull(); // last addition is just a waste of time
                reversed.Add(selection);
                // Stops at i > 0, so reversed gets one Full entry plus n-1 suffix products, n
                // entries in all, for n non-full selections.
                for (int i = selections.Count - 1; i > 0; i--)
                {
                    selection = selection.And(selections[i]);
                    reversed.Add(selection);
                }
                // After reversing, reversed[i] holds the AND of the selections after index i, with
                // Full at the last index.
                reversed.Reverse();

                // With no non-full filters this loop does nothing, and only the full filters'
                // entries are returned.
                for (int i = 0; i < selections.Count; i++)
                {

                    var totalSelection = forwards[i].And(reversed[i]);

                    if (result.ContainsKey(nonFull[i].Name))
                        result[nonFull[i].Name] = totalSelection.And(result[nonFull[i].Name]);    // Multiple filters with the same name do exist, take them all into account
                    else
                        result.Add(nonFull[i].Name, totalSelection);
                }
                return result;
            };

        private static readonly StatelessDependencyDeclarer FilteredByOthersTrigger = FilteredByOthersTrigger_;

        /// <summary>
        /// Recomputes on row count, item changes, filter row changes, FilterBase swaps, filter
        /// renames (the dictionary keys), this collection's FilteredRows (read for full filters)
        /// and RelatedFilteredByOthers.
        /// </summary>
        private static Trigger FilteredByOthersTrigger_(DocumentNode node)
        {
            return Trigger.CreateCompositeTrigger(
                Trigger.CreateMutablePropertyTrigger(node, PropertyNames.DataTableReference, TableRowCountReferenceTrigger),
                Trigger.CreatePropertyTrigger(node, PropertyNames.Items),
                Trigger.CreateSubTreeTrigger(node, typeof(FilterBase), FilterBase.PropertyNames.FilteredRows),
                Trigger.CreateSubTreeTrigger(node, typeof(Filter), Filter.PropertyNames.FilterBase),
                Trigger.CreatePropertyTrigger(node, PropertyNames.FilteredRows),
                Trigger.CreateSubTreeTrigger(node, typeof(Filter), Filter.PropertyNames.Name),
                Trigger.CreatePropertyTrigger(node, PrivatePropertyNames.RelatedFilteredByOthers));
        }

        /// <summary>
        /// ANDs every filter's FilterSelection starting from a full selection, so an empty
        /// collection yields the full selection. Full main filters are skipped because ANDing with
        /// full changes nothing. Additional filters are ANDed without that check.
        /// </summary>
        private static readonly StatelessPropertyComputer<Selection> FilteredRowsCompute =
            node =>
            {
                FilterCollection filterCollection = (FilterCollection)node;
                Selection selection = Selection.CreateFull();
                foreach (Filter filter in filterCollection)
                {
                    if (!filter.FilterSelection.IsFull())
                    {
                        selection = selection.And(filter.FilterSelection);
                    }
                }

                foreach (Filter filter in filterCollection.additionalFilters)
                {
                    selection = selection.And(filter.FilterSelection);
                }

                return selection;
            };

        private static readonly StatelessDependencyDeclarer FilteredRowsTrigger = FilteredRowsTrigger_;

        /// <summary>
        /// Unlike the FilteredByOthers trigger, this one also watches the additional filters' items
        /// and their FilteredRows.
        /// </summary>
        private static Trigger FilteredRowsTrigger_(DocumentNode node)
        {
            FilterCollection c = (FilterCollection)node;

            return Trigger.CreateCompositeTrigger(
                Trigger.CreateMutablePropertyTrigger(node, PropertyNames.DataTableReference, TableRowCountReferenceTrigger),
                Trigger.CreatePropertyTrigger(node, PropertyNames.Items),
                Trigger.CreateSubTreeTrigger(node, typeof(FilterBase), FilterBase.PropertyNames.FilteredRows),
                Trigger.CreateSubTreeTrigger(node, typeof(Filter), Filter.PropertyNames.FilterBase),
                Trigger.CreateSubTreeTrigger(c.AdditionalFilters, typeof(Filter), Filter.PropertyNames.FilteredRows),
                Trigger.CreatePropertyTrigger(c.AdditionalFilters, DocumentNodeListBase<Filter>.PropertyNames.Items));
        }

        /// <summary>
        /// Asks the enclosing FilteringScheme's current filtering selection for the rows selected
        /// by others on this table.
        /// </summary>
        private static readonly StatelessPropertyComputer<Selection> RelatedFilteredByOthersComputer =
            node =>
            {
                FilterCollection fc = (FilterCollection)node;
                var result = fc.Context.GetAncestor<FilteringScheme>().FilteringSelectionReference.GetSelectedByOthers(fc.DataTableReference);
                return result;
            };

        private static readonly ReferenceTriggerDeclarer<DataFilteringSelection> RelatedFilteredByOthersSelectionReferenceTrigger = RelatedFilteredByOthersSelectionReferenceTrigger_;

        /// <summary>
        /// Fires when the referenced DataFilteringSelection changes its Selection.
        /// </summary>
        private static Trigger RelatedFilteredByOthersSelectionReferenceTrigger_(DataFilteringSelection dataFilteringSelection)
        {
            return Trigger.CreatePropertyTrigger(dataFilteringSelection, DataFilteringSelection.PropertyNames.Selection);
        }

        private static readonly StatelessDependencyDeclarer RelatedFilteredByOthersTrigger = RelatedFilteredByOthersTrigger_;

        /// <summary>
        /// The reference is watched as mutable, so switching the scheme's
        /// FilteringSelectionReference moves the trigger to the new selection object.
        /// </summary>
        private static Trigger RelatedFilteredByOthersTrigger_(DocumentNode node)
        {
            return Trigger.CreateMutablePropertyTrigger(node.Context.GetAncestor<FilteringScheme>(), FilteringScheme.PropertyNames.FilteringSelectionReference,
                RelatedFilteredByOthersSelectionReferenceTrigger);
        }

        private static readonly StatelessEventRouter RouteEvents = RouteEvents_;

        private static readonly StatelessDependencyDeclarer RouteEventsTrigger = RouteEventsTrigger_;

        /// <summary>
        /// Events fire for filter state changes inside the subtree and for changes to the table's
        /// columns (implementation, hierarchy, properties, name). RouteEvents_ maps them to
        /// filters.
        /// </summary>
        private static Trigger RouteEventsTrigger_(DocumentNode node)
        {
            return
                Trigger.CreateCompositeTrigger(
                    Trigger.CreateSubTreeTrigger(node, typeof(CheckBoxFilter), CheckBoxFilter.PropertyNames.UncheckedValues),
                    Trigger.CreateSubTreeTrigger(node, typeof(FilterBase),
                        FilterBase.PropertyNames.Modified,
                        FilterBase.PropertyNames.FilteredRows),
                    Trigger.CreateSubTreeTrigger(node, typeof(RangeFilter), RangeFilter.PropertyNames.NumericFilteredRange, RangeFilter.PropertyNames.VisualScale,
                        RangeFilter.PropertyNames.NumericRange),
                    Trigger.CreateSubTreeTrigger(node, typeof(ListBoxFilter), ListBoxFilter.PropertyNames.SelectedValueIndexes),
                    Trigger.CreateSubTreeTrigger(node, typeof(ColumnFilter), ColumnFilter.PropertyNames.DataColumnReference),
                    Trigger.CreateSubTreeTrigger(node, typeof(HierarchyFilter), HierarchyFilter.PropertyNames.DataColumnReference),
                    Trigger.CreateMutablePropertyTrigger(node, PropertyNames.DataTableReference,
                        (DataTable datatable) => Trigger.CreateSubTreeTrigger(datatable, typeof(DataColumn), DataColumn.PropertyNames.ImplementationColumn, DataColumn.PropertyNames.ImplementationHierarchy,
                            DataColumn.PropertyNames.Properties, DataColumn.PropertyNames.Name)));
        }

        /// <summary>
        /// Finds the filters affected by the changed node. Each attached filter then names its own
        /// event targets; detached filters are skipped. Results are yielded lazily.
        /// </summary>
        private static IEnumerable<KeyValuePair<DocumentNode, PropertyName>> RouteEvents_(DocumentNode node, DocumentNode changedNode, PropertyName changedProperty)
        {
            var filterCollection = (FilterCollection)node;
            var targetFilters = GetTargetFilters(filterCollection, changedNode);
            foreach (Filter filter in targetFilters)
            {
                if (filter.IsAttached)
                {
                    var eventTargets = filter.GetEventTargets(changedNode, changedProperty);
                    foreach (var eventTarget in eventTargets)
                    {
                        yield return eventTarget;
                    }
                }
            }
        }

        /// <summary>
        /// Shared by both constructors. The out parameters let the readonly runtime fields be
        /// assigned from here, each paired with its trigger and compute delegate.
        /// </summary>
        private void InitRuntimeProperties(
            out RuntimeProperty<Selection> filteredRows, 
            out RuntimeProperty<Dictionary<string, Selection>> filteredByOthers, 
            out RuntimeProperty<Selection> relatedFilteredByOthers,
            out RuntimeProperty<DataColumnToFilter> columnNodeIdToIndex)
        {
            CreateRuntimeProperty(PropertyNames.FilteredRows, out filteredRows, FilteredRowsTrigger, FilteredRowsCompute);
            CreateRuntimeProperty(PropertyNames.FilteredByOthers, out filteredByOthers, FilteredByOthersTrigger, FilteredByOthersCompute);
            CreateRuntimeProperty(PrivatePropertyNames.RelatedFilteredByOthers, out relatedFilteredByOthers, RelatedFilteredByOthersTrigger, RelatedFilteredByOthersComputer);
            CreateRuntimeProperty(PrivatePropertyNames.ColumnNodeIdToIndex, out columnNodeIdToIndex, ColumnNodeIdToIndexTrigger, ColumnNodeIdToIndexComputer);
            // Registers the event router with its trigger, so changes matched by
            // RouteEventsTrigger reach RouteEvents_.
            CreateEventRouter(RouteEvents, RouteEventsTrigger);
        }

        /// <summary>
        /// Is used to map DataColumns to Filter indices. Keeps both first index and doublets if such exist. Avoids dictionary equal/compare issues.
        /// </summary>
        private class DataColumnToFilter
        {
            /// <summary>
            /// First item index for each column node id. Keys are Guids, so column equality rules
            /// play no part.
            /// </summary>
            private readonly Dictionary<Guid, int> columnNodeIdToFilterIndex;
            /// <summary>
            /// Created only when a column has more than one filter, and holds the later indexes.
            /// Example: items on columns [A, B, A, A] give first {A:0, B:1} and doublets {A:[2,3]}.
            /// </summary>
            private readonly Dictionary<Guid, List<int>> doublets;

            public DataColumnToFilter(IEnumerable<Filter> filters)
            {
                columnNodeIdToFilterIndex = new Dictionary<Guid, int>();
                int index = 0;

                foreach (Filter filter in filters)
                {
                    // Filters without a column get no entry, but the index still advances below,
                    // so stored indexes stay equal to item positions.
                    if (filter.DataColumnReference != null)
                    {
                        var documentId = filter.DataColumnReference.DocumentNodeId;

                        if (!columnNodeIdToFilterIndex.ContainsKey(documentId))
                        {
                            columnNodeIdToFilterIndex.Add(documentId, index);
                        }
                        else
                        {
                            if (doublets == null)
                            {
                                doublets = new Dictionary<Guid, List<int>>();
                            }

                            if (!doublets.ContainsKey(documentId))
                            {
                                List<int> l = new List<int>();
                                l.Add(index);
                                doublets.Add(documentId, l);
                            }
                            else
                            {
                                doublets[documentId].Add(index);
                            }
                        }
                    }

                    ++index;
                }
            }
        
            /// <summary>
            /// Yields the first index, then any doublet indexes in item order. An unknown id yields
            /// nothing.
            /// </summary>
            public IEnumerable<int> GetFilters(Guid columnDocumentNodeId)
            {
                if (columnNodeIdToFilterIndex.TryGetValue(columnDocumentNodeId, out var index))
                {
                    yield return index;
                }

                if (doublets != null)
                {
                    if (doublets.TryGetValue(columnDocumentNodeId, out var indexes))
                    {
                        foreach (var i in indexes)
                        {
                            yield return i;
                        }
                    }
                }
            }

            /// <summary>
            /// Gives only the first index for the column, never a doublet.
            /// </summary>
            public bool TryGetFilter(Guid columnDocumentNodeId, out int filterIndex)
            {
                return columnNodeIdToFilterIndex.TryGetValue(columnDocumentNodeId, out filterIndex);
            }
        }

        private static IEnumerable<Filter> GetTargetFilters(FilterCollection filterCollection, DocumentNode changedNode)
        {
            // Column changes are mapped to every filter on that column through a column map.
            if (changedNode is DataColumn)
            {
                var dataColumn = (DataColumn)changedNode;
                DataColumnToFilter cacheTable;
                // The runtime map is used only if its entries for this column still match the
                // current items.
                if (IsValidDataColumnMap(filterCollection.columnToFilter.Value, dataColumn, filterCollection))
                {
                    cacheTable = filterCollection.columnToFilter.Value;
                }
                else
                {
                    // Otherwise a map cached in the transaction context is reused if it is valid.
                    // If not, a new one is built from the items and cached for the rest of the
                    // transaction.
                    if (TransactionContext.TryGetInfo(filterCollection, "DataColumnToFilter", out cacheTable))
                    {
                        if (!IsValidDataColumnMap(cacheTable, dataColumn, filterCollection))
                        {
                            cacheTable = null;
                        }
                    }
                    if (cacheTable == null)
                    {
                        cacheTable = new DataColumnToFilter(filterCollection.InternalItems);
                        TransactionContext.SetInfo(filterCollection, "DataColumnToFilter", cacheTable);
                    }
                }
                // Indexes come from a map just checked against the current items, so they point at
                // filters on this column.
                foreach (int filterIndex in cacheTable.GetFilters(dataColumn.DocumentNodeId))
                {
                    yield return filterCollection.InternalItems[filterIndex];
                }
            }
            else if (changedNode is FilterBase)
            {
                // A FilterBase change routes to its owning Filter. Other node types yield no
                // filters.
                yield return changedNode.Context.GetAncestor<Filter>();
            }
        }

        /// <summary>
        /// Checks only the entries listed for this column. When the map lists none, it counts as
        /// valid and the column routes to no filter.
        /// </summary>
        private static bool IsValidDataColumnMap(DataColumnToFilter dataColumnToFilter, DataColumn dataColumn, FilterCollection filterCollection)
        {
            foreach (var filterIndex in dataColumnToFilter.GetFilters(dataColumn.DocumentNodeId))
            {
                // An index past the end of the items means the map was built from a longer list.
                if (filterIndex >= filterCollection.InternalItems.Count)
                {
                    return false; // There is no corresponding item.
                }
                if (filterCollection.InternalItems[filterIndex].DataColumnReference != dataColumn)
                {
                    return false; // Corresponding item has a different DataColumnReference.
                }
            }
            return true;
        }
        #endregion

        /// <summary>
        /// Used as the mutable-reference part of the FilteredRows and FilteredByOthers triggers, so
        /// both recompute when the table's row count changes.
        /// </summary>
        private static readonly ReferenceTriggerDeclarer<DataTable> TableRowCountReferenceTrigger = TableRowCountReferenceTrigger_;

        private static Trigger TableRowCountReferenceTrigger_(DataTable dataTable)
        {
            return Trigger.CreatePropertyTrigger(dataTable, DataTable.PropertyNames.RowCount);
        }

        #pragma warning disable 649
        /// <summary>
        /// Lazily computed AND of all filter selections; read through FilteredRows, FilterSelection
        /// and TryGetFilterSelectionValidInLive.
        /// </summary>
        [NonSerialized]
        private readonly RuntimeProperty<Selection> filteredRows;

        /// <summary>
        /// Per-name selections from FilteredByOthersCompute. When several filters share a name,
        /// their selections are ANDed into one entry.
        /// </summary>
        [NonSerialized]
        private readonly RuntimeProperty<Dictionary<string, Selection>> filteredByOthers;

        /// <summary>
        /// Selection from the enclosing FilteringScheme, used as the starting point of every
        /// FilteredByOthers entry.
        /// </summary>
        [NonSerialized]
        private readonly RuntimeProperty<Selection> relatedFilteredByOthers;
        #pragma warning restore 649

        /// <summary>
        /// Created empty in the constructor or for pre-33.0 streams, otherwise deserialized, and
        /// persisted only for versions 33.0 and later.
        /// </summary>
        private readonly AdditionalFilterCollection additionalFilters;
    }
}
