/*
 * Stores a growable list of T in fixed 512-element arrays held by an outer jagged array, so growth
 * beyond one block adds arrays instead of copying the stored items. While the capacity fits in one
 * block, block 0 is a single array that doubles from 4 up to 512, which keeps small lists small.
 * Beyond that, only the outer array is resized, to a power of two, and Add allocates each block
 * when it first writes to it. Items are appended and removed only at the end. After MakeReadOnly,
 * Add, RemoveLast, Clear and the indexer setter throw InvalidOperationException.
 */
namespace Elteno.Dxp.Data.Collections
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Framework.Persistence;
    using Internal.Utilities;

    [Serializable]
    [NotPersisted]
    internal class ChunkedList<T> : IList<T>
    {
        /// <summary>
        /// Items per block; the item at index i lives at blocks[i / 512][i % 512].
        /// </summary>
        protected const int BlockSize = 512;

        /// <summary>
        /// The outer array can be longer than the number of blocks in use, and entries beyond the
        /// last filled block stay null until Add reaches them.
        /// </summary>
        private T[][] blocks;

        /// <summary>
        /// Slots usable without growing: the length of block 0 in single-block mode, otherwise
        /// blocks.Length * 512.
        /// </summary>
        private int capacity;
        private int count;
        private bool isReadOnly;

        public ChunkedList(int capacity)
        {
            Robustness.ValidateArgumentNotNegative("capacity", capacity);
            this.blocks = Array.Empty<T[]>();
            if (capacity > 0)
            {
                // A requested capacity above 512 allocates only the outer array, not the blocks
                // themselves.
                this.GrowCapacity(capacity);
            }
        }

        public ChunkedList() :
            this(0)
        {
        }

        public ChunkedList(IEnumerable<T> enumerable) :
            this()
        {
            foreach (T item in enumerable)
            {
                this.Add(item);
            }
        }

        public int Count
        {
            get
            {
                return this.count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return this.isReadOnly;
            }
        }

        protected int AllocatedBlockCount
        {
            get
            {
                return this.blocks.Length;
            }
        }

        protected int Capacity
        {
            get
            {
                return this.capacity;
            }
        }

        public T this[int index]
        {
            get
            {
                // Example: index 700 maps to block 1, slot 188.
                int blockIndex = index / BlockSize;
                int itemIndex = index % BlockSize;
                return this.blocks[blockIndex][itemIndex];
            }

            set
            {
                if (this.isReadOnly)
                {
                    throw new InvalidOperationException("Attempt to modify a read-only ChunkedList");
                }

                int blockIndex = index / BlockSize;
                int itemIndex = index % BlockSize;
                this.blocks[blockIndex][itemIndex] = value;
            }
        }

        public void Add(T item)
        {
            if (this.isReadOnly)
            {
                throw new InvalidOperationException("Attempt to modify a read-only ChunkedList");
            }

            int ownCount = this.count;
            int blockIndex = ownCount / BlockSize;
            int itemIndex = ownCount % BlockSize;

            // Growing before the write is needed: at count 512 with one full block,
            // GrowCapacity(513) widens the outer array to 2 entries so that blocks[1] exists.
            if (ownCount >= this.capacity)
            {
                this.GrowCapacity(ownCount + 1);
            }

            // A new block is created on the first write to its slot 0. In single-block mode, block
            // 0 is already the doubling array and so is never replaced here.
            if (itemIndex == 0 && this.blocks[blockIndex] == null)
            {
                this.blocks[blockIndex] = new T[BlockSize];
            }

            this.blocks[blockIndex][itemIndex] = item;
            this.count++;
        }

        public void RemoveLast()
        {
            if (this.isReadOnly)
            {
                throw new InvalidOperationException("Attempt to modify a read-only ChunkedList");
            }

            // On an empty list the slot index is -1, so the array access throws before count
            // changes. The vacated slot is reset to default.
            int ownCount = this.count - 1;
            int blockIndex = ownCount / BlockSize;
            int itemIndex = ownCount % BlockSize;
            this.blocks[blockIndex][itemIndex] = default(T);
            this.count--;
        }

        public void AddRange(IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                this.Add(item);
            }
        }

        public void MakeReadOnly()
        {
            this.isReadOnly = true;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public IEnumerator<T> GetEnumerator()
        {
            if (this.count == 0)
            {
                yield break;
            }

            // Only filled slots are visited: count 1000 gives 2 blocks, all 512 items of the first
            // and 488 of the last.
            int blockCount = ItemCountToBlockCount(this.count);
            int itemsInLastBlock = this.count - ((blockCount - 1) * BlockSize);
            for (int blockIndex = 0; blockIndex < blockCount; blockIndex++)
            {
                T[] block = this.blocks[blockIndex];
                int itemCount = blockIndex == blockCount - 1 ? itemsInLastBlock : BlockSize;

                for (int itemIndex = 0; itemIndex < itemCount; itemIndex++)
                {
                    yield return block[itemIndex];
                }
            }
        }

        public int IndexOf(T item)
        {
            int indexWithinBlock = -1;

            if (Count == 0)
            {
                return indexWithinBlock;
            }

            int index = 0;
            int blockIndex = 0;
            // Covers the blocks that are full and followed by more items; the last, possibly
            // partial block is searched after the loop. Example: for count 1000, block 0 is
            // searched here, then block 1 with only matches below 488 accepted.
            while (index < count - BlockSize)
            {
                indexWithinBlock = Array.IndexOf(this.blocks[blockIndex], item);
                if (indexWithinBlock > -1)
                {
                    return index + indexWithinBlock;
                }

                index += BlockSize;
                blockIndex++;
            }

            indexWithinBlock = Array.IndexOf(this.blocks[blockIndex], item);
            // The bound rejects matches in slots beyond Count, which may hold default values of a
            // larger single block or values left by Clear.
            if (indexWithinBlock > -1 && indexWithinBlock < this.count - index)
            {
                return index + indexWithinBlock;
            }

            return -1;
        }

        void IList<T>.Insert(int index, T item)
        {
            throw new NotSupportedException();
        }

        void IList<T>.RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        public void Clear()
        {
            if (this.isReadOnly)
            {
                throw new InvalidOperationException("Attempt to modify a read-only ChunkedList");
            }

            // Only the count is reset; the blocks and their contents are kept and are overwritten
            // by later Adds.
            this.count = 0;
        }

        public bool Contains(T item)
        {
            return this.IndexOf(item) > -1;
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            int blockIndex = 0;
            int i = 0;
            int j = arrayIndex;

            while (blockIndex < this.blocks.Length)
            {
                int itemIndex;
                // The i < Count test stops copying at the last item, so unallocated null blocks
                // after it are never read; array needs Count free slots from arrayIndex on.
                for (itemIndex = 0; itemIndex < BlockSize && i < this.Count; itemIndex++, i++, j++)
                {
                    array[j] = this.blocks[blockIndex][itemIndex];
                }

                blockIndex++;
            }
        }

        bool ICollection<T>.Remove(T item)
        {
            throw new NotSupportedException();
        }

        protected static int ItemCountToBlockCount(int itemCount)
        {
            // Ceiling division: 512 items need 1 block, 513 need 2.
            return (itemCount + BlockSize - 1) / BlockSize;
        }

        private static int NextPowerOfTwo(int number)
        {
            int v = 1;
            while (v < number)
            {
                v *= 2;
            }

            return v;
        }

        private void GrowCapacity(int minCapacity)
        {
            if (minCapacity > this.capacity)
            {
                int blockCount = ItemCountToBlockCount(minCapacity);
                if (blockCount == 1)
                {
                    // Single-block growth doubles from at least 4: from empty, GrowCapacity(5)
                    // gives 8 and GrowCapacity(300) gives 512.
                    int newCapacity = this.capacity > 4 ? this.capacity : 4;
                    while (newCapacity < minCapacity)
                    {
                        newCapacity *= 2;
                    }

                    T[] newData = new T[newCapacity];
                    if (this.blocks.Length != 0)
                    {
                        // The stored items are copied into the larger array, which then replaces
                        // block 0.
                        Array.Copy(this.blocks[0], 0, newData, 0, this.capacity);
                    }
                    else
                    {
                        this.blocks = new T[1][];
                    }

                    this.blocks[0] = newData;
                    this.capacity = newCapacity;
                }
                else
                {
                    // Add reaches this branch only when a single block of 512 is full, so block 0
                    // already has BlockSize slots. The outer length rounds up to a power of two:
                    // 1100 items need 3 blocks, giving 4 entries and capacity 2048. Existing block
                    // references carry over, and the new entries stay null.
                    T[][] newBlocks = new T[NextPowerOfTwo(blockCount)][];
                    Array.Copy(this.blocks, 0, newBlocks, 0, this.blocks.Length);
                    this.blocks = newBlocks;
                    this.capacity = this.blocks.Length * BlockSize;
                }
            }
        }
    }
}
