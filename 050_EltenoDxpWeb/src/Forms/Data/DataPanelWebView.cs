/*
 * Serves the browser side of the data panel. It answers read requests with JSON describing the
 * table list, the relational-table list, the flat column list and the cube hierarchy list. It also
 * handles modify requests for selection, sorting, search, categorization, formatting, geocoding
 * and table or column edits. List contents live in an immutable DataPanelState snapshot:
 * BuildColumnListState or BuildHierarchyState rebuilds it, and SetState swaps it in under a lock,
 * raising a generation number each time. Responses carry that generation, and TryGetState drops
 * requests that echo an older one. Model triggers push update scripts to the client, which then
 * reads state and index windows back through GetState and GetVisibleItems.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using log4net;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Adapters.Hierarchy;
using Elteno.Dxp.Data.Access.Modeling.Olap;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Json;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.FormattingControl;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Web;
using Elteno.Dxp.Web.Forms.DragDrop;
using Elteno.Dxp.Web.Forms.Visuals;
using Elteno.Dxp.Web.Forms.Visuals.Filters;
using Elteno.Dxp.Application.Visuals.MapComponents;


namespace Elteno.Dxp.Web.Forms.Data
{
	/// <summary>
	/// Web view bound to one DataPanel model. It owns the filter overview, filter popout and
	/// extended data panel child views, plus optional dialog views for data type settings and
	/// column splitting.
	/// </summary>
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
	internal sealed class DataPanelWebView : NestingWebView<DataPanel>
	{
		/// <summary>
		/// Created in the constructor and released in Dispose through
		/// DisposeTracker.DisposeAndClear, which also clears the field.
		/// </summary>
		private DisposeTracker disposeTracker;
		private static readonly ILog Logger = LogManager.GetLogger(typeof(DataPanelWebView));
		/// <summary>
		/// Gives each list header label a Guid, so header expansion can be stored in the same
		/// Guid-keyed expanded-state dictionary as hierarchy columns. Every access locks on the
		/// dictionary itself.
		/// </summary>
		private readonly Dictionary<string, Guid> headerExpandedGuid = new Dictionary<string, Guid>();
		/// <summary>
		/// Serializes SetState, so the generation compare and the swap of dataPanelState happen as
		/// one step.
		/// </summary>
		private readonly object stateLock = new object();
		/// <summary>
		/// These five ids are fresh random Guids per instance, handed to the client by
		/// CreatePanelInitializationBundle. Incoming requests are matched against them through
		/// their "elementId" entry to learn which list or box they came from.
		/// </summary>
		private readonly string columnListBoxId;
		private readonly string dataTableDropdownId;
		private readonly string relationalTableListBoxId;
		private readonly string cubeListBoxId;
		private readonly string searchTextBoxId;
		/// <summary>
		/// Current list snapshot. It is volatile and replaced as a whole, never mutated. Readers
		/// copy the reference once and work on that copy, so a concurrent SetState cannot change
		/// the data under them.
		/// </summary>
		private volatile DataPanelState dataPanelState;
		/// <summary>
		/// Request id of the last "Select" call. UpdateDataPanelWebUi echoes it back in every
		/// update script.
		/// </summary>
		private int lastRequestId;
		/// <summary>
		/// True only while a search expression or table selection is being applied. Handlers that
		/// run inside that window see it true and may ask the client to reset list scrolling.
		/// Everywhere else it is false.
		/// </summary>
		private bool resetScroll;
		/// <summary>
		/// Holds the thread-safe model event handlers built by SetupPageEventHandlers. It is
		/// disposed and replaced each time those handlers are set up again.
		/// </summary>
		private ExternalEventManager pageEventManager;
		private ChangeDataTypeSettingsWebView changeDataTypeSettingsView;
		private readonly FilterOverviewWebView filterOverviewWebView;
		private readonly FilterPopoutWebView filterPopoutWebView;
		private SplitColumnWebView splitColumnView;
		private readonly ExtendedDataPanelWebView extendedDataPanelWebView;
		private readonly DataAccessClient dataAccessClient;
		private readonly GlobalDataAdapterRegistry adapterRegistry;
		/// <summary>
		/// Cached page-count state, so OnPagesChanged reacts only when the document goes from no
		/// pages to some pages or back.
		/// </summary>
		private bool documentHasPages;
		private readonly IDataUserActions dataUserActions;
		private readonly Elteno.Dxp.Framework.License.LicenseManager licenseManager;

		internal ExtendedDataPanelWebView ExtendedDataPanelWebView => extendedDataPanelWebView;

		/// <summary>
		/// Builds the child views, wires the filter overview to the saved preference, creates the
		/// element ids and an empty state, and registers model handlers. SetupPageEventHandlers
		/// runs last because it reads Model and Document and sends the first update scripts.
		/// </summary>
		public DataPanelWebView(DataPanel dataPanel, IDataUserActions dataUserActions,
		                        Elteno.Dxp.Framework.License.LicenseManager licenseManager)
			: base(dataPanel)
		{
			disposeTracker = DisposeTrackerLog<DataPanelWebView>.CreateDisposeTracker(default(DisposeTrackerLogOverhead));
			this.dataUserActions = dataUserActions;

			// The document is taken from the panel's context rather than a parameter, and is also
			// used for services, pages and data triggers below.
			Document document = dataPanel.Context.GetAncestor<Document>();
			filterOverviewWebView = AddChild(new FilterOverviewWebView(dataPanel));
			filterPopoutWebView = AddChild(new FilterPopoutWebView(document));

			PreferenceManager preferenceManager = document.Context.GetService<PreferenceManager>();
			DataPanelPreferences dataPanelPreferences = preferenceManager.GetPreference<DataPanelPreferences>();
			// The filter overview reads its expanded flag from the user's data panel preferences
			// and writes it back with an immediate Save. Toggling it therefore persists at once.
			filterOverviewWebView.Initialize(true, () => dataPanelPreferences.FilterOverviewExpanded,
				expanded =>
				{
					dataPanelPreferences.FilterOverviewExpanded = expanded;
					dataPanelPreferences.Save();
				},
				filterPopoutWebView.Id);

			// RequireService is used for these two, unlike GetService elsewhere; both are needed
			// by GetIconInitScript.
			dataAccessClient = this.RequireService<DataAccessClient>();
			adapterRegistry = this.RequireService<GlobalDataAdapterRegistry>();
			this.licenseManager = licenseManager;

			searchTextBoxId = Guid.NewGuid().ToString();
			relationalTableListBoxId = Guid.NewGuid().ToString();
			columnListBoxId = Guid.NewGuid().ToString();
			dataTableDropdownId = Guid.NewGuid().ToString();
			cubeListBoxId = Guid.NewGuid().ToString();

			// Starts with an empty snapshot. The first real column list is built when the client
			// calls "GetPanel" or when SetupPageEventHandlers requests a rebuild.
			dataPanelState = new DataPanelState();

			extendedDataPanelWebView = new ExtendedDataPanelWebView(dataPanel);
			AddChild(extendedDataPanelWebView);

			// Compared later in OnPagesChanged, so the initial value must match the document at
			// construction time.
			documentHasPages = document.Pages.Count > 0;
			AddEventHandler(OnPagesChanged, Trigger.CreatePropertyTrigger(document.Pages, DocumentNodeListBase<Page>.PropertyNames.Items));
			// Any item change in any table's column collection closes the data-type-settings and
			// split-column dialogs (see DataColumnCollectionChanged).
			AddEventHandler(DataColumnCollectionChanged,
				Trigger.CreateSubTreeTrigger(document.Data, typeof(DataColumnCollection), DataColumnCollection.PropertyNames.Items));

			SetupPageEventHandlers();
		}

		/// <summary>
		/// Looked up on every access, so it follows the model's current ancestor instead of a
		/// cached reference.
		/// </summary>
		private Document Document => Model.Context.GetAncestor<Document>();

		/// <summary>
		/// Requests a list rebuild only when the page count crosses zero. Going from 0 to 1 page
		/// refreshes the lists, so GetVisibleItems reports showFilterButtons true; going from 1 to
		/// 2 does nothing.
		/// </summary>
		private void OnPagesChanged()
		{
			bool oldDocumentHasPages = documentHasPages;
			documentHasPages = Document.Pages.Count > 0;
			if (oldDocumentHasPages != documentHasPages)
			{
				InitiateUpdateAllListboxes(true, false);
			}
		}

		/// <summary>
		/// Hands the extended data panel handles to the currently visible selected columns. It runs
		/// after every GetPanel read and whenever the selected columns or selected table change.
		/// </summary>
		private void RequestRecommendations(DataPanel model)
		{
			var visibleSelectedDataColumns = model.GetVisibleSelectedDataColumns().Select(col => new DocumentNodeHandle<DataColumn>(col)).ToList();
			extendedDataPanelWebView.SetColumns(visibleSelectedDataColumns);
		}

		[DoNotUseOutsideAssembly]
		internal string ColumnListBoxId_ExposedForUnitTests => columnListBoxId;

		[DoNotUseOutsideAssembly]
		internal string SearchTextBoxId_ExposedForUnitTests => searchTextBoxId;

		/// <summary>
		/// Builds the sort submenu with one checked entry matching the selected table's sort mode
		/// and order. Ascending and Descending both map to Alphabetical and differ only in
		/// SortOrder. The Structure entry exists only when a single table is shown and the panel
		/// has a cube hierarchy structure.
		/// </summary>
		public static List<JsonBundle> GetSortMenuItems(DataPanel dataPanel)
		{
			ImmutablePair<DataTableSortMode, SortOrder> currentSorting = dataPanel.GetSorting(dataPanel.SelectedTableId);

			List<JsonBundle> menuItems = new List<JsonBundle>
			{
				GetSortMenuItem(DataPanelWebView.CommandId.CategorizedColumns, WebControlResources.DataPanel_ContextMenu_Categorized,
					isChecked: currentSorting.First == DataTableSortMode.Categorized),
				GetSortMenuItem(DataPanelWebView.CommandId.SortNone, WebControlResources.DataPanel_ContextMenu_None,
					isChecked: currentSorting.First == DataTableSortMode.None),
				GetSortMenuItem(DataPanelWebView.CommandId.SortAscending, WebControlResources.DataPanel_ContextMenu_Ascending,
					isChecked: currentSorting.First == DataTableSortMode.Alphabetical && currentSorting.Second == SortOrder.Ascending),
				GetSortMenuItem(DataPanelWebView.CommandId.SortDescending, WebControlResources.DataPanel_ContextMenu_Descending,
					isChecked: currentSorting.First == DataTableSortMode.Alphabetical && currentSorting.Second == SortOrder.Descending),
			};

			// Structure sorting needs a hierarchy structure and a single selected table, so the
			// item is left out in "all tables" mode.
			if (!dataPanel.IncludeAllTables && dataPanel.HierarchyStructure.HierarchyStructure != null)
			{
				menuItems.Add(GetSortMenuItem(DataPanelWebView.CommandId.SortStructure,
					WebControlResources.DataPanel_ContextMenu_Structure, isChecked: currentSorting.First == DataTableSortMode.Structure));
			}
			return menuItems;
		}

		/// <summary>
		/// Tells whether applying a sort command would change the selected table's sorting. For
		/// example, current (Alphabetical, Descending) with SortAscending gives true, and current
		/// (None, anything) with SortNone gives false. Categorized counts as unchanged only when
		/// its order is Ascending, because Sort always stores Ascending with it. Any other string
		/// throws InvalidEnumArgumentException.
		/// </summary>
		public static bool NeedsToChangeSort(DataPanel dataPanel, string sortDirection)
		{
			ImmutablePair<DataTableSortMode, SortOrder> currentSort = dataPanel.GetSorting(dataPanel.SelectedTableId);

			bool sortDirectionChanged;
			switch (sortDirection)
			{
				case CommandId.SortNone:
					sortDirectionChanged = currentSort.First != DataTableSortMode.None;
					break;
				case CommandId.SortAscending:
					sortDirectionChanged = currentSort.First != DataTableSortMode.Alphabetical || currentSort.Second != SortOrder.Ascending;
					break;
				case CommandId.SortDescending:
					sortDirectionChanged = currentSort.First != DataTableSortMode.Alphabetical || currentSort.Second != SortOrder.Descending;
					break;
				case CommandId.CategorizedColumns:
					sortDirectionChanged = currentSort.First != DataTableSortMode.Categorized || currentSort.Second != SortOrder.Ascending;
					break;
				case CommandId.SortStructure:
					sortDirectionChanged = currentSort.First != DataTableSortMode.Structure;
					break;
				default:
					throw new InvalidEnumArgumentException("unknown sortDirection: " + sortDirection);
			}
			return sortDirectionChanged;
		}

		/// <summary>
		/// Maps a sort command to a (mode, order) pair and stores it for the selected table. Every
		/// mode except alphabetical-descending stores Ascending. An unrecognized command falls
		/// through the switch, so the current pair is written back unchanged.
		/// </summary>
		public static void Sort(DataPanel dataPanel, string sortDirection)
		{
			Guid selectedTableId = dataPanel.SelectedTableId;
			ImmutablePair<DataTableSortMode, SortOrder> currentSort = dataPanel.GetSorting(selectedTableId);

			Tuple<DataTableSortMode, SortOrder> newTableSortMode = new Tuple<DataTableSortMode, SortOrder>(currentSort.First, currentSort.Second);

			switch (sortDirection)
			{
				case CommandId.SortNone:
					newTableSortMode = new Tuple<DataTableSortMode, SortOrder>(DataTableSortMode.None, SortOrder.Ascending);
					break;
				case CommandId.SortAscending:
					newTableSortMode = new Tuple<DataTableSortMode, SortOrder>(DataTableSortMode.Alphabetical, SortOrder.Ascending);
					break;
				case CommandId.SortDescending:
					newTableSortMode = new Tuple<DataTableSortMode, SortOrder>(DataTableSortMode.Alphabetical, SortOrder.Descending);
					break;
				case CommandId.CategorizedColumns:
					newTableSortMode = new Tuple<DataTableSortMode, SortOrder>(DataTableSortMode.Categorized, SortOrder.Ascending);
					break;
				case CommandId.SortStructure:
					newTableSortMode = new Tuple<DataTableSortMode, SortOrder>(DataTableSortMode.Structure, SortOrder.Ascending);
					break;
			}
			dataPanel.SetSorting(selectedTableId, newTableSortMode);
		}

		/// <summary>
		/// True as soon as one column's table is an external cube; an empty sequence gives false.
		/// </summary>
		public static bool ContainsExternalCubeColumns(IEnumerable<DataColumn> columns)
		{
			return columns.Any(column => IsExternalCube(column.Context.GetAncestor<DataTable>()));
		}

		/// <summary>
		/// Parses the category name case-sensitively; a missing or unknown name becomes
		/// default(ColumnCategory). The change is logged before it is applied. Unlike the
		/// drag-and-drop path, the category is not checked against IsValidCategoryForColumn.
		/// </summary>
		public static void SetCategory(DataColumn dataColumn, string value)
		{
			if (!Enum.TryParse(value, out ColumnCategory columnCategory))
			{
				columnCategory = default(ColumnCategory);
			}

			Logger.Info(Localization.FormatInvariant("User changed column (type {0}, name {1}) from category {2} to category {3} using right click.",
				dataColumn.DataType.Name, dataColumn.Name, dataColumn.Category, columnCategory));
			dataColumn.Category = columnCategory;
		}

		/// <summary>
		/// A table counts as an external cube only when it exists, is external and has a cube
		/// structure; null gives false.
		/// </summary>
		public static bool IsExternalCube(DataTable table)
		{
			return table != null && table.IsExternal && CubeStructure.IsCube(table);
		}

		/// <summary>
		/// Unpivot needs at least two columns, all of them source columns, all from one
		/// non-external table. For example, two source columns of one imported table give true,
		/// while one column, a calculated column, or columns from two tables give false.
		/// </summary>
		public static bool IsUnpivotEnabled(IList<DataColumn> columns)
		{
			if (columns == null || columns.Count <= 1)
			{
				return false;
			}

			if (columns.Any(c => !c.Source.IsSourceColumn))
			{
				return false;
			}

			var selectedTables = columns.Select(c => c.Context.GetAncestor<DataTable>()).Distinct().ToList();

			if (selectedTables.Count != 1 || selectedTables.First().IsExternal)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Entry point for the "UnpivotColumns" command; requests whose columns cannot be resolved
		/// are ignored.
		/// </summary>
		public void UnpivotColumns(JsonBundle args)
		{
			IList<DataColumn> columns = GetColumnsFromBundle(Model, args);

			if (columns == null)
			{
				return;
			}

			UnpivotColumns(columns);
		}

		/// <summary>
		/// Unpivots the given columns of the first column's table. All other source columns become
		/// identity columns, and the chosen ones become value columns with localized category and
		/// value column names. The resulting type is computed from their original types. The
		/// transformation runs inside a transaction under a progress dialog, and the columns it
		/// adds become the panel's new selection. Cancelling the progress is swallowed, leaving the
		/// table as the transaction left it.
		/// </summary>
		public void UnpivotColumns(IList<DataColumn> columns)
		{
			DataTable table = columns[0].Context.GetAncestor<DataTable>();

			UnpivotTransformation transformation = new UnpivotTransformation { TypeId = DataTransformationTypeIdentifiers.UnpivotDataTransformation };
			transformation.IdentityColumns = table.Columns.Where(c => c.Source.IsSourceColumn && !columns.Contains(c))
				.Select(c => new DataColumnSignature(c)).ToList();
			transformation.ValueColumns = columns.Select(c => new DataColumnSignature(c)).ToList();
			transformation.CategoryName = WebControlResources.SimpleUnpivot_CategoryColumnName;
			transformation.ResultName = WebControlResources.SimpleUnpivot_ValueColumnName;
			IList<DataType> resultType;
			transformation.ResultType = UnpivotTransformation.GetResultingType(columns.Select(c => c.OriginalDataType), out resultType);

			ProgressService progressService = table.Context.GetService<ProgressService>();

			try
			{
				// The transaction is nested inside the progress operation, so the transformation
				// and the selection change are committed together.
				progressService.ExecuteWithProgress(WebControlResources.UnpivotProgressTitle,
					WebControlResources.UnpivotProgressDescription, () =>
					{
						table.Transactions.ExecuteTransaction(() =>
						{
							var changeResult = table.AddTransformation(transformation);

							Model.SelectedColumns = new ImmutableSet<Guid>(
								changeResult.AddedColumns.Select(n => table.Columns[n].Id));
						});
					});
			}
			catch (CanceledException)
			{
			}
		}

		/// <summary>
		/// Sends the client a script that runs the sort for the given view, but only if
		/// NeedsToChangeSort reports a change. Repeating the current sort therefore produces no
		/// script.
		/// </summary>
		public void TriggerSort(DataPanel dataPanel, string commandId, string viewId)
		{
			bool sortDirectionChanged = NeedsToChangeSort(dataPanel, commandId);

			if (!sortDirectionChanged)
			{
				return;
			}

			string script = Localization.FormatInvariant("Elteno.DataPanel.triggerSearch('{0}', '{1}');", commandId, viewId);
			ExecuteScript(script);
		}

		/// <summary>
		/// Produces tooltip text for whichever element sent the request, or null when there is
		/// none. The item index is read only for "ListItem" tooltips and is -1 otherwise.
		/// Column-list and cube-list tooltips also require the request's generation to match the
		/// current state, so a tooltip for a list that has since been rebuilt is not shown.
		/// </summary>
		public string CreateTooltipText(DataPanel snapshotModel, JsonBundle args, string yesText)
		{
			if (IsFromSearchTextBox(args))
			{
				return CreateSearchTextBoxTooltipText(args);
			}

			string t = args.GetString("type", null);
			bool isListItemTooltip = t == "ListItem";
			bool isCollapseTextTooltip = t == "CollapseText";

			int index = isListItemTooltip ? args.GetInt("itemIndex", 0) : -1;

			if (IsFromColumnList(args))
			{
				DataPanelState state;
				if (!TryGetState(args.GetInt("generation", 0), out state))
				{
					return null;
				}
				return CreateColumnTooltipText(state, snapshotModel.DataManager.Tables, isListItemTooltip, index, yesText);
			}
			if (IsFromRelationalTableList(args))
			{
				return CreateRelationalTableTooltipText(snapshotModel.RelationalStructure, isListItemTooltip, index,
					isCollapseTextTooltip);
			}
			if (IsFromCubeListBox(args))
			{
				DataPanelState state;
				if (!TryGetState(args.GetInt("generation", 0), out state))
				{
					return null;
				}
				// Without a selected table there is no hierarchy state to look up, so no cube
				// tooltip is built.
				if (snapshotModel.SelectedTable == null)
				{
					Logger.Warn("No table was found in table collection. Therefore no tooltip");
					return null;
				}
				var tableId = snapshotModel.SelectedTable.DocumentNodeId;
				return CreateCubeItemToolTip(state.HierarchyStates[tableId], index, isListItemTooltip);
			}
			return null;
		}

		/// <summary>
		/// Resolves the columns a list request refers to, or returns null when the request's
		/// generation is stale.
		/// </summary>
		public IList<DataColumn> GetDataColumns(int generation, DataPanel dataPanel, JsonBundle args)
		{
			DataPanelState state;
			if (!TryGetState(generation, out state))
			{
				return null;
			}

			return GetDataColumns(state, dataPanel, args);
		}

		/// <summary>
		/// Decides whether a right click may open a menu. Requests not from the cube list are
		/// always allowed. A cube-list item is allowed only if the request generation is current,
		/// the index is inside the visible items, the node's value parses as a Guid (meaning it
		/// stands for a column), and its parent exists and is not a hierarchy node.
		/// </summary>
		public bool AllowRightClick(DataPanel dataPanel, JsonBundle args)
		{
			if (!IsFromCubeListBox(args))
			{
				return true;
			}

			var generation = args.GetInt("generation", 0);

			DataPanelState state;
			if (!TryGetState(generation, out state))
			{
				return false;
			}

			int index = args.GetInt("itemIndex", 0);
			var tableId = dataPanel.SelectedTable.DocumentNodeId;

			if (index < 0 || index >= state.HierarchyStates[tableId].VisibleItems.Count)
			{
				return false;
			}

			HierarchyNode item = state.HierarchyStates[tableId].VisibleItems[index];

			Guid node;

			if (!Guid.TryParse(item.Value, out node))
			{
				return false;
			}

			if (item.Parent == null)
			{
				return false;
			}

			if (item.Parent.IsHierarchy)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Selects the table whose name matches exactly (case-sensitive). If none matches, the
		/// current selection is kept; if there is no selection, the first visible table is chosen,
		/// which may be null when no table is visible.
		/// </summary>
		public void SetDataTable(string tableName)
		{
			DataPanel panel = Model;
			DataTable candidateTable = Model.DataManager.Tables.FirstOrDefault(t => t.Name == tableName);
			if (candidateTable != null)
			{
				panel.SelectedTable = candidateTable;
			}
			else
			{
				if (panel.SelectedTable == null)
				{
					panel.SelectedTable = panel.VisibleTables().FirstOrDefault();
				}
			}
		}

		/// <summary>
		/// Passes the current generation, so the check in the overload normally succeeds.
		/// </summary>
		public IEnumerable<DataColumn> GetSelectedColumns()
		{
			return GetSelectedColumns(dataPanelState.VisibleColumnGeneration);
		}

		/// <summary>
		/// The generation only gates the call; the result always comes from the model's visible
		/// selected columns, not from the snapshot. A stale generation yields an empty array.
		/// </summary>
		public IEnumerable<DataColumn> GetSelectedColumns(int generation)
		{
			DataPanelState state;
			if (TryGetState(generation, out state))
			{
				return Model.GetVisibleSelectedDataColumns();
			}
			return Array.Empty<DataColumn>();
		}

		/// <summary>
		/// Public entry for reads against a given snapshot node, using a fresh ReadContext.
		/// </summary>
		public IReadResult InvokeRead(string method, string args, DataPanel snapshotNode)
		{
			return InvokeReadImpl(method, args, snapshotNode, new ReadContext());
		}

		/// <summary>
		/// Handles the client's read calls. "GetPanel" rebuilds the list state, builds the initial
		/// bundle and refreshes recommendations. "GetState" optionally rebuilds and returns the
		/// full state bundle. "GetVisibleItems" returns one index window of a list. "GetTooltip"
		/// always returns a bundle, with an empty string when there is no text.
		/// "GetAllowedCategoriesForDrop" lists the categories a drop may assign. Unknown methods
		/// return null.
		/// </summary>
		protected override IReadResult InvokeReadImpl(string method, string args, DataPanel dataPanel, ReadContext readContext)
		{
			switch (method)
			{
				case "GetPanel":
				{
					Logger.Debug("InvokeRead GetPanel");
					using (Timing.BeginBlock("DataPanel.GetPanel"))
					{
						RebuildColumnListState(dataPanel);

						JsonBundle panelInitializationBundle = CreatePanelInitializationBundle(dataPanel);
						RequestRecommendations(dataPanel);
						return panelInitializationBundle.AsReadResult();
					}
				}
				case "GetState":
				{
					Elteno.Dxp.Internal.Diagnostics.TraceLogger.Trace(Logger, "InvokeRead GetState");
					using (Timing.BeginBlock("DataPanel.GetState"))
					{
						JsonBundle bundle = JsonBundle.Deserialize(args);
						if (bundle.GetBool("rebuildColumnState", false))
						{
							RebuildColumnListState(dataPanel);
						}

						// The volatile field is read once, so the bundle describes one consistent
						// snapshot even if a rebuild swaps the state meanwhile.
						var state = dataPanelState;
						return CreateBundle(dataPanel, Size, state, filterOverviewWebView.Id, filterPopoutWebView.Id).AsReadResult();
					}
				}
				case "GetVisibleItems":
				{
					Logger.Debug(Localization.FormatInvariant("InvokeRead GetVisibleItems. args = {0}", args));
					using (Timing.BeginBlock("DataPanel.GetVisibleItems"))
					{
						JsonBundle bundle = JsonBundle.Deserialize(args);
						// GetVisibleItems returns null for stale or missing state; the
						// null-conditional turns that into a null read result.
						return GetVisibleItems(dataPanel, bundle)?.AsReadResult();
					}
				}
				case "GetTooltip":
				{
					JsonBundle bundle = JsonBundle.Deserialize(args);
					return new JsonBundle().Add("tooltip", CreateTooltipText(dataPanel, bundle, WebControlResources.Yes) ?? string.Empty).AsReadResult();
				}
				// Starts from every category and removes any category that at least one dragged
				// column cannot take. If all dragged columns currently share a single category,
				// that category is removed too, since dropping there would change nothing. For
				// example, two columns both in category A, where one cannot take B, leave every
				// category except A and B.
				case "GetAllowedCategoriesForDrop":
				{
					JsonBundle bundle = JsonBundle.Deserialize(args).GetBundle("data");
					IList<DataColumn> dataColumns = DropTargetArea.GetDataColumns(dataPanel, bundle);
					Set<ColumnCategory> allowedCategories = new Set<ColumnCategory>(ColumnCategories.GetCategories());

					foreach (DataColumn dataColumn in dataColumns)
					{
						foreach (ColumnCategory category in ColumnCategories.GetCategories())
						{
							if (!dataColumn.IsValidCategoryForColumn(category))
							{
								if (allowedCategories.Contains(category))
								{
									allowedCategories.Remove(category);
								}
							}
						}
					}

					ColumnCategory[] selectedCategories = new Set<ColumnCategory>(dataColumns.Select(ColumnCategories.GetCategory)).ToArray();
					if (selectedCategories.Length == 1)
					{
						ColumnCategory category = selectedCategories.First();
						if (allowedCategories.Contains(category))
						{
							allowedCategories.Remove(category);
						}
					}

					return new JsonBundle
					{
						{"allowedCategories", allowedCategories.Select(c => c.ToString()).ToArray()}
					}.AsReadResult();
				}
			}
			return null;
		}

		/// <summary>
		/// Each of these five checks compares the request's "elementId" with one of this view's
		/// random ids; a missing elementId matches none of them.
		/// </summary>
		public bool IsFromColumnList(JsonBundle args)
		{
			return args.GetString("elementId", null) == columnListBoxId;
		}

		public bool IsFromDataTableDropDown(JsonBundle args)
		{
			return args.GetString("elementId", null) == dataTableDropdownId;
		}

		public bool IsFromCubeListBox(JsonBundle args)
		{
			return args.GetString("elementId", null) == cubeListBoxId;
		}

		public bool IsFromRelationalTableList(JsonBundle args)
		{
			return args.GetString("elementId", null) == relationalTableListBoxId;
		}

		public bool IsFromSearchTextBox(JsonBundle args)
		{
			return args.GetString("elementId", null) == searchTextBoxId;
		}

		/// <summary>
		/// Resolves the targeted columns and passes only the deletable ones to the user-actions
		/// service. If none are deletable, an empty array is passed on.
		/// </summary>
		public void DeleteColumns(JsonBundle args)
		{
			IList<DataColumn> columns = GetColumnsFromBundle(Model, args);
			if (columns == null || columns.Count == 0)
			{
				return;
			}

			DataColumn[] deletableColumns = columns.Where(c => c.IsDeletable).ToArray();
			dataUserActions.DeleteColumns(deletableColumns);
		}

		public void ShowInformationFlow(ColumnOrigin origin)
		{
			dataUserActions.ShowInformationFlow(origin);
		}

		/// <summary>
		/// General context-menu item builder, used for sort entries and also for the column menu.
		/// Items default to enabled and checked, so callers pass isChecked false for plain
		/// commands. A "children" entry is added only when a submenu list is given.
		/// </summary>
		internal static JsonBundle GetSortMenuItem(string commandId, string text, bool enabled = true, bool isChecked = true, List<JsonBundle> children = null)
		{
			JsonBundle item = new JsonBundle
			{
				["commandId"] = commandId,
				["text"] = text,
				["checked"] = isChecked,
				["enabled"] = enabled
			};
			if (children != null)
			{
				item["children"] = children;
			}
			return item;
		}

		[DoNotUseOutsideAssembly]
		internal static JsonBundle GetMenuSeparatorItem()
		{
			return new JsonBundle
			{
				["separator"] = true,
			};
		}

		/// <summary>
		/// Builds a script that registers each data adapter's 32x32 SVG icon under an image path
		/// made from its type id. When server-side data access is used, the server's global
		/// adapters are appended. Entries without an SVG string are dropped, and Distinct removes
		/// identical (TypeId, SvgIcon) pairs. Two entries with the same type id but different icons
		/// would make ToDictionary throw ArgumentException.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal string GetIconInitScript()
		{
			var icons = adapterRegistry.DataAdapterFactories.Select(a => new
			{
				TypeId = a.TypeId.Name,
				SvgIcon = a.AdapterFactoryResources.SvgIcons.Icon32x32 as string
			});
			if (dataAccessClient.UseServerSide)
			{
				icons = icons.Concat(dataAccessClient.GlobalAdapters.Select(a => new
				{
					TypeId = a.TypeId,
					SvgIcon = a.Resources.SvgIcons.Icon32x32 as string
				}));
			}
			var dictionary = icons.Where(a => a.SvgIcon != null).Distinct().ToDictionary(
					a => "Images/Data/EditTable/" + a.TypeId + "32x32.svg",
					a => a.SvgIcon
				);
			return Localization.FormatInvariant("Elteno.Data.Icons.init({0});", JsonSerializer.Serialize(dictionary));
		}

		/// <summary>
		/// Releases the dispose tracker, the page event handlers and the data-type settings view
		/// before the base class disposes child views.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				DisposeTracker.DisposeAndClear(ref disposeTracker);
				DisposePageEventManager();
				if (changeDataTypeSettingsView != null)
				{
					changeDataTypeSettingsView.Dispose();
					changeDataTypeSettingsView = null;
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The panel never scrolls as a whole; the client's list boxes do their own scrolling.
		/// </summary>
		protected override void CreateCssCore(IDictionary<string, string> css, DataPanel snapshotNode)
		{
			base.CreateCssCore(css, snapshotNode);
			css["overflow"] = "hidden";
		}

		/// <summary>
		/// Icons are registered before the panel is initialized, so they are known when the panel
		/// first draws. The extended panel's id lets the client connect the two views.
		/// </summary>
		protected override void GetInitializationScriptCore(StringBuilder scriptBuilder, DataPanel snapshotNode)
		{
			scriptBuilder.Append(GetIconInitScript());
			scriptBuilder.AppendFormat("Elteno.Application.initializeDataPanel('{0}', '{1}');", Id, extendedDataPanelWebView.Id);
		}

		/// <summary>
		/// Refreshes the search box first, then asks the client to redraw the lists without
		/// rebuilding state or resetting scroll and anchor.
		/// </summary>
		protected override void OnUpdateRequired(bool isStreaming)
		{
			UpdateSearchFieldUi();

			InitiateUpdateAllListboxes(false, false);
		}

		/// <summary>
		/// With syncTablePlot, the data overview's table plot is synced inside an invisible
		/// transaction, so it adds no undo entry, and its hierarchy views are refreshed. In every
		/// case the extended panel is given the current selected columns.
		/// </summary>
		private void UpdateExtendedDataPanel(bool syncTablePlot)
		{
			if (syncTablePlot)
			{
				Model.Transactions.ExecuteInvisibleTransaction(() =>
					Model.DataOverview.SyncTablePlot());

				Model.DataOverview.UpdateHierarchyViews();
			}

			extendedDataPanelWebView.UpdateUI(new List<DataColumn>(GetSelectedColumns()));
		}

		/// <summary>
		/// Dispatches the client's modify calls. Formatter method names registered in
		/// DataOverviewUtils are checked first, then keyboard handling, then the named commands.
		/// Unhandled names are logged and passed to the base class. Commands that cannot resolve
		/// their table or column return without doing anything.
		/// </summary>
		protected override void InvokeModifyImpl(string method, string args)
		{
			JsonBundle objArgs = JsonBundle.Deserialize(args);
			if (DataOverviewUtils.FormatterSettingsCreators.ContainsKey(method))
			{
				ColumnFormatting(method, objArgs);
				return;
			}
			if (HandleKeyDown(method, args))
			{
				return;
			}
			switch (method)
			{
				// Only one split-column view exists at a time; an open one is removed and disposed
				// before a new one is shown.
				case "SplitColumn":
				{
					DataColumn column;
					if (!DataOverviewUtils.TryGetColumn(this.GetService<DataManager>(), objArgs, out column))
					{
						return;
					}
					if (splitColumnView != null)
					{
						RemoveAndDisposeChild(splitColumnView);
					}
					splitColumnView = AddChild(new SplitColumnWebView(column));
					splitColumnView.Show();
					break;
				}
				// Table and column are looked up by id. The replacement runs under a progress
				// dialog, and cancelling it is swallowed.
				case "ReplaceNullValues":
				{
					if (objArgs.TryGetGuid("tableId", out Guid tableId) && objArgs.TryGetGuid("columnId", out Guid columnId))
					{
						DataManager dataManager = this.GetService<DataManager>();
						DataTable dataTable;
						if (!dataManager.Tables.TryGetValue(tableId, out dataTable))
						{
							return;
						}
						DataColumn dataColumn;
						if (dataTable.Columns.TryGetValue(columnId, out dataColumn))
						{
							try
							{
								ProgressService progressService = dataTable.Context.GetService<ProgressService>();
								progressService.ExecuteWithProgress(
									WebControlResources.ReplaceNullValues_ProgressTitle,
									WebControlResources.ReplaceNullValues_ProgressDescription,
									() => { DataOverviewUtils.ReplaceNullValues(dataColumn, objArgs); });
							}
							catch (CanceledException)
							{
							}
						}
					}
					break;
				}
				// The data type is parsed from its name; an unknown name gives DataType.Undefined
				// and the change is skipped.
				case "ChangeDataType":
					if (objArgs.TryGetGuid("tableId", out Guid tableId2) && objArgs.TryGetGuid("columnId", out Guid columnId2))
					{
						DataManager dataManager = this.GetService<DataManager>();
						DataTable dataTable;
						if (!dataManager.Tables.TryGetValue(tableId2, out dataTable))
						{
							return;
						}
						DataColumn dataColumn;
						if (dataTable.Columns.TryGetValue(columnId2, out dataColumn))
						{
							var dataTypeString = objArgs.GetString("dataType", null);
							DataType dataType = DataType.GetDataType(dataTypeString);
							if (dataType != DataType.Undefined)
							{
								try
								{
									ProgressService progressService = dataTable.Context.GetService<ProgressService>();
									progressService.ExecuteWithProgress(
										WebControlResources.ChangeDataType_ProgressTitle,
										WebControlResources.ChangeDataType_ProgressDescription,
										() => { dataColumn.ChangeDataType(dataType); });
								}
								catch (CanceledException)
								{
								}
							}
						}
					}
					break;
				// Replaces any open data-type settings view with a new one. Its script updates are
				// forwarded to the client through Update. It is registered before its init script
				// is sent, so the client's first calls can reach it.
				case "ChangeDataTypeSettings":
					DataColumn col;
					if (!DataOverviewUtils.TryGetColumn(this.GetService<DataManager>(), objArgs, out col))
					{
						return;
					}
					if (changeDataTypeSettingsView != null)
					{
						changeDataTypeSettingsView.Dispose();
					}
					changeDataTypeSettingsView = new ChangeDataTypeSettingsWebView(col, true);
					changeDataTypeSettingsView.Updated += (sender, arg) => Update(arg.Value);
					changeDataTypeSettingsView.Register();
					Update(changeDataTypeSettingsView.GetInitScript());
					break;
				// Showing the panel also syncs the table plot and refreshes the extended panel,
				// since its content may be out of date while hidden.
				case "ShowPanel":
					filterOverviewWebView.Show();
					UpdateExtendedDataPanel(true);
					ExtendedDataPanelWebView.OnDataPanelShown();
					break;
				case "HidePanel":
					filterOverviewWebView.Hide();
					ExtendedDataPanelWebView.OnDataPanelHidden();
					break;
				// Clearing the selection puts the data overview into whole-table mode before it is
				// refreshed.
				case "ShowDataOverviewTableMode":
					Model.SelectedColumns = new ImmutableSet<Guid>();
					UpdateExtendedDataPanel(true);
					break;
				case "ColumnSortOrderNatural":
				case "ColumnSortOrderStandard":
				case "ColumnSortOrderCustomSettings":
					ColumnSortOrder(method, objArgs);
					break;
				case "UnpivotColumns":
					UnpivotColumns(objArgs);
					break;
				// resetScroll is raised only around the search pattern change, so list updates
				// triggered by that change ask the client to reset scrolling.
				case "SearchExpression":
					Logger.Debug(Localization.FormatInvariant("InvokeModify SearchExpression. args = {0}", args));
					using (Timing.BeginBlock("DataPanel.SearchExpression"))
					{
						resetScroll = true;

						SetSearchPattern(objArgs);

						resetScroll = false;
					}
					break;
				// The request id is stored before the selection changes, so the update scripts
				// raised by the change carry it back to the client.
				case "Select":
					Logger.Debug(Localization.FormatInvariant("InvokeModify Select. args = {0}", args));
					lastRequestId = objArgs.GetInt("requestId", 0);
					using (Timing.BeginBlock("DataPanel.Select"))
					{
						UpdateSelection(Model, objArgs);
					}
					break;
				// Like SearchExpression, selecting a table sets resetScroll for the updates the
				// change raises.
				case "SelectTable":
					resetScroll = true;
					SelectTable(Model, objArgs.GetInt("tableIndex", 0), objArgs.GetString("tableName", null));
					resetScroll = false;
					break;
				case "ToggleListCollapse":
					Logger.Debug(Localization.FormatInvariant("InvokeModify ToggleListCollapse. args = {0}", args));
					using (Timing.BeginBlock("DataPanel.ToggleListCollapse"))
					{
						ToggleListCollapse(Model, objArgs);
					}
					break;
				// A negative item index (for example, from a click outside any item) is ignored.
				case "ToggleListItemCollapse":
					Logger.Debug(Localization.FormatInvariant("InvokeModify ToggleListItemCollapse. args = {0}", args));
					using (Timing.BeginBlock("DataPanel.ToggleListItemCollapse"))
					{
						if (objArgs.GetInt("itemIndex", 0) >= 0)
						{
							OnToggleListItemCollapse(Model, objArgs);
						}
					}
					break;
				// After a measure group is chosen or cleared, the lists are rebuilt and scrolling
				// and anchor are reset.
				case "SelectMeasureGroup":
					string measureGroupName = objArgs["measureGroupName"].ToString();
					string value = objArgs.GetString("value", null);
					int generation = objArgs.GetInt("generation", 0);
					SelectMeasureGroup(measureGroupName, value, generation);
					InitiateUpdateAllListboxes(true, true);
					break;
				// Assigns the drop category to every dragged column that accepts it; the others
				// are skipped silently. Parsing ignores case, and an unknown name becomes
				// default(ColumnCategory). All changes run in one transaction, so they form one
				// undo step.
				case "OnDrop":
					JsonBundle bundle = objArgs.GetBundle("data");
					IList<DataColumn> draggedColumns = DropTargetArea.GetDataColumns(Model, bundle);
					ColumnCategory categoryToSet;
					if (!Enum.TryParse(objArgs.GetString("category", null), true, out categoryToSet))
					{
						categoryToSet = default(ColumnCategory);
					}

					Model.Transactions.ExecuteTransaction(() =>
					{
						foreach (DataColumn draggedColumn in draggedColumns)
						{
							if (draggedColumn.IsValidCategoryForColumn(categoryToSet))
							{
								Logger.Info(Localization.FormatInvariant(
									"User changed column (type {0}, name {1}) from category {2} to category {3} using drag and drop.",
									draggedColumn.DataType.Name,
									draggedColumn.Name,
									draggedColumn.Category,
									categoryToSet));

								draggedColumn.Category = categoryToSet;
							}
						}
					});
					break;
				// All five sort command ids are also method names; Sort maps them to a sort mode
				// for the selected table.
				case CommandId.SortDescending:
				case CommandId.CategorizedColumns:
				case CommandId.SortAscending:
				case CommandId.SortStructure:
				case CommandId.SortNone:
					Sort(Model, method);
					break;
				// Applies one category to every targeted column in one transaction. A missing or
				// unknown category name becomes default(ColumnCategory); the "Reset to default"
				// item built in GetColumnsContextMenuItems carries no "category" entry.
				case CommandId.ColumnCategorization:
					string mv = objArgs.GetString("category", null);
					IList<DataColumn> dataColumns = GetDataColumns(objArgs) ?? new List<DataColumn>();
					ColumnCategory columnCategory;
					if (!Enum.TryParse(mv, out columnCategory))
					{
						columnCategory = default(ColumnCategory);
					}

					Model.Transactions.ExecuteTransaction(() =>
					{
						foreach (DataColumn dataColumn in dataColumns)
						{
							Logger.Info(Localization.FormatInvariant(
								"User changed column (type {0}, name {1}) from category {2} to category {3} using drop-down list in column view.",
								dataColumn.DataType.Name,
								dataColumn.Name,
								dataColumn.Category,
								columnCategory));

							dataColumn.Category = columnCategory;
						}
					});
					break;
				// Filters are created on the active page's filter panel, so nothing happens when
				// no page is active or no columns resolve.
				case CommandId.CreateFilters:
					if (Document.ActivePageReference != null)
					{
						IList<DataColumn> selectedColumns = GetColumnsFromBundle(Model, objArgs);

						if (selectedColumns != null && selectedColumns.Count > 0)
						{
							Document.ActivePageReference.FilterPanel.CreateFiltersWithProgress(selectedColumns);
						}
					}
					break;
				// Renames a table. If the new name differs from the old one other than by letter
				// case, it is made unique against the other tables first. For example, "Sales" to
				// "sales" is kept as typed, while a name already taken by another table is
				// replaced by the collection's unique variant.
				case "RenameTable":
				{
					var tableIdString = objArgs.GetString("tableId", null);
					var dataManager = Model.DataManager;

					if (!Guid.TryParse(tableIdString, out Guid tableId))
					{
						break;
					}

					if (!dataManager.Tables.TryGetValue(tableId, out DataTable table))
					{
						break;
					}

					var newTableName = objArgs.GetString("newName", null);
					if (!newTableName.Equals(table.Name, StringComparison.OrdinalIgnoreCase))
					{
						newTableName = dataManager.Tables.CreateUniqueName(newTableName);
					}

					table.Name = newTableName;
					break;
				}

				// Deleting is refused while the document has one table or fewer, so the panel
				// always keeps at least one table.
				case "DeleteTable":
				{
					var tableIdString = objArgs.GetString("tableId", null);
					var dataManager = Model.DataManager;

					if (!Guid.TryParse(tableIdString, out Guid tableId) || dataManager.Tables.Count <= 1)
					{
						break;
					}

					if (!dataManager.Tables.TryGetValue(tableId, out DataTable table))
					{
						break;
					}

					dataManager.Tables.Remove(table);
					break;
				}

				case CommandId.DeleteColumns:
					DeleteColumns(objArgs);
					break;
				case CommandId.RenameColumn:
					RenameColumn(objArgs);
					break;
				case "RightClick":
					ShowContextMenu(args, objArgs, Model);
					break;
				// An empty string is stored as null, which removes the preference. The change is
				// logged together with the aggregation method that would now be suggested.
				case "SetPreferredAggregationMethod":
				{
					DataColumn column;
					if (!DataOverviewUtils.TryGetColumn(this.GetService<DataManager>(), objArgs, out column))
					{
						return;
					}
					string preferredAggregationMethod;
					if (!objArgs.TryGet("preferredAggregationMethod", out preferredAggregationMethod))
					{
						return;
					}
					if (string.IsNullOrEmpty(preferredAggregationMethod))
					{
						preferredAggregationMethod = null;
					}
					column.Properties.PreferredAggregationMethod = preferredAggregationMethod;
					string suggestedMethod = ColumnCategories.GetSuggestedAggregationMethod(column, string.Empty, null, true);

					AnalysisApplication.LogAction(AnalysisAction.SetPreferredAggregationMethod, true, column.Name, preferredAggregationMethod, suggestedMethod);
					break;
				}
				// A missing or null expression is ignored, but an empty string is stored as given.
				case "SetLabelExpression":
				{
					DataColumn column;
					if (!DataOverviewUtils.TryGetColumn(this.GetService<DataManager>(), objArgs, out column))
					{
						return;
					}
					string labelExpression;
					if (!objArgs.TryGet("labelExpression", out labelExpression) || labelExpression == null)
					{
						return;
					}
					column.DisplayValueSettings.Expression = labelExpression;
					break;
				}
				// Opens the formatting editor for the single resolved column, with no callback.
				case CommandId.ColumnFormatting:
				{
					DataColumn column;
					if (!TryGetColumn(objArgs, out column))
					{
						return;
					}

					dataUserActions.EditColumnFormattingSettings(column, null, null);
					break;
				}
				// These four geocoding commands each resolve one column and set the longitude,
				// latitude or geometry role, or clear all roles.
				case "SetLongitude":
				{
					DataColumn column;
					if (!TryGetColumn(objArgs, out column))
					{
						return;
					}

					new ColumnGeocodingSettings(column).ToggleLongitude(true);
					break;
				}
				case CommandId.ColumnSortOrder:
				{
					DataColumn column;
					if (!TryGetColumn(objArgs, out column))
					{
						return;
					}

					dataUserActions.SetSortOrder(column, null);
					break;
				}
				case "SetLatitude":
				{
					DataColumn column;
					if (!TryGetColumn(objArgs, out column))
					{
						return;
					}

					new ColumnGeocodingSettings(column).ToggleLatitude(true);
					break;
				}
				case "SetGeometry":
				{
					DataColumn column;
					if (!TryGetColumn(objArgs, out column))
					{
						return;
					}

					new ColumnGeocodingSettings(column).ToggleGeometry(true);
					break;
				}
				case "NoGeocoding":
				{
					DataColumn column;
					if (!TryGetColumn(objArgs, out column))
					{
						return;
					}

					new ColumnGeocodingSettings(column).ClearAll();
					break;
				}
				// Works as a toggle. If the column already has exactly this hierarchy,
				// representation and type, the setting is cleared; otherwise it is set. A missing
				// "data" bundle or any of its three fields aborts the command.
				case "SetGeocoding":
				{
					DataColumn column;
					if (!TryGetColumn(objArgs, out column))
					{
						return;
					}

					JsonBundle data;
					if (!objArgs.TryGet("data", out data))
					{
						return;
					}

					string headerName;
					if (!data.TryGet("hierarchyName", out headerName))
					{
						return;
					}

					string representation;
					if (!data.TryGet("representation", out representation))
					{
						return;
					}

					string type;
					if (!data.TryGet("type", out type))
					{
						return;
					}

					var settings = new ColumnGeocodingSettings(column);

					if (settings.AreEqual(headerName, representation, type))
					{
						settings.Clear();
					}
					else
					{
						settings.Set(headerName, representation, type, true);
					}

					break;
				}
				// Tries automatic geocoding classification for the one column and shows an
				// information notification naming the column if it fails.
				case "AutomatchGeocoding":
				{
					DataColumn column;
					if (!TryGetColumn(objArgs, out column))
					{
						return;
					}

					if (!Geocoder.TryClassifyColumnsForValues(new[] { column }))
					{
						this.GetService<NotificationService>().AddInformationNotification(
							Localization.Format(Elteno.Dxp.Application.Properties.Resources.GeocodingContextMenu_Geocode_Failed,
								column.Name));
					}

					break;
				}
				default:
					Logger.DebugFormat("InvokeModify (unhandled). args = {0}", args);
					base.InvokeModifyImpl(method, args);
					break;
			}
		}

		/// <summary>
		/// Shows a context menu by sending the client a script with the raw request JSON and the
		/// menu items. Column and cube lists get the column menu, but only for a "ListItem" request
		/// with a current generation that resolves to at least one column. The table drop-down gets
		/// a single "SortOrder" entry with the sort submenu. Other sources get no menu.
		/// </summary>
		private void ShowContextMenu(string args, JsonBundle objArgs, DataPanel dataPanel)
		{
			if (IsFromColumnList(objArgs) || IsFromCubeListBox(objArgs))
			{
				DataPanelState state;
				if (!TryGetState(objArgs.GetInt("generation", 0), out state))
				{
					return;
				}
				IList<DataColumn> dataColumns = objArgs.GetString("type", null) == "ListItem" ? GetDataColumns(state, dataPanel, objArgs) : null;
				if (dataColumns != null && dataColumns.Count > 0)
				{
					JsonBundle[] menuItems = GetColumnsContextMenuItems(dataColumns, dataPanel);
					string script = Localization.Format("Elteno.DataPanel.showContextMenu('{0}', {1}, {2});", Id, args, JsonSerializer.Serialize(menuItems));
					ExecuteScript(script);
				}
			}
			else if (IsFromDataTableDropDown(objArgs))
			{
				List<JsonBundle> menuItems = new List<JsonBundle> { GetSortMenuItem("SortOrder", WebControlResources.DataOverview_SortDataPanelTooltip,
					isChecked: false, children: GetModeSelectorState(dataPanel)) };
				string script = Localization.Format("Elteno.DataPanel.showContextMenu('{0}', {1}, {2});", Id, args, JsonSerializer.Serialize(menuItems));
				ExecuteScript(script);
			}
		}

		/// <summary>
		/// A size change only needs the lists redrawn for the new window, not rebuilt.
		/// </summary>
		protected override void OnResize()
		{
			base.OnResize();
			InitiateUpdateAllListboxes(false, false);
		}

		/// <summary>
		/// Writes at most ten items, one per line, then "..." if more follow. With twelve items,
		/// ten lines are written plus "..."; with exactly ten, no ellipsis is added because the
		/// loop ends before an eleventh item is seen.
		/// </summary>
		private static void AppendMaximumTenItems(StringBuilder stringBuilder, IEnumerable<string> items)
		{
			int count = 0;
			foreach (string item in items)
			{
				if (count >= 10)
				{
					stringBuilder.Append("...");
					break;
				}

				stringBuilder.AppendLine(item);
				count++;
			}
		}

		/// <summary>
		/// Tooltip for a column-list item. A header shows its category description, or its display
		/// name when there is none. A column shows name, type and table, and a hierarchy column
		/// also lists its levels. An external column gets a line with yesText. A description is
		/// appended for hierarchy items and for plain columns, but not for a non-hierarchy item
		/// whose column is a hierarchy column. Returns null for non-item tooltips, out-of-range
		/// indexes, or a table or column that no longer exists.
		/// </summary>
		private static string CreateColumnTooltipText(DataPanelState state, DataTableCollection dataTableCollection, bool isListItemTooltip, int index, string yesText)
		{
			if (!isListItemTooltip)
			{
				return null;
			}

			if (index == -1 || index >= state.ColumnListState.ColumnCount)
			{
				return null;
			}

			ColumnListItem item = state.ColumnListState.GetColumn(index);

			string toolTip;
			string tableName = item.TableName;
			if (item.IsHeader)
			{
				string categoryDescription = null;
				if (item.Category.HasValue)
				{
					categoryDescription = ColumnCategories.GetDescriptionForCategory(item.Category.Value);
				}

				if (string.IsNullOrWhiteSpace(categoryDescription))
				{
					categoryDescription = item.DisplayName;
				}

				return categoryDescription;
			}

			// The table is looked up by the name stored in the snapshot; a table renamed or
			// removed since the snapshot gives null here and no tooltip.
			DataTable table = dataTableCollection[tableName];
			if (table == null)
			{
				return null;
			}

			DataColumn column = table.Columns[item.Id];
			if (column == null)
			{
				return null;
			}

			if (item.IsHierarchy)
			{
				if (item.LevelDisplayNames == null)
				{
					return null;
				}

				toolTip = Localization.Format(WebControlResources.DataPanelHierarchyColumnTooltipFormat,
					item.DisplayName, item.DataType, string.Join(", ", item.LevelDisplayNames), tableName);
			}
			else
			{
				toolTip = Localization.Format(WebControlResources.DataPanelColumnTooltipFormat,
					item.DisplayName, item.DataType, tableName);
			}

			if (item.IsExternal)
			{
				toolTip += "\n" + Localization.Format(WebControlResources.DataPanelColumnTooltipFormatExternal, yesText);
			}
			if (!string.IsNullOrWhiteSpace(item.Description))
			{
				if (item.IsHierarchy || !column.IsHierarchyColumn)
				{
					toolTip += Environment.NewLine + Localization.Format(WebControlResources.DataPanelColumnTooltipFormatDescription, item.Description);
				}
			}

			return toolTip;
		}

		/// <summary>
		/// Tooltip for a cube-list item. The root returns just its text. A fact item under a top
		/// node that has measure groups shows only its name. Any other item gets the measure-group,
		/// dimension, hierarchy and parent lines that apply, then its name.
		/// </summary>
		private static string CreateCubeItemToolTip(HierarchyState state, int index, bool isListItemTooltip)
		{
			if (!isListItemTooltip)
			{
				return null;
			}

			StringBuilder tooltipBuilder = new StringBuilder();

			HierarchyNode item = state.VisibleItems[index];

			if (item.Parent == null)
			{
				return item.Text;
			}

			HierarchyNode topNode = TopNode(item);

			bool hasMeasures = topNode.Groups.Count > 0;
			if (item.IconId == CubeViewHierarchyLoader.Icon.Fact && hasMeasures)
			{
				return tooltipBuilder.Append(WebControlResources.DataPanelHierarchyToolTipName).Append(' ').Append(item.Text)
									.AppendLine().ToString();
			}

			//tooltip up to 4 lines with one non-empty line for each of these: measuredgroup / dimension / hierarchy / parent / name
			AppendToolTipMeasureGroups(item, tooltipBuilder);
			AppendToolTipDimension(topNode, tooltipBuilder);
			AppendToolTipHierarchy(item, tooltipBuilder);
			AppendToolTipParent(item, tooltipBuilder);
			tooltipBuilder.Append(WebControlResources.DataPanelHierarchyToolTipName).Append(' ').Append(item.Text)
			              .AppendLine();
			return tooltipBuilder.ToString();
		}

		/// <summary>
		/// Adds the folder a measure sits in. A fact item directly under a folder names that
		/// folder. A calculated item names its grandparent, but only when both its parent and
		/// grandparent are folders.
		/// </summary>
		private static void AppendToolTipParent(HierarchyNode item, StringBuilder tooltipBuilder)
		{
			if (item.Parent.IconId == CubeViewHierarchyLoader.Icon.Folder)
			{
				if (item.IconId == CubeViewHierarchyLoader.Icon.Fact)
				{
					tooltipBuilder.Append(WebControlResources.DataPanelHierarchyToolTipParent).Append(' ')
						.Append(item.Parent.Text).AppendLine();
					return;
				}

				if (item.IconId == CubeViewHierarchyLoader.Icon.Calculated)
				{
					if (item.Parent.Parent.IconId == CubeViewHierarchyLoader.Icon.Folder)
					{
						tooltipBuilder.Append(WebControlResources.DataPanelHierarchyToolTipParent).Append(' ')
							.Append(item.Parent.Parent.Text).AppendLine();
					}
				}
			}
		}

		/// <summary>
		/// Names the enclosing hierarchy when the item's direct parent is a hierarchy node.
		/// </summary>
		private static void AppendToolTipHierarchy(HierarchyNode item, StringBuilder tooltipBuilder)
		{
			if (item.Parent.IconId == CubeViewHierarchyLoader.Icon.Hierarchy)
			{
				tooltipBuilder.Append(WebControlResources.DataPanelHierarchyToolTipHierarchy).Append(' ')
					.Append(item.Parent.Text).AppendLine();
			}
		}
		/// <summary>
		/// Names the top node as a dimension only when IsDimension accepts it.
		/// </summary>
		private static void AppendToolTipDimension(HierarchyNode topNode, StringBuilder tooltipBuilder)
		{
			if (IsDimension(topNode))
			{
				tooltipBuilder.Append(WebControlResources.DataPanelHierarchyToolTipDimension).Append(' ')
					.Append(topNode.Text).AppendLine();
			}
		}

		/// <summary>
		/// A node counts as a plain dimension when its icon is Dimension and none of its direct
		/// children also has the Dimension icon; any other icon gives false.
		/// </summary>
		private static bool IsDimension(HierarchyNode item)
		{
			//non hierarchy dimensions               
			if (item.IconId == CubeViewHierarchyLoader.Icon.Dimension)
			{
				foreach (HierarchyNode child in item.Children)
				{
					if (child.IconId == CubeViewHierarchyLoader.Icon.Dimension)
					{
						return false;
					}
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Joins the item's measure groups with ", " and writes them after a singular or plural
		/// label. For example, groups ["A", "B"] give the plural label followed by "A, B". An item
		/// with no groups adds no line.
		/// </summary>
		private static void AppendToolTipMeasureGroups(HierarchyNode item, StringBuilder tooltipBuilder)
		{
			var sb = new StringBuilder();
			for (var i = 0; i < item.Groups.Count; ++i)
			{
				if (i > 0)
				{
					sb.Append(", ");
				}
				sb.Append(item.Groups[i]);
			}
			if (sb.Length > 0)
			{
				string resource = item.Groups.Count > 1 ? WebControlResources.DataPanelHierarchyToolTipMeasureGroups : WebControlResources.DataPanelHierarchyToolTipMeasureGroup;
				tooltipBuilder.Append(resource).Append(' ').Append(sb).AppendLine();
			}
		}

		/// <summary>
		/// Climbs until it reaches the node whose grandparent is null, which is a direct child of
		/// the root. For a chain R → D → H → L, TopNode(L) steps to H, then to D, whose parent R
		/// has no parent, so D is returned. The root itself is returned unchanged.
		/// </summary>
		private static HierarchyNode TopNode(HierarchyNode node)
		{
			return node.Parent?.Parent == null ? node : TopNode(node.Parent);

		}

		/// <summary>
		/// List item 0 is the "All" row, so item index i refers to TableHierarchy[i - 1]; index 0
		/// or past the end gives null. A hover on the collapsed list's summary text lists up to ten
		/// selected table names under a header that says whether all tables or a subset are
		/// selected.
		/// </summary>
		private static string CreateRelationalTableTooltipText(RelationalStructure relationalStructure, bool isListItemTooltip, int index, bool isCollapseTextTooltip)
		{
			if (isListItemTooltip)
			{
				int tableIndex = index - 1; // Adjust for 'All' option
				if (tableIndex < 0 || tableIndex >= relationalStructure.TableHierarchy.Count)
				{
					return null;
				}

				RelationalStructure.RelationalStructureNode tableNode = relationalStructure.TableHierarchy[tableIndex];
				return Localization.Format(WebControlResources.DataPanelRelationalTableTooltip,
					tableNode.DisplayName, tableNode.DataTableName, tableNode.NumColumns);
			}
			if (isCollapseTextTooltip && relationalStructure.CollapsedRelationalTableList)
			{
				StringBuilder toolTip = new StringBuilder();
				toolTip.AppendLine(relationalStructure.IncludeAllTables
					? WebControlResources.DataPanelCollapsedRelationalTablesAllSelectedTooltip
					: WebControlResources.DataPanelCollapsedRelationalTablesSelectionTooltip);

				AppendMaximumTenItems(toolTip, relationalStructure.GetSelectedRelationalTableNames());

				return toolTip.ToString();
			}
			return null;
		}

		/// <summary>
		/// Only the search box's clear button has a tooltip.
		/// </summary>
		private static string CreateSearchTextBoxTooltipText(JsonBundle args)
		{
			if (args.GetString("type", null) == "Clear")
			{
				return WebControlResources.DataPanel_ClearSearchButton_Tooltip;
			}
			return null;
		}

		/// <summary>
		/// Assembles the full state bundle the client uses to lay out the panel: search text, panel
		/// size, table list items and collapse text, filter view ids, cube list state, relational
		/// list state, column list count and generation, and data overview settings. The client
		/// must send ColumnListGeneration back with later list requests, or TryGetState rejects
		/// them.
		/// </summary>
		private static JsonBundle CreateBundle(DataPanel dataPanel, Size size, DataPanelState dataPanelState, Guid? filterOverviewId,
		Guid? filterPopoutId)
		{
			JsonBundle bundle = new JsonBundle();
			bundle["SearchExpression"] = dataPanel.SearchPattern;
			bundle["PanelWidth"] = size.Width;
			bundle["PanelHeight"] = size.Height;
			JsonBundle tableListBoxState = new JsonBundle();
			List<JsonBundle> items = GetVisibleTables(dataPanel);
			tableListBoxState["Items"] = items;

			var collapsedTableList = dataPanel.CollapsedTableList;
			tableListBoxState["Collapsed"] = collapsedTableList;
			if (collapsedTableList)
			{
				// A null or empty selected table name makes GetSelectionText report "all
				// selected".
				var collapseText = GetSelectionText(new List<string> { dataPanel.GetSelectedTableName() });
				tableListBoxState["CollapseText"] = collapseText;
			}

			bundle["TableListBoxState"] = tableListBoxState;

			bool showRelational = !dataPanel.RelationalStructure.IsEmpty;

			if (filterOverviewId.HasValue)
			{
				bundle["FilterId"] = filterOverviewId.Value;
			}

			if (filterPopoutId.HasValue)
			{
				bundle["FilterPopoutId"] = filterPopoutId.Value;
			}

			HierarchyState state = null;
			if (dataPanel.SelectedTable != null)
			{
				// TryGetValue leaves state null when no hierarchy state exists for the table,
				// which CreateHierarchyExpando turns into an item count of 0.
				dataPanelState.HierarchyStates.TryGetValue(dataPanel.SelectedTable.DocumentNodeId, out state);
			}

			JsonBundle cubeHierarchyListBoxState = CreateHierarchyExpando(dataPanel, state);
			bundle["CubeHierarchyListBoxState"] = cubeHierarchyListBoxState;

			JsonBundle relationalTableListBoxState = new JsonBundle();
			if (showRelational)
			{
				// The count includes the extra "All" row that GetVisibleRelationalTables puts at
				// index 0.
				relationalTableListBoxState["ItemCount"] = dataPanel.RelationalStructure.TableHierarchy.Count + 1; // Adjust for 'All'-item
				var relationalCollapsedTableList = dataPanel.RelationalStructure.CollapsedRelationalTableList;
				relationalTableListBoxState["Collapsed"] = relationalCollapsedTableList;
				if (relationalCollapsedTableList)
				{
					relationalTableListBoxState["CollapseText"] = GetSelectionText(dataPanel.RelationalStructure.GetSelectedRelationalTableNames().ToArray());
				}
			}
			relationalTableListBoxState["Visible"] = showRelational;
			bundle["RelationalTableListBoxState"] = relationalTableListBoxState;
			JsonBundle columnListBoxState = new JsonBundle { ["ItemCount"] = dataPanelState.ColumnListState.ColumnCount };
			bundle["ColumnListBoxState"] = columnListBoxState;
			bundle["ColumnListGeneration"] = dataPanelState.VisibleColumnGeneration;
			bundle["DataOverviewSettings"] = DataOverviewUtils.GetSettingsBundle(dataPanel.DataOverview, dataPanel.SelectedTable,
				dataPanel.GetVisibleSelectedDataColumns(), dataPanel.VisibleTables().Any(), null);
			return bundle;
		}

		/// <summary>
		/// The cube list is visible only when ShowCubeStructure allows it, and only then are its
		/// item count and measure-group choices added.
		/// </summary>
		private static JsonBundle CreateHierarchyExpando(DataPanel dataPanel, HierarchyState hierarchyState)
		{
			JsonBundle cubeHierarchyListBoxState = new JsonBundle();
			if (ShowCubeStructure(dataPanel))
			{
				int cubeHierarchyItemCount = hierarchyState?.VisibleItems.Count ?? 0;
				cubeHierarchyListBoxState["ItemCount"] = cubeHierarchyItemCount;
				List<JsonBundle> measureGroups = GetMeasureGroupsExpando(dataPanel, cubeHierarchyListBoxState);
				cubeHierarchyListBoxState.Add("MeasureGroups", measureGroups);
			}
			cubeHierarchyListBoxState["Visible"] = ShowCubeStructure(dataPanel);
			return cubeHierarchyListBoxState;
		}

		/// <summary>
		/// Lists measure groups with values of the form "tableId:i", numbered from 1 in structure
		/// order. When there are two or more, an "All" option with index 0 is inserted first. For
		/// example, groups X and Y give ["All" = t:0, X = t:1, Y = t:2]. The entry matching the
		/// stored selected group, compared ignoring case, is reported as SelectedMeasureGroup.
		/// </summary>
		private static List<JsonBundle> GetMeasureGroupsExpando(DataPanel dataPanel, JsonBundle cubeHierarchyListBoxState)
		{
			var measureGroupNames = dataPanel.HierarchyStructure.MeasureGroups;
			var tableId = dataPanel.HierarchyStructure.HierarchyStructure.Value;

			List<JsonBundle> measureGroups = new List<JsonBundle>();
			int i = 1;
			string selectedMeasureGroup = null;
			foreach (string measureGroup in measureGroupNames)
			{
				JsonBundle item = new JsonBundle { { "text", measureGroup }, };

				var fullItemId = CreateMeasureGroupItemId(tableId, i);
				item.Add("value", fullItemId);
				measureGroups.Add(item);

				if (dataPanel.HierarchyStructure.TryGetSelectedMeasureGroup(Guid.Parse(tableId), out selectedMeasureGroup) && measureGroup.Equals(selectedMeasureGroup, StringComparison.OrdinalIgnoreCase))
				{
					cubeHierarchyListBoxState.Add("SelectedMeasureGroup", fullItemId);
				}
				i++;
			}

			if (measureGroups.Count > 1)
			{
				JsonBundle item = new JsonBundle
				{
					{ "text", WebControlResources.DataPanelAllMeasureGroupsSelectedOption },
					{"value", CreateMeasureGroupItemId(tableId, 0)}
				};
				measureGroups.Insert(0, item);
			}
			return measureGroups;
		}

		/// <summary>
		/// The table id and index are joined with ':' so that ParseTableId and ParseIndex can split
		/// them apart again.
		/// </summary>
		private static string CreateMeasureGroupItemId(string tableId, int i)
		{
			return tableId + ":" + i;
		}

		/// <summary>
		/// Takes the text before the first ':'; Guid.Parse throws if it is not a Guid.
		/// </summary>
		private static Guid ParseTableId(string measureGroupItem)
		{
			return Guid.Parse(measureGroupItem.Split(':').First());
		}

		/// <summary>
		/// Takes the text after the last ':' and parses it as an invariant integer, so "…:2" gives
		/// 2 and "…:0" means "All".
		/// </summary>
		private static int ParseIndex(string measureGroupItem)
		{
			return int.Parse(measureGroupItem.Split(':').Last(), CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Cube structure is shown only when a hierarchy structure exists and the selected table is
		/// sorted in Structure mode.
		/// </summary>
		[SuppressMessage("ReSharper", "PossibleInvalidOperationException")]
		private static bool ShowCubeStructure(DataPanel dataPanel)
		{
			ImmutablePair<DataTableSortMode, SortOrder> currentSorting = dataPanel.GetSorting(dataPanel.SelectedTableId);
			return dataPanel.HierarchyStructure.HierarchyStructure != null && currentSorting.First == DataTableSortMode.Structure;
		}

		/// <summary>
		/// An empty list, or a null or empty first entry, reads as "all selected". One entry gives
		/// the single-selection text with that name, and more give the generic multi-selection
		/// text.
		/// </summary>
		private static object GetSelectionText(IList<string> selectedItems)
		{
			if (selectedItems.Count == 0 || string.IsNullOrEmpty(selectedItems[0]))
			{
				return WebControlResources.DataPanelCollapsedListAllSelected;
			}
			if (selectedItems.Count == 1)
			{
				return Localization.FormatInvariant(WebControlResources.DataPanelCollapsedListSingleSelection, selectedItems[0]);
			}
			return WebControlResources.DataPanelCollapsedListMultiSelection;
		}

		private static List<JsonBundle> GetModeSelectorState(DataPanel dataPanel)
		{
			return GetSortMenuItems(dataPanel);
		}

		/// <summary>
		/// Returns two parallel lists in the same order: escaped qualified names under "data" and
		/// plain names under "text".
		/// </summary>
		private static JsonBundle GetSelectedItemsData(IEnumerable<DataColumn> selectedColumns)
		{
			List<string> selectedColumnNamesList = new List<string>();
			List<string> selectedColumnQualifiedNamesList = new List<string>();
			foreach (DataColumn dataColumn in selectedColumns)
			{
				string columnQualifiedName = dataColumn.EscapedQualifiedName;
				selectedColumnNamesList.Add(dataColumn.Name);
				selectedColumnQualifiedNamesList.Add(columnQualifiedName);
			}
			return new JsonBundle { ["data"] = selectedColumnQualifiedNamesList, ["text"] = selectedColumnNamesList };
		}

		/// <summary>
		/// Builds relational list items for the window [topIndex, bottomIndex]. List index 0 is the
		/// "All" row and list index i maps to TableHierarchy[i - 1]. For example, with five tables
		/// and window 0..3 the result is All plus the first three tables. Indentation is capped at
		/// level 4. No table shows as selected while all tables are included.
		/// </summary>
		private static List<JsonBundle> GetVisibleRelationalTables(DataPanel dataPanel, int topIndex, int bottomIndex)
		{
			List<JsonBundle> relationalTables = new List<JsonBundle>();
			Logger.Debug("Get visible relational table items.");
			RelationalStructure relationalStructure = dataPanel.RelationalStructure;

			if (topIndex == 0)
			{
				JsonBundle bundle = new ListBoxItemDto
				{
					Text = WebControlResources.AllSelectedOptionText,
					IsSelected = relationalStructure.IncludeAllTables,
					IsHeader = false,
					Category = "relational",
					IsExpanded = null,
					Level = 0,
					IsSelectable = true,

				}.CreateBundle();
				bundle["ListType"] = ListType.Relational;
				relationalTables.Add(bundle);
				topIndex++; //adjust for the all selected option
			}

			IList<RelationalStructure.RelationalStructureNode> items = relationalStructure.TableHierarchy; ;
			int count = items.Count - 1;

			// The second condition stops at i = TableHierarchy.Count, so the last list index is
			// one past the last table index.
			for (int i = topIndex; i <= bottomIndex && ((i - 1) <= count); i++)
			{
				RelationalStructure.RelationalStructureNode node = items[i - 1];
				bool selected = !relationalStructure.IncludeAllTables && relationalStructure.SelectedRelationalTableIndexes.IndexSet[i - 1];

				int level = Math.Min(4, node.Indentation);
				string displayName = node.DisplayName;
				string category =  "relational";

				JsonBundle item = new ListBoxItemDto
				{
					Text = displayName,
					IsSelected = selected,
					IsHeader = false,
					Level = level,
					IsSelectable = true,
					QualifiedColumnName = null,
					FilterData = null,
					Category = category,
					IsHierarchy = false,
					IsExpanded = null,
				}.CreateBundle();
				item["ListType"] = ListType.Relational;
				relationalTables.Add(item);
			}

			return relationalTables;
		}

		/// <summary>
		/// Lists visible tables sorted by name. An "All" row is added first only when more than one
		/// table is visible. No table is marked selected while all tables are included.
		/// </summary>
		private static List<JsonBundle> GetVisibleTables(DataPanel dataPanel)
		{
			List<JsonBundle> tables = new List<JsonBundle>();

			List<DataTable> visibleTables = dataPanel.VisibleTables().OrderBy(t => t.Name).ToList();
			if (visibleTables.Count > 1)
			{
				tables.Add(new ListBoxItemDto
					{
						Text = WebControlResources.AllSelectedOptionText,
						IsSelected = dataPanel.IncludeAllTables
					}.CreateBundle());
			}

			foreach (DataTable visibleTable in visibleTables)
			{
				bool selected = !dataPanel.IncludeAllTables && visibleTable == dataPanel.SelectedTable;
				string displayName = visibleTable.Name;
				JsonBundle item = new ListBoxItemDto
				{
					Text = displayName,
					IsSelected = selected,
				}.CreateBundle();
				tables.Add(item);
			}

			return tables;
		}

		/// <summary>
		/// Applies a range click to the relational table selection. Item 0 is the "All" row, so
		/// indexes shift down by one and are clamped to the set's capacity. An end index of 0 means
		/// "All" and sets the selection to null. An empty result also becomes null. Returns whether
		/// the client's selection anchor should be reset. For example, replacing with items 2..4
		/// selects tables 1..3 and returns false; removing the only selected table returns true.
		/// </summary>
		private static bool UpdateSelection(JsonBundle args, int itemCount, ref IndexSet currentSelection)
		{
			string operation = args.GetString("operation", null);
			if (operation == "replace")
			{
				currentSelection = new IndexSet(itemCount, false);
			}

			int fromIndex = args.GetInt("from", 0);
			int toIndex = args.GetInt("to", 0);
			int i = Math.Min(toIndex, fromIndex);
			int endIndex = Math.Max(toIndex, fromIndex);

			// A range of more than one item counts as a change that affects the anchor.
			bool dirty = endIndex > i;

			if (toIndex == 0)
			{
				currentSelection = null;
				return dirty;
			}

			// A multi-item range that starts at the "All" row also needs an anchor reset.
			bool versionUpdated = fromIndex == 0 & dirty;

			i--;
			endIndex--; // Adjust for 'All' entry.
			i = Math.Max(0, i);
			// Capacity is the table count given to the caller's IndexSet, so clicks past the end
			// are clipped.
			endIndex = Math.Min(currentSelection.Capacity - 1, endIndex);

			for (; i <= endIndex; ++i)
			{
				int ii = i;
				if (operation == "remove")
				{
					currentSelection.RemoveIndex(ii);
				}
				else
				{
					currentSelection.AddIndex(ii);
				}
			}
			// Null stands for "all tables", so removing every table falls back to all of them.
			if (currentSelection.IsEmpty)
			{
				currentSelection = null;
				versionUpdated = true;
			}
			return versionUpdated;
		}

		/// <summary>
		/// A missing "expression" sets the pattern to null.
		/// </summary>
		private void SetSearchPattern(JsonBundle args)
		{
			string searchPattern = args.GetString("expression", null);
			Model.SearchPattern = searchPattern;
		}

		/// <summary>
		/// Leaf nodes get null, so the client draws no expander; nodes with children report whether
		/// their value is in the expanded set.
		/// </summary>
		[SuppressMessage("ReSharper", "PossibleInvalidOperationException")]
		private static bool? GetIsExpanded(HierarchyNode node, HierarchyState state)
		{
			bool? isExpanded = null;
			if (node.Children.Count > 0)
			{
				isExpanded = state.ExpandedNodes.Contains(node.Value);
			}
			return isExpanded;
		}

		/// <summary>
		/// Maps a cube node's icon to the client's item category. Folders show as opened or closed
		/// according to the expanded set. The listed icons without a category yield null, and any
		/// icon not handled here throws EnumNotImplementedException.
		/// </summary>
		private static string GetHierarchyCategory(HierarchyNode node, HierarchyState state)
		{
			string category = null;
			switch (node.IconId)
			{
				case CubeViewHierarchyLoader.Icon.Cube: category = "cube"; break;
				case CubeViewHierarchyLoader.Icon.Fact: category = "measure"; break;
				case CubeViewHierarchyLoader.Icon.Calculated: category = "measure"; break;
				case CubeViewHierarchyLoader.Icon.Dimension: category = "dimension"; break;
				case CubeViewHierarchyLoader.Icon.Hierarchy: category = "hierarchy"; break;
				case CubeViewHierarchyLoader.Icon.HierarchyMember1: category = "hierarchy_level_1"; break;
				case CubeViewHierarchyLoader.Icon.HierarchyMember2: category = "hierarchy_level_2"; break;
				case CubeViewHierarchyLoader.Icon.HierarchyMember3: category = "hierarchy_level_3"; break;
				case CubeViewHierarchyLoader.Icon.HierarchyMember4: category = "hierarchy_level_4"; break;
				case CubeViewHierarchyLoader.Icon.HierarchyMember5: category = "hierarchy_level_5"; break;
				case CubeViewHierarchyLoader.Icon.HierarchyMember6: category = "hierarchy_level_6"; break;
				case CubeViewHierarchyLoader.Icon.NamedSet: category = "set"; break;
				case CubeViewHierarchyLoader.Icon.Folder: category = state.ExpandedNodes.Contains(node.Value) ? "folder_opened" : "folder_closed"; break;
				case CubeViewHierarchyLoader.Icon.SearchResultFolder: category = state.ExpandedNodes.Contains(node.Value) ? "folder_opened" : "folder_closed"; break;
				case CubeViewHierarchyLoader.Icon.Kpi:
				case CubeViewHierarchyLoader.Icon.HierarchyMember:
				case CubeViewHierarchyLoader.Icon.Attribute:
				case CubeViewHierarchyLoader.Icon.Level:
				case CubeViewHierarchyLoader.Icon.LevelOpen:
				case CubeViewHierarchyLoader.Icon.Parameter:
				case CubeViewHierarchyLoader.Icon.RequiredParameter:
				case CubeViewHierarchyLoader.Icon.Unknown:
				case CubeViewHierarchyLoader.Icon.NoIcon:
					break;
				default: throw new EnumNotImplementedException<CubeViewHierarchyLoader.Icon>(node.IconId);
			}
			return category;
		}

		/// <summary>
		/// Only non-root nodes whose value parses to a non-empty Guid stand for selectable columns.
		/// </summary>
		private static bool IsSelectable(HierarchyNode node)
		{
			if (node.Parent == null)
			{
				return false;
			}

			if (Guid.TryParse(node.Value, out Guid result))
			{
				Guid invalidGuid = Guid.Empty;
				return !invalidGuid.Equals(result);
			}

			return false;
		}

		/// <summary>
		/// Maps a cube list index to its column id using the selected table's hierarchy state.
		/// Values that are not Guids give Guid.Empty, which SetNewSelection skips. The selected
		/// table is read when the function runs, not when it is created.
		/// </summary>
		private static Func<int, Guid> GetIdHierarchyFunction(DataPanel dataPanel, DataPanelState state)
		{
			return index =>
			{
				string valueString = state.HierarchyStates[dataPanel.SelectedTable.DocumentNodeId].VisibleItems[index].Value;

				if (Guid.TryParse(valueString, out Guid columnId))
				{
					return columnId;
				}

				return Guid.Empty;
			};
		}

		/// <summary>
		/// Maps a column list index straight to the id stored on that snapshot item.
		/// </summary>
		private static Func<int, Guid> GetIdColumnFunction(DataPanelState state)
		{
			return index => state.ColumnListState.GetColumn(index).Id;
		}

		/// <summary>
		/// Applies an inclusive index range to the panel's selected column ids, whichever direction
		/// it was dragged. "replace" starts from an empty set, "remove" removes, and anything else
		/// adds. Indexes are clamped to [0, columnCount - 1] and Guid.Empty ids are skipped. For
		/// example, replace from 5 to 2 selects the ids at 2, 3, 4 and 5. The model is written once
		/// at the end with a new immutable set.
		/// </summary>
		private static void SetNewSelection(DataPanel dataPanel, JsonBundle args, Func<int, Guid> getIdFunction, int columnCount)
		{
			Set<Guid> selection = new Set<Guid>(dataPanel.SelectedColumns);
			string operation = args.GetString("operation", null);
			if (operation == "replace")
			{
				selection.Clear();
			}

			int fromIndex = args.GetInt("from", 0);
			int toIndex = args.GetInt("to", 0);
			int i = Math.Min(toIndex, fromIndex);
			int endIndex = Math.Max(toIndex, fromIndex);

			i = Math.Max(0, i);
			endIndex = Math.Min(columnCount - 1, endIndex);
			while (i <= endIndex)
			{
				int ii = i;
				Guid columnId = getIdFunction(ii);
				if (columnId == Guid.Empty)
				{
					i++;
					continue;
				}

				if (operation == "remove")
				{
					selection.Remove(columnId);
				}
				else
				{
					selection.Add(columnId);
				}
				i++;
			}

			dataPanel.SelectedColumns = new ImmutableSet<Guid>(selection);
		}

		/// <summary>
		/// Describes a column's filter state for the list item, or returns null when the column is
		/// not visible. If the active page's filtering scheme already has a filter for the column,
		/// its ids and name are included. The item is enabled when such a filter exists or one
		/// could be created. Otherwise the tooltip gives the first matching reason: cube measure,
		/// named set or non-simple data type.
		/// </summary>
		private static FilterDataDto GetFilterData(DataPanel dataPanel, Guid columnId)
		{
			FilteringScheme filteringScheme = dataPanel.Context.GetAncestor<Document>().ActivePageReference?.FilterPanel.FilteringSchemeReference;
			FilterDataDto filterData = null;
			bool validFilter = false;

			if (dataPanel.TryGetVisibleDataColumn(columnId, out DataColumn dataColumn))
			{
				filterData = new FilterDataDto();

				Filter filter;
				if (filteringScheme != null && filteringScheme[dataColumn.Context.GetAncestor<DataTable>()].TryGetFilter(dataColumn, out filter))
				{
					validFilter = true;
					filterData.FilterId = filter.DocumentNodeId;
					filterData.NameWithoutLineBreaks = filter.NameWithoutLineBreaks;
					filterData.BaseId = filter.FilterBase.DocumentNodeId;
				}

				FilterCollection.FilterCreationInquiry inquiry = FilterCollection.CanCreateFilterForColumns(new DataColumn[] { dataColumn });
				bool filterable = validFilter || inquiry.ValidColumnCount > 0;

				filterData.ColumnId = columnId;
				filterData.IsEnabled = filterable;
				if (!filterable)
				{
					//Build using a string builder
					StringBuilder tooltip = new StringBuilder();
					if (inquiry.Measure)
					{
						tooltip.AppendLine(WebControlResources.FilterCreationIssue_CubeMeasures);
					}
					else if (inquiry.NamedSet)
					{
						tooltip.AppendLine(WebControlResources.FilterCreationIssue_CubeNamedSets);
					}
					else if (inquiry.NotSimpleType)
					{
						tooltip.AppendLine(WebControlResources.FilterCreationIssue_NonSimpleDataTypes);
					}

					filterData.Tooltip = tooltip.ToString();
				}
			}
			return filterData;
		}

		/// <summary>
		/// A node whose value is a visible column's non-empty Guid gets that column's escaped
		/// qualified name. A node directly under a hierarchy uses its raw value instead. Anything
		/// else gets null.
		/// </summary>
		private static string GetQualifiedColumnName(DataPanel dataPanel, HierarchyNode node)
		{
			if (Guid.TryParse(node.Value, out Guid columnId))
			{
				Guid invalidGuid = Guid.Empty;
				if (!invalidGuid.Equals(columnId) && dataPanel.TryGetVisibleDataColumn(columnId, out DataColumn dataColumn))
				{
					return dataColumn.EscapedQualifiedName;
				}
			}

			if (node.Parent != null && node.Parent.IsHierarchy && !string.IsNullOrEmpty(node.Value))
			{
				return node.Value;
			}
			return null;
		}

		/// <summary>
		/// Collects the values of all nodes marked always-expanded; these are the expansion
		/// defaults for a table seen for the first time.
		/// </summary>
		private static ImmutableSet<string> GetInitiallyExpandedNodes(HierarchyNode node)
		{
			Set<string> expandedNodesByDefault = new Set<string>();
			HierarchyNodeTraverser.Traverse(node, n =>
			{
				if (n.IsAlwaysExpanded)
				{
					expandedNodesByDefault.Add(n.Value);
				}
			});
			return new ImmutableSet<string>(expandedNodesByDefault);
		}

		/// <summary>
		/// Collects every node value in the tree, so a search result is shown fully expanded.
		/// </summary>
		private static ImmutableSet<string> GetAllNodes(HierarchyNode node)
		{
			Set<string> allNodeValues = new Set<string>();
			HierarchyNodeTraverser.Traverse(node, n => allNodeValues.Add(n.Value));
			return new ImmutableSet<string>(allNodeValues);
		}

		/// <summary>
		/// Explicit "tableId" and "columnId" arguments take priority and give exactly that column,
		/// or null if it is missing. Otherwise the request must have a current generation, come
		/// from the column or cube list and be of type "ListItem", and the columns come from
		/// GetDataColumns.
		/// </summary>
		private IList<DataColumn> GetColumnsFromBundle(DataPanel dataPanel, JsonBundle args)
		{
			if (args.TryGetGuid("tableId", out Guid tableId) && args.TryGetGuid("columnId", out Guid columnId))
			{
				if (!dataPanel.DataManager.Tables.TryGetValue(tableId, out DataTable dataTable))
				{
					return null;
				}

				if (!dataTable.Columns.TryGetValue(columnId, out DataColumn dataColumn))
				{
					return null;
				}

				return new[] { dataColumn };
			}

			DataPanelState state;
			if (!TryGetState(args.GetInt("generation", 0), out state))
			{
				return null;
			}
			if (!IsFromColumnList(args) && !IsFromCubeListBox(args))
			{
				return null;
			}
			if (args.GetString("type", null) != "ListItem")
			{
				return null;
			}
			return GetDataColumns(state, dataPanel, args);
		}

		/// <summary>
		/// Builds the column context menu in a fixed order: create filters (when any column can be
		/// filtered), rename (enabled for one column), delete (when any column is deletable), a
		/// separator, formatting and sort order (enabled for one suitable column), unpivot (when
		/// the MergeData feature is licensed), and the category submenu. Callers must pass at least
		/// one column, since the first column's name is read.
		/// </summary>
		private JsonBundle[] GetColumnsContextMenuItems(IList<DataColumn> columns, DataPanel dataPanel)
		{
			List<JsonBundle> result = new List<JsonBundle>();

			if (FilterCollection.CanCreateFilterForColumns(columns).ValidColumnCount > 0)
			{
				JsonBundle createFilters = GetSortMenuItem(CommandId.CreateFilters,
					WebControlResources.DataPanelWebView_ContextMenu_Create_filter, isChecked: false);
				result.Add(createFilters);
			}

			JsonBundle renameColumn = GetSortMenuItem(CommandId.RenameColumn, WebControlResources.DataPanelWebView_ContextMenu_Rename, enabled: columns.Count == 1, isChecked: false);
			renameColumn["columnName"] = columns[0].Name;
			result.Add(renameColumn);

			List<DataColumn> deletableColumns = columns.Where(c => c.IsDeletable).ToList();
			JsonBundle deleteColumns = GetSortMenuItem(CommandId.DeleteColumns, WebControlResources.DataPanelWebView_ContextMenu_Delete,
				isChecked: false);
			// The client receives the deletable count, plus the name when there is only one,
			// presumably for its confirmation wording.
			deleteColumns["columnCount"] = deletableColumns.Count;
			if (deletableColumns.Count == 1)
			{
				deleteColumns["columnName"] = deletableColumns[0].Name;
			}
			if (deletableColumns.Count > 0)
			{
				result.Add(deleteColumns);
			}

			if (result.Count > 0)
			{
				result.Add(GetMenuSeparatorItem());
			}

			bool formattingEnabled = columns.Count == 1 && DataOverviewUtils.IsFormattingEnabled(columns[0]);
			JsonBundle columnFormatting = GetSortMenuItem(CommandId.ColumnFormatting, WebControlResources.Formatting_MenuItem,
				enabled: formattingEnabled, isChecked: false);
			result.Add(columnFormatting);

			bool sortOrderEnabled = columns.Count == 1 && DataOverviewUtils.IsSortOrderEnabled(columns[0]);
			JsonBundle columnSortOrder = GetSortMenuItem(CommandId.ColumnSortOrder, WebControlResources.DataPanel_SortOrder,
				enabled: sortOrderEnabled, isChecked: false);
			result.Add(columnSortOrder);

			if (licenseManager.IsEnabled(LicensedFeatures.MergeData))
			{
				result.Add(GetSortMenuItem("UnpivotColumns", WebControlResources.Unpivot_MenuItem, enabled: IsUnpivotEnabled(columns),
					isChecked: false));
			}

			// Categories cannot be changed for external cube tables or columns, so the submenu is
			// left out for them.
			if (!IsExternalCube(dataPanel.SelectedTable) && !ContainsExternalCubeColumns(columns))
			{
				List<ColumnCategory> allCategories = ColumnCategories.GetCategories();

				List<JsonBundle> children = new List<JsonBundle>();
				foreach (ColumnCategory columnCategory in allCategories)
				{
					// A category is offered only if every targeted column accepts it. It is
					// checked only when a single column has a user-set category equal to it.
					if (columns.All(c => c.IsValidCategoryForColumn(columnCategory)))
					{
						bool columnCategoryIsChecked = columns.Count == 1 && columns[0].IsUserSetCategory() && ColumnCategories.GetCategory(columns[0]) == columnCategory;
						string categoryCaption = ColumnCategories.GetDisplayNameForCategory(columnCategory);
						JsonBundle categorization = GetSortMenuItem(CommandId.ColumnCategorization, categoryCaption, isChecked: columnCategoryIsChecked);
						categorization["columnCount"] = columns.Count;
						categorization["category"] = columnCategory.ToString();
						children.Add(categorization);
					}
				}

				if (children.Count > 0)
				{
					children.Add(GetMenuSeparatorItem());
					bool userSetCategory = columns.Any(c => c.IsUserSetCategory());
					children.Add(GetSortMenuItem(CommandId.ColumnCategorization, WebControlResources.DataPanel_ContextMenu_ResetToDefault, enabled: userSetCategory, isChecked: false));

					// The submenu parent has an empty command id, so choosing it runs nothing by
					// itself.
					JsonBundle changeCategorizationMenu = GetSortMenuItem(string.Empty, WebControlResources.DataPanel_ContextMenu_ChangeCategorization, isChecked: false);
					changeCategorizationMenu["children"] = children.ToArray();
					result.Add(changeCategorizationMenu);
				}
			}

			return result.Count > 0 ? result.ToArray() : null;
		}

		/// <summary>
		/// Ignored when the client's generation is stale. Index 0 ("All") clears the table's
		/// selected measure group. Otherwise the group is looked up by name and its node's value
		/// must be the same table id; any mismatch is logged and ignored.
		/// </summary>
		private void SelectMeasureGroup(string measureGroupName, string value, int columnListGeneration)
		{
			if (dataPanelState.VisibleColumnGeneration != columnListGeneration)
			{
				return;
			}

			int index = ParseIndex(value);
			Guid tableId = ParseTableId(value);

			if (index == 0)
			{
				Model.HierarchyStructure.RemoveSelectedMeasureGroup(tableId);
				return;
			}

			HierarchyNode item;
			if (!Model.HierarchyStructure.MeasureGroupsMap.TryGetValue(measureGroupName, out item))
			{
				Logger.Warn("Could not find the measure group: " + measureGroupName + " with table id: " + tableId);
				return;
			}

			if (!tableId.Equals(Guid.Parse(item.Value)))
			{
				Logger.Warn("The tableId of the measure group with name: "
					+ measureGroupName + " didn't have the same tableIds found id:"
					+ item.Value + " the asked for id:" + tableId);
				return;
			}

			Model.HierarchyStructure.SetSelectedMeasureGroup(tableId, measureGroupName);
		}

		/// <summary>
		/// Builds cube list items for the window [topIndex, bottomIndex] from the current snapshot.
		/// It returns null when the selected table has no hierarchy state, which GetVisibleItems
		/// passes on as null. Levels below the root shift up by one, so the root's children are
		/// drawn at level 0. Only the root is marked always expanded.
		/// </summary>
		private List<JsonBundle> GetVisibleHierarchyItems(DataPanel dataPanel, int topIndex, int bottomIndex)
		{
			Logger.Debug("Get cube table items.");
			List<JsonBundle> result = new List<JsonBundle>();
			DataPanelState state = dataPanelState;
			if (!state.HierarchyStates.ContainsKey(dataPanel.SelectedTable.DocumentNodeId))
			{
				return null;
			}

			ReadOnlyCollection<HierarchyNode> items = state.HierarchyStates[dataPanel.SelectedTable.DocumentNodeId].VisibleItems;
			int count = items.Count - 1;

			for (int i = topIndex; i <= bottomIndex && i <= count; i++)
			{
				HierarchyNode node = items[i];
				string category = GetHierarchyCategory(node, state.HierarchyStates[dataPanel.SelectedTable.DocumentNodeId]);

				bool selected = false;
				FilterDataDto filterData = null;

				int level = node.Level;
				// Selection and filter data apply only to nodes whose value is a column id.
				if (Guid.TryParse(node.Value, out Guid columnId))
				{
					selected = dataPanel.SelectedColumns.Contains(columnId);

					if (node.IsFilterable)
					{
						filterData = GetFilterData(dataPanel, columnId);
					}
				}

				String qualifiedColumnName = GetQualifiedColumnName(dataPanel, node);

				if (node.Level > 0)
				{
					level = node.Level - 1;
				}

				JsonBundle item = new ListBoxItemDto
				{
					Text = node.Text,
					IsSelectable = IsSelectable(node),
					IsHeader = false,
					IsExpanded = GetIsExpanded(node, state.HierarchyStates[dataPanel.SelectedTable.DocumentNodeId]),
					IsAlwaysExpanded = node.Parent == null,
					Level = level,
					IsSelected = selected,
					IsHierarchy = node.Children.Count > 0,
					Category = category,
					FilterData = filterData,
					QualifiedColumnName = qualifiedColumnName
				}.CreateBundle();
				item.Add("ListType", ListType.Cube);
				result.Add(item);
			}

			return result;
		}

		/// <summary>
		/// With more than one visible table, index 0 is the "All" row and clears the selected
		/// table. Otherwise the table with the exact name is chosen, and a name with no match
		/// changes nothing.
		/// </summary>
		private void SelectTable(DataPanel dataPanel, int tableIndex, string tableName)
		{
			List<DataTable> tables = dataPanel.VisibleTables().ToList();
			if (tables.Count > 1 && tableIndex == 0)
			{
				dataPanel.SelectedTable = null;
				return;
			}
			foreach (DataTable dataTable in tables)
			{
				if (dataTable.Name == tableName)
				{
					// Raising the generation before the selection changes makes every outstanding
					// client request built on the old list fail TryGetState.
					SetState(dataPanelState, true);

					dataPanel.SelectedTable = dataTable;

					return;
				}
			}
		}

		/// <summary>
		/// Returns the current snapshot only if its generation equals the one the client sent.
		/// Requests without a generation send 0, which matches only the initial state. The volatile
		/// field is read once, so the returned state is the one that was compared.
		/// </summary>
		private bool TryGetState(int generation, out DataPanelState state)
		{
			state = dataPanelState;
			DataPanelState s = state;
			if (generation != s.VisibleColumnGeneration)
			{
				state = null;
				return false;
			}
			return true;
		}

		/// <summary>
		/// Sent with every list item so the client knows which list it belongs to.
		/// </summary>
		private enum ListType
		{
			Cube,
			Column,
			Relational
		}

		/// <summary>
		/// Command strings shared by menu items and modify method names; the values must match what
		/// the client sends back.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal static class CommandId
		{
			internal const string CreateFilters = "CreateFilters";
			internal const string ShowColumnProperties = "ShowColumnProperties";
			internal const string SortColumns = "SortColumns";
			internal const string RenameColumn = "RenameColumn";
			internal const string ColumnFormatting = "ColumnFormatting";
			internal const string ColumnSortOrder = "ColumnSortOrder";
			internal const string DeleteColumns = "DeleteColumns";
			internal const string ColumnCategorization = "ColumnCategorization";

			internal const string SortAscending = "SortAscending";
			internal const string SortDescending = "SortDescending";
			internal const string SortNone = "SortNone";
			internal const string SortStructure = "SortStructure";
			internal const string CategorizedColumns = "CategorizedColumns";
			internal const string DataOverviewTableReplaceValue = "DataOverviewTableReplaceValue";
			internal const string ListTypeValue = "ListType";
		}

		private static void AppendResetListBoxSelectionAnchorScript(StringBuilder scriptBuilder, string listBoxId)
		{
			string script = Localization.FormatInvariant("Elteno.DataPanel.resetListBoxSelectionAnchor('{0}');", listBoxId);
			scriptBuilder.Append(script);
		}

		/// <summary>
		/// Like GetColumnsFromBundle, but it resolves the table through the DataManager service and
		/// does not require the request type to be "ListItem".
		/// </summary>
		private IList<DataColumn> GetDataColumns(JsonBundle args)
		{
			if (args.TryGetGuid("tableId", out Guid tableId) && args.TryGetGuid("columnId", out Guid columnId))
			{
				DataTable dataTable;
				if (!this.GetService<DataManager>().Tables.TryGetValue(tableId, out dataTable))
				{
					return null;
				}

				DataColumn dataColumn;
				if (dataTable.Columns.TryGetValue(columnId, out dataColumn))
				{
					return new[] { dataColumn };
				}

				return null;
			}

			DataPanelState state;
			if (!TryGetState(args.GetInt("generation", 0), out state))
			{
				return null;
			}
			return GetDataColumns(state, Model, args);
		}

		/// <summary>
		/// Reads the clicked item's index and whether it was already selected, then resolves
		/// columns from the column list or the cube list; other sources give null.
		/// </summary>
		private IList<DataColumn> GetDataColumns(DataPanelState state, DataPanel dataPanel, JsonBundle args)
		{
			if (!IsFromColumnList(args) && !IsFromCubeListBox(args))
			{
				return null;
			}

			int index = args.GetInt("itemIndex", 0);
			bool isSelected = args.GetBool("isSelected", false);

			if (IsFromColumnList(args))
			{
				return GetDataForColumnList(state, dataPanel, index, isSelected);
			}
			return GetDataForHierarchyList(state, dataPanel, index, isSelected);
		}

		/// <summary>
		/// An index outside the visible cube items gives the whole visible selection. The root or a
		/// node without a column Guid gives null. Clicking an item that is already selected gives
		/// the whole selection; otherwise only that node's column, if it is visible.
		/// </summary>
		private static IList<DataColumn> GetDataForHierarchyList(DataPanelState state, DataPanel dataPanel, int index, bool isSelected)
		{
			IEnumerable<DataColumn> selectedColumns = dataPanel.GetVisibleSelectedDataColumns();
			var tableId = dataPanel.SelectedTable.DocumentNodeId;
			if (index < 0 || index >= state.HierarchyStates[tableId].VisibleItems.Count)
			{
				return selectedColumns.ToList();
			}

			HierarchyNode item = state.HierarchyStates[tableId].VisibleItems[index];
			if (item.Parent == null)
			{
				return null;
			}

			if (!Guid.TryParse(item.Value, out Guid id))
			{
				return null;
			}

			if (isSelected)
			{
				return selectedColumns.ToList();
			}

			DataColumn column;
			if (!dataPanel.TryGetVisibleDataColumn(id, out column))
			{
				return null;
			}
			return new List<DataColumn> { column };
		}

		/// <summary>
		/// An index outside the list gives the whole visible selection. Headers and hierarchy level
		/// items give null. Clicking an already selected item with a non-empty selection gives the
		/// whole selection; otherwise only that item's column, if it is still visible.
		/// </summary>
		private static IList<DataColumn> GetDataForColumnList(DataPanelState state, DataPanel dataPanel, int index, bool isSelected)
		{
			var columns = dataPanel.GetVisibleSelectedDataColumns().ToList();

			if (index < 0 || index >= state.ColumnListState.ColumnCount)
			{
				return columns;
			}

			ColumnListItem columnListItem = state.ColumnListState.GetColumn(index);
			if (columnListItem.IsHeader || columnListItem.IsHierarchyLevel)
			{
				return null;
			}

			if (isSelected && columns.Count > 0)
			{
				return columns;
			}

			DataColumn column;
			if (!dataPanel.TryGetVisibleDataColumn(columnListItem.Id, out column))
			{
				return null;
			}

			return new List<DataColumn> { column };
		}

		private static void AppendResetListBoxScrolling(StringBuilder scriptBuilder, string listBoxId)
		{
			string script = Localization.FormatInvariant("Elteno.DataPanel.resetListBoxScrolling('{0}');", listBoxId);
			scriptBuilder.Append(script);
		}

		/// <summary>
		/// Returns the same Guid for the same label for the lifetime of this view, creating it on
		/// first use, so header expansion survives list rebuilds. Category headers use the category
		/// name as label, and the measure and dimension headers use their resource text.
		/// </summary>
		private Guid GetHeaderExpandedGuid(string label)
		{
			Guid id;

			lock (headerExpandedGuid)
			{
				if (!headerExpandedGuid.TryGetValue(label, out id))
				{
					id = Guid.NewGuid();
					headerExpandedGuid.Add(label, id);
				}
			}
			return id;
		}

		/// <summary>
		/// Closes the data-type settings and split-column dialogs whenever any table's column
		/// collection changes, so neither keeps working against a changed column set.
		/// </summary>
		private void DataColumnCollectionChanged()
		{
			if (changeDataTypeSettingsView != null)
			{
				changeDataTypeSettingsView.Dispose();
				changeDataTypeSettingsView = null;
			}
			if (splitColumnView != null)
			{
				splitColumnView.Dispose();
				splitColumnView = null;
			}
		}

		/// <summary>
		/// Registers the model handlers that drive client updates. Changes to sorting, search,
		/// selected table, cube structure or the table's structure request a rebuild with scroll
		/// and anchor reset. Filter, name, group, collapse and selection changes only redraw the
		/// lists. Selection changes also refresh recommendations and the extended panel, and a new
		/// selected table may reset scrolling. Any previous registrations are disposed first, so
		/// calling this again does not double the handlers.
		/// </summary>
		private void SetupPageEventHandlers()
		{
			DisposePageEventManager();
			pageEventManager = new ExternalEventManager();

			pageEventManager.AddThreadSafeEventHandler(Model, UpdateSearchFieldUi,
				Trigger.CreatePropertyTrigger(Model, DataPanel.PropertyNames.SearchPattern));

			Trigger tables = Trigger.CreateSubTreeTrigger(Model.DataManager.Tables, typeof(DataTable),
				DataTable.PropertyNames.PreferredSorting);
			Trigger tableCollection = Trigger.CreatePropertyTrigger(Model.DataManager.Tables, DataTableCollection.PropertyNames.PreferredSorting);
			Trigger dataPanelSearchPattern = Trigger.CreatePropertyTrigger(Model, DataPanel.PropertyNames.SearchPattern,
				DataPanel.PropertyNames.SelectedTable, DataPanel.PropertyNames.SearchResult);
			Trigger dataPanelHierarchyStructure = Trigger.CreatePropertyTrigger(Model.HierarchyStructure, CubeStructure.PropertyNames.SelectedMeasureGroup,
				CubeStructure.PropertyNames.SearchResult, CubeStructure.PropertyNames.HierarchyResult);
			Trigger dataPanelTableActions = Trigger.CreateMutablePropertyTrigger<DataTable>(Model, DataPanel.PropertyNames.SelectedTable,
				table => table.StructureChangedTrigger);

			pageEventManager.AddThreadSafeEventHandler(Model, () =>
			{
				InitiateUpdateAllListboxes(true, true);
			}, Trigger.CreateCompositeTrigger(tables, tableCollection, dataPanelSearchPattern, dataPanelHierarchyStructure,
				dataPanelTableActions));

			FilteringSchemeCollection filteringSchemes = Document.FilteringSchemes;
			Trigger filtering = Trigger.CreateCompositeTrigger(Trigger.CreatePropertyTrigger(Document,
			Document.PropertyNames.ActiveFilteringSelectionReference), Trigger.CreateSubTreeTrigger(filteringSchemes, typeof(Filter),
				Filter.PropertyNames.FilterBase), Trigger.CreateSubTreeTrigger(filteringSchemes, typeof(FilterCollection), DocumentNodeListBase<Filter>.PropertyNames.Items));

			pageEventManager.AddThreadSafeEventHandler(filteringSchemes, () =>
			{
				InitiateUpdateAllListboxes(false, false);
			}, filtering);

			Trigger dataTableCollectionActions = Trigger.CreateSubTreeTrigger(Model.DataManager.Tables, typeof(DataTable),
				DataTable.PropertyNames.Name);
			Trigger groups = Trigger.CreatePropertyTrigger(Model.DataManager.Tables.Groups,
				DataTableGroupCollection.PropertyNames.Groups);
			Trigger groupColor = Trigger.CreateSubTreeTrigger(Model.DataManager.Tables.Groups,
				typeof(DataTableGroup), DataTableGroup.PropertyNames.Color);

			Trigger dataPanelProperties = Trigger.CreatePropertyTrigger(Model, DataPanel.PropertyNames.CollapsedTableList,
				DataPanel.PropertyNames.SelectedColumns);
			Trigger relationalStructure = Trigger.CreatePropertyTrigger(Model.RelationalStructure,
				RelationalStructure.PropertyNames.CollapsedRelationalTableList);

			pageEventManager.AddThreadSafeEventHandler(Model, () =>
			{
				InitiateUpdateAllListboxes(false, false);
			}, Trigger.CreateCompositeTrigger(dataPanelProperties, dataTableCollectionActions, groups, groupColor, relationalStructure));

			Trigger selectedProperties = Trigger.CreatePropertyTrigger(Model, DataPanel.PropertyNames.SelectedColumns,
				DataPanel.PropertyNames.SelectedTable);

			pageEventManager.AddThreadSafeEventHandler(Model, () =>
			{
				RequestRecommendations(Model);
			}, selectedProperties);

			pageEventManager.AddThreadSafeEventHandler(Model, ResetListboxScrollPosition,
				Trigger.CreatePropertyTrigger(Model, DataPanel.PropertyNames.SelectedTable));

			Trigger dataPanelProporties = Trigger.CreatePropertyTrigger(Model, DataPanel.PropertyNames.SelectedColumns,
				DataPanel.PropertyNames.SelectedTable);
			Trigger subscribedProperties = Trigger.CreateSubTreeTrigger(Model.DataManager, typeof(DataColumn), DataColumn.PropertyNames.Properties, DataColumn.PropertyNames.Category);

			pageEventManager.AddThreadSafeEventHandler(Model, () =>
			{
				UpdateExtendedDataPanel(false);
			}, Trigger.CreateCompositeTrigger(dataPanelProporties, subscribedProperties));

			// After registration, the search box and lists are pushed once so the client starts
			// from the current model.
			UpdateSearchFieldUi();

			InitiateUpdateAllListboxes(true, false);
		}

		/// <summary>
		/// Rebuilds the selected table's cube list, which needs a selected table. The expanded set
		/// depends on search. Starting a search saves the current expansion and expands everything.
		/// Continuing a search keeps the saved set. Clearing the search restores the saved set.
		/// Outside search the current set is kept, and a table seen for the first time starts from
		/// its always-expanded nodes. Visible nodes are those reached by descending only into
		/// expanded nodes.
		/// </summary>
		private void BuildHierarchyState(DataPanel dataPanel)
		{
			ImmutableSet<string> newExpandedNodes;
			Logger.Debug(Localization.FormatInvariant("Begin build new hierarchy list state. Generation before = {0}", dataPanelState.VisibleColumnGeneration));
			HierarchyNode searchResult = dataPanel.HierarchyStructure.SearchResult;
			ImmutableSet<string> oldExpandedNodes;
			List<HierarchyNode> visibleNodes = new List<HierarchyNode>();
			bool isSearching;
			Guid tableId = dataPanel.SelectedTable.DocumentNodeId;
			HierarchyState currentState;
			if (dataPanelState.HierarchyStates.TryGetValue(tableId, out currentState))
			{
				if (currentState.IsSearching)
				{
					if (string.IsNullOrEmpty(dataPanel.SearchPattern))
					{
						isSearching = false;
						oldExpandedNodes = null;
						newExpandedNodes = currentState.ExpandedNodesBeforeSearch;
					}
					else
					{
						isSearching = true;
						oldExpandedNodes = currentState.ExpandedNodesBeforeSearch;
						newExpandedNodes = GetAllNodes(searchResult);
					}
				}
				else if (!string.IsNullOrEmpty(dataPanel.SearchPattern))
				{
					isSearching = true;
					oldExpandedNodes = currentState.ExpandedNodes;
					newExpandedNodes = GetAllNodes(searchResult);
				}
				else
				{
					isSearching = false;
					oldExpandedNodes = null;
					newExpandedNodes = currentState.ExpandedNodes;
				}
			}
			else if (!string.IsNullOrEmpty(dataPanel.SearchPattern))
			{
				isSearching = true;
				oldExpandedNodes = GetInitiallyExpandedNodes(searchResult);
				newExpandedNodes = GetAllNodes(searchResult);
			}
			else
			{
				isSearching = false;
				oldExpandedNodes = null;
				newExpandedNodes = GetInitiallyExpandedNodes(searchResult);
			}

			// The predicate decides whether the traversal descends into a node's children, so
			// collapsed subtrees are left out of the visible list.
			HierarchyNodeTraverser.Traverse(searchResult, visibleNodes.Add, n =>
			{
				return newExpandedNodes.Contains(n.Value);
			});

			HierarchyState hierarchyState = new HierarchyState(searchResult, visibleNodes, newExpandedNodes, oldExpandedNodes, isSearching);

			DataPanelState newState = dataPanelState.CreateState(tableId, hierarchyState);
			SetState(newState, true);
		}

		/// <summary>
		/// Stores a candidate state under the lock. A candidate whose generation is below the
		/// stored one is dropped with a warning. Otherwise the stored generation is raised by one
		/// when visible columns changed, or kept. For example, stored generation 7 and a candidate
		/// at 7 are stored as 8, while a candidate at 6 after the stored one reached 7 is dropped.
		/// </summary>
		private void SetState(DataPanelState newState, bool hasVisibleColumnsChanged)
		{
			lock (stateLock)
			{
				if (dataPanelState.VisibleColumnGeneration > newState.VisibleColumnGeneration)
				{
					Logger.Warn("A new state was not set because: this.dataPanelState.VisibleColumnGeneration > newState.VisibleColumnGeneration");
					return;
				}
				if (hasVisibleColumnsChanged)
				{
					dataPanelState = new DataPanelState(newState, dataPanelState.VisibleColumnGeneration + 1);
				}
				else
				{
					dataPanelState = new DataPanelState(newState, dataPanelState.VisibleColumnGeneration);
				}
			}
		}

		/// <summary>
		/// Rebuilds the flat column list from the panel's search results. Hierarchy columns are
		/// followed by their level items when expanded. Cube tables in categorized mode get a
		/// measures header and a dimensions header. Other categorized tables get one header per
		/// category, in category order. Everything else is a flat list. The first and last items of
		/// each shown group are flagged. Expanded-state keys not seen in this pass are removed, so
		/// entries for vanished columns or headers do not pile up.
		/// </summary>
		private void BuildColumnListState(DataPanel dataPanel)
		{
			Logger.Debug(Localization.FormatInvariant("Begin build new column list state. Generation before = {0}", dataPanelState.VisibleColumnGeneration));
			List<ColumnCategory> categories = ColumnCategories.GetCategories();
			DataPanelState state = dataPanelState;
			List<ColumnListItem> tempColumnList = new List<ColumnListItem>();
			Dictionary<Guid, bool> expandedState = state.ColumnListState.CloneExpandedState();
			List<Guid> oldKeys = new List<Guid>(expandedState.Keys);

			List<ColumnListItem> measures = new List<ColumnListItem>();
			List<ColumnListItem> dimensions = new List<ColumnListItem>();
			Dictionary<ColumnCategory, List<ColumnListItem>> catDict = new Dictionary<ColumnCategory, List<ColumnListItem>>();

			bool showInSeparateGroup = dataPanel.GetSorting(dataPanel.SelectedTableId).First == DataTableSortMode.Categorized;

			foreach (DataPanelColumn searchResult in dataPanel.ColumnSearchResult)
			{
				Guid key = searchResult.DocumentNodeId;
				if (!searchResult.IsHierarchy)
				{
					ColumnListItem item = ColumnListItem.CreateColumnItem(searchResult);
					// Measures go to their own group only for cube tables in categorized mode;
					// otherwise every column lands in dimensions.
					if (dataPanel.HierarchyStructure.HierarchyStructure != null && searchResult.IsMeasure && showInSeparateGroup)
					{
						measures.Add(item);
					}
					else
					{
						dimensions.Add(item);
					}


					ColumnCategory category = searchResult.Category;
					List<ColumnListItem> l;
					if (!catDict.TryGetValue(category, out l))
					{
						l = new List<ColumnListItem>();
						catDict.Add(category, l);
					}
					l.Add(item);
				}
				else
				{
					ColumnListItem item = ColumnListItem.CreateHierarchyItem(searchResult);
					ColumnCategory category = searchResult.Category;

					List<ColumnListItem> l;
					if (!catDict.TryGetValue(category, out l))
					{
						l = new List<ColumnListItem>();
						catDict.Add(category, l);
					}
					dimensions.Add(item);
					l.Add(item);
					// Hierarchy columns seen for the first time start collapsed; known ones keep
					// their flag and are removed from oldKeys so they survive pruning.
					if (expandedState.ContainsKey(key))
					{
						if (expandedState[key] && searchResult.LevelDisplayNames != null && searchResult.LevelExpressions != null)
						{
							DataPanelColumn hierarchyColumn = searchResult;
							for (int i = 0; i < searchResult.LevelDisplayNames.Count; ++i)
							{
								var displayName = searchResult.LevelDisplayNames[i];
								var expression = searchResult.LevelExpressions[i];
								var levelItem = ColumnListItem.CreateHierarchyLevelItem(hierarchyColumn, displayName, expression);
								dimensions.Add(levelItem);
								l.Add(levelItem);
							}
						}

						oldKeys.Remove(key);
					}
					else
					{
						expandedState.Add(key, false);
					}
				}
			}

			if (dataPanel.HierarchyStructure.HierarchyStructure != null)
			{
				if (showInSeparateGroup)
				{
					DataAdapterResources adapterResources =
						(dataPanel.SelectedTable?.Producer as IConnectorInDbColumnProducer)?.DataConnectionReference.ManagedDataConnectionLink.ManagedDataSource.DataSourceLink.DataAdapter
						.AdapterResources;

					if (measures.Count > 0)
					{
						string measureHeader = adapterResources?.ColumnCategoryMeasures ?? string.Empty;
						Guid measureHeaderExpandedGuid = GetHeaderExpandedGuid(measureHeader);

						// New group headers start expanded.
						if (!expandedState.ContainsKey(measureHeaderExpandedGuid))
						{
							expandedState.Add(measureHeaderExpandedGuid, true);
						}
						else
						{
							oldKeys.Remove(measureHeaderExpandedGuid);
						}

						tempColumnList.Add(ColumnListItem.CreateHeaderItem(measureHeader, null, false));
						if (expandedState[measureHeaderExpandedGuid])
						{
							tempColumnList.AddRange(measures);

							if (measures.Count > 0)
							{
								measures.First().First = true;
								measures.Last().Last = true;
							}
						}
					}

					if (dimensions.Count > 0)
					{
						string dimensionHeader = adapterResources?.ColumnCategoryDimensions ?? string.Empty;
						Guid dimensionHeaderExpandedGuid = GetHeaderExpandedGuid(dimensionHeader);
						if (!expandedState.ContainsKey(dimensionHeaderExpandedGuid))
						{
							expandedState.Add(dimensionHeaderExpandedGuid, true);
						}
						else
						{
							oldKeys.Remove(dimensionHeaderExpandedGuid);
						}

						tempColumnList.Add(ColumnListItem.CreateHeaderItem(dimensionHeader, null, false));
						if (expandedState[dimensionHeaderExpandedGuid])
						{
							tempColumnList.AddRange(dimensions);

							if (dimensions.Count > 0)
							{
								dimensions.First().First = true;
								dimensions.Last().Last = true;
							}
						}
					}
				}
				else
				{
					tempColumnList.AddRange(dimensions);

					if (dimensions.Count > 0)
					{
						dimensions.First().First = true;
						dimensions.Last().Last = true;
					}
				}
			}
			else if (showInSeparateGroup)
			{
				foreach (ColumnCategory category in categories)
				{
					string categoryName = ColumnCategories.GetDisplayNameForCategory(category);
					if (catDict.ContainsKey(category))
					{
						tempColumnList.Add(ColumnListItem.CreateHeaderItem(categoryName, category, true));
						Guid headerKey = GetHeaderExpandedGuid(category.ToString());

						if (!expandedState.ContainsKey(headerKey))
						{
							expandedState.Add(headerKey, true);
						}
						else
						{
							oldKeys.Remove(headerKey);
						}

						if (expandedState[headerKey])
						{
							List<ColumnListItem> items = catDict[category];
							tempColumnList.AddRange(items);

							if (items.Count > 0)
							{
								items.First().First = true;
								items.Last().Last = true;
							}
						}
					}
				}
			}
			else
			{
				tempColumnList.AddRange(dimensions);

				if (dimensions.Count > 0)
				{
					dimensions.First().First = true;
					dimensions.Last().Last = true;
				}
			}

			// Whatever is still in oldKeys was not met in this pass and is dropped from the
			// expanded state.
			foreach (Guid key in oldKeys)
			{
				expandedState.Remove(key);
			}

			DataPanelState newState = dataPanelState.CreateState(ColumnListState.CreateState(tempColumnList, expandedState));
			SetState(newState, true);
			Logger.Debug(Localization.FormatInvariant("Finished building new column list state. Generation after = {0}", dataPanelState.VisibleColumnGeneration));
		}

		private void DisposePageEventManager()
		{
			if (pageEventManager != null)
			{
				pageEventManager.Dispose();
				pageEventManager = null;
			}
		}

		/// <summary>
		/// Scripts are dropped while the model is detached from its document, so nothing is sent
		/// for a panel that has been removed.
		/// </summary>
		private void ExecuteScript(string script)
		{
			Logger.Debug(Localization.FormatInvariant("Execute script: {0}", script));
			if (!Model.IsAttached)
			{
				Logger.Debug(Localization.FormatInvariant("Abort Execute script: {0}. Model is not attached.", script));
				return;
			}

			Update(script);
		}

		/// <summary>
		/// Shows an error dialog with the exception's user message, or the default message when it
		/// has none. A null exception or a cancellation (found anywhere in the exception chain)
		/// shows nothing. The script goes straight to Update without the attach check in
		/// ExecuteScript.
		/// </summary>
		private void HandleException(Exception exception, string title, string defaultMessage)
		{
			if (exception == null ||
				ExceptionHelper.IsOfType(typeof(CanceledException), exception, true))
			{
				return;
			}

			string message = ExceptionHelper.GetUserMessage(exception) ?? defaultMessage;
			JsonBundle bundle = new JsonBundle { ["Message"] = message };
			string script = Localization.FormatInvariant("Elteno.Framework.ErrorDialog.show({0}, {1});", JsonSerializer.Serialize(title), JsonSerializer.Serialize(bundle));
			Update(script);
		}

		/// <summary>
		/// Builds column list items for the window [topIndex, bottomIndex] from the given snapshot.
		/// Headers get level 0, columns level 1, and hierarchy level items level 2; level items are
		/// never selectable or selected. Hierarchy columns and category headers report their
		/// expanded flag. Measure and dimension headers have no category, so they report none.
		/// Headers carry a null Id.
		/// </summary>
		private List<JsonBundle> GetVisibleColumns(DataPanelState state, DataPanel dataPanel, int topIndex, int bottomIndex)
		{
			List<JsonBundle> visibleItems = new List<JsonBundle>();
			Logger.Debug("Get visible column items.");

			int count = state.ColumnListState.ColumnCount - 1;
			for (int i = topIndex; i <= bottomIndex && i <= count; i++)
			{
				ColumnListItem column = state.ColumnListState.GetColumn(i);

				bool hasChildren = column.IsHierarchyLevel;
				bool selected = !hasChildren && dataPanel.SelectedColumns.Contains(column.Id);

				// For example, a header gives 0 + 0 = 0, a column 1 + 0 = 1, and a hierarchy level
				// item 1 + 1 = 2.
				int level = (column.IsHeader ? 0 : 1) + (hasChildren ? 1 : 0);

				bool? isExpanded = null;
				if (column.IsHierarchy)
				{
					bool tempIsExpanded = false;
					if (state.ColumnListState.TryGetExpandedState(column.Id, out tempIsExpanded))
					{
						isExpanded = tempIsExpanded;
					}
				}
				else if (column.IsHeader)
				{
					if (column.Category.HasValue)
					{
						Guid headerId;

						lock (headerExpandedGuid)
						{
							if (headerExpandedGuid.TryGetValue(column.Category.ToString(), out headerId))
							{
								bool tempIsExpanded = false;
								if (state.ColumnListState.TryGetExpandedState(headerId, out tempIsExpanded))
								{
									isExpanded = tempIsExpanded;
								}
							}
						}
					}
				}

				FilterDataDto filterData = null;
				if (!column.IsHeader && !column.IsHierarchyLevel)
				{
					filterData = GetFilterData(dataPanel, column.Id);
				}

				string qualifiedExpression = null;
				if (!column.IsHeader)
				{
					// Level items already hold a complete expression; plain columns need their
					// name escaped and qualified with the table name.
					if (column.IsHierarchyLevel)
					{
						qualifiedExpression = column.Expression;
					}
					else
					{
						qualifiedExpression = ExpressionUtilities.EscapeQualifiedName(column.Expression, column.TableName);
					}
				}


				string displayName = column.DisplayName;
				bool isHeader = column.IsHeader;
				bool isSelectable = !hasChildren;
				string category = !column.HasIcon || !column.Category.HasValue ? null : column.Category.Value.ToString();
				bool isHierarchy = column.IsHierarchy;
				JsonBundle item = new ListBoxItemDto
				{
					Text = displayName,
					IsSelected = selected,
					IsHeader = isHeader,
					Level = level,
					IsSelectable =  isSelectable && !isHeader,
					QualifiedColumnName = qualifiedExpression,
					FilterData = filterData,
					Category = category,
					IsHierarchy = isHierarchy,
					IsExpanded = isExpanded,
				}.CreateBundle();
				item.Add("ListType", ListType.Column);
				item.Add("Id", column.IsHeader ? null : column.Id.ToString());
				visibleItems.Add(item);
			}

			return visibleItems;
		}

		/// <summary>
		/// Returns one window of items, from "low" to "high", for the requesting list. The column
		/// and cube lists require a current generation and also report the visible selection. The
		/// relational list has no generation check, and other sources get an empty item array. A
		/// null result means the request was stale or the cube state is missing.
		/// </summary>
		[SuppressMessage("ReSharper", "PossibleInvalidOperationException")]
		private JsonBundle GetVisibleItems(DataPanel dataPanel, JsonBundle args)
		{
			int topIndex = args.GetInt("low", 0);
			int bottomIndex = args.GetInt("high", 0);
			JsonBundle result = new JsonBundle
			{
				["TopIndex"] = topIndex,
				["showFilterButtons"] = dataPanel.Context.GetAncestor<Document>().Pages.Count > 0
			};

			List<JsonBundle> items = new List<JsonBundle>();
			if (IsFromColumnList(args) || IsFromCubeListBox(args))
			{
				DataPanelState state;
				if (!TryGetState(args.GetInt("generation", 0), out state))
				{
					return null;
				}
				items = IsFromCubeListBox(args) ? GetVisibleHierarchyItems(dataPanel, topIndex, bottomIndex) : GetVisibleColumns(state, dataPanel, topIndex, bottomIndex);
				if (items == null)
				{
					return null;
				}
				List<DataColumn> selectedColumns = dataPanel.GetVisibleSelectedDataColumns().ToList();
				result["selectedItems"] = GetSelectedItemsData(selectedColumns);
				result["selectedItemsCount"] = selectedColumns.Count;
			}
			else if (IsFromRelationalTableList(args))
			{
				items = GetVisibleRelationalTables(dataPanel, topIndex, bottomIndex);

			}

			result["Items"] = items.ToArray();
			return result;
		}

		/// <summary>
		/// Besides the state, the client receives the element ids it must send back so that the
		/// IsFrom checks can identify each request.
		/// </summary>
		private JsonBundle CreatePanelInitializationBundle(DataPanel dataPanel)
		{
			return new JsonBundle
			{
				["state"] = CreateBundle(dataPanel, Size, dataPanelState, filterOverviewWebView.Id, filterPopoutWebView.Id),
				["searchTextBoxId"] = searchTextBoxId,
				["columnListBoxId"] = columnListBoxId,
				["dataTableDropDownId"] = dataTableDropdownId,
				["relationalTableListBoxId"] = relationalTableListBoxId,
				["cubeListBoxId"] = cubeListBoxId,
			};
		}

		/// <summary>
		/// Runs when the selected table changes. With a cube structure, the cube list's scrolling
		/// is reset. Otherwise scrolling is reset only while resetScroll is set, which happens
		/// during a search or table selection request.
		/// </summary>
		private void ResetListboxScrollPosition()
		{
			if (Model.HierarchyStructure.HierarchyStructure != null)
			{
				StringBuilder scriptBuilder = new StringBuilder();
				AppendResetListBoxScrolling(scriptBuilder, cubeListBoxId);
				AppendResetListBoxScrolling(scriptBuilder, cubeListBoxId);
				ExecuteScript(scriptBuilder.ToString());
			}
			else if (resetScroll)
			{
				StringBuilder scriptBuilder = new StringBuilder();
				AppendResetListBoxScrolling(scriptBuilder, null);
				ExecuteScript(scriptBuilder.ToString());
			}
		}

		/// <summary>
		/// Only the column list and the cube list have expandable items.
		/// </summary>
		private void OnToggleListItemCollapse(DataPanel dataPanel, JsonBundle args)
		{
			if (!IsFromColumnList(args) && !IsFromCubeListBox(args))
			{
				return;
			}

			if (IsFromCubeListBox(args))
			{
				ToggleHierarchyItemCollapse(dataPanel, args);
			}
			else
			{
				ToggleListBoxItemCollapse(args);
			}
		}

		/// <summary>
		/// Flips one cube node between expanded and collapsed; the root and leaf nodes are ignored.
		/// Visible nodes are recomputed from the state's current node, and the pre-search expansion
		/// and search flag are kept. The new state raises the generation, and the client is told to
		/// refresh and reset its anchor without a rebuild, since the state is already rebuilt.
		/// </summary>
		private void ToggleHierarchyItemCollapse(DataPanel dataPanel, JsonBundle args)
		{
			Guid tableId = dataPanel.SelectedTable.DocumentNodeId;
			DataPanelState state;
			if (!TryGetState(args.GetInt("generation", 0), out state))
			{
				return;
			}
			HierarchyState hierarchyState = state.HierarchyStates[tableId];
			int index = args.GetInt("itemIndex", 0);
			HierarchyNode node = hierarchyState.VisibleItems[index];
			if ((node.Parent == null) || (node.Children.Count == 0))
			{
				return;
			}
			HashSet<string> newExpandedState = new HashSet<string>(hierarchyState.ExpandedNodes);
			if (newExpandedState.Contains(node.Value))
			{
				newExpandedState.Remove(node.Value);
			}
			else
			{
				newExpandedState.Add(node.Value);
			}

			List<HierarchyNode> visibleNodes = new List<HierarchyNode>();
			HierarchyNodeTraverser.Traverse(hierarchyState.CurrentNode, visibleNodes.Add, n =>
			{
				return newExpandedState.Contains(n.Value);
			});

			HierarchyState newHierarchyState = new HierarchyState(hierarchyState.CurrentNode, visibleNodes, newExpandedState, hierarchyState.ExpandedNodesBeforeSearch, hierarchyState.IsSearching);

			DataPanelState newState = state.CreateState(tableId, newHierarchyState);
			SetState(newState, true);
			UpdateDataPanelWebUi(false, true, false);
		}

		/// <summary>
		/// A hierarchy column flips its own entry, and a category header flips the entry under its
		/// header Guid. Headers without a category cannot be toggled here. The expanded state is
		/// stored with a raised generation, and the client is then asked to refresh with the
		/// rebuild flag set.
		/// </summary>
		private void ToggleListBoxItemCollapse(JsonBundle args)
		{
			DataPanelState state;
			if (!TryGetState(args.GetInt("generation", 0), out state))
			{
				return;
			}
			ColumnListState columnListState = state.ColumnListState;

			int index = args.GetInt("itemIndex", 0);
			ColumnListItem column = columnListState.GetColumn(index);
			Dictionary<Guid, bool> expandedState = columnListState.CloneExpandedState();

			bool shouldUpdate = false;
			if (column.IsHierarchy)
			{
				expandedState[column.Id] = !expandedState[column.Id];
				shouldUpdate = true;
			}
			else if (column.IsHeader)
			{
				if (column.Category.HasValue)
				{
					Guid headerId;
					lock (headerExpandedGuid)
					{
						// The header Guid exists because BuildColumnListState created it when it
						// added this header.
						headerId = headerExpandedGuid[column.Category.ToString()];
					}
					expandedState[headerId] = !expandedState[headerId];
					shouldUpdate = true;
				}
			}

			if (shouldUpdate)
			{
				DataPanelState newState = dataPanelState.CreateState(columnListState.CreateState(expandedState));
				SetState(newState, true);
				InitiateUpdateAllListboxes(true, false);
			}
		}

		private void ResetListBoxSelectionAnchor(string listBoxId)
		{
			StringBuilder scriptBuilder = new StringBuilder();
			AppendResetListBoxSelectionAnchorScript(scriptBuilder, listBoxId);
			ExecuteScript(scriptBuilder.ToString());
		}

		/// <summary>
		/// Only the relational table list can be collapsed through this request.
		/// </summary>
		private void ToggleListCollapse(DataPanel dataPanel, JsonBundle args)
		{
			if (IsFromRelationalTableList(args))
			{
				dataPanel.RelationalStructure.CollapsedRelationalTableList = !dataPanel.RelationalStructure.CollapsedRelationalTableList;
			}
		}

		/// <summary>
		/// Anchor reset follows the caller's request, but scrolling is reset only when resetScroll
		/// is also set. For example, a sorting change outside a search or table selection resets
		/// the anchor but keeps the scroll position.
		/// </summary>
		private void InitiateUpdateAllListboxes(bool rebuildColumnListState, bool resetScrollingAndAnchor)
		{
			bool resetScrolling = resetScrollingAndAnchor && resetScroll;
			bool resetAnchor = resetScrollingAndAnchor;
			UpdateDataPanelWebUi(resetScrolling, resetAnchor, rebuildColumnListState);
		}

		/// <summary>
		/// Structure sorting of a cube table uses the hierarchy builder; every other case uses the
		/// flat column list builder.
		/// </summary>
		private void RebuildColumnListState(DataPanel dataPanel)
		{
			if (dataPanel.GetSorting(dataPanel.SelectedTableId).First == DataTableSortMode.Structure && dataPanel.HierarchyStructure.HierarchyStructure != null)
			{
				BuildHierarchyState(dataPanel);
			}
			else
			{
				BuildColumnListState(dataPanel);
			}
		}

		/// <summary>
		/// Sends the client the two reset flags, the last select request id and the rebuild flag;
		/// all values are JSON-serialized for the script call.
		/// </summary>
		private void UpdateDataPanelWebUi(bool resetScrolling, bool resetAnchor, bool rebuildColumnListState)
		{
			Logger.Debug("Update listboxes UI.");
			string script = Localization.FormatInvariant("Elteno.DataPanel.update({0}, {1}, {2}, {3});",
				JsonSerializer.Serialize(resetScrolling), JsonSerializer.Serialize(resetAnchor), lastRequestId, JsonSerializer.Serialize(rebuildColumnListState));

			ExecuteScript(script);
		}

		/// <summary>
		/// The pattern is JSON-serialized, so quotes and a null value reach the script call as
		/// valid literals.
		/// </summary>
		private void UpdateSearchFieldUi()
		{
			Logger.Debug("Update search field UI.");

			string expression = JsonSerializer.Serialize(Model.SearchPattern);

			string script = Localization.FormatInvariant("Elteno.DataPanel.updateSearchField({0});", expression);

			ExecuteScript(script);
		}

		/// <summary>
		/// Relational list: when all tables are included, the selection starts from an empty set;
		/// otherwise it starts from a clone, so the model's own set is not changed. The result is
		/// stored as a new immutable set, or null for "all", and the selection anchor is reset when
		/// UpdateSelection asks for it. Column and cube lists: a stale generation is ignored, and
		/// otherwise the source decides which index-to-id mapping and item count are used.
		/// </summary>
		private void UpdateSelection(DataPanel dataPanel, JsonBundle args)
		{
			if (IsFromRelationalTableList(args))
			{
				Logger.Debug("Update relational table selection");
				int itemCount = dataPanel.RelationalStructure.TableHierarchy.Count;

				IndexSet currentSelection = dataPanel.RelationalStructure.IncludeAllTables
						? new IndexSet(itemCount, false)
						: dataPanel.RelationalStructure.SelectedRelationalTableIndexes.IndexSet.Clone();

				bool versionUpdated = UpdateSelection(args, itemCount, ref currentSelection);

				dataPanel.RelationalStructure.SelectedRelationalTableIndexes = currentSelection == null? null: new ImmutableIndexSet(currentSelection);

				if (versionUpdated)
				{
					ResetListBoxSelectionAnchor(relationalTableListBoxId);
				}
			}
			else if (IsFromColumnList(args) || IsFromCubeListBox(args))
			{
				Logger.Debug("Update column selection");
				DataPanelState state;
				if (!TryGetState(args.GetInt("generation", 0), out state))
				{
					Logger.Debug("Abort update column selection. Old generation");
					return;
				}

				SetNewSelection(dataPanel, args, IsFromColumnList(args) ? GetIdColumnFunction(state) : GetIdHierarchyFunction(dataPanel, state), IsFromColumnList(args) ? state.ColumnListState.ColumnCount : state.HierarchyStates[dataPanel.SelectedTable.DocumentNodeId].VisibleItems.Count);
			}
		}

		/// <summary>
		/// Standard order sets the string type's default comparer, and natural order calls
		/// SetNaturalSortOrder; both run under a progress dialog whose cancellation is swallowed.
		/// Custom order opens the sort order dialog and refreshes the extended panel afterwards.
		/// Unknown methods throw ArgumentException, but only after the column has been found.
		/// </summary>
		private void ColumnSortOrder(string method, JsonBundle args)
		{
			DataColumn column;
			if (!TryGetColumn(args, out column))
			{
				return;
			}

			switch (method)
			{
				case "ColumnSortOrderStandard":
					{
						Action<ProgressOperation> action = a =>
						{
							ProgressService progressService = Model.Context.GetService<ProgressService>();
							try
							{
								progressService.ExecuteWithProgress(
									WebControlResources.SortOrder_ProgressTitle,
									WebControlResources.SortOrder_ProgressDescription, a);
							}
							catch (CanceledException)
							{
							}
						};

						action(() => column.Properties.Comparer = DataType.String.DefaultComparer);
						break;
					}
				case "ColumnSortOrderNatural":
					{
						Action<ProgressOperation> action = a =>
						{
							ProgressService progressService = Model.Context.GetService<ProgressService>();
							try
							{
								progressService.ExecuteWithProgress(
									WebControlResources.SortOrder_ProgressTitle,
									WebControlResources.SortOrder_ProgressDescription, a);
							}
							catch (CanceledException)
							{
							}
						};

						action(() => column.Properties.SetNaturalSortOrder());
						break;
					}
				case "ColumnSortOrderCustomSettings":
					{
						dataUserActions.SetSortOrder(column, Dxp.Data.SortOrderDialog.SortChoice.Custom, () => UpdateExtendedDataPanel(false));
						break;
					}
				default:
					throw new ArgumentException("Unknown method: " + method);
			}
		}

		/// <summary>
		/// Method names ending in "Custom" open the formatting editor. Otherwise a settings object
		/// is created for the method, seeded with the column's formatter, and its formatter is
		/// stored under a progress dialog. For integer columns, a date-part formatter is replaced
		/// by the localized number formatter unless the date-part method is chosen. Likewise, a
		/// number formatter is replaced by a QuarterFormatter when it is chosen, so the settings
		/// start from a formatter of the right kind.
		/// </summary>
		private void ColumnFormatting(string method, JsonBundle args)
		{
			DataColumn column;
			if (!TryGetColumn(args, out column))
			{
				return;
			}

			if (method.EndsWith("Custom"))
			{
				dataUserActions.EditColumnFormattingSettings(column, null, () => UpdateExtendedDataPanel(false));
				return;
			}

			DataFormatterBase formatter = column.Properties.Formatter as DataFormatterBase;
			if (column.DataType == DataType.Integer)
			{
				if (formatter is DatePartFormatter && !method.EqualsOrdinal("ColumnFormattingNumberDatePart"))
				{
					formatter = (NumberFormatter)DataType.Integer.CreateLocalizedFormatter();
				}
				else if (formatter is NumberFormatter && method.EqualsOrdinal("ColumnFormattingNumberDatePart"))
				{
					formatter = new QuarterFormatter();
				}
			}

			ProgressService progressService = Model.Context.GetService<ProgressService>();
			try
			{
				progressService.ExecuteWithProgress(
					WebControlResources.Formatting_ProgressTitle,
					WebControlResources.Formatting_ProgressDescription, () =>
					{
						IFormatterSettings settings = DataOverviewUtils.FormatterSettingsCreators[method]();
						settings.SetFormatter(formatter);
						column.Properties.Formatter = (IDataFormatter)settings.GetFormatter();
					});
			}
			catch (CanceledException)
			{
			}
		}

		/// <summary>
		/// The new name is trimmed and the rename goes through the column's own collection.
		/// </summary>
		private void RenameColumn(JsonBundle args)
		{
			DataColumn column;
			if (!TryGetColumn(args, out column))
			{
				return;
			}
			string name = args.GetString("newName", null).Trim();
			column.Context.GetAncestor<DataColumnCollection>().RenameColumn(column, name);
		}

		/// <summary>
		/// Resolves one column. Explicit "tableId" and "columnId" are used when present. Otherwise
		/// a current-generation "ListItem" request from the column or cube list is resolved, and
		/// its first column is used. That means the first selected column when the clicked item was
		/// already selected.
		/// </summary>
		private bool TryGetColumn(JsonBundle args, out DataColumn dataColumn)
		{
			dataColumn = null;
			if (args.TryGetGuid("tableId", out Guid tableId) && args.TryGetGuid("columnId", out Guid columnId))
			{
				DataTable dataTable;
				if (!this.GetService<DataManager>().Tables.TryGetValue(tableId, out dataTable))
				{
					return false;
				}

				return dataTable.Columns.TryGetValue(columnId, out dataColumn);
			}

			DataPanelState state;
			if (!TryGetState(args.GetInt("generation", 0), out state))
			{
				return false;
			}
			if (!IsFromColumnList(args) && !IsFromCubeListBox(args))
			{
				return false;
			}
			else
			{
				IList<DataColumn> dataColumns = args.GetString("type", null) == "ListItem" ? GetDataColumns(state, Model, args) : null;
				if (dataColumns != null && dataColumns.Count > 0)
				{
					dataColumn = dataColumns[0];
					return true;
				}
			}

			return false;
		}
	}
}
