/*
 * Holds a multi-line-string geometry with both Z and M values as an array of WKBLineStringZM
 * children. The constructor reads a uint count and then that many children from a BinaryReader,
 * each carrying its own header. WriteBytesCore writes the count and then each child with a header,
 * mirroring the read. GetEnumerator hands the children to CreateBoundingBox in array order.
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
	internal class WKBMultiLineStringZM : WKBGeometry
	{
		private static WKBType wkbType = WKBType.MultiLineStringZM;
		private WKBLineStringZM[] lineStrings;

		public WKBMultiLineStringZM(BinaryReader reader, bool readHeader)
			:base(reader, readHeader, WKBType.MultiLineStringZM)
		{
			uint count = reader.ReadUInt32();
			var items = new List<WKBLineStringZM>();
			for (int i = 0; i < count; i++)
			{
				items.Add(new WKBLineStringZM(reader, true));
			}
			this.lineStrings = items.ToArray();
			// Needs lineStrings already set, because the enumerator iterates over it.
			this.BoundingBox = CreateBoundingBox(this.GetEnumerator());
		}

		public WKBLineStringZM[] Lines
		{
			get
			{
				return this.lineStrings;
			}
		}

		protected override void WriteBytesCore(BinaryWriter writer)
		{
			writer.Write((uint)this.lineStrings.Length);
			for (uint i = 0; i < this.lineStrings.Length; i++)
			{
				this.lineStrings[i].WriteBytes(writer, true);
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
			while (i < this.lineStrings.Length)
			{
				yield return lineStrings[i];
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
				// Own SizeOfPtr plus each child's total; for four children reporting 20 each, the
				// result is SizeOfPtr + 80.
				var sum = ByteSizeCore;
				for (int i = 0; i < lineStrings.Length; i++)
					sum += ((IDataCacheValueType)this.lineStrings[i]).SizeWithChildren;
				return sum;
			}
		}
	}
}
