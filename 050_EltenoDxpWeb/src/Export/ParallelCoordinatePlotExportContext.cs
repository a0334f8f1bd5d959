/*
 * Export context for trellised parallel coordinate plots. It overrides the axis selector
 * visibility to return null rather than a value.
 */
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Maps;

namespace Elteno.Dxp.Web.Export
{
    [DoNotUseOutsideAssembly]
    internal class ParallelCoordinatePlotExportContext : TrellisVisualizationExportContext<ParallelCoordinatePlot>
    {
        public ParallelCoordinatePlotExportContext(ParallelCoordinatePlot visualization)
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
