/*
 * Holds a ring of points carrying both extra coordinates. It is read from a stream as a uint32
 * count plus point records and written back in that order. The bounding box is built right after
 * the points are read, by passing them as geometries to WKBGeometry.CreateBoundingBox. IsClockwise
 * and the cache size members reuse the stored array.
 */
using System.Collections.Generic;
using System.IO;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Geometries 
{
    [DoNotUseOutsideAssembly]
    internal struct LinearRingZM : IGeometry, IDataCacheValueType
    {
        /// <summary>
        /// Points exposes this array without copying, so struct copies and callers all see the same
        /// elements.
        /// </summary>
        private readonly PointZM[] points;

        public BoundingBox BoundingBox;

        public LinearRingZM(BinaryReader reader)
        {
            var length = reader.ReadUInt32();
            var pointList = new List<PointZM>();
            for (uint index = 0; index < length; ++index)
            {
                var point = new PointZM(reader);
                pointList.Add(point);
            }
            points = pointList.ToArray();

            BoundingBox = WKBGeometry.CreateBoundingBox(GetEnumerator(points));
        }

        public void WriteBytesCore(BinaryWriter writer)
        {
            writer.Write((uint)points.Length);
            for (uint i = 0; i < points.Length; ++i)
            {
                points[i].WriteBytesCore(writer);
            }
        }

        public PointZM[] Points
        {
            get { return points; }
        }

        BoundingBox IGeometry.BoundingBox => BoundingBox;

        static IEnumerator<IGeometry> GetEnumerator(PointZM[] points)
        {
            for (uint i = 0; i < points.Length; ++i)
            {
                yield return (IGeometry)points[i];
            }
        }

        [DoNotUseOutsideAssembly]
        internal bool IsClockwise
        {
            get 
            {
                var sum = 0.0;

                // Only X and Y enter the shoelace sum. For (0,0),(0,1),(1,1),(0,0) the sum is -1,
                // which is below zero, so the ring is clockwise.
                for (var i = 0; i < points.Length-1; ++i)
                    sum += points[i].X * points[i + 1].Y - points[i + 1].X * points[i].Y;

                // When there are fewer than two points the sum remains 0, giving false.
                return sum < 0.0; 
            }
        }

        int IDataCacheValueType.ByteSize => 16;

        bool IDataCacheValueType.Immutable => true;

        int IDataCacheValueType.SizeWithChildren
        {
            get
            {
                // This adds 16 for the struct, the box when it is not null, and each point's size.
                var size = ((IDataCacheValueType)this).ByteSize;
                size += BoundingBox != null ? ((IDataCacheValueType)BoundingBox).SizeWithChildren : 0;
                foreach (var p in points)
                    size += ((IDataCacheValueType)p).SizeWithChildren;
                return size;
            }
        }
    }
}
