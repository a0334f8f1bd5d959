/*
 * Holds the server-side state of a dialog that builds a new hierarchy column on a data table or
 * edits an existing one. Two lists of DataTableItem are kept: columns that can still be picked,
 * and the ordered hierarchy levels. Browser calls to InvokeModifyImpl move items between the
 * lists, reorder levels, search and switch tables, then push the new counts back as script calls.
 * InvokeReadImpl serves the initial settings and paged slices of either list. Saving turns the
 * level list into HierarchyData, checks the name, and adds or rewrites the column under the
 * progress service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Application.Visuals.SelectColumns;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Hierarchies;
using Elteno.Dxp.Data.VirtualColumns;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Json;
using DataColumn = Elteno.Dxp.Data.DataColumn;
using System.Reflection;

namespace Elteno.Dxp.Web
{
	/// <summary>
	/// Dialog view whose model is the DataManager; the constructor fills both lists before the
	/// client asks for anything.
	/// </summary>
	internal class AddHierarchyWebView : DialogWebView<Dxp.Data.DataManager>
	{
		/// <summary>
		/// One list row as sent to the client; Index is the row's position in its source list, and
		/// the client sends these positions back as Selection ranges.
		/// </summary>
		internal class AvailableColumn
		{
			public string ColumnName { get; set; }
			public int Index { get; set; }
			public bool IsDatePart { get; set; }
			public bool Selected { get; set; }
		}
		/// <summary>
		/// Payload deserialized from the JSON of every read and modify call; each method reads only
		/// the fields it needs, and the rest keep their defaults.
		/// </summary>
		internal class Arguments
		{
			public string[] ColumnNames { get; set; }
			public string HierarchyName { get; set; }
			public int High { get; set; }
			public int Low { get; set; }
			public string SearchExpression { get; set; }
			public string TableId { get;set; }
			public ListSelection[] Selection { get; set; }
		}
		/// <summary>
		/// Inclusive index range, so Low 2 and High 4 covers three rows of whichever list the call
		/// targets.
		/// </summary>
		internal class ListSelection
		{
			public int Low { get; set; }
			public int High { get; set; }
		}
		/// <summary>
		/// Table entry for the table picker; TotalColumns counts only columns that pass the include
		/// predicate when the snapshot has tables.
		/// </summary>
		internal class AvailableTable
		{
			public Guid Id { get; set; }
			public bool IsActive { get; set; }
			public string Name { get; set; }
			public int TotalColumns { get; set; }
		}
		/// <summary>
		/// Result of name validation; ErrorMessage is left null when IsValid is true.
		/// </summary>
		internal class NameValidity
		{
			public bool IsValid { get; set; }
			public string ErrorMessage { get; set; }
		}

		/// <summary>
		/// Columns that can still be added, narrowed by the last search; the handlers keep it free
		/// of items that are already in hierarchyDataColumns.
		/// </summary>
		List<DataTableItem> availableColumns;
		/// <summary>
		/// Hierarchy levels, top level first; this order is the order of the HierarchyData used to
		/// build the expression.
		/// </summary>
		List<DataTableItem> hierarchyDataColumns;
		/// <summary>
		/// True to create a column, false to edit one; it decides which of SaveHierarchy or
		/// EditHierarchy is accepted and how the name is validated.
		/// </summary>
		private readonly bool newMode;
		private DataTable dataTable;
		/// <summary>
		/// Name shown in the dialog: the parsed alias on the edit path, otherwise a unique default
		/// name for the current table.
		/// </summary>
		private string originalHierarchyName;
		/// <summary>
		/// Set only on the edit path; EditHierarchy looks the column up by this name.
		/// </summary>
		private readonly string selectedColumnName;
		/// <summary>
		/// Null unless a table id was passed in or ChangeActiveTable found a table; read calls use
		/// it to find the same table in the snapshot.
		/// </summary>
		private string currentTableId;

		public AddHierarchyWebView(Dxp.Data.DataManager dataManager, DocumentView currentView, bool newMode, string hierarchyExpression, string tableId, string selectedColumnName, string[] selectedHierarchyParts) : base(dataManager)
		{
			this.newMode = newMode;
			var document = dataManager.Context.GetService<Document>();

			using (DocumentView.BeginUse(currentView))
			{
				// An explicit table id wins; First throws if no table has that id.
				if (!String.IsNullOrEmpty(tableId) && dataManager.Tables?.Count > 0)
				{
					currentTableId = tableId;
					dataTable = dataManager.Tables.First(t => t.Id.ToString() == tableId);
				}
				else
				{
					// Without a table id, the active page table is used, or the default table
					// reference when no Document service is present.
					dataTable = document?.PageManager.ActiveTable ?? dataManager.Tables.DefaultTableReference;
				}

				availableColumns = GetAvailableColumns(string.Empty, dataTable, columnIncludePredicate);
				hierarchyDataColumns = new List<DataTableItem>();

				// The edit path also runs in new mode whenever a hierarchy expression is supplied.
				if (!string.IsNullOrEmpty(hierarchyExpression) || !newMode)
				{
					this.selectedColumnName = selectedColumnName;
					originalHierarchyName = HierarchyExpressionParsed.Create(hierarchyExpression).Alias;
					List<HierarchyData> lstHierarchyParts = CreateHierarchyParts(hierarchyExpression);
					if (lstHierarchyParts.Count > 0)
					{
						foreach (var part in lstHierarchyParts)
						{
							DataTableItem item = CreateDataTableColumn(part);
							if (item != null)
							{
								hierarchyDataColumns.Add(item);
								// Matching is by ToString text. Parts whose column no longer
								// exists come back as null and are dropped silently.
								availableColumns = availableColumns.FindAll(x => x.ToString() != item.ToString()); //Remove from availableColumns
							}
						}
					}
				}
				else
				{
					// In new mode the default name is made unique among the table's columns, and
					// any preselected parts are moved across by their text.
					originalHierarchyName = dataTable.Columns.CreateUniqueName(WebControlResources.AddHierarchyWebView_DefaultHierarchyName);
					if (selectedHierarchyParts != null)
					{
						AddHierarchyDataColumns(ref availableColumns, ref hierarchyDataColumns, selectedHierarchyParts);
					}
				}

			}
		}

		protected override void GetInitializationScriptCore(StringBuilder scriptBuilder, Dxp.Data.DataManager snapshotNode)
		{
			// newMode is lowercased so that it becomes a JavaScript true or false literal.
			scriptBuilder.AppendFormat("Elteno.Application.AddHierarchyControl.initialize('{0}', {1});", Id, newMode.ToString().ToLower());
		}

		/// <summary>
		/// Accepts only simple data types; for a DataColumn it also rejects cube measures, named
		/// sets and dynamic named sets.
		/// </summary>
		private readonly Predicate<IDataColumn> columnIncludePredicate = delegate (IDataColumn column)
		{
			bool includeColumn = true;
			var dataColumn = column as DataColumn;
			if (dataColumn!=null)
			{
				includeColumn = !dataColumn.Values.IsCubeMeasure && !dataColumn.Values.IsNamedSet && !dataColumn.Values.IsDynamicNamedSet;
			}
			return column.Properties.DataType.IsSimple && includeColumn;
		};

		/// <summary>
		/// Returns a new list on each call; the three scratch collections are created for the
		/// adapter call and then discarded.
		/// </summary>
		internal static List<DataTableItem> GetAvailableColumns(string searchPattern, DataTable activeTable, Predicate<IDataColumn> columnIncludePredicate)
		{
			List<DataTableItem> directColumns = new List<DataTableItem>();
			List<DataTableItem> derivedColumns = new List<DataTableItem>();
			Set<DataTableItem> virtualColumnsBroken = new Set<DataTableItem>();
			return new List<DataTableItem>(SelectColumnsAdapter.GetAvailableColumns(searchPattern, activeTable, columnIncludePredicate, directColumns, derivedColumns, virtualColumnsBroken, (IEnumerable<VirtualColumn>)null, false, true, false));
		}

		/// <summary>
		/// Checks run in order: empty name, name rejected by NameString, unchanged name in edit
		/// mode, then a clash with an existing column. For example, renaming an edited hierarchy
		/// "Geo" to "GEO" passes at the third check, because the comparison ignores case, even
		/// though that column exists. A null name throws at Length.
		/// </summary>
		internal static NameValidity ValidateHierarchyName(string hierarchyName, DataColumnCollection columns, bool newMode, string originalName)
		{
			if (hierarchyName.Length == 0)
			{
				return new NameValidity() { IsValid = false, ErrorMessage = WebControlResources.AddHierarchyWebView_HierarchyEmptyNameErrorMessage };
			}
			else if (!NameString.IsValidName(hierarchyName))
			{
				return new NameValidity() { IsValid = false, ErrorMessage = WebControlResources.AddHierarchyWebView_HierarchyTooLongNameErrorMessage };
			}
			else if (!newMode && hierarchyName.ToUpperInvariant().Equals(originalName.ToUpperInvariant()))
			{
				return new NameValidity() { IsValid = true };
			}
			else if (!columns.IsValidName(hierarchyName))
			{
				return new NameValidity() { IsValid = false, ErrorMessage = WebControlResources.AddHierarchyWebView_HierarchyExistNameErrorMessage };
			}
			else
			{
				return new NameValidity() { IsValid = true };
			}
		}

		/// <summary>
		/// Each part is matched against the available items by ToString. A name with no match is
		/// skipped; a repeated name finds nothing the second time, because the first match was
		/// removed.
		/// </summary>
		internal static void AddHierarchyDataColumns(ref List<DataTableItem> availableColumns, ref List<DataTableItem> hierarchyDataColumns, string[] selectedHierarchyParts)
		{
			foreach (var selectedHierarchyPart in selectedHierarchyParts)
			{
				DataTableItem column = availableColumns.FirstOrDefault(c => c.ToString() == selectedHierarchyPart);
				if (column != null)
				{
					availableColumns.Remove(column);
					hierarchyDataColumns.Add(column);
				}
			}
		}

		/// <summary>
		/// Produces one HierarchyData per level expression, in the expression's level order.
		/// </summary>
		internal static List<HierarchyData> CreateHierarchyParts(string hierarchyExpression)
		{
			List<HierarchyData> hierarchyParts = new List<HierarchyData>();
			foreach (var columnExpression in HierarchyExpressionParsed.Create(hierarchyExpression).LevelExpressions)
			{
				HierarchyData hierarchyPart = CreateHierarchyPart(columnExpression);
				hierarchyParts.Add(hierarchyPart);
			}
			return hierarchyParts;
		}

		/// <summary>
		/// When there is exactly one method name, it is matched against the TimeHierarchyLevel
		/// names ignoring case, so "month" gives Month; a name that matches nothing falls back to
		/// DayOfMonth. Zero or several method names give a plain column level.
		/// </summary>
		internal static HierarchyData CreateHierarchyPart(ColumnExpressionParsed columnExpression)
		{
			HierarchyData hierarchyPart;
			if (columnExpression.MethodNames.Count == 1)
			{
				TimeHierarchyLevel timeLevel = TimeHierarchyLevel.DayOfMonth;
				foreach (string value in Enum.GetNames(typeof(TimeHierarchyLevel)))
				{
					if (value.Equals(new List<string>(columnExpression.MethodNames)[0], StringComparison.OrdinalIgnoreCase))
					{
						timeLevel = (TimeHierarchyLevel)Enum.Parse(typeof(TimeHierarchyLevel), value);
						break;
					}
				}
				hierarchyPart = new HierarchyData(columnExpression.FirstColumnNameQualified.Name, timeLevel);
			}
			else
			{
				hierarchyPart = new HierarchyData(columnExpression.FirstColumnNameQualified.Name);
			}

			return hierarchyPart;
		}


		/// <summary>
		/// Builds default levels from the filter's selected columns that belong to the table: a
		/// Date or DateTime column expands to Year, Month and DayOfMonth, a Time column to Hour,
		/// Minute and Second, and any other column gives one level.
		/// </summary>
		public static List<HierarchyData> GetHierarchyParts(FilterHandle handle, DataTable dataTable)
		{
			var hierarchyDatas = new List<HierarchyData>();
			foreach (var item in handle.Container.SelectedColumns(false))
			{
				if (item.Context.IsDescendantOf(dataTable))
				{
					if (item.Properties.DataType == Dxp.Data.DataType.Date || item.Properties.DataType == Dxp.Data.DataType.DateTime)
					{
						hierarchyDatas.Add(new HierarchyData(item.Name, TimeHierarchyLevel.Year));
						hierarchyDatas.Add(new HierarchyData(item.Name, TimeHierarchyLevel.Month));
						hierarchyDatas.Add(new HierarchyData(item.Name, TimeHierarchyLevel.DayOfMonth));
					}
					else if (item.Properties.DataType == Dxp.Data.DataType.Time)
					{
						hierarchyDatas.Add(new HierarchyData(item.Name, TimeHierarchyLevel.Hour));
						hierarchyDatas.Add(new HierarchyData(item.Name, TimeHierarchyLevel.Minute));
						hierarchyDatas.Add(new HierarchyData(item.Name, TimeHierarchyLevel.Second));
					}
					else
					{
						hierarchyDatas.Add(new HierarchyData(item.Name));
					}
				}
			}

			return hierarchyDatas;
		}

		protected override void InvokeModifyImpl(string method, string args)
		{
			// The arguments are deserialized before dispatch, even for methods that use none of
			// their fields.
			var arguments = JsonSerializer.Deserialize<Arguments>(args);

			if (method.EqualsOrdinal("CloseDialog"))
			{
				OnDialogClosed();
			}
			else if (method.EqualsOrdinal("AddHierarchyColumn"))
			{
				// Selected ranges index into availableColumns, and the chosen items are appended
				// after the existing levels.
				List<DataTableItem> columnsToMove = GetColumnSelection(availableColumns, arguments.Selection);

				hierarchyDataColumns.AddRange(columnsToMove);

				availableColumns = availableColumns.Where(ac => !columnsToMove.Contains(ac)).ToList();

				SendUpdate();
			}
			else if (method.EqualsOrdinal("RemoveHierarchyColumn"))
			{
				List<DataTableItem> columnsToMove = GetColumnSelection(hierarchyDataColumns, arguments.Selection);

				hierarchyDataColumns = hierarchyDataColumns.Where(ac => !columnsToMove.Contains(ac)).ToList();

				// The available list is rebuilt from the table with the current search, so a
				// removed level shows up again only if it matches that search.
				availableColumns = GetAvailableColumns(arguments.SearchExpression, dataTable, columnIncludePredicate);
				availableColumns = availableColumns.Where(c => !hierarchyDataColumns.Contains(c)).ToList(); //remove existing ones

				SendUpdate();
			}
			else if (method.EqualsOrdinal("MoveUpHierarchyColumn"))
			{
				// Ranges run in ascending Low order, and each index in a range swaps with the one
				// above it; index 0 is skipped. For example, A,B,C,D with range 1..2 gives B,A,C,D
				// and then B,C,A,D, so B and C move up one place.
				foreach (ListSelection selection in arguments.Selection.OrderBy(selection => selection.Low))
					for (int i = selection.Low; i >= 1 && i < hierarchyDataColumns.Count && i <= selection.High; i ++)
					{
						var column = hierarchyDataColumns[i - 1];
						hierarchyDataColumns[i - 1] = hierarchyDataColumns[i];
						hierarchyDataColumns[i] = column;
					}
				SendUpdate();

			}
			else if (method.EqualsOrdinal("MoveDownHierarchyColumn"))
			{
				// This mirrors move-up: ranges run by descending High, each index swaps with the
				// one below it, and the last index is skipped. For example, A,B,C,D with range
				// 1..2 gives A,B,D,C and then A,D,B,C.
				foreach (ListSelection selection in arguments.Selection.OrderByDescending(selection => selection.High))
					for (int i = selection.High; i >= 0 && i < hierarchyDataColumns.Count - 1 && i >= selection.Low; i --)
					{
						var column = hierarchyDataColumns[i + 1];
						hierarchyDataColumns[i + 1] = hierarchyDataColumns[i];
						hierarchyDataColumns[i] = column;
					}
				SendUpdate();
			}
			else if (method.EqualsOrdinal("ChangeActiveTable"))
			{
				var table = Model.Tables.FirstOrDefault(x => x.Id.ToString() == arguments.TableId);
				// An unknown table id leaves all state as it was, but the client is still sent an
				// update.
				if (table != null)
				{
					dataTable = table;
					currentTableId = dataTable.Id.ToString();
					availableColumns = GetAvailableColumns(arguments.SearchExpression, dataTable, columnIncludePredicate);
					// Levels belong to one table, so switching tables clears them and resets the
					// name to a fresh default for the new table.
					hierarchyDataColumns.Clear();
					originalHierarchyName = dataTable.Columns.CreateUniqueName(WebControlResources.AddHierarchyWebView_DefaultHierarchyName);
				}
				SendUpdateOnTableChange();
			}
			else if (method.EqualsOrdinal("PerformSearch"))
			{
				availableColumns = GetAvailableColumns(arguments.SearchExpression, dataTable, columnIncludePredicate);
				availableColumns = availableColumns.Where(x => !hierarchyDataColumns.Contains(x)).ToList(); //remove existing ones
				SendUpdate();
			}
			else if (method.EqualsOrdinal("ValidateHierarchyName"))
			{
				// The result goes back through an Update script call, not as a read result.
				String hierarchyName = arguments.HierarchyName;
				var validity = ValidateHierarchyName(hierarchyName, dataTable.Columns, newMode, originalHierarchyName);
				var data = new JsonBundle { ["IsValid"] = validity.IsValid, ["ErrorMessage"] = validity.ErrorMessage };
				Update($"Elteno.Application.AddHierarchyControl.updateNameInputErrorMessage({data.ToJson()});");
			}
			else if (method.EqualsOrdinal("SaveHierarchy") && newMode)
			{
				var hierarchyParts = GetHierarchyParts();
				PerformDocumentChanges(args, hierarchyParts);
			}
			else if (method.EqualsOrdinal("EditHierarchy") && !newMode)
			{
				// The column is looked up by the name recorded when the dialog opened.
				DataColumn column = dataTable.Columns[selectedColumnName];

				var hierarchyParts = GetHierarchyParts();
				PerformDocumentChanges(args, hierarchyParts, column);
			}
			else
			{
				base.InvokeModifyImpl(method, args);
			}
		}

		/// <summary>
		/// Works against the snapshot node; the active table is found there by currentTableId, with
		/// the same fallback the constructor uses.
		/// </summary>
		protected override IReadResult InvokeReadImpl(string method, string args, Dxp.Data.DataManager snapshotNode, ReadContext readContext)
		{
			var document = snapshotNode.Context.GetService<Document>();
			var arguments = JsonSerializer.Deserialize<Arguments>(args);

			DataTable activeTable = null;
			if (!String.IsNullOrEmpty(currentTableId) && snapshotNode.Tables.Count > 0)
			{
				activeTable = snapshotNode.Tables.FirstOrDefault(x => x.Id.ToString() == currentTableId);
			}
			if (activeTable == null)
			{
				activeTable = document?.PageManager.ActiveTable ?? snapshotNode.Tables.DefaultTableReference;
			}

			var bundle = new JsonBundle();
			if (method.EqualsOrdinal("GetInitialSettings"))
			{
				List<AvailableTable> lstAvailableTables = new List<AvailableTable>();

				if (snapshotNode.Tables.Count > 0)
				{
					// When a table id is set, only that table is listed; First throws if the
					// snapshot lacks it.
					if (currentTableId != null)
					{
						var table = snapshotNode.Tables.First(x => x.Id.ToString() == currentTableId);
						List<DataTableItem> tableAvailableColumns = GetAvailableColumns(string.Empty, table, columnIncludePredicate);
						lstAvailableTables.Add(new AvailableTable() { Id = table.Id, Name = table.Name, TotalColumns = tableAvailableColumns.Count(), IsActive = activeTable.Id == table.Id });
					}
					else
					{
						foreach (var table in snapshotNode.Tables)
						{
							List<DataTableItem> tableAvailableColumns = GetAvailableColumns(string.Empty, table, columnIncludePredicate);
							AvailableTable lstAvailableTable = new AvailableTable() { Id = table.Id, Name = table.Name, TotalColumns = tableAvailableColumns.Count(), IsActive = activeTable.Id == table.Id };
							lstAvailableTables.Add(lstAvailableTable);
						}
					}
				}
				else
				{
					// With no tables, TotalColumns counts every column of the active table,
					// without the include predicate.
					AvailableTable lstAvailableTable = new AvailableTable() { Id = activeTable.Id, Name = activeTable.Name, TotalColumns = activeTable.Columns.Count(), IsActive = true };
					lstAvailableTables.Add(lstAvailableTable);
				}

				// The counts come from the live lists, not from the snapshot.
				var totalAvailableColumns = availableColumns.Count;
				var totalHierarchyColumns = hierarchyDataColumns.Count;

				bundle.Add("hierarchyName", originalHierarchyName);
				bundle.Add("totalAmountElementsLeft", totalAvailableColumns);
				bundle.Add("totalAmountElementsRight", totalHierarchyColumns);
				bundle.Add("availableTables", lstAvailableTables);

				return bundle.AsReadResult();
			}

			if (method.EqualsOrdinal("GetHierarchyColumns"))
			{
				List<AvailableColumn> lstHierarchyColumns = new List<AvailableColumn>();

				// Returns the inclusive Low..High page, cut off at the list's end; hierarchy rows
				// always report IsDatePart as false.
				for (int i = arguments.Low; i <= arguments.High && i < hierarchyDataColumns.Count; i++)
				{
					DataTableItem item = hierarchyDataColumns[i];

					AvailableColumn availableColumn = new AvailableColumn()
					{
						ColumnName = item.ToString(),
						IsDatePart = false,
						Index = i
					};

					lstHierarchyColumns.Add(availableColumn);
				}

				bundle.Add("availableColumns", lstHierarchyColumns);
				bundle.Add("totalAmountElements", hierarchyDataColumns.Count);
				return bundle.AsReadResult();
			}

			if (method.EqualsOrdinal("GetAvailableColumns"))
			{
				List<AvailableColumn> lstAvailableColumns = new List<AvailableColumn>();

				if (availableColumns.Count > 0)
				{
					for (int i = arguments.Low; i <= arguments.High && i < availableColumns.Count; i++)
					{
						DataTableItem item = availableColumns[i];

						AvailableColumn availableColumn = new AvailableColumn()
						{
							ColumnName = item.ToString(),
							IsDatePart = false,
							Index = i
						};

						// A row is marked as a date part when its runtime type has a public
						// property named Level, which is found by reflection.
						if (item.GetType().GetProperty("Level") != null)
						{
							availableColumn.IsDatePart = true;
						}
						lstAvailableColumns.Add(availableColumn);
					}
				}

				bundle.Add("availableColumns", lstAvailableColumns);
				bundle.Add("totalAmountElements", availableColumns.Count);
				return bundle.AsReadResult();
			}

			return base.InvokeReadImpl(method, args, snapshotNode, readContext);
		}

		/// <summary>
		/// Collects the union of the inclusive ranges; indexes outside the list are ignored, and an
		/// overlap adds an item only once. For example, ranges 0..1 and 1..3 on a three-item list
		/// select indexes 0, 1 and 2.
		/// </summary>
		private static List<DataTableItem> GetColumnSelection(List<DataTableItem> availableColumns, ListSelection[] selections)
		{
			HashSet<DataTableItem> columnsToMove = new HashSet<DataTableItem>();
			foreach (var selection in selections)
			{
				for (int i = 0; i < availableColumns.Count; i++)
				{
					if (i >= selection.Low && i <= selection.High)
					{
						columnsToMove.Add(availableColumns[i]);
					}
				}
			}
			return columnsToMove.ToList();
		}

		/// <summary>
		/// Pushes only the two totals to the client script.
		/// </summary>
		private void SendUpdate()
		{
			var data = new JsonBundle { ["TotalAvailableColumns"] = availableColumns.Count, ["TotalHierarchyColumns"] = hierarchyDataColumns.Count };
			this.Update($"Elteno.Application.AddHierarchyControl.update({data.ToJson()});");
		}

		/// <summary>
		/// Also sends the name, because a table change resets it.
		/// </summary>
		private void SendUpdateOnTableChange()
		{
			var data = new JsonBundle { ["TotalAvailableColumns"] = availableColumns.Count, ["TotalHierarchyColumns"] = hierarchyDataColumns.Count, ["HierarchyName"] = originalHierarchyName };
			this.Update($"Elteno.Application.AddHierarchyControl.updateOnTableChange({data.ToJson()});");
		}

		/// <summary>
		/// A time-level item gives its column name and level, and a plain column item gives its
		/// column name; items of any other type add nothing.
		/// </summary>
		private List<HierarchyData> GetHierarchyParts()
		{
			List<HierarchyData> hierarchyParts = new List<HierarchyData>();
			foreach (DataTableItem item in hierarchyDataColumns)
			{
				TimeHierarchyDataViewItem dateHierarchyItem = item as TimeHierarchyDataViewItem;
				DataColumnDataTableItem columnItem = item as DataColumnDataTableItem;

				if (dateHierarchyItem != null)
				{
					hierarchyParts.Add(new HierarchyData(dateHierarchyItem.Column.Properties.Name, dateHierarchyItem.Level));
				}
				if (columnItem != null)
				{
					HierarchyData hierarchyPart = new HierarchyData(columnItem.Column.Properties.Name);
					hierarchyParts.Add(hierarchyPart);
				}
			}
			return hierarchyParts;
		}

		/// <summary>
		/// With no levels it returns silently. The new name is read from the raw args under
		/// "NewHierarchyName", not from Arguments. An invalid name raises an error notification and
		/// leaves the dialog open.
		/// </summary>
		void PerformDocumentChanges(string args, List<HierarchyData> hierarchyParts, DataColumn selectedTableColumn = null)
		{
			if (hierarchyParts.Count == 0)
			{
				return;
			}
			string newHierarchyName = JsonBundle.Deserialize(args).GetString("NewHierarchyName");

			NameValidity validity = ValidateHierarchyName(newHierarchyName, dataTable.Columns, newMode, originalHierarchyName);
			if (!validity.IsValid)
			{
				Model.Context.GetService<NotificationService>().AddErrorNotification(WebControlResources.AddHierarchyWebView_NotificationError_Title, validity.ErrorMessage);
				return;
			}

			ProgressService progress = Model.Context.GetService<ProgressService>();
			try
			{
				// The change runs inside the progress delegate. In edit mode the definition is
				// replaced before the column is renamed. A successful run does not close the
				// dialog here.
				progress.ExecuteWithProgress(WebControlResources.CreateHierarchyProgressTitle, WebControlResources.CreateHierarchyProgressDescription, delegate
				{
					string hierarchyExpression = HierarchyData.GetExpression(newHierarchyName, hierarchyParts);
					if (newMode)
					{
						dataTable.Columns.AddHierarchyColumn(newHierarchyName, hierarchyExpression);
					}
					else if (selectedTableColumn != null)
					{
						selectedTableColumn.As<HierarchyColumn>().HierarchyDefinition = new HierarchyDefinition(hierarchyExpression);
						selectedTableColumn.Name = newHierarchyName;
					}
				});

			}
			catch (TargetInvocationException exception)
			{
				OnDialogClosed();
				throw exception.InnerException;
			}
			catch (CanceledException)
			{
				OnDialogClosed();
			}
		}

		/// <summary>
		/// Returns null when the table has no column of that name; a part with a level becomes a
		/// time item, otherwise a plain column item qualified by the table name.
		/// </summary>
		private DataTableItem CreateDataTableColumn(HierarchyData part)
		{
			if (!dataTable.Columns.Contains(part.ColumnName))
			{
				return null;
			}
			DataTableItem item;
			if (part.HasLevel)
			{
				item = new TimeHierarchyDataViewItem(dataTable, dataTable.Columns[part.ColumnName], part.TimeLevel);
			}
			else
			{
				item = new DataColumnDataTableItem(dataTable, dataTable.Columns[part.ColumnName], new QualifiedName(part.ColumnName, dataTable.Name), null);
			}

			return item;
		}

		/// <summary>
		/// This override does nothing; the client is updated only through the explicit Update calls
		/// above.
		/// </summary>
		protected override void OnUpdateRequired(bool isStreaming)
		{ }
	}
}
