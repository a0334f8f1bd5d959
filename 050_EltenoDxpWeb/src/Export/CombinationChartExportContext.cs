/*
 * Combination charts are exported as trellis visualizations, and this context only changes the
 * axis selector default, which comes from the X and Y axis flags of the chart.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Export
{
    [DoNotUseOutsideAssembly]
    internal class CombinationChartExportContext : TrellisVisualizationExportContext<CombinationChart>
    {
        public CombinationChartExportContext(CombinationChart visualization)
            : base(visualization)
        {
        }

        protected override AxisSelectorsVisible? ShowAxisSelectors
        {
            get
            {
                // Both on gives All. The check comes first so that this case is not caught by the
                // one-of test.
                if (Model.XAxis.ShowAxisSelector && Model.YAxis.ShowAxisSelector)
                {
                    return AxisSelectorsVisible.All;
                }

                // Example: only X on gives Some; neither on gives None.
                return Model.XAxis.ShowAxisSelector || Model.YAxis.ShowAxisSelector
                           ? AxisSelectorsVisible.Some
                           : AxisSelectorsVisible.None;
            }
        }
    }
}
