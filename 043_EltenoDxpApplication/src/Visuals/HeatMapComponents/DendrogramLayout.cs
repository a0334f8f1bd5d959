/*
 * Lays out and draws a heat-map dendrogram, then answers hit tests against what was drawn. The
 * constructor builds a children-before-parents node order and runs layout passes over mutable
 * nodes. The passes set U positions, total heights, V positions, deepest-child depths, base rows
 * and levels. It then freezes the nodes as read-only and keeps per-level positions and valid
 * levels for the prune line. DrawDendrogram works out marked nodes and a V zoom factor, draws
 * stems, connectors, fills and prune marks, and returns a DendrogramLayoutState. Pick and Mark
 * later read that state's bounds to build Markers. GetDeviceXY is the one mapping from node-local
 * UV to device XY, so drawing, picking and highlighting all share the same geometry.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Diagnostics;
using Elteno.Dxp.Data;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Data.Hierarchies;

namespace Elteno.Dxp.Application.Visuals.HeatMapComponents
{
	/// <summary>
	/// All per-node layout values are computed once in the constructor and only read afterwards by
	/// the draw, pick and mark calls.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class DendrogramLayout
	{
		/// <summary>
		/// Pairs a node index with its U start so prune-level nodes can be sorted from the low-U
		/// side to the high-U side before they get alternating colors.
		/// </summary>
		private class SortedUStartingPoint : IComparable
		{
			private readonly int index;

			internal int Index
			{
				get { return this.index; }
			}


			private readonly double u;

			private double U
			{
				get { return u; }
			}

			public SortedUStartingPoint(int index, double u)
			{
				this.index = index;
				this.u = u;
			}

			/// <summary>
			/// Orders by U ascending; equal U values compare as 0, and List.Sort is not stable, so
			/// nodes with the same U start may come out in either order.
			/// </summary>
			public int CompareTo(object obj)
			{
				SortedUStartingPoint other = obj as SortedUStartingPoint;

				if (u < other.U)
				{
					return -1;
				}
				else if (u > other.U)
				{
					return 1;
				}

				return 0;
			}
		}

		/// <summary>
		/// With lambda this close to zero, (x^lambda - 1) / lambda is very nearly the natural
		/// logarithm of x, so the log scale is in effect logarithmic.
		/// </summary>
		private const double BoxCoxLambda = 0.000001;

		/// <summary>
		/// Smallest-height fraction used as the lower clamp of the log scale; set by
		/// CalculateFakedMin and passed to every GetDeviceXY call.
		/// </summary>
		private readonly double fakedMinVForLog;
		/// <summary>
		/// Indexed by hierarchy node index, the same index used in the layout order and in the
		/// bounds arrays of DendrogramLayoutState.
		/// </summary>
		private readonly ImmutableList<ReadOnlyDendrogramNode> nodes;
		private readonly int dendrogramLeafCount;
		private readonly ImmutableList<int> roots;
		/// <summary>
		/// Each node appears after all of its children, so a forward walk is bottom-up and a
		/// reverse walk is top-down.
		/// </summary>
		private readonly ImmutableList<int> layoutOrder;
		/// <summary>
		/// One normalized position per hierarchy level, filled in CalculatePruneLevelInfo and
		/// handed to PruneLine.
		/// </summary>
		private readonly ImmutableList<double> levelPositions;
		/// <summary>
		/// Levels that hold at least one valid node, limiting where the prune line can be set.
		/// </summary>
		private readonly RowSelection validLevels;
		/// <summary>
		/// Presentation heights of the first and last hierarchy levels.
		/// </summary>
		private readonly Range pruneDisplayRange;
		private readonly bool allowMarking;

		internal DendrogramLayout(DendrogramDataHierarchy hierarchy, DendrogramUMapper dendrogramUMapper, bool allowMarking)
		{
			using (Timing.BeginBlock("DendrogramLayout.ctor"))
			{
				this.allowMarking = allowMarking;

				this.dendrogramLeafCount = dendrogramUMapper.LeafCount;

				List<int> rootsTemp = new List<int>();

				foreach (int r in hierarchy.Roots)
				{
					rootsTemp.Add(r);
				}

				this.roots = new ImmutableList<int>(rootsTemp);

				int nodeCount = hierarchy.NodeCount;

				List<DendrogramNode> nodesDuringConstruct = new List<DendrogramNode>(nodeCount);

				// One mutable node per hierarchy index, so every layout pass can address a node
				// directly by its index.
				for (int i = 0; i < nodeCount; i++)
				{
					nodesDuringConstruct.Add(new DendrogramNode(i));
				}

				// The order must exist before DoLayout, because every layout pass iterates it.
				this.layoutOrder = new ImmutableList<int>(CalculateLayoutOrder(hierarchy));

				// Both temporaries are filled inside DoLayout and only then frozen into the
				// immutable fields.
				List<double> tempLevelPositions = new List<double>(hierarchy.LevelCount);
				IndexSet tempValidLevels = new IndexSet(hierarchy.LevelCount, false);

				this.pruneDisplayRange = DoLayout(nodesDuringConstruct, dendrogramUMapper, hierarchy, tempLevelPositions, tempValidLevels);

				this.levelPositions = new ImmutableList<double>(tempLevelPositions);
				this.validLevels = new RowSelection(tempValidLevels);

				// Nodes are wrapped as read-only only after all layout passes have written into
				// them.
				List<ReadOnlyDendrogramNode> nodesWithAccessors = new List<ReadOnlyDendrogramNode>(nodesDuringConstruct.Count);
				foreach (DendrogramNode node in nodesDuringConstruct)
				{
					nodesWithAccessors.Add(new ReadOnlyDendrogramNode(node));
				}
				
				this.nodes = new ImmutableList<ReadOnlyDendrogramNode>(nodesWithAccessors);
				// Depends only on the hierarchy heights, and is read only by the drawing code.
				this.fakedMinVForLog = CalculateFakedMin(hierarchy);
			}
		}

		internal static void GetDeviceXY(RectangleF deviceBounds, DeviceMapper deviceMapper, 
			RectangleUV nodeBounds, double u, double v, double fakedMinVForLog, bool flip, bool horizontal, bool logScale, int dendrogramLeafCount, double zoomFactorVDirection, 
			out double x, out double y)
		{
			//Performs a linear transformation from UV coordinates space to XY coordinates space.
			//Swaps the axes when not horizontal and transforms with the Box-Cox function if logScale.

			//The U coordinates are converted to leaf positions from -0.5 to (leaf count - 0.5) and mapped through the device mapper,
			//whose device range may be reversed.
			//Because we zoom in the V direction, v is scaled by the zoom factor.
			v = 1.0 - (1.0 - v) * zoomFactorVDirection;

			// The zoom line above keeps v = 1 fixed and stretches the distance from it: with a
			// factor of 2, v = 0.75 becomes 0.5 and v = 0.5 becomes 0.0.
			double uStart = nodeBounds.UStart;
			double uEnd = nodeBounds.UEnd;
			double vStart = nodeBounds.VStart;
			double vEnd = nodeBounds.VEnd;

			// Node U bounds are fractions of the full leaf width, and this turns them into leaf
			// positions: with 10 leaves, UStart 0.2 gives 1.5, the edge between leaf 1 and leaf 2.
			uStart = uStart * dendrogramLeafCount - 0.5;
			uEnd = uEnd * dendrogramLeafCount - 0.5;

			double tempLow = deviceMapper.MapToRawDevice(uStart);
			double tempHigh = deviceMapper.MapToRawDevice(uEnd);

			double deviceMapperLow = deviceMapper.DeviceRange.Low;
			double deviceMapperHigh = deviceMapper.DeviceRange.High;

			// Sorting the device range ends keeps the width below positive, so the fractions are
			// measured from the smaller device coordinate even when the mapper runs in reverse.
			if (deviceMapperLow > deviceMapperHigh)
			{
				double swap = deviceMapperHigh;
				deviceMapperHigh = deviceMapperLow;
				deviceMapperLow = swap;
			}

			double deviceMapperWidth = deviceMapperHigh - deviceMapperLow;

			// Re-expresses the mapped edges as fractions of the device range: with a range of
			// 100..300, a mapped edge at 150 becomes 0.25.
			uStart = (tempLow - deviceMapperLow) / deviceMapperWidth;
			uEnd = (tempHigh - deviceMapperLow) / deviceMapperWidth;

			// Flip mirrors the V edges, so VStart 0.2 becomes 0.8.
			if (flip)
			{
				vStart = 1.0 - vStart;
				vEnd = 1.0 - vEnd;
			}

			// When horizontal, U runs along X and V along Y; otherwise the axes swap. The bounds
			// passed in have already been cut to the device range on the U axis, so these
			// fractions line up with the mapper.
			Range xRange = new Range(deviceBounds.Left + deviceBounds.Width * (horizontal ? uStart : vStart),
				deviceBounds.Left + deviceBounds.Width * (horizontal ? uEnd : vEnd));
			Range yRange = new Range(deviceBounds.Top + deviceBounds.Height * (horizontal ? vStart : uStart),
				deviceBounds.Top + deviceBounds.Height * (horizontal ? vEnd : uEnd));

			// u and v are fractions inside the node's device rectangle: u = 0.5 lands halfway
			// across xRange when horizontal.
			if (flip)
			{
				x = xRange.Low + xRange.Width * (horizontal ? u : v);
				y = yRange.Low + yRange.Width * (horizontal ? v : u);
			}
			else
			{
				x = xRange.Low + xRange.Width * (horizontal ? u : v);
				y = yRange.Low + yRange.Width * (horizontal ? v : u);
			}
			// Only the V-axis coordinate is reshaped, and it is reshaped over the whole device
			// bounds, not just the node rectangle.
			if (logScale)
			{
				if (horizontal)
				{
					y = PerformBoxCoxTransform(y, deviceBounds.Y, deviceBounds.Y + deviceBounds.Height, flip, BoxCoxLambda, fakedMinVForLog);
				}
				else
				{
					x = PerformBoxCoxTransform(x, deviceBounds.X, deviceBounds.X + deviceBounds.Width, flip, BoxCoxLambda, fakedMinVForLog);
				}
			}
		}

		internal static double PerformBoxCoxTransform(double x, double minX, double maxX, bool flip, double lambda, double fakedMinVForLog)
		{
			double xMinMaxDifference = maxX - minX;
			// Expresses x as a percentage 0..100 of the span between minX and maxX.
			double xSpan = xMinMaxDifference == 0.0 ? minX : 100.0 * (x - minX) / xMinMaxDifference;

			// Map the faked minimum value to a "small value" to avoid illegal operations such as Log(0.0)
			double v = fakedMinVForLog * 100;
			// Without flip the percentage is counted from the max end, so depth runs the other way
			// on the screen.
			xSpan = flip ? xSpan : 100.0 - xSpan;

			// Anything closer to the end than the faked minimum percentage snaps to that end,
			// which keeps the power function away from zero. For example, a faked minimum of 0.01
			// gives v = 1, so an xSpan of 0.5 returns maxX when not flipped.
			if (xSpan < v)
			{
				return flip ? minX : maxX;
			}

			// Apply Box-Cox transform; y = (y^lambda - 1)/lambda
			double lg = (Math.Pow(xSpan, lambda) - 1.0) / lambda;
			double fakedMinTransformed = (Math.Pow(v, lambda) - 1.0) / lambda;

			// Transform y to a [0..1] scale
			double maxTransformed = (Math.Pow(100.0, lambda) - 1.0) / lambda;
			// Worked example with lambda near zero and v = 1: the faked minimum transforms to
			// about 0, the maximum to about ln 100 = 4.605, and an xSpan of 10 to about 2.303.
			// That gives lgv of about 0.5, half way across the span.
			double vti = maxTransformed - fakedMinTransformed;
			double lgv = (lg - fakedMinTransformed) / vti;
			lgv = flip ? lgv : 1.0 - lgv;

			// Project transformed value to the current min/max boundaries
			return lgv * xMinMaxDifference + minX;
		}

		internal static IList<int> CalculateLayoutOrder(DendrogramDataHierarchy hierarchy)
		{
			// Repeated passes over the still-free nodes; a leaf is placed at once, and an inner
			// node is placed only once none of its children are still free.
			IList<int> order = new Elteno.Dxp.Data.Collections.ChunkedList<int>(hierarchy.NodeCount);

			IndexSet freeNodes = new IndexSet(hierarchy.NodeCount, true);

			while (!freeNodes.IsEmpty)
			{
				// The clone is iterated because freeNodes is changed inside the loop. Because the
				// real set is changed as the pass goes, a child placed earlier in a pass can
				// release its parent later in the same pass. For example, root 0 with leaves 1 and
				// 2 skips 0 in the first pass, places 1 and 2, then places 0 in the second pass,
				// giving 1, 2, 0.
				foreach (int node in freeNodes.Clone())
				{
					if (hierarchy.IsLeaf(node))
					{
						order.Add(node);
						freeNodes[node] = false;
					}
					else
					{
						IndexSet children = hierarchy.GetChildren(node);

						// An empty intersection means every child has already been placed.
						IndexSet intersection = children.And(freeNodes);

						if (intersection.IsEmpty)
						{
							order.Add(node);
							freeNodes[node] = false;
						}
					}
				}
			}

			return order;
		}

		internal static PruneLine PickPruneLine(PointF point, PruneLine pruneLine)
		{
			if (pruneLine == null)
			{
				return null;
			}

			// The point is truncated to whole pixels before the test against the prune line
			// bounds.
			int x = (int)point.X;
			int y = (int)point.Y;

			if (pruneLine.Bounds.Contains(new Point(x, y)))
			{
				return pruneLine;
			}
			else
			{
				return null;
			}
		}

		internal static double GetNodeLength(DendrogramDataHierarchy hierarchy, int nodeIndex)
		{
			//Returns the node length.
			//If the node has no parent, the node length is zero otherwise Length = this.Parent.Height - this.Height;

			int parent = hierarchy.GetParent(nodeIndex);
			// -1 marks a root, whose length is defined as zero.
			if (parent == -1)
			{
				return 0;
			}
			double parentHeight = hierarchy.GetNodeHeight(parent);
			double height = hierarchy.GetNodeHeight(nodeIndex);

			// Example: a parent at height 5 and a node at height 2 give a length of 3.
			return (parentHeight - height);
		}

		internal Marker Pick(PointF point, Visualization visualization, DendrogramDataHierarchy dendrogramHierarchy, DendrogramLayoutState dendrogramLayoutState, bool correlation)
		{
			if (roots == null || visualization == null || dendrogramLayoutState == null)
			{
				return null;
			}

			// These bounds come from the last DrawDendrogram result, so a pick matches what is on
			// the screen.
			RectangleF[] nodesPickBounds = dendrogramLayoutState.NodePickBounds;
			if (nodesPickBounds == null)
			{
				return null;
			}

			using (Timing.BeginBlock("DendrogramLayout.Pick"))
			{
				// The first root whose pick bounds hold the point wins; from there the loop steps
				// down into children until none contains the point.
				foreach (int root in roots)
				{
					ReadOnlyDendrogramNode currentNode = nodes[root];//This here is the dendrogram root node.
					if (nodesPickBounds[root].Contains(point))//If dendrogram root node bounds contains point
					{
						while (true)
						{
							//When no child contains the point, the current node itself is returned.
							ReadOnlyDendrogramNode currentChild = GetContainingChildNode(currentNode, point, nodesPickBounds);
							if (currentChild.NodeIndex == currentNode.NodeIndex)
							{
								// The marker carries the root's pick rectangle, not the rectangle
								// of the node that was found.
								return CreateMarker(visualization, currentNode.NodeIndex, visualization.Data.DataTableReference, dendrogramHierarchy, nodesPickBounds[root], dendrogramLayoutState.Tooltips, correlation);
							}
							else
							{
								currentNode = currentChild;
							}
						}
					}
				}
			}
			return null;
		}

		internal Marker Mark(RectangleF box, Visualization visualization, DendrogramLayoutState dendrogramLayoutState)
		{
			if (!this.allowMarking || this.roots == null || visualization == null || dendrogramLayoutState == null)
			{
				return null;
			}

			// Both arrays come from the last draw and are indexed by node index; a node that was
			// never drawn keeps an empty rectangle.
			RectangleF[] mainNodeLineBounds = dendrogramLayoutState.MainNodeLineBounds;
			RectangleF[] nodeToParentLineBounds = dendrogramLayoutState.NodeToParentLineBounds;

			if (mainNodeLineBounds == null || nodeToParentLineBounds == null)
			{
				return null;
			}

			using (Timing.BeginBlock("DendrogramLayout.Mark"))
			{
				//Collect the rows of all nodes whose lines intersect the box.
				IndexSet markedRows = null;
				// Takes the union of the base rows of every valid node whose stem or connector
				// line touches the box.
				for (int i = 0; i < nodes.Count; i++)
				{
					ReadOnlyDendrogramNode node = nodes[i];
					if (node.IsValid)
					{
						if (mainNodeLineBounds[i].IntersectsWith(box) || nodeToParentLineBounds[i].IntersectsWith(box))
						{
							if (node.BaseRows != null)
							{
								if (markedRows == null)
								{
									// Cloning first keeps the Or below from changing the node's
									// own row set.
									markedRows = node.BaseRows.Clone();
								}
								else
								{
									markedRows.Or(node.BaseRows);
								}
							}
						}
					}
				}

				// Null when no touched node had any rows.
				if (markedRows == null)
				{
					return null;
				}
				else
				{
					return CreateMarker(markedRows, visualization.Data.DataTableReference, box);
				}
			}
		}

		internal DendrogramLayoutState DrawDendrogram(RenderContext ctx, DeviceMapper deviceMapper, RectangleF bounds,
			bool flip, bool horizontal, bool logScale,
			bool showPruneLine, IndexSet markedRows,
			ColorInfo markedColor, ColorInfo pruneLineColor,
			ColorInfo pruneColorA, ColorInfo pruneColorB, int level, Box box = null)
		{
			using (Timing.BeginBlock("DendrogramLayout.DrawDendrogram"))
			{
				// Marked nodes are needed before drawing, because they decide colors, line
				// thickness and fills.
				IndexSet markedNodes;
				if (allowMarking)
				{
					using (Timing.BeginBlock("DendrogramLayout.DrawDendrogram.CalculateNodeMarkedness"))
					{
						markedNodes = CalculateNodeMarkedness(markedRows);
					}
				}
				else
				{
					// With marking off, no node counts as marked, so everything is drawn in the
					// default or prune colors.
					markedNodes = new IndexSet(nodes.Count, false);
				}

				// The U-axis extent is replaced by the device range, so the layout matches the
				// mapper's scroll and zoom.
				bounds = LimitBoundsByDeviceMapper(bounds, horizontal, deviceMapper.DeviceRange);

				RectangleF clip = bounds;
				// The clip is 3 pixels wider than the bounds, so thickened lines and end points at
				// the edges are not cut off.
				clip.Inflate(3, 3);

				// Uses the limited bounds, so the zoom reflects only the nodes that are actually
				// visible.
				double zoomFactorVDirection = CalculatezoomFactorVDirection(deviceMapper, bounds, flip, horizontal, logScale);

				using (ctx.UseAntiAlias(false))
				{
					RectangleF[] nodesPickBounds;
					RectangleF[] mainNodeLineBounds;
					RectangleF[] nodeToParentLineBounds;
					using (Timing.BeginBlock("DendrogramLayout.DrawDendrogram.DrawNodes"))
					{
						using (ctx.UseClip(clip))
						{
							DrawNodes(ctx, deviceMapper, bounds, flip, horizontal, logScale, level, zoomFactorVDirection, markedNodes, markedColor, pruneColorA, pruneColorB, out nodesPickBounds, out mainNodeLineBounds, out nodeToParentLineBounds);
						}
					}
					// Stays null when the prune line is hidden, and PickPruneLine then returns
					// null too.
					PruneLine pruneLine = null;
					if (showPruneLine)
					{
						using (Timing.BeginBlock("DendrogramLayout.DrawDendrogram.DrawPruneLine"))
						{
							DrawPruneCircles(ctx, deviceMapper, bounds, zoomFactorVDirection, flip, horizontal, logScale, level, pruneLineColor);
							pruneLine = DrawPruneLine(ctx, deviceMapper, bounds, zoomFactorVDirection, flip, horizontal, logScale, level, pruneLineColor, box);
						}
					}
					// The state carries the bounds arrays and the zoom that Pick, Mark and
					// DrawNodeHighlight reuse.
					return new DendrogramLayoutState(nodesPickBounds, mainNodeLineBounds, nodeToParentLineBounds, pruneLine, zoomFactorVDirection);
				}
			}
		}

		internal void DrawNodeHighlight(RenderContext ctx, DeviceMapper deviceMapper, RectangleF bounds, double zoomFactorVDirection, bool flip, bool horizontal, bool logScale, IndexSet filteredRows, IndexSet highlightedRows)
		{
			// -1 when no node's filtered rows exactly equal the highlighted rows.
			int highlightNode = GetHighlightNode(highlightedRows, filteredRows);

			if (highlightNode < 0 || !nodes[highlightNode].IsValid)
			{
				return;
			}

			// Uses the same bound limiting and clip as DrawDendrogram, so the highlight lines up
			// with the drawn nodes.
			bounds = LimitBoundsByDeviceMapper(bounds, horizontal, deviceMapper.DeviceRange);
			RectangleF clip = bounds;
			clip.Inflate(3, 3);

			ReadOnlyDendrogramNode node = nodes[highlightNode];

			using (ctx.UseAntiAlias(false))
			{
				using (ctx.UseClip(clip))
				{
					double rightX, rightY, leftX, leftY;
					//Draw above node highlight rectangle.
					GetDeviceXY(bounds, deviceMapper, node.UVBounds, node.ULeftmostValidChild, node.V / 2.0, fakedMinVForLog, flip, horizontal, logScale, dendrogramLeafCount, zoomFactorVDirection, out leftX, out leftY);
					// The same two corners as the node's pick bounds: the leftmost valid child at
					// half the stem depth, and the rightmost valid child at the deepest child.
					GetDeviceXY(bounds, deviceMapper, node.UVBounds, node.URightmostValidChild, node.VDeepestChild, fakedMinVForLog, flip, horizontal, logScale, dendrogramLeafCount, zoomFactorVDirection, out rightX, out rightY);

					double width = rightX - leftX;
					double height = rightY - leftY;

					//Check if the Height or Width is negative, this is if the dendrogram has reversed height.
					//This is what flip is. Then we need to calculate the polygon accordingly.
					if (width < 0)
					{
						width = -width;
						leftX = rightX;
					}
					if (height < 0)
					{
						height = -height;
						leftY = rightY;
					}

					//Create the wider rectangle.
					RectangleF limitedBounds = new RectangleF((float)leftX, (float)leftY, (float)width, (float)height);
					// The rectangle is widened by 2 pixels, then clipped to a clip shrunk by 1, so
					// the outline stays inside the drawn area.
					limitedBounds.Inflate(2, 2);
					clip.Inflate(-1, -1);
					limitedBounds.Intersect(clip);
					// The semi-transparent fill sits one pixel inside the darker outline.
					RectangleF fillrect = limitedBounds; fillrect.Inflate(-1, -1);
					ctx.DrawRectangle(new ColorInfo(255, 255, 255, 0.5019608f), fillrect);
					ctx.DrawRectangle(new ColorInfo(0, 0, 0, 0.627451f), limitedBounds);
				}
			}

			if (node.ValidChildren != null)
			{
				//Draw below node highlight ellipse.
				double thisX, thisY;
				GetDeviceXY(bounds, deviceMapper, node.UVBounds, node.U, node.V, fakedMinVForLog, flip, horizontal, logScale, dendrogramLeafCount, zoomFactorVDirection, out thisX, out thisY);
				// A zero-size rectangle at the join point, inflated by 3, gives a 6 by 6 box
				// centered on that point for the ellipse.
				RectangleF clickBounds = new RectangleF((float)thisX - 0.5f, (float)thisY, 0, 0);
				clickBounds.Inflate(3, 3);
				ctx.DrawEllipse(ColorInfo.Black, clickBounds);
			}
		}

		private static RectangleF LimitBoundsByDeviceMapper(RectangleF bounds, bool horizontal, RangeF deviceRange)
		{
			if (horizontal)
			{
				// Example: a device range from 300 to 100 gives X = 100 and Width = 200, whichever
				// way the mapper runs.
				bounds.X = Math.Min(deviceRange.Low, deviceRange.High);
				bounds.Width = Math.Max(deviceRange.Low, deviceRange.High) - bounds.X;
			}
			else
			{
				bounds.Y = Math.Min(deviceRange.Low, deviceRange.High);
				bounds.Height = Math.Max(deviceRange.Low, deviceRange.High) - bounds.Y;
			}

			return bounds;
		}

		private static Range CalculatePruneLevelInfo(DendrogramDataHierarchy hierarchy, IList<DendrogramNode> nodesDuringConstruct, double maxHeight,
			IList<double> tempLevelPositions, IndexSet tempValidLevels)
		{
			// Level positions are measured down from the height of level 0.
			double maxPresentationHeight = hierarchy.LevelHeight(0);

			// Flags every level that holds a valid node; the scan starts at node index 1.
			for (int i = 1; i < nodesDuringConstruct.Count; i++)
			{
				DendrogramNode node = nodesDuringConstruct[i];

				if (node.IsValid)
				{
					tempValidLevels[node.Level] = true;
				}
			}

			for (int i = 0; i < hierarchy.LevelCount; i++)
			{
				// A zero maximum height puts every level at position 0, which avoids dividing by
				// zero.
				if (maxHeight == 0.0)
				{
					tempLevelPositions.Add(0.0);
				}
				else
				{
					double presentationHeight = hierarchy.LevelHeight(i);
					// Example: a level-0 height of 10, a level height of 4 and a maximum total
					// height of 10 give a position of 0.6.
					double position = (maxPresentationHeight - presentationHeight) / maxHeight;
					tempLevelPositions.Add(position);
				}
			}

			// Needs at least one level, since it reads the first and the last.
			return new Range(hierarchy.LevelPresentationHeight(0), hierarchy.LevelPresentationHeight(hierarchy.LevelCount - 1));
		}

		private static double CalculateFakedMin(DendrogramDataHierarchy hierarchy)
		{
			//Used for the Log function, instead of Log(0) we use a faked Min value.
			double min = double.PositiveInfinity;
			// Every node height is scanned to find the smallest nonzero height and the full height
			// span.
			double max = double.NegativeInfinity;
			double mixNonZero = double.PositiveInfinity;
			for (int i = 0; i < hierarchy.NodeCount; i++)
			{
				double height = hierarchy.GetNodeHeight(i);
				if (height != 0)
				{
					mixNonZero = Math.Min(mixNonZero, height);
				}
				max = Math.Max(max, height);
				min = Math.Min(min, height);
			}

			// When every height is zero, there is no nonzero height to scale by and 0 is returned.
			if (mixNonZero == double.PositiveInfinity)
			{
				return 0;
			}
			else
			{
				//Spot the smallest height that is not zero and the Log smallest value is a third of that.
				return (mixNonZero / (max - min)) / 3;
			}
		}

		/// <summary>
		/// First pass: records the parent and the U box. A node whose mapped range is not valid
		/// stays invalid, and every later pass skips it.
		/// </summary>
		private static void CreateLayoutU1(IList<DendrogramNode> nodes, DendrogramUMapper dendrogramUMapper, DendrogramDataHierarchy dendrogramHierarchy, int node)
		{
			nodes[node].ParentIndex = dendrogramHierarchy.GetParent(node);
			Range uRange = dendrogramUMapper.MapNodeToURange(node);

			//UStart = uRange.Low and UWidth = uRange.Width, V spans the whole range from 0 to 1.
			if (uRange.IsValidRange)
			{
				nodes[node].UVBounds = new RectangleUV(uRange.Low, 0, uRange.Width, 1);
				nodes[node].IsValid = true;
			}
		}

		/// <summary>
		/// Runs bottom-up, so every child's U values and TotalHeight are already set. It returns
		/// the node's total height so DoLayout can track the maximum.
		/// </summary>
		private static double CreateLayoutU2(IList<DendrogramNode> nodes, DendrogramUMapper dendrogramUMapper, DendrogramDataHierarchy dendrogramHierarchy, int node)
		{
			DendrogramNode tempNode = nodes[node];
			if (!tempNode.IsValid)
			{
				return 0.0;
			}

			IndexSet children = dendrogramHierarchy.GetChildren(node);

			IndexSet validChildren = new IndexSet(children.Capacity, false);

			foreach (int value in children)
			{
				validChildren[value] = nodes[value].IsValid;
			}

			// Null when there are no valid children; later code treats null as a node with no
			// valid children.
			tempNode.ValidChildren = validChildren.IsEmpty ? null : validChildren;

			double maxTotalHeight = 0.0;

			if (validChildren.Count > 0)
			{
				foreach (int value in validChildren)
				{
					maxTotalHeight = Math.Max(maxTotalHeight, nodes[value].TotalHeight);
				}

				int first = validChildren.First;
				int last = validChildren.Last;

				Range firstChild = dendrogramUMapper.MapNodeToURange(first);
				Range lastChild = dendrogramUMapper.MapNodeToURange(last);

				// The swap makes first the child nearer the low end of U, whatever the index order
				// is.
				if (firstChild.Midpoint > lastChild.Midpoint)
				{
					//Swap
					int swap = first;
					first = last;
					last = swap;
				}

				//ULeftmostValidChild is a normalized position - [0,1] - within the U box of each child.
				double tempULeftmostValidChild = nodes[first].UVBounds.UStart + nodes[first].UVBounds.UWidth * nodes[first].ULeftmostValidChild;
				// Converts a child-local fraction to an absolute U and then to this node's local
				// fraction. Example: a child box at 0.2 with width 0.1 and local 0.5 gives 0.25;
				// in a parent box at 0.2 with width 0.4 that becomes 0.125.
				tempNode.ULeftmostValidChild = (tempULeftmostValidChild - tempNode.UVBounds.UStart) / tempNode.UVBounds.UWidth;

				double tempURightmostValidChild = nodes[last].UVBounds.UStart + nodes[last].UVBounds.UWidth * nodes[last].URightmostValidChild;
				tempNode.URightmostValidChild = (tempURightmostValidChild - tempNode.UVBounds.UStart) / tempNode.UVBounds.UWidth;

				double tempUFirstvalidchild = nodes[first].UVBounds.UStart + nodes[first].UVBounds.UWidth * nodes[first].U;
				tempNode.UFirstvalidchild = (tempUFirstvalidchild - tempNode.UVBounds.UStart) / tempNode.UVBounds.UWidth;

				double tempULastvalidchild = nodes[last].UVBounds.UStart + nodes[last].UVBounds.UWidth * nodes[last].U;
				tempNode.ULastvalidchild = (tempULastvalidchild - tempNode.UVBounds.UStart) / tempNode.UVBounds.UWidth;

				// The node's stem sits halfway between the stems of its first and last valid
				// child.
				double uCenter = (tempUFirstvalidchild + tempULastvalidchild) / 2.0f;
				tempNode.U = (uCenter - tempNode.UVBounds.UStart) / tempNode.UVBounds.UWidth;
			}
			else
			{
				// A node with no valid children centers its stem in its own U box.
				tempNode.ULeftmostValidChild = 0.5;
				tempNode.URightmostValidChild = 0.5;
				tempNode.U = 0.5;
			}

			double nodeLength = GetNodeLength(dendrogramHierarchy, node);
			// Own length plus the tallest valid child's total height. Example: a leaf of length 3
			// has 3, and a parent of length 2 over children with 3 and 1 has 5.
			double totalHeight = nodeLength + maxTotalHeight;

			nodes[node].TotalHeight = totalHeight;

			return totalHeight;
		}

		/// <summary>
		/// Runs top-down, so the parent's V and V box are already set. V is the share of the node's
		/// V box taken by its own stem.
		/// </summary>
		private static void CreateLayoutV1(IList<DendrogramNode> nodes, double maxDepth, DendrogramDataHierarchy hierarchy, int node)
		{
			DendrogramNode tempNode = nodes[node];
			if (!tempNode.IsValid)
			{
				return;
			}

			double nodeLength = GetNodeLength(hierarchy, node);
			// A negative length, from heights that go the wrong way, is treated as zero.
			nodeLength = nodeLength < 0 ? 0.0 : nodeLength;

			//To get the V axis in the range 0..1, use the "MaxDepth" from its parent 
			//(if the node is not top node) and subtract the parent NodeLength.

			int parent = tempNode.ParentIndex;
			// Depth left below the parent's join is the parent's available depth minus the
			// parent's length. Example: the root has length 0, so its child gets the full 10; a
			// child of length 2 then leaves 8 for its own children.
			if (parent >= 0)
			{
				//We decrease the maxDepth by the parent's length since that part is not below the parent.
				maxDepth = nodes[parent].TotalHeightForWholeDendrogram;
				maxDepth -= GetNodeLength(hierarchy, parent);
			}
			// Example: length 2 of depth 10 gives V = 0.2, and length 4 of depth 8 gives V = 0.5.
			// A depth of zero puts V at the box's end.
			tempNode.V = maxDepth == 0.0 ? 1.0 : nodeLength / maxDepth;
			tempNode.TotalHeightForWholeDendrogram = maxDepth;

			if (parent >= 0)
			{
				RectangleUV uvBounds = tempNode.UVBounds;

				// A child's V box starts where the parent's stem ends: with a parent box 0..1 and
				// parent V = 0.2, the child box starts at 0.2 with width 0.8. Because of this, the
				// child's v = 0 matches the parent's join point.
				uvBounds.VStart = nodes[parent].UVBounds.VStart + nodes[parent].UVBounds.VWidth * nodes[parent].V;
				uvBounds.VWidth = nodes[parent].UVBounds.VWidth * (1.0 - nodes[parent].V);
				tempNode.UVBounds = uvBounds;
			}
		}

		private static void CreateLayoutV2(IList<DendrogramNode> nodes, int node)
		{
			DendrogramNode tempNode = nodes[node];
			if (!tempNode.IsValid)
			{
				return;
			}

			// Needs the depth set by CreateLayoutV1, so it must run after that pass.
			double maxDepth = tempNode.TotalHeightForWholeDendrogram;

			if (maxDepth == 0.0)
			{
				tempNode.VDeepestChild = 1.0;
			}
			else
			{
				// Example: a node with total height 6 in an available depth of 10 reaches v = 0.6.
				// For a leaf, this equals its V.
				tempNode.VDeepestChild = tempNode.TotalHeight / maxDepth;
			}
		}

		private static Marker CreateMarker(IndexSet baseRows, DataTable dataTable, RectangleF markingBox)
		{
			return new Marker(dataTable, baseRows, markingBox);
		}

		private static ColorInfo FadeOneColorToAnother(ColorInfo a, ColorInfo b, double pa)
		{
			// Linear blend in which pa is the weight of a. Example: pa 0.6, a.R 200 and b.R 255
			// give 0.4 * 255 + 0.6 * 200 = 222. The alpha of the inputs is not carried over.
			return new ColorInfo(
				(int)((1.0f - pa) * b.R + pa * a.R),
				(int)((1.0f - pa) * b.G + pa * a.G),
				(int)((1.0f - pa) * b.B + pa * a.B));
		}

		/// <summary>
		/// Runs bottom-up, so children's BaseRows exist before their parent takes the union of
		/// them.
		/// </summary>
		private static void AddLayoutAttributes(IList<DendrogramNode> nodes, int nodeIndex, DendrogramDataHierarchy dendrogramHierarchy)
		{
			DendrogramNode node = nodes[nodeIndex];
			if (!node.IsValid)
			{
				return;
			}

			IndexSet validChildren = node.ValidChildren;

			//Nodes without valid children get their own rows, other nodes get the union of the rows of their valid children.
			if (validChildren == null || validChildren.IsEmpty)
			{
				IndexSet rows = dendrogramHierarchy.GetRowsForNode(nodeIndex);
				// An empty row set is stored as null, so callers test only for null.
				node.BaseRows = (rows == null || rows.IsEmpty) ? null : rows;
			}
			else
			{
				IndexSet baseRows = null;
				foreach (int child in validChildren)
				{
					IndexSet rowsForNode = nodes[child].BaseRows;
					if (rowsForNode != null)
					{
						if (baseRows == null)
						{
							// Cloning keeps the child's own set unchanged when Or adds the other
							// children.
							baseRows = rowsForNode.Clone();
						}
						else
						{
							baseRows.Or(rowsForNode);
						}
					}
				}
				node.BaseRows = baseRows;
			}

			node.Level = dendrogramHierarchy.LevelIndex(nodeIndex);
		}

		private double CalculatezoomFactorVDirection(DeviceMapper deviceMapper, RectangleF bounds, bool flip, bool horizontal, bool logScale)
		{
			//For pruning we need to be able to zoom in and doing that we need to limit the V axis factor.

			double verticalMinimumBottomLimit = 1.0;
			RectangleF bounds2 = bounds;
			bounds2.Inflate(1, 1);

			foreach (ReadOnlyDendrogramNode node in nodes)
			{
				if (node.IsValid)
				{
					//We find the lowest VStart.
					if (node.UVBounds.VStart <= verticalMinimumBottomLimit)
					{
						double pointAX;
						double pointAY;
						GetDeviceXY(bounds, deviceMapper, node.UVBounds, node.ULeftmostValidChild, 0.0f, fakedMinVForLog, flip, horizontal, logScale, dendrogramLeafCount, 1, out pointAX, out pointAY);
						double pointBX;
						double pointBY;
						GetDeviceXY(bounds, deviceMapper, node.UVBounds, node.URightmostValidChild, 0.0f, fakedMinVForLog, flip, horizontal, logScale, dendrogramLeafCount, 1, out pointBX, out pointBY);

						//If the node is outside the bounds then it should not count.
						if (bounds2.Contains(new PointF((float)pointAX, (float)pointAY))
							&& bounds2.Contains(new PointF((float)pointBX, (float)pointBY)))
						{
							verticalMinimumBottomLimit = Math.Min(verticalMinimumBottomLimit, node.UVBounds.VStart);
						}
					}
				}
			}

			// Example: a smallest VStart of 0.5 gives about 2, and 0 gives about 1. The tiny extra
			// over 1 keeps the divisor nonzero; if no node qualifies, the limit stays 1 and the
			// factor is 1 / 0.0000001.
			return 1 / (1.0000001 - verticalMinimumBottomLimit);
		}

		private Marker CreateMarker(Visualization visualization, int nodeIndex, DataTable dataTable, DendrogramDataHierarchy dendrogramHierarchy, RectangleF pickBounds, IList<TextPlotDetail>[] tooltips, bool correlation)
		{
			IndexSet pickedRows = null;
			// BaseRows ignore filtering, so the picked rows are cut down to the rows of the active
			// filtering.
			if (allowMarking && nodes[nodeIndex].BaseRows != null) 
			{
				//BaseRows does not care about filtering so we need to intersect with the filtered rows.
				Selection rows = DataSelection.GetRows(dataTable, visualization.Data.ActiveFiltering);
				pickedRows = nodes[nodeIndex].BaseRows.Clone();

				if (rows != null && pickedRows != null)
				{
					pickedRows.And(rows.GetIndexSet(dataTable));
				}
			}

			// Tooltips are cached per node in the state array; the text is built only on the first
			// pick of a node and reused afterwards.
			IList<TextPlotDetail> details = tooltips[nodeIndex];
			if (details == null || details.Count == 0)
			{
				ReadOnlyDendrogramNode node = nodes[nodeIndex];
				details = new List<TextPlotDetail>();
				IndexSet validChildren = node.ValidChildren;

				//Subtract the current nodelength.
				double height = nodes[nodeIndex].TotalHeightForWholeDendrogram - GetNodeLength(dendrogramHierarchy, nodeIndex);
				if (correlation)
				{
					height = 1 - height;
				}

				//Show the height with three significant figures.
				NumberFormatter formatter = (NumberFormatter)DataType.Real.CreateLocalizedFormatter();
				formatter.FormatString = "G3";
				// G3 keeps three significant digits, so 0.123456 shows as 0.123.
				string tooltipHeight = formatter.Format(height);

				string rowText = string.Empty;

				//Add the row count if we might mark on the node rows.
				if (allowMarking && pickedRows != null)
				{
					// Stays empty when marking is off, so no rows line is added.
					rowText += string.Empty + pickedRows.Count.ToString();
				}

				string path = dendrogramHierarchy.GetNodePathDO_NOT_USE(nodeIndex);
				if (validChildren == null || validChildren.IsEmpty)//Leaf                                                           
				{
					details.Add(new TextPlotDetail(Resources.DendrogramTooltipLeafID, path, 100));
					if (!string.IsNullOrEmpty(rowText))
					{
						details.Add(new TextPlotDetail(Resources.DendrogramTooltipRows, rowText, 100));
					}
				}
				else //Stem
				{
					// Only valid leaves are counted, so the number reflects leaves that are laid
					// out.
					int filteredLeafNodeCount = GetFilteredLeafNodeCount(dendrogramHierarchy, nodeIndex);
					//Leaf nodes part of this node.
					if (filteredLeafNodeCount > 0)
					{
						string leafNodeText = string.Empty + filteredLeafNodeCount.ToString();
						details.Add(new TextPlotDetail(Resources.DendrogramTooltipLeafNodes, leafNodeText, 100));
					}

					if (!string.IsNullOrEmpty(rowText))
					{
						details.Add(new TextPlotDetail(Resources.DendrogramTooltipRows, rowText, 100));
					}

					//Similarity is shown for correlation, distance otherwise.
					string heightType = correlation ? Resources.DendrogramTooltipSimilarity : Resources.DendrogramTooltipDistance;
					details.Add(new TextPlotDetail(heightType, tooltipHeight, 100));
				}

				tooltips[nodeIndex] = details;
			}

			//Add details with the calculated text.
			Marker marker = CreateMarker(pickedRows, pickedRows == null ? null : dataTable, pickBounds);
			foreach (TextPlotDetail detail in details)
			{
				marker.Details.Add(detail);
			}

			return marker;
		}
		/// <summary>
		/// Breadth-first walk; an invalid node is dropped together with everything below it, and
		/// only hierarchy leaves are counted.
		/// </summary>
		private int GetFilteredLeafNodeCount(DendrogramDataHierarchy h, int nodeIndex)
		{
			//Returns the count of valid leaves below the node.
			//Traverses the valid stem nodes in a breadth first fashion and counts the leaves.
			Queue<int> stack = new Queue<int>();
			stack.Enqueue(nodeIndex);
			int foundNodes = 0;
			while (stack.Count > 0)
			{
				int nextNode = stack.Dequeue();
				if (nodes[nextNode].IsValid)
				{
					if (h.IsLeaf(nextNode))
					{
						foundNodes++;
					}
					else
					{
						foreach (int child in h.GetChildren(nextNode))
						{
							stack.Enqueue(child);
						}
					}
				}
			}

			return foundNodes;
		}

		/// <summary>
		/// Runs bottom-up, so every child's state is known before its parent. An empty markedRows
		/// set leaves every node unmarked.
		/// </summary>
		private IndexSet CalculateNodeMarkedness(IndexSet markedRows)
		{
			IndexSet markedNodes = new IndexSet(nodes.Count, false);
			if (!markedRows.IsEmpty)
			{
				//Starts from bottom and goes up.
				foreach (int node in layoutOrder)
				{
					//Calculates the Marked for the valid nodes only.
					if (nodes[node].IsValid)
					{
						//Nodes without valid children are marked if their BaseRows intersect the marked rows,
						//other nodes are marked if all their valid children are marked.
						IndexSet nodes2 = nodes[node].ValidChildren;
						if (nodes2 == null)
						{
							// A node with no valid children is marked when any of its rows is
							// marked.
							markedNodes[node] = nodes[node].BaseRows != null && nodes[node].BaseRows.Intersects(markedRows);
						}
						else
						{
							bool childrenMarked = true;
							foreach (int value in nodes2)
							{
								// An inner node is marked only when every valid child is marked: a
								// parent over two leaves with only one marked stays unmarked.
								childrenMarked &= markedNodes[value];
							}

							markedNodes[node] = childrenMarked;
						}
					}
				}
			}

			return markedNodes;
		}

		private void DrawNodes(RenderContext ctx, DeviceMapper deviceMapper, RectangleF bounds, bool flip, bool horizontal, bool logScale, int pruneLevel, double zoomFactorVDirection, IndexSet markedNodes, ColorInfo markedColor, ColorInfo pruneColorA, ColorInfo pruneColorB,
			out RectangleF[] nodesPickBounds, out RectangleF[] mainNodeLineBounds, out RectangleF[] nodeToParentLineBounds)
		{
			// The layout order holds each node once, so these arrays cover every node index.
			nodesPickBounds = new RectangleF[layoutOrder.Count];
			mainNodeLineBounds = new RectangleF[layoutOrder.Count];
			nodeToParentLineBounds = new RectangleF[layoutOrder.Count];
			IndexSet fadeOutNodesA;
			IndexSet fadeOutNodesB;
			using (Timing.BeginBlock("DendrogramLayout.DrawDendrogram.DrawNodes.CalculateAlternatingPrunedSubtreeColors"))
			{
				IndexSet pruneLevelNodes = CalculatePruneLevelCircles(pruneLevel);
				CalculateAlternatingPrunedSubtreeColors(pruneLevelNodes, out fadeOutNodesA, out fadeOutNodesB);
			}

			// Top-down order: parents are drawn before their children.
			for (int i = layoutOrder.Count - 1; i >= 0; i--)
			{
				int node = layoutOrder[i];
				ReadOnlyDendrogramNode n = nodes[node];
				if (n.IsValid)
				{
					int parent = n.ParentIndex;
					bool hidden = false;

					// Unmarked nodes take the prune colors of their subtree; marked nodes in an A
					// subtree are blended 60 percent marked color with 40 percent white.
					ColorInfo color = markedNodes[node] ? markedColor : ColorInfo.Gray(169);

					if (!markedNodes[node])
					{
						if (fadeOutNodesA[node])
						{
							color = pruneColorA;
						}
						if (fadeOutNodesB[node])
						{
							color = pruneColorB;
						}
					}
					else
					{
						if (fadeOutNodesA[node])
						{
							color = FadeOneColorToAnother(color, ColorInfo.White, 0.6);
						}
					}

					// Walks up through the marked ancestors. If one has at least two valid
					// children, its fill already covers this node, so the line is drawn 15 percent
					// color to 85 percent white and is not thickened.
					if (parent >= 0 && markedNodes[parent])
					{
						int tempIndex = parent;
						while (tempIndex >= 0)
						{
							if (!markedNodes[tempIndex])
							{
								break;
							}

							ReadOnlyDendrogramNode tempNode = nodes[tempIndex];
							if (tempNode.ValidChildren != null && tempNode.ValidChildren.Count >= 2)
							{
								color = FadeOneColorToAnother(color, ColorInfo.White, 0.15);
								hidden = true;
								break;
							}

							tempIndex = nodes[tempIndex].ParentIndex;
						}
					}
					double thisXa, thisXb, thisYa, thisYb;
					GetDeviceXY(bounds, deviceMapper, n.UVBounds, n.U, 0.0f, fakedMinVForLog, flip, horizontal, logScale, dendrogramLeafCount, zoomFactorVDirection, out thisXa, out thisYa);
					// The node's stem runs from the top of its box (v = 0) to the end of its own
					// length (v = V).
					GetDeviceXY(bounds, deviceMapper, n.UVBounds, n.U, n.V, fakedMinVForLog, flip, horizontal, logScale, dendrogramLeafCount, zoomFactorVDirection, out thisXb, out thisYb);

					//Draws the line (!! inclusive of end points.)
					ctx.DrawLine(color, (float)thisXa, (float)thisYa, (float)thisXb, (float)thisYb);

					//Find the dimensions of this line.
					RectangleF currentRect = new RectangleF(
						Math.Min((float)thisXa, (float)thisXb),
						Math.Min((float)thisYa, (float)thisYb),
						(Math.Abs((float)thisXb - (float)thisXa)),
						(Math.Abs((float)thisYb - (float)thisYa)));
					mainNodeLineBounds[node] = currentRect;

					//Make it fat
					if (markedNodes[node] && !hidden)
					{
						// A thick stem adds lines offset by one pixel across the stem, along X
						// when stems run along Y.
						if (horizontal)
						{
							ctx.DrawLine(color, (float)thisXa + 1, (float)thisYa, (float)thisXb + 1, (float)thisYb);
							ctx.DrawLine(color, (float)thisXa - 1, (float)thisYa, (float)thisXb - 1, (float)thisYb);
						}
						else
						{
							ctx.DrawLine(color, (float)thisXa, (float)thisYa - 1, (float)thisXb, (float)thisYb - 1);
							ctx.DrawLine(color, (float)thisXa, (float)thisYa + 1, (float)thisXb, (float)thisYb + 1);
						}
					}

					//If the node has a parent then draw a line to it.
					if (parent >= 0)
					{
						double thisXc, thisXd, thisYc, thisYd;
						// The child's v = 0 and the parent's join point share one V value, so this
						// connector runs straight along U.
						GetDeviceXY(bounds, deviceMapper, n.UVBounds, n.U, 0.0f, fakedMinVForLog, flip, horizontal, logScale, dendrogramLeafCount, zoomFactorVDirection, out thisXc, out thisYc);
						GetDeviceXY(bounds, deviceMapper, nodes[parent].UVBounds, nodes[parent].U, nodes[parent].V, fakedMinVForLog, flip, horizontal, logScale, dendrogramLeafCount, zoomFactorVDirection, out thisXd, out thisYd);

						//Draws the line (!! inclusive of end points.)
						ctx.DrawLine(color, (float)thisXc, (float)thisYc, (float)thisXd, (float)thisYd);

						//Find the dimensions of this line.
						RectangleF currentRect2 = new RectangleF(
							Math.Min((float)thisXc, (float)thisXd),
							Math.Min((float)thisYc, (float)thisYd),
							(Math.Abs((float)thisXc - (float)thisXd)),
							(Math.Abs((float)thisYc - (float)thisYd)));
						nodeToParentLineBounds[node] = currentRect2;
					}

					//If this node is marked then fill the area below it.
					if (markedNodes[node])
					{
						// Only marked nodes with at least two valid children get a fill, spanning
						// from the first to the last valid child's stem down to the deepest child.
						if (n.ValidChildren != null && n.ValidChildren.Count >= 2)
						{
							double x;
							double startY;
							GetDeviceXY(bounds, deviceMapper, n.UVBounds, n.UFirstvalidchild, n.V, fakedMinVForLog, flip, horizontal, logScale, dendrogramLeafCount, zoomFactorVDirection, out x, out startY);
							double endX;
							double y;
							GetDeviceXY(bounds, deviceMapper, n.UVBounds, n.ULastvalidchild, n.VDeepestChild, fakedMinVForLog, flip, horizontal, logScale, dendrogramLeafCount, zoomFactorVDirection, out endX, out y);

							if (horizontal)
							{
								// Extends the fill half a pixel further in depth, on the side that
								// flip points to.
								y += flip ? -0.5 : 0.5;
							}
							else
							{
								endX += flip ? -0.5 : 0.5;
							}

							double width = endX - x;
							double height = y - startY;

							//Check if the Height or Width is negative, this is if the dendrogram has reversed height.
							//This is what flip is. Then we need to calculate the polygon accordingly.
							if (width < 0)
							{
								width = -width;
								x = endX;
							}
							if (height < 0)
							{
								height = -height;
								startY = y;
							}

							RectangleF fillrect = new RectangleF((float)x, (float)startY, (float)width, (float)height);
							// Keeps the fill inside the current clip.
							fillrect.Intersect(ctx.Graphics.ClipBounds);
							//Color it with same color as the mark color.
							ctx.FillRectangle(markedColor, fillrect);
						}
					}

					double leftX;
					double leftY;
					//Calculate the pick bounds of the node.
					GetDeviceXY(bounds, deviceMapper, n.UVBounds, n.ULeftmostValidChild, n.V / 2.0, fakedMinVForLog, flip, horizontal, logScale, dendrogramLeafCount, zoomFactorVDirection, out leftX, out leftY);
					double rightX;
					double rightY;
					GetDeviceXY(bounds, deviceMapper, n.UVBounds, n.URightmostValidChild, n.VDeepestChild, fakedMinVForLog, flip, horizontal, logScale, dendrogramLeafCount, zoomFactorVDirection, out rightX, out rightY);

					double width2 = rightX - leftX;
					double height2 = rightY - leftY;

					//Check if the Height or Width is negative, this is if the dendrogram has reversed height.
					//This is what flip is. Then we need to calculate the polygon accordingly.
					if (width2 < 0)
					{
						width2 = -width2;
						leftX = rightX;
					}
					if (height2 < 0)
					{
						height2 = -height2;
						leftY = rightY;
					}

					RectangleF clickBounds = new RectangleF((float)leftX, (float)leftY, (float)width2, (float)height2);
					clickBounds.Inflate(3, 3);
					nodesPickBounds[node] = clickBounds;
				}
			}
		}

		//Alternating coloring for the pruned subtrees. The prune level nodes are sorted by their U start and get alternating colors,
		//then every descendant gets the color of its parent.
		private void CalculateAlternatingPrunedSubtreeColors(IndexSet pruneLevelNodes, out IndexSet calculatedFadeOutNodesA, out IndexSet calculatedFadeOutNodesB)
		{
			calculatedFadeOutNodesA = new IndexSet(pruneLevelNodes.Capacity, false);
			calculatedFadeOutNodesB = new IndexSet(pruneLevelNodes.Capacity, false);
			// Both sets have the node capacity, so they can be indexed by any node.
			if (pruneLevelNodes.IsEmpty)
			{
				return;
			}

			List<SortedUStartingPoint> nodesWithUStarts = new List<SortedUStartingPoint>(pruneLevelNodes.Count);
			foreach (int nodeIndex in pruneLevelNodes)
			{
				ReadOnlyDendrogramNode node = nodes[nodeIndex];
				nodesWithUStarts.Add(new SortedUStartingPoint(nodeIndex, node.UVBounds.UStart));
			}

			nodesWithUStarts.Sort();

			int fadeColorCounter = 0;

			foreach (SortedUStartingPoint sortP in nodesWithUStarts)
			{
				// The counter is raised before the test, so the first node in U order goes to B,
				// the second to A, and so on in turn.
				bool alternate = (++fadeColorCounter) % 2 == 0;
				calculatedFadeOutNodesA[sortP.Index] = alternate;
				calculatedFadeOutNodesB[sortP.Index] = !alternate;
			}

			//Process all nodes that have a parent in the result sets.
			for (int i = layoutOrder.Count - 1; i >= 0; i--)
			{
				int node = layoutOrder[i];
				int parent = nodes[node].ParentIndex;
				if (parent >= 0 && calculatedFadeOutNodesA[parent])
				{
					calculatedFadeOutNodesA[node] = true;
				}
				if (parent >= 0 && calculatedFadeOutNodesB[parent])
				{
					calculatedFadeOutNodesB[node] = true;
				}
			}
		}

		private void DrawPruneCircles(RenderContext ctx, DeviceMapper deviceMapper, RectangleF bounds, double zoomFactorVDirection, bool flip, bool horizontal, bool logScale, int level, ColorInfo pruneLineColor)
		{
			using (ctx.UseAntiAlias(true))
			{
				IndexSet pruneLevelCircles = CalculatePruneLevelCircles(level);
				foreach (int node in pruneLevelCircles)
				{
					ReadOnlyDendrogramNode n = nodes[node];
					// Circles are drawn only for nodes with valid children, at their join point,
					// as a 6 by 6 anti-aliased ellipse.
					if (n.ValidChildren != null)
					{
						double x;
						double y;
						GetDeviceXY(bounds, deviceMapper, n.UVBounds, n.U, n.V, fakedMinVForLog, flip, horizontal, logScale, dendrogramLeafCount, zoomFactorVDirection, out x, out y);
						RectangleF clickBounds = new RectangleF((float)x - 0.5f, (float)y, 0, 0);
						clickBounds.Inflate(3, 3);
						ctx.DrawEllipse(pruneLineColor, clickBounds);
					}
				}
			}
		}

		private IndexSet CalculatePruneLevelCircles(int level)
		{
			IndexSet indexes = new IndexSet(nodes.Count, false);

			//No circles at level zero when there is a single root.
			if (level == 0 && roots.Count == 1)
			{
				return indexes;
			}

			// Picks the valid nodes at or past the level whose parent is absent or before it,
			// which are the tops of the subtrees cut at that level. Example: level 2 includes a
			// node at level 3 whose parent is at level 1.
			for (int i = layoutOrder.Count - 1; i >= 0; i--)
			{
				int node = layoutOrder[i];
				ReadOnlyDendrogramNode n = nodes[node];
				if (!n.IsValid)
				{
					continue;
				}

				int parent = n.ParentIndex;
				if (n.Level >= level)
				{
					if (parent < 0 || nodes[parent].Level < level)
					{
						indexes[node] = true;
					}
				}
			}

			return indexes;
		}

		private PruneLine DrawPruneLine(RenderContext ctx, DeviceMapper deviceMapper, RectangleF bounds, double zoomFactorVDirection, bool flip, bool horizontal, bool logScale, int level, ColorInfo pruneLineColor, Box box)
		{
			// With no valid node there is nothing to cut, so no prune line is made.
			bool hasValidNodes = false;
			foreach (ReadOnlyDendrogramNode node in nodes)
			{
				if (node.IsValid)
				{
					hasValidNodes = true;
					break;
				}
			}
			if (hasValidNodes)
			{
				PruneLine pruneLine = new PruneLine(bounds, horizontal, logScale, fakedMinVForLog, zoomFactorVDirection, flip, levelPositions, nodes, validLevels.AsIndexSet(), pruneDisplayRange, level, deviceMapper, dendrogramLeafCount, ctx.Font, ctx.StringFormat, BoxCoxLambda, pruneLineColor);
				// The optional box is passed on to the prune line's update.
				pruneLine.UpdatePruneLine(ctx.Graphics, box);
				return pruneLine;
			}
			return null;
		}

		private int GetHighlightNode(IndexSet highlightedRows, IndexSet filteredRows)
		{
			if (highlightedRows == null || highlightedRows.IsEmpty)
			{
				return -1;
			}

			if (highlightedRows.IsFull)
			{
				// Full highlighting picks the single root; with several roots, no node matches.
				return roots.Count == 1 ? roots[0] : -1;
			}

			using (Timing.BeginBlock("DendrogramLayout.GetHighlightNode"))
			{
				// Returns the lowest-index valid node whose rows, cut to the filtered rows, equal
				// the highlighted rows. Example: rows 1 to 3 with filtered rows 1 and 2 match a
				// highlight of rows 1 and 2.
				for (int i = 0; i < nodes.Count; i++)
				{
					if (nodes[i].IsValid)
					{
						IndexSet matchingRows = nodes[i].BaseRows;

						// If matchingRows is null, skip this node.
						if (matchingRows != null)
						{
							// Sets of a different capacity cannot be combined and are skipped.
							if (matchingRows.Capacity == filteredRows.Capacity)
							{
								IndexSet fullMatch = IndexSet.And(matchingRows, filteredRows);

								if (highlightedRows.Equals(fullMatch))
								{
									return i;
								}
							}
						}
					}
				}
			}

			return -1;
		}

		private Range DoLayout(IList<DendrogramNode> nodesDuringConstruct, DendrogramUMapper dendrogramUMapper, DendrogramDataHierarchy dendrogramHierarchy, IList<double> tempLevelPositions, IndexSet tempValidLevels)
		{
			using (Timing.BeginBlock("DendrogramLayout.DoLayout"))
			{
				using (Timing.BeginBlock("DendrogramLayout.DoLayout.U1"))
				{
					// U1 only reads the mapper, but each later pass needs this one done.
					foreach (int node in layoutOrder)
					{
						CreateLayoutU1(nodesDuringConstruct, dendrogramUMapper, dendrogramHierarchy, node);
					}
				}

				double maxTotalHeight = 0.0;
				using (Timing.BeginBlock("DendrogramLayout.DoLayout.U2"))
				{
					// U2 runs bottom-up; its largest result is the deepest total height, which
					// scales the V axis.
					foreach (int node in layoutOrder)
					{
						double totalHeight = CreateLayoutU2(nodesDuringConstruct, dendrogramUMapper, dendrogramHierarchy, node);
						maxTotalHeight = Math.Max(maxTotalHeight, totalHeight);
					}
				}

				using (Timing.BeginBlock("DendrogramLayout.DoLayout.V1"))
				{
					// V1 runs in reverse order, so each parent is placed before its children.
					for (int i = layoutOrder.Count - 1; i >= 0; i--)
					{
						CreateLayoutV1(nodesDuringConstruct, maxTotalHeight, dendrogramHierarchy, layoutOrder[i]);
					}
				}

				using (Timing.BeginBlock("DendrogramLayout.DoLayout.V2"))
				{
					// V2 only needs the depths that V1 set.
					foreach (int node in layoutOrder)
					{
						CreateLayoutV2(nodesDuringConstruct, node);
					}
				}

				using (Timing.BeginBlock("DendrogramLayout.DoLayout.Attributes"))
				{
					// Attributes run bottom-up so row unions can be built from children; they also
					// set levels.
					foreach (int node in layoutOrder)
					{
						AddLayoutAttributes(nodesDuringConstruct, node, dendrogramHierarchy);
					}
				}

				using (Timing.BeginBlock("DendrogramLayout.DoLayout.CalculatePruneLevelInfo"))
				{
					// Reads the levels and validity set in the earlier passes.
					return CalculatePruneLevelInfo(dendrogramHierarchy, nodesDuringConstruct, maxTotalHeight, tempLevelPositions, tempValidLevels);
				}
			}
		}

		private ReadOnlyDendrogramNode GetContainingChildNode(ReadOnlyDendrogramNode parent, PointF point, RectangleF[] nodesPickBounds)
		{
			IndexSet children = parent.ValidChildren;
			if (children == null || children.IsEmpty)
			{
				//Parent is a leaf node.
				return parent;
			}
			else
			{
				// The first valid child in index order whose pick bounds hold the point is
				// returned; when none does, the parent comes back, which ends the walk in Pick.
				foreach (int child in children)
				{
					if (nodesPickBounds[child].Contains(point))
					{
						return nodes[child];
					}
				}
			}

			return parent;
		}
	}
}
