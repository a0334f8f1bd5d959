/*
 * Turns user actions from the data panel's web client into dialogs, popouts and changes to the
 * data model. InvokeModifyImpl parses the method name into a DataUserActionsCommandId and decodes
 * the arguments, either as a JsonBundle or as a typed argument object. The TryGet helpers resolve
 * table and column ids against the DataManager model, and a handler returns quietly when an id
 * does not resolve. Public and internal overloads let server code start the same actions directly.
 * Subclasses supply calculated-column editing, delete confirmation, display values, reloading and
 * the tuning popout view. The data function tuning popout is kept as a child view in one field and
 * is replaced on each show.
 */
namespace Elteno.Dxp.Web.Forms.Data
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Linq;
	using System.Text;

	using Elteno.Dxp.Application;
	using Elteno.Dxp.Application.Visuals;
	using Elteno.Dxp.Data;
	using Elteno.Dxp.Data.Access.AddData;
	using Elteno.Dxp.Data.DataFunctions;
	using Elteno.Dxp.Data.SortOrderDialog;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Framework.Utilities;
	using Elteno.Dxp.Framework.ApplicationModel;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;
	using Elteno.Dxp.Json;
	using Elteno.Dxp.Application.WebView;
	using Elteno.Dxp.Web.Actions;
	using Elteno.Dxp.Web.Data;
	using Elteno.Dxp.Web.Forms.Visuals;

	/// <summary>
	/// Nested web view whose model is the DataManager; every table and column lookup below goes
	/// through its Tables collection.
	/// </summary>
	internal abstract class DataUserActionsWebView : NestingWebView<DataManager>
	{
		/// <summary>
		/// Engine that runs the data function edit flows; EditDataFunctionOutput also opens an
		/// add-data session on it before starting its flow.
		/// </summary>
		private readonly AddDataEngine addDataEngine;

		/// <summary>
		/// The tuning popout currently shown, or null when there is none; it is set in
		/// ShowFxTuningPopout and cleared by DisposeFxTuningPopout and Dispose.
		/// </summary>
		private DataFunctionInputWebView fxTuningPopout;

		protected DataUserActionsWebView(DataManager model, AddDataEngine addDataEngine)
			: base(model)
		{
			this.addDataEngine = addDataEngine;
		}

	    protected override void GetInitializationScriptCore(StringBuilder scriptBuilder, DataManager snapshotNode)
	    {
	        base.GetInitializationScriptCore(scriptBuilder, snapshotNode);
            // The client-side initialize call gets this view's Id, and each descendant's
            // initialization scripts are appended after it in the same builder.
            scriptBuilder.AppendFormat("Elteno.Data.UserActions.initialize('{0}');", this.Id);
	        ForEachDescendant(view => scriptBuilder.Append(view.GetInitializationScripts()));
	    }

		protected override void OnUpdateRequired(bool isStreaming)
		{
			// UserActions views no not get updated
		}

		public void TearDown()
		{
            // Sends the client-side tearDown call through Update.
            Update("Elteno.Data.UserActions.tearDown();");
		}

		protected abstract void EditCalculatedColumn(DataTable table, DataColumn column);

		/// <summary>
		/// The method string must match a DataUserActionsCommandId member name exactly, or
		/// Enum.Parse throws. Most commands decode args as a JsonBundle, while hierarchy, property
		/// and reload commands use typed FromJson parsers. AddCalculatedColumn ignores args and
		/// lets HandleAddCalculatedColumn choose the table.
		/// </summary>
		protected override void InvokeModifyImpl(string method, string args)
		{
			var commandId = (DataUserActionsCommandId)Enum.Parse(typeof(DataUserActionsCommandId), method);
			switch (commandId)
			{
				case DataUserActionsCommandId.EditCalculatedColumn:
					HandleEditCalculatedColumn(JsonBundle.Deserialize(args));
					break;
				case DataUserActionsCommandId.AddCalculatedColumn:
					HandleAddCalculatedColumn(null);
					break;
				case DataUserActionsCommandId.HandleDeleteColumns:
					HandleDeleteColumns(JsonBundle.Deserialize(args));
					break;
				case DataUserActionsCommandId.DeleteColumns:
					DeleteColumns(JsonBundle.Deserialize(args));
					break;
				case DataUserActionsCommandId.HideColumns:
					HideColumns(JsonBundle.Deserialize(args));
					break;
				case DataUserActionsCommandId.UnhideColumn:
					HandleUnhideColumn(JsonBundle.Deserialize(args));
					break;
				case DataUserActionsCommandId.SetSortOrder:
					HandleSetSortOrder(JsonBundle.Deserialize(args));
					break;
				case DataUserActionsCommandId.EditDisplayValuesSettings:
					HandleEditDisplayValuesSettings(JsonBundle.Deserialize(args));
					break;
				case DataUserActionsCommandId.EditColumnFormattingSettings:
					HandleEditColumnFormattingSettings(JsonBundle.Deserialize(args));
					break;
				case DataUserActionsCommandId.ShowFxTuningPopout:
					HandleShowFxTuningPopout(JsonBundle.Deserialize(args));
					break;
				case (DataUserActionsCommandId.AddHierarchy):
					// A null args string means no table was chosen, so the hierarchy dialog opens
					// without a preset table.
					var data = args != null ? DataUserActionsAddHierarchyArg.FromJson(args) : null;
					HandleAddHierarchy(data);
					break;
				case (DataUserActionsCommandId.EditHierarchy):
					HandleEditHierarchy(DataUserActionsDataColumn.FromJson(args));
					break;
				case (DataUserActionsCommandId.AddDataProperty):
					HandleAddDataProperty(DataUserActionsAddDataPropertyArgs.FromJson(args));
					break;
				case (DataUserActionsCommandId.EditDataProperty):
					HandleEditDataProperty(DataUserActionsEditDataPropertyArgs.FromJson(args));
					break;
				case (DataUserActionsCommandId.EditColumnProperty):
					HandleEditColumnProperty(DataUserActionsEditColumnPropertyArgs.FromJson(args));
					break;
				case (DataUserActionsCommandId.EditDataTableProperty):
					HandleEditDataTableProperty(DataUserActionsEditDataTablePropertyArgs.FromJson(args));
					break;
				case DataUserActionsCommandId.EditDataFunctionInputs:
					HandleEditDataFunctionInputs(JsonBundle.Deserialize(args));
					break;
				case DataUserActionsCommandId.SelectPrimaryKey:
					HandleSelectPrimaryKey(JsonBundle.Deserialize(args));
					break;
				case DataUserActionsCommandId.ShowColumnFromMarked:
					HandleShowColumnFromMarked(JsonBundle.Deserialize(args));
					break;
				case DataUserActionsCommandId.ReloadAllData:
					HandleReloadAllData(DataUserActionsReloadDataArg.FromJson(args));
					break;
                case DataUserActionsCommandId.ReloadLinkedData:
                    HandleReloadLinkedData(DataUserActionsReloadDataArg.FromJson(args));
					break;
				default:
					// Reached by a parsed enum value that has no case above.
					throw new EnumNotImplementedException<DataUserActionsCommandId>(commandId);
			}
		}

		/// <summary>
		/// A null table makes HandleAddCalculatedColumn pick the active or default table and lets
		/// the dialog change tables.
		/// </summary>
		public void AddCalculatedColumn()
		{
			HandleAddCalculatedColumn(null);
		}

		/// <summary>
		/// With an explicit table, no other table is substituted and the dialog is not allowed to
		/// change tables.
		/// </summary>
		public void AddCalculatedColumn(DataTable table)
		{
			HandleAddCalculatedColumn(table);
		}

		public void AddDataProperty(DataPropertyClass propertyClass)
		{
			ShowDialog(DataPropertyDialogWebView.CreateAddDialog(this.Model, propertyClass));
		}

		private void HandleAddDataProperty(DataUserActionsAddDataPropertyArgs settings)
		{
			// Property types other than column and table throw in GetDataPropertyClass.
			AddDataProperty(GetDataPropertyClass(settings.PropertyType));
		}

		public void EditDataProperty(DataProperty property, DataPropertyClass propertyClass)
		{
			ShowDialog(DataPropertyDialogWebView.CreateEditDialog(this.Model, property, propertyClass));
		}

		public void EditColumnProperty(DataColumn dataColumn, string propertyName)
		{
			ShowDialog(DataPropertyDialogWebView.CreateEditDialog(this.Model, dataColumn, propertyName));
		}

		public void EditDataTableProperty(DataTable dataTable, string propertyName)
		{
			ShowDialog(DataPropertyDialogWebView.CreateEditDialog(this.Model, dataTable, propertyName));
		}

		private void HandleEditDataProperty(DataUserActionsEditDataPropertyArgs settings)
		{
			var propertyClass = GetDataPropertyClass(settings.PropertyType);
			// The property is looked up by class and name and passed on to the edit dialog as
			// returned.
			var property = this.Model.Properties.GetProperty(propertyClass, settings.PropertyName);
			EditDataProperty(property, propertyClass);
		}

		private void HandleEditColumnProperty(DataUserActionsEditColumnPropertyArgs settings)
		{
			DataTable dataTable;
			// An unknown table id or column name turns the action into a no-op.
			if (!this.Model.Tables.TryGetValue(settings.DataTableId, out dataTable))
			{
				return;
			}
			DataColumn dataColumn;
			if (!dataTable.Columns.TryGetValue(settings.ColumnName, out dataColumn))
			{
				return;
			}
			EditColumnProperty(dataColumn, settings.PropertyName);
		}


		private void HandleEditDataTableProperty(DataUserActionsEditDataTablePropertyArgs settings)
		{
			DataTable dataTable;
			if (!this.Model.Tables.TryGetValue(settings.DataTableId, out dataTable))
			{
				return;
			}
			EditDataTableProperty(dataTable, settings.PropertyName);
		}

		/// <summary>
		/// Maps the client's property type onto DataPropertyClass; any value without a case throws
		/// EnumNotImplementedException.
		/// </summary>
		private static DataPropertyClass GetDataPropertyClass(DataUserActionsDataPropertyType propertyType)
		{
			switch (propertyType)
			{
				case DataUserActionsDataPropertyType.DataColumn:
					return DataPropertyClass.Column;
				case DataUserActionsDataPropertyType.DataTable:
					return DataPropertyClass.Table;
				default:
					throw new EnumNotImplementedException<DataUserActionsDataPropertyType>(propertyType);
			}
		}

		public void AddHierarchy()
		{
			// Opens the hierarchy dialog with the flag true and no expression, table, column or
			// parts; EditHierarchy uses the same dialog with false and the existing expression.
			ShowDialog(new AddHierarchyWebView(this.Model, DocumentView.Current, true, null, null, null, null));
		}

		public void AddHierarchy(DataTable table, string[] hierarchyParts = null)
		{
			// The table is passed as the string form of its Id, optionally with hierarchy parts to
			// preset in the dialog.
			this.ShowDialog(new AddHierarchyWebView(this.Model, DocumentView.Current, true, null, table.Id.ToString(), null, hierarchyParts));
		}

		public void EditHierarchy(DataColumn column)
		{
			// The owning table comes from the column's context, and the expression is read from
			// the column's hierarchy definition by column name. The column must therefore be
			// usable as a HierarchyColumn.
			var table = column.Context.GetAncestor<DataTable>();
			var expression = column.As<HierarchyColumn>().HierarchyDefinition.GetHierarchyExpression(column.Name);
			this.ShowDialog(new AddHierarchyWebView(this.Model, DocumentView.Current, false, expression, table.Id.ToString(), column.Name, null));
		}

		/// <summary>
		/// Packs the deletable columns into the same {"columns":[{tableId, columnId}]} shape the
		/// client sends and routes it through HandleDeleteColumns, so server callers get the same
		/// confirmation path. Non-deletable columns are dropped silently. Example: three columns
		/// with one not deletable give two entries; if none is deletable, the empty list stops at
		/// HandleDeleteColumns' count check.
		/// </summary>
		public void DeleteColumns(IList<DataColumn> columns)
		{
			Func<DataColumn, JsonBundle> getColumnBundle = column => new JsonBundle
						{
							{ "tableId", column.Context.GetAncestor<DataTable>().Id.ToString() },
							{ "columnId", column.Id.ToString() }
						};

			var arg = new JsonBundle
				{
					["columns"] = columns
						.Where(c => c.IsDeletable)
						.Select(getColumnBundle)
						.ToArray()
				};

			HandleDeleteColumns(arg);
		}

		/// <summary>
		/// The DeleteColumns command removes the columns at once, while the HandleDeleteColumns
		/// command goes to the subclass with a delete text first.
		/// </summary>
		private void DeleteColumns(JsonBundle args)
		{
			IList<DataColumn> columns;
			if (!TryGetDataColumns(this.Model, args, out columns))
			{
				return;
			}

			DeleteColumnsImpl(columns);
		}

		/// <summary>
		/// Groups columns by owning table into HashSets, so duplicates collapse, then issues one
		/// Remove per table. Example: A1, A2 from table A and B1 from table B give two Remove
		/// calls, {A1, A2} and {B1}. The empty check is needed because First() would throw on an
		/// empty list.
		/// </summary>
		protected static void DeleteColumnsImpl(IList<DataColumn> columns)
		{
			if (columns.Count == 0)
			{
				return;
			}

			Dictionary<DataTable, HashSet<DataColumn>> tableToColumns = new Dictionary<DataTable, HashSet<DataColumn>>();
			foreach (var dataColumn in columns)
			{
				var tbl = dataColumn.Context.GetAncestor<DataTable>();
				HashSet<DataColumn> dataColumns;

				if (tableToColumns.TryGetValue(tbl, out dataColumns))
				{
					dataColumns.Add(dataColumn);
				}
				else
				{
					dataColumns = new HashSet<DataColumn>
					    {
					        dataColumn
					    };
					tableToColumns.Add(tbl, dataColumns);
				}
			}

			// The transaction service is taken from the first column, and all removals run in that
			// one transaction.
			columns.First().Transactions.ExecuteTransaction(delegate
				{
					foreach (var tableColumns in tableToColumns)
					{
						var table = tableColumns.Key;
						var cols = tableColumns.Value;

						table.Columns.Remove(cols);
					}
				});
		}

		private void HideColumns(JsonBundle args)
		{
			IList<DataColumn> columns;
			if (!TryGetDataColumns(this.Model, args, out columns))
			{
				return;
			}

			HideColumnsImpl(columns);
		}

		/// <summary>
		/// Hides every column in one transaction taken from the first column; an empty list returns
		/// before First() could throw.
		/// </summary>
		protected static void HideColumnsImpl(IList<DataColumn> columns)
		{
			if (columns.Count == 0)
			{
				return;
			}

			columns.First().Transactions.ExecuteTransaction(delegate
				{
					foreach (var dataColumn in columns)
					{
						dataColumn.Visible = false;
					}
				});
		}

		private void HandleEditCalculatedColumn(JsonBundle args)
		{
			DataTable table;
			DataColumn column;
			if (!TryGetTableAndColumn(this.Model, args, out table, out column))
			{
				return;
			}

			EditCalculatedColumn(table, column);
		}

		protected abstract void AddCalculatedColumnCore(DataTable table, bool allowTableChange);

		/// <summary>
		/// Chooses a table in this order: the override, then the document's active table, then the
		/// default table. If that table cannot hold calculated columns, an override stops the
		/// action, and otherwise the first table in Tables that supports them is used. Example:
		/// with no override, an active table without support and a second table with support, the
		/// second table is used and allowTableChange is true.
		/// </summary>
		private void HandleAddCalculatedColumn(DataTable tableOverride)
		{
			var dataManager = this.Model;
			var activeTable = tableOverride ?? dataManager.Context.GetAncestor<Document>().ActiveDataTableReference ?? dataManager.Tables.DefaultTableReference;
			if (activeTable == null)
			{
				return; // No tables
			}
			else if (!activeTable.Capabilites.SupportsCalculatedColumns)
			{
				if (tableOverride != null)
				{
					return; // We tried to add a cc to a table which does not support it. Do not add it to another table instead.
				}
				activeTable = this.Model.Tables.FirstOrDefault(t => t.Capabilites.SupportsCalculatedColumns);
			}
			if (activeTable == null)
			{
				return; // No tables with support for calculated columns
			}

			AddCalculatedColumnCore(activeTable, tableOverride == null);
		}

		/// <summary>
		/// Receives the resolved columns, whether any calculated column depends on them, and the
		/// localized text for the confirmation.
		/// </summary>
		protected abstract void HandleDeleteColumns(JsonBundle args, IList<DataColumn> columns, bool isAnyCalculatedColumnDependentOnColumns, string deleteText);

		private void HandleDeleteColumns(JsonBundle args)
		{
			IList<DataColumn> columns;
			if (!TryGetDataColumns(this.Model, args, out columns))
			{
				return;
			}

			if (columns.Count == 0)
			{
				return;
			}

			// More than one column uses the count format and a single column uses its name; for
			// example, three columns format the count 3.
			var deleteText = columns.Count > 1
				? Localization.FormatInvariant(WebControlResources.DataPanel_DeleteDialog_ColumnsFormatString, columns.Count)
				: Localization.FormatInvariant(WebControlResources.DataPanel_DeleteDialog_ColumnFormatString, columns.First().Name);

			HandleDeleteColumns(args, columns, IsAnyCalculatedColumnDependentOnColumns(columns), deleteText);
		}

		/// <summary>
		/// Only deletable columns count. Every table is asked whether any of its calculated columns
		/// depends on them, and the result is false for an empty list or when none is deletable.
		/// </summary>
		private bool IsAnyCalculatedColumnDependentOnColumns(IList<DataColumn> dataColumns)
		{
			if (dataColumns.Count == 0)
			{
				return false;
			}

			var internalColumns = dataColumns.Where(c => c.IsDeletable).ToArray();

			if (!internalColumns.Any())
			{
				return false;
			}

			return this.Model.Tables.Any(table => table.Columns.IsAnyCalculatedColumnDependentOnColumns(internalColumns));
		}

		private void HandleSetSortOrder(JsonBundle args)
		{
			DataColumn column;
			DataTable table;
			if (!TryGetTableAndColumn(this.Model, args, out table, out column))
			{
				return;
			}
			// The table is resolved only to validate the ids; the sort dialog opens with no
			// initial choice and no close callback.
			SetSortOrder(column, null, null);
		}

		public void SetSortOrder(DataColumn column, SortChoice? initialSortChoice, Action onClose)
		{
			ShowDialog(new SortOrderWebView(column, initialSortChoice, onClose));
		}

		private void HandleEditDisplayValuesSettings(JsonBundle args)
		{
			DataColumn column;
			DataTable table;
			if (!TryGetTableAndColumn(this.Model, args, out table, out column))
			{
				return;
			}
			EditDisplayValuesSettings(column);
		}

		private void HandleEditColumnFormattingSettings(JsonBundle args)
		{
			DataColumn column;
			DataTable table;
			if (!TryGetTableAndColumn(this.Model, args, out table, out column))
			{
				return;
			}

			EditColumnFormattingSettings(column, null, null);
		}

		/// <summary>
		/// Display values go through the subclass, whereas column formatting opens its dialog
		/// directly here.
		/// </summary>
		public void EditDisplayValuesSettings(DataColumn column)
		{
			EditDisplayValuesSettingsCore(column);
		}

		public void EditColumnFormattingSettings(DataColumn column, Dxp.Data.FormattingControl.FormatterKey? initialFormatterType, Action onClose)
		{
			ShowDialog(FormattingWebView<DataColumn>.CreateForDataColumn(column, initialFormatterType, onClose));
		}

		protected abstract void EditDisplayValuesSettingsCore(DataColumn column);

		private void HandleShowFxTuningPopout(JsonBundle args)
		{
			// A missing or blank name ends the action. The first data function whose Name matches
			// exactly is used, and the "anchor" bundle becomes the popout's rectangle.
			var dataFunctionName = args.GetString("dataFunctionName", null);
			if (string.IsNullOrWhiteSpace(dataFunctionName))
			{
				return;
			}

			var dataFunction = this.Model.DataFunctions.FirstOrDefault(df => df.Name == dataFunctionName);
			if (dataFunction == null)
			{
				return;
			}

			ShowFxTuningPopout(dataFunction, args.GetBundle("anchor").ToRectangle());
		}

		private void HandleAddHierarchy(DataUserActionsAddHierarchyArg args)
		{
			if (args != null)
			{
				DataTable table;
				if (!TryGetTable(this.Model, args.Table, out table))
				{
					return;
				}

				AddHierarchy(table, args.HierarchyParts);
			}
			else
			{
				AddHierarchy();
			}
		}

		private void HandleEditHierarchy(DataUserActionsDataColumn args)
		{
			DataColumn column;
			if (!TryGetDataColumn(this.Model, args, out column))
			{
				return;
			}

			EditHierarchy(column);
		}

		/// <summary>
		/// Does nothing while the feature toggle is off. The previous popout is disposed before a
		/// new one is created, so at most one is a child at any time. The new popout is added as a
		/// child before the Succeeded handler is attached and the popout is shown.
		/// </summary>
		internal void ShowFxTuningPopout(DataFunction dataFunction, Rectangle anchor)
		{
			if (!FeatureToggles.InteractiveDataFunctionTuning)
			{
				return;
			}

			DisposeFxTuningPopout();

			// The flag is true only when every table is external, and also when there are no
			// tables, since All is true on an empty sequence.
			var inputModel = DataFunctionInputPromptModel.CreateForTuningPopout(dataFunction, this.Model.Tables.All(t => t.IsExternal));

			// Detaches itself and disposes the current popout once it reports success; the null
			// check covers a field that has already been cleared.
			void Succeeded(object sender, EventArgs e)
			{
				if (this.fxTuningPopout != null)
				{
					this.fxTuningPopout.Succeeded -= Succeeded;
					DisposeFxTuningPopout();
				}
			}

			fxTuningPopout = this.CreateFxTuningPopout(inputModel);
			AddChild(fxTuningPopout);
			fxTuningPopout.Succeeded += Succeeded;
			fxTuningPopout.ShowTuningPopout(anchor);
		}

		protected abstract DataFunctionInputWebView CreateFxTuningPopout(DataFunctionInputPromptModel promptModel);

		private void HandleEditDataFunctionInputs(JsonBundle args)
		{
			var dataFunctionName = args.GetString("dataFunctionName", null);
			if (string.IsNullOrWhiteSpace(dataFunctionName))
			{
				return;
			}

			var dataFunction = this.Model.DataFunctions.FirstOrDefault(df => df.Name == dataFunctionName);
			if (dataFunction == null)
			{
				return;
			}

			EditDataFunctionInputs(dataFunction);
		}

		/// <summary>
		/// axisId and webViewId are handled independently, so args can open a dialog from either or
		/// both. With axisId, the active page's subtree is searched and every axis with a matching
		/// DocumentNodeId opens a dialog. A null active page returns before the webViewId branch is
		/// reached.
		/// </summary>
		private void HandleShowColumnFromMarked(JsonBundle args)
		{
			Guid axisId;
			if (args.TryGetGuid("axisId", out axisId))
			{
				var page = this.Model.Context.GetAncestor<Document>().ActivePageReference;
				if (page == null)
				{
					return;
				}

				page.ForEachNodeInSubTree<Axis>(axis =>
				{
					if (axis.DocumentNodeId == axisId)
					{
						ShowDialog(new ColumnFromMarkedWebView(axis, false));
					}
				});
			}

			Guid webViewId;
			if (args.TryGetGuid("webViewId", out webViewId))
			{
				IWebView view;
				if (!this.Model.Context.GetService<WebViewRegistry>().TryGetView(webViewId, out view))
				{
					return;
				}

				// The registered view is cast to AxisTrayWebView, and its model is used only when
				// it is an Axis.
				Axis axis = ((AxisTrayWebView) view).Model as Axis;

				if (axis != null)
				{
					ShowDialog(new ColumnFromMarkedWebView(axis, false));
				}
			}
		}

		/// <summary>
		/// refreshStoredSources is true from ReloadAllData and false from ReloadLinkedData.
		/// </summary>
		protected abstract void ReloadDataCore(IEnumerable<DataTable> dataTables, bool refreshStoredSources);

		internal void EditDataFunctionInputs(DataFunction dataFunction)
		{
			var applicationThread = dataFunction.Context.GetService<ApplicationThread>();
			// The log context carries the session and analysis instance ids from the function's
			// ApplicationThread; the flow starts with a null second argument.
			var actionLogContext = new DataFunctionActionLogContext(dataFunction.Context.GetService<ServerLoggerManager>(), "Data canvas data function view - Edit inputs", applicationThread.SessionId, applicationThread.AnalysisInstanceId);
			addDataEngine.StartFlow(new DataFunctionEditInputsFlow(dataFunction, actionLogContext), null);
		}

		internal void EditDataFunctionOutput(DataFunction dataFunction, OutputParameter outputParameter)
		{
			// An add-data session for the output, with empty table and column Guids and the
			// output's display name, is begun before the edit flow starts.
			addDataEngine.BeginAddData(new AddDataInfo(DataDestination.EditDataFunctionOutput, Guid.Empty, Guid.Empty, outputParameter.DisplayName));
			var applicationThread = dataFunction.Context.GetService<ApplicationThread>();
			var actionLogContext = new DataFunctionActionLogContext(dataFunction.Context.GetService<ServerLoggerManager>(), "DataCanvas DataFunctionView - Edit Output", applicationThread.SessionId, applicationThread.AnalysisInstanceId);
			addDataEngine.StartFlow(new EditDataFunctionOutputFlow(dataFunction, outputParameter, actionLogContext), null);
		}

		internal void ShowInformationFlow(ColumnOrigin columnOrigin)
		{
			ShowDialog(new InformationFlowWebView(this.Model, columnOrigin));
		}

		private void HandleSelectPrimaryKey(JsonBundle args)
		{
			DataTable dataTable;
			if (!TryGetTable(this.Model, args, out dataTable))
			{
				return;
			}

			SelectPrimaryKey(dataTable);
		}

		internal void SelectPrimaryKey(DataTable dataTable)
		{
			ShowDialog(new PrimaryKeyDialogWebView(dataTable, false));
		}

		/// <summary>
		/// If any table id fails to resolve, nothing is reloaded.
		/// </summary>
		private void HandleReloadAllData(DataUserActionsReloadDataArg arg)
		{
			List<DataTable> tables;
			if (TryGetTables(this.Model, arg.Tables, out tables))
			{
				ReloadAllData(tables);
			}
		}

		internal void ReloadAllData(IEnumerable<DataTable> dataTables)
		{
			ReloadDataCore(dataTables, true);
		}

		private void HandleReloadLinkedData(DataUserActionsReloadDataArg arg)
		{
			List<DataTable> tables;
			if (TryGetTables(this.Model, arg.Tables, out tables))
			{
				ReloadLinkedData(tables);
			}
		}

		internal void ReloadLinkedData(IEnumerable<DataTable> dataTables)
		{
			ReloadDataCore(dataTables, false);
		}

		/// <summary>
		/// Removes the popout from the child views before disposing it and clears the field, so a
		/// second call does nothing.
		/// </summary>
		private void DisposeFxTuningPopout()
		{
			if (this.fxTuningPopout != null)
			{
				RemoveChild(this.fxTuningPopout);
				this.fxTuningPopout.Dispose();
				this.fxTuningPopout = null;
			}
		}

		private void HandleUnhideColumn(JsonBundle args)
		{
			DataColumn column;
			DataTable table;
			if (!TryGetTableAndColumn(this.Model, args, out table, out column))
			{
				return;
			}

			UnhideColumn(column);
		}

		/// <summary>
		/// Visible is written only when the column is hidden.
		/// </summary>
		public static void UnhideColumn(DataColumn column)
		{
			if (!column.Visible)
			{
				column.Visible = true;
			}
		}

		/// <summary>
		/// Reads the "columns" array and resolves each entry's tableId and columnId. A missing
		/// array, a missing id or an unknown table or column fails the whole call with a null list.
		/// An empty array succeeds with an empty list, and duplicate entries are kept.
		/// </summary>
		private static bool TryGetDataColumns(DataManager dataManager, JsonBundle args, out IList<DataColumn> columns)
		{
			var columnsJson = args.GetBundles("columns")?.ToArray();
			if (columnsJson == null)
			{
				columns = null;
				return false;
			}

			columns = new List<DataColumn>();

			foreach (var column in columnsJson)
			{
				Guid tableId;
				Guid columnId;
				if (!column.TryGetGuid("tableId", out tableId) || !column.TryGetGuid("columnId", out columnId))
				{
					columns = null;
					return false;
				}

				DataTable table;
				DataColumn col;
				if (!dataManager.Tables.TryGetValue(tableId, out table) || !table.Columns.TryGetValue(columnId, out col))
				{
					columns = null;
					return false;
				}

				columns.Add(col);
			}
			return true;
		}

		/// <summary>
		/// Both ids are read from the top level of args. column stays null on failure, but table
		/// can already be set when only the column fails.
		/// </summary>
		private static bool TryGetTableAndColumn(DataManager dataManager, JsonBundle args, out DataTable table, out DataColumn column)
		{
			column = null;
			if (!TryGetTable(dataManager, args, out table))
			{
				return false;
			}
			Guid columnId;
			if (!args.TryGetGuid("columnId", out columnId))
			{
				return false;
			}

			return table.Columns.TryGetValue(columnId, out column);
		}

		private static bool TryGetTable(DataManager dataManager, JsonBundle args, out DataTable table)
		{
			table = null;
			Guid tableId;
			if (!args.TryGetGuid("tableId", out tableId))
			{
				return false;
			}

			return dataManager.Tables.TryGetValue(tableId, out table);
		}

		/// <summary>
		/// Same lookup as TryGetTableAndColumn, but the ids come from the typed column argument.
		/// </summary>
		private static bool TryGetDataColumn(DataManager dataManager, DataUserActionsDataColumn args, out DataColumn column)
		{
			column = null;
			DataTable table;
			if (!dataManager.Tables.TryGetValue(args.TableId, out table))
			{
				return false;
			}

			return table.Columns.TryGetValue(args.ColumnId, out column);
		}

		/// <summary>
		/// Either all tables resolve or the result is null; an empty array succeeds with an empty
		/// list.
		/// </summary>
		private static bool TryGetTables(DataManager dataManager, DataUserActionsDataTable[] args, out List<DataTable> tables)
		{
			var tempTables = new List<DataTable>();
			foreach (DataUserActionsDataTable dataTable in args)
			{
				DataTable table;
				if (!TryGetTable(dataManager, dataTable, out table))
				{
					tables = null;
					return false;
				}

				tempTables.Add(table);
			}

			tables = tempTables;
			return true;
		}

		private static bool TryGetTable(DataManager dataManager, DataUserActionsDataTable args, out DataTable table)
		{
			return dataManager.Tables.TryGetValue(args.Id, out table);
		}

		/// <summary>
		/// On disposing, the popout is disposed and the field cleared before base disposal runs.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				fxTuningPopout?.Dispose();
				fxTuningPopout = null;
			}

			base.Dispose(disposing);
		}
	}
}
