/*
 * Box plots are exported as trellis visualizations, and this context only changes the axis
 * selector default, which it builds from the X and Y axis selector flags of the box plot.
 */
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Export
{
    [DoNotUseOutsideAssembly]
    internal class BoxPlotExportContext : TrellisVisualizationExportContext<BoxPlot>
    {
        public BoxPlotExportContext(BoxPlot visualization)
            : base(visualization)
        {
        }

        /// <summary>
        /// Both axis selectors on gives All, exactly one gives Some, none gives None.
        /// </summary>
        protected override AxisSelectorsVisible? ShowAxisSelectors
        {
            get
            {
                // Checking for both first keeps the both-on case from falling into the Some
                // branch.
                if (Model.XAxis.ShowAxisSelector && Model.YAxis.ShowAxisSelector)
                {
                    return AxisSelectorsVisible.All;
                }

                // Example: only Y on gives Some; neither on gives None.
                return Model.XAxis.ShowAxisSelector || Model.YAxis.ShowAxisSelector
                           ? AxisSelectorsVisible.Some
                           : AxisSelectorsVisible.None;
            }
        }
    }
}
