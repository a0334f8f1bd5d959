/*
 * Adds the heat-map-specific drop targets of a trellis plot: a measure-axis target, an optional
 * target that appends the dragged expressions to the measure axis, then X-axis and Y-axis targets,
 * in that order.
 */
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Elteno.Dxp.Web.Forms.DragDrop
{
	internal class HeatMapDropTargetAreaController : TrellisPlotDropTargetAreaController<HeatMap>
	{
		public HeatMapDropTargetAreaController(HeatMap visualization) : base(visualization)
		{
		}

		protected override void AddDropTargetsForPlotSpecificAxes(HeatMap plot, DropTargetArea area, string displayText, JsonBundle dragEventArgs)
		{
			// Every axis target here goes through one delegate bound to the plot's data table.
			Action<IDataAxis, string, string> addAxisTargetMethod = area.CreateAddAxisTargetMethod(plot, displayText, plot.Data.DataTableReference, dragEventArgs);

			addAxisTargetMethod.Invoke(plot.MeasureAxis, "Images/DropTargets/HeatMap-Measures.svg", WebControlResources.DropTargetDescriptionMeasureAxis);

			// The add-to-measures target is considered only when the drag yields expressions for
			// the plot's data table.
			PlotExpressionParsed expressions = DropTarget.GetDragExpressions(dragEventArgs, plot.Data.DataTableReference);
			if (!expressions.IsEmpty)
			{
				// Drops are disabled when any dragged expression is a simple expression not
				// allowed on a continuous axis. In that case the target is still added, but its
				// enabled callback returns false.
				bool enabled = !expressions.AxisExpressions.Any(e => e.IsSimpleExpressionNotAllowedOnContinuousAxis);

				IList<DataColumn> dataColumns = DropTargetArea.GetDataColumns(plot, dragEventArgs);
				bool alreadyDding = false;

				if (enabled && dataColumns != null && dataColumns.Count > 0)
				{
					// The add-to-measures target is left out entirely when any dragged column
					// belongs to another data table or is a hierarchy column.
					alreadyDding = dataColumns.Any(c => (plot.Data.DataTableReference != c.Context.GetAncestor<DataTable>()) || c.IsHierarchyColumn);
				}


				// Runs as one transaction: the dragged expressions, made continuous, are appended
				// to the current measure expression. PlotHeuristics.ChangeAxisExpressions is then
				// applied to the combined expression.
				Action<JsonBundle> addMeasureAxisExpressions = args => plot.Transactions.ExecuteTransaction(() =>
				{
					plot.MeasureAxis.PlotExpression = plot.MeasureAxis.PlotExpression.Add(expressions.MakeContinuous());
					PlotHeuristics.ChangeAxisExpressions(plot.MeasureAxis, plot.MeasureAxis.PlotExpression, -1, -1);
				});

				if(!alreadyDding)
				{
					area.AddColumn().AddRow().AddTarget("Images/DropTargets/heatMap-MeasuresAdd.svg", Localization.Format(WebControlResources.DropTargetDescriptionAddColumnsToMeasureAxis), addMeasureAxisExpressions, () => enabled);
				}

			}

			addAxisTargetMethod.Invoke(plot.XAxis, "Images/DropTargets/1.CrossTable-Horizontal-And--2.HeatMap-Horizontal.svg", WebControlResources.DropTargetDescriptionXAxis);
			addAxisTargetMethod.Invoke(plot.YAxis, "Images/DropTargets/1.CrossTable-Vertical-And--2.HeatMap-Vertical.svg", WebControlResources.DropTargetDescriptionYAxis);
		}
	}

}
