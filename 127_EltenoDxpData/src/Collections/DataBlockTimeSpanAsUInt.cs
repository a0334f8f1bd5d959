/*
 * Holds a fixed-size block of TimeSpan values packed into a uint array. Each value is stored as
 * (ticks + offset) / factor and read back as factor * stored - offset. The indexer, the
 * enumerator, copying, equality and serialization all call Lock first, which asks DataBlockStorage
 * to page the array in, and call Unlock when done. Storage sets the array field to null when it
 * pages the block out and restores it when it pages the block back in, so any read of the field
 * needs the monitor or a lock count. Offset and factor count as payload: they are serialized,
 * hashed and compared with the array, and cannot change once the block is shared.
 */
namespace Elteno.Dxp.Data.Collections {
	using System;
	using System.Runtime.CompilerServices;
	using System.Collections;
	using System.Collections.Generic;
	using System.Threading;
	using System.Runtime.Serialization;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Diagnostics;

/// <summary>
	///	A block of time spans stored as uint
	/// </summary>
	[Serializable, DoNotUseOutsideAssembly]
	internal class DataBlockTimeSpanAsUInt : FixedSizedDataBlock<TimeSpan> {

		/// <summary>
		/// Wraps a uint array whose entries are already encoded with the given offset and factor;
		/// the byte size is taken from the array itself.
		/// </summary>
		internal DataBlockTimeSpanAsUInt(uint[] block, int firstIndex, long offset, long factor) {
			Init(block, DataType.SizeOfItems(block), firstIndex, DataBlockStorage.Instance);
			this.offset = offset;
			this.factor = factor;
			CompressedVersion = 2;
		}
		/// <summary>
		/// Sets the priority and pageability flags before Init, then stores the encoding exactly as
		/// the shorter constructor does.
		/// </summary>
		internal DataBlockTimeSpanAsUInt(uint[] block, int firstIndex, long offset, long factor, bool lowPriorityBlock, bool nonPageableBlock) {
			LowPriorityBlock = lowPriorityBlock;
			NonPageableBlock = nonPageableBlock;
			Init(block, DataType.SizeOfItems(block), firstIndex, DataBlockStorage.Instance);
			this.offset = offset;
			this.factor = factor;
			CompressedVersion = 2;
	}
		/// <summary>
		/// Reading Block pages the source in if needed, and Clone gives the copy its own array, so
		/// later writes to one block do not reach the other. Offset and factor are copied
		/// unchanged, so the stored numbers decode the same.
		/// </summary>
		internal DataBlockTimeSpanAsUInt(DataBlockTimeSpanAsUInt dataBlock) {
			uint[] blockCopy = (uint[])dataBlock.Block.Clone();
			LowPriorityBlock = dataBlock.LowPriorityBlock;
			NonPageableBlock = dataBlock.NonPageableBlock;
			Init(blockCopy, dataBlock.ByteSize, dataBlock.FirstIndex, DataBlockStorage.Instance);
			this.Writeable = dataBlock.Writeable;
			this.InstantiatedVersion = dataBlock.InstantiatedVersion;
			this.CompressedVersion = dataBlock.CompressedVersion;

			this.offset = dataBlock.Offset.Ticks;
			this.factor = dataBlock.Factor;
		}
		/// <summary>
		/// Encodes every TimeSpan of another block. For example, ticks 25_000_000 with offset 0 and
		/// factor 10_000_000 store 2, which decodes back as 20_000_000, because integer division
		/// drops the remainder.
		/// </summary>
		internal DataBlockTimeSpanAsUInt(DataBlock<TimeSpan> dataBlock, long offset, long factor) {
			uint[] block = new uint[dataBlock.Count];
			int index = 0;
    	foreach (var timeSpan in dataBlock) {
				block[index++] = (uint)(((timeSpan.Ticks + offset) /factor));
			}
			LowPriorityBlock = dataBlock.LowPriorityBlock;
			NonPageableBlock = dataBlock.NonPageableBlock;
			Init(block, dataBlock.ByteSize, dataBlock.FirstIndex, DataBlockStorage.Instance);
			this.Writeable = dataBlock.Writeable;
			this.InstantiatedVersion = dataBlock.InstantiatedVersion;
			this.CompressedVersion = dataBlock.CompressedVersion;

			this.offset = offset;
			this.factor = factor;
		}
		/// <summary>
		/// Matches serialized entries by name and ignores unknown ones, so these names must stay in
		/// step with GetObjectData.
		/// </summary>
		private DataBlockTimeSpanAsUInt(SerializationInfo info, StreamingContext context) {
			this.CompressedVersion = 0;
			uint[] serializedBlock = null;

			SerializationInfoEnumerator enumerator = info.GetEnumerator();
			while (enumerator.MoveNext()) {
				switch (enumerator.Name) {
				case "Version":
					this.InstantiatedVersion = (byte)enumerator.Value;
					break;
				case "CompressedVersion":
					this.CompressedVersion = (byte)enumerator.Value;
					break;
				case "ByteSize":
					this.ByteSize = (int)enumerator.Value;
					break;
				case "FirstIndex":
					this.FirstIndex = (int)enumerator.Value;
					break;
				case "LastIndex":
					this.LastIndex = (int)enumerator.Value;
					break;
				case "BlockLength":
					this.Count = (int)enumerator.Value;
					break;
				case "LowPriority":
					this.LowPriorityBlock = (bool)enumerator.Value;
					break;
				case "NonPageable":
					this.NonPageableBlock = (bool)enumerator.Value;
					break;
				case "Block":
					serializedBlock = (uint[]) enumerator.Value;
					break;
				case "Offset":
					offset = (long)enumerator.Value;
					break;
				case "Factor":
					factor = (long)enumerator.Value;
					break;
				}
			}
			// Fixed version values replace whatever the loop read.
			this.InstantiatedVersion = 5;
			this.CompressedVersion = 2;
			// The deserialized array becomes the in-memory copy. The block is read-only and
			// registers itself with storage directly instead of going through Init.
			this.nativeCachedBlock = serializedBlock;
			Writeable = false;
			WaitingForPageIn = false;
			this.Storage = DataBlockStorage.Instance;
			Storage.Add(this, LowPriorityBlock, NonPageableBlock);
			HasBeenRegistred = true;
			Initialized = true;
			IsDeserializedBlock = true;
		}

		internal override DataBlock.DataBlockType BlockType { get { return DataBlockType.DataBlockTimeSpanAsUInt; } }

		internal override bool ContainsBlockArray { get { return true; } }

		/// <summary>
		/// If the block is paged out, a Lock/Unlock pair loads it just long enough to take a
		/// reference to the array.
		/// </summary>
		internal override Array Block {
			get {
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
			// The replacement runs through ExecuteAfterWait, and the value must be a uint[],
			// otherwise the cast throws.
			[Protected] set {
				ExecuteAfterWait(this,
					delegate {
						nativeCachedBlock = (uint[])value;
					}
				);
			}
		}

		internal override bool BlockIsInMemory { get { return nativeCachedBlock != null; } }

		/// <summary>
		/// A shared, initialized block refuses a new offset, because every stored number would then
		/// decode to a different TimeSpan. An allowed change invalidates the cached hash, since
		/// offset feeds AddPayloadToHashValue.
		/// </summary>
		internal override TimeSpan Offset {
			get { return new TimeSpan(offset); }
			set {
				lock (this) {
					if (Shared && Initialized) {
						throw new InvalidOperationException("Attempt to change offset for a shared DataBlockTimeSpanAsUInt");
					}
					offset = value.Ticks;
					HashCodeValid = false;
				}
			}
		}

		/// <summary>
		/// Follows the same rules as Offset: it is refused on a shared, initialized block, and a
		/// change invalidates the hash.
		/// </summary>
		internal long Factor {
			get { return factor; }
			set {
				lock (this) {
					if (Shared && Initialized) {
						throw new InvalidOperationException("Attempt to change factor for a shared DataBlockTimeSpanAsUInt");
					}
					factor = value;
					HashCodeValid = false;
				}
			}
		}

		/// <summary>
		/// The array position is index minus FirstIndex, so FirstIndex 100 and index 103 read
		/// element 3. Holding the monitor keeps BlockWasPagedOut from clearing the field mid-read.
		/// If the block is already paged out, Lock loads it for this one read.
		/// </summary>
		internal override TimeSpan this[int index] {
			get {
				Monitor.Enter(this);
				try {
					if (nativeCachedBlock == null) {
						Lock();
						TimeSpan value = new TimeSpan(this.factor * nativeCachedBlock[index - FirstIndex] - offset);
						Unlock();
						return value;
					}
					return new TimeSpan(this.factor * nativeCachedBlock[index - FirstIndex] - offset);
				}
				finally { Monitor.Exit(this); }
			}
			set {
				// Encoding and the range check run before any state changes. A result below zero
				// or above UInt32.MaxValue throws, and a factor of zero throws
				// DivideByZeroException. With offset 0 and factor 10_000_000, the largest storable
				// span is 4_294_967_295 seconds.
				long adjustedValue = (value.Ticks + offset) / factor;
				if (adjustedValue < 0 || adjustedValue > UInt32.MaxValue) {
					throw new ArgumentOutOfRangeException("value", "Attempt to store a value larger than uint.Max in in DataBlockTimeSpanAsUInt");
				}
				// The read-only check applies only after initialization, so an uninitialized block
				// can still be filled.
				if (!Writeable && Initialized) {
					throw new InvalidOperationException("Attempt to changed the value of a read-only DataBlock");
				}

				// The write runs through ExecuteAfterWait. It flags the storage entry's paging
				// info as dirty when one exists and invalidates the cached hash.
				ExecuteAfterWait(this,
					delegate {
						if (nativeCachedBlock == null) {
							Lock();
							nativeCachedBlock[index - FirstIndex] = (uint)adjustedValue;
							if (DataStorageLinkItem != null) {
								DataStorageLinkItem.PagingInfo.Dirty = true;
							}

							Unlock();
						}
						else {
							nativeCachedBlock[index - FirstIndex] = (uint)adjustedValue;
							if (DataStorageLinkItem != null) {
								DataStorageLinkItem.PagingInfo.Dirty = true;
							}
						}
						HashCodeValid = false;
					}
				);
			}
		}

		//---- Overridden from DataBlock
		public override void GetObjectData(SerializationInfo info, StreamingContext context) {
#pragma warning disable CA1065
			// These entry names are the ones the deserialization constructor switches on. Lock
			// makes sure the array is in memory before it is written out.
			lock (this) {
				info.AddValue("Version", InstantiatedVersion);
				info.AddValue("CompressedVersion", CompressedVersion);
				info.AddValue("ByteSize", ByteSize);
				info.AddValue("FirstIndex", FirstIndex);
				info.AddValue("LastIndex", LastIndex);
				info.AddValue("BlockLength", Count);
				info.AddValue("LowPriority", LowPriorityBlock);
				info.AddValue("NonPageable", NonPageableBlock);
				Lock();
				info.AddValue("Block", nativeCachedBlock, typeof(uint[]));
				Unlock();
				info.AddValue("Offset", this.offset);
				info.AddValue("Factor", this.factor);
			}
#pragma warning restore CA1065
		}

		#region Implementation of IEnumerable

		/// <summary>
		/// Holds one lock count on the block from construction until Dispose, and snapshots offset
		/// and factor, so later changes to them do not alter the values it yields.
		/// </summary>
		class BlockEnumerator : IEnumerator<TimeSpan> {
			private DataBlockTimeSpanAsUInt block;

			readonly private uint[] blockData;

			private int index;
			private readonly int blockSize;
			private bool disposed;
			private readonly long offset;
			private readonly long factor;

			/// <summary>
			/// Enumerator constructor
			/// </summary>
			public BlockEnumerator(DataBlockTimeSpanAsUInt block) {
				this.block = block;
				blockSize = block.Count;
				this.block.Lock();
				blockData = (uint[])block.Block;
				index = -1;
				offset = block.Offset.Ticks;
				factor = block.Factor;
			}

			/// <summary>
			/// An enumerator that is never disposed still releases its lock count when finalized.
			/// </summary>
			~BlockEnumerator() {
				CorePerformanceCounters.DocumentModelFramework.FinalizerCalledData();
				Dispose(false);
			}

			#region Implementation of IEnumerator

			object IEnumerator.Current { get { return Current; } }

			/// <summary>
			/// Valid only after MoveNext has returned true, because index starts at -1.
			/// </summary>
			public TimeSpan Current { get { return new TimeSpan(factor * blockData[index] - offset); } }

			public bool MoveNext() {
				return ++index < blockSize;
			}

			/// <summary>
			/// Not supported; iterating again needs a new enumerator from GetEnumerator.
			/// </summary>
			public void Reset() {
				throw new NotImplementedException();
			}

			#endregion
			#region Implementation of IDisposable

			public void Dispose() {
				Dispose(disposing: true);
				GC.SuppressFinalize(this);
			}

			/// <summary>
			/// Clearing block ensures Unlock runs at most once, even if both Dispose and the
			/// finalizer reach this point.
			/// </summary>
			protected void Dispose(bool disposing) {
				if (!disposed) {
					if (block != null) {
						block.Unlock();
						block = null;
					}
					disposed = true;
				}
			}
			#endregion
		}
		/// <summary>
		/// Gets an enumerator for this collection
		/// </summary>
		/// <returns>An IEnumerator</returns>
		public override IEnumerator<TimeSpan> GetEnumerator() {
			return new BlockEnumerator(this);
		}
		#endregion

		/// <summary>
		/// A read-only copy of a shared block is shared through storage rather than copied. Every
		/// other case gets a private clone with the requested writability.
		/// </summary>
		internal override DataBlock<TimeSpan> DeepCopy(bool writable) {
			if (!writable && Shared) {
				return (DataBlock<TimeSpan>)Storage.ShareDataBlock(this);
			} else {
				return new DataBlockTimeSpanAsUInt(this) { Writeable = writable };
			}
		}

		internal override DataBlock<TimeSpan> CreateNonCompressedBlock() {
			return CreateNonCompressedBlock(Writeable);
		}

		#region Lock control


		/// <summary>
		/// Decodes every element into a plain TimeSpan array with the same FirstIndex, holding a
		/// lock count during the loop. The result is wrapped read-only when writeable is false.
		/// </summary>
		private DataBlock<TimeSpan> CreateNonCompressedBlock(bool writeable) {
			TimeSpan[] values = new TimeSpan[Count];
			Lock();
			for(int i = 0; i < values.Length; i++) {
				values[i] = new TimeSpan((long)((factor*nativeCachedBlock[i]) - offset));
			}
			Unlock();
			DataBlock<TimeSpan> res = new FixedSizedDataBlock<TimeSpan>(values, FirstIndex);
			if (!writeable) {
				res = res.AsReadOnly();
			}
			return res;
		}

		internal override bool CanBeSetInMutableState() {
			return true;
		}
		#endregion

		internal override bool IsCompressedBlockType() {
			return true;
		}

		/// <summary>
		/// Each call must be paired with Unlock. The first lock updates a performance counter, and
		/// a paged-out block waits for page-in. A block that is both disposed and paged out throws
		/// instead.
		/// </summary>
		internal override void Lock() {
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

		/// <summary>
		/// Called by storage. Nulling the field forces the next access through Lock.
		/// </summary>
		internal override void BlockWasPagedOut() {
			lock (this) {
				nativeCachedBlock = null;
			}
		}

		internal override void BlockWasPagedIn(Array block) {
			lock (this) {
				nativeCachedBlock = (uint[]) block;
			}
		}

		#region Copying and Sharing
		protected override DataBlock CreateWritableCopy() {
			return new DataBlockTimeSpanAsUInt(this) { Writeable = true };
		}

		protected override DataBlock CreateUnsharedCopy() {
			return new DataBlockTimeSpanAsUInt(this);
		}
		#endregion

		#region Hash code functionality
		/// <summary>
		/// Offset and factor join the hash, so blocks that hold the same numbers under different
		/// encodings hash differently.
		/// </summary>
		protected override void AddPayloadToHashValue(HashValueBuilder hashValueBuilder) {
			base.AddPayloadToHashValue(hashValueBuilder);
			hashValueBuilder.Add(offset);
			hashValueBuilder.Add(factor);
		}

		/// <summary>
		/// From DataBlock
		/// Optimized comparison for equality
		/// </summary>
		/// <param name="dataBlock">The block to compare with</param>
		protected override bool IsPayloadEqual(DataBlock dataBlock) {
			// The cast requires the other block to be the same type. Its Disposed check and Lock
			// happen under its own monitor. The loop runs over this block's array length. Blocks
			// with equal decoded values but a different offset or factor compare unequal.
			DataBlockTimeSpanAsUInt myDataBlock = (DataBlockTimeSpanAsUInt)dataBlock;
			lock (myDataBlock) {
				if (myDataBlock.Disposed) {
					return false;
				}
				myDataBlock.Lock();
			}
			uint[] targetBlock = (uint[])myDataBlock.Block;
			Lock();
			bool isEqual = true;
			for (int i = 0; i < nativeCachedBlock.Length; i++) {
				if (targetBlock[i] != nativeCachedBlock[i]) {
					isEqual = false;
					break;
				}
			}
			myDataBlock.Unlock();
			Unlock();
			if (isEqual && myDataBlock.offset == offset) {
				return (myDataBlock.factor == factor);
			}
			return false;
		}
		#endregion

		#region Disposal
		/// <summary>
		/// An explicit dispose leaves a locked block untouched. A shared block has its hash
		/// computed while the array still exists, because RemoveBlock below is given GetHashCode.
		/// The finalizer path calls DecreaseShareToZero instead of clearing the array.
		/// </summary>
		protected override void Dispose(bool disposing) {
			lock (this) {
				if (!Disposed) {
					if (disposing) {
						if (Locked) {
							return;
						}
						if (Shared && !HashCodeValid) {
							GetHashCode();
						}
						nativeCachedBlock = null;
					} else {
						DecreaseShareToZero();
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
		#endregion


		/// <summary>
		/// Null while the block is paged out, so every access checks it or calls Lock first.
		/// </summary>
		private uint[] nativeCachedBlock;
		/// <summary>
		/// Offset in ticks, added before dividing by factor when encoding.
		/// </summary>
		private long offset;
		private long factor;


	}
}
