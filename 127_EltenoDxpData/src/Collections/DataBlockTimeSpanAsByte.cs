using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;

namespace Elteno.Dxp.Data.Collections
{
	/// <summary>
	/// Low memory usage timespan DataBlock
	/// </summary>
	[Serializable]
	[DoNotUseOutsideAssembly]
	internal class DataBlockTimeSpanAsByte : FixedSizedDataBlock<TimeSpan>
	{
		#region Private fields

		private byte[] nativeCachedBlock;

		/// <summary>
		/// Offset and factor are in ticks. A byte b stores the time span factor*b - offset, so
		/// values range from -offset to 255*factor - offset.
		/// </summary>
		private long offset;

		private long factor;

		#endregion

		#region  Constructors

		internal DataBlockTimeSpanAsByte(byte[] block, int firstIndex, long offset, long factor)
		{
			Init(block, DataType.SizeOfItems(block), firstIndex, DataBlockStorage.Instance);
			this.offset = offset;
			this.factor = factor;
			CompressedVersion = 2;
		}

		internal DataBlockTimeSpanAsByte(byte[] block, int firstIndex, long offset, long factor, bool lowPriorityBlock, bool nonPageableBlock)
		{
			LowPriorityBlock = lowPriorityBlock;
			NonPageableBlock = nonPageableBlock;
			Init(block, DataType.SizeOfItems(block), firstIndex, DataBlockStorage.Instance);
			this.offset = offset;
			this.factor = factor;
			CompressedVersion = 2;
		}

		/// <summary>
		/// Copy constructor
		/// </summary>
		/// <param name="dataBlock"></param>
		internal DataBlockTimeSpanAsByte(DataBlockTimeSpanAsByte dataBlock)
		{
			// The copy takes offset and factor unchanged, so the cloned bytes decode to the same
			// spans.
			byte[] block = (byte[])dataBlock.Block.Clone();
			LowPriorityBlock = dataBlock.LowPriorityBlock;
			NonPageableBlock = dataBlock.NonPageableBlock;
			Init(block, dataBlock.ByteSize, dataBlock.FirstIndex, DataBlockStorage.Instance);
			Writeable = dataBlock.Writeable;
			InstantiatedVersion = dataBlock.InstantiatedVersion;
			CompressedVersion = dataBlock.CompressedVersion;
			offset = dataBlock.Offset.Ticks;
			factor = dataBlock.Factor;
		}

		internal DataBlockTimeSpanAsByte(DataBlock<TimeSpan> dataBlock, long offset, long factor)
		{
			// Convert from TimeSpan block to byte block
			byte[] block = new byte[dataBlock.Count];
			int dest = 0;

			foreach (TimeSpan span in dataBlock) {
				// Encodes each span as (ticks + offset) / factor using integer division, which
				// rounds toward zero. For example, offset 0 and factor 10 000 store 1.5 ms as 1.
				// The cast to byte silently wraps results outside 0..255, unlike the checks in the
				// indexer setter.
				block[dest++] = (byte)((span.Ticks + offset) / factor);
			}


			LowPriorityBlock = dataBlock.LowPriorityBlock;
			NonPageableBlock = dataBlock.NonPageableBlock;
			Init(block, dataBlock.ByteSize, dataBlock.FirstIndex, DataBlockStorage.Instance);
			Writeable = dataBlock.Writeable;
			InstantiatedVersion = dataBlock.InstantiatedVersion;
			CompressedVersion = dataBlock.CompressedVersion;
			this.offset = offset;
			this.factor = factor;
		}

		/// <summary>
		/// Deserialization constructor
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		private DataBlockTimeSpanAsByte(SerializationInfo info, StreamingContext context)
		{
			// Streams without a "CompressedVersion" entry read as 0 until it is overwritten below.
			CompressedVersion = 0;
			byte[] block = null;
			SerializationInfoEnumerator infoEnumerator = info.GetEnumerator();
			while (infoEnumerator.MoveNext()) {
				switch (infoEnumerator.Name) {
					case "Version":
						InstantiatedVersion = (byte)infoEnumerator.Value;
						break;
					case "CompressedVersion":
						CompressedVersion = (byte)infoEnumerator.Value;
						break;
					case "ByteSize":
						ByteSize = (int)infoEnumerator.Value;
						break;
					case "FirstIndex":
						FirstIndex = (int)infoEnumerator.Value;
						break;
					case "LastIndex":
						LastIndex = (int)infoEnumerator.Value;
						break;
					case "BlockLength":
						Count = (int)infoEnumerator.Value;
						break;
					case "LowPriority":
						LowPriorityBlock = (bool)infoEnumerator.Value;
						break;
					case "NonPageable":
						NonPageableBlock = (bool)infoEnumerator.Value;
						break;
					case "Block":
						block = (byte[])infoEnumerator.Value;
						break;
					case "Offset":
						offset = (long)infoEnumerator.Value;
						break;
					case "Factor":
						factor = (long)infoEnumerator.Value;
						break;
				}
			}
			InstantiatedVersion = 5;
			CompressedVersion = 2;

			nativeCachedBlock = block;
			Writeable = false; // Deserialized blocks are NEVER writeable

			WaitingForPageIn = false;
			Storage = DataBlockStorage.Instance;
			Storage.Add(this, LowPriorityBlock, NonPageableBlock);

			HasBeenRegistred = true;
			Initialized = true;
			IsDeserializedBlock = true;
		}

		#endregion

		#region Public methods

		internal override DataBlock.DataBlockType BlockType
		{
			get { return DataBlockType.DataBlockTimeSpanAsByte; }
		}

		/// <summary>
		/// Subclasses store their data in inner arrays, the outer DataBlock array reference refers to the
		/// first inner array. Mainly used when paging data blocks in to and out of disk.
		/// </summary>
		internal override bool ContainsBlockArray
		{
			get { return true; }
		}

		internal override Array Block
		{
			get
			{
				lock (this) {
					Array block = nativeCachedBlock;
					if (nativeCachedBlock == null) {
						Lock();
						block = nativeCachedBlock;
						Unlock();
					}
					return block;
				}
			}
			[Protected]
			set
			{
				ExecuteAfterWait(this, delegate ()
				{
					nativeCachedBlock = (byte[])value;
				}
				);
			}
		}

		internal override bool BlockIsInMemory
		{
			get
			{
				return nativeCachedBlock != null;
			}
		}

		internal override TimeSpan Offset
		{
			get
			{
				return new TimeSpan(offset);
			}
			set
			{
				lock (this) {
					// Offset and factor are part of the hash and of the decoding. Changing them on
					// a shared block would alter every holder's values.
					if (Shared && Initialized) {
						throw new InvalidOperationException("Attempt to change offset for a shared DataBlockTimeSpanAsByte");
					}
					offset = value.Ticks;
					HashCodeValid = false;
				}
			}
		}

		internal long Factor
		{
			get
			{
				return factor;
			}
			set
			{
				lock (this) {
					if (Shared && Initialized) {
						throw new InvalidOperationException("Attempt to change factor for a shared DataBlockTimeSpanAsByte");
					}
					factor = value;
					HashCodeValid = false;
				}
			}
		}

		internal override TimeSpan this[int index] {
			get
			{
				lock (this) {
					if (nativeCachedBlock == null) {
						Lock();
						var value = new TimeSpan(factor * nativeCachedBlock[index - FirstIndex] - offset);
						Unlock();
						return value;
					} else {
						return new TimeSpan(factor * nativeCachedBlock[index - FirstIndex] - offset);
					}
				}
			}
			set
			{
				// Uses the same encoding as the converting constructor, and the range is checked
				// before the write so that no wrapped byte is stored. For example, factor 10 and
				// offset 0 reject any span of 2 560 ticks or more.
				long adjustedValue = (value.Ticks + offset) / factor;

				if(adjustedValue < 0 || adjustedValue > byte.MaxValue) {
					throw new ArgumentOutOfRangeException("value", "Attempt to store a value larger than byte.Max in in DataBlockTimeSpanAsByte");
				}
				if (!Writeable && Initialized) {
					throw new InvalidOperationException("Attempt to changed the value of a read-only DataBlock");
				}
				ExecuteAfterWait(this, delegate ()
					{
						if (nativeCachedBlock == null) {
							Lock();
							nativeCachedBlock[index - FirstIndex] = (byte)adjustedValue;
							// The dirty mark tells storage that any copy on disk is stale and must
							// be rewritten before it is paged out again.
							if (DataStorageLinkItem != null) {
								DataStorageLinkItem.PagingInfo.Dirty = true;
							}
							Unlock();
						} else {
							nativeCachedBlock[index - FirstIndex] = (byte)adjustedValue;
							if (DataStorageLinkItem != null) {
								DataStorageLinkItem.PagingInfo.Dirty = true;
							}
						}
						HashCodeValid = false;
					}
				);
			}
		}

		/// <summary>
		/// Implement this method to serialize data. The method is called 
		/// on serialization.
		/// </summary>
		/// <param name="info">The SerializationInfo to populate with data. </param>
		/// <param name="context">The destination (see StreamingContext) for this serialization. </param>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			lock (this) {
				info.AddValue("Version", InstantiatedVersion);
				info.AddValue("CompressedVersion", CompressedVersion);
				info.AddValue("ByteSize", ByteSize); // Debug
				info.AddValue("FirstIndex", FirstIndex);
				info.AddValue("LastIndex", LastIndex);
				info.AddValue("BlockLength", Count);
				info.AddValue("LowPriority", LowPriorityBlock);
				info.AddValue("NonPageable", NonPageableBlock);
				// The block must be paged in so the real bytes are serialized rather than null.
				Lock();
				info.AddValue("Block", nativeCachedBlock, typeof(byte[]));
				Unlock();
				info.AddValue("Offset", offset);
				info.AddValue("Factor", factor);
			}
		}

		/// <summary>
		/// Returns an enumerator that iterates through the data block.
		/// </summary>
		/// <returns>An <see cref="IEnumerator{T}"/> that can be used to iterate through the collection.</returns>
		/// <seealso cref="IEnumerable{T}"/>
		/// <example>
		/// In many cases you can use <c>foreach</c> instead since that will use the
		/// enumerator which this methods returns automatically.
		/// </example>
		/// <example>
		/// <code language="CS">
		/// <![CDATA[
		/// // Enumerate a DataBlock<TimeSpan>
		/// int count = 0;
		/// IEnumerator<TimeSpan> enumerator = block.GetEnumerator();
		/// while (enumerator.MoveNext()) {
		///    count++;
		///    System.Diagnostics.Trace.WriteLine(enumerator.Current);
		/// }
		/// ]]>
		/// </code>
		/// </example>
		public override IEnumerator<TimeSpan> GetEnumerator()
		{
			return new BlockEnumerator(this);
		}

		#endregion

		#region Protected methods
		internal override DataBlock<TimeSpan> DeepCopy(bool writable)
		{
			if (!writable && Shared) {
				return (DataBlock<TimeSpan>)Storage.ShareDataBlock(this);
			}
			return new DataBlockTimeSpanAsByte(this) { Writeable = writable };
		}

		internal override DataBlock<TimeSpan> CreateNonCompressedBlock()
		{
			return CreateNonCompressedBlock(Writeable);
		}

		internal override bool CanBeSetInMutableState()
		{
			return true;
		}

		internal override bool IsCompressedBlockType()
		{
			return true;
		}

		internal override void Lock()
		{
			lock (this) {
				LockCount++;
				if (LockCount == 1) {
					DataBlockStoragePerformanceCounters.DataBlockStorage.BlockInMemoryLocked();
				}
				if (nativeCachedBlock == null) {
					if (Disposed) {
						throw new InvalidOperationException("Attempt to lock a disposed DataBlock");
					}
					Storage.AddBlockToPageInListAndWait(this);
				}
			}
		}

		internal override void BlockWasPagedOut()
		{
			lock (this) {
				nativeCachedBlock = null;
			}
		}

		internal override void BlockWasPagedIn(Array block)
		{
			lock (this) {
				nativeCachedBlock = (byte[])block;
			}
		}

		protected override DataBlock CreateWritableCopy()
		{
			return new DataBlockTimeSpanAsByte(this) { Writeable = true };
		}

		protected override DataBlock CreateUnsharedCopy()
		{
			return new DataBlockTimeSpanAsByte(this);
		}

		protected override void AddPayloadToHashValue(HashValueBuilder hashValueBuilder)
		{
			// Offset and factor go into the hash, since identical bytes with a different scale
			// decode to different values.
			base.AddPayloadToHashValue(hashValueBuilder);
			hashValueBuilder.Add(offset);
			hashValueBuilder.Add(factor);
		}

		protected override bool IsPayloadEqual(DataBlock dataBlock)
		{
			DataBlockTimeSpanAsByte otherDataBlockTimeSpanAsByte = (DataBlockTimeSpanAsByte)dataBlock;
			lock (otherDataBlockTimeSpanAsByte) {
				// Ok to Dispose recently shared block
				if (otherDataBlockTimeSpanAsByte.Disposed) {
					return false;
				}
				otherDataBlockTimeSpanAsByte.Lock();
			}
			byte[] blockData = (byte[])otherDataBlockTimeSpanAsByte.Block;

			Lock();
			bool result = true;
			// This assumes the other block has at least this block's length. Offset and factor are
			// compared after the unlock because they are plain fields.
			for (int i = 0; i < nativeCachedBlock.Length; i++) {
				if (blockData[i] != nativeCachedBlock[i]) {
					result = false;
					break;
				}
			}
			otherDataBlockTimeSpanAsByte.Unlock();
			Unlock();

			return result && otherDataBlockTimeSpanAsByte.offset == offset && otherDataBlockTimeSpanAsByte.factor == factor;
		}

		protected override void Dispose(bool disposing)
		{
			lock (this) {
				if (!Disposed) {
					if (disposing) {
						if (Locked) {
							return; // Try later
						}
						if (Shared && !HashCodeValid) {
							GetHashCode(); // Force hash code validation before dispose since it MUST be valid for every shared variant when it is disposed
						}
						nativeCachedBlock = null;
					} else { // Destructor
						DecreaseShareToZero();
					}
					Disposed = true;
					// Check if the block have been registered (created from ctor or deserialized)
					if (HasBeenRegistred) {
						lock (this) {
							Storage.RemoveBlock(this, GetHashCode());
						}
					}
				}
			}
		}
		#endregion

		#region Private methods and properties

		private DataBlock<TimeSpan> CreateNonCompressedBlock(bool writeable)
		{
			TimeSpan[] block = new TimeSpan[this.Count];
			Lock();
			for (int i = 0; i < block.Length; i++) {
				// Every row is decoded with the current offset and factor, as in the indexer.
				block[i] = new TimeSpan(factor * nativeCachedBlock[i] - offset);
			}
			Unlock();

			DataBlock<TimeSpan> result = new FixedSizedDataBlock<TimeSpan>(block, FirstIndex);
			if (!writeable) {
				result = result.AsReadOnly();
			}
			return result;
		}

		#endregion

		#region Private Classes

		/// <summary>
		/// Enumerates DataBlocks. Support multi-threading as long as the enumerated block is locked during the entire enumeration
		/// </summary>
		private class BlockEnumerator : IEnumerator<TimeSpan>, IDisposable
		{
			#region Constructor, destructor, dispose

			/// <summary>
			/// Constructor
			/// </summary>
			public BlockEnumerator(DataBlockTimeSpanAsByte block)
			{
				this.block = block;
				blockSize = block.Count;
				this.block.Lock();
				blockData = (byte[])block.Block;
				index = -1;
				// Offset and factor are captured at creation, so later changes to them do not
				// affect an enumeration already running.
				offset = block.Offset.Ticks;
				factor = block.Factor;
			}

			/// <summary>
			/// Destructor
			/// </summary>
			~BlockEnumerator()
			{
				CorePerformanceCounters.DocumentModelFramework.FinalizerCalledData();
				Dispose(false);
			}

			object System.Collections.IEnumerator.Current
			{
				get { return Current; }
			}

			/// <summary>
			/// Gets the element in the collection at the current position of the enumerator.
			/// </summary>
			/// <returns>The element in the collection at the current position of the enumerator.</returns>
			public TimeSpan Current
			{
				get
				{
					// Current is valid only after MoveNext has returned true. Before that, index
					// -1 makes the array access throw.
					return new TimeSpan(factor * blockData[index] - offset);
				}
			}

			/// <summary>
			/// Advances the enumerator to the next element of the collection.
			/// </summary>
			/// <returns>
			/// true if the enumerator was successfully advanced to the next element; false if the enumerator has passed the end of the collection.
			/// </returns>
			public bool MoveNext()
			{
				if (++index < blockSize) {
					return true;
				} else {
					return false;
				}
			}

			/// <summary>
			/// Resetting is not supported.
			/// </summary>
			public void Reset()
			{
				throw new System.NotSupportedException();
			}

			/// <summary>
			/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
			/// </summary>
			public void Dispose()
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}

			/// <summary>
			/// Releases unmanaged and - optionally - managed resources.
			/// </summary>
			/// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
			protected void Dispose(bool disposing)
			{
				if (!disposed) {
					if (block != null) {
						block.Unlock();
						block = null;
					}
					disposed = true;
				}
			}

			#endregion

			#region Private fields

			/// <summary>
			/// The DataBlockTimeSpanAsByte instance being enumerated.
			/// </summary>
			private DataBlockTimeSpanAsByte block;

			/// <summary>
			/// The native data array, i.e. block.Block.
			/// </summary>
			private readonly byte[] blockData;

			/// <summary>
			/// The current index.
			/// </summary>
			private int index;

			/// <summary>
			/// The block size.
			/// </summary>
			private readonly int blockSize;

			/// <summary>
			/// True after Dispose() is called.
			/// </summary>
			private bool disposed;

			private readonly long offset;

			private readonly long factor;

			#endregion

		}

		#endregion
	}
}
