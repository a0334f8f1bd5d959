/*
 * Adds the drop targets for a bar chart's own axes when a column is dragged over it, alongside
 * whatever trellis targets the generic base controller supplies. The category target goes to
 * whichever axis holds the categories: the X axis normally, or the Y axis when the chart is
 * transposed. A color-by target is added in both layouts.
 */
using System;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Forms.DragDrop
{
    internal class BarChartDropTargetAreaController: TrellisPlotDropTargetAreaController<BarChart>
    {

        public BarChartDropTargetAreaController(BarChart visualization)
            : base(visualization)
        {
        }

        protected override void AddDropTargetsForPlotSpecificAxes(BarChart plot, DropTargetArea area, string displayText, JsonBundle dragEventArgs)
        {
            // The returned delegate already holds the plot, display text, data table and drag
            // arguments, so each call names only the axis, icon path and description.
            Action<IDataAxis, string, string> addTargetForAxis = area.CreateAddAxisTargetMethod(
                plot, displayText, plot.Data.DataTableReference, dragEventArgs);
            // When transposed, the axes swap roles, so the Y axis gets the category icon and text
            // and the X axis gets the value ones.
            if (plot.IsTransposed == true)
            {
                addTargetForAxis(plot.YAxis, "Images/DropTargets/1.XAxis-And--2.Columns-Parallel-Coordinates.svg", WebControlResources.DropTargetDescriptionCategoryAxis);
                addTargetForAxis(plot.XAxis, "Images/DropTargets/YAxis.svg", WebControlResources.DropTargetDescriptionValueAxis);
            }
            else
            {
                addTargetForAxis(plot.XAxis, "Images/DropTargets/1.XAxis-And--2.Columns-Parallel-Coordinates.svg", WebControlResources.DropTargetDescriptionCategoryAxis);
                addTargetForAxis(plot.YAxis, "Images/DropTargets/YAxis.svg", WebControlResources.DropTargetDescriptionValueAxis);
            }
            addTargetForAxis(plot.ColorAxis, "Images/DropTargets/ColorBy.svg", WebControlResources.DropTargetDescriptionColorAxis);            
        }
    }
}
