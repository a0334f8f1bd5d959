/*
 * Keeps the ordered list of data and virtual columns shown by a table plot, along with per-column
 * renderer settings, widths and header styles that are stored in sparse dictionaries keyed by
 * column Id. An entry missing from one of those dictionaries means the default value, so the
 * setters remove entries instead of storing defaults. A runtime set of present Ids is recomputed
 * from the column list and answers Contains. Inside a transaction, a mutable copy of that set held
 * in the transaction context takes over, so checks see earlier changes in the same transaction. An
 * invariant keeper drops renderer and width entries whose column has gone, and deserialization
 * plus ResolveCompatibility migrate data written by older persistence versions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Visuals.Tables;
using Elteno.Dxp.Application.Visuals.ValueRenderers;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.VirtualColumns;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Visuals {
	/// <summary>
	/// Internal collection for keeping track of information about TableColumns.
	/// </summary>
	[PersistenceVersion(26, 0)]
	[ApiVersion("2.2.0")]
	[PersistenceCompatibilityFieldAdded(26, 0, "HeaderStyles", typeof(UndoableDictionary<Guid, string>))]
	[Serializable()]
    public sealed class TableColumnCollection : DocumentNode, IEnumerable<TableColumn> {
		#region NESTED CLASSES

		/// <summary>
		/// Contains the XML name of properties which can be stored in this
        /// <see cref="TableColumnCollection"/> instance.
		/// </summary>
		[ApiVersion("2.2.0")]
		public new abstract class PropertyNames : DocumentNode.PropertyNames {
			/// <summary>
			/// The <see cref="PropertyName"/> for the Items property.
			/// </summary>
            [ApiVersion("2.2.0")]
			public static readonly PropertyName Items = CreatePropertyName("Items");

			/// <summary>
			/// The <see cref="PropertyName"/> for the ValueRenderers property.
			/// </summary>
		    [ApiVersion("2.2.0")]
            public static readonly PropertyName ValueRenderers = CreatePropertyName("ValueRenderers");

			/// <summary>
			/// The <see cref="PropertyName"/> for the Widths property.
			/// </summary>
            [ApiVersion("2.2.0")]
            public static readonly PropertyName Widths = CreatePropertyName("Widths");

			/// <summary>
			/// Internal, unlike the other names, and registered as a compatibility field added at
			/// persistence version 26.
			/// </summary>
			internal static readonly PropertyName HeaderStyles = CreatePropertyName("HeaderStyles");
		}

		/// <summary>
		/// Names of properties kept out of the public PropertyNames class: the computed Id set and
		/// the shared default renderer settings.
		/// </summary>
		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames {
			public static readonly PropertyName PresentColumnGuids = CreatePropertyName("PresentColumnGuids");
			public static readonly PropertyName DefaultValueRendererSettings = CreatePropertyName("DefaultValueRendererSettings");
		}
		#endregion

		#region members

        /// <summary>
        /// Width reported for any column that has no entry in widthsInvariant; widths equal to this
        /// are never stored.
        /// </summary>
        private const int DefaultColumnWidth = 100;
		/// <summary>
		/// Holds DataColumn and VirtualColumn nodes in display order. Code reading it treats any
		/// node that is not a DataColumn as a VirtualColumn.
		/// </summary>
		private readonly UndoableCrossReferenceList<DocumentNode> columns;
		/// <summary>
		/// Only columns with a non-default renderer have an entry here; GetRendererSettings falls
		/// back to defaultValueRendererSettings for the rest.
		/// </summary>
		private readonly UndoableDictionary<Guid, ValueRendererSettings> rendererSettingsInvariant;
		private readonly UndoableDictionary<Guid, int> widthsInvariant;
		private readonly UndoableDictionary<Guid, string> headerStyles;
		/// <summary>
		/// One shared settings instance, returned for every column that has no entry of its own.
		/// </summary>
		private readonly UndoableProperty<DefaultValueRendererSettings> defaultValueRendererSettings;

        /// <summary>
        /// Not serialized, because it is derived from columns; both constructors recreate it
        /// through InitRuntimeProperties.
        /// </summary>
        [NonSerialized]
        private readonly RuntimeProperty<ImmutableSet<Guid>> presentColumnGuids;

		/// <summary>
		/// Declares that PresentGuidsCompute depends on the Items property, so the Id set follows
		/// every change to the column list.
		/// </summary>
		private static readonly StatelessDependencyDeclarer PresentGuidsTrigger = new StatelessDependencyDeclarer(PresentGuidsTrigger_);
		/// <summary>
		/// Rebuilds the set of Ids of all nodes in columns. A data column contributes DataColumn.Id
		/// and anything else is cast to VirtualColumn.
		/// </summary>
		private static readonly StatelessPropertyComputer<ImmutableSet<Guid>> PresentGuidsCompute = new StatelessPropertyComputer<ImmutableSet<Guid>>(node =>
		{
			var tableColumnCollection = ((TableColumnCollection)node);
			var presentGuids = new ImmutableSetBuilder<Guid>();
			foreach (DocumentNode docNode in tableColumnCollection.columns)
			{
				if (docNode is DataColumn)
				{
					presentGuids.Add(((DataColumn) docNode).Id);
				}
				else
				{
					presentGuids.Add(((VirtualColumn) docNode).Id);
				}
			}
			return presentGuids.Build();
		});
		#endregion

		#region Construction/deserialization

        /// <summary>
        /// New, empty collection. The default renderer settings come from a fresh
        /// DefaultValueRendererFactory, and the header styles start empty.
        /// </summary>
        internal TableColumnCollection() {
			CreateProperty(PropertyNames.Items, out columns);
			CreateProperty(PropertyNames.ValueRenderers, out rendererSettingsInvariant);
			CreateProperty(PropertyNames.Widths, out widthsInvariant);
			CreateProperty(PrivatePropertyNames.DefaultValueRendererSettings, out defaultValueRendererSettings, (DefaultValueRendererSettings)new DefaultValueRendererFactory().CreateRendererSettings());
			CreateProperty(PropertyNames.HeaderStyles, out headerStyles);

			InitRuntimeProperties(out presentColumnGuids);
		}

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "This constructor is used through reflection in the framework.")]
        private TableColumnCollection(SerializationInfo info, StreamingContext context)
            : base(info, context) {
            // Restores the persisted properties; HeaderStyles is handled further down, since
            // streams older than version 26 do not contain it.
            DeserializeProperty(info, context, PropertyNames.ValueRenderers, out rendererSettingsInvariant);
            DeserializeProperty(info, context, PropertyNames.Items, out columns);
            DeserializeProperty(info, context, PropertyNames.Widths, out widthsInvariant);
		    DeserializeProperty(info, context, PrivatePropertyNames.DefaultValueRendererSettings,
		                        out defaultValueRendererSettings);

			PersistenceVersionAttribute persistedVersion = GetPersistedVersion(info, context, typeof (TableColumnCollection));

		    // Fragment streams from version 14 on carry Id/name pairs written by GetObjectData.
		    // They are kept as a compatibility item so ResolveCompatibility can remap settings
		    // onto columns whose Ids changed.
		    if (persistedVersion.GreaterThanOrEqual(14, 0) && context.IsPersistenceFragmentSerialization()) {
                object data = info.GetValue(ColumnNamesAndGuidsInBookmarks, typeof(Tuple<Guid, string>[]));
                AddCompatibilityItem(context, ColumnNamesAndGuidsInBookmarks, data);
            }
            // Marks pre-14 data so ResolveCompatibility removes explicitly stored default renderer
            // settings, matching the sparse form used now.
            if (persistedVersion.IsLessThan(14, 0)) {
                AddCompatibilityItem(context, "Version", "Pre6.5");
            }

            // Streams older than version 26 have no header styles, so an empty property is created
            // in its place.
            if (persistedVersion.IsLessThan(26, 0))
            {
            	CreateProperty(PropertyNames.HeaderStyles, out headerStyles);
            }
            else
            {
            	DeserializeProperty(info, context, PropertyNames.HeaderStyles, out headerStyles);
            }

		    // The runtime Id set is not persisted and has to be rebuilt after every
		    // deserialization.
		    InitRuntimeProperties(out presentColumnGuids);
		}

		private void InitRuntimeProperties(out RuntimeProperty<ImmutableSet<Guid>> presentGuids)
		{
			CreateRuntimeProperty(PrivatePropertyNames.PresentColumnGuids, out presentGuids, PresentGuidsTrigger, PresentGuidsCompute);
		}

		/// <summary>
		/// Trigger used by PresentGuidsTrigger: any change to the Items property marks the computed
		/// Id set for recomputation.
		/// </summary>
		private static Trigger PresentGuidsTrigger_(DocumentNode node)
		{
			return Trigger.CreatePropertyTrigger(node, PropertyNames.Items);
		}

		#endregion

		/// <contentfrom cref="DocumentModelNode.DeclareInternalEventHandlers"/>
        protected override void DeclareInternalEventHandlers(InternalEventManager eventManager) {
            base.DeclareInternalEventHandlers(eventManager);

            // Runs ColumnsChanged whenever the Items property changes, which keeps renderer
            // settings and widths limited to Ids still in the list.
            eventManager.AddInvariantKeeper(ColumnsChanged, PropertyNames.Widths,
                Trigger.CreatePropertyTrigger(this, TableColumnCollection.PropertyNames.Items)
            );
        }

        /// <summary>
        /// Removes renderer and width entries whose Id no longer matches a column. Both
        /// dictionaries are cleaned in one internal transaction.
        /// </summary>
        private void ColumnsChanged() {
            Set<Guid> columnGuidSet = GetColumnGuidSet(columns);

            InternalTransaction(() => 
			{
				CleanDictionary(columnGuidSet, rendererSettingsInvariant);
				CleanDictionary(columnGuidSet, widthsInvariant);
			});
        }

        /// <summary>
        /// Collects the stale keys first and removes them afterwards, so the dictionary is not
        /// changed while its Keys are being enumerated.
        /// </summary>
        private static void CleanDictionary<TValue>(Set<Guid> columnGuidSet, IDictionary<Guid, TValue> dictionary) {
            Set<Guid> keyToRemove = new Set<Guid>();
            foreach (Guid guid in dictionary.Keys)
                if (!columnGuidSet.Contains(guid))
                    keyToRemove.Add(guid);
            foreach (Guid guid in keyToRemove) dictionary.Remove(guid);
        }

        /// <summary>
        /// Same Id extraction as PresentGuidsCompute, but it produces a mutable Set used for the
        /// cleanup lookups.
        /// </summary>
        private static Set<Guid> GetColumnGuidSet(IEnumerable<DocumentNode> columns) {
            Set<Guid> result = new Set<Guid>();
            foreach (DocumentNode dn in columns) {
                Guid id = ((dn is DataColumn) ? ((DataColumn)dn).Id : ((VirtualColumn)dn).Id);
                result.Add(id);
            }
            return result;
        }

        #region Public interface
        /// <summary>
        /// Gets the number of columns in the collection.
        /// </summary>
        [ApiVersion("2.2.0")]
        public int Count {
            [ApiVersion("2.2.0")]
            get { return columns.Count; }
        }

        /// <summary>
        /// Finds the table column
        /// </summary>
        internal bool GetColumn(int index, out TableColumn tableColumn, out DataColumn dataColumn, out VirtualColumn virtualColumn, out DataValueProperties dataValueProperties) {
            // Returns true and fills dataColumn and dataValueProperties when the slot holds a
            // DataColumn. Otherwise it returns false, with virtualColumn set and
            // dataValueProperties left null.
            dataValueProperties = null;

            // A new TableColumn wrapper is built on each call; the wrapper holds no state of its
            // own apart from the collection and the node.
            tableColumn = new TableColumn(this, columns[index]);
            dataColumn = columns[index] as DataColumn;
            if (dataColumn != null) {
                virtualColumn = null;
                dataValueProperties = new DataValueProperties(dataColumn.Properties);
                return true;
            } else {
                virtualColumn = columns[index] as VirtualColumn;
                return false;
            }
        }

        [ApiVersion("2.2.0")]
        public void Add(DataColumn dataColumn) {
            // Contains also consults the transaction's override set, so a column added earlier in
            // the same transaction counts as a duplicate.
            if (Contains(dataColumn))
                throw ExceptionHelper.Argument("A table plot column already exists for the data column.");

            // The column must come from the data table of the enclosing TablePlotBase; a plot with
            // no data table rejects every data column.
            var dataTable = Context.GetAncestor<TablePlotBase>().Data.DataTableReference;
            if (dataTable == null)
                throw ExceptionHelper.Argument("The table plot does not have a data table.");
            if (!dataTable.Columns.Contains(dataColumn.Id))
                throw ExceptionHelper.Argument("The column needs to belong to the datatable of the table plot");
            // Added with no renderer or width entry, so it shows with the default renderer at
            // width 100.
            AddInternal(dataColumn);
        }

        [ApiVersion("2.2.0")]
        public void Add(DataColumn dataColumn, TypeIdentifier rendererIdentifier) {
            // Same checks as the plain Add; it then stores settings for the given renderer through
            // AddInternal and the width overload.
            if (Contains(dataColumn))
                throw ExceptionHelper.Argument("A table plot column already exists for the data column.");

            var dataTable = Context.GetAncestor<TablePlotBase>().Data.DataTableReference;
            if (dataTable == null)
                throw ExceptionHelper.Argument("The table plot does not have a data table.");
            if (!dataTable.Columns.Contains(dataColumn.Id))
                throw ExceptionHelper.Argument("The column needs to belong to the datatable of the table plot");
            AddInternal(dataColumn, rendererIdentifier);
        }

        /// <summary>
        /// Records the Id in the transaction override set, when one exists, before the list
        /// changes. Later Contains calls in the same transaction then see the column.
        /// </summary>
        internal void AddInternal(DataColumn dataColumn) {
            Set<Guid> set;
            if (TryGetPresentColumnsOverride(out set))
            {
            	set.Add(dataColumn.Id);
            }
            columns.Add(dataColumn);
        }

        /// <summary>
        /// Swaps a data column into an existing slot and carries the old column's renderer
        /// settings, width and header style over to the new Id.
        /// </summary>
        internal void ReplaceInternal(int index, DataColumn newDataColumn)
        {
            DataColumn oldDataColumn = columns[index] as DataColumn;
            VirtualColumn oldVirtualColumn = columns[index] as VirtualColumn;

            // If the slot holds neither a DataColumn nor a VirtualColumn, the lookups below use
            // Guid.Empty.
            Guid id = Guid.Empty;
            if (oldDataColumn != null)
            {
                id = oldDataColumn.Id;
            }
            else if (oldVirtualColumn != null)
            {
                id = oldVirtualColumn.Id;
            }

            ValueRendererSettings settings;
            // The entries are moved before the slot is replaced. Once Items changes,
            // ColumnsChanged removes any entry whose Id is no longer present, so settings left
            // under the old Id would be lost.
            if (RendererSettings.TryGetValue(id, out settings))
            {
                RendererSettings.Remove(id);
                RendererSettings.Add(newDataColumn.Id, settings);
            }

            int width;
            if (Widths.TryGetValue(id, out width))
            {
                Widths.Remove(id);
                Widths.Add(newDataColumn.Id, width);
            }

            string headerStyle;
            if (headerStyles.TryGetValue(id, out headerStyle))
            {
                headerStyles.Remove(id);
                headerStyles.Add(newDataColumn.Id, headerStyle);
            }

            columns[index] = newDataColumn;
        }

        /// <summary>
        /// Adds with the default width, which Add(dc, id, width) does not store.
        /// </summary>
        internal void AddInternal(DataColumn dataColumn, TypeIdentifier rendererModelIdentifier) {
            Add(dataColumn, rendererModelIdentifier, TableColumnCollection.DefaultColumnWidth);
        }

        internal void AddInternal(VirtualColumn virtualColumn, TypeIdentifier rendererModelIdentifier) {
            Add(virtualColumn, rendererModelIdentifier, TableColumnCollection.DefaultColumnWidth);
        }

        /// <summary>
        /// Adds the columns in one call, then assigns the matching renderer settings by each pair's
        /// DataColumn Id, replacing any existing entry.
        /// </summary>
        internal void AddRangeInternal(IList<DataColumn> columns, IList<Pair<DataColumn, ValueRendererSettings>> valueRendererSettings) {
	        Set<Guid> set;
	        if (TryGetPresentColumnsOverride(out set))
	        {
		        set.AddRange(columns.Select(c => c.Id));
	        }
	        this.columns.AddRange(columns);
	        foreach (Pair<DataColumn, ValueRendererSettings> pair in valueRendererSettings) {
                RendererSettings[pair.First.Id] = pair.Second;
            }
        }

        [ApiVersion("2.2.0")]
        public void Add(VirtualColumn virtualColumn) {
            if (Contains(virtualColumn))
                throw ExceptionHelper.Argument("A table plot column already exists for the virtual column.");
            if (!virtualColumn.Context.IsDescendantOf(Context.GetAncestor<TablePlotBase>()))
                throw ExceptionHelper.Argument("The virtual column needs to be defined for this table plot");
            AddInternal(virtualColumn);
        }

        [ApiVersion("2.2.0")]
        public void Add(VirtualColumn virtualColumn, TypeIdentifier rendererIdentifier) {
            if (Contains(virtualColumn))
                throw ExceptionHelper.Argument("A table plot column already exists for the data column.");
            if (!virtualColumn.Context.IsDescendantOf(Context.GetAncestor<TablePlotBase>()))
                throw ExceptionHelper.Argument("The virtual column needs to be defined for this table plot");
            AddInternal(virtualColumn, rendererIdentifier);
        }

        internal void AddInternal(VirtualColumn virtualColumn)
        {
            Set<Guid> set;
            if (TryGetPresentColumnsOverride(out set))
            {
            	set.Add(virtualColumn.Id);
            }
            columns.Add(virtualColumn);
        }

        /// <summary>
        /// Checks the index against Count first, then routes to the typed Remove so the renderer
        /// and width entries for the column's Id are dropped as well.
        /// </summary>
        internal void RemoveAt(int index) {
            Robustness.ValidateArgumentIndex("index", Count, index);
            DataColumn dataColumn = columns[index] as DataColumn;
            if (dataColumn != null)
                Remove(dataColumn);
            else
                Remove((VirtualColumn)columns[index]);
        }

        internal void Remove(TableColumn column) {
            Remove(column.Node, column.Id);
        }

        /// <contentfrom cref="IList.Clear"/>
        [ApiVersion("2.2.0")]
        public void Clear()
		{
			// Everything is cleared in one transaction. The override set is emptied too, so
			// Contains stops reporting the removed columns right away.
			InternalTransaction(() =>
			{
				Set<Guid> set;
				if (TryGetPresentColumnsOverride(out set))
				{
					set.Clear();
				}
				columns.Clear();
				RendererSettings.Clear();
				Widths.Clear();
			});
		}

        [ApiVersion("2.2.0")]
        public bool TryGetTableColumn(DataColumn dataColumn, out TableColumn tableColumn) {
            if (Contains(dataColumn)) {
                tableColumn = new TableColumn(this, dataColumn);
                return true;
            } else {
                tableColumn = null;
                return false;
            }
        }

        [ApiVersion("2.2.0")]
        public bool TryGetTableColumn(VirtualColumn virtualColumn, out TableColumn tableColumn) {
            if (Contains(virtualColumn)) {
                tableColumn = new TableColumn(this, virtualColumn);
                return true;
            } else {
                tableColumn = null;
                return false;
            }
        }

        /// <summary>
        /// Each read builds a new TableColumn wrapper over the node at that position.
        /// </summary>
        internal TableColumn this[int index] {
            get {
                Robustness.ValidateArgumentIndex("index", Count, index);
                return new TableColumn(this, columns[index]);
            }
        }

        [ApiVersion("2.2.0")]
        public IEnumerator<TableColumn> GetEnumerator() {
            for (int i = 0; i < Count; i++)
                yield return this[i];
        }

        [ApiVersion("2.2.0")]
        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

        /// <summary>
        /// Renderer settings are stored before the column is added, and a width is stored only when
        /// it differs from 100. For example, width 100 adds no entry, while width 150 adds Id→150.
        /// </summary>
        internal void Add(DataColumn dc, TypeIdentifier renderModelIdentifier, int width) {
            SetRendererSettings(dc.Id, renderModelIdentifier);
            AddInternal(dc);
            if (width != TableColumnCollection.DefaultColumnWidth)
                Widths.Add(dc.Id, width);
        }

        internal void Add(VirtualColumn vc, TypeIdentifier renderModelIdentifier, int width)
        {
            SetRendererSettings(vc.Id, renderModelIdentifier);
            AddInternal(vc);
            if (width != TableColumnCollection.DefaultColumnWidth)
                Widths.Add(vc.Id, width);
        }

        /// <param name="performAutoconfiguration">if true then the value renderers are
        /// automatically configured with their recommended parameters</param>
        internal void SetValueRenderers(IEnumerable<TableColumn> columns, TypeIdentifier rendererIdentifier, bool performAutoconfiguration) {
            // The factory is resolved before the transaction starts, so an unregistered identifier
            // throws before any column changes.
            Robustness.ValidateArgumentNotNull("columns", columns);
            Robustness.ValidateArgumentNotNull("rendererIdentifier", rendererIdentifier);
            ValueRendererFactory selectedFactory = GetFactory(rendererIdentifier);
            InternalTransaction(() => {
                foreach (TableColumn tableColumn in columns) {
                    // Columns already using the selected renderer type keep their current
                    // settings; only the other columns get new settings and, if requested,
                    // auto-configuration.
                    if (tableColumn.ValueRendererSettings.TypeId != selectedFactory.TypeId) {
                        SetRendererSettings(tableColumn.Id, rendererIdentifier);
                        if (performAutoconfiguration)
                            tableColumn.ValueRendererSettings.AutoConfigure(tableColumn);
                    }
                }

            });
        }

        [ApiVersion("2.2.0")]
        public ValueRendererSettings SetValueRenderer(DataColumn dataColumn, TypeIdentifier rendererIdentifier) {
            Robustness.ValidateArgumentNotNull("dataColumn", dataColumn);
            Robustness.ValidateArgumentNotNull("rendererIdentifier", rendererIdentifier);
            return SetRendererSettings(dataColumn.Id, rendererIdentifier);
        }

	    [ApiVersion("2.2.0")]
        public ValueRendererSettings SetValueRenderer(VirtualColumn virtualColumn, TypeIdentifier rendererIdentifier) {
            Robustness.ValidateArgumentNotNull("virtualColumn", virtualColumn);
            Robustness.ValidateArgumentNotNull("rendererIdentifier", rendererIdentifier);
            return SetRendererSettings(virtualColumn.Id, rendererIdentifier);
        }

        /// <summary>
        /// Inserts directly into the list, without touching the transaction override set or the
        /// settings dictionaries.
        /// </summary>
        internal void Insert(int index, DataColumn dc) {
            columns.Insert(index, dc);
        }

        [ApiVersion("2.2.0")]
        public void AddRange(IEnumerable<VirtualColumn> virtualColumns) {
            InternalTransaction(() => {
                foreach (VirtualColumn virtualColumn in virtualColumns)
                    Add(virtualColumn);
            });
        }

        /// <summary>
        /// Same loop without the ownership and duplicate checks of the public Add.
        /// </summary>
        internal void AddRangeInternal(IEnumerable<VirtualColumn> virtualColumns) {
            InternalTransaction(() => {
                foreach (VirtualColumn virtualColumn in virtualColumns)
                    AddInternal(virtualColumn);
            });
        }

        [ApiVersion("2.2.0")]
        public void AddRange(IEnumerable<DataColumn> dataColumns) {
            InternalTransaction(() => {
                foreach (DataColumn dataColumn in dataColumns)
                    Add(dataColumn);
            });
        }

        internal void AddRangeInternal(IEnumerable<DataColumn> dataColumns) {
            InternalTransaction(() => {
                foreach (DataColumn dataColumn in dataColumns)
                    AddInternal(dataColumn);
            });
        }

        /// <summary>
        /// Moves each listed column one place up. With fewer than four indexes it calls Move once
        /// per index in the order given; otherwise it builds one permutation and applies it with a
        /// single Rearrange.
        /// </summary>
        internal void MoveUp(IList<int> columnsIndexes) {
            Transactions.ExecuteTransaction(() => {
                if (columnsIndexes.Count < 4) {
                    foreach (int i in columnsIndexes)
                        columns.Move(i, i - 1);
                } else {
                    int[] newOrder = new int[columns.Count];
                    for (int i = 0; i < newOrder.Length; i++)
                        newOrder[i] = i;
                    // Skips leading indexes that already sit at the top block (0, 1, …), since
                    // they cannot move up. With 6 columns and indexes [0,1,3,4], startIndex
                    // becomes 2.
                    int startIndex = 0;
                    for (; startIndex < columnsIndexes.Count; startIndex++)
                        if (columnsIndexes[startIndex] != startIndex)
                            break;
                    // Swaps each remaining position with the one above it, front to back, so
                    // adjacent selections shift as a block. Continuing the example, newOrder goes
                    // from [0,1,2,3,4,5] to [0,1,3,2,4,5] and then to [0,1,3,4,2,5].
                    for (int i = startIndex; i < columnsIndexes.Count; i++) {
                        int currentIndex = columnsIndexes[i];
                        int tmp = newOrder[currentIndex];
                        newOrder[currentIndex] = newOrder[currentIndex - 1];
                        newOrder[currentIndex - 1] = tmp;
                    }
                    columns.Rearrange(newOrder);
                }
            });
        }

        /// <summary>
        /// Mirror of MoveUp for one step down. The short path walks the indexes from last to first,
        /// so a lower selected column moves before the one above it.
        /// </summary>
        internal void MoveDown(IList<int> columnsIndexes) {
            Transactions.ExecuteTransaction(() => {
                if (columnsIndexes.Count < 4) {
                    for (int i = columnsIndexes.Count - 1; i >= 0; i--)
                        columns.Move(columnsIndexes[i], columnsIndexes[i] + 1);
                } else {
                    int[] newOrder = new int[columns.Count];
                    for (int i = 0; i < newOrder.Length; i++)
                        newOrder[i] = i;
                    // Skips trailing indexes that already fill the bottom block. With 6 columns
                    // and indexes [0,2,3,5], index 5 is skipped and startIndex stops at 2.
                    int startIndex = columnsIndexes.Count - 1;
                    int columnsCountIndex = columns.Count - 1;
                    while (startIndex >= 0) {
                        if (columnsIndexes[startIndex] != columnsCountIndex)
                            break;
                        startIndex--;
                        columnsCountIndex--;
                    }
                    // Swaps from the back toward the front. In the example, newOrder becomes
                    // [0,1,2,4,3,5], then [0,1,4,2,3,5], then [1,0,4,2,3,5].
                    for (int i = startIndex; i >= 0; i--) {
                        int currentIndex = columnsIndexes[i];
                        int tmp = newOrder[currentIndex];
                        newOrder[currentIndex] = newOrder[currentIndex + 1];
                        newOrder[currentIndex + 1] = tmp;
                    }
                    columns.Rearrange(newOrder);
                }
            });
        }

        internal void Move(int fromIndex, int toIndex) {
            columns.Move(fromIndex, toIndex);
        }

        internal void RemoveAt(IEnumerable<int> indices) {
            InternalTransaction(() => {
                // Sorted ascending and removed from the highest index down, so each removal leaves
                // the lower indexes still valid. For [3,1], index 3 is removed first and then
                // index 1.
                List<int> indicesList = new List<int>(indices);
                indicesList.Sort();
                for (int i = indicesList.Count - 1; i > -1; i--) {
                    this.RemoveAt(indicesList[i]);
                }
            });
        }

        /// <summary>
        /// The override set is updated even if the node is not in the list. Settings and widths are
        /// cleared only when the node was actually removed, and that result is returned through the
        /// captured flag.
        /// </summary>
        private bool Remove(DocumentNode node, Guid id) {
            bool succeeded = false;
            InternalTransaction(() => {

	            Set<Guid> set;
	            if (TryGetPresentColumnsOverride(out set))
	            {
		            set.Remove(id);
	            }

                if (columns.Remove(node)) {
                    RendererSettings.Remove(id);
                    Widths.Remove(id);
                    succeeded = true;
                }
            });
            return succeeded;
        }

        [ApiVersion("2.2.0")]
        public bool Remove(DataColumn dataColumn) {
            // A null column is reported as not removed instead of throwing.
            if (dataColumn == null) return false;
            return Remove(dataColumn, dataColumn.Id);
        }

        [ApiVersion("2.2.0")]
        public bool Remove(VirtualColumn virtualColumn) {
            if (virtualColumn == null) return false;
            return Remove(virtualColumn, virtualColumn.Id);
        }

        internal ValueRendererSettings GetRendererSettings(Guid id) {
            ValueRendererSettings settings;
            // Falls back to the shared default settings, so columns without an entry all see the
            // same instance.
            return (RendererSettings.TryGetValue(id, out settings)) ? settings : defaultValueRendererSettings.Value;
        }

        private ValueRendererSettings SetRendererSettings(Guid id, TypeIdentifier rendererIdentifier) {
            // VirtualValueRenderer is refused here, so both the per-column setters and
            // SetValueRenderers reject it.
            Robustness.ValidateArgumentSatisfiesCondition(
                rendererIdentifier != ValueRendererTypeIdentifiers.VirtualValueRenderer,
                "rendererIdentifier",
                "VirtualValueRenderer is not supported in table plots, use a virtual column instead.");
            // Choosing the default renderer deletes the entry instead of storing a default, which
            // keeps the dictionary sparse.
            if (rendererIdentifier == ValueRendererTypeIdentifiers.DefaultRenderer) {
                RendererSettings.Remove(id);
                return defaultValueRendererSettings.Value;
            } else {
                // Any other identifier gets a new settings object from its factory, replacing the
                // previous settings for that Id.
                ValueRendererSettings settings = GetFactory(rendererIdentifier).CreateRendererSettings();
                RendererSettings[id] = settings;
                return settings;
            }
        }

        [DoNotUseOutsideAssembly]
        internal void SetValueRendererSettings(DataColumn dataColumn, ValueRendererSettings settings) {
            // A DefaultValueRendererSettings instance is never stored; the entry is removed so
            // lookups fall back to the shared default.
            if (settings is DefaultValueRendererSettings)
                RendererSettings.Remove(dataColumn.Id);
            else
                RendererSettings[dataColumn.Id] = settings;
        }

        [DoNotUseOutsideAssembly]
        internal void SetValueRendererSettings(VirtualColumn column, ValueRendererSettings settings)
        {
            if (settings is DefaultValueRendererSettings)
                RendererSettings.Remove(column.Id);
            else
                RendererSettings[column.Id] = settings;
        }

        /// <summary>
        /// Looks the factory up in the ValueRendererRegistry service of this node's context and
        /// throws ArgumentException when the identifier is not registered.
        /// </summary>
        private ValueRendererFactory GetFactory(TypeIdentifier rendererIdentifier) {
            ValueRendererFactory factory = Context.GetService<ValueRendererRegistry>().FindFactory(
                rendererIdentifier);
            if (factory == null) throw ExceptionHelper.Argument("{0} is not a registered value renderer", rendererIdentifier.DisplayName);
            return factory;
        }

        /// <summary>
        /// Dictionary view of the undoable width property; all width reads and writes go through it
        /// or through widthsInvariant directly.
        /// </summary>
        private IDictionary<Guid, int> Widths {
            get { return widthsInvariant; }
        }

        private IDictionary<Guid, ValueRendererSettings> RendererSettings {
            get { return rendererSettingsInvariant; }
        }

        internal int GetWidth(Guid id) {
            int width;
            // Ids with no entry report DefaultColumnWidth, i.e. 100.
            return (Widths.TryGetValue(id, out width)) ? width : DefaultColumnWidth;
        }

        internal void SetWidth(Guid id, int width) {
            // Setting 100 removes the entry, so a later GetWidth still returns 100 and nothing is
            // persisted for that column.
            if (width == DefaultColumnWidth)
                Widths.Remove(id);
            else if (Widths.ContainsKey(id))
                Widths[id] = width;
            else
                Widths.Add(id, width);
        }

        internal string GetHeaderStyle(Guid id)
        {
            string headerStyle;
            // A column with no stored style reports string.Empty.
            return headerStyles.TryGetValue(id, out headerStyle) ? headerStyle : string.Empty;
        }

        internal void SetHeaderStyle(Guid id, string headerStyle)
        {
            // Null or empty removes the entry, matching what GetHeaderStyle returns for a missing
            // key.
            if (string.IsNullOrEmpty(headerStyle))
                headerStyles.Remove(id);
            else
                headerStyles[id] = headerStyle;
        }

        /// <contentfrom cref="IList{T}.Contains"/>
        [ApiVersion("2.2.0")]
        public bool Contains(DataColumn dataColumn) {
			Set<Guid> set;
			if (TryGetPresentColumnsOverride(out set))
			{
				// Inside a transaction, answers from the mutable override set that reflects adds
				// and removes made earlier in that transaction.
				return set.Contains(dataColumn.Id);
			}
			return presentColumnGuids.Value.Contains(dataColumn.Id);
		}

		/// <summary>
		/// Outside a transaction, returns false and null. Inside one, returns a Set of present Ids
		/// stored in the transaction context under this node; the first call in a transaction
		/// copies the computed set, and later calls get that same instance back.
		/// </summary>
		private bool TryGetPresentColumnsOverride(out Set<Guid> guids)
		{
			if (TransactionContext.Exists)
			{
				if (!TransactionContext.TryGetInfo(this, "presentColumnGuids", out guids))
				{
					guids = new Set<Guid>(presentColumnGuids.Value);
					TransactionContext.SetInfo(this, "presentColumnGuids", guids);
				}

				return true;
			}

			guids = null;
			return false;
		}

        /// <contentfrom cref="IList{T}.Contains"/>
        [ApiVersion("2.2.0")]
        public bool Contains(VirtualColumn virtualColumn) {
			Set<Guid> set;
			if (TryGetPresentColumnsOverride(out set))
			{
				return set.Contains(virtualColumn.Id);
			}
		    return presentColumnGuids.Value.Contains(virtualColumn.Id);
        }

		/// <summary>
		/// Gets an enumerable of <see cref="TableColumn"/> instances below this table column collection based on the supplied names.
		/// Throws <see cref="KeyNotFoundException"/> if any of the names are not present in this collection.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal IEnumerable<TableColumn> ColumnsFromNames(IEnumerable<string> columnNames) {
			// Dictionary.Add throws if two columns share a name. Because the method uses yield,
			// neither that error nor KeyNotFoundException surfaces until the result is enumerated.
			Dictionary<string, TableColumn> nameToColumn = new Dictionary<string, TableColumn>();
			foreach (TableColumn column in this) {
				nameToColumn.Add(column.Name, column);
			}
			// Columns are returned in the order of the requested names, not the order of the
			// collection.
			foreach (string name in columnNames) {
				if (!nameToColumn.ContainsKey(name))
					throw new KeyNotFoundException("Column " + name + " was not present in this table plot");
				yield return nameToColumn[name];
			}
		}

        #endregion
        #region Compatibility

        /// <summary>
        /// Applies migrations after loading: drops unresolved null nodes, remaps settings by column
        /// name, removes default entries from pre-6.5 data and discards data columns from another
        /// table.
        /// </summary>
        internal override void ResolveCompatibility(CompatibilityItemCollection compatibilityItems, CompatibilityCallbackCollection compatibilityCallbacks) {
            base.ResolveCompatibility(compatibilityItems, compatibilityCallbacks);
            string version = (string)compatibilityItems.Get(this, "Version");

            // Null entries are removed first, and ColumnsChanged then drops settings left for the
            // missing Ids.
            if (columns.Exists(node => node == null)) {
                columns.RemoveAll(node => node == null);
                ColumnsChanged();
            }

            Tuple<Guid, string>[] compatibleNames = (Tuple<Guid, string>[])compatibilityItems.Get(this, ColumnNamesAndGuidsInBookmarks);
            if (compatibleNames != null) {
                // If several pairs share a name, the last Guid read for that name wins.
                Dictionary<string, Guid> nameToGuid = new Dictionary<string, Guid>();
                foreach (Tuple<Guid, string> tuple in compatibleNames)
                    nameToGuid[tuple.Item2] = tuple.Item1;

                // For a data column whose name matches a stored pair but whose Id differs, the
                // width and a duplicate of the renderer settings are moved from the stored Id to
                // the current one.
                foreach (DataColumn column in columns.Where(c => c is DataColumn).Cast<DataColumn>()) {
                    Guid oldId;
                    if (nameToGuid.TryGetValue(column.Name, out oldId)) {
						if (oldId != column.Id)
						{
							int width;
							if (widthsInvariant.TryGetValue(oldId, out width))
							{
								widthsInvariant[column.Id] = width;
								widthsInvariant.Remove(oldId);
							}
							ValueRendererSettings rendererSettings;
							if (rendererSettingsInvariant.TryGetValue(oldId, out rendererSettings))
							{
								rendererSettingsInvariant[column.Id] = rendererSettings.Duplicate();
								rendererSettingsInvariant.Remove(oldId);
							}
						}
					}
                }
            }
            // Pre-6.5 data stored default renderer settings explicitly; removing them makes those
            // columns fall back to the shared default.
            if (version != null && version.Equals("Pre6.5")) {
                ChunkedList<Guid> toBeRemoved = new ChunkedList<Guid>();
                foreach (KeyValuePair<Guid, ValueRendererSettings> pair in rendererSettingsInvariant) {
                    if (pair.Value is DefaultValueRendererSettings)
                        toBeRemoved.Add(pair.Key);
                }
                foreach (Guid guid in toBeRemoved)
                    rendererSettingsInvariant.Remove(guid);
            }

            // Compares each data column's DataTable ancestor with the visualization's table,
            // collecting mismatches first and removing them afterwards so columns is not changed
            // while it is being enumerated.
            DataTable table = Context.GetAncestor<Visualization>().Data.DataTableReference;
            List<DataColumn> columnsWithDifferentTable = new List<DataColumn>();
            foreach (DataColumn column in columns.Where(c => c is DataColumn).Cast<DataColumn>()) {
                if (!Equals(column.Context.GetAncestor<DataTable>(), table))
                    columnsWithDifferentTable.Add(column);
            }

            foreach (DataColumn column in columnsWithDifferentTable)
                columns.Remove(column);
        }

        /// <summary>
        /// Serialization key for the Id/name pairs that GetObjectData writes and the deserializing
        /// constructor reads back.
        /// </summary>
        private const string ColumnNamesAndGuidsInBookmarks = "ColumnNamesAndIds";

        #endregion
        #region Serialization

        /// <summary>
        /// Parses each header style as a StyleBundle, strips TableBase.AddedTableStylingProperties
        /// and keeps the pair only if some JSON is left.
        /// </summary>
        private static KeyValuePair<Guid, string>[] FilterProperties(IEnumerable<KeyValuePair<Guid, string>> source) {
            List<KeyValuePair<Guid, string>> result = new List<KeyValuePair<Guid, string>>();

            foreach (var t in source)
            {
				var styleBundle = new StyleBundle(t.Value);
				styleBundle.RemoveProperties(TableBase.AddedTableStylingProperties);
				var trimmed = styleBundle.ToJson();
				if (!string.IsNullOrEmpty(trimmed))
	                result.Add(new KeyValuePair<Guid, string>(t.Key, trimmed));
            }

            return result.ToArray();
        }

        /// <contentfrom cref="ISerializable.GetObjectData"/>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
            base.GetObjectData(info, context);
            // Written in the same property order the deserializing constructor reads them.
            SerializeProperty(info, context, rendererSettingsInvariant);
            SerializeProperty(info, context, columns);
            SerializeProperty(info, context, widthsInvariant);
	        SerializeProperty(info, context, defaultValueRendererSettings);

	        // For fragment serialization, stores the name of every data column that has a renderer
	        // or width entry, so ResolveCompatibility can match those settings by name when the
	        // Ids differ on load.
	        if (context.IsPersistenceFragmentSerialization()) {
                List<Tuple<Guid, string>> idAndNames = new List<Tuple<Guid, string>>();
                foreach (DataColumn column in columns.Where(c => c is DataColumn).Cast<DataColumn>()) {
                    Guid id = column.Id;
                    if (rendererSettingsInvariant.ContainsKey(id) || widthsInvariant.ContainsKey(id))
                        idAndNames.Add(new Tuple<Guid, string>(id, column.Name));
                }
                info.AddValue(ColumnNamesAndGuidsInBookmarks, idAndNames.ToArray());
            }

            // Persisting versions from 46 on store the header-style property directly. Older
            // targets get a filtered array of Id/style pairs under the same name, without the
            // styling properties listed in TableBase.AddedTableStylingProperties.
            if (context.GetPersistingVersion().IsGreaterThanOrEqual(46, 0))
            {
            	SerializeProperty(info, context, headerStyles);
            }
			else
			{
				info.AddValue(headerStyles.Name, FilterProperties(headerStyles),
				              typeof (KeyValuePair<Guid, string>[]));
			}
		}
		#endregion
	}
}
