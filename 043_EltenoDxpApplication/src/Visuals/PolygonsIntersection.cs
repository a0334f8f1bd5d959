using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	[DoNotUseOutsideAssembly]
	internal static class PolygonsIntersection
	{
		/// <summary>
		/// First step of Sutherland-Hodgman Algorithm.
		/// This just converts the rectangle to a collection
		/// of points and calls the actual polygon clipping method.
		/// </summary>
		/// <param name="mainPolygon">The polygon being clipped.</param>
		/// <param name="clipRectangle">The clipping area.</param>
		/// <returns>An intersected polygon.</returns>
		internal static PointF[] ClipPolygon(PointF[] mainPolygon, RectangleF clipRectangle)
		{
			// Corners in order: top-left, top-right, bottom-right, bottom-left. The inside side
			// depends on this winding.
			PointF[] rectPoints =
			{
				new PointF(clipRectangle.Left, clipRectangle.Top),
				new PointF(clipRectangle.Right, clipRectangle.Top),
				new PointF(clipRectangle.Right, clipRectangle.Bottom),
				new PointF(clipRectangle.Left, clipRectangle.Bottom)
			};

			// Each rectangle edge, starting with left to top, clips the polygon in turn.
			return ClipPolygon(mainPolygon, rectPoints);
		}

		/// <summary>
		/// Second step of Sutherland-Hodgman Algorithm.
		/// Given two polygons return the polygon that represent the
		/// intersection/visible parts of the first polygon, relative
		/// to another polygon.
		/// </summary>
		/// <param name="mainPolygon">The polygon being clipped.</param>
		/// <param name="clipPolygon">The clipping area.</param>
		/// <returns>An intersected polygon.</returns>
		internal static PointF[] ClipPolygon(PointF[] mainPolygon, PointF[] clipPolygon)
		{
			//if the main polygon has fewer than three points, just return it
			if (mainPolygon.Length < 3)
				return mainPolygon;

			//Input/Output list.  Hold the results of each pass so that subsequent passes can add to it
			List<PointF> res = mainPolygon.ToList();

			//Add the last point to the end again
			res.Add(res.Last());

			//use our points as the clip lines to clip against
			PointF clipLinePoint1 = clipPolygon.Last();

			// Each clip edge runs from the previous clip vertex to the current one, starting with
			// the last to first edge.
			foreach (PointF clipLinePoint2 in clipPolygon)
			{
				// Once everything is clipped away, the later edges have nothing left to clip.
				if (res.Count == 0) break;

				//make a copy of the results and reset the result set so we can populate it again
				PointF[] prevResPts = res.ToArray();
				res = new List<PointF>();

				//use the last point added as the previous point to start with
				PointF mainLinePoint1 = prevResPts.Last();

				// Walks each main edge, starting with the wrap-around edge from the last point to
				// the first.
				foreach (PointF mainLinePoint2 in prevResPts)
				{
					//is this second point inside the visible area?
					if (IsPointInsideLine(mainLinePoint2, clipLinePoint2, clipLinePoint1))
					{
						//is the first point not inside the visible?  
						if (!IsPointInsideLine(mainLinePoint1, clipLinePoint2, clipLinePoint1))
						{
							//then add the first point intersection
							PointF intersection = LinesIntersection(clipLinePoint2, clipLinePoint1, mainLinePoint2, mainLinePoint1);
							// The edge enters the visible side, so its crossing point is added
							// before the inside point.
							res.Add(intersection);
						}
						//in either case, we want the visible point added to the results, so do it
						res.Add(mainLinePoint2);
					}
					else //second point was not visible, now test the first
					{
						//is the first point inside?
						if (IsPointInsideLine(mainLinePoint1, clipLinePoint2, clipLinePoint1))
						{
							//then add the intersection
							PointF intersection = LinesIntersection(clipLinePoint2, clipLinePoint1, mainLinePoint2, mainLinePoint1);
							// The edge leaves the visible side, so only the crossing point is
							// kept.
							res.Add(intersection);
						}
						//in either case, we're not suppose to record if both points are outside, so don't
					}

					//make the latest main point the previous point for the next pass
					mainLinePoint1 = mainLinePoint2;
				}
				clipLinePoint1 = clipLinePoint2;
			}

			return res.ToArray();
		}

		/// <summary>
		/// Utility method for finding the point where two lines
		/// meet.
		/// </summary>
		private static PointF LinesIntersection(PointF line1Point1, PointF line1Point2, PointF line2Point1, PointF line2Point2)
		{
			PointF delta1 = new PointF(line1Point1.X - line1Point2.X, line1Point1.Y - line1Point2.Y);
			PointF delta2 = new PointF(line2Point1.X - line2Point2.X, line2Point1.Y - line2Point2.Y);

			float lhsValue1 = line1Point1.X * line1Point2.Y - line1Point2.X * line1Point1.Y;
			float lhsValue2 = line2Point1.X * line2Point2.Y - line2Point2.X * line2Point1.Y;

			// Stores the reciprocal; parallel lines make it infinite, and the resulting point is
			// non-finite.
			float denominator = 1 / (delta1.X * delta2.Y - delta1.Y * delta2.X);

			float x = (lhsValue1 * delta2.X - lhsValue2 * delta1.X) * denominator;
			float y = (lhsValue1 * delta2.Y - lhsValue2 * delta1.Y) * denominator;

			return new PointF(x, y);
		}

		/// <summary>
		/// Given two points that are assumed to be the points of a line,
		/// this determines if the specified point is on the "visible" side.
		/// </summary>
		/// <param name="point">Point to test.</param>
		/// <param name="linePoint1">Start of line.</param>
		/// <param name="linePoint2">End of line.</param>
		/// <returns>
		/// True if visible.
		/// </returns>
		private static bool IsPointInsideLine(PointF point, PointF linePoint1, PointF linePoint2)
		{
			float aVectorX = linePoint1.X - linePoint2.X;
			float aVectorY = linePoint1.Y - linePoint2.Y;

			float bVectorX = point.X - linePoint2.X;
			float bVectorY = point.Y - linePoint2.Y;

			// Sign of the 2D cross product; points exactly on the line count as inside.
			return (aVectorX * bVectorY - aVectorY * bVectorX >= 0);
		}
	}
}
