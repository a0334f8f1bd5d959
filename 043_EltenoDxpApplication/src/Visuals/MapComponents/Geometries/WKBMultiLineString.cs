/*
 * Holds a multi-line-string geometry as an array of WKBLineString children. It is built either by
 * reading a uint count and that many children from a BinaryReader, or by converting each line of a
 * PolyLineGeometry. WriteBytesCore writes the same count-then-children layout that the reading
 * constructor consumes. GetEnumerator feeds the children to CreateBoundingBox, and both Intersects
 * overloads ask the children in turn.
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
	internal class WKBMultiLineString : WKBGeometry
	{
		private static WKBType wkbType = WKBType.MultiLineString;
		private WKBLineString[] lineStrings;

		public WKBMultiLineString(BinaryReader reader, bool readHeader)
			: base(reader, readHeader, WKBType.MultiLineString)
		{
			uint count = reader.ReadUInt32();
			var items = new List<WKBLineString>();
			for (int i = 0; i < count; i++)
			{
				// Each child is read with true as readHeader, while the outer object uses the
				// caller's flag.
				items.Add(new WKBLineString(reader, true));
			}
			this.lineStrings = items.ToArray();
			// Must come after lineStrings is assigned, because GetEnumerator walks that array.
			this.BoundingBox = CreateBoundingBox(this.GetEnumerator());
		}

		public WKBMultiLineString(PolyLineGeometry geometry) : base(geometry)
		{
			this.lineStrings = new WKBLineString[geometry.Lines.Count];
			for (int i = 0; i < geometry.Lines.Count; i++)
			{
				this.lineStrings[i] = new WKBLineString(geometry.Lines[i]);
			}
		}

		/// <summary>
		/// Returns the stored array itself, not a copy.
		/// </summary>
		public WKBLineString[] Lines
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
				// Own SizeOfPtr plus each child's total; for two children reporting 40 each, the
				// result is SizeOfPtr + 80.
				var sum = ByteSizeCore;
				for (int i = 0; i < lineStrings.Length; i++)
					sum += ((IDataCacheValueType)this.lineStrings[i]).SizeWithChildren;
				return sum;
			}
		}

		/// <summary>
		/// Returns true at the first line string that intersects, skipping the rest; with no lines
		/// the result is false.
		/// </summary>
		public override bool Intersects(IList<Point> polygon, BoundingBox bounds)
		{
			foreach (var p in this.Lines)
			{
				if (p.Intersects(polygon, bounds))
					return true;
			}
			return false;
		}

		public override bool Intersects(BoundingBox bounds)
		{
			foreach (var p in this.Lines)
			{
				if (p.Intersects(bounds))
					return true;
			}
			return false;
		}
	}
}
