using System;
using System.Drawing;
using System.Linq;
using Elteno.Dxp.Application.Visuals.Labels;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal.Utilities;
using Label = Elteno.Dxp.Application.Visuals.Labels.ScatterMarkerLabel;

namespace Elteno.Dxp.Application.Visuals.Components
{
	internal sealed partial class Plot2dLayout
	{
		public Plot2dPanel PanelFromPoint(Point point)
		{
			foreach (Plot2dPanel panel in panels)
			{
				if (panel.OuterBounds.Contains(point))
				{
					return panel;
				}
			}
			return null;
		}

		public RenderedLabel LabelFromPoint(PointF point)
		{
			if (renderedLabels != null)
				foreach (RenderedLabel rl in renderedLabels)
				{
					if (rl.Bounds.Contains(point))
					{
						return rl;
					}
				}
			return null;
		}

		/// <summary>
		/// Hit test the plot 
		/// </summary>
		/// <param name="clickPoint"></param>
		/// <param name="plot"></param>
		/// <returns></returns>
		internal bool HitTestPanelSurface(PointF clickPoint, TrellisVisualization plot)
		{
			// A point over a marker label counts as a hit on the label, not on the panel surface.
			return this.panels.Any(panel =>panel.OuterBounds.Contains(clickPoint) && !HitTestMarkerLabel(panel, clickPoint, plot));
		}

		private static bool HitTestMarkerLabel(Plot2dPanel panel, PointF clickPoint, TrellisVisualization plot)
		{
			object item;
			// The label layout is stored on the panel under a key that includes the plot's
			// document node id, so several plots sharing a panel do not clash.
			if (panel.CustomProperties.TryGetValue("LabelLayout" + plot.DocumentNodeId, out item))
			{
				Label pickedLabel = ((ScatterLabelLayout)item).Pick(clickPoint);
				if (pickedLabel != null)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// This method is used to pick an area in a plot. The method uses the callback <see cref="PickPanelCallback" /> to the panel where you have clicked.
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="pickInfo"></param>
		/// <param name="pickPanelCallback"></param>
		/// <param name="offsetPoint"></param>
		public void Pick(RenderContext ctx, Plot2dPickInfo pickInfo, PickPanelCallback pickPanelCallback, bool offsetPoint)
		{
			Robustness.ValidateArgumentNotNull("ctx", ctx);
			Robustness.ValidateArgumentNotNull("pickPanelCallback", pickPanelCallback);

			if (!String.IsNullOrEmpty(this.PlotErrorReason))
			{
				return;
			}

			if (!IsVisible(pickInfo.Position))
			{
				return;
			}

			// Find the first matching panel
			foreach (Plot2dPanel panel in this.VisiblePanels)
			{
				// Only the first panel containing the point is picked. Because panels do not
				// overlap, that panel is the only one.
				if (panel.OuterBounds.Contains(pickInfo.Position))
				{
					if (offsetPoint)
					{
						// The offset moves the pick point into coordinates relative to the panel.
						pickInfo.SetOffset(panel.OuterBounds.Location);
					}

					panel.Init();
					if (this.LayerManager != null)
					{
						this.LayerManager.PickPanel(this.viewContext, ctx, panel, pickInfo, LayerType.Background);
					}
					pickPanelCallback(this.viewContext, ctx, panel, pickInfo);
					if (this.LayerManager != null)
					{
						this.LayerManager.PickPanel(this.viewContext, ctx, panel, pickInfo, LayerType.Foreground);
					}
					return;
				}
			}

			// Not found in panels, search all page and panel areas
			if (renderedPlotAreas != null)
			{
				foreach (RenderedPlotArea rpa in renderedPlotAreas)
				{
					if (rpa.Contains(pickInfo.Position))
					{
						PlotDataModel pdm = this.layerPlotDataModels.Default;
						rpa.Pick(this, ctx, pickInfo, pdm.View, this.viewContext);
					}
				}
			}
			//return from labels
			RenderedLabel label = LabelFromPoint(pickInfo.Position);
			if (label != null)
			{
				pickInfo.SetResult(label);
			}

		}

		/// <summary>
		/// This method is used to pick next area in a plot. The method uses the callback <see cref="PickNextPanelCallback"/> to retrieve the panel.
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="pickInfo"></param>
		/// <param name="pickNextPanelCallback"></param>
		public void PickNext(RenderContext ctx, Plot2dPickNextInfo pickInfo, PickNextPanelCallback pickNextPanelCallback)
		{
			Robustness.ValidateArgumentNotNull("ctx", ctx);
			Robustness.ValidateArgumentNotNull("pickNextPanelCallback", pickNextPanelCallback);

			if (!String.IsNullOrEmpty(this.PlotErrorReason))
			{
				return;
			}

			// PickNext always works on the panel last activated, not the one under the pointer.
			if (this.CurrentPanel != null)
			{
				this.CurrentPanel.Init();
				pickNextPanelCallback(this.viewContext, ctx, this.CurrentPanel, pickInfo);
			}
		}

		/// <summary>
		/// This method is used to activate an area in a plot. This means the area is considered to be the current area to interact with.
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="point"></param>
		/// <param name="activatePanelCallback"></param>
		public void Activate(RenderContext ctx, PointF point, ActivatePanelCallback activatePanelCallback)
		{
			Robustness.ValidateArgumentNotNull("ctx", ctx);
			Robustness.ValidateArgumentNotNull("activatePanelCallback", activatePanelCallback);

			if (!String.IsNullOrEmpty(this.PlotErrorReason))
			{
				return;
			}

			if (!IsVisible(point))
			{
				return;
			}

			//Labels dealt with in vismap
			for (int i = 0; i < this.panels.Count; i++)
			{
				Plot2dPanel panel = panels[i];
				if (panel.OuterBounds.Contains(point))
				{
					// Remembering this panel lets PickNext go on cycling through the same panel.
					this.currentPanelIndex = i;
					panel.Init();
					activatePanelCallback(this.viewContext, ctx, panel, point);
					return;
				}
			}

			foreach (RenderedPlotArea plotArea in this.renderedPlotAreas)
			{
				if (plotArea.Contains(point))
				{
					plotArea.Activate(ctx, point);
				}
			}

		}

		/// <summary>
		/// This method is used when marking an area in a plot. This method uses the callback <see cref="MarkPanelCallback"/> to loop over all panels.
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="markInfo"></param>
		/// <param name="markPanelCallback"></param>
		/// <param name="offsetPoints">
		/// Defines whether points in the panel should be offset in the panels positon in the application.
		/// For better performance all markings should be in application coordinates system as markings are done on a bitmap which has its origin in the page-top left. 
		/// If this offsetting is done in mark panel method this means multiple drawings into the markBitmap. Hence this parameter can be used to do the points offsetting beforehand
		/// so markings only have to be drawn once.
		/// </param>
		public void Mark(RenderContext ctx, Plot2dMarkInfo markInfo, MarkPanelCallback markPanelCallback, bool offsetPoints)
		{
			if (this.panels.Count == 0 || !String.IsNullOrEmpty(this.PlotErrorReason))
			{
				return;
			}

			RectangleF originalMarkArea = markInfo.BoundingBox;
			PointF[] points = markInfo.Bounds.ToArray();
			foreach (Plot2dPanel panel in this.VisiblePanels)
			{
				// Each panel gets the mark rectangle clipped to its own bounds, and the original
				// rectangle is restored after the loop.
				markInfo.BoundingBox = RectangleF.Intersect(originalMarkArea, panel.OuterBounds);
				if (!markInfo.BoundingBox.IsEmpty)
				{
					if (offsetPoints)
					{
						if (points.Length > 0 && panel.IsTrellising)
						{
							// Trellised panels get the mark polygon clipped to their bounds. Once
							// set, the clipped points remain in markInfo for the panels that
							// follow.
							PointF[] clippedPoints = PolygonsIntersection.ClipPolygon(points.ToArray(), panel.OuterBounds);
							markInfo.Bounds = clippedPoints;
							if (clippedPoints.Length == 0)
								markInfo.BoundingBox = Rectangle.Empty;
						}
						// The offset is applied after clipping, so clipping works in page
						// coordinates.
						markInfo.ApplyOffset(panel.OuterBounds.Location);
					}

					panel.Init();
					markPanelCallback(this.viewContext, ctx, panel, markInfo);
				}
			}
			markInfo.BoundingBox = originalMarkArea;

			if (renderedPlotAreas != null)
			{
				foreach (RenderedPlotArea plotArea in renderedPlotAreas)
				{
					// Areas are matched against the unclipped mark rectangle, which is restored
					// above.
					if (plotArea.Contains(originalMarkArea))
					{
						plotArea.Mark(markInfo, this.viewContext);
					}
				}
			}
		}

		/// <summary>
		/// A callback that performs zoom around point logic.
		/// </summary>
		/// <param name="zoomAroundPointCallback">The callback that performs the zoom around point logic.</param>
		internal IPlot2dZoomAroundPointResult ZoomAroundPoint(RenderContext ctx, PointF p, double zoomFactor, ZoomAroundPointCallback zoomAroundPointCallback)
		{
			Robustness.ValidateArgumentNotNull("zoomAroundPointCallback", zoomAroundPointCallback);

			IPlot2dZoomAroundPointResult zoomResult = new Plot2dZoomAroundPointResult();
			foreach (Plot2dPanel panel in this.VisiblePanels)
			{
				// All containing panels get the zoom request, so one result may hold requests for
				// several axes.
				if (panel.OuterBounds.Contains(p))
				{
					panel.Init();
					zoomAroundPointCallback(zoomResult, ctx, this.viewContext, panel, p, zoomFactor);
				}
			}

			if (renderedPlotAreas != null)
			{
				foreach (RenderedPlotArea plotArea in renderedPlotAreas)
				{
					if (plotArea.Contains(p))
					{
						plotArea.ZoomAroundPoint(zoomResult, ctx, p, zoomFactor);
					}
				}
			}

			return zoomResult;
		}

		/// <summary>
		/// A callback that performs zoom area logic.
		/// </summary>
		/// <param name="zoomAreaCallback">The callback that performs the zoom area logic.</param>
		internal ZoomState Zoom(RenderContext ctx, RectangleF zoomRectangle, ZoomAreaCallback zoomAreaCallback)
		{
			Robustness.ValidateArgumentNotNull("ctx", ctx);
			Robustness.ValidateArgumentNotNull("zoomAreaCallback", zoomAreaCallback);


			RectangleF panelZoomRect;

			//while it is fine to zoom an area with both length and height 1, giving us a line-draw telling us where we are would be smart.
			RectangleF validZoomRectangle = MakeValidRectangle(zoomRectangle);

			foreach (Plot2dPanel panel in VisiblePanels)
			{
				// The panel is chosen by the drag's start point, not the normalized corner, so a
				// drag that starts outside every panel does nothing.
				if (panel.OuterBounds.Contains(zoomRectangle.Location))
				{
					panelZoomRect = validZoomRectangle;
					// The zoom is clipped to the chosen panel. A drag across several panels zooms
					// only the first one.
					panelZoomRect.Intersect(panel.OuterBounds);
					return zoomAreaCallback(this.viewContext, ctx, panel, panelZoomRect);
				}
			}
			return null;
		}

		private static RectangleF MakeValidRectangle(RectangleF rectangle)
		{
			RectangleF temp = rectangle;

			if (temp.Width < 0)
			{
				temp.X = temp.X + temp.Width;
				temp.Width = -temp.Width;
			}

			if (temp.Height < 0)
			{
				temp.Y = temp.Y + temp.Height;
				temp.Height = -temp.Height;
			}

			return temp;
		}
	}
}
