/*
 * Export settings for a SummaryTable: no axis selector state, and unfolding that goes rows first
 * then columns, fits each page, breaks pages on hierarchies, and repeats row and column headers.
 */
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Export {
	[DoNotUseOutsideAssembly]
	class SummaryTableExportContext : TabularExportContext<SummaryTable> {
		public SummaryTableExportContext(SummaryTable visualization) : base(visualization) {
		}

		protected override AxisSelectorsVisible? ShowAxisSelectors {
			get { return null; }
		}

		protected override UnfoldSettings UnfoldSettings {
			get {
				return new UnfoldSettings(OrderOfRowsAndColumns.RowsFirstThenColumns, ScaleToFitOption.FitPage,
					pageBreakHierarchies: true,
					repeatColumnHeaders: true,
					repeatRowHeaders: true);
			}
		}
	}
}
