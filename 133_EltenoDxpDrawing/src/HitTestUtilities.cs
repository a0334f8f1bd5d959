namespace Elteno.Dxp.Drawing
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;

	internal static class HitTestUtilities
	{
		/// <summary>
		/// Returns true if the specified hit point are inside bound of a <paramref name="snapDistance" /> from the line.
		/// </summary>
		/// <param name="hitPoint">The hit point.</param>
		/// <param name="snapDistance">The snap distance in pixel.</param>
		/// <param name="lineStart">Start point of the line.</param>
		/// <param name="lineEnd">End point of the line.</param>
		/// <remarks>In this implementation the Euclidean distance from the point to the line are computed.</remarks>
		public static bool HitsLine(PointF hitPoint, float snapDistance, PointF lineStart, PointF lineEnd)
		{
			// The bounds test covers the segment plus snap margin; the distance test below is to
			// the infinite line through the endpoints, so the box limits it to near the segment.
			var bounds = RectangleF.FromLTRB(Math.Min(lineStart.X, lineEnd.X) - snapDistance, Math.Min(lineStart.Y, lineEnd.Y) - snapDistance,
				Math.Max(lineStart.X, lineEnd.X) + snapDistance, Math.Max(lineStart.Y, lineEnd.Y) + snapDistance);

			// Do a quick check to see if the hit point is in bounds.
			if (!bounds.Contains(hitPoint))
			{
				return false;
			}

			// Since we're using absolute values for the bounds, we can just quickly check for
			// vertical or horizontal lines. If these are within bounds, they are hit.

			if (lineStart.X == lineEnd.X)
				return true;

			if (lineStart.Y == lineEnd.Y)
				return true;

			float dx = lineEnd.X - lineStart.X;
			float dy = lineEnd.Y - lineStart.Y;

			float px = hitPoint.X - lineStart.X;
			float py = hitPoint.Y - lineStart.Y;

			// The absolute cross product divided by the length gives the perpendicular distance;
			// comparing squares avoids a square root. E.g. line (0,0)-(4,3), point (0,5): sp=20,
			// squared distance 400/25=16, hit if snap exceeds 4.
			var sp = Math.Abs((px * dy) - (py * dx));
			var distanceSquared = (sp * sp) / ((dx * dx) + (dy * dy));

			var snapSquared = snapDistance * snapDistance;

			// Strict comparison: a point exactly at snap distance misses.
			return distanceSquared < snapSquared;
		}

		/// <summary>
		/// Returns true if the specified hit point are inside bound of a <paramref name="snapDistance" /> from the point.
		/// </summary>
		/// <param name="hitPoint">The hit point.</param>
		/// <param name="snapDistance">The snap distance in pixel.</param>
		/// <param name="point">The point.</param>
		public static bool HitsPoint(PointF hitPoint, float snapDistance, PointF point)
		{
			// Tests a square of side 2 * snapDistance, not a circle, so corners hit up to
			// snapDistance * 1.414 away.
			var rect = new RectangleF(point.X, point.Y, 0, 0);
			rect.Inflate(snapDistance, snapDistance);

			return rect.Contains(hitPoint);
		}

		/// <summary>
		/// An empty sequence yields an empty rectangle at the origin.
		/// </summary>
		public static RectangleF GetBoundingBox(this IEnumerable<PointF> bounds)
		{
			float xHigh = 0;
			float xLow = 0;
			float yHigh = 0;
			float yLow = 0;
			bool first = true;

			foreach (var bound in bounds)
			{
				if (first)
				{
					xLow = bound.X;
					xHigh = bound.X;
					yLow = bound.Y;
					yHigh = bound.Y;
					first = false;
				}
				else
				{
					// The else branches are enough because after the first point xLow never
					// exceeds xHigh, so one value cannot pass both tests.
					if (bound.X > xHigh)
						xHigh = bound.X;
					else if (bound.X < xLow)
						xLow = bound.X;

					if (bound.Y > yHigh)
						yHigh = bound.Y;
					else if (bound.Y < yLow)
						yLow = bound.Y;
				}
			}

			return new RectangleF(xLow, yLow, xHigh - xLow, yHigh - yLow);
		}
	}
}
