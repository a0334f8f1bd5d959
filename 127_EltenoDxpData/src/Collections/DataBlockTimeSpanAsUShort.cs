/*
 * Holds a fixed-size block of TimeSpan values packed into a ushort array. Each value is stored as
 * (ticks + offset) / factor and read back as factor * stored - offset. The indexer, the
 * enumerator, copying, equality and serialization call Lock, which asks DataBlockStorage to page
 * the array in, and later call Unlock. Storage nulls the array field on page-out and sets it again
 * on page-in, so reading the field needs the monitor or a lock count. Offset and factor are
 * serialized, hashed and compared with the array, and are frozen once the block is shared.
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
	///	A block of time spans stored as ushort
	/// </summary>
	[Serializable, DoNotUseOutsideAssembly]
	internal class DataBlockTimeSpanAsUShort : FixedSizedDataBlock<TimeSpan> {

		/// <summary>
		/// Wraps a ushort array already encoded with the given offset and factor; the byte size is
		/// computed from the array.
		/// </summary>
		internal DataBlockTimeSpanAsUShort(ushort[] block, int firstIndex, long offset, long factor) {
			Init(block, DataType.SizeOfItems(block), firstIndex, DataBlockStorage.Instance);
			this.offset = offset;
			this.factor = factor;
			CompressedVersion = 2;
		}
		/// <summary>
		/// Applies the priority and pageability flags before Init; everything else matches the
		/// shorter constructor.
		/// </summary>
		internal DataBlockTimeSpanAsUShort(ushort[] block, int firstIndex, long offset, long factor, bool lowPriorityBlock, bool nonPageableBlock) {
			LowPriorityBlock = lowPriorityBlock;
			NonPageableBlock = nonPageableBlock;
			Init(block, DataType.SizeOfItems(block), firstIndex, DataBlockStorage.Instance);
			this.offset = offset;
			this.factor = factor;
			CompressedVersion = 2;
	}
		/// <summary>
		/// Reading Block pages the source in when needed, and Clone gives this block a separate
		/// array, so writes to one do not show in the other. Copying offset and factor unchanged
		/// keeps every stored number decoding to the same TimeSpan.
		/// </summary>
		internal DataBlockTimeSpanAsUShort(DataBlockTimeSpanAsUShort dataBlock) {
			ushort[] blockCopy = (ushort[])dataBlock.Block.Clone();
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
		/// Encodes each TimeSpan of another block. For example, ticks 25_000_000 with offset 0 and
		/// factor 10_000_000 store 2 and decode as 20_000_000, because integer division drops the
		/// remainder.
		/// </summary>
		internal DataBlockTimeSpanAsUShort(DataBlock<TimeSpan> dataBlock, long offset, long factor) {
			ushort[] block = new ushort[dataBlock.Count];
			int index = 0;
    	foreach (var timeSpan in dataBlock) {
				block[index++] = (ushort)(((timeSpan.Ticks + offset) /factor));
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
		/// Entries are matched by name and unknown names are skipped, so the names must agree with
		/// GetObjectData.
		/// </summary>
		private DataBlockTimeSpanAsUShort(SerializationInfo info, StreamingContext context) {
			this.CompressedVersion = 0;
			ushort[] serializedBlock = null;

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
					serializedBlock = (ushort[]) enumerator.Value;
					break;
				case "Offset":
					offset = (long)enumerator.Value;
					break;
				case "Factor":
					factor = (long)enumerator.Value;
					break;
				}
			}
			// The versions read in the loop are overwritten with fixed values.
			this.InstantiatedVersion = 5;
			this.CompressedVersion = 2;
			// The deserialized array is treated as already in memory. The block is read-only and
			// registers with storage here instead of through Init.
			this.nativeCachedBlock = serializedBlock;
			Writeable = false;
			WaitingForPageIn = false;
			this.Storage = DataBlockStorage.Instance;
			Storage.Add(this, LowPriorityBlock, NonPageableBlock);
			HasBeenRegistred = true;
			Initialized = true;
			IsDeserializedBlock = true;
		}

		internal override DataBlock.DataBlockType BlockType { get { return DataBlockType.DataBlockTimeSpanAsUShort; } }

		internal override bool ContainsBlockArray { get { return true; } }

		/// <summary>
		/// For a paged-out block, a Lock/Unlock pair loads it only long enough to grab the array
		/// reference.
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
			// The replacement goes through ExecuteAfterWait, and anything other than a ushort[]
			// fails the cast.
			[Protected] set {
				ExecuteAfterWait(this,
					delegate {
						nativeCachedBlock = (ushort[])value;
					}
				);
			}
		}

		internal override bool BlockIsInMemory { get { return nativeCachedBlock != null; } }

		/// <summary>
		/// Refused on a shared, initialized block, since all stored numbers would decode
		/// differently. A permitted change marks the hash invalid because offset is hashed.
		/// </summary>
		internal override TimeSpan Offset {
			get { return new TimeSpan(offset); }
			set {
				lock (this) {
					if (Shared && Initialized) {
						throw new InvalidOperationException("Attempt to change offset for a shared DataBlockTimeSpanAsUShort");
					}
					offset = value.Ticks;
					HashCodeValid = false;
				}
			}
		}

		/// <summary>
		/// Has the same restriction and hash invalidation as Offset.
		/// </summary>
		internal long Factor {
			get { return factor; }
			set {
				lock (this) {
					if (Shared && Initialized) {
						throw new InvalidOperationException("Attempt to change factor for a shared DataBlockTimeSpanAsUShort");
					}
					factor = value;
					HashCodeValid = false;
				}
			}
		}

		/// <summary>
		/// The element read is index minus FirstIndex, so FirstIndex 50 and index 52 read element
		/// 2. The monitor keeps BlockWasPagedOut from nulling the field during the read, and Lock
		/// loads a paged-out block for this read only.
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
				// The value is encoded and range-checked before anything changes. Results below
				// zero or above UInt16.MaxValue throw, and a zero factor throws
				// DivideByZeroException. With offset 0 and factor 10_000_000, at most 65_535
				// seconds, about 18.2 hours, fit.
				long adjustedValue = (value.Ticks + offset) / factor;
				if (adjustedValue < 0 || adjustedValue > UInt16.MaxValue) {
					throw new ArgumentOutOfRangeException("value", "Attempt to store a value larger than max unsigned short in in DataBlockTimeSpanAsUShort");
				}
				// Read-only is enforced only once the block is initialized.
				if (!Writeable && Initialized) {
					throw new InvalidOperationException("Attempt to changed the value of a read-only DataBlock");
				}

				// ExecuteAfterWait performs the write. Afterwards the storage entry's paging info
				// is flagged dirty when present and the hash is invalidated.
				ExecuteAfterWait(this,
					delegate {
						if (nativeCachedBlock == null) {
							Lock();
							nativeCachedBlock[index - FirstIndex] = (ushort)adjustedValue;
							if (DataStorageLinkItem != null) {
								DataStorageLinkItem.PagingInfo.Dirty = true;
							}

							Unlock();
						}
						else {
							nativeCachedBlock[index - FirstIndex] = (ushort)adjustedValue;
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
			// The names written here are the ones read back by the deserialization constructor.
			// Lock keeps the array in memory while it is added.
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
				info.AddValue("Block", nativeCachedBlock, typeof(ushort[]));
				Unlock();
				info.AddValue("Offset", this.offset);
				info.AddValue("Factor", this.factor);
			}
#pragma warning restore CA1065
		}

		#region Implementation of IEnumerable

		/// <summary>
		/// Takes one lock count on the block at construction and releases it on Dispose. It copies
		/// offset and factor so that later changes do not affect the values returned.
		/// </summary>
		class BlockEnumerator : IEnumerator<TimeSpan> {
			private DataBlockTimeSpanAsUShort block;

			readonly private ushort[] blockData;

			private int index;
			private readonly int blockSize;
			private bool disposed;
			private readonly long offset;
			private readonly long factor;

			/// <summary>
			/// Enumerator constructor
			/// </summary>
			public BlockEnumerator(DataBlockTimeSpanAsUShort block) {
				this.block = block;
				blockSize = block.Count;
				this.block.Lock();
				blockData = (ushort[])block.Block;
				index = -1;
				offset = block.Offset.Ticks;
				factor = block.Factor;
			}

			/// <summary>
			/// Releases the lock count if the enumerator was never disposed.
			/// </summary>
			~BlockEnumerator() {
				CorePerformanceCounters.DocumentModelFramework.FinalizerCalledData();
				Dispose(false);
			}

			#region Implementation of IEnumerator

			object IEnumerator.Current { get { return Current; } }

			/// <summary>
			/// Meaningful only after a MoveNext that returned true, since index starts at -1.
			/// </summary>
			public TimeSpan Current { get { return new TimeSpan(factor * blockData[index] - offset); } }

			public bool MoveNext() {
				return ++index < blockSize;
			}

			/// <summary>
			/// Unsupported; a new enumerator is needed to iterate again.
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
			/// Setting block to null makes Unlock happen at most once across Dispose and the
			/// finalizer.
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
		/// A read-only copy of a shared block comes from storage sharing. Otherwise a cloned block
		/// with the requested writability is returned.
		/// </summary>
		internal override DataBlock<TimeSpan> DeepCopy(bool writable) {
			if (!writable && Shared) {
				return (DataBlock<TimeSpan>)Storage.ShareDataBlock(this);
			} else {
				return new DataBlockTimeSpanAsUShort(this) { Writeable = writable };
			}
		}

		internal override DataBlock<TimeSpan> CreateNonCompressedBlock() {
			return CreateNonCompressedBlock(Writeable);
		}

		#region Lock control


		/// <summary>
		/// Decodes the whole array into TimeSpans at the same FirstIndex while a lock count is
		/// held, and returns a read-only wrapper when writeable is false.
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
		/// Calls must be balanced by Unlock. The first lock updates a performance counter, and a
		/// paged-out block blocks until page-in, unless it is disposed, in which case this throws.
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
		/// Invoked by storage. The null field sends the next access through Lock.
		/// </summary>
		internal override void BlockWasPagedOut() {
			lock (this) {
				nativeCachedBlock = null;
			}
		}

		internal override void BlockWasPagedIn(Array block) {
			lock (this) {
				nativeCachedBlock = (ushort[]) block;
			}
		}

		#region Copying and Sharing
		protected override DataBlock CreateWritableCopy() {
			return new DataBlockTimeSpanAsUShort(this) { Writeable = true };
		}

		protected override DataBlock CreateUnsharedCopy() {
			return new DataBlockTimeSpanAsUShort(this);
		}
		#endregion

		#region Hash code functionality
		/// <summary>
		/// Including offset and factor makes blocks with identical stored numbers but different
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
			// Throws on a block of another type. The other block is checked for disposal and
			// locked under its own monitor, and the loop covers this block's array length. Equal
			// decoded values with different offset or factor still compare unequal.
			DataBlockTimeSpanAsUShort myDataBlock = (DataBlockTimeSpanAsUShort)dataBlock;
			lock (myDataBlock) {
				if (myDataBlock.Disposed) {
					return false;
				}
				myDataBlock.Lock();
			}
			ushort[] targetBlock = (ushort[])myDataBlock.Block;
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
		/// Explicit disposal skips a locked block. For a shared block it computes the hash before
		/// the array is cleared, because RemoveBlock receives GetHashCode. The finalizer path calls
		/// DecreaseShareToZero and leaves the array alone.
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
		/// Null whenever the block is paged out, so each access checks it or calls Lock.
		/// </summary>
		private ushort[] nativeCachedBlock;
		/// <summary>
		/// Offset in ticks, added to the value before division by factor.
		/// </summary>
		private long offset;
		private long factor;


	}
}
