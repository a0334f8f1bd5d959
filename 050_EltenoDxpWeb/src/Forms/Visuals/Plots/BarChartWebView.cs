/*
 * Draws a bar chart on a canvas and keeps the image factories for the X axis scale labels in line
 * with that axis's label renderer settings. The constructor registers a refresh for
 * renderer-setting changes and then runs it once, so the factories are set up before any change
 * arrives.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Web.Forms.Visuals.Plots.PlotInteraction;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
    /// <summary>
    /// Web view for bar chart
    /// </summary>
    internal sealed class BarChartWebView : CanvasWebView<BarChart>
    {
        /// <summary>
        /// Instantiate a new bar chart web view.
        /// </summary>
        /// <param name="plot">The bar chart</param>
        public BarChartWebView(BarChart plot)
            : base(plot)
        {
            var scaleLabelTrigger = ScaleLabelsRendererSettingsAdapter.RendererSettingsChangedTrigger(Model.XAxis);

            EventManager.AddEventHandler(ConfigureScaleLabelImageFactory, scaleLabelTrigger);

            // Without this first call, the factories would stay unconfigured until the first
            // renderer-settings change fired.
            ConfigureScaleLabelImageFactory();
        }

        /// <see cref="PlotWebView{TPlot}.CreatePlotInteractionAdapter"/>
        protected override PlotInteractionBase<BarChart> CreatePlotInteractionAdapter(Plot2dPickInfo pickInfo)
        {
            // The interaction object gets the chart, the pick info for the hit, and the formatting
            // control found through the service lookup.
            return new BarChartPlotInteraction(Model, pickInfo, this.GetService<FormattingWebControl>());
        }

        private void ConfigureScaleLabelImageFactory()
        {
            // Only the X axis renderers that hold non-default values are passed on.
            ConfigureScaleLabelImageFactories(Model.XAxis.ScaleLabels.AllNonDefaultValueRenderers());  
        }

    }
}
