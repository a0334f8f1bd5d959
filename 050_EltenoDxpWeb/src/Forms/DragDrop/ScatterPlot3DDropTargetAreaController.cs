/*
 * Supplies the 3D scatter plot's hook from the trellis base class with six drop targets, for X, Y,
 * Z, color, size and shape. Each is created through the area's add-axis factory with its own icon
 * and a localized description.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Forms.DragDrop {
    internal class ScatterPlot3DDropTargetAreaController : TrellisPlotDropTargetAreaController<ScatterPlot3D> {

        public ScatterPlot3DDropTargetAreaController(ScatterPlot3D plot)
            : base(plot) { }

        protected override void AddDropTargetsForPlotSpecificAxes(ScatterPlot3D plot, DropTargetArea area, string displayText, JsonBundle dragEventArgs) {
            // The returned delegate captures the plot, display text, data table and drag
            // arguments, so the six calls below differ only in axis, icon and text. They add their
            // targets in the order written.
            var method = area.CreateAddAxisTargetMethod(plot, displayText, plot.Data.DataTableReference, dragEventArgs);
            method(plot.XAxis, "Images/DropTargets/3DXAxis.svg", WebControlResources.DropTargetDescriptionXAxis);
            method(plot.YAxis, "Images/DropTargets/3DYAxis.svg", WebControlResources.DropTargetDescriptionYAxis);
            method(plot.ZAxis, "Images/DropTargets/3DZAxis.svg", WebControlResources.DropTargetDescriptionZAxis);
            method(plot.ColorAxis, "Images/DropTargets/ColorBy.svg", WebControlResources.DropTargetDescriptionColorAxis);
            method(plot.SizeAxis, "Images/DropTargets/SizeBy.svg", WebControlResources.DropTargetDescriptionSizeAxis);
            method(plot.ShapeAxis, "Images/DropTargets/ShapeBy.svg", WebControlResources.DropTargetDescriptionShapeAxis);
        }
    }
}
