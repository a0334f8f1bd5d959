/*
 * Holds a multi-point geometry with M values as an array of WKBPointM children. The constructor
 * reads a uint count and then that many points, each with its own header, from a BinaryReader.
 * WriteBytesCore writes the same count-then-points layout back out, so the constructor can read it
 * again. GetEnumerator yields the points in array order for CreateBoundingBox.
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
	internal class WKBMultiPointM: WKBGeometry
	{
		private static WKBType wkbType = WKBType.MultiPointM;
		private readonly WKBPointM[] points;

		public WKBMultiPointM(BinaryReader reader, bool readHeader)
			: base(reader, readHeader, WKBType.MultiPointM)
		{
			uint count = reader.ReadUInt32();
			var items = new List<WKBPointM>();
			for (int i = 0; i < count; i++)
			{
				items.Add(new WKBPointM(reader, true));
			}
			this.points = items.ToArray();
			// Runs only after points is assigned, since the enumerator walks it.
			this.BoundingBox = CreateBoundingBox(this.GetEnumerator());
		}

		public WKBPointM[] Points
		{
			get
			{
				return this.points;
			}
		}

		protected override void WriteBytesCore(BinaryWriter writer)
		{
			writer.Write((uint)this.points.Length);
			for (uint i = 0; i < this.points.Length; i++)
			{
				this.points[i].WriteBytes(writer, true);
			}
		}

		public override WKBType Type
		{
			get { return wkbType; }
		}

		[DoNotUseOutsideAssembly]
		internal override IEnumerator<IGeometry> GetEnumerator()
		{
			uint i = 0;
			while (i < this.points.Length)
			{
				yield return this.points[i];
				i++;
			}
		}

		protected override int ByteSizeCore
		{
			get { return WKBGeometry.SizeOfPtr; }
		}

		protected override int SizeWithChildrenCore
		{
			get
			{
				// Own SizeOfPtr plus each point's total; for three points reporting 24 each, the
				// result is SizeOfPtr + 72.
				var sum = ByteSizeCore;
				for (int i = 0; i < this.points.Length; i++)
					sum += ((IDataCacheValueType)this.points[i]).SizeWithChildren;
				return sum;
			}
		}
	}
}
