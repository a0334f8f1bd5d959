using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Threading;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;

namespace Elteno.Dxp.Data.Collections
{
	/// <summary>
	/// DataBlock for long values stored as unsigned ints together with an offset.
	/// </summary>
	[Serializable]
	[DoNotUseOutsideAssembly]
	class DataBlockLongAsUInt : FixedSizedDataBlock<long>
	{
		private uint[] nativeCachedBlock;
		private long offset;

		internal DataBlockLongAsUInt(uint[] block, int firstIndex, long offset)
		{
			Init(block, DataType.SizeOfItems(block), firstIndex, DataBlockStorage.Instance);
			this.offset = offset;
			CompressedVersion = 2;
		}
		internal DataBlockLongAsUInt(uint[] block, int firstIndex, long offset, bool lowPriorityBlock, bool nonPageableBlock)
		{
			LowPriorityBlock = lowPriorityBlock;
			NonPageableBlock = nonPageableBlock;
			Init(block, DataType.SizeOfItems(block), firstIndex, DataBlockStorage.Instance);
			this.offset = offset;
			CompressedVersion = 2;
		}

		internal DataBlockLongAsUInt(DataBlockLongAsUInt dataBlock)
		{
			// The copy gets its own array. Reading Block pages the source in first if needed.
			var newBlock = (uint[]) (dataBlock.Block.Clone());
			LowPriorityBlock = dataBlock.LowPriorityBlock;
			NonPageableBlock = dataBlock.NonPageableBlock;
			Init(newBlock, dataBlock.ByteSize, dataBlock.FirstIndex, DataBlockStorage.Instance);
			Writeable = dataBlock.Writeable;
			InstantiatedVersion = dataBlock.InstantiatedVersion;
			CompressedVersion = dataBlock.CompressedVersion;
			offset = dataBlock.Offset;
		}

		private DataBlockLongAsUInt(SerializationInfo info, StreamingContext context)
		{
			CompressedVersion = 0;
			InstantiatedVersion = 0;
			uint[] localBlock = null;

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
						localBlock = (uint[]) element.Value;
						break;
					case "Offset":
						offset = (long) element.Value;
						break;
				}
			}
			// Versions read from the stream are discarded. Every deserialized block is stamped
			// with version 5 and compressed version 2.
			InstantiatedVersion = 5;
			CompressedVersion = 2;
			nativeCachedBlock = localBlock;
			// Deserialized blocks always start read-only and are registered with storage right
			// away.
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
				return DataBlockType.DataBlockLongAsUInt;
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
				// When the array is paged out, Lock waits for the page-in, and the field is read
				// again while the block is still locked.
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
						nativeCachedBlock = (uint[]) value;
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
					// The offset is part of a shared block's hash and equality, so it is frozen
					// once the block is shared and initialized.
					if (Shared && Initialized)
					{
						throw new InvalidOperationException("Attempt to change offset for a shared DataBlockDateAsUInt");
					}
					offset = value;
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
				var adjustedValue = value + offset;
            	// The stored uint is value + offset. Example: offset 5 stores -5 as 0, and a value
            	// that makes the sum exceed uint.MaxValue throws.
            	if ((adjustedValue < 0) || (adjustedValue > uint.MaxValue))
            	{
                	throw new ArgumentOutOfRangeException("value", "Attempt to store a value larger than max unsigned int in DataBlockLongAsUInt");
            	}

            	// Before Initialized is set, writes are allowed on a read-only block, so
            	// construction can fill the array.
            	if ((!Writeable) && Initialized)
            	{
                	throw new InvalidOperationException("Attempt to changed the value of a read-only DataBlock");
            	}

            	// The write is deferred until pending work on the block finishes, so it cannot
            	// interleave with a page-in or a Block replacement.
            	ExecuteAfterWait(this, () =>
            	{
            		if(nativeCachedBlock != null)
            		{
            			nativeCachedBlock[index - FirstIndex] = (uint)adjustedValue;
            			if(DataStorageLinkItem != null)
            			{
            				// The dirty flag makes storage persist this change when the block is
            				// paged out.
            				DataStorageLinkItem.PagingInfo.Dirty = true;
            			}
            		}
					else
					{
						Lock();
						nativeCachedBlock[index - FirstIndex] = (uint)adjustedValue;
						if(DataStorageLinkItem != null)
						{
							DataStorageLinkItem.PagingInfo.Dirty = true;
						}
						Unlock();
					}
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

				// Lock pages the array in so a paged-out block still serializes its data.
				Lock();
				info.AddValue("Block", nativeCachedBlock, typeof(uint[]));
				Unlock();

				info.AddValue("Offset", offset);
			}
		}

		public override IEnumerator<long> GetEnumerator()
		{
			return new BlockEnumerator(this);
		}

		internal override DataBlock<long> DeepCopy(bool writable)
		{
			// A read-only copy of a shared block comes from storage sharing, while writable copies
			// always duplicate the array.
			if (!writable && Shared)
			{
				return (DataBlock<long>)Storage.ShareDataBlock(this);
			}
			else
			{
				return new DataBlockLongAsUInt(this) { Writeable = writable };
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
				// LockCount is a byte and wraps around after 255 nested locks.
				LockCount = (byte)(LockCount + 1);
				if (LockCount == 1)
				{
					DataBlockStoragePerformanceCounters.DataBlockStorage.BlockInMemoryLocked();
				}
				// A paged-out block makes this thread wait for the page-in. A disposed block
				// cannot be restored, so locking it throws.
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
				nativeCachedBlock = (uint[]) block;
			}
		}

		protected override DataBlock CreateWritableCopy()
		{
			return new DataBlockLongAsUInt(this) {Writeable = true};
		}

		protected override DataBlock CreateUnsharedCopy()
		{
			return new DataBlockLongAsUInt(this);
		}

		protected override void AddPayloadToHashValue(HashValueBuilder hashValueBuilder)
		{
			base.AddPayloadToHashValue(hashValueBuilder);
			hashValueBuilder.Add(offset);
		}

		protected override bool IsPayloadEqual(DataBlock dataBlock)
		{
			var dataBlockAsUInt = (DataBlockLongAsUInt) dataBlock;

			// The disposal check and Lock happen together under the other block's monitor, so it
			// cannot be disposed in between.
			lock (dataBlockAsUInt)
			{
				if (dataBlockAsUInt.Disposed)
				{
					return false;
				}
				dataBlockAsUInt.Lock();
			}

			var otherNativeCachedBlock = (uint[]) dataBlockAsUInt.Block;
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
			dataBlockAsUInt.Unlock();
			Unlock();
			if (isEqual)
			{
				// Identical stored values with different offsets decode to different longs.
				return (dataBlockAsUInt.Offset == offset);
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Releases the resources held by this DataBlockLongAsUInt object.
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
							// Computing the hash caches it so RemoveBlock can find the shared
							// entry under the correct key.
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
				// Decoding subtracts the offset. Example: stored 0 with offset 5 gives -5.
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
			private DataBlockLongAsUInt block;
			private readonly uint[] blockData;
			private int index;
			private readonly int blockSize;
			private bool disposed;
			private readonly long offset;

			public BlockEnumerator(DataBlockLongAsUInt block)
			{
				this.block = block;
				blockSize = block.Count;
				// The enumerator holds the lock until it is disposed, keeping the array in memory
				// while it runs.
				this.block.Lock();
				blockData = (uint[]) block.Block;
				index = -1;
				offset = block.Offset;
			}

			~BlockEnumerator()
			{
				CorePerformanceCounters.DocumentModelFramework.FinalizerCalledData();
				// If the caller never disposes the enumerator, the finalizer still releases the
				// block lock.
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
