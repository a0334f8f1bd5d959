using Elteno.Dxp.Application.Visuals;

// ReSharper disable once CheckNamespace
namespace Elteno.Dxp.Web.Forms.DragDrop
{
    /// <summary>
    /// Provides drop target area controller for the waterfall chart.
    /// </summary>
    // ReSharper disable once UnusedMember.Global
    internal class WaterfallChartDropTargetAreaController : TrellisPlotDropTargetAreaController<WaterfallChart>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WaterfallChartDropTargetAreaController"/> class.
        /// </summary>
        public WaterfallChartDropTargetAreaController(WaterfallChart visualization) : base(visualization)
        {
        }

        /// <summary>
        /// Adds drop targets for plot-specific axes of a Waterfall Chart.
        /// </summary>
        protected override void AddDropTargetsForPlotSpecificAxes(WaterfallChart plot, DropTargetArea area, 
            string displayText, Json.JsonBundle dragEventArgs)
        {
            // The helper is bound to this plot's data table, so each axis target checks the
            // dragged columns against that table.
            var addAxisTarget = area.CreateAddAxisTargetMethod(plot, displayText, plot.Data.DataTableReference, dragEventArgs);

            // When the plot is transposed the category axis is the Y axis, so the same icons and
            // descriptions are moved onto the swapped axes. This keeps the category and value
            // targets tied to their roles, not to their screen direction.
            if(plot.IsTransposed)
            {
                addAxisTarget(plot.YAxis, "Images/DropTargets/1.XAxis-And--2.Columns-Parallel-Coordinates.svg",
                    WebControlResources.DropTargetDescriptionCategoryAxis);
                addAxisTarget(plot.XAxis, "Images/DropTargets/YAxis.svg",
                    WebControlResources.DropTargetDescriptionValueAxis);
            }
            else
            {
                addAxisTarget(plot.XAxis, "Images/DropTargets/1.XAxis-And--2.Columns-Parallel-Coordinates.svg",
                    WebControlResources.DropTargetDescriptionCategoryAxis);
                addAxisTarget(plot.YAxis, "Images/DropTargets/YAxis.svg",
                    WebControlResources.DropTargetDescriptionValueAxis);
            }
            // The color target is added last and does not depend on transposition.
            addAxisTarget(plot.ColorAxis, "Images/DropTargets/ColorBy.svg",
                WebControlResources.DropTargetDescriptionColorAxis);
        }
    }
}
