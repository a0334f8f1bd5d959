/*
 * Extends the trellised scale plot control with a third axis. It adds a z-axis tray, a z zoom
 * slider and a 3D navigation bar. The constructor builds these children and re-renders content
 * when the z axis's manual zoom changes. AttachChildren docks them after the base children, and
 * OnResize pins the navigation bar to the canvas.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Web.Forms;
using Elteno.Dxp.Web.Forms.Visuals;
using Elteno.Dxp.Web.Forms.Visuals.Plots;
using System.Drawing;

namespace Elteno.Dxp.Forms.WebView
{
	internal sealed class ScatterPlot3DWebControl : TrellisedScalePlotWebControl<ScatterPlot3D, ScatterPlot3DWebView>
	{
		private readonly ScaleAxisBase zAxis;
		private readonly AxisTrayWebControl zAxisControl;
		private readonly ZoomSliderWebControl zZoomSlider;
		private readonly NavigationBar3DWebControl navigationControl;

		public ScatterPlot3DWebControl(ScatterPlot3D plot) : base(plot, plot.XAxis, plot.YAxis)
		{
			zAxis = plot.ZAxis;
			// The tray's axis selector follows ShowAxisSelector, and changes to that property
			// invalidate the layout.
			zAxisControl = new AxisTrayWebControl(zAxis, true, () => zAxis.ShowAxisSelector, Trigger.CreatePropertyTrigger(zAxis, ScaleAxisBase.PropertyNames.ShowAxisSelector), InvalidateLayout, ScaleDock.Near);
			zZoomSlider = new ZoomSliderWebControl(zAxis, true);
			navigationControl = new NavigationBar3DWebControl(plot);
			EventManager.AddEventHandler(InvalidateContent, Trigger.CreatePropertyTrigger(zAxis, ScaleAxisBase.PropertyNames.ManualZoom));
		}

		internal override void AttachChildren()
		{
			base.AttachChildren();
			// The z tray and slider are docked at the bottom after the base class attaches its own
			// children.
			AddPlotControl(zAxisControl, DockStyle.Bottom);
			AddPlotControl(zZoomSlider, DockStyle.Bottom);
			AddControl(navigationControl, DockStyle.None);
		}

		protected override void OnResize(Rectangle availableArea)
		{
			base.OnResize(availableArea);
			var canvas = CanvasControl.Bounds;
			// The navigation bar gets a zero size at the canvas's top-right corner, so only its
			// anchor point is set here.
			navigationControl.Bounds = new Rectangle(canvas.Right, canvas.Top, 0, 0);
		}

		protected override VisualPropertiesWebControl<ScatterPlot3D> CreatePropertiesControl()
		{
			return new VisualContentSimplePropertiesButton<ScatterPlot3D>(VisualContent, GetPlotWebViewId());
		}
	}
}
