using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Threading;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;

namespace Elteno.Dxp.Data.Collections
{
	/// <summary>
	/// DataBlock for long values stored as bytes together with an offset.
	/// </summary>
	[Serializable]
	[DoNotUseOutsideAssembly]
	class DataBlockLongAsByte : FixedSizedDataBlock<long>
	{
		private byte[] nativeCachedBlock;
		private long offset;

		internal DataBlockLongAsByte(byte[] block, int firstIndex, long offset)
		{
			Init(block, DataType.SizeOfItems(block), firstIndex, DataBlockStorage.Instance);
			this.offset = offset;
			CompressedVersion = 2;
		}
		internal DataBlockLongAsByte(byte[] block, int firstIndex, long offset, bool lowPriorityBlock, bool nonPageableBlock)
		{
			LowPriorityBlock = lowPriorityBlock;
			NonPageableBlock = nonPageableBlock;
			Init(block, DataType.SizeOfItems(block), firstIndex, DataBlockStorage.Instance);
			this.offset = offset;
			CompressedVersion = 2;
		}

		internal DataBlockLongAsByte(DataBlockLongAsByte dataBlock)
		{
			// The array is cloned so the copy never shares storage with the source. Reading Block
			// pages the source in first if needed.
			var newBlock = (byte[])(dataBlock.Block.Clone());
			LowPriorityBlock = dataBlock.LowPriorityBlock;
			NonPageableBlock = dataBlock.NonPageableBlock;
			Init(newBlock, dataBlock.ByteSize, dataBlock.FirstIndex, DataBlockStorage.Instance);
			Writeable = dataBlock.Writeable;
			InstantiatedVersion = dataBlock.InstantiatedVersion;
			CompressedVersion = dataBlock.CompressedVersion;
			offset = dataBlock.Offset;
		}

		private DataBlockLongAsByte(SerializationInfo info, StreamingContext context)
		{
			CompressedVersion = 0;
			byte[] localBlock = null;

			foreach (var element in info)
			{
				switch (element.Name)
				{
					case "Version":
						InstantiatedVersion = (byte) element.Value;
						break;
					case "CompressedVersion":
						CompressedVersion = (byte) element.Value;
						break;
					case "ByteSize":
						ByteSize = (int) element.Value;
						break;
					case "FirstIndex":
						FirstIndex = (int) element.Value;
						break;
					case "LastIndex":
						LastIndex = (int) element.Value;
						break;
					case "BlockLength":
						Count = (int) element.Value;
						break;
					case "LowPriority":
						LowPriorityBlock = (bool) element.Value;
						break;
					case "NonPageable":
						NonPageableBlock = (bool) element.Value;
						break;
					case "Block":
						localBlock = (byte[]) element.Value;
						break;
					case "Offset":
						offset = (long) element.Value;
						break;
				}
			}

			// Whatever versions were read are overwritten here, so every deserialized block
			// reports version 5 and compressed version 2.
			InstantiatedVersion = 5;
			CompressedVersion = 2;
			// The array comes straight from the stream without going through Init, and the block
			// is registered with storage afterwards.
			nativeCachedBlock = localBlock;
			// Deserialized blocks always start read-only. A writable copy is needed to change
			// values.
			Writeable = false;
			WaitingForPageIn = false;
			Storage = DataBlockStorage.Instance;
			Storage.Add(this, LowPriorityBlock, NonPageableBlock);
			HasBeenRegistred = true;
			Initialized = true;
			IsDeserializedBlock = true;
		}

		#region Overrides

		internal override DataBlockType BlockType
		{
			get
			{
				return DataBlockType.DataBlockLongAsByte;
			}
		}

		internal override bool ContainsBlockArray
		{
			get { return true; }
		}

		internal override Array Block
		{
			get
			{
				// The fast path reads the field once. When it is null, Lock waits for the page-in
				// and holds the block until the field is read again.
				lock (this)
				{
					Array localCachedBlock = nativeCachedBlock;

					if (nativeCachedBlock == null)
					{
						Lock();
						localCachedBlock = nativeCachedBlock;
						Unlock();
					}
					return localCachedBlock;
				}
			}
			[Protected]
			set
			{
				//since this method can be called at any time we need to do it after
				//all exictingg work for blcok
				ExecuteAfterWait(this, () =>
					{
						//when called through writeable acces the block will have correct size and type
						nativeCachedBlock = (byte[]) value;
					});
			}
		}

		internal override bool BlockIsInMemory
		{
			get { return (nativeCachedBlock != null); }
		}

		internal override long Offset
		{
			get
			{
				return offset;
			}
			set
			{
				lock (this)
				{
					// A shared block's offset is part of its hash and equality, so it may only
					// change before initialization or while unshared.
					if (Shared && Initialized)
					{
						throw new InvalidOperationException("Attempt to change offset for a shared DataBlockLongAsByte");
					}
					offset = value;
					// The offset takes part in the hash through AddPayloadToHashValue, so the
					// cached value is now stale.
					HashCodeValid = false;
				}
			}
		}

		internal override long this[int index]
		{
			get
			{
				//We need a lock here since we don't want nativeCachedBlock to
				//be changed by Dispose while we are doing work
				Monitor.Enter(this);
				try
				{
					if (nativeCachedBlock == null)
					{
						Lock();
            			// Paged out: Lock pages the array back in and keeps it resident while this
            			// one element is read.
            			long element = nativeCachedBlock[index - FirstIndex] - offset;
            			Unlock();
            			return element;
						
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
        		// Stored form is value + offset, so the offset must bring every value into the
        		// byte range. Example: offset 10 stores -10 as 0 and 245 as 255, while 246 throws.
        		var adjustedValue = value + offset;
            	if ((adjustedValue < 0) || (adjustedValue > byte.MaxValue))
            	{
                	throw new ArgumentOutOfRangeException("value", "Attempt to store a value larger than byte.Max in in DataBlockLongAsUShort");
            	}

            	// Before Initialized is set, writes are allowed on a read-only block, so
            	// construction can fill the array.
            	if ((!Writeable) && Initialized)
            	{
                	throw new InvalidOperationException("Attempt to changed the value of a read-only DataBlock");
            	}

            	// The write is queued behind any pending work on the block, so it cannot race a
            	// page-in or a Block replacement.
            	ExecuteAfterWait(this,
					delegate
            	{
					if(nativeCachedBlock != null)
					{
                		nativeCachedBlock[index - FirstIndex] = (byte) adjustedValue;
                		if(DataStorageLinkItem != null)
                		{
                			// Marking the paging entry dirty makes the storage write the change
                			// out instead of dropping the array on page-out.
                			DataStorageLinkItem.PagingInfo.Dirty = true;
                		}
					}
					else
					{
						Lock();
                		nativeCachedBlock[index - FirstIndex] = (byte) adjustedValue;
                		if(DataStorageLinkItem != null)
                		{
                			DataStorageLinkItem.PagingInfo.Dirty = true;
                		}
                		Unlock();
					}
                	// The stored bytes changed, so the cached hash, which covers payload and
                	// offset, must be recomputed.
                	HashCodeValid = false;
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

				// Lock forces the array into memory so a paged-out block still serializes its
				// data.
				Lock();
				info.AddValue("Block", nativeCachedBlock, typeof(byte[]));
				Unlock();

				// Readers subtract this offset from every stored byte, so it must be written along
				// with the array.
				info.AddValue("Offset", offset);
			}
		}

		public override IEnumerator<long> GetEnumerator()
		{
			return new BlockEnumerator(this);
		}

		internal override DataBlock<long> DeepCopy(bool writable)
		{
			// A read-only copy of a shared block is handed out through storage sharing instead of
			// duplicating the array.
			if(!writable && Shared)
			{
				return (DataBlock<long>) Storage.ShareDataBlock(this);
			}
			else
			{
				return new DataBlockLongAsByte(this) { Writeable = writable };
			}
		}

		internal override DataBlock<long> CreateNonCompressedBlock()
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
			lock (this)
			{
				// LockCount is a byte, so more than 255 nested locks wrap around to zero.
				LockCount = (byte)(LockCount + 1);
				// Only the first lock on the block is reported to the performance counter.
				if (LockCount == 1)
				{
					DataBlockStoragePerformanceCounters.DataBlockStorage.BlockInMemoryLocked();
				}

				// Locking a paged-out block blocks this thread until storage pages the data in. A
				// disposed block cannot be paged in, so locking it throws.
				if (nativeCachedBlock == null)
				{
					if (Disposed)
					{
						throw new InvalidOperationException("Attempt to lock a disposed DataBlock");
					}
					Storage.AddBlockToPageInListAndWait(this);
				}
			}
		}

		/// <summary>
		/// This method will be called from the storage when the block has been paged out.
		/// </summary>
		internal override void BlockWasPagedOut()
		{
			lock (this)
			{
				nativeCachedBlock = null;
			}
		}

		/// <summary>
		/// This method will be called from the storage when the block has been paged in.
		/// Any threads that tried to access the data while the block was still being paged in will
		/// be waiting until this method has returned.
		/// </summary>
		/// <param name="block">Should contain block specific data array created by CreateDataArray(...) method.</param>
		internal override void BlockWasPagedIn(Array block)
		{
			lock (this)
			{
				nativeCachedBlock = (byte[]) block;
			}

		}

		protected override DataBlock CreateWritableCopy()
		{
			return new DataBlockLongAsByte(this) { Writeable = true };
		}

		protected override DataBlock CreateUnsharedCopy()
		{
			return new DataBlockLongAsByte(this);
		}

		protected override void AddPayloadToHashValue(HashValueBuilder hashValueBuilder)
		{
			base.AddPayloadToHashValue(hashValueBuilder);
			hashValueBuilder.Add(offset);
		}

		protected override bool IsPayloadEqual(DataBlock dataBlock)
		{
			var dataBlockByte = (DataBlockLongAsByte) dataBlock;

			// The other block is checked for disposal and pinned under its monitor, so it cannot
			// be disposed between the check and the Lock.
			lock (dataBlockByte)
			{
				if (dataBlockByte.Disposed)
				{
					return false;
				}
				dataBlockByte.Lock();
			}

			var otherNativeCachedBlock = (byte[]) dataBlockByte.Block;
			Lock();
			var isEqual = true;
			// This assumes both arrays have the same length.
			for (var i = 0; i < nativeCachedBlock.Length; i++)
			{
				if (otherNativeCachedBlock[i] != nativeCachedBlock[i])
				{
					isEqual = false;
					break;
				}
			}
			dataBlockByte.Unlock();
			Unlock();
			if (isEqual)
			{
				// Equal bytes with different offsets still mean different values, so the offset
				// must match too.
				return (dataBlockByte.Offset == offset);
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Releases the resources held by this DataBlockLongAsByte object.
		/// </summary>
		/// <param name="disposing"> set to true if the object is being disposed by the user calling Dispose on this instance or false if it is being
		/// disposed by the garbage collector</param>
		protected override void Dispose(bool disposing)
		{
			lock (this)
			{
				if (!Disposed)
				{
					if (disposing)
					{
						//Make sure that Dispose(bool ) isn't called from a finalizer if there are still locks on the block.
						if (Locked)
						{
							return;
						}

						if (Shared && (HashCodeValid == false))
						{
							// GetHashCode is called only for its side effect: it caches the hash
							// so the RemoveBlock call below can locate the shared entry.
							int tmp = GetHashCode();
						}
						//If Dispose is called from the user we can access
						//the other DataBlocks if we are in the three
						nativeCachedBlock = null;
					}
					else
					{
						DecreaseShareToZero();
					}

					Disposed = true;

					//if the block has been registered with the storage we must call the storage
					//to tell the storage that the block is released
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

		#endregion Overrides

		private DataBlock<long> CreateNonCompressedBlock(bool writeable)
		{
			var nonCompressed = new long[Count];
			Lock();
			for (var i = 0; i < nonCompressed.Length; i++)
			{
				// Stored bytes are converted back to real values by subtracting the offset.
				// Example: byte 0 with offset 10 gives -10.
				nonCompressed[i] = nativeCachedBlock[i] - offset;
			}

			Unlock();

			DataBlock<long> nonCompressedBlock = new FixedSizedDataBlock<long>(nonCompressed, FirstIndex);
			if (!writeable)
			{
				nonCompressedBlock = nonCompressedBlock.AsReadOnly();

			}
			return nonCompressedBlock;
		}

		// The IEnumerator pattern isn't to hard to implement, but may cause a performance impact since the 
		// underlying DataBlock may send many MoveNext() and Current calls, and one way to ensure that enumarators
		// are closed after use.  
		private class BlockEnumerator
			: IDisposable,
			  IEnumerator<long>
		{
			private DataBlockLongAsByte block;
			private readonly byte[] blockData;
			private int index;
			private readonly int blockSize;
			private bool disposed;
			private readonly long offset;

			public BlockEnumerator(DataBlockLongAsByte block)
			{
				this.block = block;
				blockSize = block.Count;
				// The enumerator keeps the block locked, so it stays paged in for the whole
				// enumeration. Dispose releases that lock.
				this.block.Lock();
				blockData = (byte[]) block.Block;
				index = -1;
				offset = block.Offset;
			}

			~BlockEnumerator()
			{
				CorePerformanceCounters.DocumentModelFramework.FinalizerCalledData();
				// A finalizer still releases the lock if the caller never disposed the enumerator.
				Dispose(false);
			}

			object System.Collections.IEnumerator.Current
			{
				get { return Current; }
			}

			public long Current
			{
				get { return blockData[index] - offset; }
			}

			public bool MoveNext()
			{
				if (++index < blockSize)
				{
					return true;
				}
				return false;
			}

			public void Reset()
			{
				throw new NotImplementedException();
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
