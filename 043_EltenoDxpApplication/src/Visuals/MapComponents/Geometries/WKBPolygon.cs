using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Elteno.Dxp.Application.Visuals.MapComponents.Rendering;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Geometries
{
    /// <summary>
    /// Represents a polygon.
    /// </summary>
    [DoNotUseOutsideAssembly]
    class WKBPolygon : WKBGeometry
    {
        /// <summary>
        /// Shared by every instance and returned by Type, so all polygons report the same geometry
        /// kind.
        /// </summary>
        private static WKBType wkbType = WKBType.Polygon;

        /// <summary>
        /// The width and height of the bitmap used for intermediate calculations of the polygon.
        /// </summary>
        private const int Side = 39;

        /// <summary>
        /// Built once on first use. With PublicationOnly, several threads may each build the list,
        /// but only one result is kept. Each entry pairs a radius with an (x, y) offset.
        /// </summary>
        private static readonly Lazy<List<Pair<int, Pair<int, int>>>> pointsToTest = new Lazy<List<Pair<int, Pair<int, int>>>>(GetPointsToTest, LazyThreadSafetyMode.PublicationOnly);

        private LinearRing[] rings;
        private readonly Lazy<Point> cachedCenterPoint;

        /// <summary>
        /// Constructs a new instance of the <see cref="WKBPolygon"/> class. 
        /// </summary>
        /// <param name="reader">A <see cref="BinaryReader"/> from which to read Well Known Binary data.</param>
        /// <param name="readHeader">Whether to read the WKB header or not while creating the <see cref="WKBPolygon"/>, i.e. whether the
        /// polygon object's as well as its children's headers have last been handled outside the build process or not.
        /// </param>
        public WKBPolygon(BinaryReader reader, bool readHeader) : base(reader, readHeader, WKBType.Polygon)
        {
            // The ring count is read straight after the header. The rings follow one after
            // another, so reading order must match the order they were written in.
            uint numRings = reader.ReadUInt32();
            var ringList = new List<LinearRing>();

            for (uint currentRing = 0; currentRing < numRings; currentRing++)
            {
                ringList.Add(new LinearRing(reader));
            }
            rings = ringList.ToArray();
            // The box is built only from the rings read above, so it has to come after the array
            // is filled.
            BoundingBox = CreateBoundingBox(GetEnumerator());
            // The centre is computed lazily, because it draws a bitmap and scans every pixel. Once
            // computed, it is cached for the life of the instance.
            cachedCenterPoint = new Lazy<Point>(CalculateCenterPoint, LazyThreadSafetyMode.PublicationOnly);
        }

        /// <summary>
        /// Constructs a new instance of <see cref="WKBPolygon"/> from another <see cref="PolygonGeometry"/> instance.
        /// </summary>
        /// <param name="geometry">The <see cref="PolygonGeometry"/> from which to construct this <see cref="WKBPolygon"/> instance.</param>
        public WKBPolygon(PolygonGeometry geometry) : base(geometry)
        {
            rings = new LinearRing[geometry.Polygons.Length];
            for (int i = 0; i < geometry.Polygons.Length; i++)
            {
                // Each entry of Polygons becomes one ring, in the same order. Index 0 is what
                // ExteriorRing and GetInteriorRing treat as the exterior.
                Pair<double, double>[] pointCoords = geometry.Polygons[i];
                Point[] points = new Point[pointCoords.Length];

                for (int pc = 0; pc < pointCoords.Length; pc++)
                {
                    points[pc] = new Point(pointCoords[pc].First, pointCoords[pc].Second);
                }

                rings[i] = new LinearRing(points);
            }
            cachedCenterPoint = new Lazy<Point>(CalculateCenterPoint, LazyThreadSafetyMode.PublicationOnly);
        }

        /// <summary>
        /// Gets the rings comprising this <see cref="WKBPolygon"/> instance.
        /// </summary>
        public LinearRing[] Rings
        {
            get { return rings; }
        }

        /// <summary>
        /// The point nearest the middle of the polygon bounding box that is inside the geometry bounds.
        /// </summary>
        public override Point CenterPoint
        {
            get { return cachedCenterPoint.Value; }
        }

        /// <summary>
        /// Builds offsets on eight rays 45 degrees apart, for radii 0 to 19, ordered by the
        /// smallest radius at which each offset first appears. The casts truncate, so for example
        /// radius 3 at 45 degrees gives (2, 2). An offset already reached at a smaller radius keeps
        /// that smaller radius.
        /// </summary>
        private static List<Pair<int, Pair<int, int>>> GetPointsToTest()
        {
            Dictionary<Pair<int, int>, int> edgePoints = new Dictionary<Pair<int, int>, int>();
            for (int radius = 0; radius <= 19; radius++)
            {
                const double angleSpacing = Math.PI / 4;
                for (double angle = 0; angle < Math.PI * 2; angle += angleSpacing)
                {
                    int x = (int)(radius * Math.Cos(angle));
                    int y = (int)(radius * Math.Sin(angle));
                    Pair<int, int> candidate = Pair.Create(x, y);
                    if (!edgePoints.ContainsKey(candidate))
                    {
                        edgePoints.Add(candidate, radius);
                    }
                }
            }

            var points = new List<Pair<int, Pair<int, int>>>();

            // Dictionary enumeration order is not sorted, so the values are regrouped radius by
            // radius. This makes the list ascending by radius, which GetMaxRadiusAroundPoint
            // depends on for its early exit.
            for (int r = 0; r <= 19; r++)
            {
                foreach (KeyValuePair<Pair<int, int>, int> kvp in edgePoints)
                {
                    if (kvp.Value == r)
                    {
                        points.Add(Pair.Create(r, kvp.Key));
                    }
                }
            }

            return points;
        }

        /// <summary>
        /// Returns the radius of the first tested offset that falls outside the grid or on a pixel
        /// whose green byte differs from the colour's red value. Returns Side if every offset is
        /// inside. The centre pixel has radius 0, so a background pixel scores 0.
        /// </summary>
        private static int GetMaxRadiusAroundPoint(byte[] bitmapPixelData, int x, int y, System.Drawing.Color foregroundColor)
        {
            int compareValue = foregroundColor.R;

            // All points that should be tested are sorted by distance, them this method can be
            // used to find the first one outside the polygon.
            // This to not always have to go out to full radius when testing points.
            foreach (Pair<int, Pair<int, int>> test in pointsToTest.Value)
            {
                int cx = x + test.Second.First;
                int cy = y + test.Second.Second;

                if (cx < 0 || cx >= Side || cy < 0 || cy >= Side)
                {
                    return test.First;
                }
                // Each pixel takes four bytes, and offset +1 reads the second byte of the pixel.
                // Comparing it with R works only because the fill colour is black, where every
                // channel is 0.
                if (bitmapPixelData[((cy * Side) + cx) * 4 + 1] != compareValue)
                {
                    return test.First;
                }
            }
            return Side;
        }

        /// <summary>
        /// Determines whether this Well-Known-Binary encloses the given <paramref name="point"/>, i.e. whether an odd number
        /// of the polygon's rings contain the point.
        /// </summary>
        /// <param name="point">The point in question.</param>
        /// <returns>Whether this Well-Known-Binary encloses the given <paramref name="point"/>.</returns>
        public override bool Encloses(Point point)
        {
            // Counts the rings that contain the point, so a point inside the exterior ring and one
            // hole gives 2, which is even, so the point is outside.
            int result = 0;
            for (int i = 0; i < rings.Length; i++)
            {
                if (GeometryCalculations.Contains(point, rings[i]))
                {
                    result++;
                }
            }
            return result % 2 == 1;
        }

        /// <summary>
        /// Determines whether this instance intersects the given <paramref name="bounds"/>.
        /// </summary>
        /// <param name="bounds">The bounds in question.</param>
        /// <returns>Whether this instance intersects the given <paramref name="bounds"/>.</returns>
        public override bool Intersects(BoundingBox bounds)
        {
            for (int i = 0; i < rings.Length; i++)
            {
                // A ring counts as a hit at once if its box overlaps the bounds and lies within
                // the bounds along one full axis.
                if (rings[i].BoundingBox.GetIntersection(bounds).Area != 0)
                {
                    if (rings[i].BoundingBox.X.Low >= bounds.X.Low && rings[i].BoundingBox.X.High <= bounds.X.High ||
                        rings[i].BoundingBox.Y.Low >= bounds.Y.Low && rings[i].BoundingBox.Y.High <= bounds.Y.High)
                    {
                        return true;
                    }
                }
            }
            // If any corner of the bounds lies inside the polygon, the shapes overlap even when no
            // ring edge crosses the bounds.
            if (Encloses(new Point(bounds.X.Low, bounds.Y.Low)) ||
                Encloses(new Point(bounds.X.High, bounds.Y.Low)) ||
                Encloses(new Point(bounds.X.High, bounds.Y.High)) ||
                Encloses(new Point(bounds.X.Low, bounds.Y.High)))
            {
                return true;
            }
            // Last check: each side of the bounds is tested against every ring, to catch edges
            // that cross while no corner is enclosed.
            for (int i = 0; i < rings.Length; i++)
            {
                if (GeometryCalculations.Intersects(new Point(bounds.X.Low, bounds.Y.Low), new Point(bounds.X.Low, bounds.Y.High), rings[i])
                    || GeometryCalculations.Intersects(new Point(bounds.X.High, bounds.Y.Low), new Point(bounds.X.High, bounds.Y.High), rings[i])
                    || GeometryCalculations.Intersects(new Point(bounds.X.Low, bounds.Y.Low), new Point(bounds.X.High, bounds.Y.Low), rings[i])
                    || GeometryCalculations.Intersects(new Point(bounds.X.Low, bounds.Y.High), new Point(bounds.X.High, bounds.Y.High), rings[i]))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Determines whether this instance intersects the given <paramref name="polygon"/> and the <paramref name="bounds"/> used to calculate it.
        /// </summary>
        /// <param name="polygon">The polygon in question.</param>
        /// <param name="bounds">The bounds of the polygon in question.</param>
        /// <returns>Whether this instance intersects the polygon and the bounds.</returns>
        public override bool Intersects(IList<Point> polygon, BoundingBox bounds)
        {
            for (int i = 0; i < rings.Length; i++)
            {
                if (rings[i].BoundingBox.GetIntersection(bounds).Area != 0)
                {
                    // Hit when the ring's box spans the bounds along one axis and fits inside them
                    // along the other, so the two boxes form a cross.
                    if (rings[i].BoundingBox.X.Low >= bounds.X.Low && rings[i].BoundingBox.X.High <= bounds.X.High &&
                        rings[i].BoundingBox.Y.Low <= bounds.Y.Low && rings[i].BoundingBox.Y.High >= bounds.Y.High ||
                        rings[i].BoundingBox.Y.Low >= bounds.Y.Low && rings[i].BoundingBox.Y.High <= bounds.Y.High &&
                        rings[i].BoundingBox.X.Low <= bounds.X.Low && rings[i].BoundingBox.X.High >= bounds.X.High)
                    {
                        return true;
                    }

                    // Test if the polygon completely encloses this rings bounds.
                    if (GeometryCalculations.Contains((rings[i]).Points[0], polygon))
                    {
                        return true;
                    }
                }
            }
            // Covers the case where the lasso lies entirely inside this polygon: one enclosed
            // lasso vertex is enough.
            foreach (Point current in polygon)
            {
                if (Encloses(current))
                {
                    return true;
                }
            }
            for (int i = 0; i < rings.Length; i++)
            {
                if (GeometryCalculations.Intersects(polygon, rings[i]))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Writes the parameters of this instance in to the stream encapsulated by the given <paramref name="writer"/>.
        /// </summary>
        /// <param name="writer">The writer to use for writing the parameters.</param>
        protected override void WriteBytesCore(BinaryWriter writer)
        {
            // The ring count is written before the rings, mirroring the order in which the reader
            // constructor reads them.
            writer.Write((uint)rings.Length);
            for (uint i = 0; i < rings.Length; i++)
            {
                rings[i].WriteBytesCore(writer);
            }
        }

        /// <summary>
        /// Gets the type of this <see cref="WKBGeometry"/> instance.
        /// </summary>
        public override WKBType Type
        {
            get
            {
                return wkbType;
            }
        }

        /// <summary>
        /// Gets an enumerator returning sub-geometries. It's used to validate this instances cache size.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal override IEnumerator<IGeometry> GetEnumerator()
        {
            for (uint i = 0; i < rings.Length; i++)
            {
                yield return rings[i];
            }
        }

        /// <summary>
        /// Gets the number of bytes that this object would have if it were
        /// written to a byte stream only taking in to account the cache size
        /// of its filed members and not its inherited cache size or the cache size
        /// of any child objects. The byte number includes overhead such as .NET object 
        /// headers, and also takes into account memory alignment (for example, a bool 
        /// may be stored as a 32-bit value for proper memory alignment).
        /// </summary>
        protected override int ByteSizeCore
        {
            // Only the reference to the ring array is counted here. The rings themselves are added
            // in SizeWithChildrenCore.
            get { return SizeOfPtr; }
        }

        /// <summary>
        /// Gets the size of this object plus all referenced objects
        /// within this object's object graph.  This operation should be O ( N log N ) where N is the numbere 
        /// of objects in this object's object graph, where size of each object is specified by <see cref="ByteSizeCore"/>.
        /// </summary>
        protected override int SizeWithChildrenCore
        {
            get
            {
                int result = ByteSizeCore;
                for (int i = 0; i < rings.Length; i++)
                {
                    result += ((IDataCacheValueType)rings[i]).SizeWithChildren;
                }
                return result;
            }
        }

        /// <summary>
        /// Gets the exterior ring of this <see cref="WKBPolygon"/> instance.
        /// </summary>
        public LinearRing ExteriorRing
        {
            // Assumes at least one ring. With zero rings this throws IndexOutOfRangeException.
            get { return rings[0]; }
        }

        /// <summary>
        /// Gets the number of interior rings of this polygon.
        /// </summary>
        public int InteriorRingCount
        {
            get { return rings.Length - 1; }
        }

        /// <summary>
        /// Gets the interior ring with the given <paramref name="index"/>.
        /// </summary>
        /// <param name="index">The index of the interior ring to return.</param>
        /// <returns>An interior ring.</returns>
        public LinearRing GetInteriorRing(int index)
        {
            // Interior ring indices are shifted by one to skip the exterior ring, so index 0
            // returns rings[1].
            return rings[index + 1];
        }

        /// <summary>
        /// Gets a list of all the interior rings in this polygon.
        /// </summary>
        /// <returns>The interior rings in this polygon.</returns>
        public LinearRing[] GetInteriorRings()
        {
            return rings;
        }

        /// <summary>
        /// Renders the largest ring in black on white into a 39 by 39 grid, then picks the pixel
        /// with the most room around it, slightly favouring the grid centre. The chosen pixel is
        /// then mapped back into the ring's bounding box.
        /// </summary>
        private Point CalculateCenterPoint()
        {
            int index;
            GeometryCalculations.FindLargestRingBounds(rings, out index);
            // An index of -1 means no ring qualified, so an empty ring is drawn instead.
            LinearRing largestRing = index == -1 ? LinearRing.CreateEmpty() : rings[index];
            var pixels = new byte[Side * Side * 4];

            // The buffer is pinned so the bitmap can draw straight into it through its address. It
            // stays pinned until the finally block, after the scan is done.
            GCHandle pinnedArray = GCHandle.Alloc(pixels, GCHandleType.Pinned);
            try
            {
                System.Drawing.Color fillColor = System.Drawing.Color.Black;
                System.Drawing.Color bgColor = System.Drawing.Color.White;

                // The stride is Side * 4 because each 32bpp ARGB pixel takes four bytes, with no
                // row padding.
                using (SfBitmap bitmap = new SfBitmap(Side, Side, Side * 4, SfPixelFormat.Format32bppArgb, pinnedArray.AddrOfPinnedObject()))
                {
                    using (SfGraphics g = SfGraphics.FromImage(bitmap))
                    using (SfPen pen = new SfPen(System.Drawing.Color.Black))
                    using (SfSolidBrush brush = new SfSolidBrush(System.Drawing.Color.Black))
                    {
                        RenderableGeometry geometry = RenderableGeometryFactory.CreateSpecialFromWKBPolygon(largestRing, Side);
                        // Anti-aliasing is off so every pixel is pure black or pure white. Grey
                        // edge pixels would fail the exact byte comparison.
                        g.SmoothingMode = SfSmoothingMode.None;
                        g.Clear(bgColor);
                        geometry.Render(g, pen, brush, fillColor, 1, fillColor);
                    }
                    if (GraphicsFactory.IsRunningLibGdiPlus)
                    {
                        // Trigger ToImage for LibGdiPlus.
                        SfBitmapData result = bitmap.LockBits(SfImageLockMode.WriteOnly, SfPixelFormat.Format32bppArgb);
                        bitmap.UnlockBits(result);
                    }
                }

                int bestx = 0;
                int besty = 0;
                double best = -1;

                for (int y = 0; y < Side; y++)
                {
                    for (int x = 0; x < Side; x++)
                    {
                        double radius = GetMaxRadiusAroundPoint(pixels, x, y, fillColor);
                        // Only pixels with at least one free step get the centre bias. Background
                        // pixels stay at 0, so any interior pixel beats them.
                        if (radius >= 1)
                        {
                            // Offsets are scaled to the range -1 to 1 across the grid. The bias
                            // 1.5 - distance is 1.5 at the middle and about 0.09 at a corner,
                            // where the distance is about 1.41.
                            double dist = x - (Side / 2d);
                            dist /= (Side / 2d);

                            double dist2 = y - (Side / 2d);
                            dist2 /= (Side / 2d);

                            double manhattanDistance = Math.Sqrt(dist * dist + dist2 * dist2);
                            radius += 1.5 - manhattanDistance;
                        }
                        // The comparison is strict, so on ties the first pixel in row-major order
                        // wins. best starts at -1, so pixel (0, 0) is chosen when nothing scores
                        // higher.
                        if (radius > best)
                        {
                            best = radius;
                            bestx = x;
                            besty = y;
                        }
                    }
                }

                // The +0.5 targets the pixel's centre. For example, pixel 19 gives 19.5 / 39 =
                // 0.5, which is the middle of the box.
                double xx = (bestx + 0.5) / Side;
                double yy = (besty + 0.5) / Side;
                // Linear interpolation between the box edges, so 0 maps to Low and 1 maps to High.
                double centerX = largestRing.BoundingBox.X.Low * (1 - xx) + (largestRing.BoundingBox.X.High * xx);
                double centerY = largestRing.BoundingBox.Y.Low * (1 - yy) + (largestRing.BoundingBox.Y.High * yy);

                return new Point(centerX, centerY);
            }
            finally
            {
                pinnedArray.Free();
            }
        }
    }
}
