/*
 * Serves the edit-properties panel of a data tables canvas to a web client. Read calls get a
 * snapshot of property rows, grid columns, actions and the column list. Modify calls are applied
 * either to the canvas model or to state kept only in this view. Changes to the active table, its
 * columns and properties, the canvas's tables or its settings schedule an update, which raises an
 * "update" event so the client reads again. The row selection for each property class and the sort
 * order live here, not in the model, and BuildSettings combines them with the snapshot to filter,
 * format, count and sort rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Canvas;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Forms.Data.Canvas.EditProperties;

namespace Elteno.Dxp.Web.Forms.Data.Canvas
{
	internal sealed class EditPropertiesWebView : WebView<DataTablesCanvas>
	{
		public EditPropertiesWebView(DataTablesCanvas dataTablesCanvas)
			: base(dataTablesCanvas)
		{
			// Both keys are filled up front because BuildSettings and SetSelection index the
			// dictionary directly, and a missing class would throw.
			SelectedItems = new Dictionary<DataPropertyClass, HashSet<string>>
			{
				{ DataPropertyClass.Table, new HashSet<string>() },
				{ DataPropertyClass.Column, new HashSet<string>() }
			};

			// The mutable trigger rebuilds its inner trigger through ActiveTableReferenceTrigger_
			// whenever ActiveTable changes, so updates follow the current table rather than the
			// one active at construction.
			var activeTableTrigger = Trigger.CreateMutablePropertyTrigger<DataTable>(Model, DataTablesCanvas.PropertyNames.ActiveTable, ActiveTableReferenceTrigger_);
			var settingsTrigger = Trigger.CreatePropertyTrigger(Model, DataCanvasView.PropertyNames.Settings);

			AddEventHandler(
				() =>
				{
					ScheduleUpdate();
				},
				activeTableTrigger, Model.TablesTrigger, settingsTrigger);
		}

		/// <summary>
		/// Table-tab and column-tab selections are kept apart, so switching tabs leaves each
		/// selection intact.
		/// </summary>
		Dictionary<DataPropertyClass, HashSet<string>> SelectedItems { get; }

		/// <summary>
		/// Null means unsorted: rows keep the order in which the property containers yield them.
		/// </summary>
		EditProperties.SortOrderSettings SortOrderSettings { get; set; }

		protected override void OnUpdateRequired(bool isStreaming)
		{
			UpdateUI();
		}

		/// <summary>
		/// Fires on producer settings, structure changes, changes to the column list, Properties or
		/// Visible changes under any column, and changes to the table's property set.
		/// </summary>
		private static Trigger ActiveTableReferenceTrigger_(DataTable table)
		{
			var columnPropertiesTrigger = Trigger.CreatePropertyTrigger(table.Columns, DataColumnCollection.PropertyNames.Items);
			var visibleTrigger = Trigger.CreateSubTreeTrigger(table.Columns, typeof(DataColumn), DataColumn.PropertyNames.Properties, DataColumn.PropertyNames.Visible);
			var tablePropertiesTrigger = Trigger.CreatePropertyTrigger(table.DataPropertyContainer, DataPropertyContainer.PropertyNames.Properties);
			return Trigger.CreateCompositeTrigger(table.ProducerSettingsTrigger, table.StructureChangedTrigger, columnPropertiesTrigger, visibleTrigger, tablePropertiesTrigger);
		}

		private void UpdateUI()
		{
			TriggerEvent("update");
		}

		/// <summary>
		/// GetInitialState adds both selections and the three search strings to the settings. Any
		/// other method name falls through to the base class.
		/// </summary>
		protected override IReadResult InvokeReadImpl(string method, string args, DataTablesCanvas snapshotNode, ReadContext readContext)
		{
			switch (method)
			{
				case "GetInitialState":
					return new EditProperties.InitialState(
						BuildSettings(snapshotNode),
						SelectedItems[DataPropertyClass.Column].ToArray(),
						SelectedItems[DataPropertyClass.Table].ToArray(),
						snapshotNode.ColumnsSearchString,
						snapshotNode.ColumnPropertySearchString,
						snapshotNode.TablePropertySearchString)
						.AsReadResult();
				case "GetSettings":
					return BuildSettings(snapshotNode).AsReadResult();
			}
			return base.InvokeReadImpl(method, args, snapshotNode, readContext);
		}

		private Settings BuildSettings(DataTablesCanvas snapshotNode)
		{
			// Yields the four cells in the order of the grid columns added below: name,
			// description, data type and value. A null value h shows the empty-string formatter
			// text instead of being formatted.
			string[] Values(IDataPropertyRegistry registry, DataPropertyContainer propertyContainer, DataPropertyClass propertyClass, DataProperty property, object h)
			{
				return new List<string>
				{
					property.Name, property.Description, property.DataType.ToString(),
					h != null ? DataPropertyUtility.FormatExistingPropertyValue(property.Name, h, propertyClass, propertyContainer, registry) : Elteno.Dxp.Data.Properties.Resources.Formatter_EmptyString
				}.ToArray();
			}

			bool IsDataPropertyVisible(DataProperty p, bool columnMode, string propertySearchString)
			{
				if (columnMode ? DataTableOverviewCanvas.HiddenColumnProperties.Contains(p.Name) : DataTableOverviewCanvas.HiddenTableProperties.Contains(p.Name))
				{
					return false;
				}

				// The caller has already trimmed and lower-cased the search string, so this is a
				// case-insensitive substring match; for example, "  Desc " matches a property
				// named "Description".
				if (!string.IsNullOrWhiteSpace(propertySearchString) && !p.Name.ToLower().Contains(propertySearchString))
				{
					return false;
				}

				// Only properties that are user-visible, user-editable, typed, non-binary and
				// single-valued get a row.
				return p.IsUserVisible &&
					p.IsUserEditable &&
					p.DataType != null &&
					p.DataType != DataType.Binary &&
					!p.IsListValued;
			}

			bool columnMode = snapshotNode.CurrentTab == TabMode.ColumnProperties;
			string propertySearchString = (columnMode ? snapshotNode.ColumnPropertySearchString : snapshotNode.TablePropertySearchString).Trim().ToLower();

			bool isFinalDataTableNode = snapshotNode.SelectedNodeIsFinalDataTableNode();
			List<EditProperties.ITableColumn> columnProperties = new List<EditProperties.ITableColumn>();
			List<EditProperties.ITableRow> properties = new List<EditProperties.ITableRow>(); // columnMode ? Column properties : Table properties
			List<EditProperties.ITableAction> actions = new List<EditProperties.ITableAction>();

			// Grid columns and rows are built only for a final table node in edit mode. Otherwise
			// the settings carry empty arrays and no actions.
			if (isFinalDataTableNode && snapshotNode.IsInEditPropertiesMode)
			{
				columnProperties.Add(new EditProperties.ITableColumn(Dxp.Web.WebControlResources.DataCanvas_ItemPropertyName));
				columnProperties.Add(new EditProperties.ITableColumn(Dxp.Web.WebControlResources.DataCanvas_ItemDescription));
				columnProperties.Add(new EditProperties.ITableColumn(Dxp.Web.WebControlResources.DataCanvas_PropertyDataType, null, 100, 0));
				columnProperties.Add(new EditProperties.ITableColumn(Dxp.Web.WebControlResources.DataCanvas_PropertyValue));
				if (snapshotNode.ActiveTable != null)
				{
					var propertyRegistry = ((DocumentNode)snapshotNode.ActiveTable).Context.GetService<IDataPropertyRegistry>();
					var dataPropertyClass = snapshotNode.CurrentTab == TabMode.ColumnProperties ? DataPropertyClass.Column : DataPropertyClass.Table;
					// Counts only listed rows that are selected. A selected name hidden by the
					// search filter is not counted.
					int selectedProperties = 0;

					if (columnMode)
					{
						// With no explicit column selection, the first non-hidden column of the
						// table is shown. A table with no such columns yields no rows.
						var column = snapshotNode.SelectedColumnForEditProperties ?? AvailableColumns(snapshotNode.ActiveTable).FirstOrDefault();
						if (column != null)
						{
							foreach (var p in column.DataPropertyContainer
								.Where(p => IsDataPropertyVisible(p, columnMode, propertySearchString)))
							{
								var h = column.Properties.HasPropertyValue(p.Name) ? column.Properties[p.Name] : null;
								var formattedVals = Values(propertyRegistry, column.DataPropertyContainer, DataPropertyClass.Column, p, h);
								properties.Add(new EditProperties.ITableRow(p.Name, formattedVals));
								if (SelectedItems[dataPropertyClass].Contains(p.Name))
								{
									selectedProperties++;
								}
							}
						}
					}
					else
					{
						foreach (var p in snapshotNode.ActiveTable.DataPropertyContainer
							.Where(p => IsDataPropertyVisible(p, columnMode, propertySearchString)))
						{
							var h = snapshotNode.ActiveTable.Properties.HasPropertyValue(p.Name) ? snapshotNode.ActiveTable.Properties[p.Name] : null;
							var formattedVals = Values(propertyRegistry, snapshotNode.ActiveTable.DataPropertyContainer, DataPropertyClass.Table, p, h);
							properties.Add(new EditProperties.ITableRow(p.Name, formattedVals));
							if (SelectedItems[dataPropertyClass].Contains(p.Name))
							{
								selectedProperties++;
							}
						}
					}
					// The edit action is offered only when exactly one listed row is selected. Two
					// selected rows, or one selected row filtered out by the search, give no
					// action.
					if (selectedProperties == 1)
					{
						actions.Add(new EditProperties.ITableAction(Dxp.Web.WebControlResources.DataTableOverview_EditDataProperty, Dxp.Web.WebControlResources.DataTableOverview_EditDataPropertyTooltip, true));
					}
				}
			}

			// SortByField indexes FormattedCells, whose order matches Values, so 2 sorts by the
			// data type text. Cells are compared naturally under the current thread culture, null
			// cells count as empty, and descending order negates each comparison.
			if (SortOrderSettings != null)
			{
				bool ascending = SortOrderSettings.Order == EditProperties.SortOrder.Ascending;
				int columnIndex = SortOrderSettings.SortByField;
				var comparer = new NaturalStringComparer(System.Threading.Thread.CurrentThread.CurrentCulture);
				properties.Sort((a, b) =>
				{
					int flipSortIfNotAscending(int x) => ascending ? x : -x;
					string aCell = a.FormattedCells[columnIndex] ?? string.Empty;
					string bCell = b.FormattedCells[columnIndex] ?? string.Empty;
					return flipSortIfNotAscending(comparer.Compare(aCell, bCell));
				});
			}

			// The range covers every non-hidden column from index 0, which keeps
			// GetVirtualListOfColumns within the list it indexes.
			int columnCount = snapshotNode.ActiveTable != null ? AvailableColumns(snapshotNode.ActiveTable).Count : 0;
			var virtualListOfColumns = GetVirtualListOfColumns(snapshotNode, 0, columnCount);
			// Falls back to the first available column, the same column whose rows were built in
			// column mode, or to an empty string if there is none.
			string selectedColumnName = snapshotNode.SelectedColumnForEditProperties?.Name ?? virtualListOfColumns?.FirstOrDefault()?.Name ?? string.Empty;

			return new Settings(
				snapshotNode.IsInEditPropertiesMode,
				isFinalDataTableNode,
				columnMode,
				columnProperties.ToArray(),
				properties.ToArray(),
				actions.ToArray(),
				virtualListOfColumns,
				snapshotNode.ActiveTable?.Id ?? Guid.Empty,
				SortOrderSettings,
				selectedColumnName);
		}

		/// <summary>
		/// Used both for the default column and for the column list, so the two agree on which
		/// columns are excluded.
		/// </summary>
		private static List<DataColumn> AvailableColumns(DataTable activeTable)
		{
			return activeTable.Columns.Where(c => !c.ExplicitlyHidden).ToList();
		}

		/// <summary>
		/// Copies id and name for indices startIndex through startIndex+range-1. The caller must
		/// keep that range within the available column count. With no active table the result is an
		/// empty array.
		/// </summary>
		private static IColumn[] GetVirtualListOfColumns(DataTablesCanvas snapshotNode, int startIndex, int range)
		{
			var results = new List<IColumn>();
			if (snapshotNode.ActiveTable != null)
			{
				var availableColumns = AvailableColumns(snapshotNode.ActiveTable);
				for (int i = startIndex; i < startIndex + range; ++i)
				{
					var c = availableColumns[i];
					results.Add(new IColumn(c.Id, c.Name));
				}
			}
			return results.ToArray();
		}

		protected override void InvokeModifyImpl(string method, string args)
		{
			// The method name must match a Command member; otherwise Enum.Parse throws before any
			// state changes.
			Command commandType = (Command)Enum.Parse(typeof(Command), method);
			switch (commandType)
			{
				case Command.SetEditModeEnabled:
					{
						var bundle = JsonBundle.Deserialize(args);
						Model.IsInEditPropertiesMode = bundle.GetBool("enabled", false);
						break;
					}
				case Command.SetColumnSearchString:
					{
						var bundle = JsonBundle.Deserialize(args);
						Model.ColumnsSearchString = bundle.GetString("searchString", string.Empty);
						break;
					}
				case Command.SetColumnPropertySearchString:
					{
						var bundle = JsonBundle.Deserialize(args);
						Model.ColumnPropertySearchString = bundle.GetString("searchString", string.Empty);
						break;
					}
				case Command.SetTablePropertySearchString:
					{
						var bundle = JsonBundle.Deserialize(args);
						Model.TablePropertySearchString = bundle.GetString("searchString", string.Empty);
						break;
					}
				case Command.NavigateToFinalTable:
					if (Model.ActiveTable != null)
					{
						// Makes the active table the selected final data table node, passing
						// Guid.Empty as the third argument.
						Model.SetSelectedDataTableNode(Model.ActiveTable, Model.ActiveTable.Id, Guid.Empty);
					}
					break;
				// Replaces the selection wholesale for the current tab only. Because the selection
				// isn't in the model, no trigger fires, so it raises the update itself and returns
				// without calling base.
				case Command.SetSelection:
					{
						var rowSelection = RowSelection.FromJson(args);
						var dataPropertyClass = Model.CurrentTab == TabMode.ColumnProperties ? DataPropertyClass.Column : DataPropertyClass.Table;
						SelectedItems[dataPropertyClass].Clear();
						SelectedItems[dataPropertyClass].AddRange(rowSelection.SelectedRows);
						UpdateUI();
						return;
					}
				case Command.SetEditColumnTarget:
					if (Model.ActiveTable != null)
					{
						var bundle = JsonBundle.Deserialize(args);
						var columnName = bundle.GetString("columnName", null);
						// An unknown column name sets the target to null, and BuildSettings then
						// falls back to the first available column.
						Model.SelectedColumnForEditProperties = Model.ActiveTable.Columns.TryGetValue(columnName, out var col) ? col : null;
						UpdateUI();
					}
					break;
				// Sort state is view-local, so these commands raise the update themselves and skip
				// the base call.
				case Command.SetSortOrder:
					SortOrderSettings = EditProperties.SortOrderSettings.FromJson(args);
					UpdateUI();
					return;

				case Command.ClearSortOrder:
					SortOrderSettings = null;
					UpdateUI();
					return;
			}
			// Reached only by commands that break out of the switch; commands that return never
			// reach the base class.
			base.InvokeModifyImpl(method, args);
		}
	}
}
