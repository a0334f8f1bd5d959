using System.Collections.Generic;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Web.Forms.Framework.DropDownMenu;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
    internal sealed class BarChartWebControl : TrellisedScalePlotWebControl<BarChart, BarChartWebView>
    {
        /// <summary>
        /// Initializes a new instance of this class.
        /// </summary>
        /// <param name="plot">The bar chart.</param>
        public BarChartWebControl(BarChart plot)
            : base(plot, plot.XAxis, plot.YAxis, plot.IsTransposed)
        {
            // This keeps the transposed layout in step with later orientation changes. The base
            // constructor takes the initial state from IsTransposed.
            EventManager.AddEventHandler(() => SetTransposed(plot.Orientation == BarChartOrientation.Horizontal),
                Trigger.CreatePropertyTrigger(plot, BarChart.PropertyNames.Orientation));
        }

        /// <summary>
        /// Creates the properties control for this plot.
        /// </summary>
        /// <returns>The new properties control for this plot.</returns>
        protected override VisualPropertiesWebControl<BarChart> CreatePropertiesControl()
        {
            // Professional mode gets the generic simple properties button instead of the full bar
            // chart panel.
            if (IsProfessional)
            {
                return new VisualContentSimplePropertiesButton<BarChart>(this.VisualContent, GetPlotWebViewId());
            }
            else
            {
                return new BarChartPropertiesButton(this.VisualContent, GetPlotWebViewId());
            }
        }

        protected override IEnumerable<DropDownMenuItem> GetLinesAndCurvesMenuItems()
        {
            return GetLinesAndCurvesMenuItems(this.VisualContent.FittingModels);
        }
    }
}
