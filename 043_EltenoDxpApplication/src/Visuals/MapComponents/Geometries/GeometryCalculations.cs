using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Application.Visuals.Components;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Geometries {
	[DoNotUseOutsideAssembly]
	internal static class GeometryCalculations {

		/// <summary>
		/// Asks if the point is inside the polygon. http://en.wikipedia.org/wiki/Point_in_polygon
		/// </summary>
		/// <param name="point"></param>
		/// <param name="ring"></param>
		/// <returns></returns>
		public static bool Contains(Point point, LinearRing ring) {
			return Contains(point, ring.Points);
		}

		/// <summary>
		/// Asks if the point is inside the polygon. http://en.wikipedia.org/wiki/Point_in_polygon
		/// </summary>
		/// <param name="point"></param>
		/// <param name="ringPoints"></param>
		/// <returns></returns>
		public static bool Contains(Point point, Point[] ringPoints) {
			if (ringPoints.Length == 0)
				return false;
			int counter = 0;
			for (int i = 1; i < ringPoints.Length; i++) {
				if (IntersectsPoint(point, ringPoints[i], ringPoints[i - 1])) {
					counter++;
				}
			}
			// Closes the ring; without it an open ring would miss one crossing and flip the
			// result.
			if (IntersectsPoint(point, ringPoints[ringPoints.Length - 1], ringPoints[0])) {
				counter++;
			}
			return counter % 2 != 0;
		}

		/// <summary>
		/// Asks if the point is inside the polygon. http://en.wikipedia.org/wiki/Point_in_polygon
		/// </summary>
		/// <param name="point"></param>
		/// <param name="ringPoints"></param>
		/// <returns></returns>
		public static bool Contains(Point point, IList<Point> ringPoints) {
			int counter = 0;
			for (int i = 1; i < ringPoints.Count; i++) {
				if (IntersectsPoint(point, ringPoints[i], ringPoints[i - 1])) {
					counter++;
				}
			}
			if (IntersectsPoint(point, ringPoints[ringPoints.Count - 1], ringPoints[0])) {
				counter++;
			}
			return counter % 2 != 0;
		}

		public static bool Intersects(Point startPoint, Point endPoint, LinearRing ring) {
			Point[] points = ring.Points;
			if (points.Length == 0)
				return false;

			for (int i = 1; i < points.Length; i++) {
				if (IntersectsVector(startPoint, endPoint, points[i], points[i - 1])) {
					return true;
				}
			}
			if (IntersectsVector(startPoint, endPoint, points[points.Length - 1], points[0])) {
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns true if any edge of the polygon, including its closing edge, crosses any edge of
		/// the ring.
		/// </summary>
		public static bool Intersects(IList<Point> polygon, LinearRing ring) {
			Point[] ringPoints = ring.Points;
			// An empty polygon or an empty ring has no edges to cross.
			if (polygon.Count == 0 || ringPoints.Length == 0)
				return false;

			for (int i = 1; i < polygon.Count; i++) {
				Point end = polygon[i];
				Point start = polygon[i - 1];
				if (Intersects(end, start, ringPoints))
					return true;
			}

			// Closing edge of the polygon; skipped for a single point, which has no edges.
			if (polygon.Count > 1 && Intersects(polygon[polygon.Count - 1], polygon[0], ringPoints))
				return true;

			return false;
		}

		private static bool Intersects(Point start, Point end, Point[] ringPoints) {
			for (int i = 1; i < ringPoints.Length; i++) {
				if (IntersectsVector(start, end, ringPoints[i], ringPoints[i - 1])) {
					return true;
				}
			}

			if (IntersectsVector(start, end, ringPoints[ringPoints.Length - 1], ringPoints[0])) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// True when the edge spans point.X (half-open, so a shared vertex counts once) and the
		/// edge's height at point.X lies above the point. Vertical edges never pass the span check,
		/// so the division by zero is never reached for them.
		/// </summary>
		private static bool IntersectsPoint(Point point, Point point1, Point point2) {
			/*
             * Should intersect with point if:
             *  point is inside x range
             * and line is above point
            */
			double x0 = point2.X;
			double y0 = point2.Y;
			double x1 = point1.X;
			double y1 = point1.Y;

			return ((x0 < point.X && x1 >= point.X) || (x0 >= point.X && x1 < point.X)) && ((y0 - y1) / (x0 - x1) * (point.X - x1) + y1 > point.Y);
		}

		/// <summary>
		/// Asks if the two vectors intersect each other or if they are one single vector.
		/// The exception of the two vectors being the same is done in most geometries
		/// that have to cut 2-point overlapping lines into more detailed vectors.
		/// </summary>
		public static bool IntersectsVector(Point startV1, Point endV1, Point startV2, Point endV2) {
			// Slopes as doubles: a vertical segment gives an infinite slope, handled below.
			// Parallel or collinear segments, equal slopes within tolerance, always count as not
			// intersecting.
			double x;
			double y;
			double k1 = (endV1.Y - startV1.Y) / (endV1.X - startV1.X);
			double k2 = (endV2.Y - startV2.Y) / (endV2.X - startV2.X);
			if (FloatingPoint.AlmostEqual(k1, k2)) {
				return false;
			}
			//if y = k*x + n -> startY = k*startX + n, n = startY - k*startX
			if (double.IsInfinity(k1)) {
				x = startV1.X;
				double n2 = startV2.Y - k2 * startV2.X;
				y = k2 * x + n2;
			} else if (double.IsInfinity(k2)) {
				x = startV2.X;
				double n1 = startV1.Y - k1 * startV1.X;
				y = k1 * x + n1;
			} else {
				double n1 = startV1.Y - k1 * startV1.X;
				double n2 = startV2.Y - k2 * startV2.X;
				// Solving k1*x + n1 = k2*x + n2. Example: y = x and y = -x + 2 give x = (2 - 0) /
				// (1 - -1) = 1, y = 1.
				x = (n2 - n1) / (k1 - k2);
				y = k1 * x + n1;
			}
			// The crossing point of the infinite lines must lie within both segments' extents on
			// both axes; endpoints count as touching.
			if (x <= Math.Max(startV1.X, endV1.X) &&
			    x >= Math.Min(startV1.X, endV1.X) &&
			    x <= Math.Max(startV2.X, endV2.X) &&
			    x >= Math.Min(startV2.X, endV2.X) &&
			    y <= Math.Max(startV1.Y, endV1.Y) &&
			    y >= Math.Min(startV1.Y, endV1.Y) &&
			    y <= Math.Max(startV2.Y, endV2.Y) &&
			    y >= Math.Min(startV2.Y, endV2.Y)) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Uses bounding-box area, not ring area. The &gt;= means that with equal areas the last
		/// ring wins, and zero-area rings are still picked. With no rings the result is an all-zero
		/// box.
		/// </summary>
		public static BoundingBox FindLargestRingBounds(LinearRing[] rings) {
			double maxArea = 0;
			BoundingBox retVal = new BoundingBox(0d, 0d, 0d, 0d);
			foreach (var ring in rings) {
				BoundingBox newBox = ring.BoundingBox;
				if (newBox.Area >= maxArea) {
					maxArea = newBox.Area;
					retVal = newBox;
				}
			}
			return retVal;
		}

		public static BoundingBox FindLargestRingBounds(LinearRing[] rings, out int maxRingIndex) {
			double maxArea = 0;
			BoundingBox retVal = new BoundingBox(0d, 0d, 0d, 0d);
			// Stays -1 only when rings is empty.
			maxRingIndex = -1;
			for (int i = 0; i < rings.Length; i++) {
				LinearRing ring = rings[i];
				BoundingBox newBox = ring.BoundingBox;
				if (newBox.Area >= maxArea) {
					maxArea = newBox.Area;
					retVal = newBox;
					maxRingIndex = i;
				}
			}
			return retVal;
		}
	}
}
