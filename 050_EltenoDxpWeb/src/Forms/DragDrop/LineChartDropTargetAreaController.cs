/*
 * Adds the line-chart-specific drop targets of a trellis plot: X-axis, Y-axis, line-by and color
 * targets. All four go through one delegate bound to the chart's data table.
 */
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Json;
using System;

namespace Elteno.Dxp.Web.Forms.DragDrop
{
	internal class LineChartDropTargetAreaController : TrellisPlotDropTargetAreaController<LineChart>
	{
		public LineChartDropTargetAreaController(LineChart visualization) : base(visualization)
		{
		}

		protected override void AddDropTargetsForPlotSpecificAxes(LineChart plot, DropTargetArea area, string displayText, JsonBundle dragEventArgs)
		{
			// The targets are added in the order of the calls below.
			Action<IDataAxis, string, string> addAxisTargetMethod = area.CreateAddAxisTargetMethod(plot, displayText, plot.Data.DataTableReference, dragEventArgs);

			addAxisTargetMethod.Invoke(plot.XAxis, "Images/DropTargets/1.XAxis-And--2.Columns-Parallel-Coordinates.svg", WebControlResources.DropTargetDescriptionXAxis);
			addAxisTargetMethod.Invoke(plot.YAxis, "Images/DropTargets/YAxis.svg", WebControlResources.DropTargetDescriptionYAxis);
			addAxisTargetMethod.Invoke(plot.LineByAxis, "Images/DropTargets/LineBy.svg", WebControlResources.DropTargetDescriptionLineByAxis);
			addAxisTargetMethod.Invoke(plot.ColorAxis, "Images/DropTargets/ColorBy.svg", WebControlResources.DropTargetDescriptionColorAxis);
		}
	}
}
