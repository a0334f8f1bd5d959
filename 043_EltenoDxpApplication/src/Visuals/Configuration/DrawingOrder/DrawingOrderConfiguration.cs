/*
 * Binds a scatter plot's drawing-order axis to the properties panel. Get copies the axis
 * expression and reversed flag into DrawingOrderSettings, and Set writes each non-null field back
 * to the same axis on Node. The trigger watches those two axis properties. GetAxes hands the axis
 * to the card header tray. The search strings cover the card header, the reversed option, the
 * generic axis-expression term, the tab and the current expression.
 */
using System.Collections.Generic;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Application.Properties;

namespace Elteno.Dxp.Application.Visuals.Configuration.DrawingOrder {
    internal class DrawingOrderConfiguration : ConfigurableProperty<ScatterPlot, DrawingOrderSettings> {
        public static DrawingOrderConfiguration Create(ScatterPlot scatterPlot) => new DrawingOrderConfiguration(scatterPlot);

        private DrawingOrderConfiguration(ScatterPlot scatterPlot) : base(scatterPlot) { }

        public override PropertyInvariantName InvariantName => PropertyInvariantName.DrawingOrder;

        public override DrawingOrderSettings Get(ScatterPlot modelSnapshot) {
            var drawingOrderAxis = modelSnapshot.DrawingOrderAxis;

            return new DrawingOrderSettings(drawingOrderAxis.Expression, drawingOrderAxis.Reversed);
        }

        public override Dictionary<AxisTrayKey, Axis> GetAxes() => new Dictionary<AxisTrayKey, Axis>
            {[AxisTrayKey.CardHeader] = Node.DrawingOrderAxis};

        /// <summary>
        /// Reversed is applied before Expression, and a null field is skipped, so
        /// DrawingOrderSettings(null, true) only reverses the order and keeps the expression.
        /// </summary>
        public override (DrawingOrderSettings, bool) Set(DrawingOrderSettings settings){
            var drawingOrderAxis = Node.DrawingOrderAxis;
            if (settings.IsReversed != null) {
                drawingOrderAxis.Reversed = (bool)settings.IsReversed;
            }

            if (settings.Expression != null) {
                drawingOrderAxis.Expression = settings.Expression;
            }

            return (settings, false);
        }

        /// <summary>
        /// The trigger names only Expression and Reversed, the same two axis properties that Get
        /// reads and Set writes.
        /// </summary>
        public override Trigger GetOnChangeTrigger() => Trigger.CreatePropertyTrigger(Node.DrawingOrderAxis, Axis.PropertyNames.Expression, OrderByAxis.PropertyNames.Reversed);

        public override IEnumerable<string> GetSearchStrings(ScatterPlot modelSnapshot) {
            yield return Resources.VisualizationPropertiesPanel_DrawingOrder_Card_Header;
            yield return Resources.VisualizationPropertiesPanel_DrawingOrder_Reversed;
            yield return Resources.VisualizationPropertiesPanel_Card_with_axis_expression_search_term;
            yield return modelSnapshot.DrawingOrderAxis.Expression;
            yield return Resources.VisualizationPropertiesPanel_Tab_Configuration;
        }
    }
}
