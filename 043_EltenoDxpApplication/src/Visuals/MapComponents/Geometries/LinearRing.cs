/*
 * Holds a ring as an array of X/Y points with an axis-aligned box that is computed once, when the
 * ring is built. The ring can come from a point array or from a reader that supplies a uint count
 * followed by that many X/Y double pairs, with no header. Readers that reverse bytes are read one
 * double at a time, and other readers are read in bulk chunks. WriteBytesCore writes the same
 * count-then-pairs layout, so a written ring can be read back. The ring also reports its winding
 * direction and an estimate of its cache size.
 */
using System;
using System.Drawing;
using System.IO;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Geometries
{
	[DoNotUseOutsideAssembly]
	internal struct LinearRing : IGeometry, Framework.IDataCacheValueType
	{
		private readonly Point[] points;
		public BoundingBox BoundingBox;

		/// <summary>
		/// The box here is built from four zeros, whereas the other constructors use the default
		/// box when there are no points.
		/// </summary>
		public static LinearRing CreateEmpty()
		{
			return new LinearRing(new Point[0], new BoundingBox(0d, 0d, 0d, 0d));
		}

		public LinearRing(Point[] points, BoundingBox boundingBox)
		{
			this.points = points;
			BoundingBox = boundingBox;
		}

		public LinearRing(BinaryReader reader)
		{
			var count = reader.ReadUInt32();
			// The size is checked before the array is allocated, so on a seekable stream a count
			// larger than the remaining data throws at once and no huge array is created.
			EnsureAvailable(reader, count);
			points = new Point[count];
			var minX = double.MaxValue;
			var maxX = double.MinValue;
			var minY = double.MaxValue;
			var maxY = double.MinValue;

			if (reader is WKBGeometry.BigEndianBinaryReader)
			{
				for (var i = 0; i < count; i++)
				{
					var x = reader.ReadDouble();
					var y = reader.ReadDouble();
					points[i] = new Point(x, y);
					minX = Math.Min(x, minX);
					maxX = Math.Max(x, maxX);
					minY = Math.Min(y, minY);
					maxY = Math.Max(y, maxY);
				}
			}
			else
			{
				// The buffer holds up to 506 points of 16 bytes each, and it holds at least one
				// point so that a count of 0 gives a valid buffer size.
				var chunkSize = Math.Max(Math.Min((int)count, 506), 1);
				var bytes = new byte[chunkSize * 2 * 8];
				var pointIndex = 0;
				// For example, with count 1000 the chunk size is 506: the first pass reads 8096
				// bytes (506 points) and the second reads 7904 bytes (494 points). With count 506
				// the second pass wants 0 bytes and does nothing.
				for (var outer = 0; outer < (count / chunkSize) + 1; outer++)
				{
					var wanted = Math.Min(bytes.Length, ((int)count - pointIndex) * 2 * 8);
					var read = 0;
					while (read < wanted)
					{
						var n = reader.Read(bytes, read, wanted - read);
						if (n <= 0)
						{
							throw new EndOfStreamException();
						}
						read += n;
					}
					var index = 0;
					for (var inner = 0; inner < chunkSize && pointIndex < count; pointIndex++, inner++)
					{
						// BitConverter decodes in the machine's byte order, which here stands in
						// for the little-endian ReadDouble calls of a plain BinaryReader.
						var x = BitConverter.ToDouble(bytes, index);
						index += 8;
						var y = BitConverter.ToDouble(bytes, index);
						index += 8;
						points[pointIndex] = new Point(x, y);
						minX = Math.Min(x, minX);
						maxX = Math.Max(x, maxX);
						minY = Math.Min(y, minY);
						maxY = Math.Max(y, maxY);
					}
				}
			}
			// The min/max seeds are kept only when at least one point was read, so an empty ring
			// never gets a box from double.MaxValue to double.MinValue.
			BoundingBox = count == 0 ? new BoundingBox() : new BoundingBox(new Range(minX, maxX), new Range(minY, maxY));
		}

		private static void EnsureAvailable(BinaryReader reader, uint count)
		{
			var stream = reader.BaseStream;
			// The multiply is done in long, so a count near uint.MaxValue times 16 cannot
			// overflow. A non-seekable stream skips the check and is caught later by the read
			// loop.
			if (stream != null && stream.CanSeek && (long)count * 2 * 8 > stream.Length - stream.Position)
			{
				throw new EndOfStreamException();
			}
		}

		public LinearRing(Point[] points)
		{
			// The caller's array is stored by reference, so changing it later also changes this
			// ring but leaves its box stale.
			this.points = points;
			var minX = double.MaxValue;
			var maxX = double.MinValue;
			var minY = double.MaxValue;
			var maxY = double.MinValue;
			for (var i = 0; i < this.points.Length; i++)
			{
				var x = this.points[i].X;
				var y = this.points[i].Y;
				minX = Math.Min(x, minX);
				maxX = Math.Max(x, maxX);
				minY = Math.Min(y, minY);
				maxY = Math.Max(y, maxY);
			}
			BoundingBox = this.points.Length == 0 ? new BoundingBox() : new BoundingBox(new Range(minX, maxX), new Range(minY, maxY));
		}

		public void WriteBytesCore(BinaryWriter writer)
		{
			writer.Write((uint)points.Length);
			for (uint i = 0; i < points.Length; i++)
			{
				points[i].WriteBytesCore(writer);
			}
		}

		public Point[] Points
		{
			get { return points; }
		}

		BoundingBox IGeometry.BoundingBox
		{
			get { return BoundingBox; }
		}

		/// <summary>
		/// This is the shoelace sum over consecutive pairs with no wrap-around, so the closing edge
		/// is counted only when the last point repeats the first. A negative sum means clockwise
		/// when Y points up.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal bool IsClockwise
		{
			get
			{
				var sum = 0.0;
				for (var i = 0; i < points.Length - 1; i++)
				{
					sum += (points[i].X * points[i + 1].Y) - (points[i + 1].X * points[i].Y);
				}
				return sum < 0.0;
			}
		}

		#region IDataCacheValueType Members

		int Framework.IDataCacheValueType.ByteSize
		{
			get { return 16; }
		}

		bool Framework.IDataCacheValueType.Immutable
		{
			get { return true; }
		}

		/// <summary>
		/// For a 3-point ring the size is 16 plus the box's size plus 3 × 24 for the points.
		/// </summary>
		int Framework.IDataCacheValueType.SizeWithChildren
		{
			get
			{
				var size = ((Framework.IDataCacheValueType)this).ByteSize;
				size += BoundingBox != null ? ((Framework.IDataCacheValueType)BoundingBox).SizeWithChildren : 0;
				for (var i = 0; i < points.Length; i++)
				{
					size += ((Framework.IDataCacheValueType)points[i]).SizeWithChildren;
				}
				return size;
			}
		}

		#endregion IDataCacheValueType Members
	}
}
