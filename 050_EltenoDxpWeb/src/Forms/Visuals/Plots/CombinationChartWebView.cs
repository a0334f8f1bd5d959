/*
 * Canvas web view for a combination chart. It keeps the X axis scale label image factories in step
 * with the axis renderer settings and supplies the chart-specific plot interaction, which is given
 * the FormattingWebControl service.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.Forms.Visuals.Plots.PlotInteraction;
namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
	internal sealed class CombinationChartWebView : CanvasWebView<CombinationChart>
	{
		public CombinationChartWebView(CombinationChart plot)
			: base(plot)
		{
			// The handler runs again whenever the X axis label renderer settings change.
			Trigger linesAndCurvesTriggers = ScaleLabelsRendererSettingsAdapter.RendererSettingsChangedTrigger(Model.XAxis);
			EventManager.AddEventHandler(ConfigureScaleLabelImageFactory, linesAndCurvesTriggers);
			// Called once now as well, so the factories are set up before any change event
			// arrives.
			ConfigureScaleLabelImageFactory();
		}

		protected override PlotInteractionBase<CombinationChart> CreatePlotInteractionAdapter(Plot2dPickInfo pickInfo)
		{
			return new CombinationChartPlotInteraction(Model, pickInfo, this.GetService<FormattingWebControl>());
		}

		private void ConfigureScaleLabelImageFactory()
		{
			// Only renderers whose values differ from the defaults are passed on.
			ConfigureScaleLabelImageFactories(Model.XAxis.ScaleLabels.AllNonDefaultValueRenderers());
		}
	}
}
