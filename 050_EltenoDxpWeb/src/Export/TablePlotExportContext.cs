using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Export
{
    /// <summary>
    /// Represents the context for exporting a table plot as HTML.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class TablePlotExportContext : TabularExportContext<TablePlot>
    {
        /// <summary>
        /// Creates a new instance of <see cref="TablePlotExportContext"/> based on a specified table plot.
        /// </summary>
        /// <param name="visualization">table plot</param>
        public TablePlotExportContext(TablePlot visualization) : base(visualization) { }

        /// <inheritdoc/>
        protected override AxisSelectorsVisible? ShowAxisSelectors => null;

        /// <inheritdoc/>
        protected override UnfoldSettings UnfoldSettings => new(
            orderOfRowsAndColumns: OrderOfRowsAndColumns.RowsFirstThenColumns,
            scaleToFit: ScaleToFitOption.NoScaling,
            pageBreakHierarchies: default,
            repeatColumnHeaders: true,
            repeatRowHeaders: Model.FrozenCount > 0 ? true : (bool?)null);
    }
}
