/*
 * Tests whether a point lies inside a polygon and whether segments cross it; each polygon is a
 * vertex list whose ring closes implicitly from the last vertex back to the first. Contains casts
 * a ray from the point toward larger Y and counts the edges it crosses, with an odd count meaning
 * inside. The segment tests check every edge, the closing edge included, through the four-point
 * Intersects. That method solves the two line equations and keeps the hit only if it falls within
 * both segments. PointD overloads convert to PointF first, and array overloads copy into a List.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals
{
	[DoNotUseOutsideAssembly]
	internal static class PolygonCalculations
	{
		public static bool Contains(PointF point, IList<PointF> bounds)
		{
			// Example: the point (1,1) in the square (0,0),(2,0),(2,2),(0,2). Only the top edge
			// straddles x=1 with y=2 above the point, so the count is 1 and the point is inside.
			// The list needs at least one vertex.
			int intersectsPointCount = 0;
			for (var index = 1; index < bounds.Count; ++index)
			{
				if (IntersectsPoint(point, bounds[index], bounds[index - 1]))
				{
					intersectsPointCount++;
				}
			}
			// This is the closing edge from the last vertex back to the first, since the list does
			// not repeat the first vertex.
			if (IntersectsPoint(point, bounds[bounds.Count - 1], bounds[0]))
			{
				intersectsPointCount++;
			}
			return intersectsPointCount % 2 != 0;
		}

		public static bool Contains(PointD point, IList<PointD> bounds)
		{
			int intersectsPointCount = 0;
			for (var index = 1; index < bounds.Count; ++index)
			{
				if (IntersectsPoint(point.AsPointF, bounds[index].AsPointF, bounds[index - 1].AsPointF))
				{
					intersectsPointCount++;
				}
			}

			if (IntersectsPoint(point.AsPointF, bounds[bounds.Count - 1].AsPointF, bounds[0].AsPointF))
			{
				intersectsPointCount++;
			}

			return intersectsPointCount % 2 != 0;
		}

		public static bool Contains(PointF point, PointF[] bounds)
		{
			return Contains(point, new List<PointF>(bounds));
		}

		public static bool Intersects(PointF startPoint, PointF endPoint, IList<PointF> bounds)
		{
			for (var index = 1; index < bounds.Count; ++index)
			{
				if (Intersects(startPoint, endPoint, bounds[index], bounds[index - 1]))
				{
					return true;
				}
			}

			if (Intersects(startPoint, endPoint, bounds[bounds.Count - 1], bounds[0]))
			{
				return true;
			}

			return false;
		}

		public static bool Intersects(PointD startPoint, PointD endPoint, IList<PointD> bounds)
		{
			for (var index = 1; index < bounds.Count; ++index)
			{
				if (Intersects(startPoint.AsPointF, endPoint.AsPointF, bounds[index].AsPointF, bounds[index - 1].AsPointF))
				{
					return true;
				}
			}

			if (Intersects(startPoint.AsPointF, endPoint.AsPointF, bounds[bounds.Count - 1].AsPointF, bounds[0].AsPointF))
			{
				return true;
			}

			return false;
		}

		public static bool Intersects(PointF startPoint, PointF endPoint, PointF[] bounds)
		{
			return Intersects(startPoint, endPoint, new List<PointF>(bounds));
		}

		/// <summary>
		/// Tests against the rectangle's outline only, so a segment lying wholly inside it crosses
		/// no edge and returns false.
		/// </summary>
		public static bool Intersects(PointF startPoint, PointF endPoint, RectangleF rect)
		{
			var rectLeftBottom = new PointF(rect.Left, rect.Bottom);
			var rectRightBottom = new PointF(rect.Right, rect.Bottom);
			var rectLeftTop = new PointF(rect.Left, rect.Top);
			var rectRightTop = new PointF(rect.Right, rect.Top);
			PointF[] bounds = { rectLeftTop, rectRightTop, rectRightBottom, rectLeftBottom };
			return Intersects(startPoint, endPoint, bounds);
		}

		/// <summary>
		/// Returns true when a rectangle corner lies in the polygon, a polygon vertex lies in the
		/// rectangle, or a rectangle side crosses a polygon edge. The first two checks catch full
		/// containment, which edge crossing alone would miss.
		/// </summary>
		public static bool Intersects(RectangleF rect, IList<PointF> bounds)
		{
			PointF leftBottom = new PointF(rect.Left, rect.Bottom);
			PointF rightBottom = new PointF(rect.Right, rect.Bottom);
			PointF leftTop = new PointF(rect.Left, rect.Top);
			PointF rightTop = new PointF(rect.Right, rect.Top);

			if (Contains(leftBottom, bounds))
			{
				return true;
			}
			if (Contains(leftTop, bounds))
			{
				return true;
			}
			if (Contains(rightBottom, bounds))
			{
				return true;
			}
			if (Contains(rightTop, bounds))
			{
				return true;
			}
			if (bounds.Any(rect.Contains))
			{
				return true;
			}

			// Appends the first vertex to a copy to close the ring, so the caller's list (or
			// array) stays as given.
			bounds = new List<PointF>(bounds);
			bounds.Add(bounds[0]);

			for (var index = 1; index < bounds.Count; ++index)
			{
				if (Intersects(leftBottom, rightBottom, bounds[index], bounds[index - 1]))
				{
					return true;
				}
				if (Intersects(leftTop, rightTop, bounds[index], bounds[index - 1]))
				{
					return true;
				}
				if (Intersects(rightBottom, rightTop, bounds[index], bounds[index - 1]))
				{
					return true;
				}
				if (Intersects(leftBottom, leftTop, bounds[index], bounds[index - 1]))
				{
					return true;
				}
			}

			return false;
		}

		public static bool Intersects(PointF startV1, PointF endV1, PointF startV2, PointF endV2)
		{
			float x, y;

			// A vertical segment gives an infinite slope, which the branches below handle by
			// fixing x at that segment's X. Segments with equal slopes return false at once.
			float slope1 = (endV1.Y - startV1.Y) / (endV1.X - startV1.X);
			float slope2 = (endV2.Y - startV2.Y) / (endV2.X - startV2.X);

			if (FloatingPoint.AlmostEqual(slope1, slope2))
			{
				return false;
			}

			if (float.IsInfinity(slope1))
			{
				x = startV1.X;
				float c = startV2.Y - slope2 * startV2.X;
				y = slope2 * x + c;
			}
			else if (float.IsInfinity(slope2))
			{
				x = startV2.X;
				float c = startV1.Y - slope1 * startV1.X;
				y = slope1 * x + c;
			}
			else
			{
				float c = startV1.Y - slope1 * startV1.X;
				float d = startV2.Y - slope2 * startV2.X;
				// Example: (0,0)-(2,2) and (0,2)-(2,0) give slopes 1 and -1 and intercepts c=0 and
				// d=2. So x = 2/2 = 1 and y = 1, which lies inside both segments' ranges.
				x = (d - c) / (slope1 - slope2);
				y = slope1 * x + c;
			}

			int precision = 15;

			// The solved point lies on both infinite lines. These range checks, using the
			// tolerance set by precision, confirm that it also lies within both segments.
			if (FloatingPoint.LessOrEqual(x, System.Math.Max(startV1.X, endV1.X), precision) &&
				FloatingPoint.GreaterOrEqual(x, System.Math.Min(startV1.X, endV1.X), precision) &&
				FloatingPoint.LessOrEqual(x, System.Math.Max(startV2.X, endV2.X), precision) &&
				FloatingPoint.GreaterOrEqual(x, System.Math.Min(startV2.X, endV2.X), precision) &&
				FloatingPoint.LessOrEqual(y, System.Math.Max(startV1.Y, endV1.Y), precision) &&
				FloatingPoint.GreaterOrEqual(y, System.Math.Min(startV1.Y, endV1.Y), precision) &&
				FloatingPoint.LessOrEqual(y, System.Math.Max(startV2.Y, endV2.Y), precision) &&
				FloatingPoint.GreaterOrEqual(y, System.Math.Min(startV2.Y, endV2.Y), precision))
			{
				return true;
			}

			return false;
		}

		private static bool IntersectsPoint(PointF point, PointF point1, PointF point2)
		{
			float x2 = point2.X;
			float y2 = point2.Y;
			float x1 = point1.X;
			float y1 = point1.Y;

			// The half-open test counts an edge only when it straddles point.X, so a vertex shared
			// by two edges is counted once. It also guarantees that x1 differs from x2 before the
			// division. The edge's Y at point.X must then exceed point.Y.
			return (x2 < point.X && x1 >= point.X || x2 >= point.X && x1 < point.X)
				&& ((y2 - y1) / (x2 - x1) * (point.X - x1) + y1 > point.Y);
		}
	}
}
