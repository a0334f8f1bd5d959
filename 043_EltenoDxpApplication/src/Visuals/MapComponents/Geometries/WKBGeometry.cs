/*
 * Base for geometries in well-known binary form, which start with a byte-order byte and a uint
 * type code. The factory Create methods read that header, switch to a reader that reverses bytes
 * when the data is big-endian, and pass the reader on to the subclass that matches the type code.
 * They return null for types that are not handled and for read failures. For writing, WriteBytes
 * puts the header on with little-endian order and then calls the subclass's WriteBytesCore, and
 * GetByteStream and GetBinaryLargeObject wrap that in a stream or a blob. CreateBoundingBox merges
 * the boxes of child geometries axis by axis. Cache sizes add a pointer-sized overhead to the
 * values reported by each subclass.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Geometries
{
	[DoNotUseOutsideAssembly]
	internal abstract class WKBGeometry : IGeometry, Elteno.Dxp.Framework.IDataCacheValueType
	{
		/// <summary>
		/// This is 4 in a 32-bit process and 8 in a 64-bit one. It is added to both cache sizes
		/// below.
		/// </summary>
		protected static int SizeOfPtr = Marshal.SizeOf(typeof(IntPtr));

		private BoundingBox boundingBox;

		public abstract WKBType Type { get; }

		protected abstract void WriteBytesCore(BinaryWriter writer);

		[DoNotUseOutsideAssembly]
		internal abstract IEnumerator<IGeometry> GetEnumerator();

		protected WKBGeometry(BinaryReader reader, bool readHeader, WKBType assertType)
		{
			// Readers created by the factories pass false here, because Create has already read
			// the header.
			if (!readHeader) return;
			var byteOrder = (WKBByteOrder)reader.ReadByte();
			// The converted reader is local to this constructor and is used only to read the type
			// code that follows.
			reader = ConvertBinaryReader(reader, byteOrder);
			var type = (WKBType)reader.ReadUInt32();
			if (type != assertType)
			{
				// A type code that does not match throws, so a subclass can rely on its own layout
				// coming next.
				throw ExceptionHelper.InvalidOperation("Expected {0} but was {1}.", Enum.GetName(typeof(WKBType), assertType), Enum.GetName(typeof(WKBType), type));
			}
		}

		protected WKBGeometry(Geometry geometry)
		{
			// With a null geometry the box stays null, which SizeWithChildren handles.
			if (geometry != null)
			{
				boundingBox = geometry.BoundingBox;
			}
		}

		public BoundingBox BoundingBox
		{
			get { return boundingBox; }
			protected set { boundingBox = value; }
		}

		public virtual Point CenterPoint
		{
			// By default the center is taken from the box, so this fails when the box is null.
			get { return boundingBox.Center; }
		}

		/// <summary>
		/// These defaults report no containment and no intersection, for subclasses that do not
		/// override them.
		/// </summary>
		public virtual bool Encloses(Point point)
		{
			return false;
		}

		public virtual bool Intersects(BoundingBox bounds)
		{
			return false;
		}

		public virtual bool Intersects(IList<Point> polygon, BoundingBox bounds)
		{
			return false;
		}

		[DoNotUseOutsideAssembly]
		internal Stream GetByteStream()
		{
			// The caller owns the returned stream.
			var stream = new ChunkedMemoryStream();
			// The writer is opened with leaveOpen, so disposing it does not close the stream. The
			// encoding writes no byte order mark and throws on invalid text.
			using (var writer = new BinaryWriter(stream, new UTF8Encoding(false, true), true))
			{
				WriteBytes(writer, true);
				writer.Flush();
				// The stream is rewound so the caller can read the bytes just written.
				stream.Position = 0;
				return stream;
			}
		}

		internal BinaryLargeObject GetBinaryLargeObject()
		{
			var blob = new BinaryLargeObjectBuilder();
			using (var writer = new BinaryWriter(blob, new UTF8Encoding(false, true), true))
			{
				// The full header is written, so CreateSlow can read the result back.
				WriteBytes(writer, true);
				writer.Flush();
				return blob.Build();
			}
		}

		[DoNotUseOutsideAssembly]
		internal void WriteBytes(BinaryWriter writer, bool writeHeader)
		{
			if (writeHeader)
			{
				// The byte order is always NDR, which matches BinaryWriter, since it writes
				// numbers little-endian.
				writer.Write((byte)WKBByteOrder.NDR);
				writer.Write((uint)Type);
			}
			WriteBytesCore(writer);
		}

		[DoNotUseOutsideAssembly]
		internal static WKBGeometry CreateSlow(BinaryLargeObject blob)
		{
			if (blob == null)
			{
				return new WKBEmptyGeometry();
			}

			using (var stream = blob.GetByteStream())
			{
				using (var reader = new BinaryReader(stream))
				{
					return Create(reader);
				}
			}
		}

		[DoNotUseOutsideAssembly]
		internal static WKBGeometry Create(Stream stream)
		{
			// Disposing the BinaryReader also closes the caller's stream.
			using (var reader = new BinaryReader(stream))
			{
				return Create(reader);
			}
		}

		[DoNotUseOutsideAssembly]
		internal static WKBGeometry Create(Geometry geometry)
		{
			// The first check that matches wins. Null and unmatched types fall through and return
			// null.
			if (geometry is PolygonGeometry)
			{
				return new WKBPolygon((PolygonGeometry)geometry);
			}
			if (geometry is MultiPolygonGeometry)
			{
				return new WKBMultiPolygon((MultiPolygonGeometry)geometry);
			}
			if (geometry is PointGeometry)
			{
				return new WKBPoint((PointGeometry)geometry);
			}
			if (geometry is PolyLineGeometry)
			{
				// Polylines are written as multi-line strings, not as single line strings.
				return new WKBMultiLineString((PolyLineGeometry)geometry);
			}
			if (geometry is MultiPointGeometry)
			{
				return new WKBMultiPoint((MultiPointGeometry)geometry);
			}
			if (geometry is LineGeometry)
			{
				return new WKBLineString((LineGeometry)geometry);
			}
			if (geometry is NullGeometry)
			{
				return new WKBEmptyGeometry((NullGeometry)geometry);
			}
			return null;
		}

		[DoNotUseOutsideAssembly]
		internal static WKBGeometry Create(BinaryReader reader)
		{
			try
			{
				var byteOrder = (WKBByteOrder)reader.ReadByte();
				reader = ConvertBinaryReader(reader, byteOrder);
				var type = (WKBType)reader.ReadUInt32();

				switch (type)
				{
					case WKBType.Geometry:
						// Abstract and curved types, and types with no subclass to read them, give
						// null rather than an exception.
						return null;
					case WKBType.Point:
						return new WKBPoint(reader, false);
					case WKBType.LineString:
						return new WKBLineString(reader, false);
					case WKBType.Polygon:
						return new WKBPolygon(reader, false);
					case WKBType.MultiPoint:
						return new WKBMultiPoint(reader, false);
					case WKBType.MultiLineString:
						return new WKBMultiLineString(reader, false);
					case WKBType.MultiPolygon:
						return new WKBMultiPolygon(reader, false);
					case WKBType.GeometryCollection:
						return new WKBGeometryCollection(reader, false);
					case WKBType.CircularString:
						return null;
					case WKBType.CompoundCurve:
						return null;
					case WKBType.CurvePolygon:
						return null;
					case WKBType.MultiCurve:
						return null;
					case WKBType.MultiSurface:
						return null;
					case WKBType.Curve:
						return null;
					case WKBType.Surface:
						return null;
					case WKBType.PolyhedralSurface:
						return new WKBPolyhedralSurface(reader, false);
					case WKBType.Tin:
						return new WKBTin(reader, false);
					case WKBType.Triangle:
						return new WKBTriangle(reader, false);
					case WKBType.GeometryZ:
						return null;
					case WKBType.PointZ:
						return new WKBPointZ(reader, false);
					case WKBType.LineStringZ:
						return new WKBLineStringZ(reader, false);
					case WKBType.PolygonZ:
						return new WKBPolygonZ(reader, false);
					case WKBType.MultiPointZ:
						return new WKBMultiPointZ(reader, false);
					case WKBType.MultiLineStringZ:
						return new WKBMultiLineStringZ(reader, false);
					case WKBType.MultiPolygonZ:
						return new WKBMultiPolygonZ(reader, false);
					case WKBType.GeometryCollectionZ:
						return new WKBGeometryCollectionZ(reader, false);
					case WKBType.CircularStringZ:
						return null;
					case WKBType.CompoundCurveZ:
						return null;
					case WKBType.CurvePolygonZ:
						return null;
					case WKBType.MultiCurveZ:
						return null;
					case WKBType.MultiSurfaceZ:
						return null;
					case WKBType.CurveZ:
						return null;
					case WKBType.SurfaceZ:
						return null;
					case WKBType.PolyhedralSurfaceZ:
						return new WKBPolyhedralSurfaceZ(reader, false);
					case WKBType.TinZ:
						return new WKBTinZ(reader, false);
					case WKBType.TriangleZ:
						return new WKBTriangleZ(reader, false);
					case WKBType.GeometryM:
						return null;
					case WKBType.PointM:
						return new WKBPointM(reader, false);
					case WKBType.LineStringM:
						return new WKBLineStringM(reader, false);
					case WKBType.PolygonM:
						return new WKBPolygonM(reader, false);
					case WKBType.MultiPointM:
						return new WKBMultiPointM(reader, false);
					case WKBType.MultiLineStringM:
						return new WKBMultiLineStringM(reader, false);
					case WKBType.MultiPolygonM:
						return new WKBMultiPolygonM(reader, false);
					case WKBType.GeometryCollectionM:
						return new WKBGeometryCollectionM(reader, false);
					case WKBType.CircularStringM:
						return null;
					case WKBType.CompoundCurveM:
						return null;
					case WKBType.CurvePolygonM:
						return null;
					case WKBType.MultiCurveM:
						return null;
					case WKBType.MultiSurfaceM:
						return null;
					case WKBType.CurveM:
						return null;
					case WKBType.SurfaceM:
						return null;
					case WKBType.PolyhedralSurfaceM:
						return new WKBPolyhedralSurfaceM(reader, false);
					case WKBType.TinM:
						return new WKBTinM(reader, false);
					case WKBType.TriangleM:
						return new WKBTriangleM(reader, false);
					case WKBType.GeometryZM:
						return null;
					case WKBType.PointZM:
						return new WKBPointZM(reader, false);
					case WKBType.LineStringZM:
						return new WKBLineStringZM(reader, false);
					case WKBType.PolygonZM:
						return new WKBPolygonZM(reader, false);
					case WKBType.MultiPointZM:
						return new WKBMultiPointZM(reader, false);
					case WKBType.MultiLineStringZM:
						return new WKBMultiLineStringZM(reader, false);
					case WKBType.MultiPolygonZM:
						return new WKBMultiPolygonZM(reader, false);
					case WKBType.GeometryCollectionZM:
						return new WKBGeometryCollectionZM(reader, false);
					case WKBType.CircularStringZM:
						return null;
					case WKBType.CompoundCurveZM:
						return null;
					case WKBType.CurvePolygonZM:
						return null;
					case WKBType.MultiCurveZM:
						return null;
					case WKBType.MultiSurfaceZM:
						return null;
					case WKBType.CurveZM:
						return null;
					case WKBType.SurfaceZM:
						return null;
					case WKBType.PolyhedralSurfaceZM:
						return new WKBPolyhedralSurfaceZM(reader, false);
					case WKBType.TinZM:
						return new WKBTinZM(reader, false);
					case WKBType.TriangleZM:
						return new WKBTriangleZM(reader, false);
				}
			}
			catch (ArgumentException)
			{
				return null;
			}
			catch (IOException)
			{
				return null;
			}
			catch (ObjectDisposedException)
			{
				return null;
			}

			// A type code that no case covers also gives null.
			return null;
		}

		/// <summary>
		/// A byte-order value of 0 switches to the byte-reversing reader, and NDR switches back to
		/// a plain reader. Any other value keeps the current reader, and a reader that is already
		/// of the right kind is reused.
		/// </summary>
		private static BinaryReader ConvertBinaryReader(BinaryReader reader, WKBByteOrder byteOrder)
		{
			const WKBByteOrder ndr = WKBByteOrder.NDR;

			if (byteOrder == ndr && reader is BigEndianBinaryReader)
			{
				// The new reader wraps the same base stream, so reading goes on from the current
				// position. The caller's reader still owns the stream.
				reader = new BinaryReader(reader.BaseStream);
			}
			else if (byteOrder == 0 && !(reader is BigEndianBinaryReader))
			{
				reader = new BigEndianBinaryReader(reader.BaseStream);
			}
			return reader;
		}

		[DoNotUseOutsideAssembly]
		internal static BoundingBox CreateBoundingBox(IEnumerable<IGeometry> geometries)
		{
			return CreateBoundingBox(geometries.GetEnumerator());
		}

		[DoNotUseOutsideAssembly]
		internal static BoundingBox CreateBoundingBox(IEnumerator<IGeometry> geometries)
		{
			var minX = double.MaxValue;
			var maxX = double.MinValue;
			var minY = double.MaxValue;
			var maxY = double.MinValue;
			var minZ = double.MaxValue;
			var maxZ = double.MinValue;
			var minM = double.MaxValue;
			var maxM = double.MinValue;
			var validX = false;
			var validY = false;
			var validZ = false;
			var validM = false;
			var count = 0;
			while (geometries.MoveNext())
			{
				var bbox = geometries.Current.BoundingBox;
				// Each axis is merged on its own. An axis stays invalid only when it is invalid in
				// every child.
				if (bbox.X.IsValidRange)
				{
					validX = true;
					minX = Math.Min(bbox.X.Low, minX);
					maxX = Math.Max(bbox.X.High, maxX);
				}
				if (bbox.Y.IsValidRange)
				{
					validY = true;
					minY = Math.Min(bbox.Y.Low, minY);
					maxY = Math.Max(bbox.Y.High, maxY);
				}
				if (bbox.Z.IsValidRange)
				{
					validZ = true;
					minZ = Math.Min(bbox.Z.Low, minZ);
					maxZ = Math.Max(bbox.Z.High, maxZ);
				}
				if (bbox.M.IsValidRange)
				{
					validM = true;
					minM = Math.Min(bbox.M.Low, minM);
					maxM = Math.Max(bbox.M.High, maxM);
				}
				count++;
			}

			// An empty sequence gives a box that is invalid on all four axes.
			if (count == 0)
			{
				return new BoundingBox(Range.InvalidRange, Range.InvalidRange, Range.InvalidRange, Range.InvalidRange);
			}

			return new BoundingBox(validX ? new Range(minX, maxX) : Range.InvalidRange,
								   validY ? new Range(minY, maxY) : Range.InvalidRange,
								   validZ ? new Range(minZ, maxZ) : Range.InvalidRange,
								   validM ? new Range(minM, maxM) : Range.InvalidRange);
		}

		#region IGeometry Members

		BoundingBox IGeometry.BoundingBox
		{
			get { return BoundingBox; }
		}

		void IGeometry.WriteBytesCore(BinaryWriter writer)
		{
			// This forwards to the subclass body with no header; WriteBytes adds the header.
			WriteBytesCore(writer);
		}

		#endregion IGeometry Members

		#region IDataCacheValueType Members

		int Elteno.Dxp.Framework.IDataCacheValueType.ByteSize
		{
			// For example, in a 64-bit process this is 8 plus the size the subclass reports.
			get { return SizeOfPtr + ByteSizeCore; }
		}

		bool Elteno.Dxp.Framework.IDataCacheValueType.Immutable
		{
			get { return true; }
		}

		int Elteno.Dxp.Framework.IDataCacheValueType.SizeWithChildren
		{
			// A null box adds nothing, so geometries built from a null Geometry are still counted.
			get { return SizeOfPtr + (boundingBox != null ? ((Framework.IDataCacheValueType)boundingBox).SizeWithChildren : 0) + SizeWithChildrenCore; }
		}

		protected abstract int ByteSizeCore { get; }

		protected abstract int SizeWithChildrenCore { get; }

		#endregion IDataCacheValueType Members

		/// <summary>
		/// Overrides every multi-byte numeric read to reverse the byte order. ReadByte and
		/// ReadBytes are not overridden, since single bytes have no order.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal class BigEndianBinaryReader : BinaryReader
		{
			public BigEndianBinaryReader(Stream input) : base(input)
			{
			}

			public override short ReadInt16()
			{
				return BitConverter.ToInt16(ReadAndConvert(2), 0);
			}

			public override int ReadInt32()
			{
				return BitConverter.ToInt32(ReadAndConvert(4), 0);
			}

			public override long ReadInt64()
			{
				return BitConverter.ToInt64(ReadAndConvert(8), 0);
			}

			public override ushort ReadUInt16()
			{
				return BitConverter.ToUInt16(ReadAndConvert(2), 0);
			}

			public override uint ReadUInt32()
			{
				return BitConverter.ToUInt32(ReadAndConvert(4), 0);
			}

			public override ulong ReadUInt64()
			{
				return BitConverter.ToUInt64(ReadAndConvert(8), 0);
			}

			public override double ReadDouble()
			{
				return BitConverter.ToDouble(ReadAndConvert(8), 0);
			}

			public override float ReadSingle()
			{
				return BitConverter.ToSingle(ReadAndConvert(4), 0);
			}

			public override decimal ReadDecimal()
			{
				// Decimal has no single fixed byte layout that could be reversed, so it is
				// refused.
				throw ExceptionHelper.NotSupported("Decimal is not support in Big Endian.");
			}

			/// <summary>
			/// Reverses the bytes so BitConverter, which reads in the machine's order, decodes
			/// big-endian data; this assumes a little-endian machine. ReadBytes reads on after a
			/// short read, and truncated data throws as it does in the base reader.
			/// </summary>
			private byte[] ReadAndConvert(int count)
			{
				var bytes = this.ReadBytes(count);
				if (bytes.Length < count)
				{
					throw new EndOfStreamException();
				}
				Array.Reverse(bytes);
				return bytes;
			}
		}
	}
}
