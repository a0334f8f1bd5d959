/*
 * Builds the drag-and-drop targets shown over a graphical table when data columns are dragged onto
 * it. After the base targets, it adds a row-axis target and then one target column per table
 * column, holding targets for the axes of that column's miniature. Last comes a column of targets
 * that each add a new miniature of one kind, bound to the first dragged column. Column separators
 * divide the row-axis group, the per-column groups and the add-new group. Tooltips combine the
 * dragged column's name with a display name for each table column.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Miniatures;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using System;

namespace Elteno.Dxp.Web.Forms.DragDrop
{
	internal class GraphicalTableDropTargetAreaController : VisualizationDropTargetAreaController<GraphicalTable>
	{
		public GraphicalTableDropTargetAreaController(GraphicalTable visualization) : base(visualization)
		{
		}

		/// <summary>
		/// Runs the base targets first. It then stops early when the table has no data table or
		/// nothing draggable resolves to data columns, so only the base targets remain in those
		/// cases.
		/// </summary>
		protected override void AddDataColumnDropTargets(GraphicalTable visualization, DropTargetArea area, string displayText, JsonBundle dragEventArgs)
		{
			base.AddDataColumnDropTargets(visualization, area, displayText, dragEventArgs);

			var axisDataTable = visualization.Data.DataTableReference;
			if (axisDataTable == null)
				return;

			var columns = DropTargetArea.GetDataColumns(visualization, dragEventArgs);

			if (columns.Count == 0)
				return;

			// Only the first dragged column is used, both for tooltip names and for the add-new
			// targets, even when several columns are dragged.
			var column = columns[0];

			// The returned delegate adds one target for a given axis, icon path and description;
			// here it is used only once, for the row axis.
			Action<IDataAxis, string, string> addAxisTargetMethod = area.CreateAddAxisTargetMethod(visualization, column.Name, axisDataTable, dragEventArgs);
			addAxisTargetMethod.Invoke(visualization.RowAxis, "Images/DropTargets/1.CrossTable-Vertical-And--2.HeatMap-Vertical.svg", WebControlResources.DropTargetRowAxisDescription);
			area.AddColumnSeparator();

			// Counts the table columns visited, so the trailing separator is added only when at
			// least one table column produced a target column.
			int columnIndex = 0;
			foreach (GraphicalTableColumn tableColumn in visualization.Columns)
			{
				// A target column is added for every table column, even one whose miniature
				// matches none of the checks below and so gets no targets.
				DropTargetColumn targetColumn = area.AddColumn();
				// The type checks are independent ifs rather than an else chain. Sparklines and
				// bullet graphs each get two targets; for a bullet graph the second is bound to
				// the comparative value expression column.
				if (tableColumn.Visualization is SparklineMiniatureVisualization sparkline)
				{
					targetColumn.AddTarget(visualization, "Images/DropTargets/Sparkline-YAxis.svg", Localization.Format(WebControlResources.DropTargetSparklineYAxisDescription, column.Name, GetColumnDisplayName(tableColumn)), sparkline.YAxis);
					targetColumn.AddTarget(visualization, "Images/DropTargets/Sparkline-XAxis.svg", Localization.Format(WebControlResources.DropTargetSparklineXAxisDescription, column.Name, GetColumnDisplayName(tableColumn)), sparkline.XAxis);
				}

				if (tableColumn.Visualization is CalculatedValueMiniatureVisualization calculatedValue)
				{
					targetColumn.AddTarget(visualization, "Images/DropTargets/Calculate-ValueAxis.svg", Localization.Format(WebControlResources.DropTargetCalculatedValueAxisDescription, column.Name, GetColumnDisplayName(tableColumn)), calculatedValue.ValueAxis);
				}

				if (tableColumn.Visualization is IconMiniatureVisualization icon)
				{
					targetColumn.AddTarget(visualization, "Images/DropTargets/IconAxis.svg", Localization.Format(WebControlResources.DropTargetIconAxisDescription, column.Name, GetColumnDisplayName(tableColumn)), icon.IconAxis);
				}

				if (tableColumn.Visualization is BulletGraphMiniatureVisualization bulletGraph)
				{
					targetColumn.AddTarget(visualization, "Images/DropTargets/BulletGraph-MeasureAxis.svg", Localization.Format(WebControlResources.DropTargetBulletGraphValueAxisDescription, column.Name, GetColumnDisplayName(tableColumn)), bulletGraph.ValueAxis);
					targetColumn.AddTarget(visualization, "Images/DropTargets/BulletGraph-Comparative-MeasureAxis.svg", Localization.Format(WebControlResources.DropTargetBulletGraphComparativeValueAxisDescription, column.Name, GetColumnDisplayName(tableColumn)), bulletGraph.ComparativeValueExpressionColumn);
				}

				columnIndex++;
			}

			if (columnIndex > 0)
				area.AddColumnSeparator();

			// The four add-new targets share one row in a fresh column. Each drop ignores its
			// argument and calls OnDropDataColumn for its miniature type with the captured first
			// column.
			DropTargetRow newVisualizationRoot = area.AddColumn().AddRow();
			newVisualizationRoot.AddTarget("Images/DropTargets/Sparkline-AddNew.svg", Localization.Format(WebControlResources.DropTargetNewSparklineDescription, column.Name), _ => visualization.Columns.OnDropDataColumn<SparklineMiniatureVisualization>(column));
			newVisualizationRoot.AddTarget("Images/DropTargets/Calculate-Value-Add-New.svg", Localization.Format(WebControlResources.DropTargetNewCalculatedValueDescription, column.Name), _ => visualization.Columns.OnDropDataColumn<CalculatedValueMiniatureVisualization>(column));
			newVisualizationRoot.AddTarget("Images/DropTargets/Icon-AddNew.svg", Localization.Format(WebControlResources.DropTargetNewIconDescription, column.Name), _ => visualization.Columns.OnDropDataColumn<IconMiniatureVisualization>(column));
			newVisualizationRoot.AddTarget("Images/DropTargets/BulletGraph-AddNew.svg", Localization.Format(WebControlResources.DropTargetNewBulletGraphDescription, column.Name), _ => visualization.Columns.OnDropDataColumn<BulletGraphMiniatureVisualization>(column));
		}

		/// <summary>
		/// Uses the column title in single quotes when it is set and shown, and otherwise the
		/// miniature type's display name. For example, title "Sales" with ShowTitle true gives
		/// 'Sales', while an empty title or ShowTitle false gives the type name.
		/// </summary>
		private static string GetColumnDisplayName(GraphicalTableColumn column)
		{
			if (string.IsNullOrEmpty(column.Title) || !column.ShowTitle)
				return column.Visualization.TypeId.DisplayName;

			return Localization.FormatInvariant("'{0}'", column.Title);
		}
	}
}
