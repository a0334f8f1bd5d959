/*
 * Draws the labelled scale line and ticks for one docking side of a dual scale, and records what
 * it draws so that Pick can use it. The constructor finds the first feature docked on this side.
 * RenderPanelAttachment draws with that feature's mappers, caches the chosen tick list and stores
 * tick positions per panel. RenderPanelBackground later draws those positions as gridlines.
 */
using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Visuals;


namespace Elteno.Dxp.Application.Visuals.Components
{
	internal class DualScalesScalePageArea : DualSpansScaleArea, IPlot2dPageArea
	{
		private readonly RenderedScaleAreas renderedScaleAreas;
		private readonly Dictionary<Plot2dPanel, List<float>> panelTickLists;
		private int firstFeature;
		private ContinuousTickList continuousTickList;
    
		public DualScalesScalePageArea(ScaleAxis scaleAxis, ScaleDock docking)
			: base(scaleAxis, scaleAxis.Scale.CreateDualScaleRenderSettings(docking), new CategoryKey(docking), docking)
		{
			panelTickLists = new Dictionary<Plot2dPanel, List<float>>();
			renderedScaleAreas = new RenderedScaleAreas();

			firstFeature = GetFirstFeature();
		}

		public void BeginRender(int pageIndexpageIndex, Plot2dViewContext viewContext)
		{
		}

		public void RenderFullAttachment(RenderContext ctx, DrawArea[] panelDrawAreas, RectangleF firstCorner, RectangleF secondCorner)
		{
		}

		public void RenderHighlight(RenderContext ctx, IList<Plot2dPanel> panelList, DrawArea drawArea, DeviceMapper deviceMapper, Plot2dViewContext viewContext)
		{
		}

		public void RenderPanelAttachment(RenderContext ctx, IList<Plot2dPanel> panelList, DrawArea drawArea, DeviceMapper dm, DataView2 plotView, Plot2dViewContext viewContext)
		{
			if (!Visible)
				return;

			// Can't use ShowContinousTicks() here since Dual Scan do not have ContinuousTicks or DiscreteTicks
			if (!ScaleRenderSettings.ShowLabels)
				return;

			// With no feature on this side, the outer bounds are still recorded without coordinate
			// mappers, so Pick sees the area, but nothing is drawn.
			if (firstFeature < 0) {
				renderedScaleAreas.AddRenderedArea(drawArea.OuterBounds, null, CategoryKey);
				return;
			}

			// Only the first panel's mappers are read, so panelList needs at least one entry, and
			// the row mapper at the feature index must be a ContinuousRowMapper or the cast
			// throws.
			Plot2dPanel panel = panelList[0];
			DeviceMapper deviceMapper = panel.YDeviceMappers[firstFeature];
			ContinuousRowMapper rowMapper = (ContinuousRowMapper)panel.YRowMappers[firstFeature];
			renderedScaleAreas.AddRenderedArea(drawArea.OuterBounds, new RenderedScaleAreaCoordinateMappers(deviceMapper, rowMapper, CategoryKey), CategoryKey);

			RectangleF clipArea = CreateClipArea(drawArea);
			using (ctx.UseClip(clipArea, false)) {
				ScaleBase.RenderScaleLine(ctx, panel.OuterBounds, drawArea, ScaleRenderSettings.Alignment);

				// The tick list is chosen on the first render and reused by every later call on
				// this instance.
				if (continuousTickList == null)
					continuousTickList = ContinuousScaleBenchmark.GetBestTicklist(ctx, rowMapper, deviceMapper, ScaleRenderSettings, drawArea);

				CategoryKey categoryKey = new CategoryKey(Docking);

				ContinuousTickList.RenderableScale renderableScale = continuousTickList.GetRenderableScale(ctx, rowMapper, deviceMapper, ScaleRenderSettings, categoryKey, drawArea);
				IList<RenderedLabel> newLabels = renderableScale.RenderScale(ctx, drawArea.Box, deviceMapper, drawArea.OuterBounds.Location);
				renderedScaleAreas.RenderedLabels.AddRange(newLabels);

				// Every panel gets the same tick positions, and RenderPanelBackground draws them,
				// so it must run after this call for gridlines to show. Entries are never removed,
				// so a panel keeps its last stored list.
				if (Scale.IndexedShowGridlines[Docking]) {
					List<float> tickList = renderableScale.GetTickList(deviceMapper);
					foreach (var p in panelList)
						panelTickLists[p] = tickList;
				}
			}
		}

		public void RenderPanelBackground(RenderContext ctx, Plot2dPanel panel)
		{
			List<float> tickList;
			if (panelTickLists.TryGetValue(panel, out tickList))
				ContinuousTickList.RenderGridlines(ctx, tickList, panel.OuterBounds, IsHorizontal);
		}
    
    /// <summary>
    /// Returns the index of the first feature whose key is docked on this side, or -1 when there is
    /// no feature map or nothing matches; with docks Far, Near, Near and Docking Near the result is
    /// 1.
    /// </summary>
    private int GetFirstFeature() {
      FeatureMap featureMap = ScaleAxis.FeatureMap;
      if (featureMap == null)
        return -1;
      for (int i = 0; i < featureMap.FeatureCount; i++) {
        CategoryKey categoryKey = CategoryKey.Create((object[])featureMap.GetKey(i));
        if (Scale.IndexedDock[categoryKey] == Docking)
          return i;
      }
      return -1;
    }

		public override void Pick(Plot2dLayout layout, RenderContext ctx, Plot2dPickInfo pickInfo, RectangleF area, DataView2 plotView, Plot2dViewContext viewContext)
		{
			if (!Visible)
				return;

			renderedScaleAreas.Pick(layout, pickInfo, this);
		}
	}
}
