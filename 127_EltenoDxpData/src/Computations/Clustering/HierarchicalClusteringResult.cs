/*
 * Holds the outcome of a hierarchical clustering: two lists of row indexes naming the pair merged
 * at each step, a list of merge heights, a row ordering, and the origin of the height column. Each
 * constructor ends by making the four lists read-only, and the getters return those same
 * instances. The type can serialize in two ways. A persistence context gets a custom binary
 * stream, written by WriteToStream and read back by BuildFromPersistanceStream. Any other context
 * stores the lists and the origin as plain serialization values.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Security.Permissions;

using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Computations.Clustering {
	/// <summary>
	/// Result of hierarchical clustering.
	/// </summary>
	[Serializable]
	[PersistenceVersion(6, 0)]
    [ApiVersion("3.0.0")]
	[SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix")]
	[Immutable]
	public sealed class HierarchicalClusteringResult : ISerializable, IDataCacheValueType {
		/// <summary>
		/// Step i of the clustering is described by merge1[i], merge2[i] and height[i], so these
		/// three lists are read in parallel.
		/// </summary>
		private readonly PageableList<int> merge1;
		private readonly PageableList<int> merge2;
		private readonly PageableList<double> height;
		private readonly ColumnOrigin heightOrigin;
		private readonly PageableList<int> order;

		/// <summary>
		/// Takes the caller's lists as they are and marks them read-only, so the caller must not
		/// expect to change them afterwards.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal HierarchicalClusteringResult(PageableList<int> merge1, PageableList<int> merge2,
			PageableList<double> height, ColumnOrigin heightOrigin, PageableList<int> order) {
			this.merge1 = merge1;
			this.merge2 = merge2;
			this.height = height;
			this.heightOrigin = heightOrigin;
			this.order = order;

			this.merge1.SetReadOnly();
			this.merge2.SetReadOnly();
			this.height.SetReadOnly();
			this.order.SetReadOnly();
		}

		/// <summary>
		/// Wraps each ChunkedList in a new PageableList, and all four share a single settings
		/// instance.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal HierarchicalClusteringResult(ChunkedList<int> merge1, ChunkedList<int> merge2,
			ChunkedList<double> height, ColumnOrigin heightOrigin, ChunkedList<int> order) {

			PageableListSettings settings = new PageableListSettings();
			this.merge1 = new PageableList<int>(settings, merge1);
			this.merge2 = new PageableList<int>(settings, merge2);
			this.height = new PageableList<double>(settings, height);
			this.heightOrigin = heightOrigin;
			this.order = new PageableList<int>(settings, order);

			this.merge1.SetReadOnly();
			this.merge2.SetReadOnly();
			this.height.SetReadOnly();
			this.order.SetReadOnly();
		}

		/// <summary>
		/// Constructs an instance by deserializing.
		/// </summary>
		/// <param name="info">Serialization data</param>
		/// <param name="context">Serialization context</param>
		[SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
		private HierarchicalClusteringResult(SerializationInfo info, StreamingContext context) {
			// In a persistence context the data comes from an embedded binary resource, not from
			// individual values.
			if (context.IsPersistenceSerialization()) {
				PersistenceVersionAttribute version = null;
				// When the context carries no Context object, version stays null and the header
				// version check inside BuildFromPersistanceStream is skipped.
				if (context.Context != null) {
					version = context.GetPersistedVersion(info, typeof (HierarchicalClusteringResult));
				}
				EmbeddedResource persisted = (EmbeddedResource) info.GetValue("EmbeddedHierarchicalClusteringResult", typeof (EmbeddedResource));
				using (Stream stream = persisted.OpenRead()) BuildFromPersistanceStream(stream, version, out merge1, out merge2, out height, out order);
				// The binary stream does not contain the height origin, so it is rebuilt as a
				// source column marked as coming from persistence.
				heightOrigin = ColumnOrigin.SourceColumn("HierarchicalClusteringResult.Height", string.Empty,
					DataOrigin.Persistence);
			} else {
				// These keys must match the names written by GetObjectData in its non-persistence
				// branch.
				merge1 = (PageableList<int>) info.GetValue("Merge1", typeof (PageableList<int>));
				merge2 = (PageableList<int>) info.GetValue("Merge2", typeof (PageableList<int>));
				height = (PageableList<double>)info.GetValue("Height", typeof (PageableList<double>));
                order = (PageableList<int>)info.GetValue("Order", typeof(PageableList<int>));
				heightOrigin = info.GetValue<ColumnOrigin>("heightOrigin");
			}
			merge1.SetReadOnly();
			merge2.SetReadOnly();
			height.SetReadOnly();
			order.SetReadOnly();
		}

		/// <summary>
		/// Fist row in each merge pair
		/// </summary>
		public PageableList<int> Merge1 {
			[ApiVersion("3.0.0")]
			get {
				return merge1;
			}
		}

		/// <summary>
		/// Second row in each merge pair
		/// </summary>
		public PageableList<int> Merge2 {
			[ApiVersion("3.0.0")]
			get {
				return merge2;
			}
		}

		/// <summary>
		/// Distance between the merged groups of rows
		/// </summary>
		public PageableList<double> Height {
			[ApiVersion("3.0.0")]
			get {
				return height;
			}
		}

		/// <summary>
		/// A permutation of the numbers 1 to N indicating an ordering of the rows
		/// </summary>
		public PageableList<int> Order {
			[ApiVersion("3.0.0")]
			get {
				return order;
			}
		}

		int IDataCacheValueType.ByteSize {
			[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
			get {
				return 32;
			}
		}

		/// <summary>
		/// The result counts as immutable only when all four lists report that they are immutable.
		/// </summary>
		bool IDataCacheValueType.Immutable {
			get {
				return ((IDataCacheValueType) merge1).Immutable && ((IDataCacheValueType) merge2).Immutable &&
					((IDataCacheValueType) height).Immutable && ((IDataCacheValueType) order).Immutable;
			}
		}

		/// <summary>
		/// Adds this object's own ByteSize to the SizeWithChildren reported by each of the four
		/// lists.
		/// </summary>
		int IDataCacheValueType.SizeWithChildren {
			get {
				return ((IDataCacheValueType) this).ByteSize + ((IDataCacheValueType) merge1).SizeWithChildren + ((IDataCacheValueType) merge2).SizeWithChildren + ((IDataCacheValueType) height).SizeWithChildren + ((IDataCacheValueType) order).SizeWithChildren;
			}
		}

        internal ColumnOrigin HeightOrigin {
			[SuppressMessage("Microsoft.Security", "CA2108:ReviewDeclarativeSecurityOnValueTypes")]
			get {
				return heightOrigin;
			}
		}

		/// <summary>
		/// Serializes this instance.
		/// </summary>
		/// <param name="info">Serialization data</param>
		/// <param name="context">Serialization context</param>
		[SecurityPermission(SecurityAction.LinkDemand, SerializationFormatter = true)]
		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context) {
			if (context.IsPersistenceSerialization()) {
				// Hands over WriteToStream as a callback that produces the binary content of the
				// resource.
				EmbeddedResource resource = new EmbeddedResource("embeddedHierarchicalClusteringResult", WriteToStream, null);
				info.AddValue("EmbeddedHierarchicalClusteringResult", resource, typeof (EmbeddedResource));
			} else {
				// Writes the height origin as a separate value, because the binary persistence
				// format has no place for it.
				info.AddValue("Merge1", merge1);
				info.AddValue("Merge2", merge2);
				info.AddValue("Height", height);
                info.AddValue("Order", order);
				info.AddValue("heightOrigin", heightOrigin);
			}
		}

		[SuppressMessage("Microsoft.Globalization", "CA1303")]
		private static void BuildFromPersistanceStream(Stream stream,
			PersistenceVersionAttribute version,
			out PageableList<int> merge1, out PageableList<int> merge2, out PageableList<double> height, out PageableList<int> order) {
			// The buffer can hold a full chunk of doubles, since 999 values of 8 bytes take 7992
			// bytes.
			const int chunkSize = 999;
			byte[] chunk = new byte[80000];

			int offset;
			int readVersion;
			int readFlags;
			int readRowCount;

			// Read header
			int bytesRead = 12;
			// The header is three ints of 4 bytes each: version, flags and row count N, in the
			// order WriteToStream writes them.
			int readOffset = 0;
			ReadFully(stream, chunk, bytesRead);
			ByteArrayConverter.FromByteArray(chunk, out readVersion, ref readOffset);
			ByteArrayConverter.FromByteArray(chunk, out readFlags, ref readOffset);
			ByteArrayConverter.FromByteArray(chunk, out readRowCount, ref readOffset);
			// Throws when the version and flags from the header fail the IsLessThanOrEqual check
			// against the persisted type version.
			if (!(version == null)) {
				if (!version.IsLessThanOrEqual(readVersion, readFlags)) {
					throw ExceptionHelper.InvalidOperation("Impossible version.");
				}
			}
			// The three merge lists each hold N-1 entries. For example, with N=5 the stream is 12
			// header bytes, 16 for merge1, 16 for merge2, 32 for height and 20 for order, 96 bytes
			// in total. With N=0 the count is -1, so the merge loops do not run.
			int rowIndexMergeCount = readRowCount - 1;

			// Read Merge1 - First row in each merge pair
			PageableList<int> pl_merge1;
			PageableListSettings settings = new PageableListSettings();
			pl_merge1 = new PageableList<int>(settings);
			// Reads the values in chunks of at most 999. For example, 2500 entries are read as
			// 999, 999 and then 502.
			for (offset = 0; offset < rowIndexMergeCount;) {
				readOffset = 0;
				int incr = Math.Min(chunkSize, rowIndexMergeCount - offset);
				bytesRead = incr*sizeof (int);
				ReadFully(stream, chunk, bytesRead);
				for (int i = 0; i < incr; i++) {
					int value;
					ByteArrayConverter.FromByteArray(chunk, out value, ref readOffset);
					pl_merge1.Add(value);
				}
				offset += incr;
			}
			merge1 = pl_merge1; // Must do assignment here for sake of @SetReadOnly
			merge1.SetReadOnly();

			// Read Merge 2 - Second row in each merge pair
			PageableList<int> pl_merge2 = new PageableList<int>(settings);
			for (offset = 0; offset < rowIndexMergeCount;) {
				readOffset = 0;
				int incr = Math.Min(chunkSize, rowIndexMergeCount - offset);
				bytesRead = incr * sizeof (int);
				ReadFully(stream, chunk, bytesRead);
				for (int i = 0; i < incr; i++) {
					int value;
					ByteArrayConverter.FromByteArray(chunk, out value, ref readOffset);
					pl_merge2.Add(value);
				}
				offset += incr;
			}
			merge2 = pl_merge2;
			merge2.SetReadOnly();

			// Read Height - Distance between the merged groups of rows
			PageableList<double> pl_height;
			pl_height = new PageableList<double>(settings);
			for (offset = 0; offset < rowIndexMergeCount;) {
				readOffset = 0;
				int incr = Math.Min(chunkSize, rowIndexMergeCount - offset);
				bytesRead = incr * sizeof (double);
				ReadFully(stream, chunk, bytesRead);
				for (int i = 0; i < incr; i++) {
					double value;
					ByteArrayConverter.FromByteArray(chunk, out value, ref readOffset);
					pl_height.Add(value);
				}
				offset += incr;
			}
			height = pl_height; // Must do assignment here for sake of @SetReadOnly
			height.SetReadOnly();

			// Read Order
			PageableList<int> pl_order = new PageableList<int>(settings);
			// The order list holds N entries, one more than each merge list.
			for (offset = 0; offset < readRowCount;) {
				readOffset = 0;
				int incr = Math.Min(chunkSize, readRowCount - offset);
				bytesRead = incr * sizeof (int);
				ReadFully(stream, chunk, bytesRead);
				for (int i = 0; i < incr; i++) {
					int value;
					ByteArrayConverter.FromByteArray(chunk, out value, ref readOffset);
					pl_order.Add(value);
				}
				offset += incr;
			}
			order = pl_order; // Must do assignment here for sake of @SetReadOnly
			order.SetReadOnly();
		}

		/// <summary>
		/// Stream.Read may return fewer bytes than asked for, so this loops until count bytes are
		/// in the buffer. It throws EndOfStreamException if the stream ends first.
		/// </summary>
		private static void ReadFully(Stream stream, byte[] buffer, int count) {
			int total = 0;
			while (total < count) {
				int n = stream.Read(buffer, total, count - total);
				if (n <= 0) {
					throw new EndOfStreamException();
				}
				total += n;
			}
		}

        [SuppressMessage("Microsoft.Globalization", "CA1303")]
		private void WriteToStream(Stream stream) {
			// The 12-byte buffer fits the header and is then reused for single 4-byte or 8-byte
			// values.
			int offset = 0;
			byte[] chunk = new byte[12];
			// The layout written here must match what BuildFromPersistanceStream reads: the
			// header, then merge1, merge2, height and order with no separators.
			int version = 6;
			int flags = 0; // No flags defined yet

			ByteArrayConverter.ToByteArrayInt(version, chunk, ref offset);
			ByteArrayConverter.ToByteArrayInt(flags, chunk, ref offset);
			// The reader takes this count as N and expects N-1 entries in each merge list.
			ByteArrayConverter.ToByteArrayInt(Order.Count, chunk, ref offset);
			stream.Write(chunk, 0, 12);

			// Write Merge1
			foreach (int value in this.Merge1) {
				// ToByteArrayInt moves offset past the bytes it wrote, so offset then gives the
				// number of bytes to send to the stream.
				offset = 0;
				ByteArrayConverter.ToByteArrayInt(value, chunk, ref offset);
				stream.Write(chunk, 0, offset);
			}

			// Write Merge2
			foreach (int value in this.Merge2) {
				offset = 0;
				ByteArrayConverter.ToByteArrayInt(value, chunk, ref offset);
				stream.Write(chunk, 0, offset);
			}

			// Write Height
			foreach (double value in this.Height) {
				offset = 0;
				ByteArrayConverter.ToByteArrayDouble(value, chunk, ref offset);
				stream.Write(chunk, 0, offset);
			}

			// Write Order
			foreach (int value in this.Order) {
				offset = 0;
				ByteArrayConverter.ToByteArrayInt(value, chunk, ref offset);
				stream.Write(chunk, 0, offset);
			}
		}
	}
}
