using System.Drawing;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Data;

namespace Elteno.Dxp.Application.Visuals.Components
{
	/// <summary>
	/// Layout and interaction contract for one plot 2D area; Visible and Span are settable so the
	/// layout can hide or resize the area.
	/// </summary>
	internal interface IPlot2dArea
	{
		bool Visible { get; set; }

		Alignment Alignment { get; }

		float AutoHidePriority { get; }

		float Span { get; set; }

		float GetPreferredSpan(RenderContext ctx);

		/// <summary>
		/// Hit-tests the given area of the layout and records results in pickInfo.
		/// </summary>
		void Pick(Plot2dLayout layout, RenderContext ctx, Plot2dPickInfo pickInfo, RectangleF area, DataView2 plotView, Plot2dViewContext viewContext);

		void Activate(RenderContext ctx, PointF point);

		void Mark(Plot2dMarkInfo markInfo, Plot2dViewContext viewContext);

		/// <summary>
		/// Callback method used to create zoom actions per axis
		/// </summary>
		void ZoomAroundPoint(IPlot2dZoomAroundPointResult zoomResult, RenderContext ctx, RectangleF area, PointF p, double zoomFactor);

		/// <summary>
		/// Builds this area's layout box as a child of the given parent box.
		/// </summary>
		Box CreateBox(Box parent);

		/// <summary>
		/// Can be used to free resources in derived classes if necessary.
		/// Always call base.EndRender if you implement this method.
		/// </summary>
		void EndRender();

		/// <summary>
		/// Capability flags the caller checks before routing plot interaction or axis marking to
		/// this area.
		/// </summary>
		bool SupportsPlotInteraction { get; }

		bool SupportsAxisMarking { get; }
	}
}
