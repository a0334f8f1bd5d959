/*
 * Runs a dialog that binds an axis to a column read from marked rows, holding the chosen table
 * name, marking name and expression template, plus a child column selector for the chosen table.
 * The constructor takes its starting values from the axis's current binding, falls back to
 * defaults where a part is missing, and builds the selector from them. Client messages replace the
 * settings and may rebuild the selector, and each change pushes fresh settings, with a computed
 * sample, to the client through the "update" event. Saving writes column, marking and template
 * into the axis binding in one transaction.
 */
using Elteno.Dxp.Framework.Services;
using System;
using System.Linq;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.Forms.Data;
using System.Text;
using Elteno.Dxp.Web.Typed;

namespace Elteno.Dxp.Web.Data {
	internal class ColumnFromMarkedWebView : DialogWebView<Axis> {

		/// <summary>
		/// Replaced whole by the client's JSON; its table and marking names are later looked up by
		/// name in the DataManager.
		/// </summary>
		private ColumnFromMarkedSelectedSettings selectedSettings;
		private ColumnSelectorWebView columnSelectorWebView;

		private readonly bool isFromModal;

		/// <summary>
		/// Called when the model is changed.
		/// </summary>
		/// <param name="isStreaming"></param>
		protected override void OnUpdateRequired(bool isStreaming) {
			TriggerUpdate();
		}

		internal ColumnFromMarkedWebView(Axis axis, bool isFromModal = false) : base(axis) {
			this.isFromModal = isFromModal;
			// Settings must come first, because their out parameters supply the table and column
			// that the selector is built from.
			this.selectedSettings = InitialSelectedSettings(axis, out DataTable dataTable, out DataColumn dataColumn);
			columnSelectorWebView = CreateColumnSelector(dataTable, dataColumn);
		}

		private ColumnSelectorWebView CreateColumnSelector(DataTable dataTable, DataColumn dataColumn) {
			// The old selector is removed and disposed before the new one is added, so only one
			// selector child is registered at a time.
			if (columnSelectorWebView != null) {
				RemoveAndDisposeChild(columnSelectorWebView);
				columnSelectorWebView = null;
			}

			// Only columns with simple data types are listed; passing TriggerUpdate means a column
			// picked in the selector refreshes this dialog's client state.
			columnSelectorWebView = new ColumnSelectorWebView(dataTable, dataColumn, TriggerUpdate, c => c.DataType.IsSimple);
			AddChild(columnSelectorWebView);
			return columnSelectorWebView;
		}

		private static ColumnFromMarkedSelectedSettings InitialSelectedSettings(Axis axis, out DataTable dataTable,out DataColumn dataColumn) {

			// Prefers a table other than the one the visualization plots. Example: tables A
			// (plotted) and B give B; with only A present, FirstOrDefault yields null and the
			// default table reference is used.
			DataTable GetInitialTable(Axis g) {
				var tableUsedByPlot = g.GetAncestor<Visualization>().Data.DataTableReference;
				var tableCollection = g.GetAncestor<Document>().Data.Tables;
				return tableCollection.FirstOrDefault(t => t != tableUsedByPlot)
					?? tableCollection.DefaultTableReference;
			}

			var currentDocument = axis.Context.GetService<Document>();
			var currentbinding = axis.Binding;
			dataTable = currentbinding?.DataTableReference
				?? GetInitialTable(axis);
			dataColumn = GetInitialColumn(dataTable, currentbinding?.ColumnReference);
			// With no bound marking, the page manager's active marking is used.
			var currentMarking = currentbinding?.MarkingReference
				?? currentDocument.PageManager.ActiveMarking;

			string currentTableName = dataTable?.Name;
			string currentMarkingName = currentMarking.Name;

			// An empty stored template counts as the default and is shown as "{0}"; SaveDialog
			// reverses this by storing an empty string when IsDefaultExpression is set.
			bool defaultExpressionIsUsed = currentbinding is null || currentbinding.ExpressionTemplate.Length == 0;
			string expressionTemplate = defaultExpressionIsUsed
				? "{0}"
				: currentbinding.ExpressionTemplate;

			return new ColumnFromMarkedSelectedSettings(
				currentTableName,
				currentMarkingName,
				expressionTemplate,
				defaultExpressionIsUsed
			);
		}

		/// <summary>
		/// The current column is kept only if its type is simple; otherwise the first simple column
		/// of the table is used, or null when there is none.
		/// </summary>
		private static DataColumn GetInitialColumn(DataTable currentTable, DataColumn currentColumn) {
			if (currentColumn != null && currentColumn.Properties.DataType.IsSimple) {
				return currentColumn;
			}
			return currentTable.Columns.FirstOrDefault(c => c.Properties.DataType.IsSimple);
		}

		/// <summary>
		/// Gives client the information that is needed to initialize the control.
		/// </summary>
		protected override void GetInitializationScriptCore(StringBuilder scriptBuilder, Axis snapshotNode) {
			base.GetInitializationScriptCore(scriptBuilder, snapshotNode);
			scriptBuilder.Append($@"Elteno.Application.ColumnFromMarked.initialize('{Id}', {GetSettings(snapshotNode).ToJson()});");
		}

		/// <summary>
		/// Called when client has invoked a method on server side instance.
		/// </summary>
		protected override void InvokeModifyImpl(string method, string args) {
			// Method names are compared ordinally with the command enum names; any other name goes
			// to the base class.
			if (ColumnFromMarkedCommandId.Close.ToString().EqualsOrdinal(method)) {
				OnDialogClosed();
			} else if (ColumnFromMarkedCommandId.Save.ToString().EqualsOrdinal(method)) {
				SaveDialog();
			} else if (ColumnFromMarkedCommandId.UpdateSelectedSettings.ToString().EqualsOrdinal(method)) {
				var dataManager = Model.Context.GetService<DataManager>();

				selectedSettings = ColumnFromMarkedSelectedSettings.FromJson(args);

				// The selector is rebuilt only when the chosen table differs from its model, so
				// changing just the marking or expression keeps the selected column.
				var chosenTable = dataManager.Tables[selectedSettings.TableName];
				if (chosenTable != columnSelectorWebView.Model) {
					var initialColumn = GetInitialColumn(chosenTable, null);
					columnSelectorWebView = CreateColumnSelector(chosenTable, initialColumn);
				}

				TriggerUpdate();
			} else {
				base.InvokeModifyImpl(method, args);
			}
		}

		private void TriggerUpdate() {
			TriggerEvent("update", GetSettings(Model));
		}

		internal void SaveDialog() {
			var dataManager = Model.Context.GetService<DataManager>();

			// The binding is created if absent, and column, marking and template are set together
			// inside one transaction.
			Model.Transactions.ExecuteTransaction(() => {
				if (Model.Binding is null) {
					Model.Binding = new AxisBinding();
				}
				Model.Binding.ColumnReference = columnSelectorWebView.SelectedColumn;
				Model.Binding.MarkingReference = dataManager.Markings[selectedSettings.MarkingName];
				Model.Binding.ExpressionTemplate = selectedSettings.IsDefaultExpression
					? string.Empty
					: selectedSettings.Expression;
			});
		}

		private ColumnFromMarkedSettings GetSettings(Axis snapshotNode) {
			var dataManager = snapshotNode.Context.GetService<DataManager>();

			string[] tableNames = dataManager.Tables.Select(t => t.Name).ToArray();
			string[] markingNames = dataManager.Markings.Select(m => m.Name).ToArray();

			string BuildParameterExpression(DataTable table, DataColumn column) {
				var expressionBuilder = new StringBuilder();
				// Boolean columns are aggregated with Max, all others with MostCommon, giving one
				// value over the marked rows for the sample.
				expressionBuilder.Append( column.DataType == Dxp.Data.DataType.Boolean ? "Max" : "MostCommon");
				return expressionBuilder
					.Append("(")
					.AppendIdentifier(column.Name, table.Name)
					.Append(")")
					.ToString();
			}

			string ComputeSample(DataTable dataTable, DataColumn dataColumn, DataMarkingSelection marking, string expressionTemplate) {
				string rawExpression = BuildParameterExpression(dataTable, dataColumn);
				PlotExpressionParsed expressionParsed = AxisBinding.GenerateExpression(dataTable, marking, rawExpression, expressionTemplate);

				// A valid, non-empty expression is shown pretty-printed; failing that, a marking
				// with no rows in the table gets the no-marked-rows message, and anything else
				// gets the error message.
				if (expressionParsed != null && expressionParsed.IsValid && !expressionParsed.IsEmpty) {
					return expressionParsed.PrettyPrint();
				} else if (marking.GetSelection2(dataTable).IsEmpty()) {
					return WebControlResources.ColumnFromMarked_AxisBindingNoMarkedRows;
				} else {
					return WebControlResources.ColumnFromMarked_AxisBindingError;
				}
			}

			var columnForSampling = columnSelectorWebView.SelectedColumn;
			// The sample table is the selected column's own table, not the one named in
			// selectedSettings.
			var tableForSampling = columnForSampling?.Context.GetAncestor<DataTable>();
			var markingForSampling = dataManager.Markings[selectedSettings.MarkingName];

			// Without a selected column no sample is computed and the error message is sent
			// instead.
			var computedSample = columnForSampling is null
				? WebControlResources.ColumnFromMarked_AxisBindingError
				: ComputeSample(
				tableForSampling,
				columnForSampling,
				markingForSampling,
				selectedSettings.Expression);

			var initializationArg = columnSelectorWebView.InitializationArg;

			return new ColumnFromMarkedSettings(
				tableNames,
				markingNames,
				selectedSettings,
				computedSample,
				initializationArg,
				isFromModal);
		}
	}
}
