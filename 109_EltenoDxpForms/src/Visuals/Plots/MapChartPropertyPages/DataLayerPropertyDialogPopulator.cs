/*
 * Picks the property-dialog pages and the General page help id for a map data layer by testing the
 * runtime type of the layer's visualization. Feature-layer and marker-layer visualizations each
 * get their own fixed list of pages. Any other visualization type, including a null one, gets no
 * specific pages and a fallback help id. Each page is registered as a factory delegate that
 * captures the visualization, so the page object is only built when the dialog invokes that
 * delegate. Each page is given its own help topic string at construction.
 */
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Forms.Visuals.Coloring;

namespace Elteno.Dxp.Forms.Visuals.Plots.MapChartPropertyPages
{
    /// <summary>
    /// Represents a property dialog populator for data layers.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class DataLayerPropertyDialogPopulator : LayerPropertyDialogPopulator<MapChartDataLayer>
    {
        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        public DataLayerPropertyDialogPopulator(MapChartDataLayer model)
            : base(model)
        {
        }

        /// <summary>
        /// Returns the help id for the general page.
        /// </summary>
        protected override string HelpIdForTheGeneralPage
        {
            get
            {
                // The feature type is tested before the marker type, so an object that matched
                // both would get the feature id.
                if (Model.Visualization is FeatureLayerVisualization)
                    return "120202";
                else if (Model.Visualization is MarkerLayerVisualization)
                    return "120102";
                // Reached when the visualization is neither type; `is` is false for null, so a
                // null visualization also lands here.
                return "9999999";
            }
        }

        /// <summary>
        /// Adds the visualization-specific pages to the property dialog.
        /// </summary>
        /// <param name="propertyDialog">The property dialog.</param>
        public override void AddVisualizationSpecificPages(PropertyDialog propertyDialog)
        {
            // `as` yields null for a null visualization or any other type, which sends control to
            // the marker test below.
            var visLayer = Model.Visualization as FeatureLayerVisualization;
            if (visLayer != null)
            {
                // Only one of the two page sets is ever added. When neither cast succeeds, nothing
                // is added at all.
                AddPagesForFeatureLayerVisualization(propertyDialog, visLayer);
            }
            else
            {
                var layerVis = Model.Visualization as MarkerLayerVisualization;
                if (layerVis != null)
                {
                    AddPagesForMarkerLayerVisualization(propertyDialog, layerVis);
                }
            }
        }

        /// <summary>
        /// Static: everything it needs comes from the captured visualization, not from the
        /// populator's Model.
        /// </summary>
        private static void AddPagesForFeatureLayerVisualization(PropertyDialog propertyDialog, FeatureLayerVisualization layerVisualization)
        {
            // Every delegate ignores its argument and builds its page from the captured
            // layerVisualization. The AddPage calls run in the order written here.
            propertyDialog.AddPage(Properties.Resources.DataPropertyDialogTitle, delegate (object model) { return new LayerDataPropertyPage(layerVisualization.DataLayer, "120224"); });
            propertyDialog.AddPage(Properties.Resources.AppearancePropertyDialogTitle, delegate (object model) { return new FeatureLayerAppearancePropertyPage(layerVisualization, "120203"); });
            propertyDialog.AddPage(Properties.Resources.GeocodingPropertyPageTitle, delegate (object model) { return new FeatureLayerGeocodingPropertyPage(layerVisualization, "120246"); });
            propertyDialog.AddPage(Properties.Resources.ColorsPropertyDialogTitle, delegate (object model) { return new ColoringPropertyPage(layerVisualization.ColorAxis, "120212"); });
            propertyDialog.AddPage(Properties.Resources.LabelsPropertyDialogTitle, delegate (object model) { return new ScatterPlotLabelsPropertyPage(layerVisualization, "120215"); });
            propertyDialog.AddPage(Properties.Resources.ToolTipsPropertyDialogTitle, delegate (object model) { return new DetailsPropertyPage(layerVisualization.Details, "120216"); });
            propertyDialog.AddPage(Properties.Resources.SelectionsPropertyDialogTitle, delegate (object a) { return new SelectionsPropertyPage(layerVisualization, "120232"); });
            // The bool returned by TryGetFilterRules is not checked. The page receives whatever
            // value the out variable holds after the call.
            propertyDialog.AddPage(Properties.Resources.RulesPropertyDialogTitle, delegate (object a) { layerVisualization.TryGetFilterRules(out var rules); return new RulesPropertyPage(rules, "120231"); });
        }

        /// <summary>
        /// Unlike the feature list, most of these pages are bound to the visualization's
        /// ScatterLayer rather than to the visualization itself.
        /// </summary>
        private static void AddPagesForMarkerLayerVisualization(PropertyDialog propertyDialog, MarkerLayerVisualization layerVisualization)
        {
            propertyDialog.AddPage(Properties.Resources.DataPropertyDialogTitle, delegate (object model) { return new LayerDataPropertyPage(layerVisualization.DataLayer, "120124"); });
            propertyDialog.AddPage(Properties.Resources.AppearancePropertyDialogTitle, delegate (object model) { return new MarkerLayerAppearancePropertyPage(layerVisualization, "120103"); });
            propertyDialog.AddPage(Properties.Resources.PositionPropertyPageTitle, delegate (object model) { return new MarkerLayerPositionPropertyPage(layerVisualization, "120145"); });
            propertyDialog.AddPage(Properties.Resources.ColorsPropertyDialogTitle, delegate (object model) { return new ColoringPropertyPage(layerVisualization.ColorAxis, "120112"); });
            // Besides the layer, the page gets a trigger from GetIsTiledMarkersOnTrigger and a
            // delegate that negates IsTiledMarkersOn. The delegate reads the flag each time it is
            // called, not once when the page is built.
            propertyDialog.AddPage(Properties.Resources.ScatterPlotMarkerSizePropertyPageTitle, delegate (object model) { return new ScatterPlotMarkerSizePropertyPage(layerVisualization.ScatterLayer, "120113", layerVisualization.ScatterLayer.GetIsTiledMarkersOnTrigger(), delegate () { return !layerVisualization.ScatterLayer.IsTiledMarkersOn; }); });
            propertyDialog.AddPage(Properties.Resources.ScatterPlotMarkerShapePropertyPageTitle, delegate (object model) { return new ScatterPlotMarkerShapePropertyPage(layerVisualization.ScatterLayer, "120114"); });
            propertyDialog.AddPage(Properties.Resources.MarkerRotationPropertyPageTitle, delegate (object model) { return new MarkerRotationPropertyPage(layerVisualization.ScatterLayer, "120134"); });
            propertyDialog.AddPage(Properties.Resources.DrawingOrderPropertyDialogTitle, delegate (object a) { return new OrderByAxisPropertyPage(layerVisualization.ScatterLayer.DrawingOrderAxis, "120133"); });
            propertyDialog.AddPage(Properties.Resources.LabelsPropertyDialogTitle, delegate (object model) { return new ScatterPlotLabelsPropertyPage(layerVisualization.ScatterLayer, "120115"); });
            // This overload takes a trigger on the MarkerClass property and a delegate for the
            // details. GetDetails runs when the page calls the delegate, not when the page is
            // constructed.
            propertyDialog.AddPage(Properties.Resources.ToolTipsPropertyDialogTitle, delegate (object model) { return new DetailsPropertyPage("120116", Elteno.Dxp.Framework.DocumentModel.Trigger.CreatePropertyTrigger(layerVisualization, Elteno.Dxp.Application.Visuals.Maps.MarkerLayerVisualization.PropertyNames.MarkerClass), () => layerVisualization.GetDetails()); });
            propertyDialog.AddPage(Properties.Resources.ScatterPlotLineConnectionPropertyPageTitle, delegate (object model) { return new ScatterPlotLineConnectionPropertyPage(layerVisualization.ScatterLayer, "120119"); });
            // An explicit cast: if MarkerByAxis does not implement IDataAxis, an
            // InvalidCastException is thrown when this page is built.
            propertyDialog.AddPage(Properties.Resources.MarkerByPropertyPageTitle, delegate (object model) { return new AggregationPropertyPage(layerVisualization, (Elteno.Dxp.Application.Visuals.Components.IDataAxis)layerVisualization.MarkerByAxis, "120120"); });
            propertyDialog.AddPage(Properties.Resources.SelectionsPropertyDialogTitle, delegate (object a) { return new SelectionsPropertyPage(layerVisualization, "120132"); });
            propertyDialog.AddPage(Properties.Resources.RulesPropertyDialogTitle, delegate (object a) { layerVisualization.TryGetFilterRules(out var rules); return new RulesPropertyPage(rules, "120131"); });
        }
    }
}
