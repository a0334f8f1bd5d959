/*
 * Removes marked values from the value groups of binned columns shown on a visualization's
 * categorical axes. FindColumnCandidates picks the binned columns whose expressions are
 * bin-by-specific-values expressions. It also builds one cursor per such column over the marked
 * rows of the plot's view. Ungroup reads the distinct marked values through those cursors. It then
 * rewrites each column's expression inside a transaction. IsEnabled runs the same candidate search
 * and needs at least one column to be found.
 */
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Visuals {
	internal static class UngroupMarkedModel {
		internal static string MenuText {
			get {
				return Properties.Resources.UngroupMarkedModel_MenuText;
			}
		}

		internal static string MenuTextWeb {
			get {
				return Properties.Resources.UngroupMarkedTool_MenuTextWeb;
			}
		}
		/// <summary>
		/// Resolves the interactive visualization when there is one, so the marking and axes come
		/// from the same visualization that is edited.
		/// </summary>
		internal static void Ungroup(Visualization visualization) {
			var itVisualization = visualization.GetInteractiveVisualization();
			if (itVisualization != null) {
				visualization = itVisualization;
			}
			// The inner view is preferred, and the axis configurations are fetched for whichever
			// view type was chosen, so axis level names match the view's columns.
			var view = visualization.PlotDataModel.InnerView ?? visualization.PlotDataModel.View;
			DataTable dataTable = visualization.Data.DataTableReference;
			var axes = visualization.DataConfiguration.GetCategoricalNonEmptyAxisConfigurationsIncludingContinuousBinning(view.ViewType == DataViewType.Inner);

			List<string> columnNames;
			Dictionary<string, List<Pair<PlotDataAxisConfiguration, int>>> usedAxes;
			DataRowCursorBuilder rowCursorBuilder;
			List<IDataRowCompatibleCursor> cursors;
			List<ColumnExpressionParsed> expressions;
			List<IDataColumn> columns;

			// columnNames, columns and cursors are filled together, one entry per candidate
			// column, so index i refers to the same column in all three.
			FindColumnCandidates(visualization, axes, dataTable, view, out columnNames, out usedAxes, out rowCursorBuilder, out cursors, out expressions, out columns);

			// One set per candidate column; the sets drop repeated values across marked rows.
			var items = columnNames.Select(cn => new HashSet<string>()).ToList();

			using (var rowCursor = rowCursorBuilder.Build()) {
				while (rowCursor.MoveNext()) {
					int i = 0;
					foreach (var c in cursors) {
						if (c.IsCurrentValueValid) {
							var fvc = new FormatConstantVisitor(c.CurrentValueAsObject);
							// Each value is formatted through its column's data type, giving
							// strings that can match the keys of boundariesByValue.
							items[i].Add(columns[i].Properties.DataType.Accept(fvc));
						}
						i++;
					}
				}
			}
			// Every column rewrite and axis change for this ungroup runs inside one transaction.
			visualization.Transactions.ExecuteTransaction(delegate {
				for (int i = 0; i < columns.Count; i++) {
					int idx = i;
					var dataColumn = dataTable.Columns[columnNames[idx]];
					var itemsForCurrentColumn = items[idx];
					if (dataColumn.Properties.ColumnType == DataColumnType.Binned) {
						Dictionary<string, List<string>> boundariesByValue;
						ColumnExpressionParsed fe;
						string otherValue;
						// The expression is parsed again from the table column; fe receives the
						// inner expression the bins are built on.
						if (ColumnExpressionParsed.Create(dataColumn.Properties.Expression, dataTable).TryGetBinByValuesParameters(out fe, out boundariesByValue, out otherValue)) {
							// Each marked value leaves its group, and a marked value equal to the
							// catch-all label clears it. Example: groups A and B plus "Other";
							// marking A keeps only B and "Other".
							foreach (var item in itemsForCurrentColumn) {
								if (boundariesByValue.ContainsKey(item)) {
									boundariesByValue.Remove(item);
								}
								if (otherValue != null && otherValue.EqualsOrdinal(item)) {
									otherValue = null;
								}
							}

							// If a group or the catch-all remains, the column gets a rebuilt bin
							// expression; otherwise the column is dropped.
							if (boundariesByValue.Count > 0 || otherValue != null) {
								var expression = GroupMarkedModel.CreateBinBySpecificValuesExpression(otherValue, fe.ToString(), boundariesByValue, false);
								dataColumn.As<CalculatedColumn>().Expression = expression;
							}
							else {
								//We have been caught ungrouping all together - so switch back to the original expression
								var axisExpressionParsed = AxisExpressionParsed.Continuous(fe);
								// Each pair holds an axis that shows this column and the position
								// of the expression within that axis.
								var allUsedAxes = usedAxes[columnNames[idx]];
								foreach (var axis in visualization.GetAxes()) {
									var usedAxis = allUsedAxes.FirstOrDefault(ua => ua.First.Name == axis.Name);
									if (usedAxis != null)
										axis.PlotExpressionParsed = axis.PlotExpressionParsed.ReplaceAxisExpression(axisExpressionParsed, usedAxis.Second);
								}
								// The column is removed only after every axis that used it points
								// at the continuous expression.
								dataTable.Columns.Remove(dataColumn);
							}
						}
					}
				}
			});
		}

		internal static bool IsEnabled(Visualization context) {
			var itVisualization = context.GetInteractiveVisualization();
			if (itVisualization != null) {
				context = itVisualization;
			}

			var view = context.PlotDataModel.InnerView ?? context.PlotDataModel.View;
			var dataTable = context.Data.DataTableReference;

			// Returns false without a search when the view is missing, is not evaluated and valid,
			// or has no marked rows.
			if (view == null || !view.IsEvaluatedAndValidInLive() || !view.IsAnyMarked()) {
				return false;
			}

			var axes = context.DataConfiguration.GetCategoricalNonEmptyAxisConfigurationsIncludingContinuousBinning(view.ViewType == DataViewType.Inner);

			List<string> columnNames;
			List<IDataColumn> columns;
			DataRowCursorBuilder rowCursorBuilder;
			List<IDataRowCompatibleCursor> cursors;
			Dictionary<string, List<Pair<PlotDataAxisConfiguration, int>>> usedAxes;
			List<ColumnExpressionParsed> expressions;
			FindColumnCandidates(context, axes, dataTable, view, out columnNames, out usedAxes, out rowCursorBuilder, out cursors, out expressions, out columns);


			// True when at least one bin-by-values column is on a categorical axis.
			return columnNames.Count > 0;
		}

		private static void FindColumnCandidates(Visualization visualization, IEnumerable<PlotDataAxisConfiguration> axes, DataTable dataTable, DataView2WithHierarchies view, out List<string> columnNames, out Dictionary<string, List<Pair<PlotDataAxisConfiguration, int>>> usedAxes,
												out DataRowCursorBuilder rowCursorBuilder, out List<IDataRowCompatibleCursor> cursors, out List<ColumnExpressionParsed> expressions, out List<IDataColumn> columns) {
			columnNames = new List<string>();
			usedAxes = new Dictionary<string, List<Pair<PlotDataAxisConfiguration, int>>>();

			cursors = new List<IDataRowCompatibleCursor>();
			rowCursorBuilder = new DataRowCursorBuilder(view);
			// Every cursor created from this builder reads only rows where the view's marking
			// column is true.
			rowCursorBuilder.WhereColumnIs(view.GetColumn("__Marking__"), true);

			expressions = new List<ColumnExpressionParsed>();
			columns = new List<IDataColumn>();
			foreach (var axis in axes) {
				// level counts the axis-level columns in the view, and l counts the expressions
				// within the axis. An excluded expression can span numLevels levels.
				int level = 0;
				int l = -1;
				foreach (var axisExp in axis.Expressions) {
					l++;
					int numLevels;
					if (GroupMarkedModel.ExcludeFromColumnCandidates(axisExp, visualization.DataConfiguration.IgnoreColumnNames, out numLevels)) {
						level += numLevels;
					}
					else {
						var columnNameQualified = axisExp.FirstColumnNameQualified.Name;
						DataColumn dataColumn;
						dataTable.Columns.TryGetValue(columnNameQualified, out dataColumn);
						// Every path that skips an expression still advances level, so later
						// expressions map to the right axis-level column.
						if (dataColumn == null || dataColumn.Properties.ColumnType != DataColumnType.Binned) {
							level++;
							continue;
						}

						ColumnExpressionParsed fe = ColumnExpressionParsed.Create(dataColumn.Properties.Expression, dataTable);
						if (fe.IsPreprocessorEntitiesUsed) {
							//In order to not use Custom Expressions or Parameters we won't continue if we are dealing with such columns
							level++;
							continue;
						}
						Dictionary<string, List<string>> boundariesByValue;
						string otherValue;
						if (!fe.TryGetBinByValuesParameters(out fe, out boundariesByValue, out otherValue)) {
							level++;
							continue;
						}

						var axisLevelColumnName = PlotDataModelNames.GetAxisLevelColumnName(axis.Name, level);
						var c = view.GetColumn(axisLevelColumnName);

						// A column shown on several axes gets one cursor; later uses only record
						// the axis and position, so the ungroup step can update all of them.
						if (columnNames.Contains(columnNameQualified)) {
							//A grouped column can only be ungrouped once
							usedAxes[columnNameQualified].Add(new Pair<PlotDataAxisConfiguration, int>(axis, l));
							level++;
							continue;
						}
						cursors.Add(rowCursorBuilder.Create(c));
						usedAxes.Add(columnNameQualified, new List<Pair<PlotDataAxisConfiguration, int>> { new Pair<PlotDataAxisConfiguration, int>(axis, l) });
						columnNames.Add(columnNameQualified);
						columns.Add(dataColumn);

						level++;
					}
				}
			}
		}
	}
}
