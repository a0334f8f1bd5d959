using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
    /// <summary>
    ///     Wraps <see cref="SummaryTable" /> into <see cref="IEltenoSummaryTable" />.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class EltenoSummaryTableWrapper : EltenoVisualizationWrapper, IEltenoSummaryTable
    {
        private readonly SummaryTable summaryTable;

        /// <summary>
        ///     Initializes a new instance of the <see cref="EltenoSummaryTableWrapper" /> class.
        /// </summary>
        /// <param name="summaryTable">Summary table to wrap.</param>
        public EltenoSummaryTableWrapper(SummaryTable summaryTable)
            : base(summaryTable)
        {
            this.summaryTable = summaryTable;
        }

        /// <inheritdoc />
        public IEltenoTableLayout CreateLayout()
        {
            // The returned wrapper owns the new layout. Dispose it after use.
            return new EltenoTableLayoutWrapper(this.summaryTable.CreateLayout());
        }
    }
}
