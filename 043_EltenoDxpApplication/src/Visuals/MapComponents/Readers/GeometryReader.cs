/*
 * Decodes one shape record from a binary stream into a Geometry. Parse reads the record's shape
 * type, checks it against the type the concrete reader handles, and hands off to ParseCore, which
 * pulls ints, doubles, point lists and part offsets from the shared BinaryReader through the
 * protected Read helpers. The BinaryReader property must be set before Parse is called. Every
 * helper advances that same stream, so a subclass must read fields in record order. SplitIntoParts
 * then turns the flat point list and the part start offsets into one coordinate array per part.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.MapComponents.Geometries;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Readers
{
	[DoNotUseOutsideAssembly]
	internal abstract class GeometryReader
	{
		private BinaryReader binaryReader;

		protected abstract ShapeFileType ShapeFileType { get; }

		internal BinaryReader BinaryReader
		{
			get { return binaryReader; }
			set { binaryReader = value; }
		}

		protected abstract Geometry ParseCore();

		internal Geometry Parse(int recordLength)
		{
			// The record length counts from before the shape type field, so the end is fixed
			// before anything is read; for example, position 100 with length 20 ends at 120.
			long finalRecordPosition = binaryReader.BaseStream.Position + recordLength;

			ShapeFileType shapeType = (ShapeFileType)ReadInt();

			if (shapeType == ShapeFileType.NullShape)
			{
				return null;
			}

			// A record whose shape type differs from this reader's type throws; it is not skipped.
			if (shapeType != ShapeFileType)
			{
				throw ExceptionHelper.InvalidOperation(Localization.FormatInvariant("Record shape type '{0}' differs from reader shape type '{1}'.", shapeType, ShapeFileType));
			}

			Geometry retGeometry = ParseCore();

			//This is a safety measure if there is junk at the end
			// of a record. It should not happen, but the spec indicates that
			// it could.
			if (binaryReader.BaseStream.CanSeek)
			{
				binaryReader.BaseStream.Seek(finalRecordPosition, SeekOrigin.Begin);
			}

			return retGeometry;
		}

		// All ints and doubles are Little Endian unless otherwise noted.
		// See the spec for more information.
		// ============
		// = Reader functions =
		// ============
		protected int ReadInt()
		{
			int retInt = binaryReader.ReadInt32();
			return retInt;
		}

		protected int[] ReadInts(int count)
		{
			CheckCount(count, 4);
			int[] retInts = new int[count];
			byte[] bytes = binaryReader.ReadBytes(count * 4);
			// ReadBytes returns a short array at end of stream instead of throwing, so the length
			// is checked here.
			if (bytes.Length < count * 4)
			{
				throw new EndOfStreamException();
			}
			int byteOffset = 0;
			for (int i = 0; i < count; ++i)
			{
				retInts[i] = BitConverter.ToInt32(bytes, byteOffset);
				byteOffset += 4;
			}
			return retInts;
		}

		protected double ReadDouble()
		{
			double retDouble = binaryReader.ReadDouble();
			return retDouble;
		}

		protected double[] ReadDoubles(int count)
		{
			CheckCount(count, 8);
			double[] ret = new double[count];
			byte[] bytes = binaryReader.ReadBytes(count * 8);
			if (bytes.Length < count * 8)
			{
				throw new EndOfStreamException();
			}
			int byteOffset = 0;
			for (int i = 0; i < count; ++i)
			{
				ret[i] = BitConverter.ToDouble(bytes, byteOffset);
				byteOffset += 8;
			}
			return ret;
		}

		// =================================
		// = Bounding Box =
		// =================================
		internal BoundingBox ReadBoundingBox()
		{
			double[] doubles = ReadDoubles(4);
			// The four doubles go to the box in stream order, the same order ReadPoints uses for a
			// point's own box (x, y, x, y).
			BoundingBox box = new BoundingBox(doubles[0], doubles[1], doubles[2], doubles[3]);
			return box;
		}

		private void CheckCount(int count, int elementSize)
		{
			Stream stream = binaryReader.BaseStream;
			// On a seekable stream, a count whose bytes exceed what remains is rejected before any
			// allocation, and the long cast keeps count * elementSize from overflowing; on a
			// non-seekable stream only negative counts are caught, and a short read fails later in
			// ReadInts or ReadDoubles.
			if (count < 0 || (stream.CanSeek && (long)count * elementSize > stream.Length - stream.Position))
			{
				throw ExceptionHelper.InvalidOperation(Localization.FormatInvariant("Invalid element count '{0}' in record.", count));
			}
		}

		protected List<PointGeometry> ReadPoints(int numPoints)
		{
			CheckCount(numPoints, 16);
			// When the stream length can't be checked, initial capacity is capped at one block, so
			// a large count doesn't preallocate a huge list before the points are actually read.
			List<PointGeometry> retList = new List<PointGeometry>(binaryReader.BaseStream.CanSeek ? numPoints : Math.Min(numPoints, 506));

			if (numPoints == 0)
			{
				return retList;
			}
			int blockSize = Math.Min(numPoints, 506);

			int count = 0;


			// Points are read 506 at a time; for example, 1000 points give 1000/506+1 = 2 passes
			// reading 1012 and then 988 doubles, and an exact multiple such as 506 ends with a
			// pass that reads zero doubles and adds nothing.
			for (int i = 0; i < numPoints / blockSize + 1; i++)
			{
				double[] coords = ReadDoubles(2 * Math.Min(blockSize, numPoints - count));

				for (int j = 0; j < blockSize && count < numPoints; count++, j++)
				{
					double x = coords[2 * j];
					double y = coords[2 * j + 1];
					retList.Add(new PointGeometry(x, y, new BoundingBox(x, y, x, y)));
				}
			}

			return retList;
		}

		/// <summary>
		/// Reads part start offsets using the same block scheme as ReadPoints, 2024 ints per block.
		/// </summary>
		protected List<int> ReadParts(int numParts)
		{
			CheckCount(numParts, 4);
			List<int> returnList = new List<int>(binaryReader.BaseStream.CanSeek ? numParts : Math.Min(numParts, 2024));

			if (numParts == 0)
			{
				return returnList;
			}
			int blockSize = Math.Min(numParts, 2024);


			int count = 0;

			for (int i = 0; i < numParts / blockSize + 1; i++)
			{

				int[] coords = ReadInts(Math.Min(blockSize, numParts - count));

				for (int j = 0; j < blockSize && count < numParts; count++, j++)
				{
					returnList.Add(coords[j]);
				}
			}
			return returnList;
		}

		/// <summary>
		/// Each entry of parts is the index of a part's first point, and a part runs to the next
		/// offset or to the end of points; for example, parts [0,3] with 5 points give arrays of 3
		/// and 2 points, and empty parts give an empty list.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal static List<Pair<double, double>[]> SplitIntoParts(List<int> parts, List<PointGeometry> points)
		{
			List<Pair<double, double>[]> returnList = new List<Pair<double, double>[]>();
			for (int i = 0; i < parts.Count; i++)
			{
				List<PointGeometry> range = GetPartRange(i, parts, points);
				returnList.Add(CreatePointArray(range));
			}
			return returnList;
		}
		private static Pair<double, double>[] CreatePointArray(List<PointGeometry> points)
		{
			Pair<double, double>[] returnArray = new Pair<double, double>[points.Count];
			for (int i = 0; i < points.Count; i++)
			{
				returnArray[i] = new Pair<double, double>(points[i].X, points[i].Y);
			}
			return returnArray;
		}
		private static List<PointGeometry> GetPartRange(int i, List<int> parts, List<PointGeometry> points)
		{
			int range = 0;
			if (i < parts.Count - 1)
			{
				range = (parts[i + 1] - parts[i]);
			}
			else
			{
				range = points.Count - parts[i];
			}
			// Offsets must lie within points and must not decrease; otherwise the record is
			// rejected instead of letting GetRange throw.
			if (parts[i] < 0 || parts[i] > points.Count || range < 0 || range > points.Count - parts[i])
			{
				throw ExceptionHelper.InvalidOperation(Localization.FormatInvariant("Invalid part offset '{0}' in record.", parts[i]));
			}
			return points.GetRange(parts[i], range);
		}
	}
}
