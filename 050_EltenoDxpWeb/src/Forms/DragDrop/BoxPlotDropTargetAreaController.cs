/*
 * Adds the drop targets for a box plot's X, Y and color axes when a column is dragged over it,
 * alongside the trellis targets from the generic base controller.
 */
using System;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Forms.DragDrop
{
    internal class BoxPlotDropTargetAreaController : TrellisPlotDropTargetAreaController<BoxPlot>
    {
        public BoxPlotDropTargetAreaController(BoxPlot visualization)
            : base(visualization)
        {
        }

        protected override void AddDropTargetsForPlotSpecificAxes(BoxPlot plot, DropTargetArea area, string displayText, JsonBundle dragEventArgs)
        {
            // The delegate holds the plot, display text, data table and drag arguments, so each
            // call names only the axis, its icon path and its localized description.
            Action<IDataAxis, string, string> addTargetForAxis = area.CreateAddAxisTargetMethod(
                plot, displayText, plot.Data.DataTableReference, dragEventArgs);

            addTargetForAxis(plot.XAxis, "Images/DropTargets/1.XAxis-And--2.Columns-Parallel-Coordinates.svg", WebControlResources.DropTargetDescriptionXAxis);
            addTargetForAxis(plot.YAxis, "Images/DropTargets/YAxis.svg", WebControlResources.DropTargetDescriptionYAxis);
            addTargetForAxis(plot.ColorAxis, "Images/DropTargets/ColorBy.svg", WebControlResources.DropTargetDescriptionColorAxis);
        }
    }
}
