using System;
using System.Collections.Generic;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using System.Drawing;
using System.Globalization;
using System.Text;


namespace Elteno.Dxp.Application.Layout {
	/// <summary>
	/// Represents a panel, a splitter, an overlap, or a gap on the page.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class LinkedRectangle {
		#region Data members

		/// <summary>
		/// Used to keep track of unique IDs.
		/// </summary>
		private static int nextId;

		private readonly int id;

		private readonly LinkedRectangleKind kind;

		/// <summary>
		/// The neighbours.
		/// </summary>
		private readonly Set<LinkedRectangle> neighbours;

		private Rectangle bounds;

		/// <summary>
		/// If this is a panel, it will live a splitter child node.
		/// </summary>
		private SplitterChildNode node;

		#endregion

		#region Constructors and Finalizers

		/// <summary>
		/// Constructs a panel with a link to the node passed in.
		/// </summary>
		/// <param name="node">the VisualPanel</param>
		public LinkedRectangle(VisualPanel node) : this(node.RelativeBounds, LinkedRectangleKind.Panel) {
			// Assigned after the chained constructor has set the bounds and kind.
			this.node = node;
		}

		/// <summary>
		/// Constructs a rectangle of the specified kind.
		/// </summary>
		/// <param name="bounds">the bounds of the rectangle</param>
		/// <param name="kind">the kind of rectangle</param>
		/// <param name="neighbours">the neighbours</param>
		public LinkedRectangle(Rectangle bounds, LinkedRectangleKind kind, params LinkedRectangle[] neighbours) {
			this.bounds = bounds;
			this.kind = kind;
			// The set is filled before the back links are added, so both sides know each other
			// when the constructor returns.
			this.neighbours = new Set<LinkedRectangle>(neighbours);
			foreach (LinkedRectangle neighbour in neighbours) {
				neighbour.AddNeighbour(this);
			}

			// Ids rise by one per construction, counted since the last ResetIdCounter. They are
			// unique only within that span.
			this.id = nextId++;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the bottom cross splitter for this, if any.
		/// </summary>
		public LinkedRectangle BottomCrossSplitter {
			get {
				if (Kind == LinkedRectangleKind.Cross) {
					// Returns the first neighbour whose top lies on this cross's bottom.
					// Rectangles other than crosses always get null.
					foreach (LinkedRectangle neighbour in Neighbours) {
						if (neighbour.Bounds.Top == Bounds.Bottom) {
							return neighbour;
						}
					}
				}

				return null;
			}
		}

		/// <summary>
		/// Gets/sets the bounds of the rectangle.
		/// </summary>
		/// <returns>The rectangle's bounds.</returns>
		public Rectangle Bounds {
			get { return bounds; }
			set {
				bounds = value;

				// Only panels push changes to their overlaps. Setting an overlap's own Bounds
				// never cascades, so panel moves and overlap updates cannot call each other in a
				// loop.
				if (Kind == LinkedRectangleKind.Panel) {
					foreach (LinkedRectangle overlap in GetNeighbours(LinkedRectangleKind.Overlap)) {
						overlap.AdjustOverlap();
					}
				}
			}
		}

		/// <summary>
		/// Gets a unique ID for each rectangle.
		/// </summary>
		public int Id {
			get { return id; }
		}

		/// <summary>
		/// Gets whether this rectangle is a splitter between two panels that are side by side.
		/// </summary>
		public bool IsVerticalSplitter {
			// A splitter that is 3 pixels wide counts as vertical. Any other width counts as
			// horizontal, including a splitter that is 3 pixels in both directions.
			get { return Kind == LinkedRectangleKind.Splitter && Bounds.Width == 3; }
		}

		/// <summary>
		/// Gets the kind of rectangle.
		/// </summary>
		public LinkedRectangleKind Kind {
			get { return kind; }
		}

		/// <summary>
		/// Gets the left cross splitter for this, if any.
		/// </summary>
		public LinkedRectangle LeftCrossSplitter {
			get {
				if (Kind == LinkedRectangleKind.Cross) {
					foreach (LinkedRectangle neighbour in Neighbours) {
						if (neighbour.Bounds.Right == Bounds.Left) {
							return neighbour;
						}
					}
				}

				return null;
			}
		}

		/// <summary>
		/// Gets the area of the rectangle.
		/// </summary>
		public long LongArea {
			// Width and height are widened to long before multiplying, so large sizes cannot
			// overflow int. For example, 50000 * 50000 is larger than int.MaxValue.
			get { return LongWidth * LongHeight; }
		}

		/// <summary>
		/// Gets the height of the rectangle.
		/// </summary>
		public long LongHeight {
			get { return bounds.Height; }
		}

		/// <summary>
		/// Gets the width of the rectangle.
		/// </summary>
		public long LongWidth {
			get { return bounds.Width; }
		}

		/// <summary>
		/// Gets the neighbours.
		/// </summary>
		/// <returns>The neighbours.</returns>
		public IEnumerable<LinkedRectangle> Neighbours {
			get { return neighbours; }
		}

		/// <summary>
		/// Gets/sets the node this panel belongs to.
		/// Only used for panels.
		/// </summary>
		/// <returns>The node</returns>
		public SplitterChildNode Node {
			get { return node; }
			set { node = value; }
		}

		/// <summary>
		/// Gets the right cross splitter for this, if any.
		/// </summary>
		public LinkedRectangle RightCrossSplitter {
			get {
				if (Kind == LinkedRectangleKind.Cross) {
					foreach (LinkedRectangle neighbour in Neighbours) {
						if (neighbour.Bounds.Left == Bounds.Right) {
							return neighbour;
						}
					}
				}

				return null;
			}
		}

		/// <summary>
		/// Gets the top cross splitter for this, if any.
		/// </summary>
		public LinkedRectangle TopCrossSplitter {
			get {
				if (Kind == LinkedRectangleKind.Cross) {
					foreach (LinkedRectangle neighbour in Neighbours) {
						if (neighbour.Bounds.Bottom == Bounds.Top) {
							return neighbour;
						}
					}
				}

				return null;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Compares two rectangles based on their area.
		/// </summary>
		/// <param name="first">the first rectangle</param>
		/// <param name="second">the second rectangle</param>
		/// <returns>-1, 0, or 1, in the usual way.</returns>
		public static int CompareSize(LinkedRectangle first, LinkedRectangle second) {
			// Orders by area ascending, usable as a Comparison for sorting. Equal areas compare as
			// 0.
			long firstArea = first.LongArea;
			long secondArea = second.LongArea;

			if (firstArea < secondArea) {
				return -1;
			}
			else if (firstArea > secondArea) {
				return 1;
			}
			else {
				return 0;
			}
		}

		/// <summary>
		/// Resets the ID counter so that the next new instance will have the ID <c>0</c>.
		/// </summary>
		public static void ResetIdCounter() {
			nextId = 0;
		}

		/// <summary>
		/// Adds a rectangle to our neighbour list.
		/// </summary>
		/// <param name="neighbour">the rectangle to add</param>
		public void AddNeighbour(LinkedRectangle neighbour) {
			// A rectangle is never its own neighbour.
			if (neighbour != this) {
				neighbours.Add(neighbour);
			}
		}

		/// <summary>
		/// Adds a rectangle to our neighbour list.
		/// </summary>
		/// <param name="neighbour">the rectangle to add</param>
		public void AddNeighbourBidirectional(LinkedRectangle neighbour) {
			// A null neighbour is ignored.
			if (neighbour != null) {
				AddNeighbour(neighbour);
				neighbour.AddNeighbour(this);
			}
		}

		/// <summary>
		/// Limits the panel to the bounds of the page.
		/// </summary>
		public void ClipToPageBoundary() {
			var pageRect = new Rectangle(Point.Empty, Page.PageBaseSize);
			var bounds = Bounds;
			// The result can be empty if the panel lies wholly off the page. Assigning through
			// Bounds still updates any overlaps.
			bounds.Intersect(pageRect);
			Bounds = bounds;
		}

		/// <summary>
		/// Disconnects from all neighbours.
		/// </summary>
		public void Disconnect() {
			foreach (LinkedRectangle neighbour in neighbours) {
				neighbour.RemoveNeighbour(this);
			}
		}

		/// <summary>
		/// Draws the rectangle, for debug purposes.
		/// </summary>
		/// <param name="g">the graphics to draw to</param>
		/// <param name="transform">the transform to apply to the rectangle</param>
		public void Draw(SfGraphics g, SfMatrix transform) {
			// Empty and inverted rectangles, such as overlaps that have been emptied, are not
			// drawn.
			if (LongArea <= 0) {
				return;
			}

			Point[] points = {
				Bounds.Location,
				new Point(Bounds.Right, Bounds.Bottom)
			};
			transform.TransformPoints(points);
			// The size is taken from the two transformed corners, so scaling and translation of
			// the transform are carried into the drawn rectangle.
			var tRect = new Rectangle(points[0], new Size(Point.Subtract(points[1], new Size(points[0]))));

			if (Kind == LinkedRectangleKind.Panel) {
				Color[] colors = {Color.Red, Color.Blue, Color.Yellow, Color.Green, Color.Pink, Color.Orange};
				// Half transparent fill. The colour cycles through the six entries by Id, so Id 7
				// uses Blue.
				using (SfSolidBrush brush = new SfSolidBrush(Color.FromArgb(128, colors[Id % colors.Length]))) {
					g.FillRectangle(brush, tRect);
					g.DrawRectangle(SfPens.Black, tRect);
				}

				SfFont font = FontCache.GetFont(FontGlobals.Arial, 8.25f, SfFontStyle.Regular, SfGraphicsUnit.Point);
				g.DrawString(Id.ToString(CultureInfo.InvariantCulture), font, SfBrushes.Black, points[0]);

				using (SfStringFormat format = new SfStringFormat{Alignment = SfStringAlignment.Center, LineAlignment = SfStringAlignment.Center}){
					g.DrawString(Bounds.ToString(), font, SfBrushes.Black, tRect, format);
				}
			}
			else if (Kind == LinkedRectangleKind.Overlap) {
				using (SfSolidBrush brush = new SfSolidBrush(Color.FromArgb(32, Color.Red))) {
					g.FillRectangle(brush, tRect);
					g.DrawRectangle(SfPens.Red, tRect);

					SfFont font = FontCache.GetFont(FontGlobals.Arial, 8.25f, SfFontStyle.Regular, SfGraphicsUnit.Point);

					using (SfStringFormat format = new SfStringFormat{
						Alignment = SfStringAlignment.Center, LineAlignment = SfStringAlignment.Center}){
						g.DrawString(Id.ToString(CultureInfo.InvariantCulture), font, SfBrushes.Red, tRect, format);
					}
				}
			}
			else if (Kind == LinkedRectangleKind.Gap) {
				g.DrawRectangle(SfPens.Green, tRect);

				SfFont font = FontCache.GetFont(FontGlobals.Arial, 8.25f, SfFontStyle.Regular, SfGraphicsUnit.Point);

				using (SfStringFormat format = new SfStringFormat{
					Alignment = SfStringAlignment.Center, LineAlignment = SfStringAlignment.Center}){
					g.DrawString(Id + " - " + Bounds.Size.ToString(), font, SfBrushes.Green, tRect, format);
				}
			}
			else {
				// Splitters and crosses are only 3 pixels thick and can shrink further under the
				// transform, so they are drawn at least 5 pixels wide and high to stay visible.
				if (tRect.Width < 5) {
					tRect.Width = 5;
				}

				if (tRect.Height < 5) {
					tRect.Height = 5;
				}

				if (Kind == LinkedRectangleKind.Splitter) {
					var sb = new StringBuilder();
					sb.AppendFormat("{0} - ", Id);
					bool isFirst = true;
					// Lists the ids of all neighbours, separated by commas, in set enumeration
					// order.
					foreach (LinkedRectangle neighbour in Neighbours) {
						if (!isFirst) {
							sb.Append(", ");
						}

						sb.Append(neighbour.Id.ToString(CultureInfo.InvariantCulture));

						isFirst = false;
					}

					g.DrawRectangle(SfPens.Blue, tRect);

					SfFont font = FontCache.GetFont(FontGlobals.Arial, 8.25f, SfFontStyle.Regular, SfGraphicsUnit.Point);

					using (SfStringFormat format = new SfStringFormat{
						Alignment = SfStringAlignment.Center, LineAlignment = SfStringAlignment.Center}){
						int x = tRect.X + tRect.Width / 2;
						int y = tRect.Y + tRect.Height / 2;
						g.DrawString(sb.ToString(), font, SfBrushes.Blue, x, y, format);
					}
				}
				else if (Kind == LinkedRectangleKind.Cross) {
					g.FillRectangle(SfBrushes.Yellow, tRect);

					SfFont font = FontCache.GetFont(FontGlobals.Arial, 8.25f, SfFontStyle.Regular, SfGraphicsUnit.Point);

					using (SfStringFormat format = new SfStringFormat{
						Alignment = SfStringAlignment.Center, LineAlignment = SfStringAlignment.Center}){
						int x = tRect.X + tRect.Width / 2;
						int y = tRect.Y + tRect.Height / 2;
						g.DrawString(Id.ToString(CultureInfo.InvariantCulture), font, SfBrushes.Black, x, y, format);
					}
				}
			}
		}

		/// <summary>
		/// Extends the width and height of the panel, so that it covers its right and
		/// bottom splitters. If one or both of those splitters have not been created,
		/// the panel is extended half the splitter size. The next time a splitter
		/// is created, the panel will get resized properly.
		/// </summary>
		public void ExtendToCoverRightAndBottomSplitter() {
			Rectangle bounds = Bounds;

			// Extends by 3, the splitter thickness, except along a page edge, where there is no
			// splitter. For example, (0,0,100,50) away from both edges becomes (0,0,103,53).
			if (!this.IsAtRightPageEdge()) {
				bounds.Width += 3;
			}

			if (!this.IsAtBottomPageEdge()) {
				bounds.Height += 3;
			}

			Bounds = bounds;
		}

		/// <summary>
		/// Gets adjacent rectandbles.
		/// </summary>
		/// <param name="rectangles">the rectangles to check</param>
		/// <returns>All adjacent rectangles</returns>
		public List<LinkedRectangle> GetAdjacent(List<LinkedRectangle> rectangles) {
			return rectangles.FindAll(IsAdjacentTo);
		}

		/// <summary>
		/// Gets all panels and splitters that will be affected by moving the lower edge of this.
		/// </summary>
		/// <param name="allRectangles">All rectangles</param>
		/// <returns>The affected rectangles and this</returns>
		public Set<LinkedRectangle> GetAffectedByMovingBottomEdge(List<LinkedRectangle> allRectangles) {
			return GetAffectedByMovingEdge(allRectangles, rectangle => Bounds.Bottom == rectangle.Bounds.Bottom ||
																	   Bounds.Bottom == rectangle.Bounds.Top);
		}

		/// <summary>
		/// Gets all panels and splitters that will be affected by moving the left edge of this.
		/// </summary>
		/// <param name="allRectangles">All rectangles</param>
		/// <returns>The affected rectangles and this</returns>
		public Set<LinkedRectangle> GetAffectedByMovingLeftEdge(List<LinkedRectangle> allRectangles) {
			return GetAffectedByMovingEdge(allRectangles, rectangle => Bounds.Left == rectangle.Bounds.Left ||
																	   Bounds.Left == rectangle.Bounds.Right);
		}

		/// <summary>
		/// Gets all panels and splitters that will be affected by moving the right edge of this.
		/// </summary>
		/// <param name="allRectangles">All rectangles</param>
		/// <returns>The affected rectangles and this</returns>
		public Set<LinkedRectangle> GetAffectedByMovingRightEdge(List<LinkedRectangle> allRectangles) {
			return GetAffectedByMovingEdge(allRectangles, rectangle => Bounds.Right == rectangle.Bounds.Right ||
																	   Bounds.Right == rectangle.Bounds.Left);
		}

		/// <summary>
		/// Gets all panels and splitters that will be affected by moving the top edge of this.
		/// </summary>
		/// <param name="allRectangles">All rectangles</param>
		/// <returns>The affected rectangles and this</returns>
		public Set<LinkedRectangle> GetAffectedByMovingTopEdge(List<LinkedRectangle> allRectangles) {
			return GetAffectedByMovingEdge(allRectangles, rectangle => Bounds.Top == rectangle.Bounds.Top ||
																	   Bounds.Top == rectangle.Bounds.Bottom);
		}

		/// <summary>
		/// Gets the number of neighbours of a certain kind.
		/// </summary>
		/// <param name="neighbourKind">the kind of neighbour to count</param>
		/// <returns>The number of neighbours of the specified kind</returns>
		public int GetNeighbourCount(LinkedRectangleKind neighbourKind) {
			int count = 0;

			foreach (LinkedRectangle rectangle in neighbours) {
				if (rectangle.Kind == neighbourKind) {
					count++;
				}
			}

			return count;
		}

		/// <summary>
		/// Gets the neighbours of a certain kind.
		/// </summary>
		/// <param name="neighbourKind">All neighbour rectangles with kind neighbourKind</param>
		/// <returns>A list of neighbours with kind neighbourKind</returns>
		public List<LinkedRectangle> GetNeighbours(LinkedRectangleKind neighbourKind) {
			var neighboursList = new List<LinkedRectangle>();

			foreach (LinkedRectangle rectangle in neighbours) {
				if (rectangle.Kind == neighbourKind) {
					neighboursList.Add(rectangle);
				}
			}

			return neighboursList;
		}

		/// <summary>
		/// Gets the number of overlap neighbours.
		/// </summary>
		/// <returns>the number of overlap neighbours.</returns>
		public int GetOverlapCount() {
			return GetNeighbourCount(LinkedRectangleKind.Overlap);
		}

		/// <summary>
		/// Gets the overlapping panels of an overlap.
		/// </summary>
		/// <param name="overlappingPanelA">the first overlapping panel</param>
		/// <param name="overlappingPanelB">the second overlapping panel</param>
		public void GetOverlappingPanels(out LinkedRectangle overlappingPanelA, out LinkedRectangle overlappingPanelB) {
			if (Kind != LinkedRectangleKind.Overlap) {
				throw ExceptionHelper.InvalidOperation("Attempt to get overlapping panels from a {0}.", Kind);
			}

			List<LinkedRectangle> panelNeighbours = GetNeighbours(LinkedRectangleKind.Panel);
			// Exactly two panel neighbours are required. Neighbours of other kinds are not
			// counted.
			if (panelNeighbours.Count == 2) {
				overlappingPanelA = panelNeighbours[0];
				overlappingPanelB = panelNeighbours[1];
			}
			else {
				throw ExceptionHelper.InvalidOperation(
					"Attempt to get overlapping panels from an overlap with {0} panel neighbour.", panelNeighbours.Count);
			}
		}

		/// <summary>
		/// Gets whether the panel is at the bottom edge of the page.
		/// </summary>
		/// <returns><c>true</c> if the panel is at the bottom edge of the page, otherwise <c>false</c>.</returns>
		public bool IsAtBottomPageEdge() {
			return bounds.Bottom == Page.PageBaseSize.Height;
		}

		/// <summary>
		/// Gets whether the panel is at the left edge of the page.
		/// </summary>
		/// <returns><c>true</c> if the panel is at the left edge of the page, otherwise <c>false</c>.</returns>
		public bool IsAtLeftPageEdge() {
			return bounds.Left == 0;
		}

		/// <summary>
		/// Gets whether the panel is at the right edge of the page.
		/// </summary>
		/// <returns><c>true</c> if the panel is at the right edge of the page, otherwise <c>false</c>.</returns>
		public bool IsAtRightPageEdge() {
			return bounds.Right == Page.PageBaseSize.Width;
		}

		/// <summary>
		/// Gets whether the panel is at the top edge of the page.
		/// </summary>
		/// <returns><c>true</c> if the panel is at the top edge of the page, otherwise <c>false</c>.</returns>
		public bool IsAtTopPageEdge() {
			return bounds.Top == 0;
		}

		/// <summary>
		/// Gets whether the overlap is from the top to the bottom of another rectangle.
		/// </summary>
		/// <param name="other">the other rectangle</param>
		/// <returns><c>true</c> if the overlap is from the bottom, otherwise <c>false</c>.</returns>
		public bool IsOverlapFromBottom(LinkedRectangle other) {
			// True when the overlap's bottom lies on the other rectangle's bottom edge. Rectangles
			// that are not overlaps always give false.
			return Kind == LinkedRectangleKind.Overlap && other.Bounds.Bottom == bounds.Bottom;
		}

		/// <summary>
		/// Gets whether the overlap is from the left of another rectangle.
		/// </summary>
		/// <param name="other">the other rectangle</param>
		/// <returns><c>true</c> if the overlap is from the left, otherwise <c>false</c>.</returns>
		public bool IsOverlapFromLeft(LinkedRectangle other) {
			return Kind == LinkedRectangleKind.Overlap && other.Bounds.Left == bounds.Left;
		}

		/// <summary>
		/// Gets whether the overlap is from the right of another rectangle.
		/// </summary>
		/// <param name="other">the other rectangle</param>
		/// <returns><c>true</c> if the overlap is from the right, otherwise <c>false</c>.</returns>
		public bool IsOverlapFromRight(LinkedRectangle other) {
			return Kind == LinkedRectangleKind.Overlap && other.Bounds.Right == bounds.Right;
		}

		/// <summary>
		/// Gets whether the overlap is from the top of another rectangle.
		/// </summary>
		/// <param name="other">the other rectangle</param>
		/// <returns><c>true</c> if the overlap is from the top, otherwise <c>false</c>.</returns>
		public bool IsOverlapFromTop(LinkedRectangle other) {
			return Kind == LinkedRectangleKind.Overlap && other.Bounds.Top == bounds.Top;
		}

		/// <summary>
		/// Moves the bottom edge of the rectangle.
		/// </summary>
		/// <param name="delta">the amount to move in pixels</param>
		public void MoveBottomEdge(int delta) {
			Rectangle bounds = this.Bounds;
			bounds.Height += delta;
			this.Bounds = bounds;
		}

		/// <summary>
		/// Moves the left edge of the rectangle.
		/// </summary>
		/// <param name="delta">the amount to move in pixels</param>
		public void MoveLeftEdge(int delta) {
			Rectangle bounds = this.Bounds;
			bounds.X += delta;
			// Shifts X and shrinks Width by the same amount, so only the left edge moves. For
			// example, (10,0,50,20) with delta 5 becomes (15,0,45,20).
			bounds.Width -= delta;
			this.Bounds = bounds;
		}

		/// <summary>
		/// Moves the right edge of the rectangle.
		/// </summary>
		/// <param name="delta">the amount to move in pixels</param>
		public void MoveRightEdge(int delta) {
			Rectangle bounds = this.Bounds;
			bounds.Width += delta;
			this.Bounds = bounds;
		}

		/// <summary>
		/// Moves the top edge of the rectangle.
		/// </summary>
		/// <param name="delta">the amount to move in pixels</param>
		public void MoveTopEdge(int delta) {
			Rectangle bounds = this.Bounds;
			bounds.Y += delta;
			// Shifts Y and shrinks Height together, so the bottom edge stays fixed.
			bounds.Height -= delta;
			this.Bounds = bounds;
		}

		/// <summary>
		/// Removes a rectangle from our neighbour list.
		/// </summary>
		/// <param name="neighbour">the neighbour to remove</param>
		public void RemoveNeighbour(LinkedRectangle neighbour) {
			neighbours.Remove(neighbour);
		}

		/// <summary>
		/// Attempts to get a rectangle that intersects this rectangle.
		/// </summary>
		/// <param name="rectangles">All rectangles to check</param>
		/// <param name="intersectingRectangle">The first intersecting rectangle found, or <c>null</c></param>
		/// <returns><c>true</c> if an intersecting rectangle was found.</returns>
		public bool TryGetIntersecting(List<LinkedRectangle> rectangles, out LinkedRectangle intersectingRectangle) {
			foreach (LinkedRectangle rectangle in rectangles) {
				// Returns the first hit in list order. If this rectangle is in the list, it
				// matches itself.
				if (bounds.IntersectsWith(rectangle.Bounds)) {
					intersectingRectangle = rectangle;
					return true;
				}
			}

			intersectingRectangle = null;
			return false;
		}

		/// <summary>
		/// Tries to get an overlap with another rectagle.
		/// </summary>
		/// <param name="other">the other rectangle</param>
		/// <param name="overlap">the overlap, or <c>null</c></param>
		/// <returns><c>true</c> if there is an overlap, otherwise <c>false</c>.</returns>
		public bool TryGetOverlap(LinkedRectangle other, out LinkedRectangle overlap) {
			Rectangle overlapRect = bounds;

			if (!overlapRect.IntersectsWith(other.bounds)) {
				overlap = null;
				return false;
			}

			overlapRect.Intersect(other.bounds);
			// The constructor links the new overlap to both panels in both directions. From then
			// on, bounds changes on either panel readjust it.
			overlap = new LinkedRectangle(overlapRect, LinkedRectangleKind.Overlap, this, other);
			return true;
		}

		/// <summary>
		/// Tries to move the bottom edge away from an overlap.
		/// </summary>
		/// <param name="overlap">the overlap</param>
		public void TryMoveBottomEdgeAwayFrom(LinkedRectangle overlap) {
			// Shrinks only while the panel is taller than the overlap, so the height stays
			// positive. A panel on the bottom page edge is never moved. For example, height 100
			// with overlap height 20 becomes 80.
			if (Bounds.Height > overlap.Bounds.Height && !IsAtBottomPageEdge()) {
				this.MoveBottomEdge(-overlap.Bounds.Height);
			}
		}

		/// <summary>
		/// Tries to move the left edge away from an overlap.
		/// </summary>
		/// <param name="overlap">the overlap</param>
		public void TryMoveLeftEdgeAwayFrom(LinkedRectangle overlap) {
			// Moving the left edge right by the overlap width keeps the right edge fixed. A panel
			// on the left page edge stays put.
			if (Bounds.Width > overlap.Bounds.Width && !IsAtLeftPageEdge()) {
				this.MoveLeftEdge(overlap.Bounds.Width);
			}
		}

		/// <summary>
		/// Tries to move the right edge away from an overlap.
		/// </summary>
		/// <param name="overlap">the overlap</param>
		public void TryMoveRightEdgeAwayFrom(LinkedRectangle overlap) {
			if (Bounds.Width > overlap.Bounds.Width && !IsAtRightPageEdge()) {
				this.MoveRightEdge(-overlap.Bounds.Width);
			}
		}

		/// <summary>
		/// Tries to move the top edge away from an overlap.
		/// </summary>
		/// <param name="overlap">the overlap</param>
		public void TryMoveTopEdgeAwayFrom(LinkedRectangle overlap) {
			if (Bounds.Height > overlap.Bounds.Height && !IsAtTopPageEdge()) {
				this.MoveTopEdge(overlap.Bounds.Height);
			}
		}

		/// <summary>
		/// Recomputes the overlap as the intersection of the page with every neighbour. Starting
		/// from the page rectangle keeps the result inside the page. It writes the field rather
		/// than Bounds, so no further overlap adjustment is triggered from here.
		/// </summary>
		private void AdjustOverlap() {
			var pageBounds = new Rectangle(new Point(0, 0), Page.PageBaseSize);
			foreach (LinkedRectangle panel in neighbours) {
				pageBounds.Intersect(panel.Bounds);
			}

			bounds = pageBounds;

			// An empty overlap is useless, so it is disconnected right away.
			if (pageBounds.Width <= 0 || pageBounds.Height <= 0) {
				this.Disconnect();
			}
		}

		/// <summary>
		/// Gets all panels and splitters that will be affected by moving an edge of this.
		/// </summary>
		/// <param name="allRectangles">All rectangles</param>
		/// <param name="edgePredicate">the predicate used to filter which splitters to consider when
		/// checking for neighbours. This parameter is necessary since we are not and cannot be able
		/// to go from a rectangle to its neighbour unless we have a list with neighbours, which would
		/// mean we allready had them, and then we would not need this method.
		/// </param>
		/// <returns>The affected rectangles and this</returns>
		private Set<LinkedRectangle> GetAffectedByMovingEdge(List<LinkedRectangle> allRectangles,
			Predicate<LinkedRectangle> edgePredicate) {
			var affected = new Set<LinkedRectangle>{this};
			// Only rectangles with an edge on the same line as the moved edge can be drawn in,
			// either as the same edge or as the opposite edge. Adjacency then keeps just those
			// connected to this through a chain.
			List<LinkedRectangle> nonAffected = allRectangles.FindAll(edgePredicate);
			nonAffected.Remove(this);

			bool done = false;
			while (!done) {
				done = true;
				// Iterates over a snapshot because matched rectangles are removed from nonAffected
				// inside the loop. A pass that adds anything forces another pass, so chains of
				// touching rectangles are collected until nothing more joins.
				foreach (LinkedRectangle nonAffectedRectangle in nonAffected.ToArray()) {
					bool isAdjacentToAnyAffected = false;
					foreach (LinkedRectangle affectedRectangle in affected) {
						if (nonAffectedRectangle.IsAdjacentTo(affectedRectangle)) {
							isAdjacentToAnyAffected = true;
							break;
						}
					}

					if (isAdjacentToAnyAffected) {
						affected.Add(nonAffectedRectangle);
						nonAffected.Remove(nonAffectedRectangle);
						done = false;
					}
				}
			}

			return affected;
		}

		/// <summary>
		/// Each outset widens the bounds by one pixel along a single axis, so touching edges count
		/// but touching corners do not. For example, with this at (0,0,10,10), a rectangle at
		/// (10,0,5,10) is adjacent, while one at (10,10,5,5) is not. Overlapping rectangles and
		/// this itself also count as adjacent.
		/// </summary>
		private bool IsAdjacentTo(LinkedRectangle rectangle) {
			var outsetHorizontally = this.Bounds;
			outsetHorizontally.X -= 1;
			outsetHorizontally.Width += 2;

			var outsetVertically = this.Bounds;
			outsetVertically.Y -= 1;
			outsetVertically.Height += 2;

			return outsetHorizontally.IntersectsWith(rectangle.Bounds) ||
				   outsetVertically.IntersectsWith(rectangle.Bounds);
		}

		#endregion
	}
}
