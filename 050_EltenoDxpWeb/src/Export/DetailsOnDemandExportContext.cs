/*
 * Details-on-demand tables are exported as tabular visuals. This context leaves axis selectors,
 * legend and title unset, which replaces the visual-based title that ExportContext<T> would
 * supply. Its unfold settings turn on the frozen delimiter only when the model has frozen items.
 */
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Export
{
    [DoNotUseOutsideAssembly]
    internal class DetailsOnDemandExportContext : TabularExportContext<DetailsOnDemandTablePlot>
    {
        public DetailsOnDemandExportContext(DetailsOnDemandTablePlot visualization)
            : base(visualization)
        {
        }

        protected override AxisSelectorsVisible? ShowAxisSelectors
        {
            get
            {
                // Null, not None: the axis selector option is left unset for this visual.
                return null;
            }
        }

        protected override UnfoldSettings UnfoldSettings
        {
            get
            {
                bool? showFrozenDelimiter = null;
                // Example: FrozenCount 2 sets true; FrozenCount 0 keeps null rather than false, so
                // the option stays unset.
                if (Model.FrozenCount > 0)
                {
                    showFrozenDelimiter = true;
                }

                // Compared with the cross table, the third slot here is null instead of true.
                return new UnfoldSettings(OrderOfRowsAndColumns.RowsFirstThenColumns, ScaleToFitOption.NoScaling, null, true, showFrozenDelimiter);
            }
        }

        protected override bool? ShowLegend
        {
            get
            {
                return null;
            }
        }

        protected override bool? ShowTitle
        {
            get
            {
                // This replaces ExportContext<T>.ShowTitle, so the visual's ShowTitle flag is not
                // used.
                return null;
            }
        }
    }
}
