/*
 * Maps each row of a column to a value index and back, built once from a per-row list of value
 * indexes in which -1 marks an invalid row. The constructor walks that list once to group row
 * indexes by value. It then stores the value-to-row direction in one of two layouts. With fewer
 * than 32 distinct values numbered densely from zero, it keeps one read-only IndexSet per value.
 * Otherwise it keeps one buffer of row indexes grouped by value, with invalid rows as the first
 * group, plus a buffer of group start offsets. Row-to-value lookups go through a BufferRowToValue
 * over the input buffer, and the ValueMap and IRowIndexMap members delegate to these two parts,
 * treating rows as base rows and values as derived rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data
{
    /// <summary>
    /// A bi-directional dictionary between row and value indexes.
    /// </summary>
    [Serializable]
    [PersistenceVersion(6, 0)]
    internal sealed class IndexMap : ValueMap, IRowIndexMap
    {
        /// <summary>
        /// Exclusive upper bound on distinct values for the per-value IndexSet layout; every such
        /// set has one slot per row, so that layout's memory grows with values times rows.
        /// </summary>
        internal const int IndexSetRepresentationCutOffLimit = 32;

        #region creation

        /// <summary>
        /// True when at least one input entry is -1; passed to the value-to-row part, which then
        /// keeps the invalid rows as a separate group.
        /// </summary>
        private readonly bool containInvalidValues;

        /// <summary>
        /// Assigned inside CreateRowIndexes, so the constructor must call that method before it
        /// reads rowToValue.RowCount for the offset builders.
        /// </summary>
        private RowToValue rowToValue;
        /// <summary>
        /// Assigned by exactly one of the three construction paths in the constructor.
        /// </summary>
        private ValueToRow valueToRow;

        /// <summary>
        /// valueIndexes holds one entry per row: that row's value index, or -1. Example [1, -1, 0,
        /// 1]: two distinct values, largest index 1, invalid row 1; the values are dense and below
        /// the limit, so the IndexSet layout is chosen.
        /// </summary>
        internal IndexMap(IList<int> valueIndexes)
        {
            using (Timing.BeginBlock("IndexMap.ctor1"))
            {
                List<List<int>> lists = new List<List<int>>();
                DataBufferBuilder<int> invalidRowsBuilder = new DataBufferBuilder<int>(false);
                int uniqueCount;
                int maxValueIndex;
                CreateRowIndexes(valueIndexes, lists, invalidRowsBuilder, out uniqueCount, out maxValueIndex);
                containInvalidValues = invalidRowsBuilder.Count > 0;

                // Dense means every index 0..uniqueCount-1 occurs. Indexes {0, 2} give uniqueCount
                // 2 but a largest index of 2, so they are not dense and go to the offsets path.
                if (uniqueCount < IndexSetRepresentationCutOffLimit && maxValueIndex == uniqueCount - 1)
                {
                    // Capacity is the row count, so the invalid set and every per-value set share
                    // one row space, which IndexSetValueToRow.RowCount relies on.
                    IndexSet invalidRows = new IndexSet(valueIndexes.Count, false);
                    DataBuffer<int> invalidRowsBuffer = invalidRowsBuilder.Build();
                    invalidRows.AddIndexes(invalidRowsBuffer);

                    // The builder is done once Build has run; it is released here and set to null.
                    invalidRowsBuilder.Dispose();
                    invalidRowsBuilder = null;

                    List<IndexSet> lis = new List<IndexSet>();
                    for (int i = 0; i < uniqueCount; i++)
                    {
                        lis.Add(new IndexSet(valueIndexes.Count, false));
                    }
                    // index advances for every entry, -1 included, so it always equals the row
                    // index.
                    int index = 0;
                    foreach (int i in valueIndexes)
                    {
                        if (i != -1)
                        {
                            // Dense input guarantees i < uniqueCount, so lis[i] exists.
                            lis[i].UnsafeAddIndex(index);
                        }
                        index++;
                    }
                    valueToRow = new IndexSetValueToRow(lis, invalidRows, containInvalidValues);
                }
                else
                {
                    // Reached with 32 or more distinct values or with gaps. Dense input goes to
                    // CreateOffsets, which reads only the first uniqueCount lists. With gaps,
                    // lists holds null slots, so CreateOffsetsForAllValues visits every index up
                    // to the largest and gives each gap an empty group.
                    if (maxValueIndex == -1 || maxValueIndex == uniqueCount - 1)
                    {
                        CreateOffsets(lists, invalidRowsBuilder.Build(), uniqueCount, rowToValue.RowCount);
                    }
                    else
                    {
                        CreateOffsetsForAllValues(lists, invalidRowsBuilder.Build(), maxValueIndex, rowToValue.RowCount);
                    }
                }

                // Throws if either direction is missing or if the two directions disagree on the
                // row count.
                ValidateIntegrity();
            }
        }

        /// <summary>
        /// Validates that the data structures of this instance are without internal inconsistencies.
        /// </summary>
        private void ValidateIntegrity()
        {
            if (rowToValue == null)
            {
                throw ExceptionHelper.InvalidOperation("RowToValue is null.");
            }
            if (valueToRow == null)
            {
                throw ExceptionHelper.InvalidOperation("ValueToRow is null.");
            }
            // Both directions must cover every row, invalid rows included; a mismatch means the
            // layouts were built from different inputs.
            if (rowToValue.RowCount != valueToRow.RowCount)
            {
                throw ExceptionHelper.InvalidOperation("RowToValue is not consistent to RowIndexes");
            }
            ValidateIRowIndexMap(this);
        }

        /// <summary>
        /// Static and typed on the interface, so any IRowIndexMap can be checked; it rejects only
        /// negative counts.
        /// </summary>
        internal static void ValidateIRowIndexMap(IRowIndexMap rowIndexMap)
        {
            if (rowIndexMap.BaseRowCount < 0)
            {
                throw ExceptionHelper.InvalidOperation("IRowIndexMap with negative number of base rows.");
            }
            if (rowIndexMap.DerivedRowCount < 0)
            {
                throw ExceptionHelper.InvalidOperation("IRowIndexMap with negative number of derived rows.");
            }
        }

        /// <summary>
        /// Creates a list where the index corresponds to the value index and the value is a list of row indexes
        /// corresponding to that value (and that does equal the Item index).
        /// The |invalidRowsBuilder| is populated with the row indexes that correspond to invalid values, that is -1
        /// in the valueIndexes list.
        /// </summary>
        private void CreateRowIndexes(IList<int> valueIndexes, List<List<int>> lists, DataBufferBuilder<int> invalidRowsBuilder,
                                      out int uniqueCount, out int maxValueIndex)
        {
            // These defaults are what an empty input returns: no values, largest index -1.
            uniqueCount = 0;
            maxValueIndex = -1;

            // An input that already is a DataBuffer<int> becomes the row-to-value storage itself;
            // any other list is first copied into one through a builder.
            DataBuffer<int> buffer = valueIndexes as DataBuffer<int>;
            if (buffer == null)
            {
                buffer = new DataBufferBuilder<int>(valueIndexes, false).Build();
            }

            rowToValue = new BufferRowToValue(buffer);
            // Empty input leaves lists empty and both counts at their defaults.
            if (0 == rowToValue.RowCount)
            {
                return;
            }

            int rowIndex = 0;
            foreach (int entry in rowToValue)
            {
                if (entry == -1)
                {
                    invalidRowsBuilder.Add(rowIndex);
                }
                else
                {
                    // Grows lists so that lists[entry] exists by adding entry - maxValueIndex null
                    // slots, which keeps lists.Count equal to maxValueIndex + 1. From -1, an entry
                    // of 3 adds four slots.
                    if (entry > maxValueIndex)
                    {
                        for (int index = maxValueIndex; index < entry; index++)
                        {
                            lists.Add(null);
                        }
                        maxValueIndex = entry;
                    }
                    List<int> valueToRowsEntry = lists[entry];
                    // A null slot means this value has not been seen yet, so it is counted as a
                    // new distinct value.
                    if (valueToRowsEntry == null)
                    {
                        uniqueCount++;
                        valueToRowsEntry = new List<int>();
                        lists[entry] = valueToRowsEntry;
                    }
                    // Rows are appended in ascending order, so each per-value list and the
                    // invalid-row builder are sorted, and the first entry of each group is its
                    // lowest row.
                    valueToRowsEntry.Add(rowIndex);
                }
                rowIndex++;
            }
        }

        /// <summary>
        /// Creates the valueToRow member as an OffsetValueToRow instance.
        /// </summary>
        private void CreateOffsets(List<List<int>> lists, DataBuffer<int> invalidRows, int uniqueCount, int rowCount)
        {
            // Each compact builder is given the range of values its buffer will hold: row
            // positions for rowIndexes, group start positions for offsets.
            DataBufferBuilder<int> rowIndexes = DataBufferBuilder<int>.CreateCompactIntBuilder(0, rowCount - 1, false);
            DataBufferBuilder<int> offsets = DataBufferBuilder<int>.CreateCompactIntBuilder(0, containInvalidValues ? rowCount : rowCount - 1, false);

            // Running position in rowIndexes, which is also the start offset of the next group.
            int currentMax = 0;
            // Invalid rows become group zero at offset 0, which is why ValueCount later subtracts
            // one and GetValueStartEnd shifts by one. For [1, -1, 0, 1] this gives rowIndexes [1,
            // 2, 0, 3] and offsets [0, 1, 2].
            if (containInvalidValues)
            {
                rowIndexes.Add(invalidRows);
                currentMax += invalidRows.Count;
                offsets.Add(0);
            }
            for (int i = 0; i < uniqueCount; i++)
            {
                List<int> valueToRowsEntry = lists[i];
                foreach (int rowIndex in valueToRowsEntry)
                {
                    rowIndexes.Add(rowIndex);
                }
                // The offset is recorded before the count is added, so it marks the group's start;
                // a group ends at the next offset, or at rowIndexes.Count for the last group.
                offsets.Add(currentMax);
                currentMax += valueToRowsEntry.Count;
            }

            DataBuffer<int> resultRowIndexes = rowIndexes.Build();
            DataBuffer<int> resultOffsets = offsets.Build();
            valueToRow = new OffsetValueToRow(resultRowIndexes, resultOffsets, containInvalidValues);
        }

        /// <summary>
        /// Creates the valueToRow member as an OffsetValueToRow instance.
        /// </summary>
        private void CreateOffsetsForAllValues(List<List<int>> lists, DataBuffer<int> invalidRows, int maxValueIndex, int rowCount)
        {
            DataBufferBuilder<int> rowIndexes = DataBufferBuilder<int>.CreateCompactIntBuilder(0, rowCount - 1, false);
            DataBufferBuilder<int> offsets = DataBufferBuilder<int>.CreateCompactIntBuilder(0, containInvalidValues ? rowCount : rowCount - 1, false);

            int currentMax = 0;
            if (containInvalidValues)
            {
                rowIndexes.Add(invalidRows);
                currentMax += invalidRows.Count;
                offsets.Add(0);
            }
            // Inclusive bound over every index, gaps included. For [0, 2, 2], lists is [[0], null,
            // [1, 2]], giving rowIndexes [0, 1, 2] and offsets [0, 1, 1]. Value 1 then has start 1
            // and end 1, an empty group.
            for (int i = 0; i <= maxValueIndex; i++)
            {
                List<int> valueToRowsEntry = lists[i];
                if (valueToRowsEntry != null)
                {
                    foreach (int rowIndex in valueToRowsEntry)
                    {
                        rowIndexes.Add(rowIndex);
                    }
                }
                offsets.Add(currentMax);
                currentMax += valueToRowsEntry != null ? valueToRowsEntry.Count : 0;
            }

            DataBuffer<int> resultRowIndexes = rowIndexes.Build();
            DataBuffer<int> resultOffsets = offsets.Build();
            valueToRow = new OffsetValueToRow(resultRowIndexes, resultOffsets, containInvalidValues);
        }

        #endregion

        #region Disposable

        private bool disposed;

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// The disposed flag turns repeated calls into no-ops; disposing releases both the
        /// row-to-value and value-to-row parts.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    rowToValue.Dispose();
                    valueToRow.Dispose();
                }
                disposed = true;
            }
        }

        #endregion

        /// <summary>
        /// In every construction path this equals the largest value index plus one, with unused gap
        /// indexes included. Empty input gives 0.
        /// </summary>
        private int ValueCount { get { return valueToRow.ValueCount; } }

        #region ValueMap members

        /// <summary>
        /// The number of entries in the vector 
        /// </summary>
        public override int RowCount
        {
            get { return valueToRow.RowCount; }
        }

        /// <summary>
        /// Returns the value index of an entry in the vector
        /// The valueindex can be used to e.g. get the value for that row using ValueLookupMethod.GetValue(valueIndex) and 
        /// to compare similarity over a large set of values using similarity caches
        /// </summary>
        public override int GetValueIndex(int rowIndex)
        {
            // The buffer-backed implementation returns -1 both for invalid rows and for row
            // indexes outside the range.
            return rowToValue[rowIndex];
        }

        /// <summary>
        /// Retrieves all value indexes for a range of row indexes.
        /// </summary>
        /// <param name="start">The first index</param>
        /// <param name="end">The last index</param>
        /// <param name="valueIndexes">A buffer with valueIndexes. Must have a capacity for at least end - start + 1 entries</param>
        internal override void GetValueIndexes(int start, int end, int[] valueIndexes)
        {
            // Checks the range against the row count and the target array's length before copying
            // values out of the row-to-value buffer.
            ValidateGetValuesArguments(start, end, valueIndexes, RowCount);
            rowToValue.GetValueIndexes(start, end, valueIndexes);
        }

        /// <summary>
        /// start and end are both inclusive. For start 2 and end 4, the array needs at least 3
        /// slots and end must be below maxCount.
        /// </summary>
        internal static void ValidateGetValuesArguments(int start, int end, IList valueIndexes, int maxCount)
        {
            if (valueIndexes == null) throw new ArgumentException("Attempt to retrieve values from GetValues with argument equal to null");
            if (end < start) throw new ArgumentException("Stop is smaller than start.");
            if (start < 0) throw new ArgumentException("Start is less than zero.");
            if (end >= maxCount) throw new ArgumentException("Stop is greater than or equal to count.");
            if (valueIndexes.Count < ((end - start) + 1)) throw new ArgumentException("Attempt to retrieve more values from GetValues than can be stored in result array");
        }

        /// <summary>
        /// Returns the IndexSet of value indexes for the given rowIndexSet.
        /// </summary>
        public override IndexSet GetValueIndexes(IndexSet rowIndexSet)
        {
            Robustness.ValidateArgumentNotNull("rowIndexSet", rowIndexSet);
            if (rowIndexSet.Capacity != RowCount)
            {
                throw new ArgumentException("Row IndexSet capacity is not the same as the number of rows in the ValueMap.");
            }

            // The result has one slot per value index.
            IndexSetBuilder valueIndexSetBuilder = new IndexSetBuilder(ValueCount);

            // With the IndexSet layout there are fewer than 32 values, so it runs one intersection
            // test per value instead of visiting every selected row.
            if ((valueToRow is IndexSetValueToRow))
            {
                for (int i = 0, count = ValueCount; i < count; i++)
                {
                    IndexSet currValueIndexes = valueToRow.GetRowIndexes(i);
                    if (rowIndexSet.Intersects(currValueIndexes))
                    {
                        valueIndexSetBuilder.AddIndex(i);
                    }
                }
            }
            else
            {
                // Otherwise it reads the value index of each selected row, skips -1 entries, and
                // stops once every value is present, since further rows cannot add anything.
                foreach (int unusedDummy in rowToValue.EnumerateForwards(rowIndexSet))
                {
                    if (unusedDummy >= 0)
                    {
                        valueIndexSetBuilder.AddIndex(unusedDummy);
                    }
                    if (valueIndexSetBuilder.IsFull)
                    {
                        break;
                    }
                }
            }

            return valueIndexSetBuilder.Build();
        }

        /// <summary>
        /// Gathers the rows of all values in the set; the value-to-row part checks that the set's
        /// capacity equals the value count.
        /// </summary>
        public override IndexSet GetRowIndexes(IndexSet valueIndexSet)
        {
            return (valueToRow.GetRowIndexes(valueIndexSet));
        }

        /// <summary>
        /// An out-of-range value index yields an empty row set instead of an exception.
        /// </summary>
        public override IndexSet GetRowIndexes(int valueIndex)
        {
            return (valueToRow.GetRowIndexes(valueIndex));
        }

        #endregion

        #region IRowIndexMap members

        /// <summary>
        /// In the IRowIndexMap view, rows are base rows and value indexes are derived rows.
        /// </summary>
        public int BaseRowCount { get { return RowCount; } }

        /// <summary>
        /// Returns the lowest row holding that value, or -1 when the value is out of range or has
        /// no rows.
        /// </summary>
        public int GetBaseRowIndex(int derivedRowIndex)
        {
            return valueToRow.GetRowIndex(derivedRowIndex);
        }

        public IndexSet GetBaseRowIndexes(int derivedRowIndex)
        {
            return GetRowIndexes(derivedRowIndex);
        }

        public IndexSet GetBaseRowIndexes(IndexSet derivedIndexSet)
        {
            return GetRowIndexes(derivedIndexSet);
        }

        public int DerivedRowCount { get { return ValueCount; } }

        /// <summary>
        /// Returns -1 for an invalid row or a row index out of range.
        /// </summary>
        public int GetDerivedRowIndex(int baseRowIndex)
        {
            return rowToValue[baseRowIndex];
        }

        public IndexSet GetDerivedRowIndexes(int baseRowIndex)
        {
            // The result has one slot per value and holds at most the one value of the given row;
            // an invalid row yields an empty set.
            IndexSet valueIndexes = new IndexSet(ValueCount, false);
            int valueIndex = GetValueIndex(baseRowIndex);
            if (valueIndex != -1)
            {
                valueIndexes.AddIndex(valueIndex);
            }
            return valueIndexes;
        }

        public IndexSet GetDerivedRowIndexes(IndexSet baseIndexSet)
        {
            return GetValueIndexes(baseIndexSet);
        }

        #endregion

        #region IDataCacheValueType Members

        /// <summary>
        /// Reads the three fields stored by GetObjectData under the same keys; the base constructor
        /// restores the base part.
        /// </summary>
        private IndexMap(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            containInvalidValues = info.GetBoolean("ContainInvalidValues");
            valueToRow = (ValueToRow)info.GetValue("ValueToRow", typeof(ValueToRow));
            rowToValue = (RowToValue)info.GetValue("RowToValue", typeof(RowToValue));
        }

        /// <summary>
        /// Stores both direction parts and the invalid flag after the base data, together with
        /// fixed major and minor persistence numbers.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("RowToValue", rowToValue);
            info.AddValue("ValueToRow", valueToRow);
            info.AddValue("ContainInvalidValues", containInvalidValues);
            info.AddValue("PersistenceVersionMajor", 4);
            info.AddValue("PersistenceVersionMinor", 0);
        }

        /// <summary>
        /// Fixed size of this object alone; SizeWithChildrenCore adds the sizes of both parts.
        /// </summary>
        protected override int ByteSizeCore { get { return 10; } }

        protected override bool ImmutableCore { get { return true; } }

        protected override int SizeWithChildrenCore
        {
            get
            {
                // A missing part adds zero to the total.
                return ByteSizeCore + (rowToValue == null ? 0 : ((IDataCacheValueType)rowToValue).SizeWithChildren)
                    + (valueToRow == null ? 0 : ((IDataCacheValueType)valueToRow).SizeWithChildren);
            }
        }

        #region Serializable ValueToRow implementation

        /// <summary>
        /// Common base for the two value-to-row layouts. It holds the invalid-group flag and maps
        /// the IDataCacheValueType and IDisposable members onto protected abstract members that
        /// subclasses implement.
        /// </summary>
        [Serializable]
        [PersistenceVersion(6, 0)]
        private abstract class ValueToRow : IDataCacheValueType, IDisposable, ISerializable
        {
            readonly bool containsInvalidValues;

            public abstract int RowCount { get; }
            public abstract int ValueCount { get; }
            public abstract IndexSet GetRowIndexes(IndexSet valueIndexSet);
            public abstract IndexSet GetRowIndexes(int valueIndex);
            public abstract int GetRowIndex(int valueIndex);
            protected abstract void Dispose(bool disposing);
            protected abstract int ByteSizeCore { get; }
            protected abstract bool ImmutableCore { get; }
            protected abstract int SizeWithChildrenCore { get; }

            protected ValueToRow(bool containsInvalidValues)
            {
                this.containsInvalidValues = containsInvalidValues;
            }
            protected bool ContainsInvalidValues { get { return containsInvalidValues; } }
            public void Dispose()
            {
                Dispose(true);
            }

            int IDataCacheValueType.ByteSize { get { return ByteSizeCore; } }
            bool IDataCacheValueType.Immutable { get { return ImmutableCore; } }
            int IDataCacheValueType.SizeWithChildren { get { return SizeWithChildrenCore; } }

            /// <summary>
            /// Reads the flag under the same key that GetObjectData below writes.
            /// </summary>
            protected ValueToRow(SerializationInfo info, StreamingContext context)
            {
                this.containsInvalidValues = info.GetBoolean("ContainsInvalidValues");
            }
            public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                info.AddValue("ContainsInvalidValues", containsInvalidValues);
                info.AddValue("Major", 4);
                info.AddValue("Minor", 0);
            }
        }

        /// <summary>
        /// Layout holding one IndexSet per value plus one for the invalid rows, every set with
        /// capacity equal to the row count.
        /// </summary>
        [Serializable]
        [PersistenceVersion(6, 0)]
        private sealed class IndexSetValueToRow : ValueToRow
        {
            private IndexSet[] valueToRow;
            private IndexSet invalidRows;

            public IndexSetValueToRow(List<IndexSet> valueToRow, IndexSet invalidRows, bool containsInvalidValues)
                : base(containsInvalidValues)
            {
                // The list is copied into an array, and every stored set, plus the invalid set, is
                // marked read-only.
                this.valueToRow = valueToRow.ToArray();
                this.invalidRows = invalidRows;
                this.invalidRows.SetReadOnly();
                for (int i = 0; i < valueToRow.Count; i++)
                {
                    IndexSet currValueIndexes = this.valueToRow[i];
                    currValueIndexes.SetReadOnly();
                    this.valueToRow[i] = currValueIndexes;
                }
            }

            /// <summary>
            /// The invalid set was built with the row count as its capacity.
            /// </summary>
            public override int RowCount { get { return invalidRows.Capacity; } }
            public override int ValueCount { get { return valueToRow.Length; } }
            public override IndexSet GetRowIndexes(IndexSet valueIndexSet)
            {
                if (valueIndexSet.Capacity != ValueCount)
                {
                    throw ExceptionHelper.Argument("ValueIndexSet capacity is not the same as the number of unique values in the ValueMap.");
                }

                IndexSet result = new IndexSet(RowCount, false);
                bool complement = false;

                // When more than half the values are selected, it visits only the unselected ones.
                // With 10 values and 8 selected, it ORs the rows of 2 values, then inverts.
                // Invalid rows belong to no value but the inversion would include them, so they
                // are subtracted.
                if (valueIndexSet.Count > valueIndexSet.Capacity / 2)
                {
                    complement = true;
                    valueIndexSet = IndexSet.Not(valueIndexSet);
                }

                foreach (int valueIndex in valueIndexSet)
                {
                    result.Or(valueToRow[valueIndex]);
                }

                if (complement)
                {
                    result = result.Not().Subtract(invalidRows);
                }

                return result;
            }

            /// <summary>
            /// Returns the lowest row of the value, or -1 when the index is out of range or the
            /// value has no rows.
            /// </summary>
            public override int GetRowIndex(int valueIndex)
            {
                if (valueIndex < 0 || valueIndex >= ValueCount)
                {
                    return -1;
                }

                IndexSet indexesPerValue = valueToRow[valueIndex];
                if (indexesPerValue.Count == 0)
                {
                    return -1;
                }

                return indexesPerValue.First;
            }

            public override IndexSet GetRowIndexes(int valueIndex)
            {
                if (valueIndex < 0 || valueIndex >= ValueCount)
                {
                    return new IndexSet(RowCount, false);
                }

                // Returns Clone() of the stored read-only set rather than the set itself.
                return valueToRow[valueIndex].Clone();
            }

            /// <summary>
            /// Nothing to release; the sets are left to the garbage collector.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
            }

            private IndexSetValueToRow(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
                // Paired with GetObjectData: a DeserializationContext reads the sets from an
                // embedded resource stream; any other context reads the byte array stored under
                // IndexSetsBuffer.
                if (context.Context is DeserializationContext)
                {
                    using (Stream stream = ((EmbeddedResource)info.GetValue("IndexSets", typeof(EmbeddedResource))).OpenRead())
                    {
                        Read(stream);
                    }
                }
                else
                {
                    using (MemoryStream memory = new MemoryStream((byte[])info.GetValue("IndexSetsBuffer", typeof(byte[])), false))
                    {
                        Read(memory);
                    }
                }
            }

            public override void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                base.GetObjectData(info, context);
                if (context.Context is SerializationContext)
                {
                    // Write is handed to the resource as a callback instead of being called here,
                    // and the resource gets a fresh GUID string as its name.
                    EmbeddedResource embedded = new EmbeddedResource(Guid.NewGuid().ToString(), Write, null);
                    info.AddValue("IndexSets", embedded, typeof(EmbeddedResource));
                }
                else
                {
                    using (MemoryStream memory = new MemoryStream())
                    {
                        Write(memory);
                        memory.Flush();
                        // GetBuffer can return more bytes than were written, because it exposes
                        // the stream's unused capacity. Read stops after the count-prefixed sets,
                        // so the trailing bytes are never read.
                        byte[] buffer = memory.GetBuffer();
                        info.AddValue("IndexSetsBuffer", buffer, typeof(byte[]));
                    }
                }
            }

            private void Read(Stream stream)
            {
                // Stream format: a 4-byte set count from BitConverter in the machine's byte order,
                // then each value set via IndexSet.Read, then the invalid-row set. It must match
                // Write exactly.
                byte[] header = new byte[4];
                if (stream.Read(header, 0, 4) != 4) { throw ExceptionHelper.InvalidOperation("Invalid state for IndexMap serialized storage."); }
                int cnt = BitConverter.ToInt32(header, 0);

                valueToRow = new IndexSet[cnt];
                // Placeholder only; the last step of this method replaces it with the set read
                // from the stream.
                invalidRows = new IndexSet();

                for (int i = 0; i < cnt; i++)
                {
                    // Readers are not disposed, because disposing a BinaryReader closes the shared
                    // stream by default and later reads would fail.
                    BinaryReader br = new BinaryReader(stream, Encoding.UTF8);
                    IndexSet indexes = IndexSet.Read(br);
                    valueToRow[i] = indexes;
                }

                BinaryReader br2 = new BinaryReader(stream, Encoding.UTF8);
                invalidRows = IndexSet.Read(br2);
            }

            private void Write(Stream stream)
            {
                stream.Write(BitConverter.GetBytes(valueToRow.Length), 0, 4);

                foreach (IndexSet indexes in valueToRow)
                {
                    // Each writer is flushed but not disposed, so the shared stream stays open for
                    // the next set and for the caller.
                    BinaryWriter wr = new BinaryWriter(stream, Encoding.UTF8);
                    indexes.Write(wr);
                    wr.Flush();
                }

                {
                    BinaryWriter wr = new BinaryWriter(stream, Encoding.UTF8);
                    invalidRows.Write(wr);
                    wr.Flush();
                }
            }

            protected override int ByteSizeCore { get { return 8; } }
            protected override bool ImmutableCore
            {
                get
                {
                    // Immutable only when the invalid set and every value set are immutable; a
                    // null set counts as immutable.
                    bool res = invalidRows == null || ((IDataCacheValueType)invalidRows).Immutable;
                    foreach (IndexSet index in valueToRow)
                    {
                        res &= index == null || ((IDataCacheValueType)index).Immutable;
                    }
                    return res;
                }
            }
            protected override int SizeWithChildrenCore
            {
                get
                {
                    // Sums the fixed own size, the invalid set and every value set; null sets add
                    // zero.
                    int res = ByteSizeCore;
                    res += invalidRows == null ? 0 : ((IDataCacheValueType)invalidRows).SizeWithChildren;

                    foreach (IndexSet index in valueToRow)
                    {
                        res += index == null ? 0 : ((IDataCacheValueType)index).SizeWithChildren;
                    }

                    return res;
                }
            }
        }

        /// <summary>
        /// Layout holding every row exactly once in rowIndexes, grouped by value with the invalid
        /// group first when present and each group ascending, and offsets holding the start
        /// position of each group.
        /// </summary>
        [Serializable]
        [PersistenceVersion(6, 0)]
        private sealed class OffsetValueToRow : ValueToRow
        {
            private DataBuffer<int> rowIndexes;
            private DataBuffer<int> offsets;

            public OffsetValueToRow(DataBuffer<int> rowIndexes, DataBuffer<int> offsets, bool containsInvalidValues)
                : base(containsInvalidValues)
            {
                this.rowIndexes = rowIndexes;
                this.offsets = offsets;
            }

            /// <summary>
            /// Builds an IndexSetValueToRow with the same content: a clone of each value's row set,
            /// and an invalid-row set derived from a full row set with the invalid group removed,
            /// then Not called on it.
            /// </summary>
            public ValueToRow ConvertToIndexSetValueToRow(RowToValue rowToValue)
            {
                List<IndexSet> lis = new List<IndexSet>();
                for (int i = 0, count = ValueCount; i < count; i++)
                {
                    lis.Add(GetRowIndexes(i).Clone());
                }

                IndexSet invalidRowIndexes = new IndexSet(rowToValue.RowCount, true);
                RemoveInvalidRowIndexes(invalidRowIndexes);
                invalidRowIndexes.Not();

                return new IndexSetValueToRow(lis, invalidRowIndexes, ContainsInvalidValues);
            }

            /// <summary>
            /// Every row appears exactly once in rowIndexes, so its length is the row count.
            /// </summary>
            public override int RowCount { get { return rowIndexes.Count; } }
            /// <summary>
            /// When an invalid group exists, one offset slot belongs to it rather than to a value.
            /// </summary>
            public override int ValueCount { get { return ContainsInvalidValues ? offsets.Count - 1 : offsets.Count; } }

            public override IndexSet GetRowIndexes(IndexSet valueIndexSet)
            {
                // Throws on a null set, and on a set whose capacity differs from the value count.
                Robustness.ValidateArgumentNotNull("valueIndexSet", valueIndexSet);
                if (valueIndexSet.Capacity != ValueCount)
                {
                    throw new ArgumentException("ValueIndexSet capacity is not the same as the number of unique values in the ValueMap.");
                }

                IndexSet rowIndexSet = new IndexSet(this.RowCount, false);

                // The empty and full cases skip the grouping work; a full selection still excludes
                // invalid rows.
                if (valueIndexSet.IsEmpty)
                {
                    return rowIndexSet;
                }

                if (valueIndexSet.IsFull)
                {
                    rowIndexSet.Fill();
                    RemoveInvalidRowIndexes(rowIndexSet);
                    return rowIndexSet;
                }

                bool removeIndexes = false;

                // For large sets of |valueIndexSet|, it is more efficient to take the complement, when the IndexSet
                // conversions are removed.
                // Since we will take the complement later on, we initialize |rowIndexSet| to all rows.
                if ((double)valueIndexSet.Count / (double)valueIndexSet.Capacity > 0.5)
                {
                    // Example: with 6 of 10 values selected, it walks the 4 unselected values and
                    // removes their rows from the full set of valid rows.
                    valueIndexSet = new IndexSet(valueIndexSet).Not();
                    rowIndexSet.Fill();
                    RemoveInvalidRowIndexes(rowIndexSet);
                    removeIndexes = true;
                }

                // Consecutive value indexes have adjacent groups in rowIndexes, so each run of
                // consecutive indexes maps to one contiguous slice. The set {2, 3, 4, 7} makes two
                // slice calls: 2..4 and 7..7.
                int firstValueIndex = -1;
                int lastValueIndex = -1;
                int rangeLength = 0;

                foreach (int valueIndex in valueIndexSet)
                {
                    if (rangeLength == 0) // Initialization of first range
                    {
                        firstValueIndex = valueIndex;
                        lastValueIndex = valueIndex;
                        rangeLength = 1;
                    }
                    // If the valueIndex is next to the last one in the range.
                    else if (valueIndex - lastValueIndex == 1)
                    {
                        lastValueIndex = valueIndex;
                        rangeLength++;
                    }
                    else // We have a disjunct range
                    {
                        RowIndexesForValueRange(rowIndexSet, removeIndexes, firstValueIndex, lastValueIndex);
                        firstValueIndex = valueIndex;
                        lastValueIndex = valueIndex;
                        rangeLength = 1;
                    }
                }

                // The loop flushes a run only when a gap appears, so the last run is handled here.
                if (rangeLength > 0)
                {
                    RowIndexesForValueRange(rowIndexSet, removeIndexes, firstValueIndex, lastValueIndex);
                }

                return rowIndexSet;
            }

            public override IndexSet GetRowIndexes(int valueIndex)
            {
                // An out-of-range value index gives an empty set with one slot per row.
                if (valueIndex < 0 || valueIndex >= ValueCount)
                {
                    return new IndexSet(RowCount, false);
                }

                IndexSetBuilder rowIndexSetBuilder = new IndexSetBuilder(RowCount);
                RowIndexSetForValueIndex(valueIndex, ref rowIndexSetBuilder);
                return rowIndexSetBuilder.Build();
            }

            public override int GetRowIndex(int valueIndex)
            {
                // With an invalid group, offsets.Count - 1 equals ValueCount, the first index past
                // the valid values. The following bounds check compares only against
                // offsets.Count, so this case needs its own test.
                if (ContainsInvalidValues && valueIndex == offsets.Count - 1)
                {
                    return -1;
                }

                if (valueIndex < 0 || valueIndex >= offsets.Count)
                {
                    return -1;
                }
                
                int start, end;
                GetValueStartEnd(valueIndex, out start, out end);

                // An empty group, such as a gap value, has start equal to end.
                if (0 >= end - start)
                {
                    return -1;
                }

                // Groups are ascending, so the first entry is the lowest row.
                return rowIndexes[start];
            }

            /// <summary>
            /// The end it returns is exclusive. With offsets [0, 1, 2] and rowIndexes [1, 2, 0, 3],
            /// value 1 maps to slot 2, giving start 2 and end 4, since the last group ends at
            /// rowIndexes.Count.
            /// </summary>
            private void GetValueStartEnd(int valueIndex, out int start, out int end)
            {
                // Need to add one if the offset array contains the invalid row values.
                int ind = ContainsInvalidValues ? valueIndex + 1 : valueIndex;
                start = offsets[ind];
                end = (((ind + 1) == offsets.Count) ? rowIndexes.Count : offsets[ind + 1]);
            }

            private void RowIndexSetForValueIndex(int valueIndex, ref IndexSetBuilder rowIndexSetBuilder)
            {
                int start;
                int end;
                GetValueStartEnd(valueIndex, out start, out end);

                // The end is made inclusive for Enumerate(start, end); an empty group then has end
                // < start and is skipped.
                end--;
                if (end < start || end >= rowIndexes.Count)
                {
                    return;
                }

                rowIndexSetBuilder.AddIndexes(rowIndexes.Enumerate(start, end));
            }

            private void RowIndexesForValueRange(IndexSet indexSet, bool removeIndexes, int firstValueIndex, int lastValueIndex)
            {
                int start;
                int end;
                // For a multi-value run, the slice starts at the first value's group and ends at
                // the last value's group; the groups in between lie inside that slice.
                if (lastValueIndex - firstValueIndex > 0)
                {
                    int dummyStart1, dummyEnd1, dummyStart2;
                    GetValueStartEnd(firstValueIndex, out dummyStart1, out dummyEnd1);
                    GetValueStartEnd(lastValueIndex, out dummyStart2, out end);
                    start = dummyStart1;
                }
                else
                {
                    GetValueStartEnd(firstValueIndex, out start, out end);
                }

                end--;

                // The valueIndex is the last one.
                if (end >= rowIndexes.Count)
                {
                    // Keeps the inclusive end inside the buffer.
                    end = rowIndexes.Count - 1;
                }

                if (start > end)
                {
                    return;
                }

                // Removal mode is used when the caller took the complement and started from all
                // valid rows.
                if (removeIndexes)
                {
                    foreach (int rowIndex in rowIndexes.Enumerate(start, end))
                    {
                        indexSet.RemoveIndex(rowIndex);
                    }
                }
                else
                {
                    indexSet.AddIndexes(rowIndexes.Enumerate(start, end));
                }
            }

            private void RemoveInvalidRowIndexes(IndexSet indexSet)
            {
                // The invalid group is the slice from offsets[0] to offsets[1] - 1, or the whole
                // of rowIndexes when offsets holds only the invalid entry. The RowCount check
                // skips an empty buffer.
                if (ContainsInvalidValues && RowCount > 0)
                {
                    int start = offsets[0];
                    int end = (1 == offsets.Count ? rowIndexes.Count - 1 : offsets[1] - 1);

                    foreach (int rowIndex in rowIndexes.Enumerate(start, end))
                    {
                        indexSet.RemoveIndex(rowIndex);
                    }
                }
            }

            /// <summary>
            /// References are set to null after disposal, so a second call skips the buffers.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    if (rowIndexes != null)
                    {
                        rowIndexes.Dispose();
                        rowIndexes = null;
                    }
                    if (offsets != null)
                    {
                        offsets.Dispose();
                        offsets = null;
                    }
                }
            }

            /// <summary>
            /// The base constructor restores the invalid flag; this one restores the two buffers
            /// under the keys GetObjectData uses.
            /// </summary>
            private OffsetValueToRow(SerializationInfo info, StreamingContext context) : base(info, context)
            {
                rowIndexes = (DataBuffer<int>)info.GetValue("RowIndexes", typeof(DataBuffer<int>));
                offsets = (DataBuffer<int>)info.GetValue("Offsets", typeof(DataBuffer<int>));
            }
            public override void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                info.AddValue("RowIndexes", rowIndexes);
                info.AddValue("Offsets", offsets);
                base.GetObjectData(info, context);
            }
            protected override int ByteSizeCore { get { return 8; } }

            protected override bool ImmutableCore
            {
                // Combines 0/1 flags with bitwise AND, so the result is true only when each buffer
                // is null or immutable.
                get { return (1 & (rowIndexes == null || ((IDataCacheValueType)rowIndexes).Immutable ? 1 : 0) & (offsets == null || ((IDataCacheValueType)offsets).Immutable ? 1 : 0)) != 0; }
            }

            protected override int SizeWithChildrenCore
            {
                get
                {
                    return ByteSizeCore + (rowIndexes == null ? 0 : ((IDataCacheValueType)rowIndexes).SizeWithChildren)
                    + (offsets == null ? 0 : ((IDataCacheValueType)offsets).SizeWithChildren);
                }
            }
        }
        #endregion

        #region Serializable RowToValue implementation

        /// <summary>
        /// Abstraction over the row-to-value direction: indexed lookup, copying a range into an
        /// array, and enumeration over all rows or over a selected row set.
        /// </summary>
        [Serializable]
        [PersistenceVersion(6, 0)]
        private abstract class RowToValue : IDataCacheValueType, IDisposable, ISerializable, IEnumerable<int>
        {
            #region IEnumerable<int>

            public abstract int RowCount { get; }
            public abstract int this[int rowIndex] { get; }
            public abstract void GetValueIndexes(int start, int end, int[] valueIndexes);
            public abstract IEnumerable<int> EnumerateForwards(IndexSet rowIndexes);

            protected abstract void Dispose(bool disposing);
            public abstract IEnumerator<int> GetEnumerator();

            #endregion

            #region IDataCacheValueType

            protected abstract int ByteSizeCore { get; }
            protected abstract bool ImmutableCore { get; }
            protected abstract int SizeWithChildrenCore { get; }
            int IDataCacheValueType.ByteSize { get { return ByteSizeCore; } }
            bool IDataCacheValueType.Immutable { get { return ImmutableCore; } }
            int IDataCacheValueType.SizeWithChildren { get { return SizeWithChildrenCore; } }
            #endregion

            #region ISerializable

            protected RowToValue()
            {
            }

            protected RowToValue(SerializationInfo info, StreamingContext context)
            {
            }

            /// <summary>
            /// Subclasses add their own fields and then call this method to add the fixed major and
            /// minor numbers.
            /// </summary>
            protected virtual void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                info.AddValue("Major", 4);
                info.AddValue("Minor", 0);
            }

            /// <summary>
            /// The explicit interface member forwards to the protected virtual method, so
            /// subclasses customise serialization by overriding it.
            /// </summary>
            void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
            {
                GetObjectData(info, context);
            }

            #endregion

            #region IDisposable

            public void Dispose()
            {
                Dispose(true);
            }

            #endregion

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }

        /// <summary>
        /// Row-to-value part stored as one buffer entry per row, holding the value index or -1.
        /// </summary>
        [Serializable]
        [PersistenceVersion(6, 0)]
        private sealed class BufferRowToValue : RowToValue
        {
            private DataBuffer<int> rowToValue;

            public BufferRowToValue(DataBuffer<int> rowToValue)
            {
                this.rowToValue = rowToValue;
            }

            #region IEnumerable<int> Members

            public override int RowCount { get { return rowToValue.Count; } }
            public override int this[int rowIndex]
            {
                get
                {
                    // Out-of-range rows return -1, the same result as invalid rows, so callers
                    // cannot tell the two apart.
                    if (rowIndex < 0 || rowIndex >= RowCount)
                    {
                        return -1;
                    }

                    return rowToValue[rowIndex];
                }
            }

            public override void GetValueIndexes(int start, int end, int[] valueIndexes)
            {
                // No argument checks here; IndexMap.GetValueIndexes validates the range before
                // calling this.
                rowToValue.GetValues(start, end, valueIndexes);
            }

            public override IEnumerable<int> EnumerateForwards(IndexSet rowIndexes)
            {
                return rowToValue.EnumerateForwards(rowIndexes);
            }

            public override IEnumerator<int> GetEnumerator()
            {
                return rowToValue.GetEnumerator();
            }

            #endregion

            private BufferRowToValue(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
                rowToValue = (DataBuffer<int>)info.GetValue("RowToValue", typeof(DataBuffer<int>));
            }

            protected override void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                info.AddValue("RowToValue", rowToValue);
                base.GetObjectData(info, context);
            }

            /// <summary>
            /// References are set to null after disposal, so a second call skips the buffer.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    if (rowToValue != null)
                    {
                        rowToValue.Dispose();
                        rowToValue = null;
                    }
                }
            }

            protected override int ByteSizeCore { get { return 4; } }
            protected override bool ImmutableCore { get { return rowToValue == null || ((IDataCacheValueType)rowToValue).Immutable; } }
            /// <summary>
            /// Adds the buffer's size to the fixed own size; a null buffer adds zero.
            /// </summary>
            protected override int SizeWithChildrenCore
            {
                get { return ByteSizeCore + (rowToValue == null ? 0 : ((IDataCacheValueType)rowToValue).SizeWithChildren); }
            }
        }
        #endregion
        #endregion
    }
}
