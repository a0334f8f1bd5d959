using Elteno.Dxp.Application.ExpressionAdapter;
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Export
{
    /// <summary>
    /// Export context for waterfall charts.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class WaterfallChartExportContext : TrellisVisualizationExportContext<WaterfallChart>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WaterfallChartExportContext"/> class.
        /// </summary>
        /// <param name="visualization">The visualization to export.</param>
        public WaterfallChartExportContext(WaterfallChart visualization)
            : base(visualization)
        {
        }

        /// <inheritdoc />
        protected override AxisSelectorsVisible? ShowAxisSelectors
        {
            get
            {
                // Both selectors must be shown for All.
                if (Model.XAxis.ShowAxisSelector && Model.YAxis.ShowAxisSelector)
                {
                    return AxisSelectorsVisible.All;
                }

                // Some means exactly one of the X and Y selectors is shown, and None means neither
                // is shown.
                return !Model.XAxis.ShowAxisSelector && !Model.YAxis.ShowAxisSelector ?
                    AxisSelectorsVisible.None : AxisSelectorsVisible.Some;
            }
        }
    }
}
