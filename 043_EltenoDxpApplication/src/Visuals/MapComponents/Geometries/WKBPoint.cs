/*
 * Wraps a single two-dimensional point. It is read from a stream or copied from a PointGeometry,
 * and written back as that point's record alone. Its intersection tests use the base CenterPoint
 * rather than the stored point.
 */
using System.Collections.Generic;
using System.IO;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Geometries
{
    [DoNotUseOutsideAssembly]
    internal class WKBPoint : WKBGeometry
    {
        private Point point;

        public WKBPoint(BinaryReader reader, bool readHeader) : base(reader, readHeader, wkbType)
        {
            point = new Point(reader);
            // When reading from a stream, the box is taken from the point itself.
            BoundingBox = point.BoundingBox;
        }

        /// <summary>
        /// This form copies X and Y into a new Point.
        /// </summary>
        public WKBPoint(PointGeometry geometry) : base(geometry)
        {
            this.point = new Point(geometry.X, geometry.Y);
        }

        public Point Point => point;

        protected override void WriteBytesCore(BinaryWriter writer)
        {
            point.WriteBytesCore(writer);
        }

        public override WKBType Type => wkbType;
        
        [DoNotUseOutsideAssembly]
        internal override IEnumerator<IGeometry> GetEnumerator()
        {
            yield return point;
        }

        protected override int ByteSizeCore => SizeOfPtr;
        protected override int SizeWithChildrenCore => ByteSizeCore + ((IDataCacheValueType)point).SizeWithChildren;

        public override bool Intersects(IList<Point> polygon, BoundingBox bounds)
        {
            // The bounds argument is not consulted; the result depends only on whether CenterPoint
            // lies in the polygon.
            return GeometryCalculations.Contains(CenterPoint, polygon);
        }

        public override bool Intersects(BoundingBox bounds)
        {
            // Both axes must contain CenterPoint; the Y range is checked only when X matches.
            if (bounds.X.Contains(CenterPoint.X))
                return bounds.Y.Contains(CenterPoint.Y);
            return false;
        }

        private static WKBType wkbType = WKBType.Point;
    }
}
