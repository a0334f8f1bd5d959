/*
 * Multipolygon with Z values: after the header it reads a polygon count and then that many
 * polygons with Z, each preceded by its own header, and derives its bounding box from them. It
 * writes the polygons back in the same layout and reports one pointer plus the polygon sizes as
 * its memory size.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Geometries
{
	[DoNotUseOutsideAssemblyAttribute()]
	internal class WKBMultiPolygonZ : WKBGeometry
	{
		private static WKBType wkbType = WKBType.MultiPolygonZ;

		private WKBPolygonZ[] polygons;

		public WKBMultiPolygonZ(BinaryReader reader, bool readHeader) : base(reader, readHeader,
			WKBType.MultiPolygonZ)
		{
			// The count is unsigned and read from the stream; the polygons that follow are
			// consumed in order.
			uint count = reader.ReadUInt32();
			var items = new List<WKBPolygonZ>();

			for (uint i = 0; i < count; ++i)
			{
				// Each polygon is read with true, so every element carries a header.
				items.Add(new WKBPolygonZ(reader, true));
			}
			polygons = items.ToArray();
			// Runs only after polygons is set, since GetEnumerator reads it.
			BoundingBox = CreateBoundingBox(GetEnumerator());
		}

		public WKBPolygonZ[] Polygons
		{
			// The stored array itself is returned, not a copy.
			get { return polygons;}
		}

		protected override void WriteBytesCore(BinaryWriter writer)
		{
			writer.Write((uint)polygons.Length);
			// Mirrors the reading layout: count first, then each polygon with its header.
			for (uint i = 0; i < polygons.Length; ++i)
				polygons[i].WriteBytes(writer, true);
		}

		public override WKBType Type
		{
			get { return wkbType; }
		}

		[DoNotUseOutsideAssemblyAttribute()]
		internal override IEnumerator<IGeometry> GetEnumerator()
		{
			for (uint i = 0; i < polygons.Length; ++i)
				yield return polygons[i];
		}

		protected override int ByteSizeCore
		{
			get { return SizeOfPtr; }
		}

		protected override int SizeWithChildrenCore
		{
			get
			{
				var result = ByteSizeCore;
				// With no polygons the size is just SizeOfPtr.
				for (int i = 0; i < polygons.Length; i++)
					result += ((IDataCacheValueType)polygons[i]).SizeWithChildren;
				return result;
			}
		}
	}
}
