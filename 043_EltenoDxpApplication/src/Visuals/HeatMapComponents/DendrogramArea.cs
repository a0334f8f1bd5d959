/*
 * Places a clustering tree beside a heat map's plot panels as a resizable scale area. Drawing, hit
 * testing and marking are handed to the DendrogramLayout that the visualization's
 * IDendrogramProvider service returns for the tree's orientation. A full render stores the layout
 * state returned by drawing in the view context's items, keyed by this area. Highlight drawing,
 * picking and marking read that state back, so until a full render has stored it, picking reports
 * no marker and highlight drawing draws nothing. Visibility, dock side and span are read from and
 * written to the referenced Dendrogram, not kept on the area. When no layout exists but the tree
 * is set for manual update and needs a refresh, a centered resource text is drawn instead.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations.Clustering;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Styles;

namespace Elteno.Dxp.Application.Visuals.HeatMapComponents
{
	[Serializable]
	[PersistenceVersion(6, 0)]
	internal class DendrogramArea : DocumentNode, IPlot2dPageArea, IPlot2dArea, IPlot2dResizeableArea
	{
		/// <summary>
		/// Cross-reference to the tree this area draws; every property and render path dereferences
		/// its Value, so it must be set.
		/// </summary>
		private readonly UndoableCrossReferenceProperty<Dendrogram> _dendrogram;

		public DendrogramArea(Dendrogram dendrogram)
		{
			// The tree is stored as a named, undoable property so it can be serialized and
			// restored under the same name.
			CreateProperty(PrivatePropertyNames.Dendrogram, out _dendrogram, dendrogram);
		}

		/// <summary>
		/// Deserialization constructor; restores the tree reference under the same property name
		/// that GetObjectData writes.
		/// </summary>
		private DendrogramArea(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PrivatePropertyNames.Dendrogram, out _dendrogram);
		}

		public bool UpdateEnabled
		{
			// True only when the tree is set for manual update, is not cyclic and does not take
			// its hierarchy from the data table.
			get { return _dendrogram.Value.ManualUpdate && !_dendrogram.Value.IsCyclic && !_dendrogram.Value.UseDataTable; }
		}

		bool IPlot2dArea.SupportsPlotInteraction
		{
			get { return false; }
		}

		bool IPlot2dArea.SupportsAxisMarking
		{
			get { return false; }
		}

		public bool Visible
		{
			get { return _dendrogram.Value.Visible; }
			set { _dendrogram.Value.Visible = value; }
		}

		public Alignment Alignment
		{
			get
			{
				// Horizontal trees sit above or below the panels and vertical ones beside them;
				// for example, horizontal with Dock Far gives Top, and vertical with any other
				// dock gives Left.
				if (_dendrogram.Value.Orientation == Layout.Orientation.Horizontal)
					return Dock == ScaleDock.Far ? Alignment.Top : Alignment.Bottom;
				return Dock == ScaleDock.Far ? Alignment.Right : Alignment.Left;
			}
		}

		public float AutoHidePriority
		{
			get { return -1; }
		}

		public float Span
		{
			get { return _dendrogram.Value.Span; }
			set { _dendrogram.Value.Span = value; }
		}

		public ScaleDock Dock
		{
			get { return _dendrogram.Value.Dock; }
			set { _dendrogram.Value.Dock = value; }
		}

		public float GetPreferredSpan(RenderContext ctx)
		{
			// Fixed preferred size, also used by CreateResizeHandle as the starting span when Span
			// is -1.
			return 150;
		}

		public void BeginRender(int pageIndex, Plot2dViewContext viewContext)
		{
			
		}

		public Box CreateBox(Box parent)
		{
			return new Box(ContainmentModel.ScaleArea, parent);
		}

		public void RenderPanelAttachment(RenderContext ctx, System.Collections.Generic.IList<Plot2dPanel> panelList, DrawArea drawArea, DeviceMapper deviceMapper,
			Data.DataView2 plotView, Plot2dViewContext viewContext)
		{
			// Panel attachment is the full (non-highlight) draw, which also refreshes the stored
			// layout state.
			Render(ctx, drawArea, deviceMapper, false, viewContext);
		}

		public void RenderPanelBackground(RenderContext ctx, Plot2dPanel panel)
		{
			
		}

		public void RenderFullAttachment(RenderContext ctx, DrawArea[] panelDrawAreas, RectangleF firstCorner, RectangleF secondCorner)
		{
			
		}

		public void EndRender()
		{
			
		}

		public void RenderHighlight(RenderContext ctx, System.Collections.Generic.IList<Plot2dPanel> panelList, DrawArea drawArea,
			DeviceMapper deviceMapper, Plot2dViewContext viewContext)
		{
			var heatMap = _dendrogram.Value.Context.GetAncestor<HeatMap>();
			var panel = panelList.Count > 0 ? panelList[0] : null;
			// Highlights are drawn unless every one of these holds: the tree is horizontal, the
			// heat map has an x-axis expression, the measure axis has more than one expression, a
			// panel exists and its x row mapper, cast to CategoryMapper, is sorted.
			if(_dendrogram.Value.Orientation != Layout.Orientation.Horizontal || heatMap.XAxis.PlotExpression.IsEmpty || heatMap.MeasureAxis.PlotExpression.AxisExpressions.Count <= 1 || panel == null || !((CategoryMapper)panel.XRowMapper).IsSorted)
				Render(ctx, drawArea, deviceMapper, true, viewContext);
		}

		public void Pick(Plot2dLayout layout, RenderContext ctx, Plot2dPickInfo pickInfo, RectangleF area, Data.DataView2 plotView, Plot2dViewContext viewContext)
		{
			var visualization = Context.GetAncestor<Visualization>();
			var dendrogramProvider = visualization.Context.GetService<IDendrogramProvider>();
			DendrogramLayout dendrogramLayout = null;
			if (dendrogramProvider != null)
				dendrogramLayout = dendrogramProvider.GetDendrogramLayout(_dendrogram.Value.Orientation);
			// Without stored layout state nothing has been drawn yet, so the method falls through
			// to reporting no marker.
			if (viewContext.Items.GetDendrogramLayoutState(this) != null)
			{
				// show grab handle under cursor, if needed
				var pruneLine = DendrogramLayout.PickPruneLine(pickInfo.Position, viewContext.Items.GetDendrogramLayoutState(this).PruneLine);
				// A prune line under the cursor takes precedence over picking tree nodes.
				if (dendrogramLayout != null && pruneLine != null)
				{
					pickInfo.SetResult(pruneLine, this);
					return;
				}
				// For an external data table whose tree needs a refresh, no marker is reported
				// even where a node would be hit.
				if (visualization.Data.DataTableReference != null && visualization.Data.DataTableReference.IsExternal && _dendrogram.Value.NeedsRefresh)
				{
					pickInfo.SetResult((Marker)null, this);
					return;
				}
				if (dendrogramLayout != null)
				{
					// Variation is only reported for correlation measures, unsigned or signed, and
					// never when the tree comes from the data table.
					var hasVariation = !_dendrogram.Value.UseDataTable &&
						   (_dendrogram.Value.ClusteringSettings.SimilarityDistanceMeasure ==
							HierarchicalClusteringSimilarityDistanceMeasure.UnsignedCorrelation ||
							_dendrogram.Value.ClusteringSettings.SimilarityDistanceMeasure ==
							HierarchicalClusteringSimilarityDistanceMeasure.Correlation);
					// Node picking uses the stored layout state and the valid hierarchy; a null
					// result falls through to the empty result below.
					var marker = dendrogramLayout.Pick(pickInfo.Position, visualization,
						_dendrogram.Value.DendrogramData.ValidHierarchy,
						viewContext.Items.GetDendrogramLayoutState(this), hasVariation);
					if (marker != null)
					{
						pickInfo.SetResult(marker, this);
						return;
					}
				}
			}
			pickInfo.SetResult((Marker)null, this);
		}

		public void Activate(RenderContext ctx, PointF point)
		{
			return;
		}

		public void ZoomAroundPoint(IPlot2dZoomAroundPointResult zoomResult, RenderContext ctx, RectangleF area, PointF point, double zoomFactor)
		{
			var heatMap = _dendrogram.Value.Context.GetAncestor<HeatMap>();
			if (heatMap == null || !_dendrogram.Value.Visible)
				return;

			// Pan is the cursor's fraction along the leaf axis; for example, point.X 150 in an
			// area with Left 100 and Width 200 gives 0.25.
			bool isVertical;
			double pan;
			ScaleAxis scale;
			if (_dendrogram.Value.Orientation == Layout.Orientation.Horizontal)
			{
				scale = heatMap.XAxis;
				pan = (point.X - area.Left)/area.Width;
				isVertical = false;
			}
			else
			{
				scale = heatMap.YAxis;
				pan = (point.Y - area.Top)/area.Height;
				isVertical = true;
			}
			// Only axes in manual zoom are zoomed; otherwise the request is ignored.
			if (!scale.ManualZoom)
				return;

			// The fraction is mirrored when exactly one of reversed and vertical holds, so a
			// vertical, non-reversed axis at 0.25 becomes 0.75.
			if (scale.Reversed ^ isVertical)
				pan = 1 - pan;
			zoomResult.Add(scale, pan, zoomFactor);
		}

		public void Mark(Plot2dMarkInfo markInfo, Plot2dViewContext viewContext)
		{
			var visualization = Context.GetAncestor<Visualization>();
			var dendrogramProvider = visualization.Context.GetService<IDendrogramProvider>();
			DendrogramLayout dendrogramLayout = null;
			if (dendrogramProvider != null)
				dendrogramLayout = dendrogramProvider.GetDendrogramLayout(_dendrogram.Value.Orientation);

			// Without a layout there is nothing to mark, so the mark info is left without a
			// selection.
			if (dendrogramLayout == null)
				return;

			var marker = dendrogramLayout.Mark(markInfo.BoundingBox, visualization, viewContext.Items.GetDendrogramLayoutState(this));

			// The marker's rows are cloned before being handed to the selection.
			if (marker != null)
				markInfo.SetSelection(marker.DataTable, marker.Rows.Clone());
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Base data is written first, then the tree reference under its private property name.
			base.GetObjectData(info, context);
			SerializeProperty(info, context, _dendrogram);
		}

		/// <summary>
		/// Shrinks the bounds along the tree's depth axis, then either overlays node highlights or
		/// draws the full tree and replaces the caller's state through the ref parameter.
		/// </summary>
		private static void RenderDendrogram(RenderContext ctx, Box box, bool highlightOnly, IndexSet markedRows,
			IndexSet filteredRows, IndexSet highlightedRows,
			DeviceMapper deviceMapper, RectangleF bounds, ref DendrogramLayoutState dendrogramLayoutState, bool horizontal, bool flip,
			bool logScale, bool showPruneLine, int level, DendrogramLayout dendrogramLayout, ColorInfo markedColor,
			ColorInfo pruneLineColor, ColorInfo pruneColorA, ColorInfo pruneColorB)
		{
			// Each branch shortens the depth extent by 12 and shifts its start by 2, or by 10 when
			// flipped; for example, height 150 from Y 0 becomes Y 2 and height 138, leaving 10
			// pixels after the tree, or Y 10 and 2 pixels after it when flipped.
			if (horizontal)
			{
				if (flip)
				{
					bounds.Y += 10;
					bounds.Height -= 12;
				}
				else
				{
					bounds.Y += 2;
					bounds.Height -= 12;
				}
			}
			else
			{
				if (flip)
				{
					bounds.X += 10;
					bounds.Width -= 12;
				}
				else
				{
					bounds.X += 2;
					bounds.Width -= 12;
				}
			}

			if (highlightOnly)
			{
				// Highlighting needs the zoom factor from an earlier full draw, so it is skipped
				// while no state exists.
				if (dendrogramLayoutState != null)
					dendrogramLayout.DrawNodeHighlight(ctx, deviceMapper, bounds, dendrogramLayoutState.ZoomFactorV, flip,
						horizontal, logScale, filteredRows,
						highlightedRows);
			}
			else
			{
				// The state returned here is what Render writes back into the view context items.
				dendrogramLayoutState = dendrogramLayout.DrawDendrogram(ctx, deviceMapper,
					bounds, flip, horizontal, logScale, showPruneLine, markedRows,
					markedColor, pruneLineColor, pruneColorA, pruneColorB, level, box);
			}
		}

		private static void RenderUpdateText(RenderContext ctx, Box box, RectangleF bounds)
		{
			// The area is filled with the first background color found in the box hierarchy before
			// the message is centered on it.
			ctx.Clear(box.GetBackgroundColorInHierarchy());

			// text
			using (var stringFormat = new Drawing.SfStringFormat(ctx.StringFormat))
			{
				stringFormat.Alignment = Drawing.Enums.SfStringAlignment.Center;
				stringFormat.LineAlignment = Drawing.Enums.SfStringAlignment.Center;
				
				using (var brush = new Drawing.SfSolidBrush(box.Color.ToColor()))
				{
					ctx.DrawString(Properties.Resources.DendrogramAreaUpdateText, brush, bounds, stringFormat);
				}
			}
		}

		/// <summary>
		/// Shared by full and highlight drawing; exits early when the area is hidden or the
		/// visualization has no dendrogram provider.
		/// </summary>
		private void Render(RenderContext ctx, DrawArea drawArea, DeviceMapper deviceMapper, bool highlightOnly, Plot2dViewContext viewContext)
		{
			if (!Visible)
				return;

			var visualization = Context.GetAncestor<Visualization>();
			var dendrogramProvider = visualization.Context.GetService<IDendrogramProvider>();
			if (dendrogramProvider == null)
				return;

			var bounds = drawArea.OuterBounds;
			RectangleF clipBounds;
			// The clip is widened by one pixel on each side along the leaf axis only, so edge
			// strokes along that axis are not cut off.
			if (_dendrogram.Value.Orientation == Layout.Orientation.Horizontal)
				clipBounds = new RectangleF(bounds.Left - 1, bounds.Top, bounds.Width + 2, bounds.Height);
			else
				clipBounds = new RectangleF(bounds.Left, bounds.Top - 1, bounds.Width, bounds.Height + 2);
			var dendrogramLayout = dendrogramProvider.GetDendrogramLayout(_dendrogram.Value.Orientation);
			if (dendrogramLayout == null)
			{
				// Without a layout, the update text is shown only when manual update is on and a
				// refresh is needed; otherwise the area is left as it is.
				if (_dendrogram.Value.ManualUpdate)
				{
					if (_dendrogram.Value.NeedsRefresh)
					{
						using (ctx.UseClip(clipBounds))
							RenderUpdateText(ctx, drawArea.Box, drawArea.OuterBounds);
					}
				}
				return;
			}

			using (ctx.UseClip(clipBounds))
			{
				// if there is at least one (when exists, depends of dendogram provider) dendrogram layout computed
				var dataTable = visualization.DataConfiguration.DataTable;
				var markedRows = DataSelection.GetRows(dataTable, visualization.PlotDataModel.Marking);
				// Missing marking or filtering selections are replaced with empty ones, so index
				// sets can always be taken from them.
				if (markedRows == null)
					markedRows = Selection.CreateEmpty();
				var filteredRows = DataSelection.GetRows(dataTable, visualization.Data.ActiveFiltering);
				if (filteredRows == null)
					filteredRows = Selection.CreateEmpty();
				var highlightedRows = visualization.PlotDataModel.GetHighlightedRows();
				IndexSet highlightedIndexSet = null;
				// Highlighted rows stay null when nothing is highlighted.
				if (!highlightedRows.IsEmpty())
				{
					highlightedIndexSet = highlightedRows.GetIndexSet(visualization.Data.DataTableReference);
				}
				bool logScale;
				int level;
				bool showPruneLine;
				// Log scale, prune level and prune line visibility come from the provider's column
				// settings for horizontal trees and its row settings for vertical ones.
				if (_dendrogram.Value.Orientation == Layout.Orientation.Horizontal)
				{
					logScale = dendrogramProvider.UseColumnLogScale;
					level = dendrogramProvider.ColumnPruneLevel;
					showPruneLine = dendrogramProvider.ShowColumnPruneLine;
				}
				else
				{
					logScale = dendrogramProvider.UseRowLogScale;
					level = dendrogramProvider.RowPruneLevel;
					showPruneLine = dendrogramProvider.ShowRowPruneLine;
				}
				// The stored state is passed by ref and written back afterward; a highlight-only
				// pass returns it unchanged.
				var dendrogramState = viewContext.Items.GetDendrogramLayoutState(this);
				RenderDendrogram(ctx, drawArea.Box, highlightOnly, markedRows.GetIndexSet(dataTable),
					filteredRows.GetIndexSet(dataTable), highlightedIndexSet,
					deviceMapper, bounds, ref dendrogramState, _dendrogram.Value.Orientation == Layout.Orientation.Horizontal,
					Alignment == Alignment.Right || Alignment == Alignment.Bottom, logScale, showPruneLine, level,
					dendrogramLayout, visualization.MarkedColor, ColorInfo.FromColor(_dendrogram.Value.PruningLineColor), ColorInfo.FromColor(_dendrogram.Value.PruningColorA),
					ColorInfo.FromColor(_dendrogram.Value.PruningColorB));
				viewContext.Items.SetDendrogramLayoutState(this, dendrogramState);
			}
		}

		private void OnResize(ResizeHandle resizeHandle, Size size)
		{
			// The drag component along the depth axis is taken and negated for left or right
			// alignment; for example, with OriginalWidth 150 and a delta of 20 the new span is
			// 170, clamped to the handle's available range.
			int delta = resizeHandle.IsHorizontal ? size.Height : size.Width;
			if (Alignment == Alignment.Left || Alignment == Alignment.Right)
				delta = -delta;
			Span = resizeHandle.AvailableSpanRange.Clamp(resizeHandle.OriginalWidth + delta);
		}

		string IPlot2dResizeableArea.Id
		{
			// Keyed by alignment, so at most one resizable dendrogram per side shares an id.
			get { return "Dendrogram:" + Alignment; }
		}

		ResizeHandle IPlot2dResizeableArea.CreateResizeHandle(Plot2dLayout layout, RenderContext ctx, RectangleF area)
		{
			var availableSpace = layout.RemainingSizeUntilAutoHide;
			// Span -1 falls back to the preferred span of 150.
			var oldSpan = Span == -1 ? ((IPlot2dArea) this).GetPreferredSpan(ctx) : Span;
			bool isHorizontal = Alignment == Alignment.Left || Alignment == Alignment.Right;
			int space = isHorizontal ? availableSpace.Width : availableSpace.Height;
			// The resize callback is bound to the node obtained through a DocumentNodeHandle
			// rather than to this instance directly.
			var handle = new DocumentNodeHandle<DendrogramArea>(this).LiveNode;
			// Allowed spans run from 1 to the current span plus the space left before auto-hide;
			// for example, 150 plus 80 gives 1 to 230.
			return new ResizeHandle(handle, isHorizontal ? area.Width : area.Height, Alignment,
				handle.OnResize, new Data.RangeF(1, space + oldSpan));
		}

		/// <summary>
		/// Holds the name under which the tree reference is stored, serialized and restored.
		/// </summary>
		private abstract class PrivatePropertyNames : PropertyNames
		{
			protected PrivatePropertyNames()
			{
			}
			public static readonly PropertyName Dendrogram = CreatePropertyName("Dendrogram");
		}
	}
}
