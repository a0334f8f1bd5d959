using System;
using System.Runtime.Serialization;
using System.Threading;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using System.Collections;
using System.Collections.Generic;

namespace Elteno.Dxp.Data.Collections {
	/// <summary>
	/// Supports large values in an unsigned short array (DataBlockLongAsUShort)
	/// </summary>
	[Serializable, DoNotUseOutsideAssembly]
	internal class DataBlockLongAsUShort : FixedSizedDataBlock<Int64>{
		/// <summary>
		/// Slots hold value + offset, so a stored value v must satisfy 0 &lt;= v + offset &lt;=
		/// 65535; with offset 100, -100 is stored as 0 and 65435 as 65535.
		/// </summary>
		ushort[] nativeCachedBlock;
		long offset;

		internal DataBlockLongAsUShort(ushort[] block, int firstIndex, long offset) : base(){
			Init(block, DataType.SizeOfItems<ushort>(block), firstIndex,DataBlockStorage.Instance);
			this.offset = offset;
			this.CompressedVersion = 2;
		}

		internal DataBlockLongAsUShort(ushort[] block, int firstIndex, long offset, bool lowPriorityBlock, bool nonPageableBlock) : base(){
			this.LowPriorityBlock = lowPriorityBlock;
			this.NonPageableBlock = nonPageableBlock;
			Init(block, DataType.SizeOfItems<ushort>(block), firstIndex,DataBlockStorage.Instance);
			this.offset = offset;
			this.CompressedVersion = 2;
		}

		/// <summary>
		/// The array is cloned, so the copy never shares slots with the source; ByteSize,
		/// FirstIndex and Offset are carried over unchanged.
		/// </summary>
		internal DataBlockLongAsUShort(DataBlockLongAsUShort dataBlock) : base() {
			ushort[] block = (ushort[])dataBlock.Block.Clone();
			this.LowPriorityBlock = dataBlock.LowPriorityBlock;
			this.NonPageableBlock = dataBlock.NonPageableBlock;
			Init(block, dataBlock.ByteSize, dataBlock.FirstIndex, DataBlockStorage.Instance);
			this.Writeable = dataBlock.Writeable;
			this.InstantiatedVersion = dataBlock.InstantiatedVersion;
			this.CompressedVersion = dataBlock.CompressedVersion;
			this.offset = dataBlock.Offset;
		}

		/// <summary>
		/// Restored blocks always end read-only and registered with storage, with versions forced
		/// to 5 and 2 whatever the stream held.
		/// </summary>
		DataBlockLongAsUShort(SerializationInfo info, StreamingContext context) : base(){
			this.CompressedVersion = 0;
			this.InstantiatedVersion = 0;
			ushort[] block = null;

			// Names are matched one by one, so absent entries keep their defaults; a missing
			// "Offset" leaves offset at zero.
			SerializationInfoEnumerator enu = info.GetEnumerator();
			while (enu.MoveNext()) 
			{
				switch (enu.Name)
				{
					case "Version":
						this.InstantiatedVersion = (byte)enu.Value;
						break;
					case "CompressedVersion":
						this.CompressedVersion = (byte)enu.Value;
						break;
					case "ByteSize":
						this.ByteSize = (int)enu.Value;
						break;
					case "FirstIndex":
						this.FirstIndex = (int)enu.Value;
						break;
					case "LastIndex":
						this.LastIndex = (int)enu.Value;
						break;
					case "BlockLength":
						this.Count = (int)enu.Value;
						break;
					case "LowPriority":
						this.LowPriorityBlock = (bool)enu.Value;
						break;
					case "NonPageable":
						this.NonPageableBlock = (bool)enu.Value;
						break;
					case "Block":
						block = (ushort[])enu.Value;
						break;
					case "Offset":
						offset = (long)enu.Value;
						break;
				}
			}
			InstantiatedVersion = 5;
			CompressedVersion = 2;
			
			// The array is set before Storage.Add so the block is already in memory when storage
			// first sees it.
			this.nativeCachedBlock = block;
			this.Writeable = false;
			this.WaitingForPageIn = false;
			this.Storage = DataBlockStorage.Instance;
			Storage.Add(this, LowPriorityBlock, NonPageableBlock);
			HasBeenRegistred = true;
			Initialized = true;
			this.IsDeserializedBlock = true;
		}


		internal override DataBlockType BlockType {
			get {
				return DataBlockType.DataBlockLongAsUShort;
			}
		}


		internal override bool ContainsBlockArray {
			get {
				return true;
			}
		}


		internal override Array Block {
			// retreive a native representation of the dataBlock and save it in the cahce
			get {
				// When the array is paged out, Lock pages it in and the reference is captured
				// before Unlock, so the caller gets an array even if it is paged out again right
				// after.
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
			set {
				ExecuteAfterWait(this, delegate () {
					nativeCachedBlock = (ushort[]) value;
					});
			}
		}


		internal override bool BlockIsInMemory {
			get {
				return nativeCachedBlock != null;
			}
		}

		internal override Int64 Offset {
			get {
				return offset;
			}
			set {
				// A shared block may be seen by other owners, so its offset is fixed once
				// initialized.
				lock (this) {
					if (this.Shared && this.Initialized)
						throw new InvalidOperationException("Attempt to change offset for a shared DataBlockDateAsUShort");

					this.offset = value;
					// Offset is part of the hash, so the cached hash must be recomputed.
					this.HashCodeValid = false;
				}
			}
		}


		internal override Int64 this[int index] {
			get {
				// Holding the monitor across Lock and the read keeps a page-out from nulling the
				// array between the null check and the access.
				Monitor.Enter(this);
				try {
					if (nativeCachedBlock == null) {
						Lock();
						// Stored slots are widened and the offset subtracted: slot 150 with offset
						// 100 reads as 50.
						Int64 value = nativeCachedBlock[index - FirstIndex] - offset;
						Unlock();
						return value;
					}
					return nativeCachedBlock[index - FirstIndex] - offset;
				} finally {
					Monitor.Exit(this);
				}
			}
			set {
				// The range check runs before the write, so an out-of-range value never changes
				// the block.
				Int64 adjustedValue = value + offset;
				if (adjustedValue < 0 || adjustedValue > ushort.MaxValue) {
					throw new ArgumentOutOfRangeException("value","Attempt to store a value larger than max unsigned short in DataBlockLongAsUShort");
				}
				if (!Writeable && Initialized) {
					throw new InvalidOperationException("Attempt to changed the value of a read-only DataBlock");
				}
				ExecuteAfterWait(this, delegate () {
					if (nativeCachedBlock == null) {
						Lock();
						// A written block is marked dirty so the storage does not page it out by
						// dropping it in favor of an older copy.
						nativeCachedBlock[index - FirstIndex] = (ushort)adjustedValue;
						if (DataStorageLinkItem != null)
							DataStorageLinkItem.PagingInfo.Dirty = true;
						Unlock();
					} else {
						nativeCachedBlock[index - FirstIndex] = (ushort)adjustedValue;
						if (DataStorageLinkItem != null)
							DataStorageLinkItem.PagingInfo.Dirty = true;
					}
					HashCodeValid = false;
					});

			}
		}



		public override void GetObjectData(SerializationInfo info, StreamingContext context) {
			lock (this) {
				info.AddValue("Version", InstantiatedVersion);
				info.AddValue("CompressedVersion", CompressedVersion);
				info.AddValue("ByteSize", ByteSize);
				info.AddValue("FirstIndex", FirstIndex);
				info.AddValue("LastIndex", LastIndex);
				info.AddValue("BlockLength", Count);
				info.AddValue("LowPriority", LowPriorityBlock);
				info.AddValue("NonPageable", NonPageableBlock);

				// Serialization needs the array itself, so a paged-out block is brought back in
				// for the write.
				Lock();	// page in the block for serialization.
				info.AddValue("Block", nativeCachedBlock, typeof(ushort[]));
				Unlock();

				info.AddValue("Offset", offset);
			}
		}

		public override IEnumerator<Int64> GetEnumerator() {
			return new BlockEnumerator(this);
		}







		internal override DataBlock<Int64> DeepCopy(bool writable) {
			// A read-only copy of a shared block goes through storage sharing rather than a new
			// array.
			if (!writable && Shared) {
				return (DataBlock<long>)Storage.ShareDataBlock(this);
			}
			DataBlockLongAsUShort newBlock = new DataBlockLongAsUShort(this);	// deep copy
			newBlock.Writeable = writable;
			return newBlock;
		}

		internal override DataBlock<Int64> CreateNonCompressedBlock() {
			return CreateNonCompressedBlock(Writeable);

		}


		internal override bool CanBeSetInMutableState() {
			return true;
		}

		internal override bool IsCompressedBlockType() {
			return true;
		}

		// lock the dataBlock in memory by getting a native cached blocked
		// for performance reasons the locking should be done on dateblocks with many small operations,
		// But only on the outer loops
		// Note: when a dataBlock is locked it is not possible to page out the cached native array
		internal override void Lock() {
			lock (this) {
				// Only the first lock counts toward the performance counter; nested locks just
				// raise the count, and the block stays in memory until the matching unlocks.
				LockCount++;
				if (LockCount == 1) {
					DataBlockStoragePerformanceCounters.DataBlockStorage.BlockInMemoryLocked();
				}
				if (nativeCachedBlock == null) {
					// A disposed block can never be paged in again, so locking one fails instead
					// of waiting forever.
					if (Disposed) {
						throw new InvalidOperationException("Attempt to lock a disposed DataBlock");
					}
					Storage.AddBlockToPageInListAndWait(this);
				}

			}
		}

		internal override void BlockWasPagedOut() {
			lock (this) {
				nativeCachedBlock = null;
			}
		}

		internal override void BlockWasPagedIn(Array block) {
			lock (this) {
				nativeCachedBlock = (ushort[])block;
			}
		}




		// Creates a copy of this block with Writeable = true
		// This method is called while this dataBlock is in a PagedOut or PagedIn state
		// HasBeenRegistred variable intentionally do not set in HashedDataBlock
		// since it's dependent on the registration in the storage and will be set by
		// the storage when this instance is registered
		protected override DataBlock CreateWritableCopy() {
			DataBlockLongAsUShort newBlock = new DataBlockLongAsUShort(this);	// deep copy
			newBlock.Writeable = true;
			return newBlock;
		}


		// Creates a copy of this block, intended to be used whle in the paged in state
		// HasBeenRegistred variable intentionally do not set in HashedDataBlock
		// since it's dependent on the registration in the storage and will be set by
		// the storage when this instance is registered
		protected override DataBlock CreateUnsharedCopy() {
			return new DataBlockLongAsUShort(this);	// deep copy
		}






		protected override void AddPayloadToHashValue(HashValueBuilder hashValueBuilder) {
			base.AddPayloadToHashValue(hashValueBuilder);
			hashValueBuilder.Add(offset);
		}


		protected override bool IsPayloadEqual(DataBlock dataBlock) {
			DataBlockLongAsUShort ulongBlock = (DataBlockLongAsUShort)dataBlock;
			// The other block is checked for disposal and locked under its own monitor so it
			// cannot be disposed between the check and the lock.
			lock (ulongBlock) {
				if (ulongBlock.Disposed)
					return false;

				ulongBlock.Lock();
			}

			ushort[] otherBlock = (ushort[])ulongBlock.Block;
			Lock();

			bool areEqual = true;
			// Lengths are not compared, so this relies on both blocks holding the same number of
			// slots.
			for (int ix = 0; ix < nativeCachedBlock.Length; ix++) {
				if (otherBlock[ix] != nativeCachedBlock[ix]) {
					areEqual = false;
					break;
				}
			}

			ulongBlock.Unlock();
			Unlock();

			if (areEqual) {
				// Equal slots with different offsets stand for different values, so the offset is
				// compared last.
				return ulongBlock.Offset == this.offset;
			}
			return false;
		}

		/// <summary>
		/// Helper method implementing both IDisposable.Dispose and because of unorganized code
		/// (lack of destructors) also Finalize.
		/// </summary>
		/// <param name="disposing">Indicates whether this method is called by IDisposable.Dispose</param>
		protected override void Dispose(bool disposing) {
			lock (this) {
				if (!Disposed) {
					if (disposing) {
						// A locked block is not disposed; the call returns and leaves it intact.
						if (Locked) {
							return;
						} else {
							// The hash of a shared block is computed while the array is still
							// present, since removal from storage needs it.
							if (this.Shared && !this.HashCodeValid) {
								this.GetHashCode();
							}
							this.nativeCachedBlock = null;
						}
					} else {
						this.DecreaseShareToZero();
					}

					Disposed = true;

					if (HasBeenRegistred) {
						lock (this) {
							Storage.RemoveBlock(this, GetHashCode());
						}
					}
				}
			}
		}


		DataBlock<long> CreateNonCompressedBlock(bool writeable) {
			long[] block = new long[Count];
			this.Lock();
			for (int i = 0; i < block.Length; i++) {
				// Values are widened to long before subtracting the offset, so the result can be
				// negative.
				block[i] = nativeCachedBlock[i] - offset;
			}
			this.Unlock();
			DataBlock<Int64>  newBlock = new FixedSizedDataBlock<Int64>(block, FirstIndex);
			if (!writeable)
				newBlock = newBlock.AsReadOnly();
			return newBlock;
		}



		class BlockEnumerator : IEnumerator<Int64>, IDisposable {
			// ulongBlock is locked while this BlockEnumerator is alive
			DataBlockLongAsUShort block;
			readonly ushort[] blockData;
			int index;
			readonly int blockSize;
			bool disposed = false;
			readonly long offset;

			public BlockEnumerator(DataBlockLongAsUShort block) {
				this.block = block;
				this.blockSize = block.Count;
				// The block stays locked for the enumerator's lifetime, so its array cannot be
				// paged out under it; Dispose or the finalizer releases the lock.
				this.block.Lock();
				this.blockData = (ushort[])block.Block;
				this.index = -1;
				// The offset is captured once, so a later change to the block's offset does not
				// affect this enumeration.
				offset = block.Offset;
			}

			~BlockEnumerator() {
				CorePerformanceCounters.DocumentModelFramework.FinalizerCalledData();
				this.Dispose(false);
			}

			object System.Collections.IEnumerator.Current {
				get { return this.Current; }
			}

			public Int64 Current {
				get {
					return blockData[this.index] - offset;
				}
			}

			public bool MoveNext() {
				if (++this.index < this.blockSize)
					return true;

				return false;
			}

			public void Reset() {
				throw new NotImplementedException();
			}

			public void Dispose() {
				this.Dispose(true);
				GC.SuppressFinalize(this);
			}

			protected void Dispose(bool disposing) {
				if (!disposed) {
					if (block != null) {
						block.Unlock();
						block = null;
					}
					disposed = true;
				}
			}
		}
	}
}
