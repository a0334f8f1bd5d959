/*
 * Wraps one point with a third coordinate. The constructor reads its record after the base, taking
 * the bounding box from the point. It is written back as that single record and counted in the
 * cache as a pointer plus the point.
 */
using System.Collections.Generic;
using System.IO;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Geometries
{
    [DoNotUseOutsideAssembly]
    internal class WKBPointZ : WKBGeometry
    {
        private PointZ point;

        /// <summary>
        /// The base receives PointZ, since static initialization completes before this constructor
        /// runs.
        /// </summary>
        public WKBPointZ(BinaryReader reader, bool readHeader) : base(reader, readHeader, wkbType)
        {
            point = new PointZ(reader);
            BoundingBox = point.BoundingBox;
        }
        protected override void WriteBytesCore(BinaryWriter writer)
        {
            point.WriteBytesCore(writer);
        }

        public PointZ Point => point;
        public override WKBType Type => wkbType;
        
        [DoNotUseOutsideAssembly]
        internal override IEnumerator<IGeometry> GetEnumerator()
        {
            // Exactly one geometry is yielded.
            yield return point;
        }

        protected override int ByteSizeCore => SizeOfPtr;
        protected override int SizeWithChildrenCore => ByteSizeCore + ((IDataCacheValueType)point).SizeWithChildren;

        private static WKBType wkbType = WKBType.PointZ;
    }
}
