using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Threading;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;

namespace Elteno.Dxp.Data.Collections
{
	/// <summary>
	/// Class used for holding a block of integers that can be represented as byte.
	/// Each byte stores a value and an offset, which is subtracted from the object stored.
	/// </summary>
	/// <remarks>
	/// Class should only be instansiated by IntegerList, to ensure it references counted correctly.
	/// </remarks>
	[DoNotUseOutsideAssembly]
	[Serializable]
	internal sealed class DataBlockIntAsByte : FixedSizedDataBlock<int>
	{
		// If not null then this is a pointer to the block memory
		[NonSerialized]
		private byte[] nativeCachedBlock;

		/// <summary>
		/// The stored element is the real value plus this offset, so reads subtract it. Example:
		/// with offset 10, the int -10 is stored as byte 0 and 245 as byte 255.
		/// </summary>
		private int offset;

		internal DataBlockIntAsByte(byte[] block, int firstIndex, int offset)
		{
			Init(block, DataType.SizeOfItems(block), firstIndex, DataBlockStorage.Instance);
			this.offset = offset;
		}

		internal DataBlockIntAsByte(byte[] block, int firstIndex, int offset, bool lowPriorityBlock, bool nonPageableBlock)
		{
			LowPriorityBlock = lowPriorityBlock;
			NonPageableBlock = nonPageableBlock;
			Init(block, DataType.SizeOfItems(block), firstIndex, DataBlockStorage.Instance);
			this.offset = offset;
		}

		internal DataBlockIntAsByte(DataBlockIntAsByte dataBlock)
		{
			byte[] block = (byte[])dataBlock.Block.Clone();

			LowPriorityBlock = dataBlock.LowPriorityBlock;
			NonPageableBlock = dataBlock.NonPageableBlock;
			Init(block, dataBlock.ByteSize, dataBlock.FirstIndex, DataBlockStorage.Instance);
			Writeable = dataBlock.Writeable;
			InstantiatedVersion = dataBlock.InstantiatedVersion;
			CompressedVersion = dataBlock.CompressedVersion;
			offset = dataBlock.Offset;
		}

		private DataBlockIntAsByte(SerializationInfo info, StreamingContext context)
		{
			CompressedVersion = 0;
			byte[] block = null;

			SerializationInfoEnumerator enumerator = info.GetEnumerator();
			while (enumerator.MoveNext())
			{
				switch (enumerator.Name)
				{
					case "Version":
						InstantiatedVersion = (byte)enumerator.Value; break;
					case "CompressedVersion":
						CompressedVersion = (byte)enumerator.Value; break;
					case "ByteSize":
						ByteSize = (int)enumerator.Value; break;
					case "FirstIndex":
						FirstIndex = (int)enumerator.Value; break;
					case "LastIndex":
						LastIndex = (int)enumerator.Value; break;
					case "BlockLength":
						Count = (int)enumerator.Value; break;
					case "LowPriority":
						LowPriorityBlock = (bool)enumerator.Value; break;
					case "NonPageable":
						NonPageableBlock = (bool)enumerator.Value; break;
					case "Block":
						block = (byte[])enumerator.Value; break;
					case "Offset":
						offset = (int)enumerator.Value; break;
				}
			}

			// Now everything is converted to the late format, so
			InstantiatedVersion = 5;
			// Any nonzero compressed version read from the stream is normalised to 2, and zero
			// stays zero.
			if (CompressedVersion > 0)
			{
				CompressedVersion = 2;
			}

			// The array from the stream becomes the in-memory copy, and deserialized blocks are
			// always read-only.
			nativeCachedBlock = block;
			Writeable = false;
			WaitingForPageIn = false;

			// Always use the global storage
			Storage = DataBlockStorage.Instance;

			// The block registers with storage itself here because Init is not called on this
			// path.
			Storage.Add(this, LowPriorityBlock, NonPageableBlock);
			HasBeenRegistred = true;
			Initialized = true;
			IsDeserializedBlock = true;
		}

		/// <summary>
		/// The Block type
		/// </summary>
		internal override DataBlockType BlockType
		{
			get { return DataBlockType.DataBlockIntAsByte; }
		}

		internal override bool ContainsBlockArray
		{
			get { return true; }
		}

		/// <summary>
		/// Gets the actual data structure holding the block
		/// </summary>
		internal override Array Block
		{
			get
			{
				lock (this)
				{
					// When the array is present it is returned without touching the lock count.
					// Otherwise it is paged in under a temporary lock, and the returned array is
					// not held in memory after Unlock.
					Array blockToReturn = nativeCachedBlock;
					if (nativeCachedBlock == null)
					{
						Lock();
						blockToReturn = nativeCachedBlock;
						Unlock();
					}
					return blockToReturn;
				}
			}

			[Protected]
			set
			{
				ExecuteAfterWait(this, delegate
				{
					nativeCachedBlock = (byte[])value;
					return;
				});
			}

		}

		internal override bool BlockIsInMemory
		{
			get { return (nativeCachedBlock != null); }
		}

		/// <summary>
		/// Offset property
		/// </summary>
		internal override int Offset
		{
			get { return offset; }
			set
			{
				lock (this)
				{
					// A shared block is seen by other holders, and a new offset would change every
					// value they read, so the offset is frozen once the block is shared and
					// initialized.
					if (Shared && Initialized)
					{
						throw new InvalidOperationException("Attempt to change offset for a shared DataBlockDateAsByte");
					}
					offset = value;
					// The offset is part of the hash, so changing it invalidates the cached hash.
					HashCodeValid = false;
				}
			}
		}

		/// <summary>
		/// Native array accessor.
		/// Do not change any of the data since it might change the hash code.
		/// 
		/// When you have a writeable DataBlock you can read the byte[] block directly and it is likely
		/// to be faster then this
		/// </summary>
		internal override int this[int index]
		{
			get
			{
				Monitor.Enter(this);
				int valueSaved;
				try
				{
					if (nativeCachedBlock == null)
					{
						Lock();
						// The block was paged out, so Lock pages it in before the read and Unlock
						// releases it afterwards.
						valueSaved = nativeCachedBlock[index - FirstIndex] - offset;
						Unlock();
						return valueSaved;
					}
					return nativeCachedBlock[index - FirstIndex] - offset;
				}
				finally
				{
					Monitor.Exit(this);
				}
			}
			set
			{
				// The range check runs on the stored form. Example: with offset 10, the writable
				// ints are -10 through 245.
				int adjustedValue = value + offset;
				if (adjustedValue < 0 || adjustedValue > 255)
					throw new ArgumentOutOfRangeException("value", "Attempt to store a value larger than byte.Max in in DataBlockIntAsUShort");
				if (!Writeable)
				{
					// A block that is not yet initialized may still be filled while read-only, so
					// the check only applies once Initialized is set.
					if (Initialized)
						throw new InvalidOperationException("Attempt to changed the value of a read-only DataBlock");
				}

				ExecuteAfterWait(this, delegate
				{
					if (nativeCachedBlock != null)
					{
						nativeCachedBlock[index - FirstIndex] = (byte)adjustedValue;
						// Marking the paging entry dirty makes the storage write this change back
						// instead of reusing an older paged copy.
						if (DataStorageLinkItem != null)
							DataStorageLinkItem.PagingInfo.Dirty = true;
					}
					else
					{
						Lock();
						nativeCachedBlock[index - FirstIndex] = (byte)(adjustedValue);
						if (DataStorageLinkItem != null)
							DataStorageLinkItem.PagingInfo.Dirty = true;
						Unlock();
					}
					// The hash depends on the stored bytes, so any write invalidates the cached
					// hash.
					HashCodeValid = false;
					return;
				});
			}
		}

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
				// Locking pages the array in, so serialization never writes a null Block while the
				// block is paged out.
				Lock();
				info.AddValue("Block", nativeCachedBlock, typeof(byte[]));
				Unlock();
				info.AddValue("Offset", offset);
			}
		}

		public override IEnumerator<int> GetEnumerator()
		{
			return new BlockEnumerator(this);
		}

		/// <summary>
		/// Returns a deep copy of the current data block.
		/// </summary>
		/// <param name="writable">Wether the returned block should be writable or not</param> 
		internal override DataBlock<int> DeepCopy(bool writable)
		{
			// A read-only copy of a shared block is handed out by storage instead of cloning the
			// array. Every other case clones it.
			if (!writable && Shared)
			{
				return (DataBlock<int>)Storage.ShareDataBlock(this);
			}
			else
				return new DataBlockIntAsByte(this) { Writeable = writable };
		}

		internal override DataBlock<int> CreateNonCompressedBlock()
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

		/// <summary>
		/// Locks the block in memory. Does not guarantee that this block is present any other time.
		/// </summary>
		internal override void Lock()
		{
			lock (this)
			{
				// The lock count is held in a byte, so the count wraps past 255 nested locks.
				byte newLockCount = (byte)(LockCount + 1);
				LockCount = newLockCount;

				if (LockCount == 1)
				{
					DataBlockStoragePerformanceCounters.DataBlockStorage.BlockInMemoryLocked();
				}

				if (nativeCachedBlock == null)
				{
					if (Disposed) throw new InvalidOperationException("Attempt to lock a disposed DataBlock");
					// This blocks until storage has paged the array back in. A disposed block can
					// no longer be paged in, so it throws instead.
					Storage.AddBlockToPageInListAndWait(this);
				}
			}
		}

		/// <summary>
		/// Called from storage when the data block has been paged out and the native array removed
		/// </summary>
		internal override void BlockWasPagedOut()
		{
			lock (this)
			{
				nativeCachedBlock = null;
			}
		}

		/// <summary>
		/// Called from the storage when the block has been paged in. Once we have recived a call to BlockWasPagedOut
		/// and we have gotten a resurrect, it is still possible that the block has not been paged in. We have to check
		/// for this case.
		/// </summary>
		/// <param name="block"></param>
		internal override void BlockWasPagedIn(Array block)
		{
			lock (this)
			{
				nativeCachedBlock = (byte[])block;
			}
		}

		protected override DataBlock CreateWritableCopy()
		{
			return new DataBlockIntAsByte(this) { Writeable = true };
		}

		protected override DataBlock CreateUnsharedCopy()
		{
			return new DataBlockIntAsByte(this);
		}

		protected override void AddPayloadToHashValue(HashValueBuilder hashValueBuilder)
		{
			base.AddPayloadToHashValue(hashValueBuilder);
			hashValueBuilder.Add(offset);
		}

		protected override bool IsPayloadEqual(DataBlock dataBlock)
		{
			DataBlockIntAsByte otherBlock = (DataBlockIntAsByte)dataBlock;
			// The other block is checked for disposal and locked under its own monitor, so it
			// cannot be disposed between the check and the lock.
			lock (otherBlock)
			{
				if (otherBlock.Disposed)
				{
					return false;
				}
				otherBlock.Lock();
			}

			byte[] otherNativeCachedBlock = (byte[])otherBlock.Block;
			Lock();
			bool equal = true;
			// The loop runs over this block's length, so both blocks are expected to be the same
			// size.
			for (int i = 0; i < nativeCachedBlock.Length; i++)
			{
				if (otherNativeCachedBlock[i] != nativeCachedBlock[i])
				{
					equal = false;
					break;
				}
			}
			otherBlock.Unlock();
			Unlock();

			// The offsets must also match, because equal bytes with different offsets are
			// different values.
			if (equal)
				return otherBlock.Offset == offset;
			return false;
		}

		protected override void Dispose(bool disposing)
		{
			lock (this)
			{
				if (!Disposed)
				{
					if (disposing)
					{
						// A locked block is not disposed. The call returns and leaves it alive.
						if (Locked)
							return;

						// The hash is computed before the array is dropped, because RemoveBlock
						// needs it and it cannot be rebuilt from a null array.
						if (Shared && !HashCodeValid)
						{
							GetHashCode();
						}
						nativeCachedBlock = null;
					}
					else
					{
						// Finalizer path: the array is left alone and only the share count is
						// cleared.
						DecreaseShareToZero();
					}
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

		private DataBlock<int> CreateNonCompressedBlock(bool writeable)
		{
			int[] newBlock = new int[Count];
			Lock();
			for (int i = 0; i < newBlock.Length; i++)
			{
				// Decoding here matches the indexer. Example: byte 3 with offset 10 gives -7.
				newBlock[i] = nativeCachedBlock[i] - offset;
			}
			Unlock();

			DataBlock<int> nonCompressedBlock = new FixedSizedDataBlock<int>(newBlock, FirstIndex);
			if (!writeable)
				nonCompressedBlock = (DataBlock<int>)nonCompressedBlock.AsReadOnly();

			return nonCompressedBlock;
		}

		private class BlockEnumerator : IEnumerator<int>
		{
			private DataBlockIntAsByte block;
			private readonly byte[] blockData;
			private int index;
			private readonly int blockSize;
			private bool disposed;
			private readonly int offset;

			public BlockEnumerator(DataBlockIntAsByte block)
			{
				this.block = block;
				blockSize = block.Count;

				// Lock the block in memory for the lifetime of the enumerator object
				this.block.Lock();
				blockData = (byte[])block.Block;
				index = -1;
				// The offset is captured once, so a later change to Offset is not seen by an
				// enumerator already in use.
				offset = block.Offset;
			}

			~BlockEnumerator()
			{
				CorePerformanceCounters.DocumentModelFramework.FinalizerCalledData();
				Dispose(false);
			}

			object IEnumerator.Current
			{
				get { return Current; }
			}

			public int Current
			{
				get { return blockData[index] - offset; }
			}

			public bool MoveNext()
			{
				// MoveNext starts at index -1, so the first call moves to element 0. An empty
				// block returns false on the first call.
				if (++index < blockSize)
					return true;
				return false;
			}

			public void Reset()
			{
				throw new NotSupportedException();
			}

			public void Dispose()
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}

			protected void Dispose(bool disposing)
			{
				if (!disposed)
				{
					if (block != null)
					{
						block.Unlock();
						block = null;
					}
					disposed = true;
				}
			}
		}
	}
}
