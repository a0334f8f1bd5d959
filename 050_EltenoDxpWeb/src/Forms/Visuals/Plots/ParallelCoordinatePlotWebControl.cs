/*
 * Hosts a parallel coordinate plot on the trellised canvas and adds a horizontal zoom slider bound
 * to the plot's column collection. The slider is docked below the plot once the base children are
 * attached. Toggling the columns' manual zoom invalidates this control's content.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Forms.Framework.DropDownMenu;
using Elteno.Dxp.Web.Forms.Visuals;
using Elteno.Dxp.Web.Forms.Visuals.Plots;
using Elteno.Dxp.Web.Forms.Visuals.Plots.PlotInteraction;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
	[DoNotUseOutsideAssembly]
	internal class ParallelCoordinatePlotWebControl : TrellisedPlotWebControl<ParallelCoordinatePlot, ParallelCoordinatePlotWebView>
	{
		private readonly ZoomSliderWebControl xZoomSlider;

		public ParallelCoordinatePlotWebControl(ParallelCoordinatePlot plot) : base(plot)
		{
			xZoomSlider = new ZoomSliderWebControl(plot.Columns, horizontal: true);

			EventManager.AddEventHandler(InvalidateContent,
				Trigger.CreatePropertyTrigger(plot.Columns, ParallelCoordinatePlotColumnCollection.PropertyNames.ManualZoom));
		}

		internal override void AttachChildren()
		{
			base.AttachChildren();
			AddPlotControl(xZoomSlider, DockStyle.Bottom);
		}

		protected override VisualPropertiesWebControl<ParallelCoordinatePlot> CreatePropertiesControl()
		{
			// Professional mode gets the generic simple properties button; otherwise the dedicated
			// ParallelCoordinatePlotPropertiesButton is used, both bound to the same plot web view
			// id.
			return IsProfessional ? new VisualContentSimplePropertiesButton<ParallelCoordinatePlot>(VisualContent, GetPlotWebViewId()) : new ParallelCoordinatePlotPropertiesButton(VisualContent, GetPlotWebViewId());
		}
	}
}
