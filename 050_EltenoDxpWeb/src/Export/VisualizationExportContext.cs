/*
 * Export context for visualizations; it reports the visualization's legend visibility as
 * ShowLegend and otherwise behaves like the base ExportContext.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Export
{
    [DoNotUseOutsideAssembly]
    internal class VisualizationExportContext<T> : ExportContext<T> where T : Visualization
    {
        public VisualizationExportContext(T visualization) : base(visualization)
        {
        }

        protected override bool? ShowLegend => Model.Legend.Visible;
    }
}
