/*
 * Maps the rows of an ordinary data column to numbers for a continuous axis, and turns numbers
 * back into column values. The public constructor resolves the implementation columns and the
 * private constructor builds the mapper. Raw numbers come from an optional separate numeric
 * column, or else from the data column itself. String columns are handled by category: a numeric
 * value is read as an index into the column's distinct values. Formatting picks the first
 * available formatter from a fixed priority chain.
 */
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Visuals
{
    /// <summary>
    /// The row mapper for regular data columns.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class ColumnContinuousRowMapper : ContinuousRowMapper
    {
        private readonly CxxDataColumn implementationColumn;
        private readonly CxxDataColumn numericColumn;
        private readonly IDataColumn dataColumn;

        /// <summary>
        /// The numeric column is optional: when it is null, the private constructor gets null and
        /// raw numbers are later read from the data column itself.
        /// </summary>
        internal ColumnContinuousRowMapper(IDataColumn dataColumn, IDataColumn numericColumn, IValueTransformer valueTransformer, Range transformedRange, Range rawRange, IDataFormatter explicitColumnFormatter)
            : this(Elteno.Dxp.Data.DataColumn.GetImplementationColumn(dataColumn),
                   numericColumn != null ? Elteno.Dxp.Data.DataColumn.GetImplementationColumn(numericColumn) : null,
                   valueTransformer, transformedRange, rawRange, explicitColumnFormatter) { }

        private ColumnContinuousRowMapper(CxxDataColumn dataColumn, CxxDataColumn numericColumn, IValueTransformer valueTransformer, Range transformedRange, Range rawRange, IDataFormatter explicitColumnFormatter)
            : base(dataColumn.RowValues.DataType, valueTransformer, transformedRange, rawRange, explicitColumnFormatter)
        {
            this.implementationColumn = dataColumn;
            this.numericColumn = numericColumn;
            if (implementationColumn == null)
                throw ExceptionHelper.Argument("Invalid column for continuous row mapper.");
            // The cached wrapper is built once, and the DataColumn property returns this same
            // instance on every call.
            this.dataColumn = new CachedDataColumn(implementationColumn);
        }

        /// <summary>
        /// Only the transformer and the two ranges change; both columns and the explicit formatter
        /// carry over, so the original mapper is left unchanged.
        /// </summary>
        public override ContinuousRowMapper WithNewRanges(IValueTransformer valueTransformer, Range transformedRange, Range rawRange)
        {
            return new ColumnContinuousRowMapper(this.implementationColumn, this.numericColumn, valueTransformer, transformedRange, rawRange, this.ExplicitColumnFormatter);
        }

        public override bool IsEmpty
        {
            get
            {
                return false;
            }
        }

        public override int CategoryCount
        {
            get
            {
                // The category count is the number of distinct values in the column, and GetValue
                // uses it as the upper bound for string indexes.
                return implementationColumn.DistinctValues.Count;
            }
        }

        public override IDataColumn DataColumn
        {
            get
            {
                return this.dataColumn;
            }
        }

        internal override object GetValue(double numericValue)
        {
            // NaN and infinities never map to a value, so the caller formats them as invalid.
            if (double.IsNaN(numericValue) || double.IsInfinity(numericValue))
                return null;

            // For strings the number is truncated to an index. With 5 distinct values, 2.7 becomes
            // index 2, and 0.5 becomes index 0. The values 5 and -0.5 fall outside the bounds and
            // give null.
            if (this.DataType == DataType.String)
            {
                // Strings are categorical, the value is an index into the distinct values
                if (numericValue >= 0 && numericValue < CategoryCount)
                    return (string)implementationColumn.DistinctValues[(int)numericValue];
                else
                    return null;
            }
            else
            {
                object result;
                // The success flag of the conversion is not checked; whatever the out parameter
                // holds is returned, and GetFormattedValue formats a null result as invalid.
                DataType.TryConvertFromNumeric(numericValue, out result, this.DataType);
                return result;
            }
        }

        /// <summary>
        /// A separate numeric column takes precedence. Otherwise a numeric cursor is derived from
        /// the data column. Both paths report success.
        /// </summary>
        protected override bool TryCreateRawNumericCursor(out ExpressionCursorBuilder<double> rawCursor)
        {
            if (this.numericColumn != null)
            {
                rawCursor = ExpressionCursorBuilder.Column<double>(this.numericColumn);
                return true;
            }
            
            rawCursor = ExpressionCursorBuilder.CreateNumeric(implementationColumn);
            return true;
        }

        public override Range GetSizeOfSmallestAndLargetNumericalRange()
        {
            // A plain column has no per-row spans, so the smallest and largest span are both zero.
            return new Range(0, 0);
        }

        /// <summary>
        /// Each row has a single value, so the minimum and maximum share one cursor and every row's
        /// range collapses to a point.
        /// </summary>
        protected override bool TryCreateRawNumericRangeCursor(out ExpressionCursorBuilder<double> minCursor, out ExpressionCursorBuilder<double> maxCursor)
        {
            ExpressionCursorBuilder<double> raw;
            if (!TryCreateRawNumericCursor(out raw))
            {
                minCursor = null;
                maxCursor = null;
                return false;
            }

            minCursor = raw;
            maxCursor = raw;
            return true;
        }

        /// <summary>
        /// Creates a cursor with the value index of the column for each row.
        /// </summary>
        public override IDataRowCompatibleCursor<int> CreateCategoryIndicesCursor(DataRowCursorBuilder cursorBuilder)
        {
            return cursorBuilder.CreateValueIndex(this.implementationColumn, true, false);
        }

        /// <summary>
        /// The priority order is: axis formatter, then explicit formatter, then the column's own
        /// formatter if it differs from its type's default, then the global formatter for the data
        /// type, and finally a localized formatter for the type.
        /// </summary>
        internal override IDataFormatter GetFormatter(IDataFormatter axisFormatter, IFormatting defaultFormatting)
        {
            if (axisFormatter != null)
            {
                return axisFormatter;
            }

            if (this.ExplicitColumnFormatter != null)
            {
                return this.ExplicitColumnFormatter;
            }

            IDataFormatter columnFormatter = this.DataColumn.RowValues.Formatter;

            DataType dataType = this.DataType;

            // A column formatter that merely equals its data type's default is skipped, so a
            // global per-type formatter can override it.
            if (!dataType.EqualsDefaultFormatter(columnFormatter))
            {
                return columnFormatter;
            }

            // Apply global formatting based on column data type.
            if (defaultFormatting != null)
            {
                var formatter = defaultFormatting.GetFormatter(dataType);
                if (formatter != null)
                {
                    return formatter;
                }
            }

            return dataType.CreateLocalizedFormatter();
        }
    }
}
