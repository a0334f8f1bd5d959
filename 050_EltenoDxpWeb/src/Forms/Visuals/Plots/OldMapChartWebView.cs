/*
 * Draws the legacy map chart on a canvas and keeps its label image factory matched to the label
 * renderer settings of the scatter layer. The factory is configured once at construction and again
 * each time those renderer settings change.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Forms.Framework;


namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
	/// <summary>
	/// Represents the web view of the map chart.
	/// </summary>
	internal sealed class OldMapChartWebView : CanvasWebView<MapChart>
	{
		public OldMapChartWebView(MapChart plot)
			: base(plot)
		{
            var scatterRendererSettingsAdapter = new ScatterLayerRendererSettingsAdapter(Model.ScatterLayer);
            EventManager.AddEventHandler(ConfigureLabelImageFactory, scatterRendererSettingsAdapter.CreateRendererSettingsChangedTrigger());
			
			// The trigger only covers later changes, so the first setup is done here.
			ConfigureLabelImageFactory();
		}


		private void ConfigureLabelImageFactory()
		{
			ConfigureLabelImageFactory(Model.ScatterLayer.LabelRendererSettings);
		}
	}
}
