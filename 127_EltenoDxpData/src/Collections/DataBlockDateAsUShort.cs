/*
 * Stores a block of dates as day counts in a ushort array, relative to an offset date. Each item
 * equals offsetTicks plus 864000000000 ticks, one day, for every stored count. The shared
 * DataBlockStorage can page the day array out: BlockWasPagedOut sets it to null, and Lock hands
 * the block to storage so the array returns through BlockWasPagedIn. A reader or writer that finds
 * the array null locks around its access. The setter converts a DateTime into whole days from the
 * offset and rejects results outside 0..65535. Hashing, equality, copying and serialization all
 * include the offset as well as the day array.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;

namespace Elteno.Dxp.Data.Collections
{
	/// <summary>
	/// DataBlockDateAsUShort stored days in an ushort-array relative to a specified DateTime offset.
    /// This is used to compress DateTimes only specifying day granularity. This block CAN NOT be
    /// used for DateTime blocks that has ticks-values, the compression algorithm will deside this.
    /// All days specified in a DataBlockDaysAsUsort is relative to the offset.
    /// <p>One example of valid data using DataBlockDateAsUShort is:</p>
    /// <ul>
    /// <li>Date = 2006-12-24</li>
    /// <li>Offset = 2006-12-01</li>
    /// </ul>
    /// <p>Invalid is a Date earlier than the offset or more than 65535 days after it.</p>
	/// </summary>
	[Serializable]
	[DoNotUseOutsideAssembly]
	internal sealed class DataBlockDateAsUShort : DataBlock<DateTime>, ISerializable
	{
		#region Private variables

		/// <summary>
		/// Day counts relative to the offset, null while the block is paged out.
		/// </summary>
		private ushort[] days;
		private DateTime offset;
		/// <summary>
		/// Mirrors offset.Ticks. Every constructor and the Offset setter keep it in step, so reads
		/// need only integer arithmetic.
		/// </summary>
		private long offsetTicks;
		#endregion

		#region Constructors

		internal DataBlockDateAsUShort(ushort[] days, int firstIndex, DateTime offset)
		{
			Init(days, DataType.SizeOfItems(days), firstIndex, DataBlockStorage.Instance);
			this.offset = offset;
			this.offsetTicks = offset.Ticks;

			CompressedVersion = 2;
		}

		internal DataBlockDateAsUShort(ushort[] days, int firstIndex, DateTime offset, bool lowPriorityBlock, bool nonPageableBlock)
		{
			LowPriorityBlock = lowPriorityBlock;
			NonPageableBlock = nonPageableBlock;

			Init(days, DataType.SizeOfItems(days), firstIndex, DataBlockStorage.Instance);
			this.offset = offset;
			this.offsetTicks = offset.Ticks;

			CompressedVersion = 2;
		}

		internal DataBlockDateAsUShort(DataBlockDateAsUShort dataBlock)
		{
			// Reading through Block pages the source in if needed, and cloning keeps later writes
			// apart.
			ushort[] arrayClone = (ushort[])dataBlock.Block.Clone();

			LowPriorityBlock = dataBlock.LowPriorityBlock;
			NonPageableBlock = dataBlock.NonPageableBlock;
			Init(arrayClone, dataBlock.ByteSize, dataBlock.FirstIndex, DataBlockStorage.Instance);
			Writeable = dataBlock.Writeable;
			InstantiatedVersion = dataBlock.InstantiatedVersion;
			CompressedVersion = dataBlock.CompressedVersion;
			offset = dataBlock.Offset;
			this.offsetTicks = offset.Ticks;
		}

		/// <summary>
		/// The day array is held in a local during the loop and assigned afterwards, together with
		/// offsetTicks derived from the restored offset. The stored version numbers are replaced
		/// with the current ones, and the block is always read-only.
		/// </summary>
		DataBlockDateAsUShort(SerializationInfo info, StreamingContext context)
		{
			ushort[] days = null;

			SerializationInfoEnumerator enumerator = info.GetEnumerator();
			while (enumerator.MoveNext())
			{
				switch (enumerator.Name)
				{
					case "Version":
						InstantiatedVersion = (byte)enumerator.Value;
						break;
					case "CompressedVersion":
						CompressedVersion = (byte)enumerator.Value;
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
						LowPriorityBlock = (bool)enumerator.Value;
						break;
					case "NonPageable":
						NonPageableBlock = (bool)enumerator.Value;
						break;
					case "Block":
						days = (ushort[])enumerator.Value;
						break;
					case "Offset":
						this.offset = (DateTime)enumerator.Value;
						break;
				}
			}
			InstantiatedVersion = 5;
			CompressedVersion = 2;
			this.days = days;
			this.offsetTicks = offset.Ticks;
			Writeable = false;
			WaitingForPageIn = false;
			Storage = DataBlockStorage.Instance; // Default DataBlockStore

			Storage.Add(this, LowPriorityBlock, NonPageableBlock);
			HasBeenRegistred = true;
			Initialized = true;
			IsDeserializedBlock = true;
		}

		#endregion

		#region Internal explicit implementations

		internal override DataBlockType BlockType
		{
			get { return DataBlockType.DataBlockDateAsUShort; }
		}

		internal override bool ContainsBlockArray
		{
			get { return false; }
		}

		internal override Array Block
		{
			get
			{
				lock (this)
				{
					Array tmp = days;

					// When the array is paged out, a Lock/Unlock pair forces it back in, so the
					// caller gets the array rather than null.
					if (days == null)
					{
						Lock();
						tmp = days;
						Unlock();
					}

					return tmp;
				}
			}
			[Protected]
			set
			{
				ExecuteAfterWait(this, delegate()
								 {
									 days = (ushort[])value;
								 });
			}
		}

		internal override bool BlockIsInMemory
		{
			get { return days != null; }
		}

		internal override DateTime Offset
		{
			get { return offset; }
			set
			{
				lock (this)
				{
					// A shared, initialized block refuses a new offset, because every item's date
					// depends on it. Changing it also invalidates the cached hash, which includes
					// the offset.
					if (Shared && Initialized)
						throw new InvalidOperationException("Attempt to change offset for a shared DataBlockDateAsUShort");

					offset = value;
					offsetTicks = value.Ticks;
					HashCodeValid = false;
				}
			}
		}
		#endregion

		#region Explicit interface implementations
		internal override DateTime this[int index]
		{
			get
			{
				lock (this)
				{
					if (days == null)
					{
						Lock();
						// Worked case: offset 2006-12-01 with a stored 23 adds 23 × 864000000000
						// ticks and yields 2006-12-24 at the offset's time of day. There is no
						// explicit range check here, so an index outside the array fails on the
						// array access.
						DateTime value = new DateTime(offsetTicks + (864000000000L * days[index - FirstIndex]));
						Unlock();
						return value;
					}

					return new DateTime(offsetTicks + (864000000000L * days[index - FirstIndex]));
				}
			}

			set
			{
				// TimeSpan.Days keeps whole days only and truncates toward zero. With offset
				// 2006-12-01, the value 2006-12-24 18:00 stores 23 and reads back without the 18
				// hours.
				int adjustedValue = value.Subtract(offset).Days;
				// 65535 days is still accepted, while a negative day count or 65536 is refused.
				// This range check runs before the read-only check.
				if (adjustedValue < 0 || adjustedValue > ushort.MaxValue)
					throw new ArgumentOutOfRangeException("value", "Attempt to store a value larger than max unsigned short in DateAsUShort array");

				if (!Writeable && Initialized)
				{
					throw new InvalidOperationException("Attempt to changed the value of a read-only DataBlock");
				}

				ExecuteAfterWait(this, delegate()
								 {
									 if (days == null)
									 {
										 Lock();

										 days[index - FirstIndex] = (ushort)adjustedValue;

										 if (DataStorageLinkItem != null)
											 DataStorageLinkItem.PagingInfo.Dirty = true;

										 Unlock();
									 }
									 else
									 {
										 days[index - FirstIndex] = (ushort)adjustedValue;

										 if (DataStorageLinkItem != null)
											 DataStorageLinkItem.PagingInfo.Dirty = true;
									 }

									 // Any write invalidates the cached hash, because the hash is
									 // built from the day array.
									 HashCodeValid = false;
								 });
			}
		}
		#endregion

		#region Serialization Methods

		public void GetObjectData(SerializationInfo info, StreamingContext context)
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

				// The day array is added between Lock and Unlock, so a paged-out block is
				// serialized with its data instead of null.
				Lock();
				info.AddValue("Block", days, typeof(ushort[]));
				Unlock();

				info.AddValue("Offset", offset);
			}
		}
		#endregion

		#region Enumeration methods

		public override IEnumerator<DateTime> GetEnumerator()
		{
			return new BlockEnumerator(this);
		}
		#endregion

		#region Copy management

		internal override DataBlock<DateTime> DeepCopy(bool writable)
		{
			// Only a read-only request on a shared block goes through storage sharing. Every other
			// request gets a clone whose Writeable flag matches the request.
			if(!writable && Shared)
				return ((DataBlock<DateTime>)Storage.ShareDataBlock(this));

			return new DataBlockDateAsUShort(this) { Writeable = writable };
		}

		internal override DataBlock<DateTime> CreateNonCompressedBlock()
		{
			return CreateNonCompressedBlock(Writeable);
		}

		internal override bool CanBeSetInMutableState()
		{
			// Returns true because individual day counts can be overwritten in place.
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
				if (days == null)
				{
					if (Disposed)
						throw new InvalidOperationException("Attempt to lock a disposed DataBlock");

					Storage.AddBlockToPageInListAndWait(this);
				}
			}
		}

		internal override void BlockWasPagedOut()
		{
			lock (this)
			{
				this.days = null;
			}
		}

		internal override void BlockWasPagedIn(Array block)
		{
			lock (this)
			{
				this.days = (ushort[])block;
			}
		}
		#endregion

		#region DataBlock implementations

		protected override DataBlock CreateWritableCopy()
		{
			return new DataBlockDateAsUShort(this) { Writeable = true };
		}

		protected override DataBlock CreateUnsharedCopy()
		{
			return new DataBlockDateAsUShort(this);
		}

		protected override void AddPayloadToHashValue(HashValueBuilder hashValueBuilder)
		{
			// Block pages the array in if needed. The offset is added to the hash because the same
			// day counts with different offsets are different dates.
			hashValueBuilder.AddArray(Block);
			hashValueBuilder.Add(offset);
		}

		protected override bool IsPayloadEqual(DataBlock dataBlock)
		{
			DataBlockDateAsUShort block = (DataBlockDateAsUShort)dataBlock;

			// The other block is checked for disposal and locked under its own monitor, so its day
			// array is in memory before it is read through Block.
			lock (block)
			{
				if (block.Disposed)
					return false;

				block.Lock();
			}

			ushort[] blockStore = (ushort[])block.Block;

			this.Lock();
			bool isEqual = true;

			// The loop runs over this block's day count and stops at the first difference.
			for (int i = 0; i < days.Length; ++i)
			{
				if (blockStore[i] != days[i])
				{
					isEqual = false;
					break;
				}
			}

			block.Unlock();
			this.Unlock();

			// The offsets are compared only after the day arrays match, and both locks have
			// already been released.
			if (isEqual)
				return block.Offset == this.offset;
			return false;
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

						days = null;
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

		/// <summary>
		/// Create a non-compressed data-block.
		/// </summary>
		/// <param name="writeable">If set the the created block will be writeable.</param>
		/// <returns>The non-compressed data-block.</returns>
		DataBlock<DateTime> CreateNonCompressedBlock(bool writeable)
		{
			DateTime[] tmpStore = new DateTime[Count];

			// The lock keeps the day array in memory during the loop. AddDays gives the same
			// result as the tick arithmetic used by the indexer.
			Lock();
			for (int i = 0; i < tmpStore.Length; ++i)
			{
				tmpStore[i] = offset.AddDays(days[i]);
			}
			Unlock();

			FixedSizedDataBlock<DateTime> dataBlock = new FixedSizedDataBlock<DateTime>(tmpStore, FirstIndex);
			if (!writeable) 
				return (DataBlock<DateTime>)dataBlock.AsReadOnly();

			return dataBlock;
		}
		#endregion

		#region Nested helper class

		/// <summary>
		/// Holds a lock on the block from construction until Dispose or the finalizer. It captures
		/// the day array and offsetTicks at construction, so a later offset change is not seen by
		/// an enumerator that is already running.
		/// </summary>
		private class BlockEnumerator : IEnumerator<DateTime>
		{
			private DataBlockDateAsUShort block;
			private readonly ushort[] blockData;
			private int index;
			private readonly int blockSize;
			private bool disposed;
			private readonly long offsetTicks;

			public BlockEnumerator(DataBlockDateAsUShort block)
			{
				this.block = block;
				blockSize = block.Count;

				this.block.Lock();
				blockData = (ushort[])block.Block;
				index = -1;
				offsetTicks = block.Offset.Ticks;
			}

			~BlockEnumerator()
			{
				CorePerformanceCounters.DocumentModelFramework.FinalizerCalledData();
				Dispose(false);
			}

			#region IEnumerator<DateTime> Members

			object System.Collections.IEnumerator.Current
			{
				get { return Current; }
			}

			public DateTime Current
			{
				get
				{
					return new DateTime(offsetTicks + (864000000000L * blockData[index]));
				}
			}

			public bool MoveNext()
			{
				// Iteration is bounded by the Count taken at construction.
				return ++this.index < blockSize;
			}

			public void Reset()
			{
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
					if (block != null)
					{
						block.Unlock();
						block = null;
					}
					disposed = true;
				}
			}
		}
		#endregion
	}
}
