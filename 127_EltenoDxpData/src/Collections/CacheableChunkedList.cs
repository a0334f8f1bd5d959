using System;


namespace Elteno.Dxp.Data.Collections
{
    using System.Runtime.InteropServices;
    using Framework;

    /// <summary>
    /// Cacheable list of value-type items; its cache size estimate is derived from the block layout
    /// of the base list rather than measured.
    /// </summary>
    internal class CacheableChunkedList<T> : ChunkedList<T>, IDataCacheValueType
        where T : struct
    {
        public CacheableChunkedList() :
            this(0)
        {

        }

        public CacheableChunkedList(int capacity) :
            base(capacity)
        {

        }

        int IDataCacheValueType.ByteSize
        {
            get
            {
                int IntPtrSize = Marshal.SizeOf(typeof(IntPtr));
                int checkRefOverheadSize = 16;
                // the measure of ChunkedList<T> is off by 8, probably due to rounding to block size
                // 32-bit version can have an overhead of (16 + 8) = 24 bytes
                int overhead = checkRefOverheadSize + 8;
                // Buffer header size = 24
                int listSize = overhead + 24;
                // cost for the array of T[] blocks: overhead + #blocks * sizeof(reference)
                int containerSize = overhead + AllocatedBlockCount * IntPtrSize;
                int size = listSize + containerSize;

                // DateTime is charged a fixed 64 bytes per item instead of its marshalled size, so
                // DateTime lists look larger to the cache than their storage.
                int itemSize = typeof(T) != typeof(DateTime) ? Marshal.SizeOf(typeof(T)) : 64; // DateTime is counted with a fixed size of 64

                // Counts only blocks that hold items, e.g. 513 items give 2 blocks; preallocated
                // but empty block slots are charged only through containerSize.
                int blockCount = ItemCountToBlockCount(Count);

                if (blockCount > 0)
                {
                    // A single block can be smaller than BlockSize because GrowCapacity sizes it
                    // by doubling from 4, so it is charged by Capacity, e.g. 10 items with
                    // capacity 16 of int cost 24 + 64.
                    if (blockCount == 1)
                    {
                        // one block, sized by the current capacity
                        size += overhead + Capacity * itemSize;
                    }
                    else
                    {
                        // two or more blocks, each holding BlockSize items
                        size += blockCount * (overhead + BlockSize * itemSize);
                    }
                }

                return size;
            }
        }

        /// <summary>
        /// The cache treats the list as immutable only after MakeReadOnly; before that it can still
        /// change size.
        /// </summary>
        bool IDataCacheValueType.Immutable
        {
            get
            {
                return IsReadOnly;
            }
        }

        /// <summary>
        /// Items are structs held inline in the blocks, so there are no separately owned children
        /// to add.
        /// </summary>
        int IDataCacheValueType.SizeWithChildren
        {
            get
            {
                return ((IDataCacheValueType)this).ByteSize;
            }
        }
    }
}
