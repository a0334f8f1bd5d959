/*
 * Builds the drop targets shown when a column is dragged over a cross table. The base controller's
 * targets are added first, then one target for each data axis: rows, columns and cell measures.
 * Each target comes from one factory delegate bound to the plot, its data table and the drag
 * arguments.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Forms.DragDrop;

// ReSharper disable once CheckNamespace
namespace Elteno.Dxp.Web.Forms.DragDrop
{
	internal class CrossTablePlotDropTargetAreaController : VisualizationDropTargetAreaController<CrossTablePlot>
	{
		public CrossTablePlotDropTargetAreaController(CrossTablePlot visualization) : base(visualization)
		{
		}

		#region Overrides of VisualizationDropTargetAreaController<CrossTablePlot>
		protected override void AddDataColumnDropTargets(CrossTablePlot plot, DropTargetArea area, string displayText, JsonBundle dragEventArgs)
		{
			base.AddDataColumnDropTargets(plot, area, displayText, dragEventArgs);

			// The returned delegate captures the plot, table and drag state, so each axis call
			// needs only the axis, an icon path and a description.
			var addAxisTarget = area.CreateAddAxisTargetMethod(plot, displayText, plot.Data.DataTableReference, dragEventArgs);

			addAxisTarget(plot.RowDataAxis, "Images/DropTargets/1.CrossTable-Vertical-And--2.HeatMap-Vertical.svg", WebControlResources.DropTargetDescriptionRowAxis);
			addAxisTarget(plot.ColumnDataAxis, "Images/DropTargets/1.CrossTable-Horizontal-And--2.HeatMap-Horizontal.svg", WebControlResources.DropTargetDescriptionColumnAxis);
			addAxisTarget(plot.MeasureAxis, "Images/DropTargets/CrossTable-Cells.svg", WebControlResources.DropTargetDescriptionMeasureAxis);
		}
		#endregion
	}
}
