/*
 * Holds a TIN geometry with M values as an array of WKBPolygonM faces. The constructor reads a
 * uint count and then that many headered faces from a BinaryReader. WriteBytesCore emits the same
 * count-then-faces layout, so the constructor can read the output back. GetEnumerator yields the
 * faces in array order for CreateBoundingBox.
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
	internal class WKBTinM: WKBGeometry
	{
		private static WKBType wkbType = WKBType.TinM;
		private WKBPolygonM[] polygons;

		public WKBTinM(BinaryReader reader, bool readHeader)
			: base(reader, readHeader, wkbType)
		{
			uint count = reader.ReadUInt32();
			var items = new List<WKBPolygonM>();
			for (int i = 0; i < count; i++)
			{
				items.Add(new WKBPolygonM(reader, true));
			}
			this.polygons = items.ToArray();
			// Needs polygons already set, because the enumerator iterates over it.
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
				// Own SizeOfPtr plus each face's total; for three faces reporting 50 each, the
				// result is SizeOfPtr + 150.
				var sum = ByteSizeCore;
				for (int i = 0; i < polygons.Length; i++)
					sum += ((IDataCacheValueType)this.polygons[i]).SizeWithChildren;
				return sum;
			}
		}
	}
}
