using System;
using System.Collections.Generic;
using System.IO;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Geometries
{
	/// <summary>
	/// Represents a polygon.
	/// </summary>
	[DoNotUseOutsideAssembly]
	class WKBPolyhedralSurfaceM : WKBGeometry
	{
		/// <summary>
		/// Shared by every instance and returned by Type.
		/// </summary>
		private static WKBType wkbType = WKBType.PolyhedralSurfaceM;
		private WKBPolygonM[] polygons;

		/// <summary>
		/// Constructs a new instance of <see cref="WKBPolyhedralSurfaceM"/>.
		/// </summary>
		/// <param name="reader">The reader from which to read Well Known Binary data.</param>
		/// <param name="readHeader">Whether to read the WKB header or not while creating the <see cref="WKBPolyhedralSurfaceM"/>, i.e. whether the
		/// polygon object's as well as its children's headers have last been handled outside the build process or not.
		/// </param>
		public WKBPolyhedralSurfaceM(BinaryReader reader, bool readHeader) : base(reader, readHeader, WKBType.PolyhedralSurfaceM)
		{
			// Each member polygon carries its own header, so every one is read with readHeader set
			// to true, whatever this object's readHeader is.
			uint numPolygons = reader.ReadUInt32();
			var polygonList = new List<WKBPolygonM>();

			// A signed int is compared with the uint count, so both are widened to long and the
			// loop cannot overflow.
			for (int i = 0; i < numPolygons; i++)
			{
				polygonList.Add(new WKBPolygonM(reader, true));
			}
			polygons = polygonList.ToArray();
			// Must come after the polygons are read, because the box is built from them.
			BoundingBox = CreateBoundingBox(GetEnumerator());
		}

		/// <summary>
		/// Writes the parameters of this instance in to the stream encapsulated by the given <paramref name="writer"/>.
		/// </summary>
		/// <param name="writer">The writer to use for writing the parameters.</param>
		protected override void WriteBytesCore(BinaryWriter writer)
		{
			// The count is written first so the reader constructor can read the data back in the
			// same order.
			writer.Write((uint)polygons.Length);
			for (uint i = 0; i < polygons.Length; i++)
			{
				// Writing each member with its header matches the reader, which passes true for
				// every member.
				polygons[i].WriteBytes(writer, true); // Headers are included in polygons.
			}
		}

		/// <summary>
		/// Gets the type of this <see cref="WKBGeometry"/> instance.
		/// </summary>
		public override WKBType Type
		{
			get
			{
				return wkbType;
			}
		}

		/// <summary>
		/// Gets an enumerator returning sub-geometries. It's used to validate this instances cache size.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal override IEnumerator<IGeometry> GetEnumerator()
		{
			for (uint i = 0; i < polygons.Length; i++)
			{
				yield return (polygons[i]);
			}
		}

		/// <summary>
		/// Gets the number of bytes that this object would have if it were
		/// written to a byte stream only taking in to account the cache size
		/// of its filed members and not its inherited cache size or the cache size
		/// of any child objects. The byte number includes overhead such as .NET object 
		/// headers, and also takes into account memory alignment (for example, a bool 
		/// may be stored as a 32-bit value for proper memory alignment).
		/// </summary>
		protected override int ByteSizeCore
		{
			// Only the reference to the polygon array is counted. The polygons are added in
			// SizeWithChildrenCore.
			get { return SizeOfPtr; }
		}

		/// <summary>
		/// Gets the size of this object plus all referenced objects
		/// within this object's object graph.  This operation should be O ( N log N ) where N is the numbere 
		/// of objects in this object's object graph, where size of each object is specified by <see cref="ByteSizeCore"/>.
		/// </summary>
		protected override int SizeWithChildrenCore
		{
			get
			{
				// Total size is this object's own size plus the size of every member polygon,
				// including each polygon's own children.
				int result = ByteSizeCore;
				for (int i = 0; i < polygons.Length; i++)
				{
					result += ((IDataCacheValueType)polygons[i]).SizeWithChildren;
				}
				return result;
			}
		}
	}
}
