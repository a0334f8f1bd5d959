using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Export {
	[DoNotUseOutsideAssembly]
	class ScatterPlot3DExportContext : TrellisVisualizationExportContext<ScatterPlot3D> {
		public ScatterPlot3DExportContext(ScatterPlot3D visualization)
			: base(visualization) {
		}

		/// <summary>
		/// All when all three axes show a selector, Some when one or two do, None when none
		/// do.
		/// </summary>
		protected override AxisSelectorsVisible? ShowAxisSelectors {
			get {
				if (Model.XAxis.ShowAxisSelector && Model.YAxis.ShowAxisSelector && Model.ZAxis.ShowAxisSelector) {
					return AxisSelectorsVisible.All;
				} else {
					return Model.XAxis.ShowAxisSelector || Model.YAxis.ShowAxisSelector || Model.ZAxis.ShowAxisSelector ? AxisSelectorsVisible.Some : AxisSelectorsVisible.None;
				}
			}
		}
	}
}
