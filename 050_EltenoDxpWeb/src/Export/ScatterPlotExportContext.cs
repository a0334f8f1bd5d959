using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Export {
	[DoNotUseOutsideAssembly]
	class ScatterPlotExportContext : TrellisVisualizationExportContext<ScatterPlot> {
		public ScatterPlotExportContext(ScatterPlot visualization)
			: base(visualization) {
		}

		/// <summary>
		/// Both axes with a selector give All, exactly one gives Some, and neither gives
		/// None.
		/// </summary>
		protected override AxisSelectorsVisible? ShowAxisSelectors {
			get {
				if (Model.XAxis.ShowAxisSelector && Model.YAxis.ShowAxisSelector) {
					return AxisSelectorsVisible.All;
				} else {
					return Model.XAxis.ShowAxisSelector || Model.YAxis.ShowAxisSelector ? AxisSelectorsVisible.Some : AxisSelectorsVisible.None;
				}
			}
		}
	}
}
