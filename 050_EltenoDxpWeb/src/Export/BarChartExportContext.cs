/*
 * Bar charts are exported as trellis visualizations, and this context only changes the default for
 * axis selector visibility, which it derives from the two axis flags on the chart model.
 */
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Export
{
    [DoNotUseOutsideAssembly]
    internal class BarChartExportContext : TrellisVisualizationExportContext<BarChart>
    {
        public BarChartExportContext(BarChart visualization)
            : base(visualization)
        {
        }

        /// <summary>
        /// Both axis selectors on gives All, exactly one gives Some, neither gives None.
        /// </summary>
        protected override AxisSelectorsVisible? ShowAxisSelectors
        {
            get
            {
                // This test must come before the either-on test below, or the both-on case would
                // be reported as Some.
                if (Model.XAxis.ShowAxisSelector && Model.YAxis.ShowAxisSelector)
                {
                    return AxisSelectorsVisible.All;
                }

                // Example: X on and Y off gives Some; both off gives None.
                return Model.XAxis.ShowAxisSelector || Model.YAxis.ShowAxisSelector
                           ? AxisSelectorsVisible.Some
                           : AxisSelectorsVisible.None;
            }
        }
    }
}
