/*
 * Repairs a page's panel layout so that the panels tile the page with no overlaps or gaps, then
 * rebuilds splitters and crosses from the repaired geometry. Each visual panel is wrapped in a
 * LinkedRectangle, and each later stage reads and changes the shared lists of panel, overlap, gap,
 * splitter and cross rectangles. RepairLayout runs the stages in the order they need: legacy
 * layout, clipping, extension, overlap detection and removal, gap detection and removal, then
 * splitter and cross inference. As another route, AddSplittersAndCrossesFromPage reads the
 * existing splitters and crosses from the page. ApplyToModel then writes the rectangles back into
 * the page in one transaction, and Draw paints every list for inspection.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Layout
{
	/// <summary>
	/// Each list field holds the working rectangles of one kind, and the stages fill and consume
	/// these lists, so the order of calls decides what each stage sees.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class PageLayoutRepairer
    {
		/// <summary>
		/// Holds 3×3 squares where splitters meet. It is filled either from the page model or by
		/// InferSplittersAndCrosses.
		/// </summary>
		private readonly List<LinkedRectangle> crossRectangles;
		/// <summary>
		/// Filled by DetectGaps and emptied piece by piece by RemoveSimpleGaps and RemoveHardGaps.
		/// </summary>
		private readonly List<LinkedRectangle> gapRectangles;
		/// <summary>
		/// Filled by DetectOverlaps and read by RemoveOverlaps and OverlapCount.
		/// </summary>
		private readonly List<LinkedRectangle> overlapRectangles;
		private readonly Page page;
		/// <summary>
		/// Holds one rectangle per visual panel, created once in the constructor. Their nodes are
		/// the existing panels whose bounds ApplyToModel overwrites.
		/// </summary>
		private readonly List<LinkedRectangle> panelRectangles;
		/// <summary>
		/// Holds 3-unit-thick strips between panels. Each one's Node is replaced by a new
		/// SplitterModel in ApplyToModel.
		/// </summary>
		private readonly List<LinkedRectangle> splitterRectangles;

		/// <summary>
		/// Only the panel list is filled here. The other lists start empty until a detection or
		/// inference method runs.
		/// </summary>
		public PageLayoutRepairer(Page page)
		{
			this.page = page;

			panelRectangles = new List<LinkedRectangle>();
			foreach (var node in page.VisualPanels)
			{
				panelRectangles.Add(new LinkedRectangle(node));
			}

			splitterRectangles = new List<LinkedRectangle>();
			crossRectangles = new List<LinkedRectangle>();
			overlapRectangles = new List<LinkedRectangle>();
			gapRectangles = new List<LinkedRectangle>();
		}

        /// <summary>
        /// Reports the result of the last DetectOverlaps call and is zero before the first call.
        /// </summary>
        public int OverlapCount
        {
            get { return overlapRectangles.Count; }
        }

        /// <summary>
        /// Rebuilds splitter and cross rectangles from the page model. A single node-to-rectangle
        /// lookup is used so that links from splitters resolve to the same instances as
        /// panelRectangles.
        /// </summary>
        public void AddSplittersAndCrossesFromPage()
        {
            // Dictionary.Add throws on a duplicate key, so each panel node, splitter and cross
            // must appear only once in the page.
            Dictionary<DocumentNode, LinkedRectangle> rectanglePerCorrespondingNode = new Dictionary<DocumentNode, LinkedRectangle>();
            foreach (LinkedRectangle linkedRectangle in panelRectangles)
            {
                rectanglePerCorrespondingNode.Add(linkedRectangle.Node, linkedRectangle);
            }

            this.splitterRectangles.Clear();
            foreach (SplitterModel splitter in page.Splitters)
            {
                LinkedRectangle panelRectangle = new LinkedRectangle(splitter.RelativeBounds, LinkedRectangleKind.Splitter, new LinkedRectangle[] { });
                this.splitterRectangles.Add(panelRectangle);
                // Node is set before the dictionary insert because it is the key and is later cast
                // back to SplitterModel.
                panelRectangle.Node = splitter;

                rectanglePerCorrespondingNode.Add(panelRectangle.Node, panelRectangle);
            }

            this.crossRectangles.Clear();
            foreach (CrossModel cross in page.Crosses)
            {
                // Each attached splitter proposes a 3×3 square just past its end: below V1, above
                // V2, right of H1 and left of H2. For example, V1 with X=100 and Bottom=200
                // proposes (100,200,3,3).
                List<Rectangle> rectangles = new List<Rectangle>();
                if (cross.V1 != null)
                {
                    Rectangle rect = cross.V1.RelativeBounds;
                    rectangles.Add(new Rectangle(rect.X, rect.Bottom, 3, 3));
                }
                if (cross.V2 != null)
                {
                    Rectangle rect = cross.V2.RelativeBounds;
                    rectangles.Add(new Rectangle(rect.X, rect.Top - 3, 3, 3));
                }
                if (cross.H1 != null)
                {
                    Rectangle rect = cross.H1.RelativeBounds;
                    rectangles.Add(new Rectangle(rect.Right, rect.Y, 3, 3));
                }
                if (cross.H2 != null)
                {
                    Rectangle rect = cross.H2.RelativeBounds;
                    rectangles.Add(new Rectangle(rect.X - 3, rect.Y, 3, 3));
                }

                // This is a majority vote over the proposals. The strict greater-than keeps the
                // first candidate that reaches the top count. With no attached splitters the
                // result stays Rectangle.Empty.
                Dictionary<Rectangle, int> cadidateCounts = new Dictionary<Rectangle, int>();
                int bestCount = 0;
                Rectangle bestCandidate = Rectangle.Empty;
                foreach (var candidate in rectangles)
                {
                    int currentCount;
                    if (cadidateCounts.TryGetValue(candidate, out currentCount))
                    {
                        currentCount++;
                    }
                    else
                    {
                        currentCount = 1;
                    }

                    cadidateCounts[candidate] = currentCount;
                    if (currentCount > bestCount)
                    {
                        bestCandidate = candidate;
                        bestCount = currentCount;
                    }
                }

                LinkedRectangle crossRect = new LinkedRectangle(bestCandidate, LinkedRectangleKind.Cross, new LinkedRectangle[] { });
                this.crossRectangles.Add(crossRect);

                rectanglePerCorrespondingNode.Add(cross, crossRect);
            }

            // Linking runs after every rectangle has been registered, so lookups for panels,
            // splitters and crosses all succeed whatever their order in the page.
            foreach (LinkedRectangle sr in splitterRectangles)
            {
                SplitterModel splitter = (SplitterModel)sr.Node;
                LinkedRectangle neighbour;
                foreach (var child in splitter.ControlsOne)
                {
                    // Children with no entry in the lookup are skipped without error.
                    if (rectanglePerCorrespondingNode.TryGetValue(child, out neighbour))
                    {
                        sr.AddNeighbourBidirectional(neighbour);
                    }
                }
                foreach (var child in splitter.ControlsTwo)
                {
                    if (rectanglePerCorrespondingNode.TryGetValue(child, out neighbour))
                    {
                        sr.AddNeighbourBidirectional(neighbour);
                    }
                }
                if (splitter.CrossOne != null && rectanglePerCorrespondingNode.TryGetValue(splitter.CrossOne, out neighbour))
                {
                    sr.AddNeighbourBidirectional(neighbour);
                }
                if (splitter.CrossTwo != null && rectanglePerCorrespondingNode.TryGetValue(splitter.CrossTwo, out neighbour))
                {
                    sr.AddNeighbourBidirectional(neighbour);
                }
            }
        }

        /// <summary>
        /// Existing splitters and crosses are discarded and recreated inside a single transaction,
        /// while panels keep their nodes and only receive new bounds.
        /// </summary>
        public void ApplyToModel()
        {
            page.Transactions.ExecuteTransaction(() => {
                page.Splitters.Clear();
                page.Crosses.Clear();

                foreach (var p in panelRectangles)
                {
                    p.Node.RelativeBounds = p.Bounds;
                }

                foreach (var s in splitterRectangles)
                {
                    Orientation orientation = s.IsVerticalSplitter ? Orientation.Vertical : Orientation.Horizontal;
                    SplitterModel splitter = new SplitterModel(s.Bounds, orientation);
                    page.Splitters.Add(splitter);
                    // Replacing Node with the new model lets the next two loops read new splitters
                    // through neighbour links.
                    s.Node = splitter;
                }

                // The side is chosen by exact edge equality. For a vertical splitter spanning X
                // 100–103, a neighbour with Right==100 goes to ControlsOne and one with Left==103
                // goes to ControlsTwo. Neighbours touching neither edge are not added.
                foreach (var s in splitterRectangles)
                {
                    SplitterModel splitter = (SplitterModel)s.Node;
                    if (s.IsVerticalSplitter)
                    {
                        foreach (var n in s.Neighbours)
                        {
                            if (n.Bounds.Right == s.Bounds.Left)
                            {
                                splitter.ControlsOne.Add(n.Node);
                            }
                            else if (n.Bounds.Left == s.Bounds.Right)
                            {
                                splitter.ControlsTwo.Add(n.Node);
                            }
                        }
                    }
                    else
                    {
                        foreach (var n in s.Neighbours)
                        {
                            if (n.Bounds.Bottom == s.Bounds.Top)
                            {
                                splitter.ControlsOne.Add(n.Node);
                            }
                            else if (n.Bounds.Top == s.Bounds.Bottom)
                            {
                                splitter.ControlsTwo.Add(n.Node);
                            }
                        }
                    }
                }

                // A cross's neighbours are cast to SplitterModel, and the first four, in neighbour
                // order, are passed to Init.
                foreach (LinkedRectangle c in crossRectangles)
                {
                    List<SplitterModel> splitters = new List<SplitterModel>();
                    foreach (var s in c.Neighbours)
                    {
                        splitters.Add((SplitterModel)s.Node);
                    }

                    CrossModel cross = new CrossModel();
                    page.Crosses.Add(cross);
                    cross.Init(splitters[0], splitters[1], splitters[2], splitters[3]);
                }
            });
        }
		
		/// <summary>
		/// Starts from one gap covering the whole page. For each panel it repeatedly takes an
		/// intersecting gap and replaces it with up to four remainders, dropping the part under the
		/// panel. For a 1000×1000 page and the panel (200,300,400,100), this gives (0,0,1000,300),
		/// (0,400,1000,600), (600,300,400,100) and (0,300,200,100).
		/// </summary>
		public void DetectGaps()
		{
			gapRectangles.Clear();

			// Add a rectangle covering the whole page to start with.
            // We will succesively cut away whatever area is not a gap.
            gapRectangles.Add(new LinkedRectangle(new Rectangle(0, 0, Page.PageBaseSize.Width, Page.PageBaseSize.Height), LinkedRectangleKind.Gap));

			foreach (var panelRectangle in panelRectangles)
			{
				LinkedRectangle gapIntersectingPanelRectangle;
				// The loop ends only when no gap intersects this panel, because one panel can cut
				// several gaps.
				while (panelRectangle.TryGetIntersecting(gapRectangles, out gapIntersectingPanelRectangle))
				{
					gapRectangles.Remove(gapIntersectingPanelRectangle);

					Rectangle gapRect = gapIntersectingPanelRectangle.Bounds;
					Rectangle panelRect = panelRectangle.Bounds;

					// If there is still a gap to the top, remove that
					if (panelRect.Top > gapRect.Top)
					{
						Rectangle newGapRect = gapRect;
						newGapRect.Height = panelRect.Top - gapRect.Top;
						LinkedRectangle newGapIntersectingPanelRectangle = new LinkedRectangle(newGapRect, LinkedRectangleKind.Gap);
						gapRectangles.Add(newGapIntersectingPanelRectangle);
						// The working rectangle is trimmed to the rows below the strip just
						// emitted, so the side strips do not repeat that area.
						gapRect.Height -= newGapRect.Height;
						gapRect.Y += newGapRect.Height;
					}

					// If there is still a gap to the bottom, remove that
					if (panelRect.Bottom < gapRect.Bottom)
					{
						Rectangle newGapRect = gapRect;
						newGapRect.Height = gapRect.Bottom - panelRect.Bottom;
						newGapRect.Y = panelRect.Bottom;
						LinkedRectangle newGapIntersectingPanelRectangle = new LinkedRectangle(newGapRect, LinkedRectangleKind.Gap);
						gapRectangles.Add(newGapIntersectingPanelRectangle);
						// After this trim, the left and right strips span only the rows the panel
						// occupies.
						gapRect.Height -= newGapRect.Height;
					}

					// If there is still a gap to the right, remove that
					if (panelRect.Right < gapRect.Right)
					{
						Rectangle newGapRect = gapRect;
						newGapRect.Width = gapRect.Right - panelRect.Right;
						newGapRect.X = panelRect.Right;
						LinkedRectangle newGapIntersectingPanelRectangle = new LinkedRectangle(newGapRect, LinkedRectangleKind.Gap);
						gapRectangles.Add(newGapIntersectingPanelRectangle);
						// The width is trimmed so that the left strip keeps the original X with
						// the reduced extent.
						gapRect.Width -= newGapRect.Width;
					}

					// If there is still a gap to the left, remove that
					if (panelRect.Left > gapRect.Left)
					{
						Rectangle newGapRect = gapRect;
						newGapRect.Width = panelRect.Left - gapRect.Left;
						LinkedRectangle newGapIntersectingPanelRectangle = new LinkedRectangle(newGapRect, LinkedRectangleKind.Gap);
						gapRectangles.Add(newGapIntersectingPanelRectangle);
					}
				}
			}
		}

		/// <summary>
		/// Compares each unordered pair of panels exactly once (j starts at i+1), so the cost grows
		/// with the square of the panel count.
		/// </summary>
		public void DetectOverlaps()
		{
			overlapRectangles.Clear();
			for (int i = 0; i < panelRectangles.Count; i++)
			{
				LinkedRectangle panelRect = panelRectangles[i];
				for (int j = i + 1; j < panelRectangles.Count; j++)
				{
					LinkedRectangle overlapRect;
					if(panelRect.TryGetOverlap(panelRectangles[j], out overlapRect))
					{
						overlapRectangles.Add(overlapRect);
					}
				}
			}
		}

		/// <summary>
		/// Fits the page into the clip area with a 5-pixel margin on each side. The two axes are
		/// scaled independently, so a clip width of 1010 for a page width of 1000 gives a
		/// horizontal scale of 1.0 regardless of the height.
		/// </summary>
		public void Draw(SfGraphics g, Rectangle clipRectangle)
		{
			// Draw page contents
			SfMatrix transform = new SfMatrix();
            float scalingH = ((float)clipRectangle.Width - 10) / Page.PageBaseSize.Width;
            float scalingV = ((float)clipRectangle.Height - 10) / Page.PageBaseSize.Height;
			g.Clear(Color.White);			
			using(transform)
			{
				transform.Translate(5, 5);
				transform.Scale(scalingH, scalingV);
				// The draw order is panels, overlaps, gaps, splitters, crosses, so later kinds
				// paint over earlier ones.
				foreach (var rect in panelRectangles)
				{
					rect.Draw(g, transform);
				}
				foreach (var rect in overlapRectangles)
				{
					rect.Draw(g, transform);
				}
				foreach (var rect in gapRectangles)
				{
					rect.Draw(g, transform);
				}
				foreach (var rect in splitterRectangles)
				{
					rect.Draw(g, transform);
				}
				foreach (var rect in crossRectangles)
				{
					rect.Draw(g, transform);
				}
			}
		}

		public void ExtendToCoverRightAndBottomSplitter()
		{
			foreach (var panelRect in panelRectangles)
			{
				panelRect.ExtendToCoverRightAndBottomSplitter();
			}
		}

		/// <summary>
		/// Carves a 3-unit splitter from the right and bottom edges of each panel not at the page
		/// edge and links it to the panels it borders. It proposes a cross at every corner where a
		/// panel gets both splitters, then keeps the crosses that have four splitter neighbours and
		/// merges splitters across the rest.
		/// </summary>
		public void InferSplittersAndCrosses()
		{
			Set<LinkedRectangle> splittersSet = new Set<LinkedRectangle>();
			Dictionary<Point, LinkedRectangle> candidateCrossPerPosition = new Dictionary<Point, LinkedRectangle>();
			
			foreach (var panelRect in panelRectangles)
			{
				LinkedRectangle leftSplitterCandidate = null;
				LinkedRectangle topSplitterCandidate = null;

				// If not at the right page edge then make a vertical splitter
				if (!panelRect.IsAtRightPageEdge())
				{
					// The strip is the panel's last three columns, and the panel then shrinks by 3
					// to give them up. A panel spanning X 0–500 yields the splitter 497–500 and
					// the panel 0–497.
					Rectangle rect = new Rectangle(panelRect.Bounds.Right - 3, panelRect.Bounds.Top, 3, panelRect.Bounds.Height);
					leftSplitterCandidate = new LinkedRectangle(rect, LinkedRectangleKind.Splitter, panelRect);
					splittersSet.Add(leftSplitterCandidate);

					panelRect.MoveRightEdge(-3);

					// Find the rectangles that we are left-bordering
					rect.Width = rect.Width + 1;
					foreach (var potentialNeighbour in panelRectangles)
					{
						if (rect.IntersectsWith(potentialNeighbour.Bounds))
						{
							leftSplitterCandidate.AddNeighbourBidirectional(potentialNeighbour);
						}
					}
				}

					// If not at the bottom page edge then make a horizontal splitter
				if (!panelRect.IsAtBottomPageEdge())
				{
					// The panel width has already lost the vertical strip, so this strip stops
					// where the vertical splitter begins.
					Rectangle rect = new Rectangle(panelRect.Bounds.Left, panelRect.Bounds.Bottom - 3, panelRect.Bounds.Width, 3);
					topSplitterCandidate = new LinkedRectangle(rect, LinkedRectangleKind.Splitter, panelRect);
					splittersSet.Add(topSplitterCandidate);

					panelRect.MoveBottomEdge(-3);

					if (leftSplitterCandidate != null)
					{
						// The vertical splitter is shortened by 3 so that it ends where the
						// horizontal strip starts, leaving the corner square for a cross.
						leftSplitterCandidate.MoveBottomEdge(-3);
					}

					// Find the rectangles that we are top-bordering
					rect.Height = rect.Height + 1;
					foreach (var potentialNeighbour in panelRectangles)
					{
						if (rect.IntersectsWith(potentialNeighbour.Bounds))
						{
							topSplitterCandidate.AddNeighbourBidirectional(potentialNeighbour);
						}
					}
				}

				// If we have splitters both to the right and to the bottom then create a candidate cross out of them
				if (leftSplitterCandidate != null && topSplitterCandidate != null)
				{
					// For a panel of 500×400 at the origin, the splitters become (497,0,3,397) and
					// (0,397,497,3), and the cross sits at (497,397,3,3).
					Rectangle crossRect = new Rectangle(topSplitterCandidate.Bounds.Right, leftSplitterCandidate.Bounds.Bottom, 3, 3);
					LinkedRectangle candidateCross = new LinkedRectangle(crossRect, LinkedRectangleKind.Cross, leftSplitterCandidate, topSplitterCandidate);
				    // Add throws if two panels propose a cross at the same point.
				    candidateCrossPerPosition.Add(candidateCross.Bounds.Location, candidateCross);
				}
			}

			// Connect every splitter to the candidate cross before it and to the splitters it touches
			foreach (var splitter in splittersSet)
			{
				// The point 3 units before a splitter's start (above a vertical one, left of a
				// horizontal one) is where a cross ending there would sit. A vertical splitter
				// starting at (497,400) looks up (497,397).
				Point p = splitter.Bounds.Location;
				Rectangle uniqueParts = splitter.Bounds;
				if (splitter.IsVerticalSplitter)
				{
					p.Offset(0, -3);
					// Widening by 1 lets the probe reach splitters that only touch this splitter's
					// far side.
					uniqueParts.Width = uniqueParts.Width + 1;
				}
				else
				{
					p.Offset(-3, 0);
					uniqueParts.Height = uniqueParts.Height + 1;
				}

				LinkedRectangle otherSplitter;
				if (candidateCrossPerPosition.TryGetValue(p, out otherSplitter))
				{
					otherSplitter.AddNeighbour(splitter);
					splitter.AddNeighbour(otherSplitter);
				}

				foreach (var otherSplitter2 in splittersSet)
				{
					if (uniqueParts.IntersectsWith(otherSplitter2.Bounds))
					{
						splitter.AddNeighbourBidirectional(otherSplitter2);
					}
				}
			}

			this.crossRectangles.Clear();
			foreach (var candidateCross in candidateCrossPerPosition.Values)
			{
				// If candidate cross is an immediate neighbour to four splitters then use it
				if (candidateCross.GetNeighbourCount(LinkedRectangleKind.Splitter) == 4)
				{
					this.crossRectangles.Add(candidateCross);
				}
				else
				{
					// The four sides are captured before Disconnect removes the candidate's links.
					LinkedRectangle left = candidateCross.LeftCrossSplitter;
					LinkedRectangle right = candidateCross.RightCrossSplitter;
					LinkedRectangle top = candidateCross.TopCrossSplitter;
					LinkedRectangle bottom = candidateCross.BottomCrossSplitter;

					// Detach candidates from any neighbours
					candidateCross.Disconnect();

					if (left != null && right != null)
					{
						// The left splitter absorbs the 3-unit cross square and the right
						// splitter. For example, (0,397,497,3) and (500,397,300,3) become
						// (0,397,800,3). The right splitter's neighbours are moved over and it is
						// dropped from the set.
						Rectangle r = left.Bounds;
						r.Width += 3 + right.Bounds.Width;
						left.Bounds = r;
						foreach (var n in right.Neighbours)
						{
							left.AddNeighbourBidirectional(n);
						}
						right.Disconnect();
						splittersSet.Remove(right);

						left.AddNeighbourBidirectional(top);
						left.AddNeighbourBidirectional(bottom);
					}
					else if (top != null && bottom != null)
					{
						// This is the vertical counterpart: the top splitter grows over the cross
						// square and the bottom splitter, and then takes over its neighbours.
						Rectangle r = top.Bounds;
						r.Height += 3 + bottom.Bounds.Height;
						top.Bounds = r;
						foreach (var n in bottom.Neighbours)
						{
							top.AddNeighbourBidirectional(n);
						}
						bottom.Disconnect();
						splittersSet.Remove(bottom);

						top.AddNeighbourBidirectional(left);
						top.AddNeighbourBidirectional(right);
					}
				}
			}
			this.splitterRectangles.Clear();
			// The final list is the set after merges, so removed splitters never reach
			// ApplyToModel.
			this.splitterRectangles.AddRange(splittersSet);
		}

		/// <summary>
		/// Lays the page out over its base size and overwrites every panel rectangle with the
		/// panel's absolute bounds from that layout. Any earlier edits to the rectangles are
		/// discarded.
		/// </summary>
		public void PerformLegacyLayout()
		{
			VisualizationAreaLayout visualizationAreaLayout = new VisualizationAreaLayout(Page.PageBaseSize, false, false, 0, 0);
			visualizationAreaLayout.PerformLayout(page, true);

			foreach (var panelRect in panelRectangles)
			{
				panelRect.Bounds = panelRect.Node.GetAbsoluteBounds(visualizationAreaLayout);
			}
		}

		public void ClipToPageBoundary()
		{
			foreach (var panelRect in panelRectangles)
			{
				panelRect.ClipToPageBoundary();
			}
		}

		/// <summary>
		/// Handles the gaps that RemoveSimpleGaps left. For each one it computes, once, the panels
		/// and gaps affected by moving each edge, then cycles left, right, up and down, shifting
		/// those edges until the gap's area reaches zero.
		/// </summary>
		public void RemoveHardGaps()
		{
			// Iterating over a copy allows gaps to be removed from the live list inside the loop.
			foreach (var gap in new List<LinkedRectangle>(this.gapRectangles))
			{
				List<LinkedRectangle> panelRectanglesAndGaps = new List<LinkedRectangle>(panelRectangles);
				panelRectanglesAndGaps.AddRange(gapRectangles);

				Set<LinkedRectangle> panelsAndGapsAffectedByMovingLeftEdge = gap.GetAffectedByMovingLeftEdge(panelRectanglesAndGaps);
				Set<LinkedRectangle> panelsAndGapsAffectedByMovingRightEdge = gap.GetAffectedByMovingRightEdge(panelRectanglesAndGaps);
				Set<LinkedRectangle> panelsAndGapsAffectedByMovingTopEdge = gap.GetAffectedByMovingTopEdge(panelRectanglesAndGaps);
				Set<LinkedRectangle> panelsAndGapsAffectedByMovingBottomEdge = gap.GetAffectedByMovingBottomEdge(panelRectanglesAndGaps);

				int directionIndex = -1;

				while (gap.LongArea > 0)
				{
					directionIndex = (directionIndex + 1) % 4;

					// The step is recomputed from the current bounds on every turn and capped at
					// 1000. For a 40×10 gap it is 10.
					int incrementStep = Math.Min(1000, Math.Min(gap.Bounds.Height, gap.Bounds.Width));
					Rectangle gapBounds = gap.Bounds;

					// Step left
					if (directionIndex == 0 && !gap.IsAtLeftPageEdge())
					{
						foreach (var neighbour in panelsAndGapsAffectedByMovingLeftEdge)
						{
							// Rectangles whose left edge lines up with the gap's move that edge by
							// the step, and the rest have their right edge moved by the same
							// amount.
							if (neighbour.Bounds.Left == gapBounds.Left)
							{
								neighbour.MoveLeftEdge(incrementStep);
							}
							else
							{
								neighbour.MoveRightEdge(incrementStep);
							}
						}
						continue;
					}
					// Step right
					if (directionIndex == 1 && !gap.IsAtRightPageEdge())
					{
						foreach (var neighbour in panelsAndGapsAffectedByMovingRightEdge)
						{
							if (neighbour.Bounds.Right == gapBounds.Right)
							{
								neighbour.MoveRightEdge(-incrementStep);
							}
							else
							{
								neighbour.MoveLeftEdge(-incrementStep);
							}
						}
						continue;
					}
					// Step up
					if (directionIndex == 2 && !gap.IsAtTopPageEdge())
					{
						foreach (var neighbour in panelsAndGapsAffectedByMovingTopEdge)
						{
							if (neighbour.Bounds.Top == gapBounds.Top)
							{
								neighbour.MoveTopEdge(incrementStep);
							}
							else
							{
								neighbour.MoveBottomEdge(incrementStep);
							}
						}
						continue;
					}
					// Step down
					if (directionIndex == 3 && !gap.IsAtBottomPageEdge())
					{
						foreach (var neighbour in panelsAndGapsAffectedByMovingBottomEdge)
						{
							if (neighbour.Bounds.Bottom == gapBounds.Bottom)
							{
								neighbour.MoveBottomEdge(-incrementStep);
							}
							else
							{
								neighbour.MoveTopEdge(-incrementStep);
							}
						}
						continue;
					}
				}

				// The gap is removed only after its area reaches zero.
				gapRectangles.Remove(gap);
			}
		}

		/// <summary>
		/// Processes panels in descending overlap count. For each panel, overlaps that sit on a
		/// corner are cleared by moving whichever edge loses less of the panel's area.
		/// </summary>
		public void RemoveOverlaps()
		{
         	List<LinkedRectangle> sortedPanelRects = new List<LinkedRectangle>(panelRectangles);
			// The comparison subtracts l1's count from l2's, so panels with the most overlaps come
			// first.
			sortedPanelRects.Sort(delegate(LinkedRectangle l1, LinkedRectangle l2) { return l2.GetOverlapCount() - l1.GetOverlapCount(); });

			foreach (LinkedRectangle panel in sortedPanelRects)
			{
				List<LinkedRectangle> neighbours = panel.GetNeighbours(LinkedRectangleKind.Overlap);
				neighbours.Sort(LinkedRectangle.CompareSize);

				foreach (LinkedRectangle overlap in neighbours)
				{
					// Casting to long keeps the products from overflowing int. candidateXArea is
					// the area lost by moving a vertical edge, and candidateYArea the area lost by
					// moving a horizontal edge. For a 20×50 overlap on a 300×200 panel, these are
					// 4000 and 15000, so the left or right edge moves.
					long candidateXArea = ((long)overlap.Bounds.Width) * panel.Bounds.Height;
					long candidateYArea = ((long)overlap.Bounds.Height) * panel.Bounds.Width;

					// Only overlaps that combine a left or right side with a top or bottom side
					// are handled in this pass.
					if (overlap.IsOverlapFromLeft(panel))
					{
						if (overlap.IsOverlapFromTop(panel))
						{
							if (candidateXArea < candidateYArea)
							{
								panel.TryMoveLeftEdgeAwayFrom(overlap);
							}
							else
							{
								panel.TryMoveTopEdgeAwayFrom(overlap);
							}
						}
						else if (overlap.IsOverlapFromBottom(panel))
						{
							if (candidateXArea < candidateYArea)
							{
								panel.TryMoveLeftEdgeAwayFrom(overlap);
							}
							else
							{
								panel.TryMoveBottomEdgeAwayFrom(overlap);
							}
						}
					}
					else if (overlap.IsOverlapFromRight(panel))
					{
						if (overlap.IsOverlapFromTop(panel))
						{
							if (candidateXArea < candidateYArea)
							{
								panel.TryMoveRightEdgeAwayFrom(overlap);
							}
							else
							{
								panel.TryMoveTopEdgeAwayFrom(overlap);
								
							}
						}
						else if (overlap.IsOverlapFromBottom(panel))
						{
							if (candidateXArea < candidateYArea)
							{
								panel.TryMoveRightEdgeAwayFrom(overlap);
							}
							else
							{
								panel.TryMoveBottomEdgeAwayFrom(overlap);
							}
						}
					}
				}
			}

			// Last step: remove overlaps by horizontal or vertical overlaps
			LinkedRectangle nonEmptyOverlap = GetLargestNonEmpty(overlapRectangles);
			while (nonEmptyOverlap != null)
			{
				LinkedRectangle affected;
				LinkedRectangle unaffected;
				nonEmptyOverlap.GetOverlappingPanels(out affected, out unaffected);
				if (affected.LongArea < unaffected.LongArea)
				{
					LinkedRectangle temp = affected;
					affected = unaffected;
					unaffected = temp;
				}
				int movementAmount = unaffected.Bounds.Height;
				unaffected.Bounds = new Rectangle(affected.Bounds.X, affected.Bounds.Y, affected.Bounds.Width, movementAmount);
				affected.MoveTopEdge(movementAmount);

				nonEmptyOverlap = GetLargestNonEmpty(overlapRectangles);
			}
		}

		/// <summary>
		/// Closes each gap with a panel that shares both its top and bottom edges or both its left
		/// and right edges, growing the first such panel over the gap. Gaps with no matching panel
		/// stay for RemoveHardGaps.
		/// </summary>
		public void RemoveSimpleGaps()
		{
			foreach (var gap in new List<LinkedRectangle>(this.gapRectangles))
			{
				List<LinkedRectangle> adjacents = gap.GetAdjacent(panelRectangles);
				Rectangle gapBounds = gap.Bounds;
				adjacents.RemoveAll(candidateAdjacent =>
					{
						Rectangle cb = candidateAdjacent.Bounds;
						if (gapBounds.Top == cb.Top && gapBounds.Bottom == cb.Bottom)
						{
							return false;
						}
						if (gapBounds.Left == cb.Left && gapBounds.Right == cb.Right)
						{
							return false;
						}
						return true;
					});
				if (adjacents.Count > 0)
				{
					LinkedRectangle adjacent = adjacents[0];
					// A matching top edge takes the horizontal branch. For the gap (100,0,50,200)
					// and the panel (150,0,300,200), the panel's left edge moves by -50 to X=100.
					if (adjacent.Bounds.Top == gapBounds.Top)
					{
						if (adjacent.Bounds.X > gapBounds.X)
						{
							adjacent.MoveLeftEdge(-gapBounds.Width);
						}
						else
						{
							adjacent.MoveRightEdge(gapBounds.Width);
						}
					}
					else
					{
						if (adjacent.Bounds.Y > gapBounds.Y)
						{
							adjacent.MoveTopEdge(-gapBounds.Height);
						}
						else
						{
							adjacent.MoveBottomEdge(gapBounds.Height);
						}
					}

					gapRectangles.Remove(gap);
				}
			}
		}

		/// <summary>
		/// This method does not write to the model, so ApplyToModel must be called afterwards to
		/// keep the result. Splitters are inferred last because they are carved from the final
		/// panel edges.
		/// </summary>
		public void RepairLayout()
		{
			this.PerformLegacyLayout();
            this.ClipToPageBoundary();
			this.ExtendToCoverRightAndBottomSplitter();
			this.DetectOverlaps();
			this.RemoveOverlaps();
			this.DetectGaps();
			this.RemoveSimpleGaps();
			this.RemoveHardGaps();
			this.InferSplittersAndCrosses();
		}
		/// <summary>
		/// Returns the rectangle with the largest positive area, the first one on ties, or null
		/// when every area is zero.
		/// </summary>
		private static LinkedRectangle GetLargestNonEmpty(IEnumerable<LinkedRectangle> linkedRectangles)
		{
			LinkedRectangle r = null;
			foreach (LinkedRectangle o in linkedRectangles)
			{
				if (o.LongArea > 0)
				{
					if (r == null)
					{
						r = o;
					}
					else if (r.LongArea < o.LongArea)
					{
						r = o;
					}
				}
			}
			return r;
		}
    }
}
