/*
 * Lays out and draws a treemap for one plot panel. Each kept data row becomes a leaf node, and
 * nodes are grouped into internal nodes level by level up to a single root. Nodes live in parallel
 * lists indexed by node number: leaves come first, then each new level of parents, and the root is
 * last. Construction either rebuilds everything (BuildLayout, then BuildSortOrder, then LayoutTree
 * into the rectangles list) or reuses stored TreemapLayoutData. After that, Render,
 * RenderHighlight, Mark, Pick and PickNext walk the tree from the root through the navigation
 * helpers. The brushes and string formats are created in the constructor and released by Dispose.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Framework.Drawing;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.TreemapComponents {
	/// <summary>
	/// Holds the flattened node tree in parallel lists, plus the fonts, brushes and formats used to
	/// paint it. Disposing it releases only the brushes and string formats created in the
	/// constructor.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class TreemapLayout : IDisposable {

		/// <summary>
		/// Both overloads hand out chunked lists, so every per-node list in this class shares one
		/// storage type.
		/// </summary>
		private static IList<T> CreateList<T>() where T : struct {
			return new Elteno.Dxp.Data.Collections.CacheableChunkedList<T>();
		}

		private static IList<T> CreateList<T>(int capacity) where T : struct {
			return new Elteno.Dxp.Data.Collections.CacheableChunkedList<T>(capacity);
		}

		private readonly ColorInfo visualizationBackgroundColor;
		private readonly Treemap treemap;
		private readonly Plot2dViewContext viewContext;
		private readonly RenderContext renderContext;
		private readonly Plot2dPanel panel;

		private readonly bool showHierarchyHeaders;
		private readonly SfFont headerFont;
		private readonly int headerHeight;
		private const int borderSize = 1;
		private readonly bool showLeafNodeLabels;
		private readonly SfFont labelFont;

		private SfStringFormat headerStringFormat; // disposable
		private SfStringFormat labelStringFormat; // disposable

		private readonly Elteno.Dxp.Data.CxxDataHierarchy hierarchyAxisHierarchy;

		/// <summary>
		/// Half the width and height of a capital A in the label font. A leaf's inner bounds must
		/// reach both values before its label is queued.
		/// </summary>
		private SizeF minCellSizeForTextRendering;
		private SfSolidBrush textColorBrush; //disposable
		private SfSolidBrush secondaryTextColorBrush; //disposable
		private readonly ColorInfo textColor;
		private readonly ColorInfo secondaryTextColor;
		private ColorEffect markedOutlineEffect;

		/// <summary>
		/// Index of the deepest hierarchy level, or 0 when the axis has no hierarchy. BuildLayout
		/// runs its grouping loop lastHeaderLevel + 2 times, and header insets and gray shades are
		/// measured relative to it.
		/// </summary>
		private readonly int lastHeaderLevel;

		/// <summary>
		/// Length of the current zoom path. LayoutTree walks down this many levels before laying
		/// out, and IsNodeSkipped treats that many nodes just below the root as sharing their
		/// parent's bounds.
		/// </summary>
		private readonly int skippedZoomLevelsCount;

		/// <summary>
		/// Indexed by nodeIndex - leafNodeCount, with one extra sentinel entry at the end, so an
		/// internal node's children are the range from its entry up to the next one. For example,
		/// with 5 leaves and entries [0, 3, 5], node 5 owns children 0 to 2.
		/// </summary>
		private IList<int> firstChildIndexes;
		/// <summary>
		/// Hierarchy node index for every node. Its Count is NodeCount, and -1 is used for the lone
		/// node that BuildLayout creates when no rows remain.
		/// </summary>
		private IList<int> hierarchyIndexes;
		/// <summary>
		/// Data row index of each leaf only. GetNodeRowIndex returns -1 for any node past this
		/// list, which is how internal nodes are told apart from leaves in the picking code.
		/// </summary>
		private IList<int> rowIndexes;
		private IList<bool> markedNodes;
		private IList<bool> interactiveNodes;
		private IList<int> colors;
		/// <summary>
		/// Separates leaves (indexes below this value) from internal nodes. Every navigation helper
		/// depends on it.
		/// </summary>
		private int leafNodeCount;

		/// <summary>
		/// One rectangle per node in panel coordinates. It is filled by the algorithm in LayoutTree
		/// or taken from stored layout data.
		/// </summary>
		private readonly IList<RectangleF> rectangles;
		private IList<int> nodeOrder;  // Sorted indexes of all nodes, begins with leaf nodes in rows order
		/// <summary>
		/// Leaf sizes are normalized values. An internal node's size is the sum of its children's
		/// sizes.
		/// </summary>
		private IList<double> sizes; // leafs + internal nodes

		public TreemapLayout(Treemap treemap, Plot2dViewContext viewContext, RenderContext renderContext, Plot2dPanel panel)
			: this(treemap, viewContext, renderContext, panel, null) {
		}

		/// <summary>
		/// When layoutData is supplied, sizes and nodeOrder are never filled, so this path relies
		/// entirely on the stored rectangles and does not run LayoutTree.
		/// </summary>
		public TreemapLayout(Treemap treemap, Plot2dViewContext viewContext, RenderContext renderContext, Plot2dPanel panel, TreemapLayoutData layoutData) {
			this.treemap = treemap;
			this.viewContext = viewContext;
			this.renderContext = renderContext;
			this.panel = panel;

			if (layoutData != null) {
				this.firstChildIndexes = layoutData.FirstChildIndexes;
				this.rowIndexes = layoutData.RowIndexes;
				this.markedNodes = layoutData.MarkedNodes;
				this.hierarchyIndexes = layoutData.HierarchyIndexes;
				this.colors = layoutData.Colors;
				this.rectangles = layoutData.Rectangles;
				this.leafNodeCount = this.rowIndexes.Count;
				this.interactiveNodes = layoutData.InteractiveNodes;
			}

			// The hierarchy may be null. Every later use checks for that and falls back to one
			// flat level.
			hierarchyAxisHierarchy = DataColumn.GetImplementationHierarchy(treemap.HierarchyAxis.Column);
			this.lastHeaderLevel = this.hierarchyAxisHierarchy != null ? this.hierarchyAxisHierarchy.LevelCount - 1 : 0;
			this.skippedZoomLevelsCount = this.treemap.HierarchyAxis.ZoomPath.Length;

			this.showHierarchyHeaders = treemap.ShowHierarchyHeaders;
			this.headerFont = this.treemap.HierarchyHeaderFontInternal;

			this.showLeafNodeLabels = treemap.ShowLabels;
			this.labelFont = this.treemap.LabelFontInternal;

			visualizationBackgroundColor = this.viewContext.ContainerBox.GetBackgroundColorInHierarchy();
			textColor = this.viewContext.ContainerBox.Color;
			this.textColorBrush = new SfSolidBrush(textColor.ToColor());
			this.secondaryTextColor = this.viewContext.ContainerBox.SecondaryColor;
			this.secondaryTextColorBrush = new SfSolidBrush(this.secondaryTextColor.ToColor());

			// NoClip is cleared so header text is clipped to its bounds instead of spilling into
			// neighboring cells.
			this.headerStringFormat = EltenoStringFormat.CreateEltenoEllipsedText();
			this.headerStringFormat.FormatFlags &= ~SfStringFormatFlags.NoClip;
			this.headerStringFormat.Alignment = SfStringAlignment.Near;
			this.headerStringFormat.LineAlignment = SfStringAlignment.Near;

			this.labelStringFormat = new SfStringFormat();
			this.labelStringFormat.Alignment = SfStringAlignment.Near;
			this.labelStringFormat.FormatFlags = SfStringFormatFlags.NoWrap;
			this.labelStringFormat.LineAlignment = SfStringAlignment.Near;
			this.labelStringFormat.Trimming = SfStringTrimming.EllipsisWord;

			this.markedOutlineEffect = treemap.GetMarkedOutlineColorEffect(viewContext.ContainerBox);

			// Header height is the measured height of one line in the header font, or 0 when
			// headers are hidden. With 0, GetNodeInnerBounds and GetHeaderBounds reserve no header
			// band.
			using (renderContext.UseFont(this.headerFont)) {
				var textSize = renderContext.MeasureString("A", 0);
				this.headerHeight = showHierarchyHeaders ? (int)textSize.Height : 0;
			}

			using (renderContext.UseFont(this.labelFont)) {
				var textSize = renderContext.MeasureString("A", 0);
				this.minCellSizeForTextRendering = new SizeF(textSize.Width / 2, textSize.Height / 2);
			}

			// If any step of the build throws, the brushes and formats are disposed before
			// rethrowing, because the caller never gets an instance it could dispose.
			if (layoutData == null) {
				try {
					this.BuildLayout();

					// RootNodeIndex is NodeCount - 1. BuildLayout always leaves at least one node,
					// so this is normally true, even for the empty tree.
					if (this.RootNodeIndex >= 0) {
						this.BuildSortOrder();
						using (Timing.BeginBlock("TreemapLayout.LayoutTree")) {
							// Every node starts with an empty rectangle. Only the root gets the
							// panel's inner bounds, and the recursive layout then fills the
							// descendants.
							rectangles = CreateList<RectangleF>(this.NodeCount);
							for (int i = 0; i < this.NodeCount; i++) {
								rectangles.Add(Rectangle.Empty);
							}
							rectangles[this.RootNodeIndex] = this.panel.InnerBounds;
							this.LayoutTree(this.RootNodeIndex, new SquarifiedTreemapLayoutAlgorithm(), 0);
						}
					}
				} catch {
					this.DisposeGraphicsObjects();
					throw;
				}
			}
		}

		public void Dispose() {
			this.DisposeGraphicsObjects();
		}

		private void DisposeGraphicsObjects() {
			if (this.secondaryTextColorBrush != null) {
				this.secondaryTextColorBrush.Dispose();
				this.secondaryTextColorBrush = null;
			}
			if (this.textColorBrush != null) {
				this.textColorBrush.Dispose();
				this.textColorBrush = null;
			}
			if (this.headerStringFormat != null) {
				this.headerStringFormat.Dispose();
				this.headerStringFormat = null;
			}
			if (this.labelStringFormat != null) {
				this.labelStringFormat.Dispose();
				this.labelStringFormat = null;
			}
		}

		/// <summary>
		/// Exports the lists needed to rebuild an equivalent layout later. Sizes and node order are
		/// not included, so a layout rebuilt from this data can render, mark and pick but cannot be
		/// laid out again.
		/// </summary>
		public TreemapLayoutData GetLayoutData() {
			return new TreemapLayoutData(
				firstChildIndexes,
				rowIndexes,
				hierarchyIndexes,
				colors,
				rectangles,
				markedNodes,
				interactiveNodes
				);
		}

		public RenderContext RenderContext {
			get { return this.renderContext; }
		}

		public Plot2dViewContext ViewContext {
			get { return this.viewContext; }
		}

		public Plot2dPanel Panel {
			get { return panel; }
		}

		public int RootNodeIndex {
			get { return this.NodeCount - 1; }
		}

		public int NodeCount {
			get { return this.hierarchyIndexes.Count; }
		}

		public int LeafNodeCount {
			get {
				return this.rowIndexes.Count;
			}
		}

		/// <summary>
		/// A header or leaf label whose text is fetched later in one batch by
		/// RenderHeadersAndLabels.
		/// </summary>
		internal class RenderableLabel {
			public bool IsHeader { get; private set; }
			public int HierarchyNodeIndex { get; private set; }
			public RectangleF Bounds { get; private set; }
			public SfSolidBrush Brush { get; private set; }

			public RenderableLabel(bool isHeader, int hierarchyNodeIndex, RectangleF bounds, SfSolidBrush brush) {
				this.IsHeader = isHeader;
				this.HierarchyNodeIndex = hierarchyNodeIndex;
				this.Bounds = bounds;
				this.Brush = brush;
			}
		}

		/// <summary>
		/// With no leaves, the root is the lone empty node. Only a zoomed header and the "no
		/// values" text are drawn, inside the root's bounds.
		/// </summary>
		public void Render() {
			var renderableLabels = new Elteno.Dxp.Data.Collections.ChunkedList<RenderableLabel>();
			if (this.LeafNodeCount == 0) {
				//Show header for the current level, label of header is "No values"
				if (!this.treemap.HierarchyAxis.ZoomPath.IsEmpty && this.showHierarchyHeaders) {
					DrawHeader(this.RootNodeIndex, renderableLabels);
					this.RenderHeadersAndLabels(renderableLabels);
				}

				//Render no values message
				using (this.renderContext.UseFont(labelFont)) {
					this.renderContext.DrawString(Properties.Resources.TreemapNoValues, textColorBrush,
						this.GetNodeInnerBounds(this.RootNodeIndex), this.labelStringFormat);

				}
				return;
			}

			using (Timing.BeginBlock("TreemapLayout.Render")) {
				using (Timing.BeginBlock("TreemapLayout.RenderLeafs")) {
					this.RenderLeafs();
				}

				// Leaves are painted first, so headers and labels painted afterwards always appear
				// on top of the cells.
				if (showHierarchyHeaders || showLeafNodeLabels) {
					using (Timing.BeginBlock("TreemapLayout.RenderHeadersAndLabels")) {
						this.CalculateHeadersAndLabels(this.RootNodeIndex, renderableLabels);
						this.RenderHeadersAndLabels(renderableLabels);
					}
				}
			}
		}

		public void RenderHighlight(Plot2dViewContext viewContext, int row) {
			using (Timing.BeginBlock("TreemapLayout.RenderHighlight")) {
				// The path ends at the leaf holding this row. Null means the row is not in this
				// layout, so nothing is drawn.
				IList<int> rowPath = this.GetRowPath(this.RootNodeIndex, row);
				if (rowPath == null) {
					return;
				}

				int nodeIndex = rowPath[rowPath.Count - 1];
				RectangleF bounds = this.rectangles[nodeIndex];
				Box visualizationStyle = viewContext.ContainerBox;
				using (SfPen markerThickPen = new SfPen(visualizationStyle.SecondaryColor.ToColor(), 3))
				using (SfPen markerThinPen = new SfPen(visualizationStyle.Color.ToColor()))
				using (this.renderContext.UseAntiAlias(false)) {
					// Rounding to whole pixels with anti-aliasing off keeps the two-pen frame
					// crisp. The 3-pixel secondary-color pen is drawn first, then the thin
					// primary-color pen on top, 2 pixels outside the cell.
					var roundBounds = (RectangleF)Rectangle.Round(bounds);
					roundBounds.Inflate(2, 2);
					this.renderContext.DrawRectangle(markerThickPen, roundBounds);
					this.renderContext.DrawRectangle(markerThinPen, roundBounds);
				}
			}
		}

		public void Mark(Plot2dMarkInfo markInfo) {
			this.Mark(this.RootNodeIndex, markInfo);
		}

		/// <summary>
		/// A leaf hit yields a row marker with details. Otherwise, when headers are shown, a hit on
		/// a header yields a header button with an optional tooltip.
		/// </summary>
		public void Pick(Plot2dPickInfo pickInfo) {
			using (Timing.BeginBlock("TreemapLayout.Pick")) {
				int foundRow;
				bool interactive;
				using (Timing.BeginBlock("TreemapLayout.PickRow")) {
					foundRow = this.PickRow(this.RootNodeIndex, pickInfo, out interactive);
				}

				if (foundRow >= 0) {
					//Lets build a marker
					DataView2WithHierarchies dataView = this.treemap.PlotDataModel.View;

					string visibleTupleId = this.treemap.PlotDataModel.GetTupleId(foundRow);

					Marker marker;
					// A non-interactive leaf still produces a marker, but an empty one that
					// carries only the tuple id.
					if (interactive) {
						marker = new Marker(dataView, foundRow, this.panel.InnerBounds, visibleTupleId);
					} else {
						marker = Marker.CreateEmpty(dataView, this.panel.InnerBounds, visibleTupleId);
					}

					var cursorBuilder = new DataRowCursorBuilder(dataView);
					cursorBuilder.WhereRow(foundRow);
					DetailsCursor detailsCursor = new DetailsCursor(this.treemap.Details.GetDetailGenerators(cursorBuilder));
					detailsCursor.ViewContext = this.viewContext;
					detailsCursor.ForAll(cursorBuilder, marker.Details.Add);

					pickInfo.SetResult(marker);

				} else {
					if (this.showHierarchyHeaders) {
						if (this.LeafNodeCount == 0 && this.treemap.HierarchyAxis.ZoomPath.IsEmpty) {
							//No headers to pick, return
							return;
						}

						int nodeIndex;
						using (Timing.BeginBlock("TreemapLayout.PickNode")) {
							// PickNode returns the deepest node containing the point. Only an
							// internal node that shows a header, and whose header band contains
							// the point, counts as a header hit.
							nodeIndex = this.PickNode(this.RootNodeIndex, pickInfo);
						}

						if ((nodeIndex >= 0 && this.ShowHeader(nodeIndex)) && this.GetHeaderBounds(nodeIndex).Contains(pickInfo.Position)) {
							//We have a header hit;
							TreemapCompositeHeaderLabel compositeLabel = this.CreateHeaderLabel(nodeIndex);

							TreemapHeaderLabel part = compositeLabel.HitTest(this.renderContext, pickInfo.Position);
							if (part != null) {
								//Show a tooltip
								string tooltip = string.Empty;
								CategoryKey cat = ((TreemapZoomLevel)part.Tag).Path;
								// With a one-level path that fits unclipped, the tooltip stays
								// empty because the visible text already says everything.
								if (part.IsClipped || cat.Length > 1) {
									//Only show the complete path if text is clipped or has a length > 1
									tooltip = CategoryKey.SafeFormat(cat, this.hierarchyAxisHierarchy);
								}

								if (this.hierarchyAxisHierarchy != null) {
									TreemapHeaderButton headerButton = new TreemapHeaderButton(this.treemap, this, compositeLabel, part, this.CreateNode(nodeIndex), tooltip);
									pickInfo.SetResult(headerButton);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Starts from the first marked leaf in leaf order. It then finds the nearest interactive
		/// leaf lying wholly beyond it in the given direction, allowing 1 pixel of overlap, and
		/// returns that leaf's row as a one-element selection.
		/// </summary>
		internal IndexSet PickNext(Elteno.Dxp.Application.Visuals.Components.PickDirection pickDirection) {
			int selectedRow = -1;
			RectangleF rowRectangle = new RectangleF();
			int leafNodeCount = this.leafNodeCount;
			//Find a selected row
			for (int i = 0; i < leafNodeCount; i++) {
				if (this.markedNodes[i]) {
					selectedRow = i;
					rowRectangle = this.rectangles[i];
					break;
				}
			}

			if (selectedRow == -1) {
				return null;
			}

			//Find the closest rectangle
			double min = double.MaxValue;
			// If no candidate qualifies, minRow stays on the selected leaf, so the current row is
			// returned again.
			int minRow = selectedRow;

			PointF currentPoint = new PointF();
			// The reference point is the midpoint of the selected cell's edge facing the
			// direction. Each candidate is measured from the midpoint of its opposite edge, so
			// adjacent cells score near zero.
			switch (pickDirection) {
				case PickDirection.Up:
					currentPoint = new PointF(rowRectangle.Left + (rowRectangle.Width / 2), rowRectangle.Top);
					break;
				case PickDirection.Right:
					currentPoint = new PointF(rowRectangle.Right, rowRectangle.Top + (rowRectangle.Height / 2));
					break;
				case PickDirection.Down:
					currentPoint = new PointF(rowRectangle.Left + (rowRectangle.Width / 2), rowRectangle.Bottom);
					break;
				case PickDirection.Left:
					currentPoint = new PointF(rowRectangle.Left, rowRectangle.Top + (rowRectangle.Height / 2));
					break;
			}

			for (int row = 0; row < leafNodeCount; row++) {
				RectangleF potentialRectangle = this.rectangles[row];
				if (!this.interactiveNodes[row]) {
					// Not interactive, we will not pick it
					continue;
				}
				PointF potentialPoint = new PointF();
				switch (pickDirection) {
					case PickDirection.Up: {
							//Make sure the rectangle is above the selected one
							if (potentialRectangle.Bottom > rowRectangle.Top + 1) {
								continue;
							}

							potentialPoint = new PointF(potentialRectangle.Left + (potentialRectangle.Width / 2), potentialRectangle.Bottom);
						}

						break;
					case PickDirection.Right: {
							//Make sure the rectangle is to the right of the selected one
							if (potentialRectangle.Left < rowRectangle.Right - 1) {
								continue;
							}

							potentialPoint = new PointF(potentialRectangle.Left, potentialRectangle.Top + (potentialRectangle.Height / 2));
						}

						break;
					case PickDirection.Down: {
							//Make sure the rectangle is bellow  the selected one
							if (potentialRectangle.Top < rowRectangle.Bottom - 1) {
								continue;
							}

							potentialPoint = new PointF(potentialRectangle.Left + (potentialRectangle.Width / 2), potentialRectangle.Top);
						}

						break;
					case PickDirection.Left: {
							//Make sure the rectangle is to the left of the selected one
							if (potentialRectangle.Right > rowRectangle.Left + 1) {
								continue;
							}

							potentialPoint = new PointF(potentialRectangle.Right, potentialRectangle.Top + (potentialRectangle.Height / 2));
						}

						break;
				}

				double distance = GetDistance(currentPoint, potentialPoint);
				if (distance < min) {
					//We found a new closest rectangle
					min = distance;
					minRow = row;
				}
			}

			// minRow is a leaf node index and is converted here to the data row it holds.
			int foundNodeIndex = GetNodeRowIndex(minRow);
			if (foundNodeIndex < 0) {
				return null;
			}

			var selection = new IndexSet(this.treemap.PlotDataModel.View.GetRowCount(), false);
			selection.AddIndex(foundNodeIndex);
			return selection;
		}

		/// <summary>
		/// Plain Euclidean distance. For example, points (0, 0) and (3, 4) give 5.
		/// </summary>
		private static double GetDistance(PointF point1, PointF point2) {
			double x = Math.Abs(point1.X - point2.X);
			double y = Math.Abs(point1.Y - point2.Y);
			return Math.Sqrt(Math.Pow(x, 2) + Math.Pow(y, 2));
		}

		/// <summary>
		/// Creates one leaf per kept row, then adds parent nodes level by level up to a single
		/// root. Each parent gets a firstChildIndexes entry, and its size is the sum of its
		/// children's sizes.
		/// </summary>
		private void BuildLayout() {
			using (Timing.BeginBlock("Treemap.BuildLayout")) {
				ContinuousRowMapper mapper = this.treemap.SizeAxis.RowMapper as ContinuousRowMapper;

				// With an empty mapper, every size is divided by 1 instead of the range's upper
				// bound.
				if (mapper.IsEmpty) {
					//Pointless to have an empty mapper
					mapper = null;
				}

				var pv = this.treemap.PlotDataModel.View;
				var cursorBuilder = new DataRowCursorBuilder(pv);

				var rowIndexCursor = cursorBuilder.CreateRowIndex();
				var sizeCursor = this.treemap.SizeAxis.CreateSizeCursor(cursorBuilder);
				var colorCursor = this.treemap.ColorAxis.CreateColorCursor(this.panel.IsTrellising, this.panel.TrellisFeatureIndex, cursorBuilder);

				var markingCursor = cursorBuilder.Create<bool>(pv.GetColumn(PlotDataModel.MarkingColumnName));
				var interactiveCursor = VisualizationData.CreateInteractiveCursor(cursorBuilder, pv, false);

				var rowLeafIndexCursor = this.treemap.HierarchyAxis.CreateLeafIndexCursor(cursorBuilder);

				IndexSet panelRows = this.panel.GetRowsAsSelection(pv);
				IndexSet set = this.treemap.GetZoomedPanelRows(panelRows);

				bool foundNegativeSizeValues = false;

				using (Timing.BeginBlock("Treemap.BuildLayout.BuildLeafNodes")) {
					// We need to scale to 1
					double rowCount = mapper != null ? mapper.NumericRange.High : 1;

					int leafInitSize = set.Count;
					this.hierarchyIndexes = CreateList<int>(leafInitSize);
					this.rowIndexes = CreateList<int>(leafInitSize);
					this.markedNodes = CreateList<bool>(leafInitSize);
					this.interactiveNodes = CreateList<bool>(leafInitSize);

					this.sizes = CreateList<double>(leafInitSize);
					this.colors = CreateList<int>(leafInitSize);
					ColorEffect unmarkedEffect = this.treemap.GetUnmarkedColorEffect(viewContext.ContainerBox);
					ColorEffect markedEffect = this.treemap.MarkedColorEffect;
					cursorBuilder.Where(set);

					if (sizeCursor != null) {
						cursorBuilder.WhereAllValid(sizeCursor);
					}

					// Only rows in the zoomed panel set are visited, and only those with valid
					// sizes when a size cursor exists.
					foreach(CursorRow cursorRow in cursorBuilder.Build()) {
						double value = 1;
						if (sizeCursor != null) {
							value = sizeCursor.CurrentValue;
							// Negative sizes are dropped and reported once after the loop as a
							// warning.
							if (value < 0) {
								foundNegativeSizeValues = true;
								continue;
							}
						}
						// Zero and NaN sizes are also dropped, because such a cell would have no
						// area.
						if (!(value > 0)) continue;

						double normalizedValue = value / rowCount;

						this.sizes.Add(normalizedValue);
						this.rowIndexes.Add(rowIndexCursor.CurrentValue);

						int hierarchyNodeIndex = (rowLeafIndexCursor != null ? rowLeafIndexCursor.CurrentValue : 0);
						this.hierarchyIndexes.Add(hierarchyNodeIndex);

						Color c = colorCursor.CurrentValue.ToColor();

						// Colors are stored as ARGB with the marked or unmarked effect already
						// applied, so rendering does no further effect work for fills.
						this.colors.Add(markingCursor.CurrentValue ? markedEffect.ApplyEffect(c).ToArgb() : unmarkedEffect.ApplyEffect(c).ToArgb());

						markedNodes.Add(markingCursor.CurrentValue);
						interactiveNodes.Add(interactiveCursor == null || interactiveCursor.CurrentValue);
					}

					this.leafNodeCount = rowIndexes.Count;
				}

				if (foundNegativeSizeValues) {
					this.viewContext.PlotIssues.Report(Elteno.Dxp.Application.Properties.Resources.TreemapNegativeValuesTitle, Elteno.Dxp.Application.Properties.Resources.TreemapNegativeValuesMessage, SeverityRank.Warning);
				}

				this.firstChildIndexes = CreateList<int>();

				// The placeholder is a single node with two firstChildIndexes entries of 0. It
				// therefore counts as an internal root with zero children, and RootNodeIndex
				// becomes 0.
				if (rowIndexes.Count == 0) {
					//No rows where the to create any nodes, just add an empty leaf node
					this.firstChildIndexes.Add(0);
					hierarchyIndexes.Add(-1);
					sizes.Add(0);

					this.firstChildIndexes.Add(0);
					return;
				}

				using (Timing.BeginBlock("Treemap.BuildLayout.BuildHierarchy")) {
					double groupSize = 0;
					int groupStartIndex = 0;
					int groupLength = hierarchyIndexes.Count;
					// Starting at -2 guarantees the very first child opens a group, because a
					// GetParent result or the no-hierarchy value of -1 always differs from it.
					int currentParentHierarchyIndex = -2; // Must not be equal to -1
					int parentNodeIndex = -1;

					for (int level = this.lastHeaderLevel + 1; level >= 0; level--) {
						int groupEndIndex = groupStartIndex + groupLength;
						// Parents are created for runs of consecutive children with the same
						// parent, so siblings share a node only when they are adjacent in the
						// input. For example, leaves with parents A, A, B, B, B produce two new
						// nodes, A with first child 0 and B with first child 2.
						for (int childIndex = groupStartIndex; childIndex < groupEndIndex; childIndex++) {
							int parentHierarchyIndex = this.hierarchyAxisHierarchy != null ? this.hierarchyAxisHierarchy.GetParent(hierarchyIndexes[childIndex]) : -1;
							if (parentHierarchyIndex != currentParentHierarchyIndex) {
								// A parent's size is written when the next group opens. The last
								// group's total is carried in groupSize and written to the root
								// after the loop.
								if (parentNodeIndex >= 0) {
									this.sizes[parentNodeIndex] = groupSize;
									groupSize = 0;
								}
								currentParentHierarchyIndex = parentHierarchyIndex;

								// Create a new parent node
								parentNodeIndex = this.hierarchyIndexes.Count;
								firstChildIndexes.Add(childIndex);
								hierarchyIndexes.Add(currentParentHierarchyIndex);
								sizes.Add(0);
							}

							groupSize += this.sizes[childIndex];
						}

						groupStartIndex = groupEndIndex;
						// The parents created in this pass become the children for the next pass.
						groupLength = hierarchyIndexes.Count - groupStartIndex;
					}

					// The root is the last node appended. Its entry gives the sentinel that closes
					// the previous internal node's child range.
					int rootNode = this.sizes.Count - 1;
					firstChildIndexes.Add(rootNode);
					this.sizes[rootNode] = groupSize;
				}
			}
		}

		/// <summary>
		/// Starts from the identity order. When sizes come from a non-empty mapper, each node's
		/// child range is reordered by size so the layout algorithm receives bigger children first.
		/// </summary>
		private void BuildSortOrder() {
			using (Timing.BeginBlock("TreemapLayout.BuildSortOrder")) {
				int nodeCount = this.NodeCount;
				nodeOrder = CreateList<int>(this.NodeCount);
				for (int i = 0; i < nodeCount; i++) {
					nodeOrder.Add(i);
				}

				using (Timing.BeginBlock("TreemapLayout.BuildSortOrder.Sort")) {
					ContinuousRowMapper mapper = this.treemap.SizeAxis.RowMapper as ContinuousRowMapper;

					if (!mapper.IsEmpty) {
						var sizeComparer = new SizeComparer(this.sizes);
						BuildSortOrder(this.RootNodeIndex, sizeComparer);
					}
				}
			}
		}

		/// <summary>
		/// Sorts only the slice of nodeOrder that holds this node's children, then recurses into
		/// each of them. Leaves have a count of 0, which ends the recursion.
		/// </summary>
		private void BuildSortOrder(int rootNodeIndex, IComparer<int> comparer) {
			int first = this.GetFirstChild(rootNodeIndex);
			int count = this.GetNodeChildrenCount(rootNodeIndex);
			Sorter.Sort(this.nodeOrder, first, count, comparer, SorterPolicy.Speed);

			for (int i = first; i < first + count; i++) {
				BuildSortOrder(i, comparer);
			}
		}

		/// <summary>
		/// Orders indexes by descending size and breaks ties by ascending index, so equal sizes
		/// always sort the same way.
		/// </summary>
		private class SizeComparer : IComparer<int> {
			private readonly IList<double> sizes;

			public SizeComparer(IList<double> sizes) {
				this.sizes = sizes;
			}

			public int Compare(int first, int second) {
				double firstSize = this.sizes[first];
				double secondSize = this.sizes[second];
				if (firstSize < secondSize) {
					//Return bigger first
					return 1;
				} else if (firstSize > secondSize) {
					//Return bigger first
					return -1;
				} else if (first > second) {
					//A bit more stable
					return 1;
				} else if (first < second) {
					//A bit more stable
					return -1;
				}

				return 0;
			}
		}

		/// <summary>
		/// Internal nodes get a row index of -1 in the returned node.
		/// </summary>
		private TreemapNode CreateNode(int nodeIndex) {
			return new TreemapNode(nodeIndex, this.hierarchyIndexes[nodeIndex], (nodeIndex < this.leafNodeCount ? this.rowIndexes[nodeIndex] : -1));
		}

		/// <summary>
		/// At the top call, the first child is followed once per zoom level, and each such child
		/// takes its parent's inner bounds. The remaining children are then laid out inside each
		/// node's inner bounds, which leaves room for the border and header.
		/// </summary>
		private void LayoutTree(int rootNodeIndex, ITreemapLayoutAlgorithm algorithm, int level) {
			if (level == 0) {
				// Apply present zoom level hierarchy
				int firstChildNodeIndex;
				while (level < skippedZoomLevelsCount && HasChildren(rootNodeIndex)) {
					firstChildNodeIndex = GetFirstChild(rootNodeIndex);
					this.rectangles[firstChildNodeIndex] = this.GetNodeInnerBounds(rootNodeIndex);
					rootNodeIndex = firstChildNodeIndex;
					level++;
				}
			}
			if (this.HasChildren(rootNodeIndex)) {
				algorithm.Layout(this.GetNodeInnerBounds(rootNodeIndex), this.sizes, this.rectangles, this.nodeOrder,
					this.GetFirstChild(rootNodeIndex), this.GetNodeChildrenCount(rootNodeIndex), level, sizes[rootNodeIndex]);

				foreach (int childIndex in GetNodeChildren(rootNodeIndex)) {
					this.LayoutTree(childIndex, algorithm, level + 1);
				}
			}
		}

		/// <summary>
		/// Falls back to filling the whole cell when it is too small to hold a 1-pixel inset
		/// outline.
		/// </summary>
		private void RenderInteriorOutline(ColorInfo color, RectangleF nodeBounds) {
			RectangleF outlineBounds;

			if (TryGetOutlineRect(nodeBounds, out outlineBounds)) {
				this.renderContext.DrawRectangle(color, outlineBounds);
			} else {
				this.renderContext.FillRectangle(color, nodeBounds);
			}
		}

		private static bool TryGetOutlineRect(RectangleF nodeBounds, out RectangleF outlineBounds) {
			outlineBounds = RectangleF.Empty;

			// Inset by 1 pixel on each side. A 2-pixel-wide cell gives width 0 and so no outline.
			var width = nodeBounds.Width - 2;
			var height = nodeBounds.Height - 2;

			if (width <= 0 || height <= 0) {
				//If the node bounds + borderSize adjustment results in a non positive rectangle
				//we cant draw the outline
				return false;
			}

			outlineBounds = new RectangleF(nodeBounds.Left + 1, nodeBounds.Top + 1, width, height);

			return true;
		}

		/// <summary>
		/// Each visible leaf is filled, optionally given an inner outline, and then framed in the
		/// background color so that neighboring cells stay separated.
		/// </summary>
		private void RenderLeafs() {
			int leafNodeCount = this.leafNodeCount;

			// Lets not draw rectangles smaller than 0.1 device pixel both wide and high
			float minSize = 0.1f;
			// Divides by the scale factor so the threshold stays one tenth of a device pixel. A
			// scale factor of 0 is skipped to avoid dividing by zero.
			if (!FloatingPoint.AlmostEqual(this.renderContext.ScaleFactor, 0)) {
				minSize /= this.renderContext.ScaleFactor;
			}

			for (int nodeIndex = 0; nodeIndex < leafNodeCount; nodeIndex++) {
				ColorInfo color = this.GetNodeColor(nodeIndex);
				RectangleF bounds = this.rectangles[nodeIndex];
				if ((bounds.Width >= minSize) || (bounds.Height >= minSize)) {
					this.renderContext.FillRectangle(color, bounds);

					// Marked cells get the marked-outline effect color. Otherwise, near-white
					// cells get a 10% darker outline so they stay visible against a light
					// background.
					if (this.markedOutlineEffect != null && this.markedNodes[nodeIndex]) {
						this.RenderInteriorOutline(this.markedOutlineEffect.ApplyEffect(color), bounds);
					} else if (color.Brightness > 0.95) {
						this.RenderInteriorOutline(ColorInfo.InterpolateColorOnlyAndTakeAlphaFromFirstColor(color,ColorInfo.Black, 0.1), bounds);
					}
					this.renderContext.DrawRectangle(this.visualizationBackgroundColor, bounds);
				}
			}
		}

		/// <summary>
		/// Depth-first search from nodeIndex. It returns the node path from that node down to the
		/// leaf holding the row, with the top node first, or null if the row is not found.
		/// </summary>
		private IList<int> GetRowPath(int nodeIndex, int row) {
			if (this.GetNodeRowIndex(nodeIndex) == row) {
				return new List<int> { nodeIndex };
			}

			if (this.HasChildren(nodeIndex)) {
				foreach (int child in this.GetNodeChildren(nodeIndex)) {
					IList<int> list = this.GetRowPath(child, row);
					if (list != null) {
						list.Insert(0, nodeIndex);
						return list;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Descends only into nodes that overlap the marking area. The polygon test runs only for
		/// non-rectangle marking, and only interactive leaves are marked.
		/// </summary>
		private void Mark(int nodeIndex, Plot2dMarkInfo markInfo) {
			RectangleF nodeBounds = this.rectangles[nodeIndex];
			if (nodeBounds.IntersectsWith(markInfo.BoundingBox) &&
				(markInfo.IsRectangleMarking || PolygonCalculations.Intersects(nodeBounds, markInfo.Bounds))) {
				// Simple overlap check
				int rowIndex = this.GetNodeRowIndex(nodeIndex);
				if (rowIndex >= 0) {
					// Leaf node
					if (this.interactiveNodes[nodeIndex]) {
						markInfo.MarkIndex(rowIndex);
					}
				} else {
					// Internal node
					foreach (int childIndex in this.GetNodeChildren(nodeIndex)) {
						this.Mark(childIndex, markInfo);
					}
				}
			}
		}

		/// <summary>
		/// Follows the child whose rectangle contains the point until a leaf is reached. A miss
		/// returns -1 and non-interactive.
		/// </summary>
		private int PickRow(int nodeIndex, Plot2dPickInfo pickInfo, out bool interactive) {
			if (this.rectangles[nodeIndex].Contains(pickInfo.Position)) {
				int rowIndex = this.GetNodeRowIndex(nodeIndex);
				if (rowIndex >= 0) {
					// Leaf node
					interactive = this.interactiveNodes[nodeIndex];
					return rowIndex;
				}
				// Internal node
				foreach (int childIndex in this.GetNodeChildren(nodeIndex)) {
					int row = this.PickRow(childIndex, pickInfo, out interactive);
					if (row >= 0) {
						return row;
					}
				}
			}

			interactive = false;
			return -1;
		}

		/// <summary>
		/// Finds the hierarchy node which matches the point picked <seealso cref="Plot2dPickInfo.Position"/>
		/// </summary>
		private int PickNode(int nodeIndex, Plot2dPickInfo pickInfo) {
			// A leaf has no children and returns itself. An internal node returns itself only when
			// none of its children contains the point.
			if (this.rectangles[nodeIndex].Contains(pickInfo.Position)) {
				// Internal node
				foreach (int childIndex in this.GetNodeChildren(nodeIndex)) {
					int hierarchyNodeIndex = this.PickNode(childIndex, pickInfo);
					if (hierarchyNodeIndex != -1) {
						return hierarchyNodeIndex;
					}
				}

				return nodeIndex;
			}

			return -1;
		}

		/// <summary>
		/// Internal nodes with headers queue a header label. Leaves with labels enabled queue a
		/// label when their inner bounds reach the minimum text size, and every internal node is
		/// descended whether or not it shows a header.
		/// </summary>
		private void CalculateHeadersAndLabels(int nodeIndex, IList<RenderableLabel> renderableLabels) {
			if (this.ShowHeader(nodeIndex)) {
				this.DrawHeader(nodeIndex, renderableLabels);
			} else if (nodeIndex < this.leafNodeCount && this.showLeafNodeLabels) {
				// Calculatie the leaf label
				RectangleF leafBounds = this.GetNodeInnerBounds(nodeIndex);
				if (leafBounds.Width >= this.minCellSizeForTextRendering.Width && leafBounds.Height >= this.minCellSizeForTextRendering.Height) {
					// Chooses whichever of the two text colors reads better against the cell fill,
					// so text stays legible on both dark and light colors.
					SfSolidBrush brush = ColorInfo.GetBestReadabilityColor(this.GetNodeColor(nodeIndex), this.textColor, this.secondaryTextColor) == this.textColor
						? this.textColorBrush
						: this.secondaryTextColorBrush;
					var label = new RenderableLabel(false, this.hierarchyIndexes[nodeIndex], leafBounds, brush);
					renderableLabels.Add(label);
				}
			}

			if (nodeIndex >= this.leafNodeCount) {
				foreach (int childIndex in this.GetNodeChildren(nodeIndex)) {
					this.CalculateHeadersAndLabels(childIndex, renderableLabels);
				}
			}
		}

		/// <summary>
		/// Leaves never get a header. Skipped nodes never do either, which includes the root when
		/// not zoomed.
		/// </summary>
		private bool ShowHeader(int nodeIndex) {
			bool isLeafNode = this.IsLeafNode(nodeIndex);

			return showHierarchyHeaders && !isLeafNode && !this.IsNodeSkipped(nodeIndex);
		}

		/// <summary>
		/// All label texts are fetched in one batch, in the same order as the queued labels.
		/// </summary>
		private void RenderHeadersAndLabels(IList<RenderableLabel> renderableLabels) {
			var nodeIndexes = new Elteno.Dxp.Data.Collections.ChunkedList<int>(renderableLabels.Count);
			foreach (RenderableLabel label in renderableLabels) {
				nodeIndexes.Add(label.HierarchyNodeIndex);
			}

			var labelTexts = hierarchyAxisHierarchy == null ? null : this.hierarchyAxisHierarchy.GetFormattedNodeValues(nodeIndexes);


			// labelIndex advances for every label in both passes, so each text stays aligned with
			// its label even when the other kind is filtered out.
			void RenderLabels(bool headers) {
				using (this.renderContext.UseFont(headers ? this.headerFont : this.labelFont)) {
					// One fonth height / three should be enough for drawing
					float drawingCutoff = this.renderContext.FontHeight / 3;
					int labelIndex = 0;
					foreach (RenderableLabel label in renderableLabels) {
						string labelText = (labelTexts == null) ? string.Empty : labelTexts[labelIndex];
						labelIndex++;
						if ((headers == label.IsHeader)
							&& (label.Bounds.Width >= drawingCutoff)
							&& (label.Bounds.Height >= drawingCutoff)) {
							this.renderContext.DrawString(labelText, label.Brush, label.Bounds, label.IsHeader ? this.headerStringFormat : this.labelStringFormat);
						}
					}
				}
			}

			//We render all headers before any labels for improved visibility of inner, row-level hierarchy node labels 
			RenderLabels(true);
			RenderLabels(false);
		}

		private ColorInfo DrawHeaderBackground(int nodeIndex) {
			return this.DrawHeaderBackground(this.renderContext, nodeIndex);
		}

		/// <summary>
		/// Fills the header band with its level gray and frames it in the visualization background
		/// color. It then draws a darker frame 1 pixel inside, and returns the fill so the caller
		/// can choose a text color.
		/// </summary>
		public ColorInfo DrawHeaderBackground(RenderContext ctx, int nodeIndex) {
			RectangleF headerBounds = this.GetHeaderBounds(nodeIndex);
			ColorInfo bgColor = this.GetHeaderColor(nodeIndex);

			ctx.FillRectangle(bgColor, headerBounds);
			ctx.DrawRectangle(this.visualizationBackgroundColor, headerBounds);

			ColorInfo borderColor = CalculateHeaderBorderColor(bgColor);
			headerBounds.Inflate(-1, -1);
			ctx.DrawRectangle(borderColor, headerBounds);

			return bgColor;
		}

		/// <summary>
		/// The background is painted right away, but plain header text is only queued. A composite
		/// header is rendered at once and queues nothing.
		/// </summary>
		private void DrawHeader(int nodeIndex, IList<RenderableLabel> renderableLabels) {
			//Draw the header background
			ColorInfo bgColor = this.DrawHeaderBackground(nodeIndex);

			//Calculate bounds to draw the header text
			RectangleF bounds = this.GetHeaderBounds(nodeIndex);

			if (bounds.Width <= 0 || bounds.Height <= 0) {
				return;
			}

			if (this.HasCompositeHeader(nodeIndex)) {
				TreemapCompositeHeaderLabel compositeHeader = this.CreateHeaderLabel(nodeIndex);
				compositeHeader.Render(renderContext);
				return;
			}

			SfSolidBrush brush = ColorInfo.GetBestReadabilityColor(bgColor, this.textColor, this.secondaryTextColor) == this.textColor
				? this.textColorBrush
				: this.secondaryTextColorBrush;
			var label = new RenderableLabel(true, this.hierarchyIndexes[nodeIndex], bounds, brush);
			renderableLabels.Add(label);
		}

		/// <summary>
		/// The shade gets lighter for deeper levels and is clamped to 0–255. For example, with
		/// lastHeaderLevel 2, a node at level 1 gets 238 - 32 = 206, and a level 3 node gets 270,
		/// clamped to 255.
		/// </summary>
		private ColorInfo GetHeaderColor(int nodeIndex) {
			int level = this.GetNodeLevel(nodeIndex);
			int backgroundLevel = this.lastHeaderLevel - level;
			if (this.skippedZoomLevelsCount > 0 && this.IsRootNode(nodeIndex)) {
				backgroundLevel -= this.skippedZoomLevelsCount;
			}
			return ColorInfo.Gray(Math.Min(Math.Max(0, 238 - backgroundLevel * 32), 255));
		}

		/// <summary>
		/// The root uses the full zoom path. For any other node HasCompositeHeader is false, so
		/// only the last zoom level's text is kept.
		/// </summary>
		private TreemapCompositeHeaderLabel CreateHeaderLabel(int nodeIndex) {
			IList<TreemapZoomLevel> zoomLevels;
			if (nodeIndex == this.RootNodeIndex) {
				zoomLevels = this.treemap.GetZoomLevels(this.treemap.HierarchyAxis.ZoomPath);
			} else {
				zoomLevels = this.treemap.GetZoomLevels(this.CreateNode(nodeIndex));

				if (!this.HasCompositeHeader(nodeIndex)) {
					//Only render the lowest text
					TreemapZoomLevel lastZoomLevel = zoomLevels[zoomLevels.Count - 1];
					zoomLevels.Clear();
					zoomLevels.Add(lastZoomLevel);
				}
			}

			ColorInfo bgColor = this.GetHeaderColor(nodeIndex);

			ColorInfo textColor = ColorInfo.GetBestReadabilityColor(bgColor, this.textColor, this.secondaryTextColor);

			var header = new TreemapCompositeHeaderLabel(zoomLevels, headerFont, textColor) {
				Bounds = this.GetHeaderBounds(nodeIndex)
			};
			return header;
		}

		/// <summary>
		/// Headers are gray, so the green channel stands in for the shade. For example, a fill of
		/// 206 gives a border of 182, and the result never goes below 0.
		/// </summary>
		internal static ColorInfo CalculateHeaderBorderColor(ColorInfo backgroundColor) {
			return ColorInfo.Gray(Math.Max(0, backgroundColor.G - 24)); //take darken background by 24
		}

		#region Tree Node Navigation

		/// <summary>
		/// Uses the sentinel layout of firstChildIndexes, where the next entry minus this one gives
		/// the count. Leaves always return 0.
		/// </summary>
		internal int GetNodeChildrenCount(int nodeIndex) {
			if (nodeIndex < this.leafNodeCount) {
				return 0; //Is leaf node
			}
			int internalNodeIndex = nodeIndex - this.leafNodeCount;
			return this.firstChildIndexes[internalNodeIndex + 1] - this.firstChildIndexes[internalNodeIndex];
		}

		internal IEnumerable<int> GetNodeChildren(int nodeIndex) {
			int leafNodeCount = this.leafNodeCount;
			if (nodeIndex >= this.leafNodeCount) {
				int firstChildIndex = this.firstChildIndexes[nodeIndex - leafNodeCount];
				for (int childIndex = firstChildIndex, to = this.firstChildIndexes[nodeIndex - leafNodeCount + 1]; childIndex < to; childIndex++) {
					yield return childIndex;
				}
			}
		}

		internal int GetFirstChild(int nodeIndex) {
			int leafNodeCount = this.leafNodeCount;
			if (nodeIndex < this.leafNodeCount) {
				return -1;
			} else {
				return this.firstChildIndexes[nodeIndex - leafNodeCount];
			}
		}

		internal bool IsLeafNode(int nodeIndex) {
			return nodeIndex < this.leafNodeCount;
		}

		/// <summary>
		/// Without zoom, only the root is skipped. With k zoom levels, the root shows a composite
		/// header, and the k nodes just below it in index order share bounds with their parents.
		/// For example, with root 20 and k = 2, nodes 18 and 19 are skipped.
		/// </summary>
		internal bool IsNodeSkipped(int nodeIndex) {
			if (this.skippedZoomLevelsCount == 0) {
				return nodeIndex == RootNodeIndex;
			}
			if (nodeIndex == this.RootNodeIndex) {
				return false;
			}
			return nodeIndex >= (this.RootNodeIndex - this.skippedZoomLevelsCount);
		}

		internal bool HasCompositeHeader(int nodeIndex) {
			return this.skippedZoomLevelsCount > 0 && nodeIndex == this.RootNodeIndex;
		}

		internal bool HasChildren(int nodeIndex) {
			return this.GetNodeChildrenCount(nodeIndex) > 0;
		}

		internal ColorInfo GetNodeColor(int nodeIndex) {
			return new ColorInfo(this.colors[nodeIndex]);
		}

		private int GetNodeRowIndex(int nodeIndex) {
			if (nodeIndex < this.rowIndexes.Count) {
				return this.rowIndexes[nodeIndex];
			}
			return -1;
		}

		internal bool IsRootNode(int nodeIndex) {
			return nodeIndex == this.RootNodeIndex;
		}

		#endregion

		#region Rectangle Calculations

		/// <summary>
		/// Leaves shrink by 1 pixel on each side. Skipped nodes keep their full rectangle. Other
		/// internal nodes lose a 1-pixel border and the header band, and each dimension collapses
		/// to zero at the middle when it would go negative.
		/// </summary>
		internal RectangleF GetNodeInnerBounds(int nodeIndex) {
			if (this.IsLeafNode(nodeIndex)) {
				// Leaf node
				// Node bounds shrink by one for more easily identified leaf nodes 
				var rect = this.rectangles[nodeIndex];
				rect.Inflate(-1, -1);
				return rect;
			}
			if (this.IsNodeSkipped(nodeIndex)) {
				// This node shares bounds with its parent
				return this.rectangles[nodeIndex];
			}

			// Internal node
			RectangleF nodeBounds = this.rectangles[nodeIndex];
			float width = nodeBounds.Width - 2;
			float left = nodeBounds.Left + 1;
			if (width < 0) {
				left = (nodeBounds.Left + nodeBounds.Right) / 2;
				width = 0;
			}
			float height = nodeBounds.Height - this.headerHeight - 2;
			float top = nodeBounds.Y + this.headerHeight + 1;
			// For example, a node 10 high with a 14-pixel header gives -6, so the empty area is
			// placed 1 pixel above the bottom. If the node is under 1 pixel high, it is placed at
			// the vertical middle instead.
			if (height < 0) {
				top = nodeBounds.Bottom - 1;
				if (top < nodeBounds.Y) {
					top = (nodeBounds.Bottom + nodeBounds.Top) / 2;
				}
				height = 0;
			}
			return new RectangleF(left, top, width, height);
		}

		internal RectangleF GetNodeBounds(int nodeIndex) {
			return this.rectangles[nodeIndex];
		}

		/// <summary>
		/// Hierarchy levels are shifted up by one, and the value is 0 when there is no hierarchy.
		/// </summary>
		internal int GetNodeLevel(int nodeIndex) {
			return (this.hierarchyAxisHierarchy != null ? this.hierarchyAxisHierarchy.GetLevel(this.hierarchyIndexes[nodeIndex]) + 1 : 0);
		}

		/// <summary>
		/// The header is inset horizontally by one pixel per level below lastHeaderLevel plus one,
		/// and the zoomed root's inset is reduced by the zoom depth. For example, with
		/// lastHeaderLevel 2, a level-1 node loses 2 pixels on each side.
		/// </summary>
		internal RectangleF GetHeaderBounds(int nodeIndex) {
			float level = this.lastHeaderLevel - this.GetNodeLevel(nodeIndex) + 1;
			if (this.skippedZoomLevelsCount > 0 && this.IsRootNode(nodeIndex)) {
				level -= this.skippedZoomLevelsCount;
			}
			RectangleF nodeBounds = this.rectangles[nodeIndex];
			float headerLeft = nodeBounds.X + level;
			float headerWidth = nodeBounds.Width - 2 * level;
			if (headerWidth < 0) {
				headerLeft = (nodeBounds.Left + nodeBounds.Right) / 2;
				headerWidth = 0;
			}

			float headerTop = nodeBounds.Y;
			float headerHeight = this.headerHeight + 1;
			float nodeHeight = nodeBounds.Height;
			// A node shorter than the header plus 2 pixels gets a header of its height minus 2.
			// Under 2 pixels, the header collapses to zero height at the middle.
			if (nodeHeight < 2 + this.headerHeight) {
				if (nodeHeight < 2) {
					headerTop = (nodeBounds.Top + nodeBounds.Bottom) / 2;
					headerHeight = 0;
				} else {
					headerHeight = nodeHeight - 2;
				}
			}
			return new RectangleF(headerLeft, headerTop, headerWidth, headerHeight);
		}

		#endregion
	}
}
