/*
 * Holds a TIN geometry with Z values as an array of WKBPolygonZ faces. The faces are read from a
 * BinaryReader as a uint count followed by that many faces, each with its own header.
 * WriteBytesCore writes the matching count and faces in array order. GetEnumerator hands the faces
 * to CreateBoundingBox.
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
	internal class WKBTinZ: WKBGeometry
	{
		private static WKBType wkbType = WKBType.TinZ;
		private WKBPolygonZ[] polygons;

		public WKBTinZ(BinaryReader reader, bool readHeader)
			: base(reader, readHeader, wkbType)
		{
			uint count = reader.ReadUInt32();
			var items = new List<WKBPolygonZ>();
			for (int i = 0; i < count; i++)
			{
				items.Add(new WKBPolygonZ(reader, true));
			}
			this.polygons = items.ToArray();
			// Placed after polygons is assigned, since GetEnumerator reads that array.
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
				// Own SizeOfPtr plus each face's total; for four faces reporting 45 each, the
				// result is SizeOfPtr + 180.
				var sum = ByteSizeCore;
				for (int i = 0; i < polygons.Length; i++)
					sum += ((IDataCacheValueType)this.polygons[i]).SizeWithChildren;
				return sum;
			}
		}
	}
}
