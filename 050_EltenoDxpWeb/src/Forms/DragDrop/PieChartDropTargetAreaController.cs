/*
 * Supplies the pie chart's hook from the trellis base class with two drop targets, for sector size
 * and color, each built through the area's add-axis factory with an icon and a localized
 * description.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Forms.DragDrop {
    internal class PieChartDropTargetAreaController : TrellisPlotDropTargetAreaController<PieChart> {

        public PieChartDropTargetAreaController(PieChart visualization)
            : base(visualization) { }

        protected override void AddDropTargetsForPlotSpecificAxes(PieChart plot, DropTargetArea area, string displayText, JsonBundle dragEventArgs) {
            // The factory binds plot, display text, data table and drag arguments once, so each
            // call names only an axis, icon and description.
            var method = area.CreateAddAxisTargetMethod(plot, displayText, plot.Data.DataTableReference, dragEventArgs);
            method(plot.SectorSizeAxis, "Images/DropTargets/Sector-Size.svg", WebControlResources.DropTargetDescriptionSectorSizeAxis);
            method(plot.ColorAxis, "Images/DropTargets/ColorBy.svg", WebControlResources.DropTargetDescriptionColorAxis);
        }
    }
}
