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
	/// Class used for holding a block of integers that can be represented as unsigned shorts, but are stored as ints.
	/// Each unsigned short stores a value and an offset, which is subtracted from the object stored.
	/// </summary>
	/// <remarks>
	/// Class should only be instansiated by IntegerList, to ensure it references counted correctly.
	/// </remarks>
	[DoNotUseOutsideAssembly]
	[Serializable]
	internal sealed class DataBlockIntAsUShort : FixedSizedDataBlock<int>
	{
		// If not null then this is a pointer to the block memory
		[NonSerialized]
		private ushort[] nativeCachedBlock;

		/// <summary>
		/// The stored element is the real value plus this offset. Example: with offset 100, the int
		/// -100 is stored as 0 and 65435 as 65535.
		/// </summary>
		private int offset;

		internal DataBlockIntAsUShort(ushort[] block, int firstIndex, int offset)
		{
			Init(block, DataType.SizeOfItems(block), firstIndex, DataBlockStorage.Instance);
			this.offset = offset;
		}

		internal DataBlockIntAsUShort(ushort[] block, int firstIndex, int offset, bool lowPriorityBlock, bool nonPageableBlock)
		{
			LowPriorityBlock = lowPriorityBlock;
			NonPageableBlock = nonPageableBlock;
			Init(block, DataType.SizeOfItems(block), firstIndex, DataBlockStorage.Instance);
			this.offset = offset;
		}

		internal DataBlockIntAsUShort(DataBlockIntAsUShort dataBlock)
		{
			ushort[] block = (ushort[])dataBlock.Block.Clone();

			LowPriorityBlock = dataBlock.LowPriorityBlock;
			NonPageableBlock = dataBlock.NonPageableBlock;
			Init(block, dataBlock.ByteSize, dataBlock.FirstIndex, DataBlockStorage.Instance);
			Writeable = dataBlock.Writeable;
			InstantiatedVersion = dataBlock.InstantiatedVersion;
			CompressedVersion = dataBlock.CompressedVersion;
			offset = dataBlock.Offset;
		}

		private DataBlockIntAsUShort(SerializationInfo info, StreamingContext context)
		{
			CompressedVersion = 0;
			InstantiatedVersion = 0;
			ushort[] block = null;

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
						block = (ushort[])enumerator.Value; break;
					case "Offset":
						offset = (int)enumerator.Value; break;
				}
			}

			// Now everything is converted to the late format, so
			InstantiatedVersion = 5;
			// A nonzero stored compressed version is mapped to 2, and zero is kept.
			if (CompressedVersion > 0)
			{
				CompressedVersion = 2;
			}

			// The deserialized array is the live copy, and the block starts read-only.
			nativeCachedBlock = block;
			Writeable = false;
			WaitingForPageIn = false;
			// Always use the global storage
			Storage = DataBlockStorage.Instance;

			// Init is bypassed here, so registration with the global storage is done explicitly.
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
			get { return DataBlockType.DataBlockIntAsUShort; }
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
					// The array is returned directly when present. Otherwise a temporary Lock
					// pages it in, and the result is not held in memory after Unlock.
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
					nativeCachedBlock = (ushort[])value;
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
					// Other holders of a shared block read through this offset, so it cannot
					// change once the block is shared and initialized.
					if (Shared && Initialized)
					{
						throw new InvalidOperationException("Attempt to change offset for a shared DataBlockDateAsUShort");
					}
					offset = value;
					HashCodeValid = false;
				}
			}
		}

		/// <summary>
		/// Native array accessor.
		/// Do not change any of the data since it might change the hash code.
		/// 
		/// When you have a writeable DataBlock you can read the ushort[] block directly and it is likely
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
						// The array was paged out, so Lock pages it in for this read and Unlock
						// releases it.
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
				// The range check is on the stored form. Example: with offset 100, the writable
				// ints are -100 through 65435.
				int adjustedValue = value + offset;
				if (adjustedValue < 0 || adjustedValue > UInt16.MaxValue)
					throw new ArgumentOutOfRangeException("value", "Attempt to store a value larger than max unsigned short in DataBlockIntAsUShort");
				if (!Writeable)
				{
					// Writes are allowed while the block is still uninitialized, even if it is not
					// writable.
					if (Initialized)
						throw new InvalidOperationException("Attempt to changed the value of a read-only DataBlock");
				}

				ExecuteAfterWait(this, delegate
				{
					if (nativeCachedBlock != null)
					{
						nativeCachedBlock[index - FirstIndex] = (ushort)adjustedValue;
						// The dirty flag makes the storage persist this change instead of reusing
						// a stale paged copy.
						if (DataStorageLinkItem != null)
							DataStorageLinkItem.PagingInfo.Dirty = true;
					}
					else
					{
						Lock();
						nativeCachedBlock[index - FirstIndex] = (ushort)(adjustedValue);
						if (DataStorageLinkItem != null)
							DataStorageLinkItem.PagingInfo.Dirty = true;
						Unlock();
					}
					// The stored values feed the hash, so every write invalidates it.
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
				// Locking pages the array in, so the serialized Block is never null for a
				// paged-out block.
				Lock();
				info.AddValue("Block", nativeCachedBlock, typeof(ushort[]));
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
			// A read-only copy of a shared block comes from storage. Every other case clones the
			// array.
			if (!writable && Shared)
			{
				return (DataBlock<int>)Storage.ShareDataBlock(this);
			}
			else
				return new DataBlockIntAsUShort(this) { Writeable = writable };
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
				// The lock count is a byte and wraps after 255 nested locks.
				byte newLockCount = (byte)(LockCount + 1);
				LockCount = newLockCount;

				if (LockCount == 1)
				{
					DataBlockStoragePerformanceCounters.DataBlockStorage.BlockInMemoryLocked();
				}

				if (nativeCachedBlock == null)
				{
					if (Disposed) throw new InvalidOperationException("Attempt to lock a disposed DataBlock");
					// This waits for the page-in. A disposed block throws because it can no longer
					// be restored.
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
				nativeCachedBlock = (ushort[])block;
			}
		}

		protected override DataBlock CreateWritableCopy()
		{
			return new DataBlockIntAsUShort(this) { Writeable = true };
		}

		protected override DataBlock CreateUnsharedCopy()
		{
			return new DataBlockIntAsUShort(this);
		}

		protected override void AddPayloadToHashValue(HashValueBuilder hashValueBuilder)
		{
			base.AddPayloadToHashValue(hashValueBuilder);
			hashValueBuilder.Add(offset);
		}

		protected override bool IsPayloadEqual(DataBlock dataBlock)
		{
			DataBlockIntAsUShort otherBlock = (DataBlockIntAsUShort)dataBlock;
			// The disposal check and the lock happen under the other block's monitor, so the other
			// block cannot be disposed in between.
			lock (otherBlock)
			{
				if (otherBlock.Disposed)
				{
					return false;
				}
				otherBlock.Lock();
			}

			ushort[] otherNativeCachedBlock = (ushort[])otherBlock.Block;
			Lock();
			bool equal = true;
			// This assumes both arrays have the same length, and it iterates over this block's
			// length.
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

			// Matching payloads with different offsets decode to different values, so the offsets
			// are compared too.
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
						// Disposing a locked block is a no-op.
						if (Locked)
							return;

						// The hash must be valid before the array is cleared, because RemoveBlock
						// looks the block up by hash.
						if (Shared && !HashCodeValid)
						{
							GetHashCode();
						}
						nativeCachedBlock = null;
					}
					else
					{
						// The finalizer path only clears sharing and never touches the array.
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
				// Example: stored 5 with offset 100 decodes to -95.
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
			private DataBlockIntAsUShort block;
			private readonly ushort[] blockData;
			private int index;
			private readonly int blockSize;
			private bool disposed;
			private readonly int offset;

			public BlockEnumerator(DataBlockIntAsUShort block)
			{
				this.block = block;
				blockSize = block.Count;

				// Lock the block in memory for the lifetime of the enumerator object
				this.block.Lock();
				blockData = (ushort[])block.Block;
				index = -1;
				// The offset is captured at creation, so later Offset changes are not seen by this
				// enumerator.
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
