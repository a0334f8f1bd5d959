/*
 * Clips a polyline against a rectangle using Cohen-Sutherland outcodes and splits it into its
 * visible runs. The public Clip walks consecutive point pairs, clips each with the private Clip,
 * and joins the surviving pieces into point arrays. The private Clip classifies both endpoints
 * with GetLocation and moves an outside endpoint onto an edge with GetIntersection, repeating
 * until the pair is accepted or rejected. Y grows downward here, so Top is set for points whose Y
 * is below the rectangle's Top.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Components
{
    /// <summary>
    /// OutCode-based line clipping (Cohen-Sutherland algorithm).
    /// </summary>
    [DoNotUseOutsideAssembly]
    [SuppressMessage("Architecture", "CA1052:Static holder types should be Static or NotInheritable", Justification = "Auto-suppressed when moved from DxPUtilities")]
    internal static class CohenSutherland
    {
        /// <summary>
        /// Flags let one value hold both a horizontal and a vertical bit, e.g. Left|Top = 9 for a
        /// point beyond the upper-left corner.
        /// </summary>
        [Flags]
        internal enum Location
        {
            Inside = 0,
            Left = 1,
            Right = 2,
            Bottom = 4,
            Top = 8,
        }

        /// <summary>
        /// Runs lazily as an iterator, so nothing is clipped until the result is enumerated; pairs
        /// rejected entirely add nothing, and fewer than two points yield no arrays.
        /// </summary>
        internal static IEnumerable<PointF[]> Clip(PointF[] segments, RectangleF clipRegion)
        {
            var result = new List<PointF>();

            for (int i = 1; i < segments.Length; i++)
            {
                bool clippedEndPoint;
                var clippedSegment = Clip(segments[i - 1], segments[i], clipRegion, out clippedEndPoint);

                if (clippedSegment != null)
                {
                    // The start point is added only when a run begins; otherwise it equals the
                    // previous segment's end, which is already in the list.
                    if (result.Count == 0)
                    {
                        result.Add(clippedSegment.Item1);
                    }

                    result.Add(clippedSegment.Item2);

                    // A clipped end means the line leaves the rectangle here, so the run is closed
                    // and the next visible piece starts a new array.
                    if (clippedEndPoint)
                    {
                        yield return result.ToArray();
                        result = new List<PointF>();
                    }
                }
            }

            if (result.Count > 0)
            {
                yield return result.ToArray();
            }
        }

        /// <summary>
        /// clippedEndPoint reports that p2 was moved onto an edge; it can be set even if the pair
        /// is later rejected, but then the result is null and the caller ignores the flag.
        /// </summary>
        private static Tuple<PointF, PointF> Clip(PointF p1, PointF p2, RectangleF clipRegion, out bool clippedEndPoint)
        {
            Location loc1 = GetLocation(p1, clipRegion);
            Location loc2 = GetLocation(p2, clipRegion);
            bool accepted = false;

            clippedEndPoint = false;

            // Each pass moves one outside point onto an edge line, p1 before p2, and recomputes
            // its outcode until both are inside or both share an outside bit.
            while (true)
            {
                // Logic table
                // a b a|b a&b OutCode
                // 0 0  0   0   accept
                // 0 1  1   0   recalculate
                // 1 1  1   1   reject
                if ((loc1 | loc2) == 0)
                {
                    accepted = true;
                    break;
                }
                else if ((loc1 & loc2) > 0)
                {
                    break;
                }
                else
                {
                    if (loc1 > 0)
                    {
                        p1 = GetIntersection(clipRegion, p1, p2, loc1);
                        loc1 = GetLocation(p1, clipRegion);
                    }
                    else if (loc2 > 0)
                    {
                        p2 = GetIntersection(clipRegion, p1, p2, loc2);
                        loc2 = GetLocation(p2, clipRegion);
                        clippedEndPoint = true;
                    }
                }
            }

            if (accepted)
            {
                return new Tuple<PointF, PointF>(p1, p2);
            }

            // Reject
            return null;
        }

        /// <summary>
        /// With region (0,0,10,10), the point (-2,12) gives Left|Bottom and (5,5) gives Inside; a
        /// point exactly on an edge counts as inside.
        /// </summary>
        private static Location GetLocation(PointF pt, RectangleF clipRegion)
        {
            Location outCode = Location.Inside;

            if (pt.X < clipRegion.Left)
            {
                outCode |= Location.Left;
            }
            else if (pt.X > clipRegion.Right)
            {
                outCode |= Location.Right;
            }

            if (pt.Y < clipRegion.Top)
            {
                outCode |= Location.Top;
            }
            else if (pt.Y > clipRegion.Bottom)
            {
                outCode |= Location.Bottom;
            }

            return outCode;
        }

        /// <summary>
        /// Edges are tried in the order Top, Bottom, Right, Left, sliding the point along the line
        /// through p1 and p2. Example: region (0,0,10,10), p1 (-5,5), p2 (5,5), Left: y = 5 +
        /// (0/10)*5 = 5, giving (0,5).
        /// </summary>
        private static PointF GetIntersection(RectangleF clipRegion, PointF p1, PointF p2, Location location)
        {
            float deltaX = p2.X - p1.X;
            float deltaY = p2.Y - p1.Y;

            if (location.HasFlag(Location.Top))
            {
                return new PointF(p1.X + (deltaX / deltaY) * (clipRegion.Top - p1.Y), clipRegion.Top);
            }

            if (location.HasFlag(Location.Bottom))
            {
                return new PointF(p1.X + (deltaX / deltaY) * (clipRegion.Bottom - p1.Y), clipRegion.Bottom);
            }

            if (location.HasFlag(Location.Right))
            {
                return new PointF(clipRegion.Right, p1.Y + (deltaY / deltaX) * (clipRegion.Right - p1.X));
            }

            if (location.HasFlag(Location.Left))
            {
                return new PointF(clipRegion.Left, p1.Y + (deltaY / deltaX) * (clipRegion.Left - p1.X));
            }

            // Reached only for Inside; the private Clip calls this only with a nonzero outcode.
            throw new InvalidOperationException("Location.Inside not valid location parameter");
        }
    }
}
