/*
 * Defines the immutable base for mapping numeric axis values to rows and back, and a factory that
 * picks the concrete mapper. A null column gives an empty mapper, a hierarchy column gives the
 * hierarchy mapper, and any other column gives the plain column mapper. Subclasses supply raw
 * numeric cursors, value lookup and formatter choice. The base class applies the optional value
 * transformer to those cursors and formats numeric values using them. WithNewRanges is how new
 * transformers or ranges are applied, since every field is read-only.
 */
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Visuals
{
    /// <summary>
    /// Maps continuous (numeric) values to, and from, row indexes.
    /// </summary>
    [Immutable]
    internal abstract class ContinuousRowMapper : INumericRowMapper, ICategoricalRowMapper, INumericValueFormatter
    {
        /// <summary>
        /// The type reported for mapped values. The empty mapper created for a null column uses
        /// Undefined.
        /// </summary>
        private readonly DataType dataType;
        /// <summary>
        /// The range after transformation, which NumericRange exposes.
        /// </summary>
        private readonly Range numericRange;
        /// <summary>
        /// The range of the untransformed values, which RawNumericRange exposes.
        /// </summary>
        private readonly Range rawNumericRange;
        /// <summary>
        /// The transformer may be null, in which case raw cursors are used as they are.
        /// </summary>
        private readonly IValueTransformer transformer;
        /// <summary>
        /// The formatter chosen by the user, which may be null; subclasses consult it right after
        /// the axis formatter.
        /// </summary>
        private readonly IDataFormatter explicitColumnFormatter;

        /// <summary>
        /// Values are stored without validation, and no subclass shown here changes them
        /// afterwards.
        /// </summary>
        protected ContinuousRowMapper(DataType dataType, IValueTransformer valueTransformer, Range transformedRange, Range rawRange, IDataFormatter explicitColumnFormatter)
        {
            this.dataType = dataType;
            this.rawNumericRange = rawRange;
            this.numericRange = transformedRange;
            this.transformer = valueTransformer;
            this.explicitColumnFormatter = explicitColumnFormatter;
        }

        public abstract bool IsEmpty { get; }

        public abstract IDataColumn DataColumn { get; }

        public abstract int CategoryCount { get; }

        /// <summary>
        /// The data type of the continuous row mapping.
        /// </summary>
        public DataType DataType
        {
            get { return dataType; }
        }

        public IValueTransformer Transformer
        {
            get { return transformer; }
        }

        /// <summary>
        /// The formatter specified by the user, not the active column formatter.
        /// </summary>
        public IDataFormatter ExplicitColumnFormatter
        {
            get { return explicitColumnFormatter; }
        }

        public Range NumericRange
        {
            get { return numericRange; }
        }

        public Range RawNumericRange
        {
            get { return rawNumericRange; }
        }

        public IDataFormatter RowValuesFormatter
        {
            get
            {
                // This is null for the empty mapper, because it has no column.
                return this.DataColumn != null ? this.DataColumn.RowValues.Formatter : null;
            }
        }

        /// <summary>
        /// Passing the same range as transformed and raw range, with no transformer, means the
        /// values are used untransformed.
        /// </summary>
        public static ContinuousRowMapper Create(IDataColumn dataColumn, Range numericRange)
        {
            return Create(dataColumn, null, numericRange, numericRange);
        }

        public static ContinuousRowMapper Create(IDataColumn dataColumn, IValueTransformer valueTransformer, Range transformedRange, Range rawRange, IDataFormatter explicitColumnFormatter = null)
        {
            return Create(dataColumn, null, valueTransformer, transformedRange, rawRange, explicitColumnFormatter);
        }

        /// <summary>
        /// The concrete mapper is chosen from the column: a null column gives an EmptyMapper of
        /// type Undefined, a hierarchy column gives the hierarchy mapper, and any other column
        /// gives the column mapper. The numeric column is passed only to the column mapper.
        /// </summary>
        public static ContinuousRowMapper Create(IDataColumn dataColumn, IDataColumn numericColumn, IValueTransformer valueTransformer, Range transformedRange, Range rawRange, IDataFormatter explicitColumnFormatter)
        {
            if (dataColumn == null)
                return new EmptyMapper(DataType.Undefined, valueTransformer, transformedRange, rawRange, explicitColumnFormatter);

            if (dataColumn.Properties.ColumnType == DataColumnType.Hierarchy)
                return new CxxHierarchyContinuousRowMapper(dataColumn, valueTransformer, transformedRange, rawRange, explicitColumnFormatter);
            
            return new ColumnContinuousRowMapper(dataColumn, numericColumn, valueTransformer, transformedRange, rawRange, explicitColumnFormatter);
        }

        /// <summary>
        /// These overloads always return an empty mapper with the given type, for axes that have a
        /// type but no column.
        /// </summary>
        public static ContinuousRowMapper Create(DataType dataType, Range numericRange)
        {
            return new EmptyMapper(dataType, null, numericRange, numericRange, null);
        }

        public static ContinuousRowMapper Create(DataType dataType, IValueTransformer valueTransformer, Range transformedRange, Range rawRange)
        {
            return new EmptyMapper(dataType, valueTransformer, transformedRange, rawRange, null);
        }

        /// <summary>
        /// Each subclass returns a new instance of its own kind, keeping its data type, its column
        /// and its explicit formatter.
        /// </summary>
        public abstract ContinuousRowMapper WithNewRanges(IValueTransformer valueTransformer, Range transformedRange, Range rawRange);

        /// <summary>
        /// Formats a numeric axis value
        /// </summary>
        public string GetFormattedValue(double numericValue)
        {
            // With no axis formatter and no default formatting, the subclass falls back to its own
            // later choices in the formatter chain.
            return GetFormattedValue(numericValue, null, null);
        }

        /// <summary>
        /// The steps are: choose a formatter, map the number back to a value, then format it. With
        /// no formatter the result is an empty string. A null value, or a value that makes Format
        /// throw OverflowException, is formatted as invalid.
        /// </summary>
        public string GetFormattedValue(double numericValue, IDataFormatter axisFormatter, IFormatting defaultFormatting)
        {
            IDataFormatter formatter = this.GetFormatter(axisFormatter, defaultFormatting);

            if (formatter == null)
            {
                return string.Empty;
            }

            object value = GetValue(numericValue);
            if (value == null)
            {
                return formatter.FormatInvalid(null);
            }
            else
            {
                try
                {
                    return formatter.Format(value);
                }
                catch (System.OverflowException)
                {
                    // The value cannot be represented by the formatter.
                    return formatter.FormatInvalid(null);
                }
            }
        }

        public abstract IDataRowCompatibleCursor<int> CreateCategoryIndicesCursor(DataRowCursorBuilder cursorBuilder);

        public abstract Range GetSizeOfSmallestAndLargetNumericalRange();

        /// <summary>
        /// Returns the value for a number, or null when no value corresponds to it.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal abstract object GetValue(double numericValue);

        /// <summary>
        /// Creates cursor for the raw, untransformed, numeric values.
        /// </summary>
        protected abstract bool TryCreateRawNumericCursor(out ExpressionCursorBuilder<double> rawCursor);

        /// <summary>
        /// Creates a cursor that returns the range of one node for hierarchy structures and min/max-cursors for regular columns.
        /// </summary>
        /// <remarks>
        /// Observe that this method does not take row filtering into account.
        /// </remarks>
        /// <returns>true if there is a valid range, false otherwise.</returns>
        protected abstract bool TryCreateRawNumericRangeCursor(out ExpressionCursorBuilder<double> minCursor, out ExpressionCursorBuilder<double> maxCursor);

        /// <summary>
        /// A failed raw cursor is passed on as failure with a null cursor. Otherwise the raw cursor
        /// is returned as is when there is no transformer, or wrapped by the transformer.
        /// </summary>
        public bool TryCreateTransformedNumericCursor(out ExpressionCursorBuilder<double> transformedCursor)
        {
            ExpressionCursorBuilder<double> rawCursor;
            if (!TryCreateRawNumericCursor(out rawCursor))
            {
                transformedCursor = null;
                return false;
            }
            if (this.transformer == null)
            {
                transformedCursor = rawCursor;
                return true;
            }
            transformedCursor = this.transformer.Transform(rawCursor);
            return true;
        }

        /// <summary>
        /// The minimum and maximum are transformed separately by the same transformer. If the raw
        /// range cursors fail, the method returns false and keeps whatever values the subclass set.
        /// </summary>
        public bool TryCreateTransformedNumericRangeCursor(out ExpressionCursorBuilder<double> minCursor, out ExpressionCursorBuilder<double> maxCursor)
        {
            if (!TryCreateRawNumericRangeCursor(out minCursor, out maxCursor))
            {
                return false;
            }
            if (this.transformer == null)
                return true;

            minCursor = this.transformer.Transform(minCursor);
            maxCursor = this.transformer.Transform(maxCursor);
            return true;
        }

        internal abstract IDataFormatter GetFormatter(IDataFormatter axisFormatter, IFormatting defaultFormatting);

        /// <summary>
        /// Row mapper used when there is no column.
        /// </summary>
        private sealed class EmptyMapper : ContinuousRowMapper
        {
            public EmptyMapper(DataType dataType, IValueTransformer valueTransformer, Range transformedRange, Range rawRange, IDataFormatter explicitColumnFormatter)
                : base(dataType, valueTransformer, transformedRange, rawRange, explicitColumnFormatter)
            {
            }

            /// <summary>
            /// With no column there are no categories.
            /// </summary>
            public override int CategoryCount
            {
                get { return 0; }
            }

            public override IDataColumn DataColumn
            {
                get { return null; }
            }

            /// <summary>
            /// Create an empty mapper with new maximum and minimum values.
            /// </summary>
            public override ContinuousRowMapper WithNewRanges(IValueTransformer valueTransformer, Range transformedRange, Range rawRange)
            {
                // The data type and explicit formatter carry over, so the result is still an empty
                // mapper of the same type.
                return new EmptyMapper(this.DataType, valueTransformer, transformedRange, rawRange, this.explicitColumnFormatter);
            }
            
            public override bool IsEmpty
            {
                get { return true; }
            }

            public override IDataRowCompatibleCursor<int> CreateCategoryIndicesCursor(DataRowCursorBuilder cursorBuilder)
            {
                // Every row gets the constant category index -1.
                return cursorBuilder.CreateValidConstant(-1, DataType.Integer);
            }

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

                // A null formatter here makes GetFormattedValue return an empty string.
                return null;
            }

            public override Range GetSizeOfSmallestAndLargetNumericalRange()
            {
                return new Range(0, 0);
            }

            internal override object GetValue(double numericValue)
            {
                // No number maps to a value without a column.
                return null;
            }

            /// <summary>
            /// Creates cursor for the raw, untransformed, numeric values.
            /// </summary>
            protected override bool TryCreateRawNumericCursor(out ExpressionCursorBuilder<double> rawCursor)
            {
                // Reporting failure makes TryCreateTransformedNumericCursor also return false with
                // a null cursor.
                rawCursor = null;
                return false;
            }

            /// <summary>
            /// Creates a cursor that returns the range of one node for hierarchy structures and min/max-cursors for regular columns.
            /// </summary>
            /// <remarks>
            /// Observe that this method does not take row filtering into account.
            /// </remarks>
            /// <returns>True if there is a valid range, false otherwise.</returns>
            protected override bool TryCreateRawNumericRangeCursor(out ExpressionCursorBuilder<double> minCursor, out ExpressionCursorBuilder<double> maxCursor)
            {
                // Without a column there is no range, so both cursors are null and the method
                // reports failure.
                minCursor = null;
                maxCursor = null;
                return false;
            }
        }
    }
}
