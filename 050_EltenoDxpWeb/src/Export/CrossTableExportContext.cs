/*
 * Cross tables are exported as tabular visuals, with axis selectors shown as all or none, and with
 * unfold settings that fix every option instead of leaving them unset as the base does.
 */
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Export
{
    [DoNotUseOutsideAssembly]
    internal class CrossTableExportContext : TabularExportContext<CrossTablePlot>
    {
        public CrossTableExportContext(CrossTablePlot visualization)
            : base(visualization)
        {
        }

        protected override AxisSelectorsVisible? ShowAxisSelectors
        {
            get
            {
                // A single model flag covers both axes, so Some is never returned here.
                return Model.ShowAxisSelectors ? AxisSelectorsVisible.All : AxisSelectorsVisible.None;
            }
        }

        protected override UnfoldSettings UnfoldSettings
        {
            get
            {
                // Rows are unfolded before columns and nothing is scaled. The last three slots are
                // all true; DetailsOnDemandExportContext fills the last slot with its
                // frozen-delimiter flag.
                return new UnfoldSettings(OrderOfRowsAndColumns.RowsFirstThenColumns, ScaleToFitOption.NoScaling, true, true, true);
            }
        }
    }
}
