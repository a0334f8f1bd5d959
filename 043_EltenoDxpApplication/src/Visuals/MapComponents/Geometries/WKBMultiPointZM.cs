/*
 * Holds a multi-point geometry with both Z and M values as an array of WKBPointZM children. The
 * constructor reads a uint count and then that many headered points from a BinaryReader.
 * WriteBytesCore writes the count followed by each point with its header, matching what the
 * constructor reads. GetEnumerator yields the points for CreateBoundingBox in array order.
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
	internal class WKBMultiPointZM : WKBGeometry
	{
		private static WKBType wkbType = WKBType.MultiPointZM;
		private readonly WKBPointZM[] points;

		public WKBMultiPointZM(BinaryReader reader, bool readHeader)
			: base(reader, readHeader, WKBType.MultiPointZM)
		{
			uint count = reader.ReadUInt32();
			var items = new List<WKBPointZM>();
			for (int i = 0; i < count; i++)
			{
				items.Add(new WKBPointZM(reader, true));
			}
			this.points = items.ToArray();
			// Placed after points is assigned, since the enumerator reads that array.
			this.BoundingBox = CreateBoundingBox(this.GetEnumerator());
		}

		public WKBPointZM[] Points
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
				// Own SizeOfPtr plus each point's total; for four points reporting 40 each, the
				// result is SizeOfPtr + 160.
				var sum = ByteSizeCore;
				for (int i = 0; i < this.points.Length; i++)
					sum += ((IDataCacheValueType)this.points[i]).SizeWithChildren;
				return sum;
			}
		}
	}
}
