/*
 * Provides the web control and canvas view for a scatter plot. The control picks either the simple
 * or the full properties panel and passes the plot's fitting models to the lines-and-curves menu.
 * The view keeps the scale-label and marker-label image factories in step with renderer settings,
 * both at construction and through triggers. It also turns a picked marker label into a drag
 * operation; when the drag ends, the label's new, panel-constrained position is recorded on the
 * scatter layer.
 */
using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.ValueRenderers;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Application.WebView.Plots;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Forms.Framework.DropDownMenu;
using Elteno.Dxp.Web.Forms.Visuals.Plots.PlotInteraction;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
    /// <summary>
    /// The web visualization of the ScatterPot.  Defines the container, axis area and plot area of the visualization.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class ScatterPlotWebControl : TrellisedScalePlotWebControl<ScatterPlot, ScatterPlotWebView>
    {
        public ScatterPlotWebControl(ScatterPlot plot) : base(plot, plot.XAxis, plot.YAxis)
        {
        }

        protected override VisualPropertiesWebControl<ScatterPlot> CreatePropertiesControl()
        {
			// Professional mode gets the generic simple properties button; otherwise the full
			// scatter-plot panel is used.
			if (IsProfessional)
			{
			    return new VisualContentSimplePropertiesButton<ScatterPlot>(VisualContent, GetPlotWebViewId());
			}
		    return new ScatterPlotPropertiesButton(VisualContent, GetPlotWebViewId());
        }

        protected override IEnumerable<DropDownMenuItem> GetLinesAndCurvesMenuItems()
        {
            return GetLinesAndCurvesMenuItems(VisualContent.FittingModels);
        }
    }

    internal sealed class ScatterPlotWebView : CanvasWebView<ScatterPlot>
    {
        public ScatterPlotWebView(ScatterPlot plot)
            : base(plot)
        {
            // handle changes to scale label renderers
            Trigger xAxisScaleLabelRendererTrigger = ScaleLabelsRendererSettingsAdapter.RendererSettingsChangedTrigger(Model.XAxis);
            // X and Y triggers call the same method, which rebuilds the factories from both axes
            // together.
            EventManager.AddEventHandler(new ExternalEventHandler(ConfigureScaleLabelImageFactory), xAxisScaleLabelRendererTrigger);

            Trigger yAxisScaleLabelRendererTrigger = ScaleLabelsRendererSettingsAdapter.RendererSettingsChangedTrigger(Model.YAxis);
            EventManager.AddEventHandler(new ExternalEventHandler(ConfigureScaleLabelImageFactory), yAxisScaleLabelRendererTrigger);

            // Called once here so the factories match the current settings before any trigger
            // fires.
            ConfigureScaleLabelImageFactory();

            // handle changes to marker label renderers
            ScatterLayerRendererSettingsAdapter rendererSettings = new ScatterLayerRendererSettingsAdapter(plot.ScatterLayer);
            Trigger labelRendererTrigger = rendererSettings.CreateRendererSettingsChangedTrigger();
            EventManager.AddEventHandler(new ExternalEventHandler(ConfigureLabelImageFactory), labelRendererTrigger);

            // Same pattern for marker labels: configure now, then reconfigure whenever the layer's
            // renderer settings change.
            ConfigureLabelImageFactory();
        }

		protected override PlotInteractionBase<ScatterPlot> CreatePlotInteractionAdapter(Plot2dPickInfo pickInfo)
		{
			return new ScatterPlotPlotInteraction(Model, pickInfo, this.GetService<FormattingWebControl>());
		}

        protected override void UpdatePickedElementCore(RenderResult<ScatterPlot> renderResult, Plot2dPickInfo pickInfo, JsonBundle detailsBundle)
        {
            // A picked marker label takes priority over any other pick; all other picks go to the
            // base handler.
            if (pickInfo.HasPickedMarkerLabel)
            {
                var label = pickInfo.PickedMarkerLabel;

                // The drag is anchored at the pick position rounded to whole pixels, and EndDrag
                // measures movement from that point.
                CurrentDragOperation =
                    new MarkerLabelDragOperation(Point.Round(pickInfo.Position), label, Model.ScatterLayer);

                // Label, marker and panel rectangles are rounded to integer pixels before being
                // sent to the client, together with the container color as CSS.
                detailsBundle["markerLabel"] = new JsonBundle()
                    .Add("color", renderResult.ViewContext.ContainerBox.Color.ToCssColor())
                    .Add("bounds", Rectangle.Round(label.Bounds).ToBundle())
                    .Add("markerBounds", Rectangle.Round(label.Marker.Bounds).ToBundle())
                    .Add("panelBounds", Rectangle.Round(label.PanelBounds).ToBundle());
            }
            else
            {
                base.UpdatePickedElementCore(renderResult, pickInfo, detailsBundle);
            }
        }

        private void ConfigureLabelImageFactory()
        {
            ConfigureLabelImageFactory(Model.ScatterLayer.LabelRendererSettings);
        }
       
        private void ConfigureScaleLabelImageFactory()
        {
            // X-axis renderers come first, then Y-axis renderers, in one list, so a single call
            // covers both axes.
            List<ValueRendererSettings> rendererSettings = new List<ValueRendererSettings>();
            rendererSettings.AddRange(Model.XAxis.ScaleLabels.AllNonDefaultValueRenderers());
            rendererSettings.AddRange(Model.YAxis.ScaleLabels.AllNonDefaultValueRenderers());

            ConfigureScaleLabelImageFactories(rendererSettings);
        }
        /// <summary>
        /// Holds the picked label and the layer that receives the moved-label record.
        /// </summary>
        private class MarkerLabelDragOperation : DragOperation
        {
            private readonly Elteno.Dxp.Application.Visuals.Labels.PickedMarkerLabel label;
            private readonly ScatterLayer scatterLayer;

            public MarkerLabelDragOperation(Point startingPoint, Elteno.Dxp.Application.Visuals.Labels.PickedMarkerLabel label, ScatterLayer scatterLayer)
                : base(startingPoint)
            {
                this.label = label;
                this.scatterLayer = scatterLayer;
            }

            public override void EndDrag(DragArgs args)
            {
                var x = label;
                var bounds = x.Bounds;
                // Bounds is a local copy of a rectangle struct, so the picked label is not
                // changed. Example: start (100,50), drop (130,40) shifts the bounds by (30,-10).
                bounds.Offset(args.Point.X - StartingPoint.X, args.Point.Y - StartingPoint.Y);
                // The shifted rectangle is then constrained to lie inside the label's panel
                // bounds.
                bounds = Elteno.Dxp.Application.Visuals.Labels.LabelCalculationHelper.GetConstrainedRectangleInsidePanelBounds(x.PanelBounds, bounds);

                // The record keeps the marker identifier, the panel and marker bounds, and the new
                // label bounds, then is added to the layer's moved labels.
                Elteno.Dxp.Application.Visuals.Labels.MovedLabel movedLabel = new Elteno.Dxp.Application.Visuals.Labels.MovedLabel(x.MarkerLabel.MarkerIdentifier, x.PanelBounds, x.Marker.Bounds, bounds);
                scatterLayer.MovedLabels.Add(movedLabel);

                base.EndDrag(args);
            }
        }

	}
}
