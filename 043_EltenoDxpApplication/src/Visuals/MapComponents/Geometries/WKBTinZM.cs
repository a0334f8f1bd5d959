/*
 * Holds a TIN geometry with both Z and M values as an array of WKBPolygonZM faces. The constructor
 * reads a uint count and then that many faces, each with its own header, from a BinaryReader.
 * WriteBytesCore writes the count followed by each face with a header, mirroring the read.
 * GetEnumerator yields the faces to CreateBoundingBox in array order.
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
	internal class WKBTinZM: WKBGeometry
	{
		private static WKBType wkbType = WKBType.TinZM;
		private WKBPolygonZM[] polygons;

		public WKBTinZM(BinaryReader reader, bool readHeader)
			: base(reader, readHeader, wkbType)
		{
			uint count = reader.ReadUInt32();
			var items = new List<WKBPolygonZM>();
			for (int i = 0; i < count; i++)
			{
				items.Add(new WKBPolygonZM(reader, true));
			}
			this.polygons = items.ToArray();
			// Must follow the polygons assignment, because the enumerator walks it.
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
				// Own SizeOfPtr plus each face's total; for two faces reporting 70 each, the
				// result is SizeOfPtr + 140.
				var sum = ByteSizeCore;
				for (int i = 0; i < polygons.Length; i++)
					sum += ((IDataCacheValueType)this.polygons[i]).SizeWithChildren;
				return sum;
			}
		}
	}
}
