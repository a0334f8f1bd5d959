using System;
using System.Collections;
using System.Collections.Generic;

using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Framework.Scripting;

namespace Elteno.Dxp.Data
{
    /// <summary>
    /// Provides the row values of a cached data column through <see cref="DataValueCollection"/>.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class CachedDataValueCollection : DataValueCollection
    {
        private readonly CxxDataColumn implColumn;

        public CachedDataValueCollection(CxxDataColumn column)
        {
            Robustness.ValidateArgumentNotNull("column", column);
            this.implColumn = column;
        }

        public override DataType DataType
        {
            get { return this.implColumn.Properties.DataType; }
        }

        public override IndexSet InvalidRows
        {
			// Computed from the column at each call, so the set reflects the column's current
			// rows.
			get { return this.implColumn.InternalRowValues.ObsoleteInvalidValues(); }
        }

        public override IndexSet ValidRows
        {
			get { return this.implColumn.InternalRowValues.ObsoleteValidValues(); }
        }

        public override IComparer Comparer
        {
            get { return this.implColumn.Properties.Comparer; }
        }

        public override IDataFormatter Formatter
        {
            get { return this.implColumn.Properties.Formatter; }
        }

        public override int Count
        {
			get { return this.implColumn.InternalRowValues.Count; }
        }

        [Obsolete("For performance reasons use a DataValueCursor instead. See DataValueCursor.Create and DataTable.GetRows.")]
        public override bool IsInvalid(int rowIndex)
        {
            // The index is checked against Count before the column is touched, so an out-of-range
            // row fails here as an argument error.
            Robustness.ValidateArgumentIndex("rowIndex", this.Count, rowIndex);
			return this.implColumn.InternalRowValues.IsInvalid(rowIndex);
        }

		[Obsolete("For performance reasons use a DataValueCursor instead. See DataValueCursor.Create and DataTable.GetRows.")]
		public override DataValue GetValue(int rowIndex)
		{
			Robustness.ValidateArgumentIndex("rowIndex", this.Count, rowIndex);
			return this.implColumn.InternalRowValues.GetDataValue(rowIndex);
		}

        [Obsolete("For performance reasons use a numeric DataValueCursor instead. See DataValueCursor.CreateNumeric and DataTable.GetRows.")]
        public override DataValue<double> GetNumericValue(int rowIndex)
        {
            Robustness.ValidateArgumentIndex("rowIndex", this.Count, rowIndex);
			return implColumn.GetNumericValue(rowIndex);
        }

		/// <summary>
        /// Gets the formatted value of the row with the specified index.
        /// </summary>
        [Obsolete("For performance reasons use a formatted DataValueCursor instead. See DataValueCursor.CreateFormatted and DataTable.GetRows.")]
        public override string GetFormattedValue(int rowIndex, IDataFormatter formatter)
        {
            Robustness.ValidateArgumentIndex("rowIndex", this.Count, rowIndex);
            Robustness.ValidateArgumentNotNull("formatter", formatter);

			// Invalid rows never reach Format; they go through FormatInvalid with a null argument.
			if (this.implColumn.InternalRowValues.IsInvalid(rowIndex))
            {
                return formatter.FormatInvalid(null);
            }
            else
            {
                return formatter.Format(this.implColumn.InternalRowValues[rowIndex]);
            }
        }

        public override DataValue GetMaxValue(IEnumerable<int> rowIndexes)
        {
            Robustness.ValidateArgumentNotNull("rowIndexes", rowIndexes);
            // The raw maximum is wrapped using the column's own data type.
            return DataValue.Create(this.implColumn.Properties.DataType, this.implColumn.FindMaxValuePublicAPI(this.ToIndexSet(rowIndexes)));
        }

        public override DataValue GetMinValue(IEnumerable<int> rowIndexes)
        {
            Robustness.ValidateArgumentNotNull("rowIndexes", rowIndexes);
            return DataValue.Create(this.implColumn.Properties.DataType, this.implColumn.FindMinValuePublicAPI(this.ToIndexSet(rowIndexes)));
        }

        public override DataValue<double> GetMaxNumericValue(IEnumerable<int> rowIndexes)
        {
            Robustness.ValidateArgumentNotNull("rowIndexes", rowIndexes);
            return this.implColumn.FindMaxNumericValue(ToIndexSet(rowIndexes));
        }

		/// <summary>
		///	Finds the numeric range of a specified set of valid rows.  In general, this is faster than finding the min and
		///	max values in two separate operations.
		/// </summary>
		/// <param name="rowIndexes">The rows to consider.</param>
		/// <returns>The numeric range.</returns>
		public override Range FindNumericRange(IndexSet rowIndexes)
		{
            Robustness.ValidateArgumentNotNull("rowIndexes", rowIndexes);
			return this.implColumn.FindNumericRange(rowIndexes);
		}

        /// <summary>
        /// Returns the valid rows whose numeric value lies strictly inside the range or within 10
        /// representable doubles of either end. When includeEmpty is true, the invalid rows are
        /// added as well.
        /// </summary>
        public override IndexSet FindRowsInNumericRange(Range range, bool includeEmpty)
        {
            using (Timing.BeginBlock("CachedDataValueCollection.FindRowsInNumericRange"))
            {
                //// This is unfortunately a linear search so we need to look at every single value.  I added some trivial checks for NaN 
                //// since the FindRowsInNumericRange(double, double, bool) implementation doesn't function well otherwise.  From some 
                //// profiling I noticed that we were spending quite a lot of time parsing the string values returned from cxx, and that
                //// led me to the conclusion that we can't use the cxx GetValue function inside a cursor like we have previously done.
                //// Instead we switched to the use of the more common cursor interface that to some extent only returns String pointers 
                //// that really don't need much processing in this situation.  We use a cursor only processing the valid rows and then
                //// we examine the double values in each of these rows.  When processing the values we need to check for rounding errors
                //// since there seems to be some anomalities in cxx when comparing max and min values.
                //// Another thing to note is that when comparing the double values we use double as precision for the comparison checks,
                //// and since we already had done the River code using the ObsoleteValidValues() IndexSet before doing the checks 
                //// in PerformInitialFilter, we also decided to add the IndexSet containing all the empty values afterwards instead
                //// of always using GetValueOrDefault().

                IndexSetBuilder matchedIndexSet = new IndexSetBuilder(this.Count);

                // Convert to long to get a binary-sortable representation.
                long bitPatternLow = BitConverter.DoubleToInt64Bits(range.Low);
                // Doubles are mapped onto longs so that integer order matches numeric order and
                // the difference counts the representable doubles between two values. Positive
                // doubles keep their bit pattern, and negative ones are mirrored below zero. For
                // example, -0.0 maps to 0, the same as +0.0.
                if (bitPatternLow < 0) //Get binary-sort order for negative values.
                {
                    bitPatternLow = Int64.MinValue - bitPatternLow;
                }

                long bitPatternHigh = BitConverter.DoubleToInt64Bits(range.High);
                if (bitPatternHigh < 0) //Get binary-sort order for negative values.
                {
                    bitPatternHigh = Int64.MinValue - bitPatternHigh;
                }

                double low = range.Low;
                double high = range.High;

                // The cursor is restricted to valid rows, so invalid values never reach the
                // comparison below.
                var builder = new DataRowCursorBuilder(implColumn.CursorContext);
                var numericCursor = builder.CreateNumeric(implColumn);
                builder.WhereValid(implColumn);
                var rowIndexCursor = builder.CreateRowIndex();
                IndexSet result;
                using (DataRowCursor2 cursor = builder.Build())
                {
                    while (cursor.MoveNext())
                    {
                        double current = numericCursor.CurrentValue;
                        // The strict comparison is false for NaN, so NaN rows only match through
                        // the tolerance check.
                        if (low < current && current < high)
                        {
                            matchedIndexSet.AddIndex(rowIndexCursor.CurrentValue);
                        }
                        else
                        {
                            //Check for possible rounding errors.
                            long bitPattern = BitConverter.DoubleToInt64Bits(current);
                            if (bitPattern < 0) //Get binary-sort order for negative values.
                            {
                                bitPattern = Int64.MinValue - bitPattern;
                            }
                            // A value is within tolerance when it is at most 10 representable
                            // doubles from Low or from High. For example, a value one step below
                            // High (difHigh = 1) is included.
                            long difLow = bitPatternLow - bitPattern;
                            long difHigh = bitPatternHigh - bitPattern;
                            if ((difLow <= 10 && difLow >= -10) || (difHigh <= 10 && difHigh >= -10))
                            {
                                matchedIndexSet.AddIndex(rowIndexCursor.CurrentValue);
                            }
                        }
                    }
                }

				result = matchedIndexSet.Build();

                // Invalid rows are merged in after the valid scan; with an empty invalid set the
                // Or is skipped.
                if (includeEmpty)
                {
					IndexSet invalidSet = implColumn.InternalRowValues.ObsoleteInvalidValues();

                    if (!invalidSet.IsEmpty)
                    {
                        result.Or(invalidSet);
                    }
                }

                return result;
            }
        }

        public override DataValue<double> GetMinNumericValue(IEnumerable<int> rowIndexes)
        {
            Robustness.ValidateArgumentNotNull("rowIndexes", rowIndexes);
            return this.implColumn.FindMinNumericValue(ToIndexSet(rowIndexes));
        }

        public override IEnumerator<DataValue> GetEnumerator()
        {
			// The wrapper is registered with the script context so the underlying enumerator is
			// disposed if the script is canceled before it finishes.
			var enumeratorWrapper = new EnumeratorWrapper(this.implColumn.GetRowValuesPublicAPI());

            // Scripts can be canceled, forcing all sorts of side effects
            // so make sure that all script local resources (such as streams
            // we haven't read yet) get released.
			ScriptExecutionContext.AddDisposable(enumeratorWrapper);
			return enumeratorWrapper;
        }

        internal override HashValue GetHashValue()
        {
            return this.implColumn.GetHashValue();
        }

        internal override HashValue GetHashValuePre50()
        {
            return this.implColumn.GetHashValuePre50();
        }

        /// <summary>
        /// An argument that is already an IndexSet is reused as is; any other sequence is copied
        /// into a new set sized to Count.
        /// </summary>
        private IndexSet ToIndexSet(IEnumerable<int> values)
        {
            IndexSet rowIndexSet = values as IndexSet;

            if (null == rowIndexSet)
            {
                IndexSetBuilder builder = new IndexSetBuilder(this.Count);
                builder.AddIndexes(values);
                rowIndexSet = builder.Build();
            }

            return rowIndexSet;
        }
        private class EnumeratorWrapper : IEnumerator<DataValue>
        {
            private readonly IEnumerator<DataValue> enumerator;

            public EnumeratorWrapper(IEnumerable<DataValue> enumeration)
            {
                this.enumerator = enumeration.GetEnumerator();
            }
            object IEnumerator.Current
            {
                get
                {
                    return this.Current;
                }
            }
            public DataValue Current
            {
                get
                {
                    return this.enumerator.Current;
                }
            }

            public void Dispose()
            {
                this.enumerator.Dispose();
            }

            public bool MoveNext()
            {
                return this.enumerator.MoveNext();
            }

            public void Reset()
            {
                this.enumerator.Reset();
            }

        }
    }
}
