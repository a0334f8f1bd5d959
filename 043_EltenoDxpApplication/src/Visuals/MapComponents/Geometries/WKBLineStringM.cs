/*
 * Carries a line string of measured points, read as a uint32 count followed by that many point
 * records. WriteBytesCore writes the same layout. Once the points are read, the bounding box is
 * built from the enumerator over them. The cache size is the pointer size plus each point's size.
 */
using System.Collections.Generic;
using System.IO;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Geometries
{
    [DoNotUseOutsideAssembly]
    internal class WKBLineStringM : WKBGeometry
    {
        private readonly PointM[] points;
        
        /// <summary>
        /// The static wkbType is initialized before construction, so the base receives LineStringM.
        /// </summary>
        public WKBLineStringM(BinaryReader reader, bool readHeader) : base(reader, readHeader, wkbType)
        {
            var length = reader.ReadUInt32();
            var pointList = new List<PointM>();
            for (uint index = 0; index < length; ++index)
            {
                pointList.Add(new PointM(reader));
            }
            points = pointList.ToArray();

            // GetEnumerator yields the points in stored order, one geometry each.
            BoundingBox = WKBGeometry.CreateBoundingBox(GetEnumerator());
        }
        
        public PointM[] Points => points;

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
                // For three points this gives SizeOfPtr plus three point sizes.
                var size = ByteSizeCore;
                foreach (var p in points)
                    size += ((IDataCacheValueType)p).SizeWithChildren;
                return size;
            }
        }

        private static WKBType wkbType = WKBType.LineStringM;
    }
}
