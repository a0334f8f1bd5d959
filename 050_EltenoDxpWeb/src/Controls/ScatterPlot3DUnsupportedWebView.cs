/*
 * Web view for a ScatterPlot3D model that hands its base unsupported-visual view a resource
 * message and a fixed dimmed 3D background image.
 */
using Elteno.Dxp.Web.Export;
using Elteno.Dxp.Application.Visuals;

namespace Elteno.Dxp.Web.Controls {
	class ScatterPlot3DUnsupportedWebView : UnsupportedVisualContentWebView<ScatterPlot3D> {
		const string Image = "Images/Visualizations/unsupported_3d_dimmed_bg.png";
		public ScatterPlot3DUnsupportedWebView(ScatterPlot3D model) : base(model, WebControlResources.UnsupportedVisualScatterPlot3DMessage, Image) {
		}
	}
}
