/*
 * Export context for trellised map charts whose axis selector visibility override returns null
 * instead of a value.
 */
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.Visuals.Maps;

namespace Elteno.Dxp.Web.Export
{
    [DoNotUseOutsideAssembly]
    internal class MapChartExportContext : TrellisVisualizationExportContext<MapChart>
    {
        public MapChartExportContext(MapChart visualization)
            : base(visualization)
        {
        }

        protected override AxisSelectorsVisible? ShowAxisSelectors
        {
            get
            {
                return null;
            }
        }
    }
}
