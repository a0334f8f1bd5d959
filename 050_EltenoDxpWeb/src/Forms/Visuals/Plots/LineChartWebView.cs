/*
 * Renders a line chart on a canvas, keeps the scale label image factories in step with the X
 * axis's label renderer settings, and builds a line-chart interaction object from each pick.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Forms.Visuals.Plots.PlotInteraction;
using Elteno.Dxp.Application.WebView.Plots;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Web.Forms.Framework;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
	internal sealed class LineChartWebView : CanvasWebView<LineChart>
	{
		public LineChartWebView(LineChart plot) : base(plot)
		{
			var eventTrigger = ScaleLabelsRendererSettingsAdapter.RendererSettingsChangedTrigger(((IImageAxis)Model.XAxis));
			EventManager.AddEventHandler(ConfigureScaleLabelImageFactory, eventTrigger);
			// Called once directly so the factories are set up at construction, not only after the
			// first settings change.
			ConfigureScaleLabelImageFactory();
		}

		protected override PlotInteractionBase<LineChart> CreatePlotInteractionAdapter(Plot2dPickInfo pickInfo)
		{
			return new LineChartPlotInteraction(Model, pickInfo, this.GetService<FormattingWebControl>());
		}

		private void ConfigureScaleLabelImageFactory()
		{
			// Only X-axis label renderers whose values differ from the defaults are passed on.
			ConfigureScaleLabelImageFactories(Model.XAxis.ScaleLabels.AllNonDefaultValueRenderers());
		}
	}
}
