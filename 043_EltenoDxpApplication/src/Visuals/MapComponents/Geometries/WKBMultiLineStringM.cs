/*
 * Holds a multi-line-string geometry with M values as an array of WKBLineStringM children. The
 * children are read from a BinaryReader as a uint count followed by that many children, each read
 * with its own header. WriteBytesCore writes the same count-then-children layout, so the
 * constructor can read back what it wrote. GetEnumerator yields the children in array order for
 * CreateBoundingBox.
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
	internal class WKBMultiLineStringM : WKBGeometry
	{
		private static WKBType wkbType = WKBType.MultiLineStringM;
		private WKBLineStringM[] lineStrings;

		public WKBMultiLineStringM(BinaryReader reader, bool readHeader)
			: base(reader, readHeader, WKBType.MultiLineStringM)
		{
			uint count = reader.ReadUInt32();
			var items = new List<WKBLineStringM>();
			for (int i = 0; i < count; i++)
			{
				items.Add(new WKBLineStringM(reader, true));
			}
			this.lineStrings = items.ToArray();
			// Runs only after lineStrings is assigned, because the enumerator walks that array.
			this.BoundingBox = CreateBoundingBox(this.GetEnumerator());
		}

		public WKBLineStringM[] Lines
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
				// Own SizeOfPtr plus each child's total; for three children reporting 30 each, the
				// result is SizeOfPtr + 90.
				var sum = ByteSizeCore;
				for (int i = 0; i < lineStrings.Length; i++)
					sum += ((IDataCacheValueType)this.lineStrings[i]).SizeWithChildren;
				return sum;
			}
		}
	}
}
