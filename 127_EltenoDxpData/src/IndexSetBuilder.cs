/*
 * Collects indexes into an IndexSet, staging single indexes in a 32-slot buffer and writing them
 * to the set in batches through SetRange. IsFull and Build flush the buffer first, so what they
 * see includes every index added so far.
 */
using System.Collections.Generic;

namespace Elteno.Dxp.Data
{
    internal class IndexSetBuilder
    {
        private IndexSet indexSet;
        private int bufferLength;
        /// <summary>
        /// Holds pending single indexes, with bufferLength counting used slots; between calls it
        /// stays from 0 to 31, because reaching 32 triggers a flush.
        /// </summary>
        private readonly int[] buffer = new int[32];

        public IndexSetBuilder(int capacity)
        {
            indexSet = new IndexSet(capacity, false);
        }

        public IndexSetBuilder(IndexSet indexSet)
        {
            this.indexSet = new IndexSet(indexSet);
        }

        public bool IsFull
        {
            get
            {
                Flush();
                return indexSet.IsFull;
            }
        }

        public void AddIndex(int index)
        {
            buffer[bufferLength++] = index;
            if (bufferLength == buffer.Length)
            {
                Flush();
            }
        }

        public void AddIndexes(int[] indexes)
        {
            // Arrays go straight to SetRange and do not pass through the buffer.
            indexSet.SetRange(indexes, 0, indexes.Length);
        }

        public void AddIndexes(IEnumerable<int> indexes)
        {
            // When TrySetFast returns false, each index goes through the buffer one at a time.
            if (!indexSet.TrySetFast(indexes))
            {
                foreach (int index in indexes)
                {
                    AddIndex(index);
                }
            }
        }

        public IndexSet Build()
        {
            Flush();
            return indexSet;
        }

        private void Flush()
        {
            if (bufferLength == 0)
            {
                return;
            }
            indexSet.SetRange(buffer, 0, bufferLength);
            bufferLength = 0;
        }
    }
}
