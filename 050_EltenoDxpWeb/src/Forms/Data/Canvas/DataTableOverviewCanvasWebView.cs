/*
 * Serves the web front end of the data table overview canvas. A parent view hands the client its
 * selected tab and the Ids of four child views: a table list, a table-property list, a
 * column-property list and a status bar. Each list child derives from one generic base, which
 * keeps search text, selected row ids and sort order as per-view state. Modify calls change that
 * state or the model, then raise "update", and the client reads fresh settings built from a
 * snapshot. Model triggers registered in the child constructors also raise "update" when tables,
 * columns or properties change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Canvas;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Web;
using Elteno.Dxp.Web.Forms.Data.Canvas;

using static System.FormattableString;

namespace Elteno.Dxp.Web.Forms.Data.Canvas
{
	internal class DataTableOverviewCanvasWebView : NestingWebView<DataTableOverviewCanvas>
	{
		readonly TableListWebView tablesView;
		readonly PropertyListWebView tablePropertiesView;
		readonly PropertyListWebView columnPropertiesView;
		readonly StatusBarWebView statusBarView;
		/// <summary>
		/// Tab last chosen by the client; it starts at the enum's default value and is sent to the
		/// client as an int by GetSettings.
		/// </summary>
		DataTableOverviewSelectedTab selectedTab;

		/// <summary>
		/// The base receives the canvas's active view cast to DataTableOverviewCanvas, so
		/// construction throws InvalidCastException when another view is active.
		/// </summary>
		public DataTableOverviewCanvasWebView(DataCanvasWebViewImpl impl)
			: base((DataTableOverviewCanvas)impl.DataManager.Canvas.ActiveView)
		{
			// Children are registered through AddChild, and their Ids are what GetSettings passes
			// to the client so the script can address each child directly.
			this.tablesView = AddChild(new TableListWebView(this.Model, impl.DataUserActions));
			this.tablePropertiesView = AddChild(new PropertyListWebView(this.Model, DataPropertyClass.Table, impl.DataUserActions));
			this.columnPropertiesView = AddChild(new PropertyListWebView(this.Model, DataPropertyClass.Column, impl.DataUserActions));
			this.statusBarView = AddChild(new StatusBarWebView(this.Model));
		}

		protected override void OnUpdateRequired(bool isStreaming)
		{
			UpdateUI();
		}

		void UpdateUI()
		{
			// Runs client script that re-renders the main view; both model-driven updates and tab
			// changes go through this one call.
			Update("Elteno.Data.Canvas.MainView.update();");
		}

		protected override IReadResult InvokeReadImpl(string method, string args, DataTableOverviewCanvas snapshotNode, WebView<DataTableOverviewCanvas>.ReadContext readContext)
		{
			if (method == "GetSettings")
			{
				// The four child Ids follow the tab in a fixed order, and the client uses them to
				// address each child's read and modify calls.
				return new TableOverviewSettings((int)this.selectedTab, this.tablesView.Id, this.tablePropertiesView.Id, this.columnPropertiesView.Id, this.statusBarView.Id).AsReadResult();
			}

			return base.InvokeReadImpl(method, args, snapshotNode, readContext);
		}

		protected override void InvokeModifyImpl(string method, string args)
		{
			if (method == "SetSelectedTab")
			{
				// Text that does not parse leaves the tab unchanged and triggers no redraw, yet
				// still returns without reaching the base handler.
				if (Enum.TryParse<DataTableOverviewSelectedTab>(args, out var selected))
				{
					this.selectedTab = selected;
					UpdateUI();
				}

				return;
			}

			base.InvokeModifyImpl(method, args);
		}

		/// <summary>
		/// Generic list view: TModel is the listed item, and TColumn and TRow are the shapes sent
		/// to the client; subclasses supply items, columns, ids, rows and actions.
		/// </summary>
		abstract class ListWebView<TModel, TColumn, TRow> : WebView<DataTableOverviewCanvas>
		{
			protected ListWebView(DataTableOverviewCanvas model, IDataUserActions dataUserActions) : base(model)
			{
				this.SearchText = string.Empty;
				// Selection is kept as string identifiers rather than model objects, and it is
				// matched against current items each time it is read.
				this.SelectedItems = new HashSet<string>();
				this.DataUserActions = dataUserActions;
			}

			protected IDataUserActions DataUserActions { get; }
			string SearchText { get; set; }
			HashSet<string> SelectedItems { get; }
			/// <summary>
			/// Null means no sort is applied, so rows keep the order GetItems returns.
			/// </summary>
			SortOrderSettings SortOrderSettings { get; set; }

			protected override void OnUpdateRequired(bool isStreaming)
			{
				UpdateUI();
			}

			protected void UpdateUI()
			{
				TriggerEvent("update");
			}

			/// <summary>
			/// Resolves the stored ids against the currently searched items, so a selected item
			/// hidden by the search is left out. Example: ids "1" and "2" are selected and the
			/// search hides table 2, so only table 1 is returned.
			/// </summary>
			protected HashSet<TModel> GetSelectedItems(DataTableOverviewCanvas snapshotNode)
			{
				var selectedItems = new HashSet<TModel>();

				foreach (var item in GetItems(snapshotNode, this.SearchText))
				{
					if (this.SelectedItems.Contains(GetIdentifier(item)))
					{
						selectedItems.Add(item);
					}
				}

				return selectedItems;
			}

			/// <summary>
			/// Must produce the same strings that GetRow sends as row ids, since SetSelection
			/// returns those ids.
			/// </summary>
			protected abstract string GetIdentifier(TModel item);

			protected override void InvokeModifyImpl(string method, string args)
			{
				switch(method)
				{
					case "SetSearchText":
						this.SearchText = args;
						UpdateUI();
						return;
					case "SetSelection":
						// Replaces the whole selection rather than merging with the previous one.
						var selected = RowSelection.FromJson(args);
						this.SelectedItems.Clear();
						this.SelectedItems.AddRange(selected.SelectedRows);
						UpdateUI();
						return;
					case "SetSortOrder":
						SortOrderSettings = SortOrderSettings.FromJson(args);
						UpdateUI();
						return;
					case "ClearSortOrder":
						// Clearing returns the list to GetItems order on the next read.
						SortOrderSettings = null;
						UpdateUI();
						return;
				}

				base.InvokeModifyImpl(method, args);
			}

			protected override IReadResult InvokeReadImpl(string method, string args, DataTableOverviewCanvas snapshotNode, WebView<DataTableOverviewCanvas>.ReadContext readContext)
			{
				switch(method)
				{
					case "GetInitialState":
						// Bundles the table with the search text and the raw selected ids so the
						// client can restore its state; the ids may include items the search
						// currently hides.
						return new InitialState(BuildTable(snapshotNode, GetItems(snapshotNode, SearchText)), this.SearchText, this.SelectedItems.ToArray()).AsReadResult();
					case "GetSettings":
						return BuildTable(snapshotNode, GetItems(snapshotNode, SearchText)).AsReadResult();
				}

				return base.InvokeReadImpl(method, args, snapshotNode, readContext);
			}

			protected abstract List<TModel> GetItems(DataTableOverviewCanvas snapshotNode, string searchText);
			protected abstract List<ColumnInfo> GetColumns();

			/// <summary>
			/// Every cell value is computed once per item before sorting, so sorting and display
			/// both read the same values.
			/// </summary>
			ITableListSettings BuildTable(DataTableOverviewCanvas snapshotNode, IReadOnlyList<TModel> visibleItems)
			{
				var columns = GetColumns();

				var visibleItemsWithData = new List<(TModel item, List<object> data)>();

				foreach (var item in visibleItems)
				{
					var data = new List<object>();

					visibleItemsWithData.Add((item, data));

					foreach (var col in columns)
					{
						data.Add(col.GetCellValue(item));
					}
				}

				if (this.SortOrderSettings != null)
				{
					// OrderFunc negates comparison results for descending order. Example: a
					// comparer result of 1 becomes -1, which puts that item first.
					var asc = this.SortOrderSettings.Order == SortOrder.Ascending;
					int OrderFunc(int x) => asc ? x : -x;

					// SortByField indexes the list returned by GetColumns, so it must match that
					// column order; in the table list, index 3 is the row count.
					var sortByField = this.SortOrderSettings.SortByField;

					// A column's own Comparer sees the model items, which lets counts sort
					// numerically instead of as text.
					if (columns[sortByField].Comparer != null)
					{
						visibleItemsWithData.Sort((a, b) => OrderFunc(columns[sortByField].Comparer(a.item, b.item)));
					}
					else
					{
						// Without a Comparer, the cell text is compared naturally under the
						// current thread culture, and null cells count as empty strings.
						var comparer = new NaturalStringComparer(Thread.CurrentThread.CurrentCulture);
						visibleItemsWithData.Sort((a, b) =>
						{
							var aVal = a.data[sortByField]?.ToString() ?? "";
							var bVal = b.data[sortByField]?.ToString() ?? "";
							return OrderFunc(comparer.Compare(aVal, bVal));
						});
					}
				}

				// The selection is resolved against a fresh GetItems call, and only the actions,
				// not the rows, depend on it.
				var selected = GetSelectedItems(snapshotNode);
				// Null cells are shown as Resources.Formatter_EmptyString; row ids come from
				// GetIdentifier so selection can round-trip.
				var rows = visibleItemsWithData.Select(r => GetRow(GetIdentifier(r.item), (r.item, r.data.Select(o => o?.ToString() ?? Resources.Formatter_EmptyString).ToArray())));
				var actions = GetActions(snapshotNode, selected);

				// The current sort order is sent with the table so the client can show which
				// column is sorted and in which direction.
				return CreateTable(columns.Select(c => c.Column).ToArray(), rows.ToArray(), actions.ToArray(), this.SortOrderSettings);
			}

			protected abstract TRow GetRow(string id, (TModel Model, string[] Data) row);
			protected abstract List<ITableAction> GetActions(DataTableOverviewCanvas snapshotNode, HashSet<TModel> selectedItems);
			protected abstract ITableListSettings CreateTable(TColumn[] columns, TRow[] rows, ITableAction[] actions, SortOrderSettings sortOrderSettings);

			/// <summary>
			/// Pairs a client column with a cell getter and an optional model comparer; when
			/// Comparer is null, sorting falls back to the cell text.
			/// </summary>
			protected struct ColumnInfo
			{
				public TColumn Column { get; set; }
				public Func<TModel, object> GetCellValue { get; set; }
				public Comparison<TModel> Comparer { get; set; }
			}
		}

		/// <summary>
		/// Lists data tables, each identified by its table Id.
		/// </summary>
		class TableListWebView : ListWebView<DataTable, ITableColumn, ITableRow>
		{
			public TableListWebView(DataTableOverviewCanvas model, IDataUserActions dataUserActions) : base(model, dataUserActions)
			{
				var tables = model.AllTables;

				// These four triggers cover added or removed tables, changes to a table's name,
				// row count or properties, and changes to column collections and column producers.
				var tablesNameTrigger = Trigger.CreatePropertyTrigger(tables, DataTableCollection.PropertyNames.Items);
				var tableSubtreeTrigger = Trigger.CreateSubTreeTrigger(tables, typeof(DataTable), DataTable.PropertyNames.Name, DataTable.PropertyNames.RowCount, DataTable.PropertyNames.Properties);
				var columnsTrigger = Trigger.CreateSubTreeTrigger(tables, typeof(DataColumnCollection), DataColumnCollection.PropertyNames.Items);
				var tableColumnsTrigger = Trigger.CreateSubTreeTrigger(tables, typeof(DataColumnProducer), DataColumnProducer.PropertyNames.Columns);

				this.AddEventHandler(this.UpdateUI, Trigger.CreateCompositeTrigger(tablesNameTrigger, tableSubtreeTrigger, columnsTrigger, tableColumnsTrigger));
			}

			protected override void InvokeModifyImpl(string method, string args)
			{
				switch (method)
				{
					case ActionsAndCommands.NavigateTo:
						// Args carry a JSON table identifier; an id that no longer exists is
						// ignored.
						NavigateTo(IDataTableIdentifier.FromJson(args));
						return;
					case ActionsAndCommands.DeleteDataTables:
						var selected = GetSelectedItems(this.Model);
						// Deleting every table is refused, so a document always keeps at least one
						// table; a partial selection is deleted in one call.
						if (selected.Count != this.Model.AllTables.Count) //Needed to prevent a document with 0 tables.
						{
							this.Model.DeleteDataTables(selected);
						}

						return;
					case ActionsAndCommands.ReloadLinkedData:
						// Only selected tables that report they can reload are passed on, and the
						// visible selection is filtered lazily.
						this.DataUserActions.ReloadLinkedData(GetSelectedItems(this.Model).Where(dt => dt.CanReloadLinkedData()));
						return;
					case ActionsAndCommands.ReloadAllData:
						this.DataUserActions.ReloadAllData(GetSelectedItems(this.Model).Where(dt => dt.CanReloadAllData()));
						return;
				}

				base.InvokeModifyImpl(method, args);
			}

			private void NavigateTo(IDataTableIdentifier id)
			{
				if (Model.AllTables.TryGetValue(id.Id, out var dataTable))
				{
					// Makes the table the active table of the enclosing DataCanvas.
					Model.Context.GetAncestor<DataCanvas>().ActiveTable = dataTable;
				}
			}

			protected override List<DataTable> GetItems(DataTableOverviewCanvas snapshotNode, string searchText)
			{
				return snapshotNode.GetTables(searchText).ToList();
			}

			protected override string GetIdentifier(DataTable item)
			{
				return item.Id.ToString();
			}

			protected override List<ColumnInfo> GetColumns()
			{
				var columns = new List<ColumnInfo>();

				// The name column carries a NavigateTo link, so clicking a name sends that command
				// with the table's identifier.
				columns.Add(new ColumnInfo
				{
					Column = new ITableColumn(WebControlResources.DataCanvas_ItemName, false, null, new ILink(ActionsAndCommands.NavigateTo, WebControlResources.DataTableOverview_NavigateToDataTable), 200),
					GetCellValue = t => t.Name,
				});

				columns.Add(new ColumnInfo
				{
					Column = new ITableColumn(WebControlResources.DataCanvas_ItemDescription, false, null, null, 200),
					GetCellValue = t => t.Properties.Description,
				});

				columns.Add(new ColumnInfo
				{
					Column = new ITableColumn(WebControlResources.DataCanvas_TableColumnCount, true, null, null, 100, 0),
					GetCellValue = t => t.Columns.Count,
					Comparer = (a, b) => Comparer<int>.Default.Compare(a.Columns.Count, b.Columns.Count)
				});

				// External tables show a text label instead of a count, and RowCountComparison
				// orders them separately from that label.
				columns.Add(new ColumnInfo
				{
					Column = new ITableColumn(WebControlResources.DataCanvas_TableRowCount, true, null, null, 100, 0),
					GetCellValue = t => t.IsExternal ? WebControlResources.DataTableOverview_RowCountForExternalTables : (object)t.RowCount,
					Comparer = RowCountComparison
				});

				columns.Add(new ColumnInfo
				{
					Column = new ITableColumn(WebControlResources.DataCanvas_MemoryUsage, true, WebControlResources.DataCanvas_MemoryUsageTooltip, null, 150, 0),
					GetCellValue = t => t.IsExternal ? WebControlResources.DataTableOverview_RowCountForExternalTables : ByteMeasureConverter.Convert(t.ApproximateMemoryUsage()),
					Comparer = new MemoryUsageComparer().Compare
				});

				return columns;
			}

			/// <summary>
			/// External tables count as int.MaxValue rows, so they sort after internal tables in
			/// ascending order. Example: an internal table with 500 rows compared to an external
			/// one gives -1.
			/// </summary>
			static int RowCountComparison(DataTable a, DataTable b)
			{
				if (ReferenceEquals(a, b))
				{
					return 0;
				}

				return Comparer<int>.Default.Compare(!a.IsExternal ? a.RowCount : int.MaxValue, !b.IsExternal ? b.RowCount : int.MaxValue);
			}

			/// <summary>
			/// A new instance is created on each GetColumns call, so each size is computed at most
			/// once per sort and not kept across updates. Entries are keyed by reference, and
			/// external tables are never cached because they map straight to long.MaxValue.
			/// </summary>
			private class MemoryUsageComparer
			{
				readonly Dictionary<DataTable, long> cache = new Dictionary<DataTable, long>(ReferenceEqualityComparer<DataTable>.Default);

				long GetSize(DataTable table)
				{
					if (table.IsExternal) return long.MaxValue;

					if (!this.cache.TryGetValue(table, out var size))
					{
						size = table.ApproximateMemoryUsage();
						this.cache.Add(table, size);
					}

					return size;
				}
				public int Compare(DataTable a, DataTable b)
				{
					if (ReferenceEquals(a, b))
					{
						return 0;
					}

					return Comparer<long>.Default.Compare(GetSize(a), GetSize(b));
				}
			}

			protected override ITableRow GetRow(string id, (DataTable Model, string[] Data) row)
			{
				return new ITableRow(id, row.Data);
			}

			private static class ActionsAndCommands
			{
				public const string NavigateTo = "NavigateTo";
				public const string ReloadLinkedData = "ReloadLinkedData";
				public const string ReloadAllData = "ReloadAllData";
				public const string DeleteDataTables = "DeleteDataTables";
			}

			protected override List<ITableAction> GetActions(DataTableOverviewCanvas snapshotNode, HashSet<DataTable> selectedItems)
			{
				var actions = new List<ITableAction>();

				// With nothing selected, the client gets no actions at all.
				if (selectedItems.Count == 0)
				{
					return actions;
				}

				// Reload is enabled if any selected table can reload; the matching modify handler
				// then passes on only the tables that can.
				var canReloadLinkedData = selectedItems.Any(dt => dt.CanReloadLinkedData());
				actions.Add(new ITableAction(WebControlResources.DataTableOverview_ReloadLinkedData, canReloadLinkedData ? WebControlResources.DataTableOverview_ReloadLinkedDataTooltip : WebControlResources.DataTableOverview_ReloadLinkedDataDisabledTooltip, canReloadLinkedData, ActionsAndCommands.ReloadLinkedData));

				var canReloadAllData = selectedItems.Any(dt => dt.CanReloadAllData());
				actions.Add(new ITableAction(WebControlResources.DataTableOverview_ReloadAllData, canReloadAllData ? WebControlResources.DataTableOverview_ReloadAllDataTooltip : WebControlResources.DataTableOverview_ReloadAllDataDisabledTooltip, canReloadAllData, ActionsAndCommands.ReloadAllData));

				// Delete is enabled only while some table stays unselected, matching the guard in
				// the DeleteDataTables handler; a confirmation dialog is attached either way.
				var canDeleteDataTables = selectedItems.Count < snapshotNode.AllTables.Count;
				actions.Add(new ITableAction(WebControlResources.DataCanvas_DeleteItem, canDeleteDataTables ? WebControlResources.DataTableOverview_DeleteDataTablesTooltip : WebControlResources.DataTableOverview_DeleteDataTablesDisabledTooltip, canDeleteDataTables, ActionsAndCommands.DeleteDataTables, new IConfirmationDialogSettings(WebControlResources.DataTableOverview_DeleteDataTablesConfirmationDialogTitle, WebControlResources.DataTableOverview_DeleteDataTablesConfirmationDialogText)));

				return actions;
			}

			protected override ITableListSettings CreateTable(ITableColumn[] columns, ITableRow[] rows, ITableAction[] actions, SortOrderSettings sortOrderSettings)
			{
				return new ITableListSettings(columns, rows, actions, sortOrderSettings);
			}
		}

		/// <summary>
		/// Lists the properties of one DataPropertyClass, each identified by its DocumentNodeId.
		/// </summary>
		class PropertyListWebView : ListWebView<DataProperty, ITableColumn, ITableRow>
		{
			private readonly DataPropertyClass propertyClass;

			public PropertyListWebView(DataTableOverviewCanvas model, DataPropertyClass propertyClass, IDataUserActions dataUserActions) : base(model, dataUserActions)
			{
				this.propertyClass = propertyClass;

				// Triggers watch the sub-registry's property list and each property's name,
				// description and value.
				var registry = model.PropertyRegistry.GetSubRegistry(this.propertyClass);
				var registryPropertiesTrigger = Trigger.CreatePropertyTrigger(registry, DataPropertyRegistry.SubRegistry.PropertyNames.Properties);
				var propertiesTrigger = Trigger.CreateSubTreeTrigger(registry, typeof(DataProperty), DataProperty.PropertyNames.Name, DataProperty.PropertyNames.Description, DataProperty.PropertyNames.Value);

				this.AddEventHandler(this.UpdateUI, Trigger.CreateCompositeTrigger(registryPropertiesTrigger, propertiesTrigger));
			}

			private static class Actions
			{
				public const string EditProperty = "EditProperty";
				public const string DeleteProperties = "DeleteProperties";
			}

			protected override void InvokeModifyImpl(string method, string args)
			{
				switch (method)
				{
					case Actions.DeleteProperties:
						// Passes every visible selected property; deletability only affects
						// whether GetActions enables this action.
						Model.DeleteProperties(this.propertyClass, GetSelectedItems(this.Model));
						return;
					case Actions.EditProperty:
						// Proceeds only when exactly one visible selected property is editable.
						// Example: two editable properties selected gives no edit.
						var selected = GetSelectedItems(this.Model).Where(IsEditable).ToList();
						if (selected.Count == 1)
						{
							this.DataUserActions.EditDataProperty(selected[0], this.propertyClass);
						}
						return;
				}

				base.InvokeModifyImpl(method, args);
			}

			protected override List<DataProperty> GetItems(DataTableOverviewCanvas snapshotNode, string searchText)
			{
				return snapshotNode.GetProperties(this.propertyClass, searchText).ToList();
			}

			protected override string GetIdentifier(DataProperty item)
			{
				return item.DocumentNodeId.ToString();
			}

			protected override List<ColumnInfo> GetColumns()
			{
				var columns = new List<ColumnInfo>();

				columns.Add(new ColumnInfo
				{
					Column = new ITableColumn(WebControlResources.DataCanvas_ItemName, false, null, null, 200),
					GetCellValue = p => p.Name,
				});

				columns.Add(new ColumnInfo
				{
					Column = new ITableColumn(WebControlResources.DataCanvas_ItemDescription, false, null, null, 200),
					GetCellValue = p => p.Description,
				});

				columns.Add(new ColumnInfo
				{
					Column = new ITableColumn(WebControlResources.DataCanvas_PropertyDataType, false, null, null, 100, 0),
					GetCellValue = p => p.IsListValued ? Localization.Format(Resources.ListValuesPropertyType, p.DataType.Name) : p.DataType.Name
				});

				columns.Add(new ColumnInfo
				{
					Column = new ITableColumn(WebControlResources.DataCanvas_PropertyDefaultValue, false, null, null),
					GetCellValue = p => p.Value != null ? DataPropertyUtility.FormatDefaultPropertyValue(p) : Resources.Formatter_EmptyString
				});

				return columns;
			}

			protected override ITableRow GetRow(string id, (DataProperty Model, string[] Data) row)
			{
				return new ITableRow(id, row.Data);
			}

			static bool IsEditable(DataProperty property)
			{
				return property.IsUserEditable;
			}

			protected override List<ITableAction> GetActions(DataTableOverviewCanvas snapshotNode, HashSet<DataProperty> selectedItems)
			{
				var actions = new List<ITableAction>();
				if (selectedItems.Count == 0)
				{
					return actions;
				}

				// Edit starts enabled only for a single selection and Delete for any non-empty
				// one, and the loop clears either flag if any item fails its check. Example: two
				// editable properties selected leave canEdit false, with the second disabled
				// tooltip.
				var canEdit = selectedItems.Count == 1;
				var canDelete = selectedItems.Count >= 1;
				foreach (var selected in selectedItems)
				{
					if (!IsEditable(selected))
					{
						canEdit = false;
					}

					if (!selected.IsDeletable)
					{
						canDelete = false;
					}
				}

				actions.Add(new ITableAction(WebControlResources.DataTableOverview_EditDataProperty, canEdit ? WebControlResources.DataTableOverview_EditDataPropertyTooltip : (selectedItems.Count == 1 ? WebControlResources.DataTableOverview_EditDataPropertyDisabledTooltip1 : WebControlResources.DataTableOverview_EditDataPropertyDisabledTooltip2), canEdit, Actions.EditProperty));
				actions.Add(new ITableAction(WebControlResources.DataCanvas_DeleteItem, canDelete ? WebControlResources.DataTableOverview_DeleteDataPropertiesTooltip : WebControlResources.DataTableOverview_DeleteDataPropertiesDisabledTooltip, canDelete, Actions.DeleteProperties, new IConfirmationDialogSettings(WebControlResources.DataTableOverview_DeleteDataPropertiesConfirmationDialogTitle, WebControlResources.DataTableOverview_DeleteDataPropertiesConfirmationDialogText)));

				return actions;
			}

			protected override ITableListSettings CreateTable(ITableColumn[] columns, ITableRow[] rows, ITableAction[] actions, SortOrderSettings sortOrderSettings)
			{
				return new ITableListSettings(columns, rows, actions, sortOrderSettings);
			}
		}

		/// <summary>
		/// Shows counts of tables and of table and column properties, refreshing when the table
		/// collection or either registry's property list changes.
		/// </summary>
		class StatusBarWebView : WebView<DataTableOverviewCanvas>
		{
			public StatusBarWebView(DataTableOverviewCanvas model) : base(model)
			{
				var tablesProperties = model.PropertyRegistry.GetSubRegistry(DataPropertyClass.Table);
				var columnsProperties = model.PropertyRegistry.GetSubRegistry(DataPropertyClass.Column);

				var tablesListTrigger = Trigger.CreatePropertyTrigger(model.AllTables, DataTableCollection.PropertyNames.Items);
				var registryTablesPropertiesTrigger = Trigger.CreatePropertyTrigger(tablesProperties, DataPropertyRegistry.SubRegistry.PropertyNames.Properties);
				var registryColumnsPropertiesTrigger = Trigger.CreatePropertyTrigger(columnsProperties, DataPropertyRegistry.SubRegistry.PropertyNames.Properties);

				this.AddEventHandler(this.UpdateUI, Trigger.CreateCompositeTrigger(tablesListTrigger, registryTablesPropertiesTrigger, registryColumnsPropertiesTrigger));
			}

			protected override void OnUpdateRequired(bool isStreaming)
			{
				UpdateUI();
			}

			private void UpdateUI()
			{
				TriggerEvent("update");
			}

			protected override IReadResult InvokeReadImpl(string method, string args, DataTableOverviewCanvas snapshotNode, WebView<DataTableOverviewCanvas>.ReadContext readContext)
			{
				if (method == "GetSettings")
				{
					return GetSettings(snapshotNode).AsReadResult();
				}

				return base.InvokeReadImpl(method, args, snapshotNode, readContext);
			}

			static StatusBarSettings GetSettings(DataTableOverviewCanvas snapshotNode)
			{
				var numTables = snapshotNode.AllTables.Count;
				// Counts come from GetProperties with a null search, independent of any list
				// view's search text.
				var numTableProperties = snapshotNode.GetProperties(DataPropertyClass.Table, null).Count();
				var numColumnProperties = snapshotNode.GetProperties(DataPropertyClass.Column, null).Count();

				return new StatusBarSettings(numTables, numTableProperties, numColumnProperties);
			}
		}
	}
}
