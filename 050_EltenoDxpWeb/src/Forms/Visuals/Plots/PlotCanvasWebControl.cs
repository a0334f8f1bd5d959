/*
 * Canvas web control for trellis visualizations that acts as a service provider for its view. On
 * first request it creates a formatting control and a column selection control as children, then
 * reuses them. Once services are available, it passes itself to the view so the view can resolve
 * them.
 */
using System;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Forms.Visuals.Plots;
using Elteno.Dxp.Web.Forms.Visuals.Plots.PlotInteraction;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
	[DoNotUseOutsideAssembly]
	internal class PlotCanvasWebControl<TModel, TCanvasWebView> : WebViewControlWithDropTargetArea<TModel, TCanvasWebView>
		where TModel : TrellisVisualization
		where TCanvasWebView : CanvasWebView<TModel>
	{
		// Service controls
		private FormattingWebControl formattingWebControl;
		private SelectColumnsWebViewControl selectColumnsControl;

		public PlotCanvasWebControl(TModel plot) : base(plot)
		{
		}

		protected override object GetService(Type serviceType)
		{
			if (typeof(FormattingWebControl) == serviceType)
			{
				// The null check makes creation happen once; later requests return the same child
				// control instead of adding another.
				if (formattingWebControl == null)
				{
					formattingWebControl = AddControl(new FormattingWebControl());
				}
				return formattingWebControl;
			}
			if (serviceType == typeof(SelectColumnsWebView))
			{
				if (selectColumnsControl == null)
				{
					// SelectColumnsWebView created here to be able to share it with ParallelCoordinatePlotWebView via ServiceProvider
					selectColumnsControl = AddControl(new SelectColumnsWebViewControl(View.Model));
				}
				// Callers get the control's View, not the control itself; the control stays a
				// child of this one.
				return selectColumnsControl.View;
			}
			return base.GetService(serviceType);
		}

		protected override void ServicesAvailable()
		{
			base.ServicesAvailable();
			// The base runs first, so the view is notified only after the base has done its own
			// service setup.
			View.OnServicesAvailable(this);
		}
	}
}
