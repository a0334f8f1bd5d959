/*
 * Canvas web view for a waterfall chart. It configures scale-label image factories from the X
 * axis, reconfigures them whenever that axis's renderer settings change, and supplies the plot
 * interaction adapter used for picking.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Web.Forms.Visuals.Plots.PlotInteraction;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
  /// <summary>
  ///A web view representing a visualization.
  ///</summary>
  internal sealed class WaterfallChartWebView : CanvasWebView<WaterfallChart>
  {
    /// <summary>
    /// Creates an instance of the class.
    /// </summary>
    /// <param name="plot">The WaterfallChart.</param>
    public WaterfallChartWebView(WaterfallChart plot) : base(plot)
    {
      // Only the X axis renderer settings are watched; Y axis label renderers do not reconfigure
      // the factories.
      Trigger rendererSettingsTrigger = ScaleLabelsRendererSettingsAdapter.RendererSettingsChangedTrigger(Model.XAxis);
      EventManager.AddEventHandler(ConfigureScaleLabelImageFactory, rendererSettingsTrigger);
      // Called once directly, so the factories exist before the first settings change fires.
      ConfigureScaleLabelImageFactory();
    }

    #region Methods

    protected override PlotInteractionBase<WaterfallChart> CreatePlotInteractionAdapter(Plot2dPickInfo pickInfo)
    {
      // The interaction adapter receives the formatting web control found through the service
      // lookup.
      return new WaterfallChartPlotInteraction(Model, pickInfo, this.GetService<FormattingWebControl>());
    }

    private void ConfigureScaleLabelImageFactory()
    {
      // Only X axis scale label renderers that differ from the default are passed on.
      ConfigureScaleLabelImageFactories(Model.XAxis.ScaleLabels.AllNonDefaultValueRenderers());
    }
    #endregion
  }
}
