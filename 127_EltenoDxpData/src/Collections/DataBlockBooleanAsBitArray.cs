/*
 * Stores a block of bool values packed 32 to a uint word, with item i kept in bit i%32 of word
 * i/32, so each value costs one bit instead of one byte. The shared DataBlockStorage can page the
 * packed array out: BlockWasPagedOut sets it to null, and Lock hands the block to storage so the
 * array comes back through BlockWasPagedIn. A reader or writer that finds the array null wraps its
 * access in Lock and Unlock, and the enumerator holds a lock for its whole life. Copying,
 * serialization, hashing and equality all work on the packed words, and CreateNonCompressedBlock
 * expands them back into a plain bool array block.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;

namespace Elteno.Dxp.Data.Collections
{
	/// <summary>
	/// DataBlockBooleanAsBitArray stores bool values in a bit-array to substantially reduce heap usage.
	/// </summary>
	[Serializable]
	[DoNotUseOutsideAssembly]
	internal class DataBlockBooleanAsBitArray : FixedSizedDataBlock<bool>
	{
		#region Private variables

		/// <summary>
		/// Packed payload, null while the block is paged out. When CreateFromBooleanArray builds
		/// it, the unused bits past Count in the last word are zero.
		/// </summary>
		private uint[] bitArray;
		#endregion

		#region Constructors

		internal DataBlockBooleanAsBitArray(bool[] boolValues, int firstIndex)
		{
			bitArray = CreateFromBooleanArray(boolValues);
			// LastIndex is firstIndex + length - 1, so 10 values starting at 5 cover indexes
			// 5..14. The byte size is that of the packed uint array, not of the original bools.
			Init(bitArray, DataType.SizeOfItems(bitArray), firstIndex, firstIndex + boolValues.Length - 1, boolValues.Length, DataBlockStorage.Instance);
			Count = boolValues.Length;
			CompressedVersion = 2;
		}

		internal DataBlockBooleanAsBitArray(bool[] boolValues, int firstIndex, bool lowPriorityBlock, bool nonPageableBlock)
		{
			// The priority flags are assigned before Init so they are already set when Init runs.
			LowPriorityBlock = lowPriorityBlock;
			NonPageableBlock = nonPageableBlock;
			bitArray = CreateFromBooleanArray(boolValues);
			Init(bitArray, DataType.SizeOfItems(bitArray), firstIndex, firstIndex + boolValues.Length - 1, boolValues.Length, DataBlockStorage.Instance);
			CompressedVersion = 2;
		}

		internal DataBlockBooleanAsBitArray(FixedSizedDataBlock<bool> dataBlock)
		{
			int byteSize = 0;
			uint[] bitArray = null;
			// A source that is already a bit-array block is copied by cloning its words and
			// keeping its byte size. Any other source must expose a bool[] Block, which is packed
			// afresh and sized again.
			if (dataBlock.BlockType == DataBlockType.DataBlockBooleanAsBitArray)
			{
				bitArray = (uint[])dataBlock.Block.Clone();
				byteSize = dataBlock.ByteSize;
			}
			else
			{
				bitArray = CreateFromBooleanArray((bool[])dataBlock.Block);
				byteSize = DataType.SizeOfItems(bitArray);
			}

			LowPriorityBlock = dataBlock.LowPriorityBlock;
			NonPageableBlock = dataBlock.NonPageableBlock;
			Init(bitArray, byteSize, dataBlock.FirstIndex, dataBlock.LastIndex, dataBlock.Count, DataBlockStorage.Instance);
			Count = dataBlock.Count;
			Writeable = dataBlock.Writeable;
			InstantiatedVersion = dataBlock.InstantiatedVersion;
			CompressedVersion = dataBlock.CompressedVersion;
		}

		/// <summary>
		/// The base constructor restores the common fields, and only the BitArray entry is taken
		/// here. The version numbers are then set to the current values, and the block is
		/// registered with storage so that Dispose will remove it later.
		/// </summary>
		DataBlockBooleanAsBitArray(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			SerializationInfoEnumerator enumerator = info.GetEnumerator();
			while (enumerator.MoveNext())
			{
				if (enumerator.Name == "BitArray")
				{
					this.bitArray = (uint[])enumerator.Value;
				}
			}

			InstantiatedVersion = 5;
			CompressedVersion = 2;

			Storage.Add(this, LowPriorityBlock, NonPageableBlock);
			HasBeenRegistred = true;
			Initialized = true;
		}

		#endregion

		#region Internal explicit implementations

		internal override DataBlockType BlockType
		{
			get { return DataBlockType.DataBlockBooleanAsBitArray; }
		}

		internal override bool ContainsBlockArray
		{
			get { return true; }
		}

		internal override Array Block
		{
			get
			{
				lock (this)
				{
					Array tmp = bitArray;

					// When the array is paged out, a Lock/Unlock pair forces it back in, so the
					// caller gets the words rather than null.
					if (bitArray == null)
					{
						Lock();
						tmp = bitArray;
						Unlock();
					}

					return tmp;
				}
			}
		[Protected]
			set
			{
				ExecuteAfterWait(this, delegate() { bitArray = (uint[])value; });
			}
		}

		internal override bool BlockIsInMemory
		{
			get { return bitArray != null; }
		}
		#endregion

		#region Public properties

		[DoNotUseOutsideAssembly]
		internal uint[] BitArray
		{
			get { return bitArray; }
		}
		#endregion

		#region Explicit interface implementations

		internal override bool this[int index]
		{
			get
			{
				lock (this)
				{
					// Converts the index to a block-relative position. With FirstIndex 100, index
					// 137 is item 37, found in word 37/32 = 1 at bit 37%32 = 5.
					int zeroBasedIndex = index - FirstIndex;

					// The bound is Count, not the array length, so the padding bits in the last
					// word can never be reached.
					if (zeroBasedIndex >= Count || zeroBasedIndex < 0)
						throw new IndexOutOfRangeException();

					if (bitArray == null)
					{
						Lock();
						bool value = (bitArray[zeroBasedIndex / 32] & (1 << (zeroBasedIndex % 32))) != 0;
						Unlock();
						return value;
					}

					// For bit 31 the int mask 1 << 31 is negative. The uint and int operands widen
					// to long, and the AND is still non-zero exactly when that bit is set.
					return (bitArray[zeroBasedIndex / 32] & (1 << (zeroBasedIndex % 32))) != 0;
				}
			}

			set
			{
				// Writes are refused only once the block is both initialized and read-only, so
				// construction code can still fill it.
				if (!Writeable && Initialized)
				{
					throw new InvalidOperationException("Attempt to changed the value of a read-only DataBlock");
				}

				lock (this)
				{
					int zeroBasedIndex = index - FirstIndex;

					if (zeroBasedIndex >= Count || zeroBasedIndex < 0)
						throw new IndexOutOfRangeException();


					ExecuteAfterWait(this, delegate()
										   {
											   if (bitArray == null)
											   {
												   Lock();
												   if (value)
													   bitArray[zeroBasedIndex / 32] |= (uint)(1 << (zeroBasedIndex % 32));
												   else
													   bitArray[zeroBasedIndex / 32] &= ~(uint)(1 << (zeroBasedIndex % 32));

												   if (DataStorageLinkItem != null)
													   DataStorageLinkItem.PagingInfo.Dirty = true;

												   Unlock();
											   }
											   else
											   {
												   if (value)
													   bitArray[zeroBasedIndex / 32] |= (uint)(1 << (zeroBasedIndex % 32));
												   else
													   bitArray[zeroBasedIndex / 32] &= ~(uint)(1 << (zeroBasedIndex % 32));

												   if (DataStorageLinkItem != null)
													   DataStorageLinkItem.PagingInfo.Dirty = true;
											   }

											   // Any write invalidates the cached hash, because
											   // AddPayloadToHashValue builds it from these words.
											   HashCodeValid = false;
										   });
				}
			}
		}
		#endregion

		#region Serialization Methods

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			lock (this)
			{
				info.AddValue("Version", InstantiatedVersion);
				info.AddValue("CompressedVersion", CompressedVersion);
				info.AddValue("ByteSize", ByteSize);
				info.AddValue("FirstIndex", FirstIndex);
				info.AddValue("LastIndex", LastIndex);
				info.AddValue("BlockLength", Count);
				info.AddValue("LowPriority", LowPriorityBlock);
				info.AddValue("NonPageable", NonPageableBlock);

				// The words are added between Lock and Unlock, so a paged-out block is serialized
				// with its data instead of null.
				Lock();
				info.AddValue("BitArray", bitArray);
				Unlock();
			}
		}

		#endregion

		#region Enumeration methods

		public override IEnumerator<bool> GetEnumerator()
		{
			return new BlockEnumerator(this);
		}


		#endregion

		#region Copy management

		internal override DataBlock<bool> DeepCopy(bool writable)
		{
			// Writable requests always get a private clone. A read-only request on a shared block
			// goes through storage sharing, and otherwise it gets an unshared clone.
			if (writable)
			{
				DataBlock<bool> result =
					new DataBlockBooleanAsBitArray(this).AsWriteable(true) as DataBlock<bool>;
				return result;
			}

			if (Shared)
				return ((DataBlock<bool>)Storage.ShareDataBlock(this));

			return new DataBlockBooleanAsBitArray(this);
		}

		internal override DataBlock<bool> CreateNonCompressedBlock()
		{
			return CreateNonCompressedBlock(Writeable);
		}

		/// <summary>
		/// Returns true because single bits can be changed in place through the indexer.
		/// </summary>
		internal override bool CanBeSetInMutableState()
		{
			return true;
		}

		internal override bool IsCompressedBlockType()
		{
			return true;
		}

		#endregion

		#region Locking

		internal override void Lock()
		{
			lock (this)
			{
				// LockCount counts nested locks, and the performance counter is told only when the
				// count goes from 0 to 1.
				LockCount++;

				if (LockCount == 1)
					DataBlockStoragePerformanceCounters.DataBlockStorage.BlockInMemoryLocked();

				// An absent array on a disposed block is an error. Otherwise the block is queued
				// with storage, and the call waits for the page-in.
				if (bitArray == null)
				{
					if (Disposed)
						throw new InvalidOperationException("Attempt to lock a disposed DataBlock");

					Storage.AddBlockToPageInListAndWait(this);
				}
			}
		}

		internal override void BlockWasPagedOut()
		{
			// Storage callbacks take the same monitor as readers, so an index read never sees the
			// array swapped halfway through.
			lock (this)
			{
				this.bitArray = null;
			}
		}

		internal override void BlockWasPagedIn(Array block)
		{
			lock (this)
			{
				this.bitArray = (uint[])block;
			}
		}
		#endregion

		#region DataBlock implementations

		protected override DataBlock CreateWritableCopy()
		{
			// The clone copies the words, so writes to the copy never reach this block.
			return new DataBlockBooleanAsBitArray(this) { Writeable = true };
		}

		protected override DataBlock CreateUnsharedCopy()
		{
			return new DataBlockBooleanAsBitArray(this);
		}

		protected override void AddPayloadToHashValue(HashValueBuilder hashValueBuilder)
		{
			hashValueBuilder.AddArray(bitArray);
		}

		protected override bool IsPayloadEqual(DataBlock dataBlock)
		{
			DataBlockBooleanAsBitArray block = (DataBlockBooleanAsBitArray)dataBlock;

			// The other block is checked for disposal and locked under its own monitor. It is then
			// compared word by word, padding included, against this block while both are locked.
			// Both locks are released after the loop.
			lock (block)
			{
				if (block.Disposed)
					return false;

				block.Lock();
			}

			uint[] blockStore = block.bitArray;

			this.Lock();
			bool isEqual = true;

			// The loop runs over this block's word count and stops at the first differing word.
			for (int i = 0; i < bitArray.Length; ++i)
			{
				if (blockStore[i] != bitArray[i])
				{
					isEqual = false;
					break;
				}
			}

			block.Unlock();
			this.Unlock();

			return isEqual;
		}

		protected override void Dispose(bool disposing)
		{
			lock (this)
			{
				if (!Disposed)
				{
					// A block that is still locked is left undisposed when disposing. Otherwise
					// any stale hash is recomputed while the array still exists, because
					// RemoveBlock below is given GetHashCode().
					if (disposing)
					{
						if (Locked)
							return;

						if (Shared && !HashCodeValid)
							GetHashCode();

						bitArray = null;
					}
					else
						DecreaseShareToZero();

					Disposed = true;
					if (HasBeenRegistred)
					{
						lock (this)
						{
							Storage.RemoveBlock(this, GetHashCode());
						}
					}
				}
			}
		}
		#endregion

		#region Private helper methods

		static uint[] CreateFromBooleanArray(bool[] boolValues)
		{
			// (Length + 31) / 32 rounds up: 33 values need 2 words, 32 need 1, and an empty array
			// gives 0 words.
			uint[] res = new uint[(boolValues.Length + 31) / 32];

			for (int i = 0; i < boolValues.Length; ++i)
			{
				if (boolValues[i])
					res[i / 32] |= (uint)(1 << (i % 32));
			}

			return res;
		}

		DataBlock<bool> CreateNonCompressedBlock(bool writeable)
		{
			var tmpStore = new bool[Count];
			var i = 0;

			// Expands through this block's own enumerator. The enumerator locks the block for the
			// copy, and foreach disposes it, which releases the lock.
			foreach (bool b in this)
				tmpStore[i++] = b;

			var dataBlock = new FixedSizedDataBlock<bool>(tmpStore, FirstIndex);
			if (!writeable)
				return (DataBlock<bool>)dataBlock.AsReadOnly();

			return dataBlock;
		}
		#endregion

		#region Nested helper class

		/// <summary>
		/// Walks the packed words from a snapshot taken under a lock. The lock is released by
		/// Dispose or, failing that, by the finalizer.
		/// </summary>
		private class BlockEnumerator : IEnumerator<bool>
		{
			private DataBlockBooleanAsBitArray block;
			private uint[] values;
			private bool disposed;
			private int index;
			private readonly int blockSize;

			public BlockEnumerator(DataBlockBooleanAsBitArray block)
			{
				this.block = block;
				this.blockSize = block.Count;

				// Locks before reading the array, so a paged-out block is paged in first and stays
				// loaded for the life of the enumerator.
				this.block.Lock();
				this.values = block.BitArray;
				index = -1;
			}

			/// <summary>
			/// If Dispose was never called, the finalizer still releases the block lock.
			/// </summary>
			~BlockEnumerator()
			{
				CorePerformanceCounters.DocumentModelFramework.FinalizerCalledData();
				Dispose(false);
			}

			#region IEnumerator<bool> Members

			object System.Collections.IEnumerator.Current
			{
				get { return Current; }
			}

			public bool Current
			{
				get { return (this.values[this.index / 32] & (1 << (this.index % 32))) != 0; }
			}

			public bool MoveNext()
			{
				// Iteration is bounded by the Count taken at construction, not by the word count,
				// so the padding bits are never yielded.
				return ++this.index < blockSize;
			}

			public void Reset()
			{
				// Reset is not supported; a new enumerator must be requested instead.
				throw new NotImplementedException();
			}

			#endregion

			#region IDisposable Members

			public void Dispose()
			{
				this.Dispose(true);
				GC.SuppressFinalize(this);
			}

			#endregion

			protected void Dispose(bool disposing)
			{
				if (!disposed)
				{
					if (this.block != null)
					{
						this.block.Unlock();
						this.block = null;
					}

					disposed = true;
					this.values = null;
				}
			}
		}
		#endregion
	}
}
