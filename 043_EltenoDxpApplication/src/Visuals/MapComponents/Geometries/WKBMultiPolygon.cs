/*
 * Holds a multi-polygon geometry as an array of WKBPolygon children. It is built from a
 * BinaryReader, as a uint count followed by headered polygons, or from the polygon rings of a
 * MultiPolygonGeometry. Both constructors then compute BoundingBox from the children and set up a
 * lazily computed center point. Encloses and both Intersects overloads ask the polygons in order
 * and return true at the first hit. WriteBytesCore writes the count-then-polygons layout that the
 * reading constructor consumes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Geometries
{
	[DoNotUseOutsideAssembly]
	internal class WKBMultiPolygon : WKBGeometry
	{
		private static WKBType wkbType = WKBType.MultiPolygon;
		/// <summary>
		/// Filled on first read of CenterPoint and reused afterwards.
		/// </summary>
		private Lazy<Point> cachedCenterPoint;
		private WKBPolygon[] polygons;

		public WKBMultiPolygon(BinaryReader reader, bool readHeader)
			: base(reader, readHeader, wkbType)
		{
			uint count = reader.ReadUInt32();
			var items = new List<WKBPolygon>();
			for (int i = 0; i < count; i++)
			{
				items.Add(new WKBPolygon(reader, true));
			}
			this.polygons = items.ToArray();
			this.BoundingBox = CreateBoundingBox(this.GetEnumerator());
			// PublicationOnly lets several threads run CalculateCenterPoint at once and keeps the
			// first value that completes. An exception is not cached, so the next read tries
			// again.
			this.cachedCenterPoint = new Lazy<Point>(CalculateCenterPoint, System.Threading.LazyThreadSafetyMode.PublicationOnly);
		}

		public WKBMultiPolygon(MultiPolygonGeometry geometry) : base(geometry)
		{
			var size = geometry.PolygonGeometries.Count;
			this.polygons = new WKBPolygon[size];
			// The result of Select replaces the array allocated just above. Each ring list is
			// wrapped in a PolygonGeometry that is given the whole multipolygon's bounding box.
			this.polygons = geometry.PolygonGeometries.Select((List<Pair<double, double>[]> polygon) => {
				return new WKBPolygon(new PolygonGeometry(polygon, geometry.BoundingBox));
			}).ToArray();
			this.BoundingBox = CreateBoundingBox(this.GetEnumerator());
			this.cachedCenterPoint = new Lazy<Point>(CalculateCenterPoint, System.Threading.LazyThreadSafetyMode.PublicationOnly);
		}

		public WKBPolygon[] Polygons
		{
			get
			{
				return this.polygons;
			}
		}

		public override Point CenterPoint
		{
			get
			{
				return this.cachedCenterPoint.Value;
			}
		}

		/// <summary>
		/// True if any polygon encloses the point; with no polygons the result is false.
		/// </summary>
		public override bool Encloses(Point point)
		{
			foreach (var p in this.polygons)
			{
				if (p.Encloses(point))
					return true;
			}
			return false;
		}

		public override bool Intersects(BoundingBox bounds)
		{
			foreach (var p in this.polygons)
			{
				if (p.Intersects(bounds))
					return true;
			}
			return false;
		}

		public override bool Intersects(IList<Point> polygon, BoundingBox bounds)
		{
			foreach (var p in this.polygons)
			{
				if (p.Intersects(polygon, bounds))
					return true;
			}
			return false;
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
				var sum = ByteSizeCore;
				for (int i = 0; i < polygons.Length; i++)
					sum += ((IDataCacheValueType)this.polygons[i]).SizeWithChildren;
				return sum;
			}
		}

		/// <summary>
		/// Gathers every polygon's interior rings into one list. A parallel polygons list holds the
		/// owning polygon at the same index, so the ring index returned by FindLargestRingBounds
		/// maps back to its polygon. For example, if polygon A has two rings and polygon B has one,
		/// then index 2 selects B.
		/// </summary>
		private Point CalculateCenterPoint()
		{
			var rings = new List<LinearRing>();
			var polygons = new List<WKBPolygon>();
			foreach (var polygon in this.Polygons)
			{
				foreach (var ring in polygon.GetInteriorRings())
				{
					rings.Add(ring);
					polygons.Add(polygon);
				}
			}
			int index;
			GeometryCalculations.FindLargestRingBounds(rings.ToArray(), out index);
			// A negative index means no ring was chosen, and the default Point is returned.
			if (index < 0)
				return default(Point);
			return polygons[index].CenterPoint;
		}
	}
}
