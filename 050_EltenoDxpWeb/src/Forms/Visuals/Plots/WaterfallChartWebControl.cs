/*
 * Web control for a waterfall chart. It passes the chart's axes and transposition to the trellised
 * scale plot base and keeps transposition in step with the chart's orientation. It also picks the
 * properties button and the lines-and-curves menu source.
 */
using System.Collections.Generic;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.Forms.Framework.DropDownMenu;
using Elteno.Dxp.Web.Forms.Visuals.Plots.PlotInteraction;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
  [DoNotUseOutsideAssembly]
  internal sealed class WaterfallChartWebControl : TrellisedScalePlotWebControl<WaterfallChart, WaterfallChartWebView>
  {
    #region Constructors

    public WaterfallChartWebControl(WaterfallChart plot) : base(plot, plot.XAxis, plot.YAxis, plot.IsTransposed)
    {
      // Each Orientation change re-evaluates transposition: Horizontal means transposed, any other
      // value means not.
      EventManager.AddEventHandler(() => SetTransposed(plot.Orientation == WaterfallChartOrientation.Horizontal), Trigger.CreatePropertyTrigger(plot, WaterfallChart.PropertyNames.Orientation));
    }

    protected override VisualPropertiesWebControl<WaterfallChart> CreatePropertiesControl()
    {
      // Professional mode gets the generic simple properties button; otherwise a
      // waterfall-specific button is used.
      if (IsProfessional)
      {
        return new VisualContentSimplePropertiesButton<WaterfallChart>(VisualContent, GetPlotWebViewId());
      }

      return new WaterfallChartPropertiesButton(VisualContent, GetPlotWebViewId());
    }
    #endregion

    protected override IEnumerable<DropDownMenuItem> GetLinesAndCurvesMenuItems()
    {
      // Menu items are built from the chart's own fitting models.
      return GetLinesAndCurvesMenuItems(VisualContent.FittingModels);
    }
  }
}
