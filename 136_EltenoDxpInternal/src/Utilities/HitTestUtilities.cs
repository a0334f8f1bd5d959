using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Elteno.Dxp.Internal.Utilities
{
	/// <summary>
	/// Hit test utilities
	/// </summary>
	[FriendVisible(true)]
	internal static class HitTestUtilities
	{
		/// <summary>
		/// hit tests on a line defined by a start and end point
		/// </summary>
		/// <param name="hitPoint">point under which the mouse clicked</param>
		/// <param name="snapDistance">slop value given in the control's coordinate system, 
		/// around which we want to get hits.</param>
		/// <param name="lineStart">The start point of the line</param>
		/// <param name="lineEnd">The end point of the line</param>
		/// <returns>true if the point lies within snapping distance of the line</returns>
		public static bool HitsLine(PointF hitPoint, float snapDistance, PointF lineStart, PointF lineEnd)
		{
			// quick test if we are within the boundaries of the line        
			RectangleF bounds = RectangleF.FromLTRB(
				Math.Min(lineStart.X, lineEnd.X) - snapDistance,
				Math.Min(lineStart.Y, lineEnd.Y) - snapDistance,
				Math.Max(lineStart.X, lineEnd.X) + snapDistance,
				Math.Max(lineStart.Y, lineEnd.Y) + snapDistance);
			// Cheap rejection: a point outside the line's box grown by snapDistance on every side
			// cannot be within snapDistance of the segment.
			if (!bounds.Contains(hitPoint))
			{
				return false;
			}

			// Vertical or horizontal lines are a special case.
			if (lineStart.X == lineEnd.X || lineStart.Y == lineEnd.Y)
			{
				// For an axis-aligned line the grown box is exactly the snap band, so passing the
				// box test is enough; this also keeps denom below from being zero unless both ends
				// coincide.
				return true;
			}
			// Distance from point to line:
			/*
			* Distance between point  and the line
			* is calculated through the formula for distance
			* between point and the line defined by two points.
			*    Distance = (x1 - x0) * (y2 - y0) - (y1 - y0) * (x2 - x0)
			*              ------------------------------------------------------------->
			* sqrt((x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1))
			* Where x1,y1 and x2,y2 are the points on the line,
			* x0,y0 is the point under Mouse Click.
			* NOTE: nominator is a determinant
			*/
			float aux0 = lineEnd.X - lineStart.X;
			float aux1 = lineEnd.Y - lineStart.Y;
			float aux2 = hitPoint.X - lineStart.X;
			float aux3 = hitPoint.Y - lineStart.Y;
			// Cross product of the line direction and the vector to the hit point; its absolute
			// value is the perpendicular distance times the line length.
			float distNom = Math.Abs(aux2 * aux1 - aux3 * aux0);
			float denom = aux0 * aux0 + aux1 * aux1;
			// Squared distance, avoiding a square root. Example: line (0,0)-(4,4), hit (2,0):
			// distNom 8, denom 32, result 2, so distance is about 1.41.
			float distance = (distNom * distNom) / denom;
			float limit = snapDistance * snapDistance;
			// Compared against snapDistance squared; with snapDistance 2 the example above gives 2
			// < 4, a hit. The comparison is strict.
			return distance < limit;
		}

		/// <summary>
		/// hit tests on a point.
		/// </summary>
		/// <param name="hitPoint">point under which the mouse clicked</param>
		/// <param name="snapDistance">slop value given in the control's coordinate system,
		/// around which we want to get hits.</param>
		/// <param name="point">The test point</param>
		/// <returns>true if the <paramref name="hitPoint"/> is within <paramref name="snapDistance"/> 
		/// of <paramref name="point"/></returns>
		public static bool HitsPoint(PointF hitPoint, float snapDistance, PointF point)
		{
			RectangleF bounds = new RectangleF(point.X, point.Y, 0, 0);
	
			// Produces a square, not a circle, of half-width snapDistance around the point, so
			// corners reach further than snapDistance.
			bounds.Inflate(snapDistance, snapDistance);
			return bounds.Contains(hitPoint);
		}

		/// <summary>
		/// Gets the bounding box of a collection of <see cref="PointF"/> objects
		/// </summary>
		/// <param name="bounds"></param>
		/// <returns></returns>
		public static RectangleF GetBoundingBox(this IEnumerable<PointF> bounds)
		{

			// An empty sequence leaves all four at zero and yields an empty rectangle at the
			// origin.
			float maxx = 0, minx = 0, maxy = 0, miny = 0;
			bool first = true;
			foreach (var p in bounds)
			{
				if (first)
				{
					maxx = p.X;
					minx = p.X;
					maxy = p.Y;
					miny = p.Y;
					first = false;
				}
				else
				{
					// else-if is enough because the first point sets both min and max, so a new
					// value can exceed only one of them.
					if (p.X > maxx)
						maxx = p.X;
					else if (p.X < minx)
						minx = p.X;
					if (p.Y > maxy)
						maxy = p.Y;
					else if (p.Y < miny)
						miny = p.Y;
				}
			}
			return new RectangleF(minx, miny, maxx - minx, maxy - miny);
		}

	}
}
