/*
 * Provides line-segment geometry for hit testing: the distance from a point to the segment, and
 * intersection with another segment, an axis-aligned rectangle or a polygon. The constructor
 * precomputes the deltas, the bounding box and the slope-intercept form (k, y0), and marks
 * vertical segments with an infinite slope. The intersection tests rely on these cached values.
 * The rectangle test first rejects on bounding boxes, then accepts if an endpoint lies inside, and
 * finally tests each rectangle edge as its own Segment.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals
{
    internal class Segment
    {
        private PointF p1;
        private PointF p2;
        private float k;
        private bool vertical;
        private float y0;
        private readonly float dx;
        private readonly float dy;
        /// <summary>
        /// Horizontal or vertical segments give a bounding box of zero height or zero width.
        /// </summary>
        private RectangleF boundingRectangle;

        public Segment(PointF p1, PointF p2)
        {
            this.p1 = p1;
            this.p2 = p2;
            dx = p2.X - p1.X;
            dy = p2.Y - p1.Y;

            float left = Math.Min(p1.X, p2.X);
            float top = Math.Min(p1.Y, p2.Y);
            boundingRectangle = new RectangleF(left, top, Math.Max(p1.X, p2.X) - left, Math.Max(p1.Y, p2.Y) - top);

            // A vertical segment has no finite line equation. The slope and intercept hold
            // infinity values, and the vertical flag keeps later code from evaluating them, for
            // example for (2,1)-(2,5).
            if (dx == 0f)
            {
                k = float.PositiveInfinity;
                y0 = float.NegativeInfinity;
                vertical = true;
                return;
            }

            // For (0,1)-(2,5), k = 4/2 = 2 and y0 = 1 - 2*0 = 1.
            k = dy / dx;
            y0 = p1.Y - k * p1.X;
            vertical = false;
        }

        public PointF P1
        {
            get
            {
                return p1;
            }
        }

        public PointF P2
        {
            get
            {
                return p2;
            }
        }

        public double Length
        {
            get
            {
                return Magnitude(p1, p2);
            }
        }

        public bool IsValid
        {
            get
            {
                // This is true only when all four coordinates are finite and not NaN.
                return !float.IsInfinity(p1.X) && !float.IsNaN(p1.X)
                    && !float.IsInfinity(p1.Y) && !float.IsNaN(p1.Y)
                    && !float.IsInfinity(p2.X) && !float.IsNaN(p2.X)
                    && !float.IsInfinity(p2.Y) && !float.IsNaN(p2.Y);
            }
        }

        public bool Distance(PointF point, out float calculatedDistance)
        {
            // A zero length means both endpoints coincide, so the distance is measured to p1 and
            // is always reported.
            float length = (float)Math.Sqrt(dx * dx + dy * dy);
            calculatedDistance = 0f;
            if (length == 0f)
            {
                calculatedDistance = Magnitude(point, p1);
                return true;
            }

            // t is where the point projects onto the line, as a fraction of the segment. For p1
            // (0,0), p2 (10,0) and point (4,3), t = 40/100 = 0.4, the projection is (4,0) and the
            // distance is 3. Outside 0 to 1 the method returns false and the distance stays 0.
            float t = ((point.X - p1.X) * (p2.X - p1.X) + (point.Y - p1.Y) * (p2.Y - p1.Y)) / (length * length);
            if (t < 0f || t > 1f)
            {
                return false;
            }

            PointF projection = new PointF(p1.X + t * (p2.X - p1.X), p1.Y + t * (p2.Y - p1.Y));
            calculatedDistance = Magnitude(point, projection);
            return true;
        }

        public bool Intersection(RectangleF bounds)
        {
            // The cheap bounding-box check runs first so that most misses skip the edge tests.
            if (!bounds.IntersectsWith(boundingRectangle))
            {
                return false;
            }

            PointF bottomLeft = new PointF(bounds.Left, bounds.Bottom);
            PointF topLeft = new PointF(bounds.Left, bounds.Top);
            PointF topRight = new PointF(bounds.Right, bounds.Top);
            PointF bottomRight = new PointF(bounds.Right, bounds.Bottom);

            // An endpoint inside the rectangle is enough. Otherwise the segment can only hit the
            // rectangle by crossing one of its edges.
            if (bounds.Contains(P1) || bounds.Contains(P2))
            {
                return true;
            }

            // The four rectangle edges are tested with the segment-against-segment overload.
            if (Intersection(new Segment(bottomLeft, topLeft))
                || Intersection(new Segment(topLeft, topRight))
                || Intersection(new Segment(bottomRight, topRight))
                || Intersection(new Segment(bottomLeft, bottomRight)))
            {
                return true;
            }

            return false;
        }

        public bool Intersection(IList<PointF> bounds)
        {
            return PolygonCalculations.Intersects(P1, P2, bounds);
        }

        public bool Intersection(Segment segment)
        {
            Robustness.ValidateArgumentNotNull("Segment", segment);

            // Equal slopes, including two vertical segments that both have infinite k, are
            // reported as no intersection before any endpoint is compared.
            if (k == segment.k)
            {
                return false;
            }

            // Shared endpoints count as an intersection without further calculation.
            if (p1 == segment.p1 || p1 == segment.p2)
            {
                return true;
            }

            if (p2 == segment.p1 || p2 == segment.p2)
            {
                return true;
            }

            float x;
            // Finds the x where the two lines meet. A vertical segment fixes x at its own X, so
            // the other segment's line equation is used instead.
            if (vertical)
            {
                x = p1.X;
            }
            else if (segment.vertical)
            {
                x = segment.p1.X;
            }
            else
            {
                // For (0,0)-(4,4) with k=1, y0=0 and (0,4)-(4,0) with k=-1, y0=4, x = (4-0)/(1+1)
                // = 2, and the y below is 2.
                x = (segment.y0 - y0) / (k - segment.k);
            }

            // If x lies outside the x range of either segment, the crossing point is not on both
            // segments.
            if ((p1.X < x && p2.X < x)
                || (p1.X > x && p2.X > x)
                || (segment.p1.X < x && segment.p2.X < x)
                || (segment.p1.X > x && segment.p2.X > x))
            {
                return false;
            }

            float y;
            if (vertical)
            {
                // When this segment is vertical, its own equation uses infinite values, so y comes
                // from the other segment's line.
                y = segment.k * x + segment.y0;
            }
            else
            {
                y = k * x + y0;
            }

            // Only vertical segments need a y-range check. For a non-vertical segment, a point on
            // its line inside its x range is already on the segment.
            if (vertical)
            {
                if ((p1.Y < y && p2.Y < y) || (p1.Y > y && p2.Y > y))
                {
                    return false;
                }
            }

            if (segment.vertical)
            {
                if ((segment.p1.Y < y && segment.p2.Y < y) || (segment.p1.Y > y && segment.p2.Y > y))
                {
                    return false;
                }
            }

            return true;
        }

        private static float Magnitude(PointF p, PointF q)
        {
            float deltaX = q.X - p.X;
            float deltaY = q.Y - p.Y;
            return (float)Math.Sqrt(deltaX * deltaX + deltaY * deltaY);
        }
    }
}
