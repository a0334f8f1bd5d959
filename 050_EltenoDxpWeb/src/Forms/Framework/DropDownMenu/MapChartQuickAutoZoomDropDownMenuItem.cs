/*
 * Menu item that toggles a map chart's automatic zoom.
 */
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms.Framework.DropDownMenu
{
    [DoNotUseOutsideAssembly]
    internal sealed class MapChartQuickAutoZoomDropDownMenuItem : DropDownMenuItem
    {
        private readonly MapChart mapChart;

        public MapChartQuickAutoZoomDropDownMenuItem(MapChart mapChart) :
            base("MapChartQuickAutoZoomDropDownMenuItem", WebControlResources.MapChartDropDownMenuItem_QuickAutoZoomText, null)
        {
            this.mapChart = mapChart;
            // Checked is captured at construction; OnClicked flips the chart's setting, not this
            // flag.
            Checked = mapChart.AutoZoom;
        }

        public override bool OnClicked()
        {
            mapChart.AutoZoom = !mapChart.AutoZoom;
            return true;
        }
    }
}
