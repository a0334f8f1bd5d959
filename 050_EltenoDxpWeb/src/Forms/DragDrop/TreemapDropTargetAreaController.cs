/*
 * Supplies the treemap's hook from the trellis base class with drop targets for hierarchy, size
 * and color. All three are created through the area's add-axis factory, with treemap icons for
 * hierarchy and size and the shared color-by icon.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Forms.DragDrop {
    internal class TreemapDropTargetAreaController : TrellisPlotDropTargetAreaController<Treemap> {

        public TreemapDropTargetAreaController(Treemap visualization)
            : base(visualization) { }

        protected override void AddDropTargetsForPlotSpecificAxes(Treemap plot, DropTargetArea area, string displayText, JsonBundle dragEventArgs) {
            // The factory is built once from the plot's data table and drag arguments and reused
            // for all three axes.
            var method = area.CreateAddAxisTargetMethod(plot, displayText, plot.Data.DataTableReference, dragEventArgs);
            method(plot.HierarchyAxis, "Images/DropTargets/Treemap-Hierarchy.svg", WebControlResources.DropTargetDescriptionHierarchyAxis);
            method(plot.SizeAxis, "Images/DropTargets/Treemap-Size.svg", WebControlResources.DropTargetDescriptionSizeAxis);
            method(plot.ColorAxis, "Images/DropTargets/ColorBy.svg", WebControlResources.DropTargetDescriptionColorAxis);
        }
    }
}
