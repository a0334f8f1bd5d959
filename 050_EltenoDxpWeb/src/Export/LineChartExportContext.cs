/*
 * Export context for trellised line charts that derives the axis selector visibility from the
 * model's X and Y axis settings.
 */
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Maps;

namespace Elteno.Dxp.Web.Export
{
    [DoNotUseOutsideAssembly]
    internal class LineChartExportContext : TrellisVisualizationExportContext<LineChart>
    {
        public LineChartExportContext(LineChart visualization)
            : base(visualization)
        {
        }

        protected override AxisSelectorsVisible? ShowAxisSelectors
        {
            get
            {
                // Both axes showing a selector gives All and exactly one gives Some, e.g. X shown
                // and Y hidden; otherwise the result is None.
                if (this.Model.XAxis.ShowAxisSelector && this.Model.YAxis.ShowAxisSelector)
                {
                    return AxisSelectorsVisible.All;
                }
                else if (this.Model.XAxis.ShowAxisSelector || this.Model.YAxis.ShowAxisSelector)
                {
                    return AxisSelectorsVisible.Some;
                }

                return AxisSelectorsVisible.None;
            }
        }
    }
}
