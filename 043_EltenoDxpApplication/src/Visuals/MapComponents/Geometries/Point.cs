/*
 * Defines point values that each carry two, three or four doubles: plain X/Y, X/Y with Z, X/Y with
 * M, and X/Y with both Z and M. Each one reads and writes its doubles in a fixed order with no
 * header. Because the reads go through the reader's overridable ReadDouble, the byte order depends
 * on the kind of reader passed in. The three extended kinds build and store their box as they
 * read, with any missing axis marked invalid. The plain Point builds a new box on each access.
 * Every kind gives X/Y as a float or double pair and reports fixed cache sizes.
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
	/// <summary>
	/// X/Y point with readonly fields. Its box is not stored, so its cache size is just its fixed
	/// byte size.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal struct Point : IGeometry, Framework.IDataCacheValueType
	{
		public readonly double X;
		public readonly double Y;

		public Point(double x, double y)
		{
			X = x;
			Y = y;
		}

		/// <summary>
		/// The doubles are read in X, Y order, which matches WriteBytesCore.
		/// </summary>
		public Point(BinaryReader reader)
		{
			X = reader.ReadDouble();
			Y = reader.ReadDouble();
		}

		public void WriteBytesCore(BinaryWriter writer)
		{
			writer.Write(X);
			writer.Write(Y);
		}

		public BoundingBox BoundingBox
		{
			// The box is a zero-width range on each axis; for example, (3, 4) gives X [3, 3] and Y
			// [4, 4].
			get { return new BoundingBox(new Range(X, X), new Range(Y, Y)); }
		}

		public PointF PointF
		{
			// The cast to float loses precision for coordinates that need more than about seven
			// significant digits.
			get { return new PointF((float)X, (float)Y); }
		}

		public PointD PointD
		{
			get { return new PointD(X, Y); }
		}

		#region IDataCacheValueType Members

		int Framework.IDataCacheValueType.ByteSize
		{
			get { return 24; }
		}

		bool Framework.IDataCacheValueType.Immutable
		{
			get { return true; }
		}

		int Framework.IDataCacheValueType.SizeWithChildren
		{
			get { return ((Framework.IDataCacheValueType)this).ByteSize; }
		}

		#endregion IDataCacheValueType Members
	}

	/// <summary>
	/// X/Y/Z point whose fields are mutable. Its box is set only by the reader constructor, so
	/// changing X, Y or Z later leaves the box out of date.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal struct PointZ : IGeometry, Framework.IDataCacheValueType
	{
		public double X;
		public double Y;
		public double Z;
		public BoundingBox BoundingBox;

		public PointZ(BinaryReader reader)
		{
			X = reader.ReadDouble();
			Y = reader.ReadDouble();
			Z = reader.ReadDouble();
			// The M axis is marked invalid, so code that merges boxes leaves the M range alone
			// when adding this point.
			BoundingBox = new BoundingBox(new Range(X, X), new Range(Y, Y), new Range(Z, Z), Range.InvalidRange);
		}

		public void WriteBytesCore(BinaryWriter writer)
		{
			writer.Write(X);
			writer.Write(Y);
			writer.Write(Z);
		}

		BoundingBox IGeometry.BoundingBox
		{
			get { return BoundingBox; }
		}

		public PointF PointF
		{
			get { return new PointF((float)X, (float)Y); }
		}

		public PointD PointD
		{
			get { return new PointD(X, Y); }
		}

		#region IDataCacheValueType Members

		int Framework.IDataCacheValueType.ByteSize
		{
			get { return 32; }
		}

		bool Framework.IDataCacheValueType.Immutable
		{
			get { return true; }
		}

		int Framework.IDataCacheValueType.SizeWithChildren
		{
			// This point's size includes its stored box, unlike the plain Point.
			get { return ((Framework.IDataCacheValueType)this).ByteSize + ((Framework.IDataCacheValueType)BoundingBox).SizeWithChildren; }
		}

		#endregion IDataCacheValueType Members
	}

	/// <summary>
	/// X/Y/M point, read and written in X, Y, M order. Its box marks Z as invalid in place of M.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal struct PointM : IGeometry, Framework.IDataCacheValueType
	{
		public double X;
		public double Y;
		public double M;
		public BoundingBox BoundingBox;

		public PointM(BinaryReader reader)
		{
			X = reader.ReadDouble();
			Y = reader.ReadDouble();
			M = reader.ReadDouble();
			BoundingBox = new BoundingBox(new Range(X, X), new Range(Y, Y), Range.InvalidRange, new Range(M, M));
		}

		public void WriteBytesCore(BinaryWriter writer)
		{
			writer.Write(X);
			writer.Write(Y);
			writer.Write(M);
		}

		BoundingBox IGeometry.BoundingBox
		{
			get { return BoundingBox; }
		}

		public PointF PointF
		{
			get { return new PointF((float)X, (float)Y); }
		}

		public PointD PointD
		{
			get { return new PointD(X, Y); }
		}

		#region IDataCacheValueType Members

		int Framework.IDataCacheValueType.ByteSize
		{
			get { return 32; }
		}

		bool Framework.IDataCacheValueType.Immutable
		{
			get { return true; }
		}

		int Framework.IDataCacheValueType.SizeWithChildren
		{
			get { return ((Framework.IDataCacheValueType)this).ByteSize + ((Framework.IDataCacheValueType)BoundingBox).SizeWithChildren; }
		}

		#endregion IDataCacheValueType Members
	}

	/// <summary>
	/// X/Y/Z/M point whose box has a valid range on all four axes, each as wide as a single value.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal struct PointZM : IGeometry, Framework.IDataCacheValueType
	{
		public double X;
		public double Y;
		public double Z;
		public double M;
		public BoundingBox BoundingBox;

		public PointZM(BinaryReader reader)
		{
			X = reader.ReadDouble();
			Y = reader.ReadDouble();
			Z = reader.ReadDouble();
			M = reader.ReadDouble();
			BoundingBox = new BoundingBox(new Range(X, X), new Range(Y, Y), new Range(Z, Z), new Range(M, M));
		}

		public void WriteBytesCore(BinaryWriter writer)
		{
			writer.Write(X);
			writer.Write(Y);
			writer.Write(Z);
			writer.Write(M);
		}

		BoundingBox IGeometry.BoundingBox
		{
			get { return BoundingBox; }
		}

		public PointF PointF
		{
			get { return new PointF((float)X, (float)Y); }
		}

		public PointD PointD
		{
			get { return new PointD(X, Y); }
		}

		#region IDataCacheValueType Members

		int Framework.IDataCacheValueType.ByteSize
		{
			get { return 40; }
		}

		bool Framework.IDataCacheValueType.Immutable
		{
			get { return true; }
		}

		int Framework.IDataCacheValueType.SizeWithChildren
		{
			get { return ((Framework.IDataCacheValueType)this).ByteSize + ((Framework.IDataCacheValueType)BoundingBox).SizeWithChildren; }
		}

		#endregion IDataCacheValueType Members
	}
}
