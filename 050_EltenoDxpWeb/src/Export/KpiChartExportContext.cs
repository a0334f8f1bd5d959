/*
 * Export context for KPI charts that provides no value for either the axis selector or the legend
 * visibility setting.
 */
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Maps;

namespace Elteno.Dxp.Web.Export
{
    [DoNotUseOutsideAssembly]
    internal class KpiChartExportContext : VisualizationExportContext<KpiChart>
    {
        public KpiChartExportContext(KpiChart visualization)
            : base(visualization)
        {
        }

        /// <summary>
        /// Both overrides return null rather than a concrete value.
        /// </summary>
        protected override AxisSelectorsVisible? ShowAxisSelectors
        {
            get
            {
                return null;
            }
        }

        protected override bool? ShowLegend
        {
            get
            {
                return null;
            }
        }
    }
}
