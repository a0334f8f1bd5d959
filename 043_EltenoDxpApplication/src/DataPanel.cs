/*
 * Manages a panel that lists data columns: it tracks a selected table, or all tables at once,
 * along with a search pattern and a list of selected column ids. Search runs in two computed
 * runtime properties. The first parses the pattern and matches it against the visible columns of
 * every table. The second narrows that result to the selected table, filters it through the
 * relational structure and sorts it by the preferred sorting. Event handlers keep the table
 * selection valid, prune selected columns that disappear, and keep the selection in step with the
 * data canvas's active table. The serialization constructor reads what GetObjectData writes,
 * filling in defaults for fields that older versions lack.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Application.Layout;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Canvas;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Search;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

using RelativeName = Elteno.Dxp.Framework.DocumentModel.PropertyName;

namespace Elteno.Dxp.Application
{
	/// <summary>
	/// Declares persistence version 21.0 and records that SortMode and SortOrder were removed and
	/// DataOverview was added in that version.
	/// </summary>
	[Serializable]
	[PersistenceVersion(21, 0)]
	[PersistenceCompatibilityFieldRemoved(21, 0, "SortMode", typeof(DataPanelSortMode))]
	[PersistenceCompatibilityFieldRemoved(21, 0, "SortOrder", typeof(SortOrder))]
	[PersistenceCompatibilityFieldAdded(21, 0, "DataOverview", typeof(DataOverview))]
	internal class DataPanel : Panel
	{
		#region PropertyNames

		/// <summary>
		/// Public property names, used as keys for serialization, change triggers and invariant
		/// keepers.
		/// </summary>
		public abstract class PropertyNames : Panel.PropertyNames
		{
			protected PropertyNames()
			{
			}

			public static readonly RelativeName CollapsedTableList = CreatePropertyName("CollapsedTableList");
			public static readonly RelativeName SearchPattern = CreatePropertyName("SearchPattern");
			public static readonly RelativeName SearchResult = CreatePropertyName("SearchResult");
			public static readonly RelativeName SelectedTable = CreatePropertyName("SelectedTable");
			public static readonly RelativeName SelectedColumns = CreatePropertyName("SelectedColumns");
			public static readonly RelativeName DataOverview = CreatePropertyName("DataOverview");

		}

		/// <summary>
		/// Names for properties that are not exposed publicly; it derives from
		/// DocumentNode.PropertyNames rather than from Panel.PropertyNames.
		/// </summary>
		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			protected PrivatePropertyNames()
			{
			}

			public static readonly RelativeName CubeStructure = CreatePropertyName("CubeStructure");
			public static readonly RelativeName RelationalStructure = CreatePropertyName("RelationalStructure");
			public static readonly RelativeName SearchPatternSubResult = CreatePropertyName("SearchPatternSubResult");
			public static readonly RelativeName IncludeAllTables = CreatePropertyName("IncludeAllTables");
		}
		#endregion


		private readonly UndoableProperty<bool> collapsedTableList;
		private readonly CubeStructure hierarchyStructure;
		private readonly RelationalStructure relationalStructure;
		private readonly DataOverview dataOverview;
		private readonly UndoableProperty<string> searchPattern;

		/// <summary>
		/// Not serialized; recomputed by SearchPatternSubResultComputer whenever its trigger fires,
		/// and holds the matches across all tables.
		/// </summary>
		[NonSerialized]
		private readonly RuntimeProperty<ImmutableList<DataPanelColumn>> searchPatternSubResult;
		/// <summary>
		/// Not serialized; the narrowed, filtered and sorted form of searchPatternSubResult,
		/// exposed as ColumnSearchResult.
		/// </summary>
		[NonSerialized]
		private readonly RuntimeProperty<ImmutableList<DataPanelColumn>> searchResult;


		/// <summary>
		/// The stored table reference; the SelectedTable getter hides it while includeAllTables is
		/// true.
		/// </summary>
		private readonly UndoableCrossReferenceProperty<DataTable> selectedTable;
		/// <summary>
		/// Set to true exactly when SetActiveTableWithoutUpdatingDataCanvas is given a null table.
		/// </summary>
		private readonly UndoableProperty<bool> includeAllTables;

		/// <summary>
		/// Not a document property and never written by GetObjectData, so it only carries data from
		/// deserialization to ResolveCompatibility.
		/// </summary>
		private readonly Tuple<DataPanelSortMode, SortOrder> defaultSorting;

		/// <summary>
		/// Column ids, which may belong to columns of any table, not only the selected one.
		/// </summary>
		private readonly UndoableViewProperty<ImmutableList<Guid>> selectedColumns;

		#region Public methods and properties

		/// <summary>
		/// Starts with no table and with IncludeAllTables false, so SelectedTable returns null
		/// until the table-selection invariant keeper picks a table.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal DataPanel()
		{
			CreateProperty(PropertyNames.CollapsedTableList, out collapsedTableList, false);
			CreateProperty(PropertyNames.SearchPattern, out searchPattern, string.Empty);
			CreateProperty(PropertyNames.SelectedTable, out selectedTable, null);
			CreateReadOnlyProperty(PrivatePropertyNames.CubeStructure, new CubeStructure(), out hierarchyStructure);
			CreateReadOnlyProperty(PrivatePropertyNames.RelationalStructure, new RelationalStructure(), out relationalStructure);
			CreateReadOnlyProperty(PropertyNames.DataOverview, new DataOverview(), out dataOverview);
			CreateProperty(PrivatePropertyNames.IncludeAllTables, out includeAllTables, false);
			CreateProperty(PropertyNames.SelectedColumns, out selectedColumns, new ImmutableList<Guid>(Array.Empty<Guid>()));
			InitRuntimeProperties(out searchPatternSubResult, out searchResult);
		}

		/// <summary>
		/// Properties present in every version are read directly. The others are read only from
		/// versions that have them and default otherwise: IncludeAllTables from 17.0,
		/// RelationalStructure from 12.0 and DataOverview from 21.0. For example, a 15.0 file with
		/// sort mode Unknown gets Categorized, a default IncludeAllTables of false and a read
		/// RelationalStructure.
		/// </summary>
		protected DataPanel(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			PersistenceVersionAttribute version = GetPersistedVersion(info, context, typeof(DataPanel));

			DeserializeProperty(info, context, PropertyNames.CollapsedTableList, out collapsedTableList);
			DeserializeProperty(info, context, PropertyNames.SearchPattern, out searchPattern);
			DeserializeProperty(info, context, PropertyNames.SelectedTable, out selectedTable);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.CubeStructure, out hierarchyStructure);
			// Files older than 21.0 stored the panel's own sort mode and order. They are kept in
			// defaultSorting and pushed onto the tables in ResolveCompatibility; a null value
			// means there is nothing to convert.
			if (version.IsLessThan(21, 0))
			{
				DataPanelSortMode sortMode = info.GetValue<DataPanelSortMode>("SortMode");
				SortOrder sortOrder = info.GetValue<SortOrder>("SortOrder");
				// Data manager default to categorized, so we need to convert unknown to categorized.
				if (version.IsLessThan(16, 0) && sortMode == DataPanelSortMode.Unknown)
				{
					sortMode = DataPanelSortMode.Categorized;
				}
				this.defaultSorting = new Tuple<DataPanelSortMode, SortOrder>(sortMode, sortOrder);
			}
			else
			{
				this.defaultSorting = null;
			}

			if (version.GreaterThanOrEqual(17, 0))
			{
				DeserializeProperty(info, context, PrivatePropertyNames.IncludeAllTables, out includeAllTables);
			}
			else
			{
				CreateProperty(PrivatePropertyNames.IncludeAllTables, out this.includeAllTables, false);
			}
			if (version.GreaterThanOrEqual(12, 0))
			{
				DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.RelationalStructure, out relationalStructure);
			}
			else
			{
				CreateReadOnlyProperty(PrivatePropertyNames.RelationalStructure, new RelationalStructure(), out relationalStructure);
			}

			if (version.GreaterThanOrEqual(21, 0))
			{
				DeserializeReadOnlyProperty(info, context, PropertyNames.DataOverview, out this.dataOverview);
			}
			else
			{
				CreateReadOnlyProperty(PropertyNames.DataOverview, new DataOverview(), out this.dataOverview);
			}

			// This branch must stay in step with GetObjectData, which writes SelectedColumns only
			// for non-persistence contexts.
			if (context.IsPersistenceSerialization())
			{
				// This is a hack.
				// The "SelectedColumns" on the client is the result of executing a scripted action.
				// This action is not being executed on restore, which means the "SelectedColumns" from the server is deserialized, which is wrong
				// in this instance.
				CreateProperty(PropertyNames.SelectedColumns, out selectedColumns, new ImmutableList<Guid>(Array.Empty<Guid>()));
			}
			else
			{
				DeserializeProperty(info, context, PropertyNames.SelectedColumns, out selectedColumns);
			}
			// Runtime properties are never read from the stream; both constructors create them the
			// same way.
			InitRuntimeProperties(out searchPatternSubResult, out searchResult);
		}

		public bool CollapsedTableList
		{
			get { return this.collapsedTableList.Value; }
			set { this.collapsedTableList.Value = value; }
		}

		/// <summary>
		/// Returns Guid.Empty when no table is selected or all tables are included, and GetSorting
		/// maps that to the collection-level sorting.
		/// </summary>
		public Guid SelectedTableId
		{
			get { return this.SelectedTable?.Id ?? Guid.Empty; }
		}

		public CubeStructure HierarchyStructure
		{
			get { return this.hierarchyStructure; }
		}

		public RelationalStructure RelationalStructure
		{
			get { return this.relationalStructure; }
		}

		/// <summary>
		/// Resolved from the context on every access rather than cached.
		/// </summary>
		public DataManager DataManager
		{
			get { return Context.GetService<DataManager>(); }
		}

		public bool IncludeAllTables
		{
			get { return this.includeAllTables.Value; }
		}

		public string SearchPattern
		{
			get
			{
				return searchPattern.Value;
			}
			set
			{
				// Null is rejected; an empty string, the default, is the "no pattern" value.
				Internal.Utilities.Robustness.ValidateArgumentNotNull("value", value);
				searchPattern.Value = value;
			}
		}

		public virtual DataTable SelectedTable
		{
			get
			{
				// Makes the invariant registered under SelectedTable (the UpdateTableSelection
				// keeper) hold before the stored value is read.
				EnsureInvariantHolds(DataPanel.PropertyNames.SelectedTable);
				var selectedTable = this.selectedTable.Value;
				return this.IncludeAllTables ? null : selectedTable;
			}
			set
			{
				// This uses an executor to make sure that the property is notified after the transaction commits, AFTER all the invariants are executed.
				Transactions.ExecuteTransaction(new Executor(() =>
				{
					SetActiveTableWithoutUpdatingDataCanvas(value);
					// A null value switches to all tables and leaves the canvas's active table as
					// it was.
					if (value != null)
					{
						DataManager.Canvas.ActiveTable = value;
					}
				}));
			}
		}

		public virtual bool ShowRecommendationsDefault
		{
			get { return true; }
		}

		public virtual bool ShowVisualizationRecommendations
		{
			get { return true; }
		}

		public virtual bool CanAddHistogram
		{
			get { return true; }
		}

		/// <summary>
		/// Null tables and tables excluded from axis controls cannot be selected; overrides can
		/// narrow this further.
		/// </summary>
		protected virtual bool CanSelectTable(DataTable table)
		{
			return table != null && table.IncludeInAxisControls;
		}

		/// <summary>
		/// Sets both stored values in one transaction, where null means all tables. It does not
		/// write to the canvas, so the canvas sync handler can call it without writing the value
		/// back.
		/// </summary>
		private void SetActiveTableWithoutUpdatingDataCanvas(DataTable table)
		{
			Transactions.ExecuteTransaction(new Executor(() =>
			{
				includeAllTables.Value = table == null;
				selectedTable.Value = table;
			}));
		}

		public virtual IEnumerable<Guid> SelectedColumns
		{
			get { return this.selectedColumns.Value; }
			// Compares old and new values as sets, so a change of order or duplicates alone does
			// not write. For example, [a, b] replaced by [b, a] leaves the property untouched. The
			// invisible transaction keeps the change out of the visible transaction history.
			set
			{
				Transactions.ExecuteInvisibleTransaction(new Executor(() =>
				{
					if (value == null || this.selectedColumns.Value == null ||
						value.Any(c => !this.selectedColumns.Value.Contains(c)) ||
						this.selectedColumns.Value.Any(c => !value.Contains(c)))
					{
						this.selectedColumns.Value = new ImmutableList<Guid>(value);
					}
				}));
			}
		}

		/// <summary>
		/// In all-tables mode it searches the selectable tables in collection order, and the first
		/// table holding the id wins. Otherwise it looks only in the selected table. The column's
		/// own Visible flag is not checked; on failure the out value is null.
		/// </summary>
		public bool TryGetVisibleDataColumn(Guid columnId, out DataColumn? column)
		{
			if (IncludeAllTables)
			{
				foreach (var table in DataManager.Tables.Where(CanSelectTable))
				{
					if (table.Columns.TryGetValue(columnId, out column))
					{
						return true;
					}
				}
			}
			else if (SelectedTable != null)
			{
				return SelectedTable.Columns.TryGetValue(columnId, out column);
			}
			column = null;
			return false;
		}

		/// <summary>
		/// A lazy iterator in SelectedColumns order that silently skips ids not found through
		/// TryGetVisibleDataColumn.
		/// </summary>
		public IEnumerable<DataColumn> GetVisibleSelectedDataColumns()
		{
			foreach (var id in SelectedColumns)
			{
				DataColumn? column;
				if (TryGetVisibleDataColumn(id, out column))
				{
					yield return column;
				}
			}
		}

		public DataOverview DataOverview
		{
			get { return dataOverview; }
		}

		/// <summary>
		/// Reading this evaluates the runtime property, which recomputes when its triggers have
		/// fired.
		/// </summary>
		internal ImmutableList<DataPanelColumn> ColumnSearchResult
		{
			get { return this.searchResult.Value; }
		}

		internal override bool SupportPopover
		{
			get { return true; }
		}

		/// <summary>
		/// Passing null selects all tables; the panel is made visible either way.
		/// </summary>
		public void AutoConfigure(DataTable tableToSelect)
		{
			SelectedTable = tableToSelect;
			Visible = true;
		}

		/// <summary>
		/// Guid.Empty means the collection-wide preferred sorting; an id not in the data manager
		/// throws instead of falling back.
		/// </summary>
		public ImmutablePair<DataTableSortMode, SortOrder> GetSorting(Guid tableId)
		{
			if (Guid.Empty.Equals(tableId))
			{
				return DataManager.Tables.PreferredSorting;
			}

			if (!DataManager.Tables.Contains(tableId))
			{
				throw new ArgumentOutOfRangeException("tableId", tableId, "The data manager didn't contain a table with that tableId");
			}

			return DataManager.Tables[tableId].PreferredSorting;
		}

		/// <summary>
		/// Uses the same routing as GetSorting. The existence check runs before any transaction, so
		/// an unknown id changes nothing.
		/// </summary>
		public void SetSorting(Guid tableId, Tuple<DataTableSortMode, SortOrder> sorting)
		{
			var newSorting = new ImmutablePair<DataTableSortMode, SortOrder>(sorting.Item1, sorting.Item2);

			if (Guid.Empty.Equals(tableId))
			{
				Transactions.ExecuteTransaction(new Executor(() =>
				{
					DataManager.Tables.PreferredSorting = newSorting;
				}));
				return;
			}

			if (!DataManager.Tables.Contains(tableId))
			{
				throw new ArgumentOutOfRangeException("tableId", tableId, "The data manager didn't contain a table with that tableId");
			}
			Transactions.ExecuteTransaction(new Executor(() =>
			{
				DataManager.Tables[tableId].PreferredSorting = newSorting;
			}));
		}

		public IEnumerable<DataTable?> VisibleTables()
		{
			return DataManager.Tables.Where(CanSelectTable);
		}

		/// <summary>
		/// Requires all three conditions: the panel is visible, docked and not placed in the bottom
		/// region.
		/// </summary>
		public bool IsDataOverviewEnabled()
		{
			return Visible && PanelState == PanelState.Docked && DockingPlacement.Region != PanelRegion.Bottom;
		}

		/// <summary>
		/// Returns an empty string in all-tables mode.
		/// </summary>
		public string GetSelectedTableName()
		{
			if (IncludeAllTables)
			{
				return string.Empty;
			}

			return SelectedTable.Name;
		}

		#endregion

		/// <summary>
		///  The XML deserializer will invoke this method after deserialization.
		/// </summary>
		/// <param name="compatibilityItems">A <see cref="CompatibilityItemCollection"/> to which compatibility items should be added.</param>
		/// <param name="compatibilityCallbacks">A <see cref="CompatibilityCallbackCollection"/> to which compatibility callbacks should be added.</param>
		internal override void ResolveCompatibility(CompatibilityItemCollection compatibilityItems, CompatibilityCallbackCollection compatibilityCallbacks)
		{
			// Runs only for files older than 21.0. Cube tables keep their own sorting. The
			// collection-level default is set after the per-table values, and all of it goes
			// through invisible transactions.
			if (defaultSorting != null)
			{
				foreach (var table in DataManager.Tables)
				{
					if (!CubeStructure.IsCube(table))
					{
						Transactions.ExecuteInvisibleTransaction(new Executor(() =>
						{
							table.PreferredSorting = ConvertToTableSorting(defaultSorting);
						}));

					}
				}

				Transactions.ExecuteInvisibleTransaction(new Executor(() =>
				{
					DataManager.Tables.PreferredSorting = ConvertToTableSorting(defaultSorting);
				}));
			}
			// The base resolution runs whether or not any sorting was converted.
			base.ResolveCompatibility(compatibilityItems, compatibilityCallbacks);
		}

		protected override void AutoConfigureCore(Panel source)
		{
			base.AutoConfigureCore(source);
			// Runs after the base so that the panel ends up visible whatever the base set.
			Visible = true;
		}

		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
		{
			base.DeclareInternalEventHandlers(eventManager);

			// Fires when tables are added or removed or a table's IncludeInAxisControls changes,
			// which are the changes that can leave the selected table unselectable.
			var tableStructureChange = Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(DataManager.Tables, DataTableCollection.PropertyNames.Items),

				Trigger.CreateSubTreeTrigger(DataManager.Tables, typeof(DataTable),
											 DataTable.PropertyNames.IncludeInAxisControls
																))
				;

			// Registered as the invariant keeper for SelectedTable, so the SelectedTable getter
			// makes it hold before reading; it runs UpdateTableSelection in each document view.
			eventManager.AddInvariantKeeper(new Executor(() => ForEachDocumentView(UpdateTableSelection)),
											DataPanel.PropertyNames.SelectedTable, tableStructureChange);

			// Prunes SelectedColumns whenever tables, table keys, columns or column visibility
			// change.
			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteWithoutView, (node, name) => ForEachDocumentView(() => UnselectColumns(node, name)), GetColumnCollectionChangesTrigger(this));

			//Sync the selected table with the selected table in the canvas.
			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteWithoutView, (node, name) =>
			{
				// Canvas tables that the panel cannot select are ignored, so the panel keeps its
				// current selection.
				var activeTable = DataManager.Canvas.ActiveTable;
				if (CanSelectTable(activeTable))
				{
					SetActiveTableWithoutUpdatingDataCanvas(activeTable);
				}
			},
			Trigger.CreatePropertyTrigger(
				DataManager.Canvas.DataTables,
				DataTablesCanvas.PropertyNames.ActiveTable)
			);
		}

		/// <summary>
		/// defaultSorting and the two search results are not written; the constructor recreates the
		/// search results and only reads the sorting from pre-21.0 streams.
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			SerializeProperty(info, context, collapsedTableList);
			SerializeProperty(info, context, searchPattern);
			SerializeProperty(info, context, selectedTable);
			// Written unconditionally; the constructor reads it only for version 17.0 and later.
			SerializeProperty(info, context, includeAllTables);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.CubeStructure, hierarchyStructure);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.RelationalStructure, relationalStructure);
			SerializeReadOnlyProperty(info, context, PropertyNames.DataOverview, dataOverview);
			if (!context.IsPersistenceSerialization())
			{
				// This is a hack.
				// The "SelectedColumns" on the client is the result of executing a scripted action.
				// This action is not being executed on restore, which means the "SelectedColumns" from the server is deserialized, which is wrong
				// in this instance.
				SerializeProperty(info, context, this.selectedColumns);
			}
		}

		/// <summary>
		/// Maps each panel mode to the table mode of the same name and keeps the order unchanged;
		/// any other mode throws.
		/// </summary>
		private static ImmutablePair<DataTableSortMode, SortOrder> ConvertToTableSorting(Tuple<DataPanelSortMode, SortOrder> panelSorting)
		{
			switch (panelSorting.Item1)
			{
				case DataPanelSortMode.None:
					return new ImmutablePair<DataTableSortMode, SortOrder>(DataTableSortMode.None, panelSorting.Item2);
				case DataPanelSortMode.Alphabetical:
					return new ImmutablePair<DataTableSortMode, SortOrder>(DataTableSortMode.Alphabetical, panelSorting.Item2);
				case DataPanelSortMode.Categorized:
					return new ImmutablePair<DataTableSortMode, SortOrder>(DataTableSortMode.Categorized, panelSorting.Item2);
				case DataPanelSortMode.Structure:
					return new ImmutablePair<DataTableSortMode, SortOrder>(DataTableSortMode.Structure, panelSorting.Item2);
				default:
					throw new EnumNotImplementedException<DataPanelSortMode>(panelSorting.Item1);
			}
		}

		#region Internal properties


		/// <summary>
		/// Static computers and trigger declarers shared by every panel; each receives the node and
		/// casts it to DataPanel.
		/// </summary>
		private static readonly StatelessPropertyComputer<ImmutableList<DataPanelColumn>> SearchPatternSubResultComputer =
			new StatelessPropertyComputer<ImmutableList<DataPanelColumn>>(ComputeSearchPatternSubResult);

		private static readonly StatelessDependencyDeclarer SearchPatternSubResultTrigger =
			new StatelessDependencyDeclarer(GetSearchPatternSubResultTrigger);
		private static readonly StatelessPropertyComputer<ImmutableList<DataPanelColumn>> SearchResultComputer =
			new StatelessPropertyComputer<ImmutableList<DataPanelColumn>>(ComputeSearchResult);

		private static readonly StatelessDependencyDeclarer SearchResultTrigger =
			new StatelessDependencyDeclarer(GetSearchResultTrigger);

		/// <summary>
		/// Every visible column of every table is a candidate, whatever the selected table or
		/// CanSelectTable says. The Set drops duplicates by DataPanelColumn equality. If FindAll
		/// throws ArgumentException, the matches added before the exception are kept and returned.
		/// </summary>
		private static ImmutableList<DataPanelColumn> ComputeSearchPatternSubResult(DocumentNode node)
		{
			using (Internal.Utilities.Timing.BeginBlock("DataPanel.searchPatternSubResultComputer"))
			{
				var panel = (DataPanel)node;
				SearchExpression? sexp;
				try
				{
					sexp =
						ExpressionParser.ParseColumnSearchExpression(
							ExpressionParser.FixColumnSearchExpression(panel.SearchPattern));
				}
				catch (ExpressionParseException)
				{
					sexp = null;
				}

				var allColumns = new List<DataPanelColumn>();
				foreach (var table in panel.DataManager.Tables)
				{
					foreach (var c in table.Columns)
					{
						if (c.Visible)
						{
							allColumns.Add(new DataPanelColumn(c));
						}
					}
				}

				var list = new Set<DataPanelColumn>();
				try
				{
					foreach (var c in SearchableCollection.FindAll<DataPanelColumn>(sexp, allColumns))
					{
						if (c != null)
						{
							list.Add(c);
						}
					}
				}
				catch (ArgumentException)
				{
					// this is thrown when the expression is wrong, e.g "[column || "
				}

				return new ImmutableList<DataPanelColumn>(list);
			}
		}

		/// <summary>
		/// Starts from the sub-result. In all-tables mode it keeps everything; otherwise it keeps
		/// the columns whose table name equals the selected table's name, compared ordinally and so
		/// case-sensitively. With neither a table nor all-tables mode the list is empty. The
		/// relational structure filter and sorting run after that.
		/// </summary>
		private static ImmutableList<DataPanelColumn> ComputeSearchResult(DocumentNode node)
		{
			using (Internal.Utilities.Timing.BeginBlock("DataPanel.searchResultComputer"))
			{
				var panel = (DataPanel)node;
				var inputResult = panel.searchPatternSubResult.Value;
				var finalResult = new List<DataPanelColumn>();

				var activeTable = panel.SelectedTable;
				if (panel.IncludeAllTables)
				{
					finalResult.AddRange(inputResult);
				}
				else if (activeTable != null)
				{
					foreach (var column in inputResult)
					{
						if (activeTable.Name.Equals(column.TableName, StringComparison.Ordinal))
						{
							finalResult.Add(column);
						}
					}
				}

				finalResult = panel.RelationalStructure.FilterColumns(finalResult);

				// In all-tables mode SelectedTableId is Guid.Empty, so the collection-level
				// sorting applies.
				var sorting = panel.GetSorting(panel.SelectedTableId);
				var sortMode = sorting.First;
				var sortOrder = sorting.Second;
				// Only Alphabetical and Categorized reorder, both by name in the same way. None
				// and Structure keep the order from the earlier steps. List.Sort is not stable, so
				// columns with equal names may swap places.
				if (sortMode == DataTableSortMode.Alphabetical || sortMode == DataTableSortMode.Categorized)
				{
					var cmp = new NaturalStringNonDataComparer(StringComparer.OrdinalIgnoreCase);
					finalResult.Sort((a, b) =>
					{
						int cmpResult = cmp.Compare(a.Name, b.Name);
						if (sortOrder != SortOrder.Descending)
						{
							return cmpResult;
						}
						return -cmpResult;
					});
				}

				return new ImmutableList<DataPanelColumn>(finalResult);
			}
		}

		/// <summary>
		/// Fires on adding or removing tables, on changes to a table's name, axis inclusion or
		/// primary key, on adding or removing columns and on changes to column visibility. It is
		/// used both for pruning selected columns and for the search sub-result.
		/// </summary>
		private static Trigger GetColumnCollectionChangesTrigger(DataPanel dataPanel)
		{
			return Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(
					dataPanel.DataManager.Tables,
					DataTableCollection.PropertyNames.Items),

				Trigger.CreateSubTreeTrigger(
					dataPanel.DataManager.Tables,
					typeof(DataTable),
					DataTable.PropertyNames.Name,
					DataTable.PropertyNames.IncludeInAxisControls,
					DataTable.PropertyNames.PrimaryKey
				),

				Trigger.CreateSubTreeTrigger(
					dataPanel.DataManager.Tables,
					typeof(DataColumnCollection),
					DataColumnCollection.PropertyNames.Items
				),

				Trigger.CreateSubTreeTrigger(
					dataPanel.DataManager.Tables,
					typeof(DataColumn),
					DataColumn.PropertyNames.Visible
				)
			);
		}

		/// <summary>
		/// Adds the search pattern and column names, properties and categories to the
		/// column-collection trigger, since the sub-result depends on all of them.
		/// </summary>
		private static Trigger GetSearchPatternSubResultTrigger(DocumentNode node)
		{
			var dataPanel = (DataPanel)node;
			return Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(dataPanel, PropertyNames.SearchPattern),

				GetColumnCollectionChangesTrigger(dataPanel),

				Trigger.CreateSubTreeTrigger(
					dataPanel.DataManager.Tables,
					typeof(DataColumn),
					DataColumn.PropertyNames.Name,
					DataColumn.PropertyNames.Properties,
					DataColumn.PropertyNames.Category
				)
			);
		}


		/// <summary>
		/// Recomputes on changes to the sub-result, the selected table, the cube hierarchy result,
		/// the relational structure result and preferred sorting at either the table or collection
		/// level.
		/// </summary>
		private static Trigger GetSearchResultTrigger(DocumentNode node)
		{
			var dataPanel = (DataPanel)node;
			var tablePreferredSortingChange = Trigger.CreateSubTreeTrigger(
				dataPanel.DataManager.Tables,
				typeof(DataTable),
				DataTable.PropertyNames.PreferredSorting);
			var tableCollectionPreferredChange = Trigger.CreatePropertyTrigger(
			   dataPanel.DataManager.Tables,
			   DataTableCollection.PropertyNames.PreferredSorting
		   );
			var panelInputChange = Trigger.CreatePropertyTrigger(dataPanel, PrivatePropertyNames.SearchPatternSubResult, PropertyNames.SelectedTable);
			var cubeStructureChange = Trigger.CreatePropertyTrigger(dataPanel.HierarchyStructure, CubeStructure.PropertyNames.HierarchyResult);
			var relationalStructureChange = Trigger.CreatePropertyTrigger(dataPanel.RelationalStructure, Application.RelationalStructure.PropertyNames.Result);

			return Trigger.CreateCompositeTrigger(panelInputChange, cubeStructureChange, relationalStructureChange, tableCollectionPreferredChange, tablePreferredSortingChange);
		}

		/// <summary>
		/// Called by both constructors; the sub-result is created before the final result, whose
		/// computer reads it.
		/// </summary>
		private void InitRuntimeProperties(out RuntimeProperty<ImmutableList<DataPanelColumn>> subResult,
										   out RuntimeProperty<ImmutableList<DataPanelColumn>> finalResult)
		{
			CreateRuntimeProperty(DataPanel.PrivatePropertyNames.SearchPatternSubResult, out subResult, SearchPatternSubResultTrigger,
								  SearchPatternSubResultComputer);
			CreateRuntimeProperty(DataPanel.PropertyNames.SearchResult, out finalResult, SearchResultTrigger, SearchResultComputer);
		}

		#endregion

		/// <summary>
		/// Keeps each id found as a visible column in any table, not only the selected one, and
		/// writes only when at least one id is missing. For example, [a, b, c] with b hidden
		/// becomes [a, c].
		/// </summary>
		private void UnselectColumns(DocumentNode node, PropertyName propertyName)
		{
			var newColumns = new List<Guid>();
			bool anyMissing = false;
			foreach (var columnId in selectedColumns.Value)
			{
				bool anyFound = false;
				foreach (var table in DataManager.Tables)
				{
					DataColumn? column;
					if (table.Columns.TryGetValue(columnId, out column) && column.Visible)
					{
						anyFound = true;
						newColumns.Add(columnId);
						break;
					}
				}
				if (!anyFound)
				{
					anyMissing = true;
				}
			}
			if (anyMissing)
			{
				SelectedColumns = newColumns;
			}
		}

		/// <summary>
		/// Tries in order the table of the first visual on the page that gives a selectable table,
		/// then the default table reference, then the first selectable table; returns null if none
		/// qualifies.
		/// </summary>
		private DataTable? GetTableForFirstVisualOrDefaultTable()
		{
			var page = Context.GetService<Page>();
			if (page != null)
			{
				foreach (var visual in page.Visuals)
				{
					var table = Visuals.VisualContent.GetDataTable(visual);
					if (CanSelectTable(table))
					{
						return table;
					}
				}
			}

			var tableRef = DataManager.Tables.DefaultTableReference;
			if (CanSelectTable(tableRef))
			{
				return tableRef;
			}

			return DataManager.Tables.FirstOrDefault(CanSelectTable);
		}

		private void UpdateTableSelection()
		{
			// When exactly one table is selectable it is chosen even in all-tables mode.
			if (VisibleTables().Count() == 1)
			{
				SetActiveTableWithoutUpdatingDataCanvas(VisibleTables().First());
				return;
			}

			// Otherwise all-tables mode is left as it is.
			if (IncludeAllTables)
			{
				return;
			}

			// First check for active table in canvas.
			if (CanSelectTable(DataManager.Canvas.ActiveTable))
			{
				SetActiveTableWithoutUpdatingDataCanvas(DataManager.Canvas.ActiveTable);
				return;
			}

			// If the selected table is still not visible, auto select table.
			if (!CanSelectTable(SelectedTable))
			{
				// Runs only when the current selection is null or no longer selectable; if no
				// candidate exists, the selection is left unchanged.
				var tableForFirstVisualOrDefaultTable = GetTableForFirstVisualOrDefaultTable();
				if (tableForFirstVisualOrDefaultTable != null)
				{
					SetActiveTableWithoutUpdatingDataCanvas(tableForFirstVisualOrDefaultTable);  
				}
			}
		}

	}

}
