/*
 * Canvas view for a parallel coordinate plot; its only addition is the plot interaction adapter,
 * built for each pick from the model, the pick info and two services.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Forms.Visuals.Plots.PlotInteraction;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
	internal sealed class ParallelCoordinatePlotWebView : CanvasWebView<ParallelCoordinatePlot>
	{
		public ParallelCoordinatePlotWebView(ParallelCoordinatePlot plot) : base(plot)
		{
		}

		protected override PlotInteractionBase<ParallelCoordinatePlot> CreatePlotInteractionAdapter(Plot2dPickInfo pickInfo)
		{
			// The formatting control and the SelectColumnsWebView both come from the service
			// lookup, which PlotCanvasWebControl answers by creating each one lazily and then
			// reusing it.
			return new ParallelCoordinatePlotPlotInteraction(Model, pickInfo, this.GetService<FormattingWebControl>(), this.GetService<SelectColumnsWebView>());
		}
	}
}
