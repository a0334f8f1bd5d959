/*
 * Draws the page that Layout built, so Layout must run first. It paints the background, or only
 * plot messages when no panels exist. Otherwise it draws the page areas attached to each column
 * and row, then each visible panel: trellis box, gridlines, layers, layer manager passes and
 * callbacks, then the panel's areas. While drawing, it records rendered areas for later hit
 * testing. RenderHighlight repeats the panel and page area passes in highlight mode, limiting each
 * panel to the highlighted rows that belong to it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Application.Visuals.Labels;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Application.Visuals.Styles;

namespace Elteno.Dxp.Application.Visuals.Components
{
	internal sealed partial class Plot2dLayout
	{
		/// <summary>
		/// Renders the Layout, which consists of rendering the PageAreas followed by the PanelAreas, followed by the layers.
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="layoutPanelLabelsCallback"></param>
		public void Render(RenderContext ctx, LayoutPanelLabelsCallback layoutPanelLabelsCallback)
		{
			Robustness.ValidateArgumentNotNull("ctx", ctx);
			// This overload passes no panel or label-render callbacks; RenderCore skips any that
			// are null.
			RenderCore(ctx, null, layoutPanelLabelsCallback, null);
		}

		internal IEnumerable<KeyValuePair<IPlot2dArea, RectangleF>> GetRenderedPrimaryAreas()
		{
			// bounds[0] is each area's main rectangle; areas whose main rectangle has no width or
			// height are left out.
			return renderedPlotAreas.Where(pa => pa.bounds.Any() && pa.bounds[0].Width > 0 && pa.bounds[0].Height > 0).Select(plotArea => new KeyValuePair<IPlot2dArea, RectangleF>(plotArea.area, plotArea.bounds[0]));
		}

		/// <summary>
		/// Renders the Layout, which consists of rendering the PageAreas, followed by looping
		/// over the PanelAreas and the renderPanelCallback, followed by rendering the layers.
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="renderPanelCallback"></param>
		/// <param name="layoutPanelLabelsCallback"></param>
		/// <param name="renderPanelLabelsCallback"></param>
		public void Render(RenderContext ctx, RenderPanelCallback renderPanelCallback, LayoutPanelLabelsCallback layoutPanelLabelsCallback, RenderPanelLabelsCallback renderPanelLabelsCallback)
		{
			Robustness.ValidateArgumentNotNull("ctx", ctx);
			Robustness.ValidateArgumentNotNull("renderPanelCallback", renderPanelCallback);
			RenderCore(ctx, renderPanelCallback, layoutPanelLabelsCallback, renderPanelLabelsCallback);
		}

		private void RenderCore(RenderContext ctx, RenderPanelCallback renderPanelCallback, LayoutPanelLabelsCallback layoutPanelLabelsCallback, RenderPanelLabelsCallback renderPanelLabelsCallback)
		{
			Box plotBox = this.viewContext.ContainerBox;
			// The background is drawn before the panel check, so even an error page gets it.
			plotBox.DrawBackground(ctx.Graphics, this.bounds);
			// A fresh list per render, so tooltips for headers never come from an earlier render.
			renderedLabels = new List<RenderedLabel>();
			// No panels means Layout stopped early, for example with a layout error; then, or when
			// there are any messages, only the messages are drawn.
			if (panels.Count == 0 || PlotMessages.Any())
			{
				PlotMessage.DrawPlotMessages(PlotMessages, ctx, bounds, plotBox);
				return;
			}

			// Everything below is clipped to the page bounds.
			using (ctx.UseClip(this.bounds))
			{
				// Every area gets BeginRender before any drawing, paired with the EndRender calls
				// at the end.
				foreach (IPlot2dPageArea pageArea in this.pageAreas)
				{
					pageArea.BeginRender(this.pageIndex, this.viewContext);
				}

				foreach (IPlot2dPanelArea panelArea in this.panelAreas)
				{
					panelArea.BeginRender(this.pageIndex, this.viewContext);
				}

				// Offset based on left of current page
				PositionedPage currentPage = new PositionedPage(this.pageLayout, new Point((int)this.bounds.Left, (int)this.bounds.Top));

				// Collects each page area's draw areas across all columns or rows, in order, for
				// the single RenderFullAttachment call per area.
				Dictionary<IPlot2dPageArea, List<DrawArea>> allDrawAreas = new Dictionary<IPlot2dPageArea, List<DrawArea>>();

				int columnCount = this.trellis.GetColumnCount();
				bool isTransposed = this.IsTransposed;

				// Render Top and Bottom page areas on each column, regardless of sub-panel areas
				for (int col = 0; col < columnCount; col++)
				{
					// Top and bottom page areas attach to the panel in the first grid row of each
					// column.
					int panelIndex = col;
					foreach (IPlot2dPageArea pageArea in pageAreas.Where(a => (a.Alignment == Alignment.Top || a.Alignment == Alignment.Bottom)))
					{
						// Skipped when there are fewer panels than columns, as on a short last
						// page in Panels mode.
						if (panelIndex >= this.panels.Count)
						{
							continue;
						}

						List<int> indices = new List<int>();
						indices.Add(panelIndex);

						// Transposed charts swap mappers, so the horizontal areas use the Y
						// mapper.
						DeviceMapper mapper = isTransposed ? panels[panelIndex].YDeviceMapper : panels[panelIndex].XDeviceMapper;
						RenderPageAreaAttachedToPanel(ctx, pageArea, col, columnCount, indices, mapper, allDrawAreas, currentPage, false);
					}
				}

				// Render Left and Right sub-panel areas on each row, regardless of column
				int rowCount = this.trellis.GetRowCount();
				for (int row = 0; row < rowCount; row++)
				{
					// Left and right areas attach to the first panel of each row and get every
					// existing panel of that row; e.g. 3 columns, row 1 gives indexes 3, 4 and 5.
					int panelIndex = row * columnCount;
					foreach (IPlot2dPageArea pageArea in pageAreas.Where(a => (a.Alignment == Alignment.Left || a.Alignment == Alignment.Right)))
					{
						if (panelIndex >= this.panels.Count)
						{
							continue;
						}

						List<int> indices = new List<int>();
						for (int i = 0; i < columnCount; i++)
						{
							if (panelIndex + i < this.panels.Count)
							{
								indices.Add(panelIndex + i);
							}
						}

						DeviceMapper mapper = isTransposed ? panels[panelIndex].XDeviceMapper : panels[panelIndex].YDeviceMapper;
						RenderPageAreaAttachedToPanel(ctx, pageArea, row, rowCount, indices, mapper, allDrawAreas, currentPage, false);
					}
				}

				// Render page areas
				foreach (IPlot2dPageArea pageArea in allDrawAreas.Keys)
				{
					RectangleF first, second;
					// Each area gets its draw areas plus the two page corners at the ends of its
					// side; the trellis headers draw here.
					currentPage.GetPageCorners(pageArea.Alignment, out first, out second);
					pageArea.RenderFullAttachment(ctx, allDrawAreas[pageArea].ToArray(), first, second);
				}

				foreach (Plot2dPanel panel in VisiblePanels)
				{
					// render trellis box around panel (but not around the re-used panel header (AKA the "panel label")
					RectangleF bounds = panel.OuterBounds;

					
					// The trellis box is drawn only while trellising, in a TrellisPanelContent box
					// under the panel's box.
					if (trellis.IsTrellising)
					{
						Box box = new Box(ContainmentModel.TrellisPanelContent, panel.Box);	
					
						RenderTrellisBox(ctx, box, bounds);
					}
					// The clip is inset by 1 pixel on the top and left, so panel content does not
					// cover the border line.
					bounds.X += 1;
					bounds.Y += 1;
					bounds.Width -= 1;
					bounds.Height -= 1;
					// At image scale factors above 1 the clip is shifted by half a pixel.
					if (plotBox.GetImageScaleFactor() > 1)
					{
						bounds.Offset(-0.5f, -0.5f);
					}
					using (ctx.UseClip(bounds, true))
					{
						// Init runs before any drawing; the interaction methods call it before
						// their callbacks too.
						panel.Init();
						DrawArea drawArea = new DrawArea(panel.OuterBounds, panel.Margins);
						// Gridlines are drawn without anti-aliasing.
						using (ctx.UseAntiAlias(false))
						{
							if (this.primaryXMapperProvider != null)
							{
								primaryXMapperProvider.RenderGridlines(ctx, panel.XDeviceMapper, drawArea, viewContext);
							}
							if (this.primaryYMapperProvider != null)
							{
								primaryYMapperProvider.RenderGridlines(ctx, panel.YDeviceMapper, drawArea, viewContext);
							}
							// Area backgrounds inside the panel are drawn only when a multi Y
							// mapper provider is set.
							if (this.primaryYMultiMapperProvider != null)
							{
								foreach (IPlot2dPageArea pageArea in this.pageAreas)
								{
									pageArea.RenderPanelBackground(ctx, panel);
								}
								foreach (IPlot2dPanelArea panelArea in this.panelAreas)
								{
									panelArea.RenderPanelBackground(ctx, panel);
								}
							}
						}
					
						// Render and layout common panel layers
						foreach (ILayer layer in this.layers)
						{
							// Inactive layers are neither rendered nor labelled.
							if (!layer.IsActive)
							{
								continue;
							}
							layer.Render(this.viewContext, ctx, panel);
							layer.RenderLabels(this.viewContext, ctx, panel);
						}

						// Render layerManager.
						CreateLayerManager(viewContext.PlotIssues);
						if (this.LayerManager != null)
						{
							// Layout order is foreground layers, then the label layout callback,
							// then background layers; that callback is called without a null
							// check, so callers must supply one whenever panels are drawn.
							this.LayerManager.LayoutPanel(this.viewContext, ctx, panel, LayerType.Foreground);
						}
						layoutPanelLabelsCallback(this.viewContext, ctx, panel);
						if (this.LayerManager != null)
						{
							this.LayerManager.LayoutPanel(this.viewContext, ctx, panel, LayerType.Background);
						}

						if (this.LayerManager != null)
						{
							// Draw order: background layers, the panel callback, foreground
							// layers, background labels, callback labels with false, foreground
							// labels, then callback labels with true.
							this.LayerManager.RenderPanel(this.viewContext, ctx, panel, LayerType.Background);
						}

						// The string alignment is reset to Near before the panel callback, so
						// alignment set by earlier drawing does not leak into it.
						ctx.StringFormat.Alignment = SfStringAlignment.Near;
						if (renderPanelCallback != null)
						{
							renderPanelCallback(this.viewContext, ctx, panel);
						}

						if (this.LayerManager != null)
						{
							this.LayerManager.RenderPanel(this.viewContext, ctx, panel, LayerType.Foreground);
						}

						if (this.LayerManager != null)
						{
							this.LayerManager.RenderLabels(this.viewContext, ctx, panel, LayerType.Background);
						}
					
						if (renderPanelLabelsCallback != null)
						{
							renderPanelLabelsCallback(this.viewContext, ctx, panel,false);
						}

						if (this.LayerManager != null)
						{
							this.LayerManager.RenderLabels(this.viewContext, ctx, panel, LayerType.Foreground);
						}
						
						if (renderPanelLabelsCallback != null)
						{
							renderPanelLabelsCallback(this.viewContext, ctx, panel, true);
						}

						// Render panel areas
						foreach (IPlot2dPanelArea panelArea in panelAreas)
						{
							// Every panel has a draw area for every panel area, set by GetPanel.
							Plot2dPanelDrawArea plotDrawArea = panel.PanelAreas[panelArea];
							PlotDataModel pdm = this.layerPlotDataModels.Default;
							panelArea.Render(ctx, panel, plotDrawArea, pdm.View, this.viewContext);
							// The recorded area covers the main draw area and its extensions, for
							// later picking and marking.
							renderedPlotAreas.Add(new RenderedPlotArea(panelArea, plotDrawArea));
						}
					}
				}

				// Render panelAreas with field set outside of foreach loop
				foreach (IPlot2dPanelArea pArea in panelAreas)
				{
					// EndRender runs for every area once all panels are drawn.
					pArea.EndRender();
				}

				// Render areas with field set outside of foreach loop
				foreach (IPlot2dPageArea pArea in pageAreas)
				{
					pArea.EndRender();
				}
			}
		}

		/// <summary>
		/// Renders the area in a way that highlights incomplete selections. Mainly used for Trellis and Bullseye layouts. 
		/// The RenderPanelCallback must be made to support this.
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="renderPanelHighlightCallback"></param>
		/// <param name="highlightedViewRows"></param>
		/// <param name="highlightedInnerViewRows"></param>
		public void RenderHighlight(RenderContext ctx, RenderPanelHighlightCallback renderPanelHighlightCallback, IndexSet highlightedViewRows, IndexSet highlightedInnerViewRows)
		{
			Robustness.ValidateArgumentNotNull("ctx", ctx);
			Robustness.ValidateArgumentNotNull("renderPanelHighlightCallback", renderPanelHighlightCallback);

			// Nothing is highlighted without data, with a layout error, or before a successful
			// layout.
			if (layerPlotDataModels.Default.HasEmptyView || layerPlotDataModels.Values.Any(pdm => pdm.HasEmptyView) || !String.IsNullOrEmpty(this.PlotErrorReason) || this.pageLayout == null)
			{
				return;
			}

			Visualization vis = trellis.Context.GetAncestor<Visualization>();
			// The interactive visualization supplies the view whose rows the highlight refers to.
			Visualization interactiveVis = vis.GetInteractiveVisualization();
			if (interactiveVis == null || interactiveVis.PlotDataModel.View == null)
			{
				return;
			}

			foreach (Plot2dPanel panel in this.VisiblePanels)
			{
				RectangleF bounds = panel.OuterBounds;
				// The same 1 pixel inset as in RenderCore.
				bounds.X += 1;
				bounds.Y += 1;
				bounds.Width -= 1;
				bounds.Height -= 1;
				using (ctx.UseClip(bounds, true))
				{
					panel.Init();
					IndexSet rowsInfochartAndPanel = highlightedViewRows;
					if (vis == interactiveVis)
					{
						// When this is the interactive visualization, the highlighted rows are
						// limited to the panel's own rows; a full panel skips the intersection.
						rowsInfochartAndPanel = panel.Rows.IsFull ? highlightedViewRows : IndexSet.And(panel.Rows, highlightedViewRows).SetReadOnly();
					}
					else
					{
						DataView2WithHierarchies view = interactiveVis.PlotDataModel.View;
						ColumnOrigin origin;
						// For another visualization, the panel's rows are found with a query on
						// the interactive view: SELECT _InternalRowIndex() FROM the escaped view
						// name WHERE the panel's clause.
						string whereClause = panel.GetPanelWhereClause(view, out origin);
						StringBuilder sb = new StringBuilder();
						sb.Append("SELECT _InternalRowIndex()");
						sb.Append(" FROM ");
						sb.Append(ExpressionUtilities.EscapeIdentifier(view.GetName()));
						sb.Append(" WHERE ");
						sb.Append(whereClause);
						IndexSet panels = QueryExecutionUtilities.CalculateIndexSet(sb.ToString(), view);
						rowsInfochartAndPanel = panels.IsFull ? highlightedViewRows : IndexSet.And(panels, highlightedViewRows).SetReadOnly();
					}

					// The callback runs only when some highlighted rows fall in this panel.
					if (!rowsInfochartAndPanel.IsEmpty)
					{
						renderPanelHighlightCallback(this.viewContext, ctx, panel, rowsInfochartAndPanel, highlightedInnerViewRows);
					}

					// Render panel areas
					foreach (IPlot2dPanelArea panelArea in panelAreas)
					{
						Plot2dPanelDrawArea plotDrawArea = panel.PanelAreas[panelArea];
						// Top and bottom panel areas get the X mapper and left and right ones the
						// Y mapper; this choice does not depend on transposition.
						panelArea.RenderHighlight(ctx, panel, plotDrawArea, panelArea.Alignment == Alignment.Bottom || panelArea.Alignment == Alignment.Top ? panel.XDeviceMapper : panel.YDeviceMapper);
					}
				}
			}

			// Render page- & panelAreas last, so the other renders there can be skipped.
			// Offset based on left of current page
			PositionedPage currentPage = new PositionedPage(this.pageLayout, new Point((int)this.bounds.Left, (int)this.bounds.Top));
			// In highlight mode RenderPageAreaAttachedToPanel adds nothing to this dictionary.
			Dictionary<IPlot2dPageArea, List<DrawArea>> allDrawAreas = new Dictionary<IPlot2dPageArea, List<DrawArea>>();
			int columnCount = this.trellis.GetColumnCount();
			// Render Top and Bottom areas on each column, regardless of panel areas
			for (int col = 0; col < columnCount; col++)
			{
				foreach (IPlot2dPageArea pageArea in pageAreas)
				{
					// Top and bottom page areas attach to the first panel of each column, as in
					// RenderCore.
					int panelIndex = col;
					if (panelIndex >= this.panels.Count)
					{
						continue;
					}

					if (pageArea.Alignment != Alignment.Top && pageArea.Alignment != Alignment.Bottom)
					{
						continue;
					}

					List<int> indices = new List<int>();
					indices.Add(panelIndex);
					// As in RenderCore, top and bottom areas use the Y mapper when the chart is
					// transposed.
					RenderPageAreaAttachedToPanel(ctx, pageArea, col, columnCount, indices, this.IsTransposed ? panels[panelIndex].YDeviceMapper : panels[panelIndex].XDeviceMapper, allDrawAreas, currentPage, true);
				}
			}

			// Render Left and Right areas on each row, regardless of column
			int rowCount = this.trellis.GetRowCount();
			for (int row = 0; row < rowCount; row++)
			{
				foreach (IPlot2dPageArea pageArea in pageAreas)
				{
					// Left and right page areas attach to the first panel of each row and get
					// every existing panel of that row.
					int panelIndex = row * columnCount;
					if (panelIndex >= this.panels.Count)
					{
						continue;
					}

					if (pageArea.Alignment != Alignment.Left && pageArea.Alignment != Alignment.Right)
					{
						continue;
					}

					List<int> indices = new List<int>();
					for (int i = 0; i < columnCount; i++)
					{
						if (panelIndex + i < this.panels.Count)
						{
							indices.Add(panelIndex + i);
						}
					}
					RenderPageAreaAttachedToPanel(ctx, pageArea, row, rowCount, indices, this.IsTransposed ? panels[panelIndex].XDeviceMapper : panels[panelIndex].YDeviceMapper, allDrawAreas, currentPage, true);
				}
			}
		}

		private void RenderPageAreaAttachedToPanel(RenderContext ctx, IPlot2dPageArea pageArea, int rowOrColumnIndex,
			int rowOrColumnCount, List<int> panelIndexList, DeviceMapper deviceMapper, Dictionary<IPlot2dPageArea,
				List<DrawArea>> allDrawAreas, PositionedPage positionedPage, bool highlightOnly)
		{
			// The draw area is computed the same way whether or not this call only highlights.
			DrawArea area = positionedPage.CreatePageDrawAreaForRowOrColumn(pageArea,
				this.viewContext.ContainerBox, rowOrColumnIndex, rowOrColumnCount, this.IsTrellising);

			// Draw areas are collected even for invisible rows and columns, so
			// RenderFullAttachment gets one entry per row or column index, as the header drawing
			// expects.
			if (!highlightOnly)
			{
				if (!allDrawAreas.ContainsKey(pageArea))
				{
					allDrawAreas.Add(pageArea, new List<DrawArea>());
				}

				allDrawAreas[pageArea].Add(area);
			}

			// Areas outside the page are neither drawn nor recorded for hit testing.
			if (!IsVisible(area.OuterBounds))
			{
				return;
			}

			List<Plot2dPanel> panelList = new List<Plot2dPanel>();
			foreach (int panelIndex in panelIndexList)
			{
				panelList.Add(panels[panelIndex]);
			}
			if (highlightOnly)
			{
				pageArea.RenderHighlight(ctx, panelList, area, deviceMapper, viewContext);
			}
			else
			{
				PlotDataModel pdm = layerPlotDataModels.Default;
				// Normal rendering draws the attachment and records the area's rectangle for later
				// hit testing; highlight rendering records nothing.
				pageArea.RenderPanelAttachment(ctx, panelList, area, deviceMapper, pdm.View, viewContext);
				renderedPlotAreas.Add(new RenderedPlotArea(pageArea, area.OuterBounds));
				return;
			}
		}
	}
}
