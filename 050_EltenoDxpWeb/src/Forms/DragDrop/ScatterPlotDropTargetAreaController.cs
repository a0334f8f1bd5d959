/*
 * Adds scatter plot drop targets on top of the trellis base behavior. X, Y and color targets are
 * always offered, and size and shape targets only when tiled markers are off. When the feature
 * toggle allows it, the area also gets targets for dropping data function definitions, added after
 * the base class has filled it.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Forms.DragDrop {
    internal class ScatterPlotDropTargetAreaController : TrellisPlotDropTargetAreaController<ScatterPlot> {

        public ScatterPlotDropTargetAreaController(ScatterPlot visualization)
            : base(visualization) { }

        public override void PopulateDropTargetArea(DocumentNode model, JsonBundle dragEventArgs, DropTargetArea area, IWebAnalysis webAnalysis) {
            // The cast requires the model to be a ScatterPlot; any other node type throws
            // InvalidCastException before anything is added.
            var plot = (ScatterPlot)model;

            //Add the target areas that we get from the base class.
            base.PopulateDropTargetArea(model, dragEventArgs, area, webAnalysis);

            //Add target areas to handle data function drops.
            if (FeatureToggles.AllowDragAndDropDfd) {
                // The same plot, drag arguments, area and analysis passed to the base call are
                // handed on, so these targets join the ones already in the area.
                DragDropDataFunctionDefinitionHelper.HandleScatterPlotPlotDragAndDrop(plot, dragEventArgs, area, webAnalysis);
            }
        }

        protected override void AddDropTargetsForPlotSpecificAxes(ScatterPlot plot, DropTargetArea area, string displayText, JsonBundle dragEventArgs) {
            var method = area.CreateAddAxisTargetMethod(plot, displayText, plot.Data.DataTableReference, dragEventArgs);
            method(plot.XAxis, "Images/DropTargets/1.XAxis-And--2.Columns-Parallel-Coordinates.svg", WebControlResources.DropTargetDescriptionXAxis);
            method(plot.YAxis, "Images/DropTargets/YAxis.svg", WebControlResources.DropTargetDescriptionYAxis);
            method(plot.ColorAxis, "Images/DropTargets/ColorBy.svg", WebControlResources.DropTargetDescriptionColorAxis);
            // With tiled markers on, only X, Y and color targets are offered.
            if (!plot.ScatterLayer.IsTiledMarkersOn) {
                method(plot.SizeAxis, "Images/DropTargets/SizeBy.svg", WebControlResources.DropTargetDescriptionSizeAxis);
                method(plot.ShapeAxis, "Images/DropTargets/ShapeBy.svg", WebControlResources.DropTargetDescriptionShapeAxis);
            }
        }
    }
}
