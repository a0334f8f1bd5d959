/*
 * Carries a two-dimensional line string. It is read as a uint32 count followed by point records,
 * or built from a LineGeometry, and written back by WriteBytesCore as count then points. After
 * reading, the bounding box comes from the enumerated points. Both Intersects overloads look only
 * at vertices, never at the segments between them.
 */
using System.Collections.Generic;
using System.IO;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Geometries
{
    [DoNotUseOutsideAssembly]
    internal class WKBLineString : WKBGeometry
    {
        private readonly Point[] points;

        /// <summary>
        /// The static wkbType is initialized before any instance is built, so passing it to the
        /// base constructor is valid even though the field is declared last.
        /// </summary>
        public WKBLineString(BinaryReader reader, bool readHeader) : base(reader, readHeader, wkbType)
        {
            var length = reader.ReadUInt32();
            var pointList = new List<Point>();
            for (uint index = 0; index < length; ++index)
            {
                pointList.Add(new Point(reader));
            }
            points = pointList.ToArray();

            BoundingBox = CreateBoundingBox(GetEnumerator());
        }

        /// <summary>
        /// This form copies each First and Second pair into a new Point, so later changes to the
        /// source line do not reach this array.
        /// </summary>
        public WKBLineString(LineGeometry line) : base(line)
        {
            points = new Point[line.Points.Length];
            for (var index = 0; index < line.Points.Length; ++index)
            {
                // Each pair's First value becomes X and its Second value becomes Y.
                points[index] = new Point(line.Points[index].First, line.Points[index].Second);
            }
        }

        public Point[] Points => points;

        protected override void WriteBytesCore(BinaryWriter writer)
        {
            writer.Write((uint)points.Length);
            for (uint i = 0; i < points.Length; ++i)
            {
                points[i].WriteBytesCore(writer);
            }
        }

        public override WKBType Type => wkbType;
        
        [DoNotUseOutsideAssembly]
        internal override IEnumerator<IGeometry> GetEnumerator()
        {
            for (uint i = 0; i < points.Length; ++i)
            {
                yield return points[i];
            }
        }

        protected override int ByteSizeCore => SizeOfPtr;
        protected override int SizeWithChildrenCore
        {
            get
            {
                // The base pointer size is counted first, then each point's own size is added.
                var size = ByteSizeCore;
                foreach (var p in points)
                    size += ((IDataCacheValueType)p).SizeWithChildren;
                return size;
            }
        }

        public override bool Intersects(IList<Point> polygon, BoundingBox bounds)
        {
            // The box test comes first: if no vertex lies in bounds, the polygon test is skipped
            // and the result is false.
            if (Intersects(bounds))
            {
                foreach (var point in points)
                {
                    // The result is true as soon as one vertex lies inside the polygon.
                    if (GeometryCalculations.Contains(point, polygon))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// This returns true if any vertex falls within both the X and Y ranges of bounds; with no
        /// points it returns false.
        /// </summary>
        public override bool Intersects(BoundingBox bounds)
        {
            foreach (var point in points)
            {
                if (bounds.X.Contains(point.X) && bounds.Y.Contains(point.Y))
                    return true;
            }
            return false;
        }

        private static WKBType wkbType = WKBType.LineString;
    }
}
