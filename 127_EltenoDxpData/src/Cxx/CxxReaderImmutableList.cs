/*
 * Presents one column of a CxxReader as a read-only list whose values are loaded lazily in blocks.
 * Every read goes through GetValue, which checks whether the position lies in the cached block. On
 * a miss it seeks the reader to that position and refills the cache with as many values as the
 * reader then reports available, using the supplied delegate. Mutating members throw
 * NotSupportedException, while search, copy and enumeration walk positions 0 to Count-1 through
 * the same path and may load several blocks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Cxx
{
    [DoNotUseOutsideAssembly]
    internal class CxxReaderImmutableList<T> : IList<T>, IList
    {
        /// <summary>
        /// Cursor that ReadBlockAt seeks before each load; its Available count right after the seek
        /// decides how many values the block holds.
        /// </summary>
        private readonly CxxReader reader;
        private readonly int valueCount;
        /// <summary>
        /// Column identifier passed unchanged to valueReader on every load; the start position of a
        /// block is set by seeking the reader, not through this value.
        /// </summary>
        private readonly ulong index;
        /// <summary>
        /// Called as (column index, value buffer, validity flags, count); CreateImmutableList binds
        /// the matching CxxReader read method here.
        /// </summary>
        private readonly Action<ulong, T[], bool[], ulong> valueReader;
        private T[] cachedValues;
        private bool[] valid;
        /// <summary>
        /// Start -1 with count 0 marks an empty cache: for any index the range test in GetValue
        /// reports a miss, so the first access always loads a block.
        /// </summary>
        private int cachedValuesStart;
        private int cachedValuesCount;

        public CxxReaderImmutableList(CxxReader reader, int valueCount, ulong index, Action<ulong, T[], bool[], ulong> valueReader)
        {
            this.reader = reader;
            this.valueCount = valueCount;
            this.index = index;
            this.valueReader = valueReader;
            cachedValues = null;
            valid = null;
            cachedValuesStart = -1;
            cachedValuesCount = 0;
        }

        /// <summary>
        /// Takes no snapshot: each Current goes back through the list indexer, so advancing can
        /// reload blocks, and pos runs from -1 (before the first value) up to Count.
        /// </summary>
        private class DumbEnumerator : IEnumerator<T>
        {
            private readonly CxxReaderImmutableList<T> list;
            private int pos = -1;

            public DumbEnumerator(CxxReaderImmutableList<T> list)
            {
                this.list = list;
            }

            public T Current
            {
                get { return list[pos]; }
            }

            object IEnumerator.Current
            {
                get { return Current; }
            }

            public bool MoveNext()
            {
                ++pos;
                return pos < list.Count;
            }

            public void Reset()
            {
                pos = -1;
            }

            public void Dispose()
            {
            }
        }

        public T this[int index]
        {
            get
            {
                return GetValue(index);
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        object IList.this[int index]
        {
            get
            {
                return GetValue(index);
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Linear scan that may reload blocks as it goes; equality is tested with
        /// EqualityComparer&lt;T&gt;.Default.
        /// </summary>
        public int IndexOf(T item)
        {
            for (int i = 0; i < valueCount; ++i)
            {
                if (EqualityComparer<T>.Default.Equals(item, GetValue(i)))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Values that are not a T, including null, give -1 without scanning.
        /// </summary>
        public int IndexOf(object value)
        {
            if (value is T)
            {
                return IndexOf((T)value);
            }
            return -1;
        }

        public void Insert(int index, T item)
        {
            throw new NotSupportedException();
        }

        public void Insert(int index, object value)
        {
            throw new NotSupportedException();
        }

        public void Add(T item)
        {
            throw new NotSupportedException();
        }

        public int Add(object value)
        {
            throw new NotSupportedException();
        }

        public void Clear()
        {
            throw new NotSupportedException();
        }

        public bool Contains(T item)
        {
            return IndexOf(item) != -1;
        }

        public bool Contains(object value)
        {
            return value is T && Contains((T)value);
        }

        public int Count
        {
            get { return valueCount; }
        }

        public bool IsReadOnly
        {
            get { return true; }
        }

        public bool IsSynchronized
        {
            get { return false; }
        }

        public object SyncRoot
        {
            get { return this; }
        }

        public bool IsFixedSize
        {
            get { return false; }
        }

        /// <summary>
        /// Reads every position through GetValue, so the array needs at least Count slots from
        /// arrayIndex onward, or the array's own bounds check throws partway through.
        /// </summary>
        public void CopyTo(T[] array, int arrayIndex)
        {
            for (int i = 0; i < valueCount; ++i)
            {
                array[arrayIndex + i] = GetValue(i);
            }
        }

        public void CopyTo(Array array, int index)
        {
            for (int i = 0; i < valueCount; ++i)
            {
                array.SetValue(GetValue(i), index + i);
            }
        }

        public bool Remove(T item)
        {
            throw new NotSupportedException();
        }

        public void Remove(object value)
        {
            throw new NotSupportedException();
        }

        public void RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        void IList.RemoveAt(int index)
        {
            RemoveAt(index);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return new DumbEnumerator(this);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Example: if 40 values are available after seeking to 100, the block covers positions 100
        /// to 139 and cachedValues[0] holds position 100. The buffers grow only when too small, so
        /// they can stay longer than cachedValuesCount.
        /// </summary>
        private void ReadBlockAt(int pos)
        {
            reader.Seek((ulong)pos);
            cachedValuesCount = (int)reader.Available;
            if (cachedValues == null || cachedValues.Length < cachedValuesCount)
            {
                Array.Resize(ref cachedValues, cachedValuesCount);
                Array.Resize(ref valid, cachedValuesCount);
            }
            cachedValuesStart = pos;
            valueReader((ulong)index, cachedValues, valid, (ulong)cachedValuesCount);
        }

        /// <summary>
        /// A hit reads offset index - cachedValuesStart; with a 40-value block at 100, index 120
        /// reads cachedValues[20], while 99 or 140 loads a new block starting at that index.
        /// </summary>
        private T GetValue(int index)
        {
            if (index < cachedValuesStart || index >= (cachedValuesStart + cachedValuesCount))
            {
                ReadBlockAt(index);
            }
            return cachedValues[index - cachedValuesStart];
        }
    }
}
