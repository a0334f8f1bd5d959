/*
 * Stores a table plot's sort order as an undoable list of data column references plus an undoable
 * map from column id to sort mode, and hands out TableSortInfo views that read and write through
 * the collection. A runtime property, recomputed when the Items list changes, holds the set of
 * present column ids and backs Contains and TryGetSortInfo. When Items changes, an internal
 * handler drops sort modes whose ids are no longer columns of the plot's data table. The adding
 * methods refuse null columns and columns from tables that aggregate implicitly. A column with no
 * stored mode counts as ascending.
 */
using System;
using Elteno.Dxp.Internal;
using System.Collections;
using System.Collections.Generic;

using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// Represents sort information for a data column
    /// </summary>
    [ApiVersion("2.2.0")] 
    public sealed class TableSortInfo
    {
        /// <summary>
        /// Holds the column through a document node handle, so DataColumn returns whatever node the
        /// handle resolves to now.
        /// </summary>
        readonly DocumentNodeHandle<Data.DataColumn> handle;
        readonly TableSortInfoCollection parent;

        /// <summary>
        /// A new view is created on each lookup or enumeration step; it stores no sort state of its
        /// own.
        /// </summary>
        internal TableSortInfo(Data.DataColumn dc, TableSortInfoCollection parent)
        {
            this.parent = parent;
            this.handle = new DocumentNodeHandle<Data.DataColumn>(dc);
        }

        /// <summary>
        /// Gets the data column
        /// </summary>
        public Data.DataColumn DataColumn { [ApiVersion("3.0.0")] get { return handle.Node; } }

        /// <summary>
        /// Gets or sets the sort mode of the column
        /// </summary>
        public TablePlotColumnSortMode SortMode
        {
            // Reads and writes go through the parent collection's mode map, keyed by the column's
            // Id.
            [ApiVersion("2.2.0")]
            get { return parent.GetSortMode(DataColumn); }
            [ApiVersion("2.2.0")]
            set { parent.SetSortMode(DataColumn, value); }
        }
    }

    /// <summary>
    /// Represents a collection of tableplot column sorting information
    /// </summary>
    [Serializable]
    [ApiVersion("2.2.0")] 
    [PersistenceVersion(4, 0)]
    public sealed class TableSortInfoCollection : DocumentNode, IEnumerable<TableSortInfo>
    {
         /// <summary>
         /// PropertyNames
         /// </summary>
         [ApiVersion("2.2.0")]
         public new abstract class PropertyNames : DocumentNode.PropertyNames
         {
             /// <summary>
             /// Items
             /// </summary>
             [ApiVersion("2.2.0")]
             public static readonly PropertyName Items = DocumentNode.PropertyNames.CreatePropertyName("Items");

            /// <summary>
            /// SortModes
            /// </summary>
            [ApiVersion("2.2.0")] public static readonly PropertyName SortModes =
                 DocumentNode.PropertyNames.CreatePropertyName("SortModes");
         }

        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
         {
            public static readonly PropertyName PresentColumnGuids =
                 DocumentNode.PropertyNames.CreatePropertyName("PresentColumnGuids");
         }

        /// <summary>
        /// Ordered sort columns; entries can be null, and both the id computation and the index
        /// mapping in Replace skip them.
        /// </summary>
        readonly UndoableCrossReferenceList<Data.DataColumn> columns;
        /// <summary>
        /// Sort mode per column id; a missing entry means Ascending, so the map can hold fewer ids
        /// than the list has columns.
        /// </summary>
        readonly UndoableDictionary<Guid, TablePlotColumnSortMode> sortModes;

        /// <summary>
        /// Derived and not persisted; rebuilt from columns by PresentGuidsCompute whenever the
        /// Items property changes.
        /// </summary>
        [NonSerialized]
        readonly RuntimeProperty<ImmutableSet<Guid>> presentColumnGuids;

        static readonly StatelessDependencyDeclarer PresentGuidsTrigger = PresentGuidsTrigger_;
        static Trigger PresentGuidsTrigger_(DocumentNode node)
        {
            return Trigger.CreatePropertyTrigger(node, PropertyNames.Items);
        }
        /// <summary>
        /// Example: a column list of [A, null, B] yields the set {A.Id, B.Id}.
        /// </summary>
        static readonly StatelessPropertyComputer<ImmutableSet<Guid>> PresentGuidsCompute =
            node => { TableSortInfoCollection c = (TableSortInfoCollection)node; var builder = new ImmutableSetBuilder<Guid>(); foreach (var item in c.columns) { if (item != null) builder.Add(item.Id); } return builder.Build(); };

        internal TableSortInfoCollection()
        {
            CreateProperty(PropertyNames.Items, out columns);
            CreateProperty(PropertyNames.SortModes, out sortModes);
            // Must run after columns is created, because the compute function reads that list.
            InitRuntimeProperties(out presentColumnGuids);
        }

        private void InitRuntimeProperties(out RuntimeProperty<ImmutableSet<Guid>> presentGuids)
        {
            CreateRuntimeProperty(PrivatePropertyNames.PresentColumnGuids, out presentGuids, PresentGuidsTrigger, PresentGuidsCompute);
        }

        /// <summary>
        /// Gets the number of items in this collection
        /// </summary>
        public int Count { [ApiVersion("2.2.0")] get { return columns.Count; } }

        /// <summary>
        /// Gets the sort information for a data column
        /// </summary>
        /// <param name="dataColumn"></param>
        /// <param name="sortInfo"></param>
        /// <returns>true if present</returns>
        [ApiVersion("2.2.0")] public bool TryGetSortInfo(Data.DataColumn dataColumn, out TableSortInfo sortInfo)
        {
            // The null check comes first because Contains reads dataColumn.Id.
            if (dataColumn != null && Contains(dataColumn))
            {
                sortInfo = new TableSortInfo(dataColumn, this);
                return true;
            }

            sortInfo = null;
            return false;
        }

        /// <inheritdoc />
        protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
        {
            base.DeclareInternalEventHandlers(eventManager);
            // Runs ColumnsChanged in the current view each time the Items list changes.
            eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView, (node, propertyName) => ColumnsChanged(),
                Trigger.CreatePropertyTrigger(this, PropertyNames.Items));
        }

        /// <summary>
        /// Prunes sortModes entries whose id is not a column of the plot's data table, and prunes
        /// nothing when the table reference is null. Example: with modes for ids X and Y and only X
        /// in the table, only X keeps its mode.
        /// </summary>
        void ColumnsChanged()
        {
            InternalTransaction(() =>
            {
                // Keys are gathered first and removed afterwards, so the dictionary is not changed
                // while its Keys are being enumerated.
                var remove = new List<Guid>();
                Data.DataTable dt = Context.GetAncestor<TablePlotBase>().Data.DataTableReference;
                if (dt != null)
                {
                    foreach (var key in sortModes.Keys)
                    {
                        if (!dt.Columns.Contains(key))
                            remove.Add(key);
                    }
                    //remove column guids that are not present
                    foreach (var key in remove)
                    {
                        sortModes.Remove(key);
                    }
                }
            });
        }

        /// <summary>
        /// Remove all sort information
        /// </summary>
        [ApiVersion("2.2.0")]
        public void Clear()
        {
            InternalTransaction(() =>
            {
                columns.Clear();
                sortModes.Clear();
            });
        }

        /// <summary>
        /// Replaces all sorting with a single column in one transaction; an unsupported column
        /// leaves the collection empty.
        /// </summary>
        internal void Set(Data.DataColumn dc, TablePlotColumnSortMode sortMode)
        {
            InternalTransaction(() =>
            {
                Clear();
                Add(dc, sortMode);
            });
        }
        
        /// <summary>
        /// Remove a column sorting information
        /// </summary>
        /// <param name="dataColumn"></param>
        /// <returns></returns>
        [ApiVersion("2.2.0")]
        public bool Remove(Data.DataColumn dataColumn)
        {
            bool removed = false;
            // The mode is removed only when the column was in the list; the flag is set inside the
            // transaction delegate and returned once the delegate has run.
            InternalTransaction(() =>
            {
                if (columns.Remove(dataColumn))
                {
                    sortModes.Remove(dataColumn.Id);
                    removed = true;
                }
            });
            return removed;
        }

        internal bool Remove(TableSortInfo column)
        {
            // False when the view's handle no longer resolves to a column.
            return column.DataColumn != null && Remove(column.DataColumn);
        }

        /// <summary>
        /// Insert, Add(dc), Move and RemoveAt change only the column list and leave sort modes
        /// alone, so an inserted column sorts ascending unless a mode for its id already exists.
        /// </summary>
        internal void Insert(int index, Data.DataColumn dc)
        {
            if (SortingSupported(dc))
                columns.Insert(index, dc);
        }
        internal void Move(int fromIndex, int toIndex)
        {
            columns.Move(fromIndex, toIndex);
        }

        internal void Add(Data.DataColumn dataColumn)
        {
            if (SortingSupported(dataColumn))
                columns.Add(dataColumn);
        }

        internal void RemoveAt(int index)
        {
            columns.RemoveAt(index);
        }

        /// <summary>
        /// Swaps in newDataColumns position by position, so it needs at least as many entries as
        /// columns has. Each sort mode moves to the id of the column now at the same index, and
        /// modes of null slots or unlisted ids are dropped. Example: columns [A, B] with
        /// B=Descending and a new list [C, D] give D=Descending.
        /// </summary>
        internal void Replace(IList<Data.DataColumn> newDataColumns)
        {
            // Copy taken before the loop because sortModes is cleared below.
            var oldSortModes = new Dictionary<Guid, TablePlotColumnSortMode>(sortModes);

            // Mapping from old Guid to a new Guid
            var idMap = new Dictionary<Guid, Guid>();
            for (int i = 0; i < columns.Count; i++)
            {
                var col = columns[i];
                if (col != null)
                {
                    // Dictionary.Add throws if the same column id appears twice in the list.
                    idMap.Add(col.Id, newDataColumns[i].Id);
                }

                columns[i] = newDataColumns[i];
            }
            sortModes.Clear();
            foreach(var mapEntry in oldSortModes)
            {
                var oldId = mapEntry.Key;
                Guid newId;
                // write all old sortings that still exist for the new column
                if (idMap.TryGetValue(oldId, out newId))
                {
                    sortModes.Add(newId, mapEntry.Value);
                }
            }
        }

        /// <summary>
        /// Insert a new column sorting information
        /// </summary>
        /// <param name="dataColumn"></param>
        /// <param name="sortMode"></param>
        [ApiVersion("2.2.0")]
        public void Add(Data.DataColumn dataColumn, TablePlotColumnSortMode sortMode)
        {
            // Unsupported columns are ignored without error; unlike SetSortMode, the mode is
            // stored even when it is Ascending.
            if (SortingSupported(dataColumn))
            {
                columns.Add(dataColumn);
                sortModes.Add(dataColumn.Id, sortMode);
            }
        }
        
        /// <summary>
        /// Check whether a data column is present in this collection
        /// </summary>
        /// <param name="dataColumn"></param>
        /// <returns></returns>
        [ApiVersion("2.2.0")]
        public bool Contains(Data.DataColumn dataColumn)
        {
            // Uses the cached id set instead of scanning the list; dataColumn must not be null.
            return presentColumnGuids.Value.Contains(dataColumn.Id);
        }

        /// <summary>
        /// Falls back to Ascending for columns with no stored mode, including columns not in the
        /// list.
        /// </summary>
        internal TablePlotColumnSortMode GetSortMode(Data.DataColumn column)
        {
            TablePlotColumnSortMode sortMode;
            if (sortModes.TryGetValue(column.Id, out sortMode))
                return sortMode;
            return TablePlotColumnSortMode.Ascending;
        }

        /// <summary>
        /// A new id is stored only for a non-Ascending mode, since Ascending is the default; an
        /// existing entry is overwritten with any mode, even if the column is not in the list.
        /// </summary>
        internal void SetSortMode(Data.DataColumn column, TablePlotColumnSortMode sortMode)
        {
            if (sortModes.ContainsKey(column.Id))
                sortModes[column.Id] = sortMode;
            else if(sortMode != TablePlotColumnSortMode.Ascending)
                sortModes.Add(column.Id, sortMode);
        }

        internal TableSortInfo this[int index]
        {
            // Returns a new view on each access, wrapping whatever column sits at that position.
            get { return new TableSortInfo(columns[index], this); }
        }

        #region serialization

        private TableSortInfoCollection(SerializationInfo info, StreamingContext context) :
            base(info, context)
        {
            DeserializeProperty(info, context, PropertyNames.Items, out columns);
            DeserializeProperty(info, context, PropertyNames.SortModes, out sortModes);
            // The runtime property is NonSerialized, so it has to be created again after
            // deserialization.
            InitRuntimeProperties(out presentColumnGuids);
        }

        /// <inheritdoc />
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            SerializeProperty(info, context, columns);
            SerializeProperty(info, context, sortModes);
        }

        /// <inheritdoc />
        internal override void ResolveCompatibility(CompatibilityItemCollection compatibilityItems,
            CompatibilityCallbackCollection compatibilityCallbacks)
        {
            base.ResolveCompatibility(compatibilityItems, compatibilityCallbacks);
            //Remove columns if one was deserialized to null (column deleted from data table)
            if (columns.Exists(node => node==null))
            {
                columns.RemoveAll(node => node == null);
                // After null entries are removed, this also prunes sort modes for ids missing from
                // the data table.
                ColumnsChanged();
            }
        }

        #endregion

        #region IEnumerable<TableSortInfo> Members
        /// <summary>
        /// Get an iterator for this collection
        /// </summary>
        /// <returns></returns>
        [ApiVersion("2.2.0")]
        public IEnumerator<TableSortInfo> GetEnumerator()
        {
            // Count is read again on each step, so changing the list during enumeration changes
            // how many items are yielded.
            for (int i = 0; i < Count; i++)
            {
                yield return this[i];
            }
        }

        /// <summary>
        /// Get an iterator for this collection
        /// </summary>
        /// <returns></returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// A column with no DataTable ancestor is accepted; only null columns and tables that
        /// aggregate implicitly are refused.
        /// </summary>
        internal static bool SortingSupported(Data.DataColumn dataColumn)
        {
            if (dataColumn == null)
                return false;

            var dataTable = dataColumn.Context.GetAncestor<Data.DataTable>();
            if (dataTable != null &&
                dataTable.Capabilites.PerformsImplicitAggregation)
                return false;

            return true;
        }
        #endregion
    }    
}
