/*
 * Wraps one point with both extra coordinates. The constructor reads the record after the base and
 * takes the bounding box from it. It is written back unchanged, and the cache size is a pointer
 * plus the point's size.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Geometries 
{
    [DoNotUseOutsideAssembly]
    internal class WKBPointZM : WKBGeometry
    {
        private PointZM point;

        /// <summary>
        /// The static wkbType already holds PointZM when it is passed to the base.
        /// </summary>
        public WKBPointZM(BinaryReader reader, bool readHeader) : base(reader, readHeader, wkbType)
        {
            point = new PointZM(reader);
            BoundingBox = point.BoundingBox;
        }

        public PointZM Point => point;

        protected override void WriteBytesCore(BinaryWriter writer)
        {
            point.WriteBytesCore(writer);
        }

        public override WKBType Type => wkbType;
        
        [DoNotUseOutsideAssembly]
        internal override IEnumerator<IGeometry> GetEnumerator()
        {
            // The enumerator yields exactly one part, the point.
            yield return point;
        }

        protected override int ByteSizeCore => SizeOfPtr;
        protected override int SizeWithChildrenCore => ByteSizeCore + ((IDataCacheValueType)point).SizeWithChildren;

        private static WKBType wkbType = WKBType.PointZM;
    }
}
