/*
 * Holds the abstract base for blocks of column values that each cover an inclusive range of
 * element indices, plus the static logic that swaps a block for a smaller encoding. Each block
 * keeps its state in plain fields and in one ushort of bit flags, and the flags and most guarded
 * setters go through lock(this). A writable block becomes read-only through AsReadOnly and is then
 * deduplicated through its DataBlockStorage by Share; AsWriteable and AsUnshared go back the other
 * way by copying. Compression starts at TryCompressDataBlock or TryCompressDataBlocks, tries
 * constant and stepwise forms first, then hands off by element type to a helper that may dispose
 * the input block. Dispose waits for any pending page-in and, for a shared block, only really
 * disposes when the share count reaches zero.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.Properties;

namespace Elteno.Dxp.Data.Collections
{
    /// <summary>
    /// <para>
    /// This is an abstract base for DataBlocks i.e. blocks of memory containing some data values.
    /// As far as is reasonable it is scoped as a C# abstract class for containing values. Though
    /// because it is inherited from DataBlockBase it has some extra traits not expected from
    /// normal C# classes.
    /// </para>
    /// </summary>
    [Serializable]
    [DoNotUseOutsideAssembly]
    internal abstract class DataBlock : DataBlockBase, IDisposable, IDataCacheValueType
    {
        protected const byte CurrentDataBlockVersion = 5;
        /// <summary>
        /// MightBeCompressed compares a block's CompressedVersion with this value, so the
        /// compression paths stamp it on the block they return to keep that block from being
        /// scanned again.
        /// </summary>
        protected const byte CurrentCompressionVersion = 2;
        //
        //On changes of CurrentDataBlockVersion
        //    - Make sure that the OverheadSizeInMemory is up to date.
        //COMPRESSION VERSIONS
        // 0 - No compression has been tried. 
        // 1 - Method Destroy has been invoked and the block can no longer be managed. This is obsolete now in favor of disposed.
        // 2 - Compression has been performed and the block is reported as most effective compression.

        // DataBlockByteStatus bit masks.
        private const ushort HasBeenRegistredSetMask = 1;
        /// <summary>
        /// Each clear mask is the bitwise complement of its set mask and is ANDed into status by
        /// ClearStatus. The ~ operator promotes a ushort to a negative int, so unchecked is needed
        /// for the cast back; for example ~1 becomes 0xFFFE.
        /// </summary>
        private const ushort HasBeenRegistredClearMask = unchecked((ushort)~(HasBeenRegistredSetMask));
        private const ushort WriteableSetMask = 2;
        private const ushort WriteableClearMask = unchecked((ushort)~(WriteableSetMask));
        private const ushort WaitingForPageInSetMask = 4;
        private const ushort WaitingForPageInClearMask = unchecked((ushort)~(WaitingForPageInSetMask));
        private const ushort LowPriorityBlockSetMask = 8;
        private const ushort LowPriorityBlockClearMask = unchecked((ushort)~(LowPriorityBlockSetMask));
        private const ushort NonPageableBlockSetMask = 16;
        private const ushort NonPageableBlockClearMask = unchecked((ushort)~(NonPageableBlockSetMask));
        private const ushort HashCodeValidSetMask = 32;
        private const ushort HashCodeValidClearMask = unchecked((ushort)~(HashCodeValidSetMask));
        private const ushort SharedSetMask = 64;
        private const ushort SharedClearMask = unchecked((ushort)~(SharedSetMask));
        private const ushort NonSharableBlockSetMask = 128;
        private const ushort NonSharableBlockClearMask = unchecked((ushort)~(NonSharableBlockSetMask));
        private const ushort DisposedSetMask = 256;
        private const ushort DisposedClearMask = unchecked((ushort)~(DisposedSetMask));
        private const ushort InitializedSetMask = 512;
        private const ushort InitializedClearMask = unchecked((ushort)~(InitializedSetMask));
        private const ushort DeserializedSetMask = 1024;
        private const ushort DeserializedClearMask = unchecked((ushort)~(DeserializedSetMask));

        /// <summary>
        /// Not serialized, so a deserialized block starts with no storage link and no storage until
        /// they are assigned again.
        /// </summary>
        [NonSerialized]
        private DataStorageLink storageLinkItem;
        [NonSerialized]
        private DataBlockStorage storage;
        private int count; //number of elements contained in the block
        private int byteSize;
        /// <summary>
        /// FindBlock treats both bounds as inclusive, so a block holding indices 10 to 19 has
        /// firstIndex 10 and lastIndex 19.
        /// </summary>
        private int firstIndex; // index of the first element in the block.
        private int lastIndex; // index of the last element in the block.
        /// <summary>
        /// Exposed to derived classes through LockCount; Locked is true for any nonzero value, and
        /// being a byte it holds at most 255.
        /// </summary>
        private byte lockCount;
        private byte instantiatedVersion;
        private byte compressedVersion; // versioning for biting compression. 0-none. 1-Invalid 2-Compressed.
        /// <summary>
        /// Changed only under lock(this) by IncreaseShare and DecreaseShare; Dispose reads it to
        /// decide whether a shared block is released for real.
        /// </summary>
        private int sharingCount; // how many times is this block shared? 0 no sharing. > 0 sharing counter.
        /// <summary>
        /// Cached result of CalculateHashCode, meaningful only while the HashCodeValid bit is set;
        /// the Storage setter passes this raw field, not GetHashCode, to RemoveBlock.
        /// </summary>
        private int hashCode;
        /// <summary>
        /// Holds the eleven flag bits defined by the masks above, 1 through 1024, leaving bits 11
        /// to 15 free; it is read and changed only through GetStatus, SetStatus and ClearStatus,
        /// each under lock(this).
        /// </summary>
        private ushort status; // Status such as Shared or Writable.

        /// <summary>
        /// The compression helpers compare this to skip blocks already in their target encoding,
        /// and TryCompressDataBlocks compares it across a list to report mixed types.
        /// </summary>
        internal abstract DataBlockType BlockType { get; }

        /// <summary>
        /// If this is true for any block after compression, TryCompressDataBlocks reports that not
        /// every block is free of array storage.
        /// </summary>
        internal abstract bool ContainsBlockArray { get; }
        /// <summary>
        /// When true, the compression paths do not dispose the old block even after replacing it.
        /// </summary>
        internal abstract bool DisposableContent { get; }

        internal DataBlockStorage Storage
        {
            get
            {
                return storage;
            }
            set
            {
                // A null value is ignored, so the storage reference can never be cleared through
                // this setter.
                if (value == null)
                {
                    return;
                }
                
                // Only a move between two different storage instances needs the remove and re-add;
                // a first assignment or a reassignment of the same instance just stores the
                // reference.
                if (this.storage != null && !ReferenceEquals(storage, value))
                {
                    lock(this)
                    {
                        // Only an initialized read-only block may not move; a block still writable
                        // or not yet initialized can switch storage.
                        if (!Writeable && Initialized)
                        {
                            throw new InvalidOperationException("Attempt to change instance of DataBlockStorage for a read-only DataBlock");
                        }

                        // Removal uses the hashCode field as it stands, without recomputing it,
                        // and re-adding passes the low-priority and non-pageable flags on to the
                        // new storage.
                        this.storage.RemoveBlock(this, hashCode);
                        this.storage = value;
                        this.storage.Add(this, LowPriorityBlock, NonPageableBlock);
                    }
                }
                else
                {
                    this.storage = value;
                }
            }
        }

        internal DataStorageLink DataStorageLinkItem { get { return storageLinkItem; } set { storageLinkItem = value; } }
        /// <summary>
        /// The setter carries [Protected] and, unlike ByteSize and the index setters, takes no lock
        /// and checks no state.
        /// </summary>
        internal int Count { get { return count; } [Protected] set { count = value; } }

        internal int ByteSize
        {
            get { return byteSize; }
            set
            {
                lock (this)
                {
                    // A change is refused only for an initialized read-only block; before
                    // initialization any block may set its size.
                    if (!Writeable && Initialized)
                    {
                        throw new InvalidOperationException("Attempt to change the byte size for a read-only DataBlock");
                    }
                    // ByteSizeInMemory returns this value unless a subclass overrides it, so it
                    // feeds the cache size and the size comparisons done during compression.
                    byteSize = value;
                }
            }
        }

        /// <summary>
        /// Locked blocks can not be paged out, but can be paged in. Locking a block does not
        /// mean that it will be paged in, only that it cannot be paged out. You cannot read
        /// or write from a Block until it has been paged in.
        /// </summary>
        internal bool Locked
        {
            get
            {
                return lockCount > 0;
            }
        }

        /// <summary>
        /// Gets / [Protected] sets the first index for the block, cannot be set to
        /// another value, possible Protected access is here to pagin blocks.
        /// </summary>
        internal int FirstIndex
        {
            get { return firstIndex; }
            set
            {
                lock (this)
                {
                    // The indices feed CalculateHashCode and IsEqual, so an initialized shared
                    // block keeps them fixed; an unshared or uninitialized block may still change
                    // them.
                    if (Shared && Initialized)
                    {
                        throw new InvalidOperationException("Attempt to change first index for a shared DataBlock");
                    }
                    firstIndex = value;
                    // Clearing the flag makes the next GetHashCode recompute the hash with the new
                    // index.
                    HashCodeValid = false;
                }
            }
        }

        /// <summary>
        /// Gets / [Protected] sets the last index for the block, cannot be set to
        /// another value, possible Protected access is here to pagin blocks.
        /// </summary>
        internal int LastIndex
        {
            get { return lastIndex; }
            set
            {
                lock (this)
                {
                    // Same rule as FirstIndex: refused for an initialized shared block, and any
                    // change drops the cached hash.
                    if (Shared && Initialized)
                    {
                        throw new InvalidOperationException("Attempt to change last index for a Shared DataBlock");
                    }
                    lastIndex = value;
                    HashCodeValid = false;
                }
            }
        }


        /// <summary>
        /// Gets / [Protected] sets the Version of the block ondisk. Used for versionning index blocks.
        /// </summary>
        internal byte InstantiatedVersion
        {
            get { return instantiatedVersion; }
            [Protected]
            set { instantiatedVersion = value; }
        }

        /// <summary>
        /// Gets / sets the Version of the block ondisk. Used for versioning values blocks.
        /// </summary>
        internal byte CompressedVersion
        {
            // Compared by MightBeCompressed against CurrentCompressionVersion; neither accessor
            // takes a lock.
            get { return compressedVersion; }
            set { compressedVersion = value; }
        }

        /// <summary>
        /// Gets the share count for the block.
        /// </summary>
        internal int SharingCount
        {
            get
            {
                // Read under the same lock that IncreaseShare and DecreaseShare take, so a value
                // is never observed halfway through an update.
                lock (this)
                {
                    return sharingCount;
                }
            }
        }

        protected byte LockCount
        {
            get { return lockCount; }
            set { lockCount = value; }
        }

        /// <summary>
        /// Backed by one bit of status rather than a field of its own; the index setters clear it,
        /// while GetHashCode and AsWriteable set it.
        /// </summary>
        protected bool HashCodeValid
        {
            get
            {
                return GetStatus(HashCodeValidSetMask);
            }
            set
            {
                if (value)
                {
                    SetStatus(HashCodeValidSetMask);
                }
                else
                {
                    ClearStatus(HashCodeValidClearMask);
                }
            }
        }

        [Protected]
        internal bool HasBeenRegistred
        {
            get
            {
                return GetStatus(HasBeenRegistredSetMask);
            }
            set
            {
                if (value)
                {
                    SetStatus(HasBeenRegistredSetMask);
                }
                else
                {
                    ClearStatus(HasBeenRegistredClearMask);
                }
            }
        }

        /// <summary>
        /// Read by the guards in Storage, ByteSize, IncreaseShare and DecreaseShare and negated by
        /// Immutable; AsReadOnly clears it on this block, while AsWriteable hands back a copy
        /// instead of setting it here.
        /// </summary>
        internal bool Writeable
        {
            get
            {
                return GetStatus(WriteableSetMask);
            }
            set
            {
                if (value)
                {
                    SetStatus(WriteableSetMask);
                }
                else
                {
                    ClearStatus(WriteableClearMask);
                }
            }
        }

        /// <summary>
        /// While set, ExecuteAfterWait, and so Dispose, sits in Monitor.Wait on the block until it
        /// is cleared.
        /// </summary>
        internal bool WaitingForPageIn
        {
            get
            {
                return GetStatus(WaitingForPageInSetMask);
            }
            set
            {
                if (value)
                {
                    SetStatus(WaitingForPageInSetMask);
                }
                else
                {
                    ClearStatus(WaitingForPageInClearMask);
                }
            }
        }

        /// <summary>
        /// Part of the hash and of IsEqual, handed to the storage when the block moves, and copied
        /// into the int, long and date encoded blocks.
        /// </summary>
        internal bool LowPriorityBlock
        {
            get
            {
                return GetStatus(LowPriorityBlockSetMask);
            }
            [Protected]
            set
            {
                if (value)
                {
                    SetStatus(LowPriorityBlockSetMask);
                }
                else
                {
                    ClearStatus(LowPriorityBlockClearMask);
                }
            }
        }

        /// <summary>
        /// Like LowPriorityBlock, it takes part in hashing, equality and storage moves and is
        /// carried into the int, long and date encoded blocks.
        /// </summary>
        internal bool NonPageableBlock
        {
            get
            {
                return GetStatus(NonPageableBlockSetMask);
            }
            [Protected]
            set
            {
                if (value)
                {
                    SetStatus(NonPageableBlockSetMask);
                }
                else
                {
                    ClearStatus(NonPageableBlockClearMask);
                }
            }
        }

        /// <summary>
        /// When set, Share returns the block unchanged, FirstIndex and LastIndex are frozen once
        /// initialized, and Dispose drops one share before deciding whether to dispose.
        /// </summary>
        internal bool Shared
        {
            get
            {
                return GetStatus(SharedSetMask);
            }
            set
            {
                if (value)
                {
                    SetStatus(SharedSetMask);
                }
                else
                {
                    ClearStatus(SharedClearMask);
                }
            }
        }

        /// <summary>
        /// Makes Share and AsReadOnly return the block itself; most compression helpers set it to
        /// the inverse of their shareBlock argument.
        /// </summary>
        internal bool NonSharableBlock
        {
            get
            {
                return GetStatus(NonSharableBlockSetMask);
            }
            set
            {
                if (value)
                {
                    SetStatus(NonSharableBlockSetMask);
                }
                else
                {
                    ClearStatus(NonSharableBlockClearMask);
                }
            }
        }

        /// <summary>
        /// Once set, ExecuteAfterWait returns at once, GetHashCode stops recomputing and IsEqual
        /// returns false.
        /// </summary>
        internal bool Disposed
        {
            get
            {
                return GetStatus(DisposedSetMask);
            }
            [Protected]
            set
            {
                if (value)
                {
                    SetStatus(DisposedSetMask);
                }
                else
                {
                    ClearStatus(DisposedClearMask);
                }
            }
        }

        /// <summary>
        /// The read-only and shared guards in the setters and share methods apply only while this
        /// is set, so a block can be configured freely before it is marked initialized.
        /// </summary>
        [Protected]
        internal bool Initialized
        {
            get
            {
                return GetStatus(InitializedSetMask);
            }
            set
            {
                if (value)
                {
                    SetStatus(InitializedSetMask);
                }
                else
                {
                    ClearStatus(InitializedClearMask);
                }
            }
        }

        internal bool IsDeserializedBlock
        {
            get
            {
                return GetStatus(DeserializedSetMask);
            }
            set
            {
                if (value)
                {
                    SetStatus(DeserializedSetMask);
                }
                else
                {
                    ClearStatus(DeserializedClearMask);
                }
            }
        }
        /// <summary>
        /// TryCompressDateDataBlock casts this to DateTime[] and reads it only between Lock and
        /// Unlock.
        /// </summary>
        internal abstract Array Block
        {
            get;
            [Protected]
            set;
        }

        internal abstract bool BlockIsInMemory { get; }

        internal abstract Type PayloadType { get; }

        internal abstract void BlockWasPagedOut();
        internal abstract void BlockWasPagedIn(Array block);

        /// <summary>
        /// Per the Locked summary, a locked block cannot be paged out, which is why
        /// TryCompressDateDataBlock brackets its direct read of Block with these calls.
        /// </summary>
        internal abstract void Lock();
        internal abstract void Unlock();

        /// <summary>
        /// Check if this datablock is in a state of modification, and can thus be modified
        /// e.g when the parent container is not immutable.
        /// </summary>
        /// <returns>true if in a modifiable state.</returns>
        internal abstract bool CanBeSetInMutableState();

        /// <summary>
        /// Create a writable copy of this data block.
        /// </summary>
        protected abstract DataBlock CreateWritableCopy();

        /// <summary>
        /// Create a unshared copy of this data block.
        /// </summary>
        protected abstract DataBlock CreateUnsharedCopy();

        /// <summary>
        /// Check if the block payload of this is equal to the block payload of the supplied dataBlock.
        /// </summary>
        /// <param name="dataBlock">Another data block to check against.</param>
        /// <returns>True if payload is equal.</returns>
        protected abstract bool IsPayloadEqual(DataBlock dataBlock);

        /// <summary>
        /// Add the payload to the supplied HashValueBuilder.
        /// </summary>
        /// <param name="hashValueBuilder">Hash value builder to use.</param>
        protected abstract void AddPayloadToHashValue(HashValueBuilder hashValueBuilder);

        /// <summary>
        /// Called with true from Dispose and with false from the finalizer.
        /// </summary>
        protected abstract void Dispose(bool disposing);

        /// <summary>
        /// Runs only when Dispose(true) was never reached, since Dispose suppresses finalization
        /// right after it; it records a counter hit and disposes with false.
        /// </summary>
        ~DataBlock()
        {
            CorePerformanceCounters.DocumentModelFramework.FinalizerCalledDatablock();
            Dispose(false);
        }

        /// <summary>
        /// The cache sees the fixed overhead plus the payload size, the same sum that
        /// SizeWithChildren reports.
        /// </summary>
        int IDataCacheValueType.ByteSize { get { return OverheadSizeInMemory + ByteSizeInMemory; } }

        /// <summary>
        /// Gets whether this data block is immutable.
        /// </summary>
        public virtual bool Immutable
        {
            // A block is immutable exactly when the Writeable bit is clear; as status starts at
            // zero, a block counts as immutable until something sets Writeable.
            get
            {
                lock (this)
                {
                    return !Writeable;
                }
            }
        }

        public int SizeWithChildren
        {
            get
            {
                return OverheadSizeInMemory + ByteSizeInMemory;
            }
        }

        /// <summary>
        /// The part overhead part in memory.
        /// This is the part of the size that we don't want to keep track of by adding it to each method.
        /// </summary>
        internal static int OverheadSizeInMemory
        {
            // A fixed amount added to every size report, independent of the block and its payload.
            get
            {
                // Taking the Protected proprties into account.
                //Something including changing upwards is always OK to do.
                return 48;
            }
        }

        internal virtual int ByteSizeInMemory
        {
            // Defaults to the ByteSize field; the string and boolean helpers compare this between
            // old and candidate blocks and keep the candidate only when it is strictly smaller.
            get
            {
                return byteSize;
            }
        }

        /// <summary>
        /// Computed lazily and cached: the first call after an index change recomputes, later calls
        /// return the stored value. A disposed block is never rehashed and returns whatever
        /// hashCode holds.
        /// </summary>
        public override int GetHashCode()
        {
            lock (this)
            {
                if (!HashCodeValid && !Disposed)
                {
                    hashCode = CalculateHashCode();
                    HashCodeValid = true;
                }
                return hashCode;
            }
        }

        /// <summary>
        /// All the work runs inside ExecuteAfterWait, so a disposed block does nothing and a block
        /// waiting for page-in is disposed only after that ends. For a shared block each call
        /// removes one share; with sharingCount 2 the first call leaves 1 and returns, and only the
        /// call that reaches 0 disposes the payload.
        /// </summary>
        public void Dispose()
        {
            ExecuteAfterWait(this, () =>
            {
                if (Shared)
                {
                    DecreaseShare();
                    if (sharingCount > 0)
                    {
                        return;
                    }
                }
                this.Dispose(true);
                // Finalization is suppressed only after a real dispose, so a block still holding
                // shares keeps its finalizer.
                GC.SuppressFinalize(this);
            });
        }

        /// <summary>
        /// Callback type for ExecuteAfterWait; it runs while the lock on the sync object is held.
        /// </summary>
        protected delegate void DoThreadCriticalWork();

        /// <summary>
        /// Find the block that contain the supplied index.
        /// </summary>
        /// <param name="dataBlocks">The datablock collection (list or array) to search the block from</param>
        /// <param name="index">Index to find the block for.</param>
        /// <returns>Block for the supplied index, otherwise -1.</returns>
        internal static int FindBlock(DataBlock[] dataBlocks, int index)
        {
            // Binary search that expects dataBlocks ordered by FirstIndex with non-overlapping
            // ranges, and returns the array position of the block. For blocks 0-9, 10-19 and 20-29
            // and index 15, the first probe is position 1, where 10 <= 15 <= 19, so it returns 1;
            // index 35 ends with first above last and returns -1, as does an empty array.
            int firstBlockIndex = 0;
            int lastBlockIndex = dataBlocks.Length - 1;
            while (firstBlockIndex <= lastBlockIndex)
            {
                int checkBlockIndex = (int)(firstBlockIndex + lastBlockIndex) / 2;
                if (dataBlocks[checkBlockIndex].FirstIndex > index)
                {
                    lastBlockIndex = checkBlockIndex - 1;
                }
                else if (dataBlocks[checkBlockIndex].LastIndex < index)
                {
                    firstBlockIndex = checkBlockIndex + 1;
                }
                else
                {
                    return checkBlockIndex;
                }
            }
            return -1;
        }

        /// <summary>
        /// Monitor locks are re-entrant, so these helpers work when called from setters that
        /// already hold lock(this).
        /// </summary>
        private void SetStatus(ushort mask)
        {
            lock (this)
            {
                status |= mask;
            }
        }

        private void ClearStatus(ushort mask)
        {
            lock (this)
            {
                // The mask is the complement form, for example WriteableClearMask is 0xFFFD, so
                // the AND clears only that bit and keeps the others.
                status &= mask;
            }
        }

        private bool GetStatus(ushort mask)
        {
            lock (this)
            {
                return (status & mask) != 0;
            }
        }

        /// <summary>
        /// Mixes the count, both indices, the two paging flags and the payload, which are the
        /// fields IsEqual compares apart from the runtime type.
        /// </summary>
        private int CalculateHashCode()
        {
            HashValueBuilder hashValueBuilder = HashValueBuilder.CreateHashValueBuilder();
            hashValueBuilder.Add(count);
            hashValueBuilder.Add(firstIndex);
            hashValueBuilder.Add(lastIndex);
            hashValueBuilder.Add(LowPriorityBlock);
            hashValueBuilder.Add(NonPageableBlock);
            AddPayloadToHashValue(hashValueBuilder);

            return hashValueBuilder.Build().GetHashCode();
        }

        //Constructor
        protected DataBlock()
        {
        }

        /// <summary>
        /// Every member has an explicit value, so inserting or reordering members does not change
        /// the byte value of existing ones.
        /// </summary>
        internal enum DataBlockType : byte
        {
            FixedSizedDataBlock = 0,
            VariableSizedDataBlock = 1,
            DataBlockIntAsUShort = 2,
            DataBlockIntAsByte = 3,
            DataBlockConstantValue = 4,
            DataBlockLinearRampInt = 5,
            DataBlockStepwiseConstant = 6,
            DataBlockDateAsUShort = 7,
            DataBlockStringAsUtf8 = 8,
            DataBlockLongAsByte = 9,
            DataBlockLongAsUShort = 10,
            DataBlockLongAsUInt = 11,
            DataBlockBooleanAsBitArray = 12,
            DataBlockTimeSpanAsByte = 13,
            DataBlockTimeSpanAsUShort = 14,
            DataBlockTimeSpanAsUInt = 15,
        }

        #region Static helpers

        /// <summary>
        /// Provides static accessors to settings that define if storage compression is enabled.
        /// </summary>
        private static class StaticContentWrapper
        {
            /// <summary>
            /// Static accessor for datablock compression.
            /// </summary>
            public static bool CompressionEnabled
            {
                get
                {
                    return compressionEnabled;
                }
            }

            /// <summary>
            /// Read once, when the nested class is initialized, so later changes to the setting are
            /// not seen in this process.
            /// </summary>
            private static readonly bool compressionEnabled = Settings.Default.DataBlockCompression_Enabled;
        }

        /// <summary>
        /// Used for calculating the datablock type.
        /// </summary>
        private static readonly long[] timeSpanDenominators = new long[] { TimeSpan.TicksPerDay, TimeSpan.TicksPerHour, TimeSpan.TicksPerMinute, TimeSpan.TicksPerSecond,
                                                                           TimeSpan.TicksPerHour, 1};

        #endregion

        #region Static block compression

        /// <summary>
        /// Try to compress the supplied datablock, the supplied block might be disposed as part of the compression.
        /// </summary>
        /// <typeparam name="T">Type of the elements in the provided datablock.</typeparam>
        /// <param name="oldDataBlock">The data block to compress, will be left unchanged if not compressed</param>
        /// <param name="shareBlock">Indicate if the new datablock should be shared.</param>
        /// <returns>The compressed data block, or the oldDataBlock if no compressing was possible.</returns>
        internal static DataBlock TryCompressDataBlock<T>(DataBlock<T> oldDataBlock, bool shareBlock)
        {
            // With compression off, every block, strings included, is returned untouched and
            // without a CompressedVersion stamp.
            if (!StaticContentWrapper.CompressionEnabled)
            {
                return oldDataBlock;
            }

            // Special case for strings.
            if (typeof(T) == typeof(string))
            {
                // Strings reach TryCompressStringBlock ahead of the null, count and version
                // checks, with true as its shareBlock argument; this path does not dispose the old
                // block.
                return TryCompressStringBlock((object)oldDataBlock as VariableSizedDataBlock<string>, true);
            }

            // Blocks of zero or one element are left as they are; the int and long helpers depend
            // on this, since they read two elements before entering their loops.
            if (oldDataBlock == null || oldDataBlock.Count < 2)
            {
                return oldDataBlock;
            }

            //Check if the block is created for a significant higher compression version
            if (!oldDataBlock.MightBeCompressed())
            {
                // Blocks already stamped with CurrentCompressionVersion are returned without
                // another scan.
                return oldDataBlock;
            }

            // no compression is available for BinaryLargeObject
            if (typeof(T) == typeof(BinaryLargeObject))
            {
                // Stamped without any scan, so later calls stop at the version check.
                oldDataBlock.CompressedVersion = CurrentCompressionVersion;
                return oldDataBlock;
            }

            using (Timing.BeginBlock("DataBlock.TryCompressDataBlock"))
            {
                //Use the default comparer here to avoid the use of reference equals for string comparison.
                var comparer = Comparer<T>.Default;
                var stepValues = new List<T>();
                var stepIndicies = new List<int>();
                // The first value and its index seed the run lists; the loop below also sees this
                // value first, compares equal and adds nothing for it.
                stepValues.Add(oldDataBlock[oldDataBlock.FirstIndex]);
                stepIndicies.Add(oldDataBlock.FirstIndex);
                int currentIndex = oldDataBlock.FirstIndex;
                foreach (var value in oldDataBlock)
                {
                    // A new run starts whenever a value differs from the last run's value under
                    // Comparer<T>.Default, recording the value and its absolute index. For
                    // 1,1,2,2,3,3 starting at index 0 this gives values 1,2,3 at indices 0,2,4.
                    if (comparer.Compare(value, stepValues[stepValues.Count - 1]) != 0)
                    {
                        stepValues.Add(value);
                        stepIndicies.Add(currentIndex);
                    }
                    // After 201 runs neither the constant nor the stepwise form can apply, so the
                    // scan stops and only the type-specific helpers remain.
                    if (stepValues.Count > 200)
                    {
                        break;
                    }
                    currentIndex += 1;
                }
                // A single run means every value is equal, so a constant block with the same count
                // and first index replaces the old one.
                if (stepValues.Count == 1)
                {
                    DataBlock<T> newDataBlock = new DataBlockConstantValue<T>(stepValues[0], oldDataBlock.Count, oldDataBlock.FirstIndex);
                    // Sharing may return another block from storage rather than the new one;
                    // without sharing, the new block is marked never to be shared.
                    if (shareBlock)
                    {
                        newDataBlock = (DataBlock<T>)newDataBlock.Share();
                    }
                    else
                    {
                        newDataBlock.NonSharableBlock = true;
                    }
                    newDataBlock.CompressedVersion = CurrentCompressionVersion;
                    // The old block is disposed only when it was actually replaced and does not
                    // own disposable content.
                    if (!ReferenceEquals(newDataBlock, oldDataBlock) && !oldDataBlock.DisposableContent)
                    {
                        oldDataBlock.Dispose();
                    }
                    return newDataBlock;
                }

                // Make sure there are at most 200 steps.
                // Try the stepwise constant representation (is useful for cases where there are a few changes from the constant value).
                if (stepValues.Count <= 200 && stepValues.Count <= (oldDataBlock.Count / 2))
                {
                    // The stepwise form is picked when runs number at most half the elements; for
                    // 1,1,2,2,3,3 the 3 runs meet the 6 / 2 = 3 limit, while 1,2,3,3 with 3 runs
                    // exceeds 4 / 2 = 2 and falls through to the type checks.
                    DataBlock<T> newDataBlock = new DataBlockStepwiseConstant<T>(stepIndicies.ToArray(), stepValues.ToArray(), oldDataBlock.Count);
                    if (shareBlock)
                    {
                        newDataBlock = (DataBlock<T>)newDataBlock.Share();
                    }
                    else
                    {
                        newDataBlock.NonSharableBlock = true;
                    }
                    newDataBlock.CompressedVersion = CurrentCompressionVersion;
                    if (!ReferenceEquals(newDataBlock, oldDataBlock) && !oldDataBlock.DisposableContent)
                    {
                        oldDataBlock.Dispose();
                    }
                    return newDataBlock;
                }

                // From here each element type has its own encoder; the casts go through object
                // because T is open at compile time.
                if ((object)oldDataBlock is DataBlock<Int32>)
                {
                    return TryCompressIntBlock((object)oldDataBlock as DataBlock<int>, shareBlock);
                }

                if ((object)oldDataBlock is DataBlock<DateTime>)
                {
                    return TryCompressDateDataBlock((object)oldDataBlock as DataBlock<DateTime>, shareBlock);
                }

                if ((object)oldDataBlock is DataBlock<long>)
                {
                    return TryCompressLongBlock((object)oldDataBlock as DataBlock<long>, shareBlock);
                }
                
                if ((object)oldDataBlock is DataBlock<bool>)
                {
                    // The boolean helper takes no shareBlock argument and leaves NonSharableBlock
                    // unchanged.
                    return TryCompressBooleanBlock((object)oldDataBlock as FixedSizedDataBlock<bool>);
                }

                if ((object)oldDataBlock is DataBlock<TimeSpan>)
                {
                    return TryCompressTimeSpanBlock((object)oldDataBlock as DataBlock<TimeSpan>, shareBlock);
                }
                // Element types with no encoder are stamped so they are not scanned again.
                oldDataBlock.CompressedVersion = CurrentCompressionVersion;
            }
            return oldDataBlock;
        }

        /// <summary>
        /// Try to compress the supplied datablocks, the supplied blocks might be disposed as part of the compression.
        /// </summary>
        /// <typeparam name="T">Type of the elements in the provided datablocks.</typeparam>
        /// <param name="dataBlocks">The data blocks to compress or null to indicate an empty set of blocks</param>
        /// <param name="shareBlock">Indicate if the new datablocks should be shared.</param>
        /// <param name="allBlocksHaveTheSameType">If true all compressed blocks have the same type.</param>
        /// <param name="noBlockHaveArrayStorage">If true none of the compressed blocks have array storage.</param>
        internal static void TryCompressDataBlocks<T>(IList<DataBlock<T>> dataBlocks, bool shareBlock, out bool allBlocksHaveTheSameType, out bool noBlockHaveArrayStorage)
        {
            // The results are gathered in locals because out parameters cannot be used inside the
            // anonymous method below; both start true and stay true when compression is off or the
            // list is null or empty.
            bool localAllBlocksHaveTheSameType = true;
            bool localNoBlockHaveArrayStorage = true;
            if (!StaticContentWrapper.CompressionEnabled || dataBlocks == null || dataBlocks.Count == 0)
            {
                noBlockHaveArrayStorage = localNoBlockHaveArrayStorage;
                allBlocksHaveTheSameType = localAllBlocksHaveTheSameType;
                return;
            }
            // This first read is replaced at i == 0 inside the loop, after block 0 has been
            // compressed, so all comparisons use the post-compression types.
            DataBlockType blockType = dataBlocks[0].BlockType;
            // Runs the loop as a progress subtask sized to the block count and reports progress
            // once per block.
            ProgressService.CurrentProgress.ExecuteSubtask(Resources.ProgressTitle_CompressingData, dataBlocks.Count, new SimpleDeterminateProgressFormatter(Resources.Progress_CompressingData),
                                                          delegate()
                                                              {
                                                                  for (int i = 0; i < dataBlocks.Count; i++)
                                                                  {
                                                                      DataBlock<T> newDataBlock = (DataBlock<T>)DataBlock.TryCompressDataBlock(dataBlocks[i], shareBlock);
                                                                      // When a block is replaced in the list, the old one
                                                                      // is disposed by TryCompressDataBlock, except on the
                                                                      // string path, where it is disposed here unless it
                                                                      // owns disposable content.
                                                                      if (!ReferenceEquals(newDataBlock, dataBlocks[i]))
                                                                      {
                                                                          if (typeof(T) == typeof(string) && !dataBlocks[i].DisposableContent)
                                                                          {
                                                                              dataBlocks[i].Dispose();
                                                                          }
                                                                          // The list is updated in place, so the caller's list
                                                                          // ends up holding the compressed blocks.
                                                                          dataBlocks[i] = newDataBlock;
                                                                      }
                                                                      // Checked on the block now in the list, after any
                                                                      // replacement.
                                                                      if (dataBlocks[i].ContainsBlockArray)
                                                                      {
                                                                          localNoBlockHaveArrayStorage = false;
                                                                      }
                                                                      if (i == 0)
                                                                      {
                                                                          blockType = dataBlocks[0].BlockType;
                                                                      }
                                                                      else if (blockType != dataBlocks[i].BlockType)
                                                                      {
                                                                          localAllBlocksHaveTheSameType = false;
                                                                      }
                                                                      ProgressService.CurrentProgress.TryReportProgress();
                                                                  }
                                                              });
            noBlockHaveArrayStorage = localNoBlockHaveArrayStorage;
            allBlocksHaveTheSameType = localAllBlocksHaveTheSameType;
        }

        #endregion
        #region Public & Protected helpers

        internal bool MightBeCompressed()
        {
            // True whenever the stamp differs from CurrentCompressionVersion, for example 0 on a
            // block never tried.
            return CompressedVersion != CurrentCompressionVersion;
        }

        /// <summary>
        /// Increases the share count for the block.
        /// </summary>
        internal void IncreaseShare()
        {
            lock (this)
            {
                // Refused only for a block that is both writable and initialized; an uninitialized
                // writable block can take a share.
                if (Writeable && Initialized)
                {
                    throw new InvalidOperationException("Attempt to share a writable DataBlock");
                }
                sharingCount++;
            }
        }

        /// <summary>
        /// Decreases the share count for the block
        /// </summary>
        internal void DecreaseShare()
        {
            lock (this)
            {
                if (Writeable && Initialized)
                {
                    throw new InvalidOperationException("Attempt to un-share a writable DataBlock");
                }
                // The assert is evaluated only in debug builds; in release builds the count is
                // decremented with no lower bound.
                sharingCount--;
                Debug.Assert(sharingCount >= 0, "Unbalanced DataBlock share/decrease shaare count");
            }
        }

        protected void DecreaseShareToZero()
        {
            lock (this)
            {
                // Calls DecreaseShare once per share under the re-entrant lock; for an initialized
                // writable block with a positive count the first call throws.
                while (sharingCount > 0)
                {
                    DecreaseShare();
                }
            }
        }

        /// <summary>
        /// Share the block in the DataBlockStorage instance. RecordsetColumnStorage is one implementation of the DataBlockStorage.
        /// </summary>
        internal DataBlock Share()
        {
            lock (this)
            {
                // Writable, already shared or non-sharable blocks come back unchanged, so a second
                // call on a shared block returns it as is.
                if (this.Writeable || this.Shared || this.NonSharableBlock)
                {
                    return this;
                }

                // The storage may return this block or a different one; in the latter case this
                // block is disposed unless already disposed, so callers must keep the returned
                // block.
                DataBlock result = this.storage.ShareDataBlock(this);
                if (!ReferenceEquals(result, this) && !this.Disposed)
                {
                    this.Dispose();
                }

                return result;
            }
        }

        /// <summary>
        /// Makes this datablock read only by setting the Writeable flag to false.
        /// Also tries to share the current readonly datablock.
        /// </summary>
        internal DataBlock AsReadOnly()
        {
            lock (this)
            {
                // Writeable is cleared before Share, since Share returns any writable block
                // unchanged.
                this.Writeable = false;
                if (this.NonSharableBlock || this.Shared)
                {
                    return this;
                }
                DataBlock newBlock = Share();
                // Callers must keep the returned block; this one may already have been disposed by
                // Share or is disposed here unless it owns disposable content.
                if (!ReferenceEquals(newBlock, this) && !this.DisposableContent)
                {
                    this.Dispose();
                }
                
                return newBlock;
            }
        }

        /// <summary>
        /// Get a writeable datablock version of this datablock.
        /// Does a clone of the data and copy over the metadata if the current datablock is read only.
        /// Keep the current datablock if already writeable.
        /// </summary>
        /// <param name="disposeOldBlock">If set to true the old datablock is disposed.</param>
        /// <returns>The writable datablock.</returns>
        internal DataBlock AsWriteable(bool disposeOldBlock)
        {
            lock (this)
            {
                // A writable block is returned itself and disposeOldBlock has no effect.
                if (this.Writeable)
                {
                    return this;
                }
                DataBlock writeAbleDataBlock = this.CreateWritableCopy();
                
                if (disposeOldBlock)
                {
                    Dispose();
                }

                // Set and keep the hash value if possible.
                writeAbleDataBlock.hashCode = this.hashCode;
                // The copy takes over this block's stored hash and is marked valid so it is not
                // recomputed; its own index setters clear the flag if its indices change later.
                writeAbleDataBlock.HashCodeValid = true;

                return writeAbleDataBlock;
            }
        }

        /// <summary>
        /// Get a unshared datablock version of this datablock.
        /// Does not clear storage info. Only to use when the originating block is removed from its
        /// storage. Removes and disposes this block and assumes the possession of it.
        /// </summary>
        /// <param name="disposeOldBlock">If set to true the old datablock is disposed.</param>
        /// <returns>Unshared datablock version of this datablock.</returns>
        internal DataBlock AsUnshared(bool disposeOldBlock)
        {
            lock (this)
            {
                // A block that is not shared is returned as is.
                if (!this.Shared)
                {
                    return this;
                }
                // When the storage call returns true this block is kept and one share dropped;
                // otherwise a separate unshared copy is made, and disposing this shared block then
                // only drops one share until the count reaches zero.
                if (this.storage.UnshareIfNotShared(this, this.GetHashCode()))
                {
                    this.DecreaseShare();
                    return this;
                }

                DataBlock unsharedBlock = this.CreateUnsharedCopy();
                if (disposeOldBlock)
                {
                    Dispose();
                }

                return unsharedBlock;
            }
        }

        /// <summary>
        /// Cheap scalar checks run first and the payload comparison before the index and flag
        /// checks; a disposed side gives false even for the same instance. Only this block is
        /// locked while the other block's values are read.
        /// </summary>
        internal bool IsEqual(DataBlock dataBlock)
        {
            lock (this)
            {
                if (this.Disposed || dataBlock.Disposed)
                {
                    return false;
                }
                if (dataBlock.GetType() != this.GetType())
                {
                    return false;
                }
                if (dataBlock.Count != this.count)
                {
                    return false;
                }
                if (!this.IsPayloadEqual(dataBlock))
                {
                    return false;
                }
                if (dataBlock.FirstIndex != this.firstIndex)
                {
                    return false;
                }
                if (dataBlock.LastIndex != this.lastIndex)
                {
                    return false;
                }
                if (dataBlock.LowPriorityBlock != this.LowPriorityBlock)
                {
                    return false;
                }
                if (dataBlock.NonPageableBlock != this.NonPageableBlock)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Returns at once for a disposed block; otherwise takes the lock on syncObject and waits
        /// until no page-in is pending before running the work.
        /// </summary>
        protected void ExecuteAfterWait(object syncObject, DoThreadCriticalWork doTheThing)
        {
            if (this.Disposed)
            {
                return;
            }
            lock (syncObject)
            {
                // The flag is tested again after every wake-up; Monitor.Wait returns only after a
                // Pulse or PulseAll on syncObject, so whatever clears WaitingForPageIn has to
                // pulse that same object.
                while (WaitingForPageIn)
                {
                    // Wait releases the lock on syncObject while waiting.
                    System.Threading.Monitor.Wait(syncObject);
                }
                // syncObject is locked when doTheThing is invoked.
                doTheThing();
            }
        }

        #endregion

        #region Private compression static helpers

        private static DataBlock<string> TryCompressStringBlock(VariableSizedDataBlock<string> oldDataBlock, bool shareBlock)
        {
            // UTF-8 and constant blocks are returned without a stamp.
            if (oldDataBlock.BlockType == DataBlockType.DataBlockStringAsUtf8 || oldDataBlock.BlockType == DataBlockType.DataBlockConstantValue)
            {
                return oldDataBlock;
            }

            DataBlock<string> newDataBlock;
            using (Timing.BeginBlock("DataBlock.TryCompressStringBlock"))
            {
                newDataBlock = new DataBlockStringAsUtf8(oldDataBlock);
                // The UTF-8 copy is kept only when strictly smaller; a 400-byte copy of a 400-byte
                // block is dropped and the original is stamped and returned instead.
                if (newDataBlock.ByteSizeInMemory >= oldDataBlock.ByteSizeInMemory)
                {
                    newDataBlock = oldDataBlock;
                }
                newDataBlock.CompressedVersion = CurrentCompressionVersion;
                newDataBlock.NonSharableBlock = !shareBlock;
                // AsReadOnly may share the block and return another instance, which is the one
                // handed back.
                if (oldDataBlock.Immutable)
                {
                    newDataBlock = (DataBlock<string>)newDataBlock.AsReadOnly();
                }
            }
            return newDataBlock;
        }

        private static DataBlock<bool> TryCompressBooleanBlock(FixedSizedDataBlock<bool> oldDataBlock)
        {
            // Bit-array and constant blocks are returned without a stamp.
            if (oldDataBlock.BlockType == DataBlockType.DataBlockBooleanAsBitArray || oldDataBlock.BlockType == DataBlockType.DataBlockConstantValue)
            {
                return oldDataBlock;
            }
            DataBlock<bool> newDataBlock;
            using (Timing.BeginBlock("DataBlock.TryCompressBooleanBlock"))
            {
                // The bit-array candidate is built from the whole block and kept only when
                // strictly smaller than the original.
                newDataBlock = new DataBlockBooleanAsBitArray(oldDataBlock);
                if (newDataBlock.ByteSizeInMemory >= oldDataBlock.ByteSizeInMemory)
                {
                    newDataBlock = oldDataBlock;
                }
                newDataBlock.CompressedVersion = CurrentCompressionVersion;
                if (!ReferenceEquals(newDataBlock, oldDataBlock) && !oldDataBlock.DisposableContent)
                {
                    oldDataBlock.Dispose();
                }
            }
            return newDataBlock;
        }

        private static DataBlock<int> TryCompressIntBlock(DataBlock<int> oldDataBlock, bool shareBlock)
        {
            // A block already in ramp form is returned as is.
            if (oldDataBlock.BlockType == DataBlockType.DataBlockLinearRampInt)
            {
                return oldDataBlock;
            }

            bool linearRampIsPossible = true;
            long maxDiff = 0;
            // maxDiff is the widest value spread the next smaller width allows: a ushort-encoded
            // block may only move to bytes, so 255, and other blocks may use ushort, so 65535. A
            // byte-encoded block cannot shrink by width, so only the ramp test is left.
            bool canUseByte = !(oldDataBlock.BlockType == DataBlockType.DataBlockIntAsByte);
            if (canUseByte)
            {
                if (oldDataBlock.BlockType == DataBlockType.DataBlockIntAsUShort)
                {
                    maxDiff = 255;
                }
                else
                {
                    maxDiff = 65535;
                }
            }
            int firstValue = -1;
            int valueDiff = 0;
            int smallest = -1;
            int largest = -1;
            //Same size is not always as good as we want. It could still be worse in cases with few negative values and many positive.

            int[] valuesToCompress = new int[oldDataBlock.Count];
            // Positions 0 and 1 are filled before the loop, so the loop writes from 2 onward; the
            // payload arrays below are built from this buffer rather than from the block.
            int countedValues = 2;

            DataBlock<int> returnBlock = oldDataBlock;
            using (IEnumerator<int> iterator = oldDataBlock.GetEnumerator())
            {
                // MoveNext results are not checked, which relies on the caller passing at least
                // two elements.
                iterator.MoveNext();
                firstValue = iterator.Current;
                valuesToCompress[0] = firstValue;
                
                // Move to next so that we can compare with the last value.
                iterator.MoveNext();
                int v = iterator.Current;
                smallest = firstValue < v ? firstValue : v;
                largest = firstValue > v ? firstValue : v;
                // The ramp step is the difference of the first two values, and every later value
                // must equal the previous one plus this step; for 10, 12, 14, 16 the step is 2 and
                // the block becomes a ramp starting at 10.
                valueDiff = (v - firstValue);
                
                // Casting to long before subtracting avoids int overflow for wide pairs such as
                // int.MaxValue and int.MinValue.
                if ((long)largest - (long)smallest > maxDiff)
                {
                    canUseByte = false;
                }
                valuesToCompress[1] = v;
                int previousValue = v;

                // A zero step never yields a ramp, so only the width encodings stay possible.
                if (valueDiff == 0)
                {
                    // Special DataBlockConstantValue case, 
                    linearRampIsPossible = false;
                }

                while (iterator.MoveNext())
                {
                    v = iterator.Current;
                    valuesToCompress[countedValues++] = v;
                    if (linearRampIsPossible)
                    {
                        if (v != previousValue + valueDiff)
                        {
                            linearRampIsPossible = false;
                            // Once neither a ramp nor a narrower width is possible the scan stops
                            // early; the buffer is then incomplete but is no longer used.
                            if (!canUseByte)
                            {
                                break;
                            }
                        }
                    }
                    // Only find the minimum and max value if still in byte search for speed.
                    if (canUseByte)
                    {
                        if (v > largest)
                        {
                            largest = v;
                            if ((long)largest - (long)smallest > maxDiff)
                            {
                                canUseByte = false;
                                if (!linearRampIsPossible)
                                {
                                    break;
                                }
                            }
                        }
                        else if (v < smallest)
                        {
                            smallest = v;
                            if ((long)largest - (long)smallest > maxDiff)
                            {
                                canUseByte = false;
                                if (!linearRampIsPossible)
                                {
                                    break;
                                }
                            }
                        }
                    }
                    previousValue = v;
                }
            }
            // The ramp is built from four scalars only and takes precedence over the byte and
            // ushort forms.
            if (linearRampIsPossible)
            {
                returnBlock = new DataBlockLinearRampInt(firstValue, valueDiff, oldDataBlock.Count, oldDataBlock.FirstIndex);
            }
            else if (canUseByte)
            {
                // Values are stored as offsets from smallest and -smallest goes to the
                // constructor. For -5, 0, 100 the range 105 fits a byte, giving 0, 5, 105 with an
                // argument of 5.
                if (largest - smallest <= 255)
                {
                    byte[] payload = new byte[oldDataBlock.Count];
                    for (int i = 0; i < valuesToCompress.Length; i++)
                    {
                        payload[i] = (byte)(valuesToCompress[i] - smallest);
                    }
                    returnBlock = new DataBlockIntAsByte(payload, oldDataBlock.FirstIndex, -smallest, oldDataBlock.LowPriorityBlock, oldDataBlock.NonPageableBlock);
                }
                else
                {
                    // Ranges of 256 to 65535 use ushort; the subtraction cannot overflow here
                    // because canUseByte already bounds the range by maxDiff.
                    ushort[] payload = new ushort[oldDataBlock.Count];
                    for (int i = 0; i < valuesToCompress.Length; i++)
                    {
                        payload[i] = (ushort)(valuesToCompress[i] - smallest);
                    }
                    returnBlock = new DataBlockIntAsUShort(payload, oldDataBlock.FirstIndex, -smallest, oldDataBlock.LowPriorityBlock, oldDataBlock.NonPageableBlock);
                }
            }

            // Stamped even when no encoding applied and the old block is kept, so it is not
            // scanned again.
            returnBlock.CompressedVersion = CurrentCompressionVersion;
            returnBlock.NonSharableBlock = !shareBlock;
            // AsReadOnly may return an existing shared block instead of the one built above.
            if (oldDataBlock.Immutable)
            {
                returnBlock = (DataBlock<int>)returnBlock.AsReadOnly();
            }
            if (!ReferenceEquals(returnBlock, oldDataBlock) && !oldDataBlock.DisposableContent)
            {
                oldDataBlock.Dispose();
            }

            return returnBlock;
        }

        private static DataBlock<TimeSpan> TryCompressTimeSpanBlock(DataBlock<TimeSpan> oldDataBlock, bool shareBlock)
        {
            // TimeSpanAsByte blocks are already the narrowest form and are returned as is.
            if (oldDataBlock.CompressedVersion == CurrentCompressionVersion || oldDataBlock.BlockType == DataBlockType.DataBlockTimeSpanAsByte)
            {
                return oldDataBlock;
            }

            // Find the smallest denominator
            int smallestDenominator = 0;

            DataBlock<TimeSpan> returnBlock;

            long max = long.MinValue;
            long min = long.MaxValue;
            foreach (TimeSpan value in oldDataBlock)
            {
                long ticks = value.Ticks;
                if (ticks < min)
                {
                    min = ticks;
                }
                if (ticks > max)
                {
                    max = ticks;
                }
                // The index only moves forward; at each value it advances until the current entry
                // divides that value's ticks. The last entry is 1, which divides any tick count,
                // so the while loop always stops inside the table. For 0, 2 h and 5 h: 0 keeps the
                // day entry, 2 h moves to the hour entry, and 5 h stays there.
                if (ticks % timeSpanDenominators[smallestDenominator] != 0)
                {
                    ++smallestDenominator;
                    while((ticks % timeSpanDenominators[smallestDenominator]) != 0)
                    {
                        ++smallestDenominator;
                    }
                }
            }

            returnBlock = oldDataBlock;

            // decimal holds max minus min without the overflow a long subtraction could hit for
            // extreme tick values. For 0, 2 h and 5 h the range is 5 hours over the hour
            // denominator, so 5, and the byte form is chosen.
            decimal range = ((decimal)max - (decimal)min) / timeSpanDenominators[smallestDenominator];
            if (range <= 255)
            {
                returnBlock = new DataBlockTimeSpanAsByte(oldDataBlock, -min, timeSpanDenominators[smallestDenominator]);
            }
            else if (range <= 65535)
            {
                returnBlock = new DataBlockTimeSpanAsUShort(oldDataBlock, -min, timeSpanDenominators[smallestDenominator]);
            }
            else if (range <= uint.MaxValue)
            {
                // Beyond uint.MaxValue no encoding is built and the old block is kept, though it
                // is still stamped below.
                returnBlock = new DataBlockTimeSpanAsUInt(oldDataBlock, -min, timeSpanDenominators[smallestDenominator]);
            }

            returnBlock.CompressedVersion = CurrentCompressionVersion;
            returnBlock.NonSharableBlock = !shareBlock;
            // The disposal check runs before AsReadOnly, so it compares against the block chosen
            // above rather than whatever AsReadOnly returns.
            if (!ReferenceEquals(returnBlock, oldDataBlock) && !oldDataBlock.DisposableContent)
            {
                oldDataBlock.Dispose();
            }
            if (oldDataBlock.Immutable)
            {
                returnBlock = (DataBlock<TimeSpan>)returnBlock.AsReadOnly();
            }
            return returnBlock;
        }

        private static DataBlock<long> TryCompressLongBlock(DataBlock<long> oldDataBlock, bool shareBlock)
        {
            // Same width selection as the int helper with three widths and no ramp test: maxDiff
            // is 255 for a ushort block, 65535 for a uint block and uint.MaxValue otherwise, while
            // a byte block skips the width test.
            ulong maxDiff = 0;
            bool canUseByte = !(oldDataBlock.BlockType == DataBlockType.DataBlockLongAsByte);
            if (canUseByte)
            {
                if (oldDataBlock.BlockType == DataBlockType.DataBlockLongAsUShort)
                {
                    maxDiff = 255;
                }
                else if (oldDataBlock.BlockType == DataBlockType.DataBlockLongAsUInt)
                {
                    maxDiff = 65535;
                }
                else
                {
                    maxDiff = uint.MaxValue;
                }
            }
            long smallest = -1;
            long largest = -1;

            long[] valuesToCompress = new long[oldDataBlock.Count];
            int countedValues = 2;

            DataBlock<long> returnBlock = oldDataBlock;
            using (IEnumerator<long> iterator = oldDataBlock.GetEnumerator())
            {
                iterator.MoveNext();
                valuesToCompress[0] = iterator.Current;

                // Move to next so that we can compare with the last value.
                iterator.MoveNext();
                long v = iterator.Current;
                smallest = valuesToCompress[0] < v ? valuesToCompress[0] : v;
                largest = valuesToCompress[0] > v ? valuesToCompress[0] : v;

                // IsDiffLarger compares the spread without relying on a signed long difference,
                // which could overflow for values of opposite sign.
                if (IsDiffLarger(largest, smallest, maxDiff))
                {
                    canUseByte = false;
                }
                valuesToCompress[1] = v;

                while (iterator.MoveNext())
                {
                    v = iterator.Current;
                    valuesToCompress[countedValues++] = v;
                    // Only find the minimum and max value if still in byte search for speed.
                    if (canUseByte)
                    {
                        if (v > largest)
                        {
                            largest = v;
                            if (IsDiffLarger(largest, smallest, maxDiff))
                            {
                                canUseByte = false;
                                // With no ramp test to continue, the first range overflow ends the
                                // scan.
                                break;
                            }
                        }
                        else if (v < smallest)
                        {
                            smallest = v;
                            if (IsDiffLarger(largest, smallest, maxDiff))
                            {
                                canUseByte = false;
                                break;
                            }
                        }
                    }
                }
            }
            if (canUseByte)
            {
                // canUseByte bounds the range by uint.MaxValue, so largest - smallest fits in a
                // long. For 1000 and 70000 the range 69000 exceeds 65535, and the uint form stores
                // 0 and 69000.
                if (largest - smallest <= 255)
                {
                    byte[] payload = new byte[oldDataBlock.Count];
                    for (int i = 0; i < valuesToCompress.Length; i++)
                    {
                        payload[i] = (byte)(valuesToCompress[i] - smallest);
                    }
                    returnBlock = new DataBlockLongAsByte(payload, oldDataBlock.FirstIndex, -smallest, oldDataBlock.LowPriorityBlock, oldDataBlock.NonPageableBlock);
                }
                else if (largest - smallest <= 65535)
                {
                    ushort[] payload = new ushort[oldDataBlock.Count];
                    for (int i = 0; i < valuesToCompress.Length; i++)
                    {
                        payload[i] = (ushort)(valuesToCompress[i] - smallest);
                    }
                    returnBlock = new DataBlockLongAsUShort(payload, oldDataBlock.FirstIndex, -smallest, oldDataBlock.LowPriorityBlock, oldDataBlock.NonPageableBlock);
                }
                else
                {
                    uint[] payload = new uint[oldDataBlock.Count];
                    for (int i = 0; i < valuesToCompress.Length; i++)
                    {
                        payload[i] = (uint)(valuesToCompress[i] - smallest);
                    }
                    returnBlock = new DataBlockLongAsUInt(payload, oldDataBlock.FirstIndex, -smallest, oldDataBlock.LowPriorityBlock, oldDataBlock.NonPageableBlock);
                }
            }

            returnBlock.CompressedVersion = CurrentCompressionVersion;
            returnBlock.NonSharableBlock = !shareBlock;
            if (oldDataBlock.Immutable)
            {
                returnBlock = (DataBlock<long>)returnBlock.AsReadOnly();
            }
            if (!ReferenceEquals(returnBlock, oldDataBlock) && !oldDataBlock.DisposableContent)
            {
                oldDataBlock.Dispose();
            }

            return returnBlock;
        }

        /// <summary>
        /// Checks if the distance between two long values exceeds the supplied maximum, without overflow.
        /// </summary>
        private static bool IsDiffLarger(long larger, long smaller, ulong maxDiff)
        {
            // The difference of two longs is below 2^64, so under unchecked arithmetic the wrapped
            // long result read as ulong equals the true distance; for 5 and 3 this gives 2, and
            // for 5 and -3 the mixed-sign branch gives 5 + 3 = 8.
            if ((larger >= 0 && smaller >= 0) || (larger <= 0 && smaller <= 0))
            {
                return (ulong)(larger - smaller) > maxDiff;
            }
            if (smaller != long.MinValue)
            {
                return (ulong)(larger + -smaller) > maxDiff;
            }
            // For smaller equal to long.MinValue, -smaller does not fit in a long, so smaller + 1
            // is negated and the 1 added back; for 1 and long.MinValue this yields 2^63 + 1 as a
            // ulong.
            return (ulong)(larger + -(smaller + 1) + 1) > maxDiff;
        }

        private static DataBlock<DateTime> TryCompressDateDataBlock(DataBlock<DateTime> oldDataBlock, bool shareBlock)
        {
            // A block already in day-count form is returned as is.
            if (oldDataBlock.BlockType == DataBlockType.DataBlockDateAsUShort)
            {
                return oldDataBlock;
            }

            DataBlock<DateTime> returnBlock = oldDataBlock;
            // The block is locked while its raw array is read, and the finally releases that lock
            // on every exit, the early return included.
            oldDataBlock.Lock();
            try
            {
                DateTime[] block = (DateTime[])oldDataBlock.Block;
                // Only dates at exactly midnight can be stored as whole days; if the first is not,
                // the block is returned without a stamp and will be examined again next time.
                if (block[0].TimeOfDay.Ticks != 0)
                {
                    return returnBlock;
                }
                DateTime min = block[0];
                DateTime max = block[0];
                bool allDaySearch = true;
                int i;
                for (i = 1; i < block.Length; i++)
                {
                    // Any later date with a time part stops the scan and leaves the block
                    // unencoded, though it is stamped below.
                    if (block[i].TimeOfDay.Ticks != 0)
                    {
                        allDaySearch = false;
                        break;
                    }
                    if (block[i] > max)
                    {
                        max = block[i];
                    }
                    else if (block[i] < min)
                    {
                        min = block[i];
                    }
                }

                // The span from min to max in days must fit a ushort; each date is stored as its
                // day count from min, so a date nine days after min is stored as 9.
                if (allDaySearch && (max.Subtract(min).Days <= ushort.MaxValue))
                {
                    ushort[] compressedBlock = new ushort[block.Length];
                    for (int j = 0; j < compressedBlock.Length; j++)
                    {
                        compressedBlock[j] = (ushort)block[j].Subtract(min).Days;
                    }
                    returnBlock = new DataBlockDateAsUShort(compressedBlock, oldDataBlock.FirstIndex, min, oldDataBlock.LowPriorityBlock, oldDataBlock.NonPageableBlock);
                }
            }
            finally
            {
                oldDataBlock.Unlock();
            }
            // Stamped whether or not the day-count form was built, so the block is not scanned
            // again.
            returnBlock.CompressedVersion = CurrentCompressionVersion;
            returnBlock.NonSharableBlock = !shareBlock;
            if (oldDataBlock.Immutable)
            {
                returnBlock = (DataBlock<DateTime>)returnBlock.AsReadOnly();
            }
            if (!ReferenceEquals(returnBlock, oldDataBlock) && !oldDataBlock.DisposableContent)
            {
                oldDataBlock.Dispose();
            }
            return returnBlock;
        }

        #endregion
    }
}
