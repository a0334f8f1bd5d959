/*
 * Holds a TIN geometry as an array of WKBPolygon faces. A uint count is read from a BinaryReader,
 * followed by that many faces, each with its own header. WriteBytesCore writes the count and then
 * each face with a header, mirroring the read. GetEnumerator supplies the faces to
 * CreateBoundingBox in array order.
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
	internal class WKBTin: WKBGeometry
	{
		private static WKBType wkbType = WKBType.Tin;
		private WKBPolygon[] polygons;

		public WKBTin(BinaryReader reader, bool readHeader)
			: base(reader, readHeader, wkbType)
		{
			uint count = reader.ReadUInt32();
			var items = new List<WKBPolygon>();
			for (int i = 0; i < count; i++)
			{
				items.Add(new WKBPolygon(reader, true));
			}
			this.polygons = items.ToArray();
			// Comes after the polygons assignment, since GetEnumerator walks that array.
			this.BoundingBox = CreateBoundingBox(this.GetEnumerator());
		}

		protected override void WriteBytesCore(BinaryWriter writer)
		{
			writer.Write((uint)this.polygons.Length);
			for (uint i = 0; i < this.polygons.Length; i++)
			{
				this.polygons[i].WriteBytes(writer, true);
			}
		}

		public override WKBType Type
		{
			get
			{
				return wkbType;
			}
		}

		[DoNotUseOutsideAssembly]
		internal override IEnumerator<IGeometry> GetEnumerator()
		{
			uint i = 0;
			while (i < this.polygons.Length)
			{
				yield return polygons[i];
				i++;
			}
		}

		protected override int ByteSizeCore
		{
			get { return SizeOfPtr; }
		}

		protected override int SizeWithChildrenCore
		{
			get
			{
				// Own SizeOfPtr plus each face's total; for two faces reporting 60 each, the
				// result is SizeOfPtr + 120.
				var sum = ByteSizeCore;
				for (int i = 0; i < polygons.Length; i++)
					sum += ((IDataCacheValueType)this.polygons[i]).SizeWithChildren;
				return sum;
			}
		}
	}
}
