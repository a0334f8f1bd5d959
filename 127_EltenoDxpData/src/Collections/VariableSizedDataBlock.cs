/*
 * Holds one block of values for a data storage and keeps a running estimate of its in-memory size,
 * which for string blocks is computed from each string's length. The constructors either compute
 * that estimate or copy it, then register the block through Init with the shared DataBlockStorage
 * instance. The indexer setter writes through the cached array, updates paging information and the
 * size estimate when an element's size changes, and marks the block dirty and its hash stale.
 * Serialization writes block metadata and the array by name. The deserialization constructor reads
 * them back, registers the block as read-only, and recomputes the size estimate.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Collections
{
	/// <summary>
	/// Overrides the base class DataBlock with functionality for memory size calculation. This
	/// is needed since such DataBlocks placed in different storages may ultimatly have different 
	/// data sizes.
	/// </summary>
	/// <typeparam name="T"></typeparam>
	[Serializable()]
	[DoNotUseOutsideAssembly]
	internal class VariableSizedDataBlock<T> : DataBlock<T>, ISerializable
	{
		// Full 64-bit platforms have addresses and data aligned to 4 byte boundaries
		private const int StringOverheadInMemory = 20;   // 16 for object overhead, 4 for string size
		/// <summary>
		/// Alignment used when rounding string lengths in GetStringSizeInMemory.
		/// </summary>
		private const int AlignmentBaseWin64 = 4;
		/// <summary>
		/// Fixed per-array cost added once in CalculateByteSizeInMemory.
		/// </summary>
		private const int ArrayOverheadInMemory = 4;
		/// <summary>
		/// Multiplied by the element count in CalculateByteSizeInMemory.
		/// </summary>
		private const int ArraySizePerElementWin64 = 20; // Pointer to string + (4 bytes for a length indicator + 16 bytes rounded up to nearest 4 from the string object overhead)

		/// <summary>
		/// Estimated memory use of the block; computed by CalculateByteSizeInMemory, copied by the
		/// copy constructor, and adjusted by the indexer setter when a string element changes size.
		/// </summary>
		private int byteSizeInMemory;

		/// <summary>
		/// The constructor intended for internal use by a DataStorage instance.
		/// </summary>
		/// <param name="block">The array to clone into a block instance.</param>
		/// <param name="firstIndex">The absolute index of the first item in the block.</param>
		/// <param name="byteSize">The memory consumption for each item in the block.</param>
		internal VariableSizedDataBlock(T[] block, int firstIndex, int byteSize)
		{
			// The size estimate is computed from the incoming array before Init registers the
			// block.
			byteSizeInMemory = CalculateByteSizeInMemory(block, byteSize);
			Init(block, byteSize, firstIndex, DataBlockStorage.Instance);
		}

		/// <summary>
		/// The constructor intended for internal use by a DataStorage instance.
		/// </summary>
		/// <param name="block">The array to clone into a block instance.</param>
		/// <param name="firstIndex">The absolute index of the first item in the block.</param>
		/// <param name="byteSize">The memory consumption for each item in the block.</param>
		/// <param name="lowPriorityBlock">Flag stating whether the block should be given low priority in the cache.</param>
		/// <param name="nonPageableBlock">Flag stating whether the block can't be paged out.</param>
		internal VariableSizedDataBlock(T[] block, int firstIndex, int byteSize, bool lowPriorityBlock, bool nonPageableBlock)
		{
			// The priority and paging flags are assigned before Init, as in the copy constructor.
			this.LowPriorityBlock = lowPriorityBlock;
			this.NonPageableBlock = nonPageableBlock;
			// Same size calculation as in the shorter constructor; for non-string T it is simply
			// byteSize.
			byteSizeInMemory = CalculateByteSizeInMemory(block, byteSize);
			Init(block, byteSize, firstIndex, DataBlockStorage.Instance);
		}

		/// <summary>
		/// Copy constructor, used by the data storage factory methods.
		/// </summary>
		/// <param name="dataBlock">The block to copy.</param>
		internal VariableSizedDataBlock(VariableSizedDataBlock<T> dataBlock)
		{
			// Array Clone copies the element slots, so writes to the copy do not reach the source
			// array; element objects themselves are not cloned.
			T[] blockCopy = (T[])dataBlock.Block.Clone();

			// The newly created block must have the same write-priority and pagability as the original.
			this.LowPriorityBlock = dataBlock.LowPriorityBlock;
			this.NonPageableBlock = dataBlock.NonPageableBlock;
			// The size estimate is taken from the source instead of being recomputed, since the
			// cloned array holds the same elements.
			this.byteSizeInMemory = dataBlock.ByteSizeInMemory;

			// Registers the copy with the current DataBlockStorage instance, using the source's
			// ByteSize and FirstIndex.
			Init(blockCopy, dataBlock.ByteSize, dataBlock.FirstIndex, DataBlockStorage.Instance);

			// The copy takes over the source's Writeable flag and version numbers; callers such as
			// DeepCopy may set Writeable again afterwards.
			Writeable = dataBlock.Writeable;
			InstantiatedVersion = dataBlock.InstantiatedVersion;
			CompressedVersion = dataBlock.CompressedVersion;
		}

		/// <summary>
		/// Internal constructor for data persistence mechanisms
		/// </summary>
		protected internal VariableSizedDataBlock()
		{
		}

		#region Properties

		// Must be overriden by classes that are serialized!

		internal override DataBlockType BlockType { get { return DataBlockType.VariableSizedDataBlock; } }

		/// <summary>
		/// Gets a value indicating the presence of an array.
		/// If an array is present a trip to disk can be saved by using it
		/// in the DeepCopy operation. 
		/// </summary>
		internal override bool ContainsBlockArray { get { return true; } }

		/// <summary>
		/// Returns the tracked estimate instead of ByteSize, so string blocks report a size based
		/// on their contents.
		/// </summary>
		internal override int ByteSizeInMemory { get { return byteSizeInMemory; } }

        #endregion

        /// <summary>
        /// The getter is the base indexer; only the setter adds size tracking and dirty marking.
        /// </summary>
        internal override T this[int index]
        {
            get { return base[index]; }
            set
            {
                // Read-only blocks reject writes before any locking or size work is done.
                if (!Writeable)
                    throw new InvalidOperationException("Attempt to changed the value of a read-only DataBlock");

                // The write and all bookkeeping run inside a single delegate passed to
                // ExecuteAfterWait.
                ExecuteAfterWait(this, delegate()
                {
                    T oldItem = default(T);
                    // When no cached array is present, the element is read and replaced between
                    // Lock and Unlock; otherwise the cached array is used directly. Absolute
                    // indexes are made relative, so with FirstIndex 1000, index 1003 uses slot 3.
                    if (CachedBlock == null)
                    {
                        Lock();
                        oldItem = CachedBlock[index - FirstIndex];
                        CachedBlock[index - FirstIndex] = value;
                        Unlock();
                    }
                    else
                    {
                        oldItem = CachedBlock[index - FirstIndex];
                        CachedBlock[index - FirstIndex] = value;
                    }

                    // Paging and size bookkeeping change only when the new value's DataType.SizeOf
                    // differs from the old value's.
                    int sizeDiff = DataType.SizeOf<T>(value) - DataType.SizeOf<T>(oldItem);
                    if (sizeDiff != 0)
                    {
                        Storage.UpdatePagingInfoForVariableSize(this, sizeDiff);
                        // For strings the in-memory estimate is adjusted by the difference of the
                        // two string sizes; replacing "ab" (20) with "abcdefgh" (36) adds 16.
                        if (typeof(T) == typeof(string))
                        {
                            string oldStr = oldItem as string;
                            string newString = value as string;
                            int AlignmentBase = AlignmentBaseWin64;
                            byteSizeInMemory += GetStringSizeInMemory(newString, AlignmentBase) - GetStringSizeInMemory(oldStr, AlignmentBase);
                        }
                    }

                    // The storage link, when present, is marked dirty so the changed contents are
                    // treated as modified.
                    if (DataStorageLinkItem != null)
                    {
                        DataStorageLinkItem.PagingInfo.Dirty = true;
                    }

                    // Any cached hash no longer matches the payload after a write, so it is
                    // flagged invalid.
                    HashCodeValid = false;
                    return;
                });
            }
        }

		/// <seealso cref="System.Runtime.Serialization.ISerializable.GetObjectData(SerializationInfo, StreamingContext)"/>
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Locking the block keeps the written metadata consistent with each other; the key
			// names must match the cases read by the deserialization constructor.
			lock (this)
			{
				info.AddValue("Version", this.InstantiatedVersion);
				info.AddValue("ByteSize", ByteSize);
				info.AddValue("FirstIndex", FirstIndex);
				info.AddValue("LastIndex", LastIndex);
				info.AddValue("BlockLength", Count);
				info.AddValue("LowPriority", LowPriorityBlock);
				info.AddValue("NonPageable", NonPageableBlock);

				// The array is read between Lock and Unlock and stored as T[] under "Block".
				Lock();
				info.AddValue("Block", CachedBlock, typeof(T[]));
				Unlock();
			}
		}

		/// <summary>
		/// Deserialization constructor
		/// </summary>
		/// <param name="info">Serialization info</param>
		/// <param name="context">Serialization context</param>
		private VariableSizedDataBlock(SerializationInfo info, StreamingContext context)
		{
            // Both versions start at zero; the "Version" entry, if present, replaces
            // InstantiatedVersion.
            CompressedVersion = 0;
			InstantiatedVersion = 0;
			T[] array = null;

            // Entries are matched by name, so their order does not matter; unknown names are
            // skipped, and missing ones leave fields at their defaults.
            var enumerator = info.GetEnumerator();
			while (enumerator.MoveNext())
			{
				switch (enumerator.Name)
				{
					case "Version":
						InstantiatedVersion = (byte)enumerator.Value;
						break;
					case "ByteSize":
						ByteSize = (int)enumerator.Value;
						break;
					case "FirstIndex":
						FirstIndex = (int)enumerator.Value;
						break;
					case "LastIndex":
						LastIndex = (int)enumerator.Value;
						break;
					case "BlockLength":
                        Count = (int)enumerator.Value;
						break;
					case "LowPriority":
						LowPriorityBlock = (bool)enumerator.Value;
						break;
					case "NonPageable":
						NonPageableBlock = (bool)enumerator.Value;
						break;
					case "Block":
						array = (T[])enumerator.Value;
						break;
					default: 
						break;
				}
			}
			// Data written with a version below 2 gets ByteSize recomputed from the array through
			// DataType.SizeOfItems, replacing the stored "ByteSize" value.
			if (InstantiatedVersion < 2)
			{
				int size = DataType.SizeOfItems<T>(array);
				ByteSize = size;
			}
			if (CompressedVersion > 0 && typeof(T) != typeof(string))
			{
				CompressedVersion = (byte)2;
			}

			// The restored block is always read-only and is not waiting for a page-in.
			CachedBlock = array;
			this.Writeable = false;
			WaitingForPageIn = false;

			// Check that we're writing to the current block storage
			Storage = DataBlockStorage.Instance;
			// The size estimate is recomputed from the loaded array, then the block is added to
			// the current storage with its stored priority and paging flags.
			byteSizeInMemory = CalculateByteSizeInMemory(array, ByteSize);
			Storage.Add(this, LowPriorityBlock, NonPageableBlock);
			HasBeenRegistred = true;
			Initialized = true;
			IsDeserializedBlock = true;
		}

        // Calculates byte size of the content of a variable sized block, which is global for all blocks of a type.
		private static int CalculateByteSizeInMemory(T[] block, int byteSize)
		{
			if (typeof(T) == typeof(string))
			{
                string[] blockStr = block as string[];
                int AlignmentBase = AlignmentBaseWin64;
                int ArraySizePerElement = ArraySizePerElementWin64;
                int ArrayByteSizeInMemory = ArraySizePerElement * block.Length + ArrayOverheadInMemory;
				for (int i = 0; i < block.Length; i++)
				{
					ArrayByteSizeInMemory += GetStringSizeInMemory(blockStr[i], AlignmentBase);
				}
				return ArrayByteSizeInMemory;
			}
			else
			{
				return byteSize;
			}
		}

        /// <summary>
        /// Returns the fixed overhead for null; otherwise the length is rounded down to a multiple
        /// of alignmentBase and doubled for two-byte chars. Example: length 7 with base 4 gives
        /// (7/4)*4 = 4, times 2 = 8, plus 20 = 28.
        /// </summary>
        private static int GetStringSizeInMemory(string str, int alignmentBase)
		{
			if (str == null)
			{
				return StringOverheadInMemory;
			}
			else
			{
				// Strings are char arrays so each char is 2 bytes in .Net.
				int stringAlignedSizeInMemory = (((str.Length ) / alignmentBase) * alignmentBase) * 2;
				return StringOverheadInMemory + stringAlignedSizeInMemory;	
			}
		}

        /// <remarks>
        /// <para>Always creates a copy of the current block, some subclasses may overload with proper copy on write (COW) semantics.</para>
        /// </remarks>
        /// <param name="writable">True to request a writable copy...</param>
        /// <returns>Data block.</returns>
        /// <seealso cref="DataBlock.DataBlock()"/>
        internal override DataBlock<T> DeepCopy(bool writable)
        {
            // A read-only request for a shared block is handed to Storage.ShareDataBlock; every
            // other request makes a full copy with Writeable set to the requested value.
            if (writable == false && Shared)
            {
                return (DataBlock<T>) Storage.ShareDataBlock(this);
            }
            else
            {
                var newDataBlock = new VariableSizedDataBlock<T>(this);
                newDataBlock.Writeable = writable;
                return newDataBlock;
            }
        }

	    /// <summary>
	    /// This block type may always be put into a mutable state.
	    /// </summary>
	    internal override bool CanBeSetInMutableState()
        {
            return true;
        }

        /// <summary>
        /// This block type always reports that it is not compressed.
        /// </summary>
        internal override bool IsCompressedBlockType()
        {
            return false;
        }

        /// <summary>
        /// Copies the block through the copy constructor and always makes the copy writable.
        /// </summary>
        protected override DataBlock CreateWritableCopy()
        {
            var newDataBlock = new VariableSizedDataBlock<T>(this);
            newDataBlock.Writeable = true;
            return newDataBlock;
        }

        /// <summary>
        /// Unlike CreateWritableCopy, the copy keeps the source's Writeable flag.
        /// </summary>
        protected override DataBlock CreateUnsharedCopy()
        {
            return new VariableSizedDataBlock<T>(this);
        }

        /// <summary>
        /// The hash covers the whole block array, matching the element comparison in
        /// IsPayloadEqual.
        /// </summary>
        protected override void AddPayloadToHashValue(HashValueBuilder hashValueBuilder)
        {
            hashValueBuilder.AddArray(Block);
        }

        /// <summary>
        /// The cast throws if the other block is not a VariableSizedDataBlock&lt;T&gt;. A disposed
        /// other block returns false without being locked; otherwise both blocks stay locked while
        /// the first Count elements are compared with Comparer&lt;T&gt;.Default, stopping at the
        /// first difference, and both are unlocked before returning.
        /// </summary>
        protected override bool IsPayloadEqual(DataBlock dataBlock)
        {
            var otherBlock = (VariableSizedDataBlock<T>)dataBlock;
            lock (otherBlock)
            {
                if (otherBlock.Disposed)
                {
                    return false;
                }
                otherBlock.Lock();
            }

            var otherArr = (T[])otherBlock.Block;

            Lock();
            var arr = this.CachedBlock;
            bool equal = true;
            var comparer = Comparer<T>.Default;
            for (int i = 0; i < Count; i++)
            {
                if (comparer.Compare(otherArr[i], arr[i]) != 0)
                {
                    equal = false;
                    break;
                }
            }
            otherBlock.Unlock();
            Unlock();
            return equal;
        }
    }

}
