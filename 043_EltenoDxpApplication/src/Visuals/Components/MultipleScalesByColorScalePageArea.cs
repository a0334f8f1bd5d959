using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Visuals;

namespace Elteno.Dxp.Application.Visuals.Components
{
	/// <summary>
	/// The scale area on one side of a plot whose y axis has one scale for each color: each color
	/// docked on this side gets its own scale, side by side across the area, the first docked color
	/// nearest the start of the area.
	/// </summary>
	internal sealed class MultipleScalesByColorScalePageArea : DualSpansScaleArea, IPlot2dPageArea
	{
		private readonly RenderedScaleAreas renderedScaleAreas = new RenderedScaleAreas();
		private readonly Dictionary<Plot2dPanel, List<float>> panelTickLists = new Dictionary<Plot2dPanel, List<float>>();

		public MultipleScalesByColorScalePageArea(ScaleAxis scaleAxis, ScaleDock docking)
			: base(scaleAxis, scaleAxis.Scale.CreateMultipleScalesRenderSettings(docking), new CategoryKey(docking), docking)
		{
		}

		/// <summary>
		/// Each color docked on this side needs the span of one scale.
		/// </summary>
		public override float GetPreferredSpan(RenderContext ctx)
		{
			FeatureMap featureMap = ScaleAxis.FeatureMap;
			int count = featureMap == null ? 0 : GetFilteredFeatures(Docking, featureMap).Count;
			return count == 0 ? 0 : count * Scale.GetPreferredSpan(ctx, ScaleRenderSettings);
		}

		public void BeginRender(int pageIndex, Plot2dViewContext viewContext)
		{
		}

		public void RenderFullAttachment(RenderContext ctx, DrawArea[] panelDrawAreas, RectangleF firstCorner, RectangleF secondCorner)
		{
		}

		public void RenderHighlight(RenderContext ctx, IList<Plot2dPanel> panelList, DrawArea drawArea, DeviceMapper deviceMapper, Plot2dViewContext viewContext)
		{
		}

		/// <summary>
		/// Draws one scale for each color docked on this side, with the mappers of the first panel;
		/// the gridlines of the first of them are kept for every panel.
		/// </summary>
		public void RenderPanelAttachment(RenderContext ctx, IList<Plot2dPanel> panelList, DrawArea drawArea, DeviceMapper dm, DataView2 plotView, Plot2dViewContext viewContext)
		{
			if (!Visible || !ScaleRenderSettings.ShowLabels || panelList.Count == 0)
				return;

			FeatureMap featureMap = ScaleAxis.FeatureMap;
			IList<int> features = featureMap == null ? new List<int>() : GetFilteredFeatures(Docking, featureMap);

			// When no color docks on this side, the outer area is still recorded without mappers,
			// so picking can hit it.
			if (features.Count == 0)
			{
				renderedScaleAreas.AddRenderedArea(drawArea.OuterBounds, null, CategoryKey);
				return;
			}

			Plot2dPanel panel = panelList[0];
			RectangleF outer = drawArea.OuterBounds;
			float step = (IsHorizontal ? outer.Height : outer.Width) / features.Count;

			using (ctx.UseClip(CreateClipArea(drawArea), false))
			{
				ScaleBase.RenderScaleLine(ctx, panel.OuterBounds, drawArea, ScaleRenderSettings.Alignment);

				for (int i = 0; i < features.Count; i++)
				{
					int feature = features[i];
					DeviceMapper deviceMapper = panel.YDeviceMappers[feature];
					// The cast assumes the y row mapper at this feature is continuous, as with
					// individual scaling it is.
					ContinuousRowMapper rowMapper = (ContinuousRowMapper)panel.YRowMappers[feature];
					CategoryKey key = CategoryKey.Create((object[])featureMap.GetKey(feature));

					RectangleF bounds = IsHorizontal
						? new RectangleF(outer.X, outer.Y + i * step, outer.Width, step)
						: new RectangleF(outer.X + i * step, outer.Y, step, outer.Height);
					renderedScaleAreas.AddRenderedArea(bounds, new RenderedScaleAreaCoordinateMappers(deviceMapper, rowMapper, key), key);

					ContinuousTickList tickList = ContinuousScaleBenchmark.GetBestTicklist(ctx, rowMapper, deviceMapper, ScaleRenderSettings, drawArea);
					ContinuousTickList.RenderableScale renderableScale = tickList.GetRenderableScale(ctx, rowMapper, deviceMapper, ScaleRenderSettings, key, drawArea);
					renderedScaleAreas.RenderedLabels.AddRange(renderableScale.RenderScale(ctx, drawArea.Box, deviceMapper, bounds.Location));

					if (i == 0 && Scale.IndexedShowGridlines[key])
					{
						List<float> ticks = renderableScale.GetTickList(deviceMapper);
						foreach (var p in panelList)
							panelTickLists[p] = ticks;
					}
				}
			}
		}

		public void RenderPanelBackground(RenderContext ctx, Plot2dPanel panel)
		{
			List<float> tickList;
			if (panelTickLists.TryGetValue(panel, out tickList))
				ContinuousTickList.RenderGridlines(ctx, tickList, panel.OuterBounds, IsHorizontal);
		}

		public override void Pick(Plot2dLayout layout, RenderContext ctx, Plot2dPickInfo pickInfo, RectangleF area, DataView2 plotView, Plot2dViewContext viewContext)
		{
			if (!Visible)
				return;

			renderedScaleAreas.Pick(layout, pickInfo, this);
		}
	}
}
