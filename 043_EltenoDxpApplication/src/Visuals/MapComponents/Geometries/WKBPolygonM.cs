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
	class WKBPolygonM : WKBGeometry
	{
		/// <summary>
		/// Shared by every instance and returned by Type.
		/// </summary>
		private static WKBType wkbType = WKBType.PolygonM;
		private LinearRingM[] rings;

		/// <summary>
		/// Constructs a new instance of <see cref="WKBPolygonM"/>.
		/// </summary>
		/// <param name="reader">The reader from which to read Well Known Binary data.</param>
		/// <param name="readHeader">Whether to read the WKB header or not while creating the <see cref="WKBPolygonM"/>, i.e. whether the
		/// polygon object's as well as its children's headers have last been handled outside the build process or not.
		/// </param>
		public WKBPolygonM(BinaryReader reader, bool readHeader) : base(reader, readHeader, WKBType.PolygonM)
		{
			// The ring count comes first, then the rings in order. A count of zero gives an empty
			// ring array.
			uint numRings = reader.ReadUInt32();
			var ringList = new List<LinearRingM>();

			for (uint currentRing = 0; currentRing < numRings; currentRing++)
			{
				ringList.Add(new LinearRingM(reader));
			}
			rings = ringList.ToArray();
			// Must come after the rings are filled, because the box is built from them.
			BoundingBox = CreateBoundingBox(GetEnumerator());
		}

		/// <summary>
		/// Gets the rings comprising this <see cref="WKBPolygonM"/> instance.
		/// </summary>
		public LinearRingM[] Rings
		{
			get { return rings; }
		}

		/// <summary>
		/// Writes the parameters of this instance in to the stream encapsulated by the given <paramref name="writer"/>.
		/// </summary>
		/// <param name="writer">The writer to use for writing the parameters.</param>
		protected override void WriteBytesCore(BinaryWriter writer)
		{
			// The ring count is written first so the reader constructor can read the data back in
			// the same order.
			writer.Write((uint)rings.Length);
			for (uint i = 0; i < rings.Length; i++)
			{
				rings[i].WriteBytesCore(writer);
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
			// Also serves as the source for CreateBoundingBox in the constructor.
			for (uint i = 0; i < rings.Length; i++)
			{
				yield return rings[i];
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
			// Only the reference to the ring array is counted. The rings are added in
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
				// Total size is this object's own size plus the size of every ring, including each
				// ring's own children.
				int result = ByteSizeCore;
				for (int i = 0; i < rings.Length; i++)
				{
					result += ((IDataCacheValueType)rings[i]).SizeWithChildren;
				}
				return result;
			}
		}
	}
}
