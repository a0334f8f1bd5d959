/*
 * Stands for a geometry with no content: it writes no bytes, enumerates no parts and reports zero
 * for both cache sizes. It can wrap a NullGeometry, or be read from a stream with the base
 * geometry type.
 */
using System.Collections.Generic;
using System.IO;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Geometries
{
    [DoNotUseOutsideAssembly]
    internal class WKBEmptyGeometry : WKBGeometry
    {
        private static WKBType wkbType;

        /// <summary>
        /// The parameterless form wraps a fresh NullGeometry through the geometry constructor.
        /// </summary>
        public WKBEmptyGeometry() : this(new NullGeometry()) { }
        
        public WKBEmptyGeometry(BinaryReader reader, bool readHeader) : base(reader, readHeader, WKBType.Geometry) { }

        public WKBEmptyGeometry(NullGeometry geometry) : base(geometry) { }

        public override WKBType Type => wkbType;
        protected override void WriteBytesCore(BinaryWriter writer) {}
        internal override IEnumerator<IGeometry> GetEnumerator()
        {
            yield break;
        } 

        protected override int ByteSizeCore => 0;
        protected override int SizeWithChildrenCore => 0;
    }
}
