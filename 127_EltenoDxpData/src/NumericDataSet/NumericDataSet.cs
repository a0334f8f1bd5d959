namespace Elteno.Dxp.Data.NumericDataSet
{
    using System;
    using System.Collections.Generic;
    using Elteno.Dxp.Data.Cursors;
    using Elteno.Dxp.Data.Cxx;
    using Elteno.Dxp.Data.Expressions;
    using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Internal.Utilities;

    /// <summary>
    /// Represents the DataMatrix.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class NumericDataSet
    {
        /// <summary>
        /// Width of every row array that GetValues yields; fixed when the set is built.
        /// </summary>
        private readonly int columnCount;

        private readonly bool interpolate;
        private readonly bool performLogTransform;
        private readonly bool performNormalization;

        /// <summary>
        /// Kept and re-read on each GetValues call, so every enumeration queries the view again.
        /// </summary>
        private readonly DataView2 view;

        /// <summary>
        /// Only valid when columnCount == 1 and performLogTransform == true
        /// </summary>
        private readonly bool xAxisLogTransform;

        /// <summary>
        /// Initializes a new instance of the <see cref="NumericDataSet"/> class.
        /// 
        /// <para>
        /// We assume:
        /// The DataView2 defines an order for the value columns. Then the data matrix will contain columns corresponding to values in the X column in the same order.
        /// Therefore:
        /// * DataView2 must be presorted on all the axis columns.
        /// * X column can only have one category column, if any.
        /// </para>
        /// </summary>
        /// <param name="dataView">
        /// The input <see cref="DataView2"/> with a following structure:
        /// Required columns: "Feature_Feature", "Y"
        /// Optional columns: "X" 
        /// Optional categories on the X axis and correpsonding columns "XRootNodeIndex", "XLeafNodeIndex"
        /// Scales used: No restriction.
        /// Sorting: Presorted by columns XRootNodeIndex, XLeafNodeIndex 
        /// </param>
        /// <param name="performLogTransform">Performs a Log10 transform on the dataset.</param>
        /// <param name="performNormalization">Performs a 0-1 normalization on the dataset.</param>
        /// <param name="interpolate">Replaces subsequent missing values represented by a <see langword="null"/> value in the source matrix with a interpolated value.</param>
        /// <param name="xAxisLogTransform">Forces a log transform of the X axis before using it.</param>
        /// <exception cref="System.ArgumentNullException">Value cannot be null.</exception>
        /// <exception cref="System.FormatException">Corrupted data in input or preprocessor variable expansions.</exception>
        /// <exception cref="System.IO.IOException">Corrupted data in input or preprocessor variable expansions.</exception>
        /// <exception cref="System.InvalidCastException">Corrupted data in input or preprocessor variable expansions.</exception>
        /// <exception cref="System.InvalidOperationException">Corrupted data in input or preprocessor variable expansions.</exception>
        /// <exception cref="System.UnauthorizedAccessException">Corrupted data in input or preprocessor variable expansions.</exception>
        public NumericDataSet(DataView2 dataView, bool performLogTransform, bool performNormalization, bool interpolate, bool xAxisLogTransform)
        {
            this.performLogTransform = performLogTransform;
            view = dataView;
            this.xAxisLogTransform = xAxisLogTransform;
            this.interpolate = interpolate;
            this.performNormalization = performNormalization;
            
            if (view.ContainsColumn("XLeafNodeIndex"))
            {
                IDataColumn c = view.GetColumn("XLeafNodeIndex");
                // Category leaf indexes run from zero, so the width is the largest index plus one;
                // for example a maximum index of 4 gives 5 columns.
                columnCount = (int)c.RowValues.GetMaxValue().ValidValue + 1;
            }
            else if (view.ContainsColumn("X"))
            {
                CxxDataColumn c = DataColumn.GetImplementationColumn(view.GetColumn("X"));
                // A continuous X axis gets one column for each distinct X value.
                columnCount = c.DistinctValues.Count;
            }
            else
            {
                // With no X column each feature row holds a single value.
                columnCount = 1;
            }
        }

        /// <summary>
        /// Gets the number of columns in this data matrix.
        /// </summary>
        /// <value>The number of columns in this data matrix.</value>
        public int ColumnCount
        {
            get { return columnCount; }
        }

        /// <summary>
        /// Determines if data set contains a continuous x-axis.
        /// </summary>
        /// <returns>True if data set contains a continuous x-axis, otherwise false.</returns>
        public bool HasContinuousXAxis()
        {
            if (view.ContainsColumn("XLeafNodeIndex"))
                return false;
            else if (view.ContainsColumn("X"))
                return true;
            return false;
        }

        /// <summary>
        /// Gets the values.
        /// </summary>
        /// <returns>The values of this data matrix. The result is a bit fuzzy depending on the caller's use of IEnumerables. If SelectRows() is evaluated immediately, then we can be sure that we only include selected columns<sup>*</sup>. Otherwise we'll have to be considerate about it being re-evaluated when selection changes.</returns>
        /// <exception cref="System.InvalidCastException">Internal error.</exception>
        public IEnumerable<double?[]> GetValues()
        {
            // Includes every row of the view.
            return GetValues(new IndexSet(view.GetRowCount(), true));
        }

        /// <summary>
        /// Gets the values.
        /// </summary>
        /// <param name="featureRowsToInclude">The feature rows to include in the result. A bit set indexed by row number.</param>
        /// <returns>The values of this data matrix. The result is a bit fuzzy depending on the caller's use of IEnumerables. If SelectRows() is evaluated immediately, then we can be sure that we only include selected columns<sup>*</sup>. Otherwise we'll have to be considerate about it being re-evaluated when selection changes.</returns>
        /// <exception cref="System.InvalidCastException">Internal error.</exception>
        public IEnumerable<double?[]> GetValues(IndexSet featureRowsToInclude)
        {
            // An iterator: nothing below runs until the result is enumerated, and each enumeration
            // runs the queries again.
            DataRowCursorBuilder builder = new DataRowCursorBuilder(view);

            ExpressionCursor<int> featureCursor;
            if (view.ContainsColumn("Feature_Feature"))
            {
                IDataColumn column = view.GetColumn("Feature_Feature");
                featureCursor = builder.Create<int>(column);
                // Rows are ordered by feature so all rows of one feature arrive together; a new
                // row array starts each time the feature value changes.
                builder.AddOrderBy(featureCursor, SortOrder.Ascending);
            }
            else
                featureCursor = builder.CreateValidConstant(0, DataType.Integer);

            IDataColumn YColumn = view.GetColumn("Y");
            ExpressionCursor<double> valuesCursor = builder.CreateNumeric(YColumn);

            bool usedDistribute = false;
            ExpressionCursor<int> xIndexCursor;
            if (view.ContainsColumn("XLeafNodeIndex"))
            {
                IDataColumn XLeafNodeColumn = view.GetColumn("XLeafNodeIndex");
                xIndexCursor = builder.Create<int>(XLeafNodeColumn);
            }
            else if (view.ContainsColumn("X"))
            {
                IDataColumn XColumn = view.GetColumn("X");
                if (DataColumn.GetImplementationColumn(XColumn) == null)
                    throw ExceptionHelper.InvalidOperation("Found unexpected hierarchy instead of column named X.");
                // Maps each X value to its index among the sorted distinct values, which is the
                // matrix column.
                xIndexCursor = builder.CreateValueIndex(XColumn, true, false);
                usedDistribute = true;
            }
            else
                xIndexCursor = builder.CreateValidConstant(0, DataType.Integer);
            
            double[] numericPositions = new double[columnCount];
            if (usedDistribute)
            {
                CxxDataColumn XColumn = DataColumn.GetImplementationColumn(view.GetColumn("X"));
                DataRowCursorBuilderContext context = XColumn.CursorContext;
                string tableName = context.TableName;
                var column = ParsedSelectItem.Column(new QualifiedName(XColumn.Name, tableName));
                ParsedSelectItem select = ParsedSelectItem.NumericValue(column, false);
                // Distinct valid X values sorted ascending, matching the order of the value index
                // used for the columns.
                ParsedSubQuery subquery = ParsedSelectStatement.Select(column).From(tableName).Where(ParsedSelectItem.IsValid(column)).GroupBy(column).OrderBy(new QualifiedName(XColumn.Name, null), SortOrder.Ascending).AsSubQuery(tableName);
                // With xAxisLogTransform the positions used for interpolation are Log10 of the X
                // values.
                ParsedSelectStatement parsedStatement = ParsedSelectStatement.Select(xAxisLogTransform ? ParsedSelectItem.Log10(select) : select).From(subquery);
                int i = 0;
                using (var queryContext = new CxxQueryExecutionContext(context.TypeCheckContext.Session))
                {
                    foreach (object value in CxxQueryExecutorUtilities.CalculateSingleColumnValues(context.TypeCheckContext.Session, QueryExecutionUtilities.GetLowlevelQuery(new QueryExpressionParsed(parsedStatement, UsedPreprocessorVariables.None), context.TypeCheckContext, context.TableName, queryContext, context.Metadata), queryContext))
                    {
                        // Assumes the query yields no more values than columnCount and that each
                        // is a boxed double.
                        numericPositions[i] = (double)value;
                        i++;
                    }
                }
            }
            else
            {
                for (int i = 0; i < columnCount; i++)
                    numericPositions[i] = i + 1;
            }

            // Must be set before Build so the cursor only visits the included feature rows.
            builder.Where(featureRowsToInclude);
            using (DataRowCursor2 rowCursor = builder.Build())
            {
                double?[] rowValues = null;
                // Starts at -1 so the first row always starts a new line when feature values are
                // not negative.
                int currentFeatureIndex = -1;
                while (rowCursor.MoveNext())
                {
                    bool start = featureCursor.CurrentValue != currentFeatureIndex;
                    if (start) // Indicates a new matrix line.
                    {
                        if (rowValues != null)
                        {
                            // Normalization runs before interpolation, so filled values are
                            // computed from the already normalized neighbours.
                            Normalize(rowValues);
                            Interpolate(rowValues, numericPositions);
                            yield return rowValues;
                        }

                        rowValues = new double?[columnCount];
                        currentFeatureIndex = featureCursor.CurrentValue;
                    }

                    if (xIndexCursor.IsCurrentValueValid)
                    {
                        int xIndex = xIndexCursor.CurrentValue;
                        // Negative indexes and invalid Y values leave the cell null, which
                        // interpolation may later fill.
                        if (xIndex >= 0 && valuesCursor.IsCurrentValueValid)
                        {
                            if (performLogTransform)
                            {
                                // This log10 transform will transform the values according to the rule: x&lt;=0 -> -Inf; x -> Log10(x)
                                double v = Math.Log10(valuesCursor.CurrentValue);
                                // Log10 gives -Infinity for 0 and NaN for negative values; both
                                // are stored as null.
                                if (double.IsNaN(v) || double.IsInfinity(v))
                                    rowValues[xIndex] = null;
                                else
                                    rowValues[xIndex] = v;
                            }
                            else
                                rowValues[xIndex] = valuesCursor.CurrentValue;
                        }
                    }
                };

                // Yields the last line, which the loop never reaches because no new feature
                // follows it.
                if (rowValues != null)
                {
                    Normalize(rowValues);
                    Interpolate(rowValues, numericPositions);
                    yield return rowValues;
                }
            }
        }

        /// <summary>
        /// Fills only gaps with a valid value on both sides; leading and trailing nulls stay null.
        /// </summary>
        private void Interpolate(double?[] rowValues, double[] numericPositions)
        {
            if (!interpolate)
                return;

            ValidLinePoint previousValidPoint = null;
            bool gapStart = false;
            for (int i = 0; i < rowValues.Length; i++)
            {
                double? value = rowValues[i];
                if (value == null)
                    gapStart = true;
                else
                {
                    // This value ends a gap if the cell before it was null.
                    bool end = gapStart;
                    bool start = false;
                    // The last column can never start a gap.
                    if (i != ColumnCount - 1)
                        start = rowValues[i + 1] == null;

                    if (end)
                    {
                        ValidLinePoint currentValidPoint = new ValidLinePoint(i, numericPositions[i], value.Value);
                        bool hasInterpolation = previousValidPoint != null;
                        if (hasInterpolation)
                        {
                            // Interpolates on numeric positions, not column indexes; for example
                            // positions 1 and 4 with values 2 and 8 give 4 and 6 at positions 2
                            // and 3.
                            var interpolationFunction = Elteno.Dxp.Data.NumericDataSet.Computations.ReplaceEmpty.Interpolation.InterpolateLinear(previousValidPoint.NumericPosition, previousValidPoint.Value, currentValidPoint.NumericPosition, currentValidPoint.Value);
                            for (int j = previousValidPoint.Column + 1; j < currentValidPoint.Column; j++)
                                rowValues[j] = interpolationFunction(numericPositions[j]);

                            // Cleared so a gap after this point needs a new start point set below.
                            previousValidPoint = null;
                        }
                    }

                    if (start)
                        previousValidPoint = new ValidLinePoint(i, numericPositions[i], value.Value);

                    gapStart = false;
                }
            }
        }

        /// <summary>
        /// Scales each row to the 0 to 1 range from its own minimum and maximum; for example 2, 4,
        /// 6 become 0, 0.5, 1.
        /// </summary>
        private void Normalize(double?[] rowValues)
        {
            if (!performNormalization)
                return;

            double maxValue = double.NegativeInfinity;
            double minValue = double.PositiveInfinity;
            foreach (double? v in rowValues)
                if (v != null)
                {
                    maxValue = Math.Max(maxValue, (double)v);
                    minValue = Math.Min(minValue, (double)v);
                }

            // An all-null row leaves range as -Infinity minus +Infinity, but no value then reaches
            // the loop below.
            double range = maxValue - minValue;
            double offset = minValue;
            for (int i = 0; i < rowValues.Length; i++)
            {
                double? v = rowValues[i];
                if (v != null)
                {
                    double l = ((double)v) - offset;
                    
                    // A row of equal values has range 0; every value becomes 0.5 instead of
                    // dividing by zero.
                    if (l == 0 && range == 0)
                    {
                        rowValues[i] = 0.5;
                        continue;
                    }

                    double ratio = l / range;
                    // Infinite inputs give a NaN or infinite ratio, stored as null.
                    if (double.IsNaN(ratio) || double.IsInfinity(ratio))
                        rowValues[i] = null;
                    else
                        rowValues[i] = ratio;
                }
            }
        }
        /// <summary>
        /// A known value at a column, with its numeric x position, used as one end of an
        /// interpolation segment.
        /// </summary>
        private class ValidLinePoint
        {
            private readonly int column;
            private readonly double numericPosition;
            private readonly double value;
            internal ValidLinePoint(int column, double numericPosition, double value)
            {
                this.column = column;
                this.numericPosition = numericPosition;
                this.value = value;
            }
            public int Column { get { return column; } }
            public double NumericPosition { get { return numericPosition; } }
            public double Value { get { return value; } }
        }
    }
}
