using System.Drawing;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Components
{
	/// <summary>
	/// The scale area of each trellis panel of a plot whose y axis has one scale for each panel:
	/// every panel draws the scale with its own mappers beside it.
	/// </summary>
	internal sealed class MultipleScalesByTrellisScalePanelArea : ScaleAreaBase, IPlot2dPanelArea
	{
		public MultipleScalesByTrellisScalePanelArea(ScaleAxis scaleAxis)
			: base(scaleAxis.Scale, scaleAxis.Scale.CreateSingleScaleRenderSettings(), CategoryKey.Empty, true)
		{
		}

		public override float Span
		{
			get { return Scale.NearSpan; }
			set { Scale.NearSpan = value; }
		}

		public override string Id
		{
			get { return "ScaleArea:" + Alignment.ToString(); }
		}

		public override float GetPreferredSpan(RenderContext ctx)
		{
			return Scale.GetPreferredSpan(ctx, ScaleRenderSettings);
		}

		public float GetPreferredOutsideExtensionSpan(RenderContext ctx, Alignment alignment)
		{
			return 0;
		}

		public void BeginRender(int pageIndex, Plot2dViewContext viewContext)
		{
			Scale.BeginRender(pageIndex, viewContext);
		}

		/// <summary>
		/// Draws the scale with the y mapper of <paramref name="panel"/>; a panel without one gets
		/// no scale.
		/// </summary>
		public void Render(RenderContext ctx, Plot2dPanel panel, Plot2dPanelDrawArea drawArea, DataView2 plotView, Plot2dViewContext viewContext)
		{
			DeviceMapper deviceMapper = panel.YDeviceMapper;
			if (!Visible || deviceMapper == null)
			{
				return;
			}

			Scale.Render(ctx, new[] { panel }, drawArea.DrawArea, deviceMapper, viewContext, ScaleRenderSettings);
		}

		public void RenderPanelBackground(RenderContext ctx, Plot2dPanel panel)
		{
			// The panels draw their own gridlines.
		}

		public void RenderHighlight(RenderContext ctx, Plot2dPanel panel, Plot2dPanelDrawArea panelDrawArea, DeviceMapper deviceMapper)
		{
			// Not supported
		}

		/// <summary>
		/// Picking is handed to the scale; no page area owns the hit.
		/// </summary>
		public override void Pick(Plot2dLayout layout, RenderContext ctx, Plot2dPickInfo pickInfo, RectangleF area, DataView2 plotView, Plot2dViewContext viewContext)
		{
			Scale.Pick(layout, ctx, pickInfo, area, plotView, viewContext, null);
		}

		protected override ResizeHandle GetResizeHandle(RangeF range, float currentWidth)
		{
			Scale liveScale = new DocumentNodeHandle<Scale>(Scale).LiveNode;
			return new ResizeHandle(liveScale, currentWidth, Alignment, new ResizeCallback(liveScale.OnResize), range);
		}
	}
}
