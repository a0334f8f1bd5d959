/*
 * Geometry collection read from a WKB stream: the constructor reads a child count and then that
 * many nested geometries of any type, and computes the bounding box from them. Writing emits the
 * count and then each child with the same flag. The size properties count this node as one pointer
 * plus the sizes of its children.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Geometries
{
	[DoNotUseOutsideAssemblyAttribute()]
	internal class WKBGeometryCollection : WKBGeometry
	{
		private static WKBType wkbType = WKBType.GeometryCollection;

		private readonly WKBGeometry[] geometries;

		public WKBGeometryCollection(BinaryReader reader, bool readHeader) : base(reader, readHeader,
			WKBType.GeometryCollection)
		{
			// Children are read one after another from the current reader position, so the base
			// constructor must already have consumed the header.
			uint count = reader.ReadUInt32();
			var items = new List<WKBGeometry>();
			for (uint i = 0; i < count; ++i)
			{
				items.Add(Create(reader));
			}
			geometries = items.ToArray();
			// Must follow the array assignment, because the enumerator reads geometries.
			BoundingBox = CreateBoundingBox(GetEnumerator());
		}

		protected override void WriteBytesCore(BinaryWriter writer)
		{
			writer.Write((uint)geometries.Length);
			// Each child is written with true, so it carries its own header and Create can read it
			// back by type.
			for (uint i = 0; i < geometries.Length; ++i)
				geometries[i].WriteBytes(writer, true);
		}

		public override WKBType Type
		{
			get { return wkbType; }
		}

		[DoNotUseOutsideAssemblyAttribute()]
		internal override IEnumerator<IGeometry> GetEnumerator()
		{
			for (uint i = 0; i < geometries.Length; ++i)
				yield return geometries[i];
		}

		protected override int ByteSizeCore
		{
			// Only the array reference is counted here; the children are added in
			// SizeWithChildrenCore.
			get { return SizeOfPtr; }
		}

		protected override int SizeWithChildrenCore
		{
			get
			{
				var result = ByteSizeCore;
				// For three children of 40 bytes each, the result is SizeOfPtr plus 120.
				for (int i = 0; i < geometries.Length; i++)
					result += ((IDataCacheValueType)geometries[i]).SizeWithChildren;
				return result;
			}
		}
	}
}
