/*
 * Holds a multi-point geometry as an array of WKBPoint children. It is filled either from a
 * BinaryReader, as a uint count followed by that many points each with its own header, or from the
 * Points list of a MultiPointGeometry. WriteBytesCore writes the same count-then-points layout
 * that the reading constructor expects. GetEnumerator supplies the points to CreateBoundingBox,
 * and both Intersects overloads delegate to the individual points.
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
	internal class WKBMultiPoint : WKBGeometry
	{
		private static WKBType wkbType = WKBType.MultiPoint;
		private readonly WKBPoint[] points;

		public WKBMultiPoint(BinaryReader reader, bool readHeader)
			: base(reader, readHeader, WKBType.MultiPoint)
		{
			uint count = reader.ReadUInt32();
			var items = new List<WKBPoint>();
			for (int i = 0; i < count; i++)
			{
				// Each point is read with true as readHeader, independent of the flag passed for
				// this object.
				items.Add(new WKBPoint(reader, true));
			}
			this.points = items.ToArray();
			// Must follow the points assignment, because GetEnumerator iterates over that array.
			this.BoundingBox = CreateBoundingBox(this.GetEnumerator());
		}

		public WKBMultiPoint(MultiPointGeometry geometry) : base(geometry)
		{
			this.points = new WKBPoint[geometry.Points.Count];
			for (int i = 0; i < geometry.Points.Count; i++)
			{
				this.points[i] = new WKBPoint(geometry.Points[i]);
			}
		}

		public WKBPoint[] Points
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
				// Own SizeOfPtr plus each point's total; for five points reporting 24 each, the
				// result is SizeOfPtr + 120.
				var sum = ByteSizeCore;
				for (int i = 0; i < this.points.Length; i++)
					sum += ((IDataCacheValueType)this.points[i]).SizeWithChildren;
				return sum;
			}	
		}

		public override bool Intersects(BoundingBox bounds)
		{
			// Stops at the first point inside the bounds; an empty point array yields false.
			foreach (var p in this.Points)
			{
				if (p.Intersects(bounds))
					return true;
			}
			return false;
		}

		public override bool Intersects(IList<Point> polygon, BoundingBox bounds)
		{
			foreach (var p in this.Points)
			{
				if (p.Intersects(polygon, bounds))
					return true;
			}
			return false;
		}
	}
}
