using System.Collections.Generic;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Web.Forms.Framework.DropDownMenu;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
	/// <summary>
	/// web forms control for LineChart
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class LineChartWebControl : TrellisedScalePlotWebControl<LineChart, LineChartWebView>
	{
        /// <summary>
        /// Initializes a new instance of the <see cref="LineChartWebControl"/> class.
        /// </summary>
        /// <param name="plot">The plot.</param>
        public LineChartWebControl(LineChart plot) : base(plot, plot.XAxis, plot.YAxis)
		{

		}

        /// <summary>
        /// Creates the properties control.
        /// </summary>
        /// <returns>Elteno.Dxp.Web.Forms.Framework.DropDownMenu.VisualPropertiesWebControl&lt;Elteno.Dxp.Application.Visuals.LineChart&gt;.</returns>
        protected override VisualPropertiesWebControl<LineChart> CreatePropertiesControl()
		{
			// The professional edition gets the simple properties button; otherwise the line chart
			// button with its marker, zoom and label settings is used.
			return IsProfessional ? new VisualContentSimplePropertiesButton<LineChart>(VisualContent, GetPlotWebViewId()): (VisualPropertiesWebControl<LineChart>) new LineChartPropertiesButton(VisualContent, GetPlotWebViewId());
		}

        /// <summary>
        /// Returns the Visualization-specific items in the Scale drop-down menu for web forms canvas
        /// </summary>
        /// <returns>Elteno.Dxp.Web.Forms.Framework.DropDownMenu.DropDownMenuItem[]</returns>
        protected override IEnumerable<DropDownMenuItem> GetLinesAndCurvesMenuItems()
		{
			// The entries come from this chart's own fitting models.
			return GetLinesAndCurvesMenuItems(VisualContent.FittingModels);
		}
	}
}
