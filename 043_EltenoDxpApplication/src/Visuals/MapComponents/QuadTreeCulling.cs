using System;
using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Application.Visuals.MapComponents
{
	/// <summary>
	/// Culls overlapping geometry by spacing it out in a quad-tree structure until the area is saturated, that is,
	/// space exists only for the size of geometry that fits in the unit.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class QuadTreeCulling
	{
		/// <summary>
		/// Root of the quad tree; every placed rectangle is stored below it.
		/// </summary>
		private readonly TestArea firstTestArea;
		private readonly int height;
		private readonly int splitLimit;
		private readonly int width;
		private readonly int xOffset;
		private readonly int yOffset;
		private readonly RectangleF viewRectangle;

		/// <summary>
		/// Default split limit: a leaf holds up to 20 rectangles before it divides into four quads.
		/// </summary>
		public QuadTreeCulling(RectangleF viewRectangle) : this(viewRectangle, 20)
		{
		}

		public QuadTreeCulling(RectangleF viewRectangle, int splitLimit)
		{
			this.viewRectangle = viewRectangle;
			// The bounds are truncated to integers, so IntegerBounds can be slightly smaller than
			// the float view rectangle.
			width = (int) viewRectangle.Width;
			height = (int) viewRectangle.Height;
			xOffset = (int) viewRectangle.Left;
			yOffset = (int) viewRectangle.Top;
			firstTestArea = new TestArea();
			this.splitLimit = splitLimit;
		}

		public RectangleF IntegerBounds
		{
			get { return new RectangleF(xOffset, yOffset, width, height); }
		}

		public static RectangleF InflateRectangleWithSpacing(RectangleF rectangle)
		{
			var result = rectangle;
			// Adds a margin of 3 on every side, e.g. a 10x10 rectangle at (5,5) becomes 16x16 at
			// (2,2), so placed items keep a gap.
			result.Inflate(3, 3);
			return result;
		}
		/// <summary>
		/// Mark an area as used. Future calls to IsSpaceAvailable to this rectangle will return false.
		/// </summary>
		public void AllocateArea(RectangleF rectangle)
		{
			var rect = InflateRectangleWithSpacing(rectangle);
			RemoveSpace(rect);
		}

		/// <summary>
		/// Has any geometry stamped out this rectangle-area or is free for stamping?
		/// </summary>
		/// <param name="rectangle"></param>
		/// <returns></returns>
		public bool IsAreaAllocated(RectangleF rectangle)
		{
			var rect = InflateRectangleWithSpacing(rectangle);
			return !IsSpaceAvailable(rect);
		}

		public bool IsSpaceAvailable(RectangleF rectangle)
		{
			// When allowing Continue Draw the previously drawn rectangles would be 
			// covered within the view rectangle and always be unavailable, so we need this construct.  
			// The second rectangle test is needed to realize when panning out of the picture.
			if (!viewRectangle.IntersectsWith(rectangle))
			{
				return false;
			}

			// A rectangle only partly inside the view is rejected too, so nothing is ever placed
			// across the view edge.
			if (!viewRectangle.Contains(rectangle))
			{
				return false;
			}

			return firstTestArea.IsSpaceAvaliable(viewRectangle, rectangle);
		}

		public bool IsSpaceAvailable(PointF point)
		{
			var rectangle = new RectangleF(point, new SizeF(1, 1));
			return IsSpaceAvailable(rectangle);
		}

		public void RemoveSpace(RectangleF rectangle)
		{
			// Rectangles with zero width or height are never recorded.
			if (rectangle.IsEmpty)
			{
				return;
			}

			firstTestArea.RemoveSpace(viewRectangle, rectangle, splitLimit);
		}

		/// <summary>
		/// Adds a rectangle to the drawing area if there is room, and returns true. If there is no place, it returns false instead.
		/// </summary>
		/// <param name="rectangle">The area to check. Inflation adds some space around the rectangle.</param>
		public bool TryToPlace(RectangleF rectangle)
		{
			// The inflated rectangle is both tested and stored, so the spacing margin is reserved
			// along with the item.
			var inflated = InflateRectangleWithSpacing(rectangle);
			if (!IsSpaceAvailable(inflated))
			{
				return false;
			}

			RemoveSpace(inflated);
			return true;
		}

		private Rectangle TranslateCoordinateToBitmap(RectangleF rectangle)
		{
			// The casts truncate toward zero, so fractional positions and sizes lose up to one
			// unit.
			var left = (int) rectangle.Left - xOffset;
			var top = (int) rectangle.Top - yOffset;
			return new Rectangle(left, top, (int) rectangle.Width, (int) rectangle.Height);
		}

		/// <summary>
		/// A quad tree of placed rectangles. Each test area is either a leaf holding rectangles, or a 2x2 quad of 4 test areas.
		/// A leaf is split into a quad when it holds more rectangles than the split limit; each rectangle is then
		/// added to every quad it intersects.
		/// </summary>
		private class TestArea
		{
			private List<RectangleF> rectangles;
			private TestArea bottomLeft;
			private TestArea bottomRight;
			private TestArea topLeft;
			private TestArea topRight;


			public TestArea()
			{
				rectangles = new List<RectangleF>();
			}

			private bool IsLeaf
			{
				get { return topLeft == null; }
			}

			internal bool IsSpaceAvaliable(RectangleF viewRectangle, RectangleF rectangle)
			{
				if (IsLeaf)
				{
					// A leaf checks every stored rectangle; its count stays bounded by the split
					// limit plus one.
					foreach (var r in rectangles)
					{
						if (r.IntersectsWith(rectangle))
						{
							return false;
						}
					}
					return true;
				}

				// Quadrant bounds are recomputed from the parent's area on each call and must
				// match the split used in RemoveSpace.
				var size = new SizeF(viewRectangle.Width / 2, viewRectangle.Height / 2);
				var center = new PointF(viewRectangle.X + size.Width, viewRectangle.Y + size.Height);
				var testRectangle = RectangleF.FromLTRB(viewRectangle.Left, viewRectangle.Top, center.X, center.Y);
				var result = true;

				if (testRectangle.IntersectsWith(rectangle))
				{
					result &= topLeft.IsSpaceAvaliable(testRectangle, rectangle);
				}

				// Stops at the first occupied quadrant without testing the rest.
				if (!result)
				{
					return false;
				}

				testRectangle = RectangleF.FromLTRB(center.X, viewRectangle.Top, viewRectangle.Right, center.Y);

				if (testRectangle.IntersectsWith(rectangle))
				{
					result &= topRight.IsSpaceAvaliable(testRectangle, rectangle);
				}

				if (!result)
				{
					return false;
				}

				testRectangle = RectangleF.FromLTRB(viewRectangle.X, center.Y, center.X, viewRectangle.Bottom);

				if (testRectangle.IntersectsWith(rectangle))
				{
					result &= bottomLeft.IsSpaceAvaliable(testRectangle, rectangle);
				}

				if (!result)
				{
					return false;
				}


				testRectangle = RectangleF.FromLTRB(center.X, center.Y, viewRectangle.Right, viewRectangle.Bottom);

				if (testRectangle.IntersectsWith(rectangle))
				{
					result &= bottomRight.IsSpaceAvaliable(testRectangle, rectangle);
				}

				return result;
			}

			internal void RemoveSpace(RectangleF viewRectangle, RectangleF rectangle, int splitLimit)
			{
				// Rectangles outside this area are not stored, so nothing off the view takes up
				// space.
				if (!viewRectangle.IntersectsWith(rectangle))
				{
					return;
				}

				if (IsLeaf)
				{
					rectangles.Add(rectangle);
					// The split happens only once the count exceeds the limit, e.g. with a limit
					// of 20 the 21st rectangle triggers it.
					if (rectangles.Count <= splitLimit)
					{
						return;
					}

					topLeft = new TestArea();
					topRight = new TestArea();
					bottomLeft = new TestArea();
					bottomRight = new TestArea();

					var size = new SizeF(viewRectangle.Width / 2, viewRectangle.Height / 2);
					var center = new PointF(viewRectangle.X + size.Width, viewRectangle.Y + size.Height);
					var segmentTopLeft = RectangleF.FromLTRB(viewRectangle.Left, viewRectangle.Top, center.X, center.Y);
					var segmentTopRight = RectangleF.FromLTRB(center.X, viewRectangle.Top, viewRectangle.Right, center.Y);
					var segmentBottomLeft = RectangleF.FromLTRB(viewRectangle.X, center.Y, center.X, viewRectangle.Bottom);
					var segmentBottomRight = RectangleF.FromLTRB(center.X, center.Y, viewRectangle.Right, viewRectangle.Bottom);

					// A rectangle straddling a quadrant boundary is copied into every quad it
					// touches, so it can sit in several leaves.
					foreach (var rect in rectangles)
					{
						if (segmentTopLeft.IntersectsWith(rect))
						{
							topLeft.rectangles.Add(rect);
						}

						if (segmentTopRight.IntersectsWith(rect))
						{
							topRight.rectangles.Add(rect);
						}

						if (segmentBottomLeft.IntersectsWith(rect))
						{
							bottomLeft.rectangles.Add(rect);
						}

						if (segmentBottomRight.IntersectsWith(rect))
						{
							bottomRight.rectangles.Add(rect);
						}
					}

					// After the split only the children hold rectangles; IsLeaf goes by topLeft,
					// not by this list.
					rectangles = null;
				}
				else
				{
					var size = new SizeF(viewRectangle.Width / 2, viewRectangle.Height / 2);
					var center = new PointF(viewRectangle.X + size.Width, viewRectangle.Y + size.Height);
					var testRect = RectangleF.FromLTRB(viewRectangle.Left, viewRectangle.Top, center.X, center.Y);


					if (testRect.IntersectsWith(rectangle))
					{
						topLeft.RemoveSpace(testRect, rectangle, splitLimit);
					}

					testRect = RectangleF.FromLTRB(center.X, viewRectangle.Top, viewRectangle.Right, center.Y);

					if (testRect.IntersectsWith(rectangle))
					{
						topRight.RemoveSpace(testRect, rectangle, splitLimit);
					}

					testRect = RectangleF.FromLTRB(viewRectangle.X, center.Y, center.X, viewRectangle.Bottom);

					if (testRect.IntersectsWith(rectangle))
					{
						bottomLeft.RemoveSpace(testRect, rectangle, splitLimit);
					}

					testRect = RectangleF.FromLTRB(center.X, center.Y, viewRectangle.Right, viewRectangle.Bottom);

					if (testRect.IntersectsWith(rectangle))
					{
						bottomRight.RemoveSpace(testRect, rectangle, splitLimit);
					}
				}
			}
		}
	}
}
