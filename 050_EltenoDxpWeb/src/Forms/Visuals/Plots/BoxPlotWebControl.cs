/*
 * Hosts a box plot in a trellised scale-plot control with X and Y axes, offers line and curve menu
 * items built from the plot's fitting models, and supplies a properties control only in
 * professional mode.
 */
using System.Collections.Generic;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.Forms.Framework.DropDownMenu;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
    [DoNotUseOutsideAssembly]
    internal class BoxPlotWebControl : TrellisedScalePlotWebControl<BoxPlot, BoxPlotWebView>
    {
        public BoxPlotWebControl(BoxPlot plot)
            : base(plot, plot.XAxis, plot.YAxis)
        {
        }

        protected override IEnumerable<DropDownMenuItem> GetLinesAndCurvesMenuItems()
        {
            return GetLinesAndCurvesMenuItems(this.VisualContent.FittingModels);
        }

        protected override VisualPropertiesWebControl<BoxPlot> CreatePropertiesControl()
        {
            if (IsProfessional)
            {
                return new VisualContentSimplePropertiesButton<BoxPlot>(this.VisualContent, GetPlotWebViewId());
            }

            // Outside professional mode no properties control exists, and callers receive null.
            return null;
        }
    }
}
