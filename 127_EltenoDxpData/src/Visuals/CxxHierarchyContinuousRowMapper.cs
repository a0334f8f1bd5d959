/*
 * Maps the nodes of a data hierarchy onto a continuous axis. Each row's number is the midpoint of
 * its leaf node's Min and Max values. The constructor takes the hierarchy and its data type from
 * the column, where the type comes from the hierarchy table's "Min" column. Leaf ranges are loaded
 * from the hierarchy on first use, cached, and passed on to mappers made by WithNewRanges once
 * they have been loaded. Formatter choice follows the base order but never uses a column
 * formatter.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Visuals
{
    [DoNotUseOutsideAssembly]
    internal sealed class CxxHierarchyContinuousRowMapper : ContinuousRowMapper
    {
        /// <summary>
        /// The hierarchy implementation taken from the column, used for cursors, leaf ranges and
        /// the cached column.
        /// </summary>
        private readonly CxxDataHierarchyImpl hierarchy;
        private readonly IDataColumn dataColumn;
        /// <summary>
        /// Null until LeafMinMaxRanges is first read, after which it holds the leaf-index-to-range
        /// mapping.
        /// </summary>
        private IList<Range> minMaxRanges;

        /// <summary>
        /// GetDataType runs inside the constructor chain, so it both yields the data type and
        /// extracts the hierarchy through its out parameter before the private constructor runs. No
        /// cached ranges are passed.
        /// </summary>
        public CxxHierarchyContinuousRowMapper(IDataColumn dataColumn, IValueTransformer valueTransformer, Range transformedRange, Range rawRange, IDataFormatter explicitColumnFormatter)
            : this(GetDataType(dataColumn, out CxxDataHierarchyImpl hierarchyImpl), hierarchyImpl, valueTransformer, transformedRange, rawRange, explicitColumnFormatter, null)
        {
        }

        private CxxHierarchyContinuousRowMapper(DataType dataType, CxxDataHierarchyImpl hierarchyImpl, IValueTransformer valueTransformer, Range transformedRange, Range rawRange, IDataFormatter explicitColumnFormatter, IList<Range> minMaxRanges)
            : base(dataType, valueTransformer, transformedRange, rawRange, explicitColumnFormatter)
        {
            hierarchy = hierarchyImpl;
            this.dataColumn = new CachedHierarchyColumn(hierarchy);
            this.minMaxRanges = minMaxRanges;
        }

        /// <summary>
        /// The column must not be null and must resolve to a hierarchy implementation. The data
        /// type is that of the table column "Min"; a hierarchy without it throws InvalidOperation.
        /// </summary>
        private static DataType GetDataType(IDataColumn dataColumn, out CxxDataHierarchyImpl hierarchy)
        {
            Robustness.ValidateArgumentNotNull("dataColumn", dataColumn);
            hierarchy = (CxxDataHierarchyImpl)Elteno.Dxp.Data.DataColumn.GetImplementationHierarchy(dataColumn);

            CxxDataColumn minColumn;
            if (hierarchy.HierarchyTable.TryGetColumn("Min", out minColumn))
            {
                return minColumn.Properties.DataType;
            }

            throw ExceptionHelper.InvalidOperation("Min/Max range not found in hierarchy");
        }

        /// <summary>The cxx backend cannot create empty hierarchies.</summary>
        public override bool IsEmpty
        {
            get { return false; }
        }
        
        public override int CategoryCount
        {
            get
            {
                return this.LeafMinMaxRanges.Count;
            }
        }

        public CxxDataHierarchyImpl Hierarchy
        {
            get { return hierarchy; }
        }

        public override IDataColumn DataColumn
        {
            get { return this.dataColumn; }
        }

        private IList<Range> LeafMinMaxRanges
        {
            get
            {
                // The mapping is fetched once on first read and reused afterwards.
                return this.minMaxRanges ?? (this.minMaxRanges = hierarchy.GetLeafIndexToRangeMapping());
            }
        }

        /// <summary>
        /// Create a new mapper with a new maximum and minimum range.
        /// </summary>
        public override ContinuousRowMapper WithNewRanges(IValueTransformer valueTransformer, Range transformedRange, Range rawRange)
        {
            // The cached ranges are passed along, but they may still be null, in which case the
            // new mapper loads its own on first use.
            return new CxxHierarchyContinuousRowMapper(this.DataType, this.hierarchy, valueTransformer, transformedRange, rawRange, this.ExplicitColumnFormatter, this.minMaxRanges);
        }

        /// <summary>
        /// Creates a cursor that returns the category indices.
        /// </summary>
        public override IDataRowCompatibleCursor<int> CreateCategoryIndicesCursor(DataRowCursorBuilder cursorBuilder)
        {
            ExpressionCursor<int> cursor;
            // Each row gets its leaf node index. If the hierarchy cannot build that cursor, every
            // row gets an invalid integer instead.
            if (hierarchy.TryCreateLeafNodeIndexCursor(cursorBuilder, out cursor))
                return cursor;
            
            return cursorBuilder.CreateInvalid<int>(DataType.Integer);
        }

        /// <summary>
        /// Scans the leaf ranges that are valid and have positive width, and returns the smallest
        /// and largest of their spans as a Range. If no leaf qualifies, it returns EmptyRange.
        /// </summary>
        public override Range GetSizeOfSmallestAndLargetNumericalRange()
        {
            double smallest = double.MaxValue;
            double largest = double.MinValue;
            bool hierarchyHasAnyCategories = false;
            foreach (Range range in this.LeafMinMaxRanges)
            {
                if (range.IsValidRange && range.Width > 0)
                {
                    double span = range.Span;

                    if (span < smallest)
                    {
                        smallest = range.Span;
                    }

                    if (span > largest)
                    {
                        largest = span;
                    }

                    hierarchyHasAnyCategories = true;
                }
            }

            if (hierarchyHasAnyCategories)
            {
                return new Range(smallest, largest);
            }
            return Range.EmptyRange;
        }

        internal override object GetValue(double numericValue)
        {
            var backendFormatter = this.DataType.Formatter;
            var invariantFormater = this.DataType.InvariantFormatter;

            // The number is treated as Real and converted to the hierarchy's data type, using that
            // type's formatter and invariant formatter.
            return this.DataType.Converter.ConvertValue(numericValue, backendFormatter, invariantFormater, DataType.Real, this.DataType);
        }

        /// <summary>
        /// Unlike the plain column mapper, there is no column-formatter step: after the axis and
        /// explicit formatters come the global per-type formatter and then a localized one.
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

            // Apply global formatting based on column data type.
            if (defaultFormatting != null)
            {
                var formatter = defaultFormatting.GetFormatter(this.DataType);
                if (formatter != null)
                {
                    return formatter;
                }
            }

            return this.DataType.CreateLocalizedFormatter();
        }

        /// <summary>
        /// The raw value is the midpoint (min + max) / 2; for example, min 10 and max 20 give 15.
        /// Without min/max cursors, every row gets an invalid Real. The method reports success in
        /// both cases.
        /// </summary>
        protected override bool TryCreateRawNumericCursor(out ExpressionCursorBuilder<double> rawCursor)
        {
            ExpressionCursorBuilder<double> minCursor;
            ExpressionCursorBuilder<double> maxCursor;

            if (!hierarchy.TryCreateMaxMinCursors(out minCursor, out maxCursor))
            {
                rawCursor = ExpressionCursorBuilder.InvalidConstant<double>(DataType.Real);
            }
            else
            {
                ExpressionCursorBuilder<double> minMaxSum = ExpressionCursorBuilder.Plus(minCursor, maxCursor);
                ExpressionCursorBuilder<double> twoConstant = ExpressionCursorBuilder.ValidConstant<double>(2.0, DataType.Real);
                rawCursor = ExpressionCursorBuilder.Divide(minMaxSum, twoConstant);
            }
            return true;
        }

        /// <summary>
        /// This always reports success. When the hierarchy has no min/max cursors, both ends become
        /// invalid Real constants rather than nulls.
        /// </summary>
        protected override bool TryCreateRawNumericRangeCursor(out ExpressionCursorBuilder<double> minCursor, out ExpressionCursorBuilder<double> maxCursor)
        {
            if (!hierarchy.TryCreateMaxMinCursors(out minCursor, out maxCursor))
            {
                minCursor = ExpressionCursorBuilder.InvalidConstant<double>(DataType.Real);
                maxCursor = ExpressionCursorBuilder.InvalidConstant<double>(DataType.Real);
            }
            return true;
        }
    }
}
