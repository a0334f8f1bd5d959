/*
 * Runs a one-way analysis of variance for every pairing of a numerical value column with a
 * categorical column over the masked rows of a table, and returns the results as column builders.
 * Execute checks its arguments, sets up a ResultHolder whose nine headers are split into two name,
 * four numeric and three integer columns, and fills it inside a progress subtask.
 * CalculateAllPairs walks the columns in batches of up to five value and five category columns.
 * For each batch it makes two passes of one row cursor to gather group sums, counts and squared
 * deviations, then yields one AnovaResult per pair, whose values follow the header order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.DataRelationships;
using Elteno.Dxp.Data.Computations.Internals.ProbabilityDistributions;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Computations.DataRelationships
{
    /// <summary>
    /// Builds the ANOVA result table. Execute owns the result holder and progress reporting, and
    /// the static CalculateAllPairs does the per-pair statistics lazily as an iterator.
    /// </summary>
    internal sealed class AnovaCalculator : DataRelationshipsCalculatorBase
    {
        #region DataRelationshipsCalculatorBase implementation

        /// <summary>
        /// Executes the relationship tests.
        /// </summary>
        /// <param name="dataManager">Data manager.</param>
        /// <param name="dataTable">The data table at which to execute the relationship tests.</param>
        /// <param name="valueColumnNames">The value column names.</param>
        /// <param name="categoryColumnNames">The category column names.</param>
        /// <param name="mask">Selection mask used to limit on which rows to operate.</param>
        /// <param name="disposable">An optional collection of disposable objects that will store objects
        /// that lifetimes are limited by the column builders.</param>
        /// <returns>
        /// Column-valued collection of the relationship tests.
        /// </returns>
        public override IList<ColumnBuilder> Execute(DataManager dataManager, DataTable dataTable, IEnumerable<DataColumn> valueColumnNames, IEnumerable<DataColumn> categoryColumnNames, Selection mask, DisposableCollection disposable)
        {
            // dataTable is not checked here. A null table is handled below by returning an empty
            // result instead of throwing.
            Robustness.ValidateArgumentNotNull("dataManager", dataManager);
            Robustness.ValidateArgumentNotNull("valueColumnNames", valueColumnNames);
            Robustness.ValidateArgumentNotNull("categoryColumnNames", categoryColumnNames);
            Robustness.ValidateArgumentNotNull("mask", mask);

            using (Timing.BeginBlock("AnovaRelationships.CalculateView"))
            {
                // The counts 2, 4 and 3 split the nine headers into name, numeric and integer
                // groups. They must match the array lengths returned by AnovaResult.GetNames,
                // GetNumericResults and GetIntegerResults, and the header order must match their
                // element order.
                ResultHolder resultHolder = new ResultHolder(
                    disposable,
                    2, 4, 3,
                    new string[] { "Y (numerical)", "X (categorical)", "p-value", "FStat", "S2Btwn", "S2Wthn", "dfBtwn", "dfWthn", "n" },
                    ComputeOrigin(valueColumnNames, categoryColumnNames),
                    dataManager.Properties,
                    dataManager.Context.GetService<Cxx.CxxSession>(),
                    dataManager.Context.GetService<GlobalMethodRegistry>()
                );
                // With no table there is nothing to scan, so the holder is built with headers only
                // and no rows.
                if (dataTable == null)
                    return resultHolder.Build();

                // Reference equality means the same column instance listed twice is tested only
                // once, while two distinct instances are kept even if they look alike.
                HashSet<DataColumn> valueNames =
                    new HashSet<DataColumn>(ReferenceEqualityComparer<DataColumn>.Default);
                valueNames.AddRange(valueColumnNames);
                HashSet<DataColumn> categoryNames =
                    new HashSet<DataColumn>(ReferenceEqualityComparer<DataColumn>.Default);
                categoryNames.AddRange(categoryColumnNames);

                // A column that is both a value and a category column is never paired with itself,
                // so those pairs are removed from the step count. Example: values {A, B} and
                // categories {B, C} give 2 × 2 − 1 = 3 steps, matching the three TryReportProgress
                // calls made for A–B, A–C and B–C.
                int totalSteps = categoryNames.Count * valueNames.Count - IntersectCount(valueNames, categoryNames);
                Elteno.Dxp.Framework.ApplicationModel.ProgressService.CurrentProgress.ExecuteSubtask(Data.Properties.Resources.ProgressTitle_DataRelationships,
                    totalSteps, new Elteno.Dxp.Framework.ApplicationModel.SimpleDeterminateProgressFormatter(
                                       Properties.Resources.Progress_DataRelationships),
                    () =>
                    {
                        // CalculateAllPairs is lazy, so all row scanning happens here while the
                        // subtask runs and progress is reported. Each yielded result becomes one
                        // row of the holder.
                        foreach (DataRelationshipsResultBase result in CalculateAllPairs(dataTable, valueNames,
                                                                                        categoryNames, mask))
                            resultHolder.Add(result.GetNames(), result.GetNumericResults(), result.GetIntegerResults());
                    }
                    );

                // Reached after the subtask finishes, so the holder already contains every pair
                // that was computed.
                return resultHolder.Build();
            }

        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Yields one AnovaResult per value/category pair, skipping a column paired with itself.
        /// Columns are processed in batches so a single row cursor serves up to five value and five
        /// category columns at once. Example: seven value and three category columns give value
        /// batches of five and two, each scanned against one category batch of three.
        /// </summary>
        static IEnumerable<DataRelationshipsResultBase> CalculateAllPairs(DataTable dataTable, IEnumerable<DataColumn> valueColumnsEnumerable, IEnumerable<DataColumn> categoryColumnsEnumerable, Selection mask)
        {
            using (IEnumerator<DataColumn> valueEnumerator = valueColumnsEnumerable.GetEnumerator())
            {
                // With no value columns there are no pairs, and the category enumerator is never
                // created.
                if (!valueEnumerator.MoveNext())
                    yield break;

                using (IEnumerator<DataColumn> catEnumerator = categoryColumnsEnumerable.GetEnumerator())
                {
                    bool vdone = false;

                    while (!vdone)
                    {
                        List<DataColumn> valueColumns = new List<DataColumn>();
                        // Fills the next value batch, stopping at five columns or when the
                        // enumerator runs out. vdone then controls whether another batch follows.
                        do
                        {
                            valueColumns.Add(valueEnumerator.Current);
                            vdone = !valueEnumerator.MoveNext();
                        } while (!vdone && valueColumns.Count != 5);

                        // The category columns are walked again from the start for every value
                        // batch, so each value column meets each category column exactly once.
                        catEnumerator.Reset();
                        // With no category columns there are no pairs, so the whole iteration ends
                        // here.
                        if (!catEnumerator.MoveNext())
                            yield break;

                        bool cdone = false;

                        while (!cdone)
                        {
                            List<DataColumn> catColumns = new List<DataColumn>();
                            List<int> distinctValueCounts = new List<int>();
                            do
                            {
                                DataColumn category = catEnumerator.Current;
                                catColumns.Add(category);
                                // The distinct value count sets the length of each per-category
                                // array. The category cursor's CurrentValue is used as an index
                                // into these arrays.
                                distinctValueCounts.Add(category.DistinctValues.Count);
                                cdone = !catEnumerator.MoveNext();
                            } while (!cdone && catColumns.Count != 5);

                            int vcolCount = valueColumns.Count;
                            int catcolCount = catColumns.Count;

                            // Kept per value/category pair: the highest category index seen, so
                            // later loops scan only indexes 0..maxCat, and the number of rows
                            // where both the value and the category were valid.
                            int[][] groupMaxs = new int[vcolCount][];
                            int[][] totalCounts = new int[vcolCount][];

                            for (int vIndex = 0; vIndex < vcolCount; ++vIndex)
                            {
                                groupMaxs[vIndex] = new int[catcolCount];
                                totalCounts[vIndex] = new int[catcolCount];
                            }

                            // The pooled arrays are added to this collection so they are disposed
                            // once every pair of the batch has been yielded.
                            using (DisposableCollection disposeListForArrays = new DisposableCollection())
                            {
                                // Each is indexed [value column][category column][category index].
                                // Counts, sums and means come from the first row pass, and squared
                                // deviations from the second.
                                double[][][] partialCounts = new double[vcolCount][][];
                                double[][][] partialSums = new double[vcolCount][][];
                                double[][][] partialMeans = new double[vcolCount][][];
                                double[][][] partialSquareDeviations = new double[vcolCount][][];

                                for (int vIndex = 0; vIndex < vcolCount; ++vIndex)
                                {
                                    partialCounts[vIndex] = new double[catcolCount][];
                                    partialSums[vIndex] = new double[catcolCount][];
                                    partialMeans[vIndex] = new double[catcolCount][];
                                    partialSquareDeviations[vIndex] = new double[catcolCount][];
                                    for (int cIndex = 0; cIndex < catcolCount; ++cIndex)
                                    {
                                        DoubleArrayFromPool block = new DoubleArrayFromPool(distinctValueCounts[cIndex], true);
                                        disposeListForArrays.Add(block);
                                        partialCounts[vIndex][cIndex] = block.Array;
                                        block = new DoubleArrayFromPool(distinctValueCounts[cIndex], true);
                                        disposeListForArrays.Add(block);
                                        partialSums[vIndex][cIndex] = block.Array;
                                        block = new DoubleArrayFromPool(distinctValueCounts[cIndex], true);
                                        disposeListForArrays.Add(block);
                                        partialMeans[vIndex][cIndex] = block.Array;
                                        block = new DoubleArrayFromPool(distinctValueCounts[cIndex], true);
                                        disposeListForArrays.Add(block);
                                        partialSquareDeviations[vIndex][cIndex] = block.Array;
                                    }
                                }

                                DataRowCursorBuilder cursorBuilder = new DataRowCursorBuilder(dataTable);
                                ExpressionCursor<double>[] valueCursors = new ExpressionCursor<double>[vcolCount];
                                ExpressionCursor<int>[] categoryCursors = new ExpressionCursor<int>[catcolCount];

                                for (int vIndex = 0; vIndex < vcolCount; ++vIndex)
                                    valueCursors[vIndex] = cursorBuilder.CreateNumeric(valueColumns[vIndex]);

                                for (int cIndex = 0; cIndex < catcolCount; ++cIndex)
                                    categoryCursors[cIndex] = cursorBuilder.CreateValueIndex(catColumns[cIndex], true, true);

                                using (DisposableCollection cursorDisposeList = new DisposableCollection())
                                {
                                    // Limits the cursor to the rows in the selection mask, so
                                    // every statistic below covers only those rows.
                                    cursorBuilder.Where(mask, dataTable, cursorDisposeList);

                                    using (DataRowCursor2 cursor = cursorBuilder.Build())
                                    {
                                        
                                        // First pass: for each pair, rows with an invalid value or
                                        // an invalid category are skipped. The row count n can
                                        // therefore differ between pairs of the same batch.
                                        while (cursor.MoveNext())
                                        {
                                            for (int vIndex = 0; vIndex < vcolCount; ++vIndex)
                                            {
                                                ExpressionCursor<double> valueCursor = valueCursors[vIndex];
                                                if (!valueCursor.IsCurrentValueValid)
                                                    continue;

                                                for (int cIndex = 0; cIndex < catcolCount; ++cIndex)
                                                {
                                                    ExpressionCursor<int> categoryCursor = categoryCursors[cIndex];
                                                    if (!categoryCursor.IsCurrentValueValid)
                                                        continue;

                                                    ++totalCounts[vIndex][cIndex];
                                                    int catRow = categoryCursor.CurrentValue;
                                                    groupMaxs[vIndex][cIndex] = Math.Max(groupMaxs[vIndex][cIndex], catRow);

                                                    partialSums[vIndex][cIndex][catRow] += valueCursor.CurrentValue;
                                                    partialCounts[vIndex][cIndex][catRow] += 1;
                                                }
                                            }
                                        }
                                        

                                        // Group means can only be found once every row has been
                                        // summed, which is why squared deviations need a second
                                        // pass. Empty groups are left untouched.
                                        for (int vIndex = 0; vIndex < vcolCount; ++vIndex)
                                        {
                                            for (int cIndex = 0; cIndex < catcolCount; ++cIndex)
                                            {
                                                double[] counts = partialCounts[vIndex][cIndex];
                                                double[] sums = partialSums[vIndex][cIndex];
                                                double[] means = partialMeans[vIndex][cIndex];
                                                int maxCat = groupMaxs[vIndex][cIndex];

                                                for (int catRow = 0; catRow <= maxCat; ++catRow)
                                                {
                                                    if ((int)counts[catRow] != 0)
                                                        means[catRow] = sums[catRow] / counts[catRow];
                                                }
                                            }
                                        }

                                        // Second pass over the same rows: it adds up each row's
                                        // squared distance from its own group mean, giving the
                                        // within-group sum of squares per category.
                                        cursor.Reset();
                                        while (cursor.MoveNext())
                                        {
                                            for (int vIndex = 0; vIndex < vcolCount; ++vIndex)
                                            {
                                                ExpressionCursor<double> valueCursor = valueCursors[vIndex];
                                                if (!valueCursor.IsCurrentValueValid)
                                                    continue;

                                                for (int cIndex = 0; cIndex < catcolCount; ++cIndex)
                                                {
                                                    ExpressionCursor<int> categoryCursor = categoryCursors[cIndex];
                                                    if (!categoryCursor.IsCurrentValueValid)
                                                        continue;

                                                    int catRow = categoryCursor.CurrentValue;
                                                    // Uses the same validity checks as the first pass,
                                                    // so only rows counted there contribute a deviation.
                                                    double dev = valueCursor.CurrentValue - partialMeans[vIndex][cIndex][catRow];
                                                    partialSquareDeviations[vIndex][cIndex][catRow] += (dev * dev);
                                                }
                                            }
                                        }
                                    }
                                }



                                // The row cursor and its disposables are released by now. Only the
                                // pooled arrays are still needed to finish each pair.
                                for (int vIndex = 0; vIndex < vcolCount; ++vIndex)
                                {
                                    DataColumn valueColumn = valueColumns[vIndex];

                                    for (int cIndex = 0; cIndex < catcolCount; ++cIndex)
                                    {
                                        DataColumn catColumn = catColumns[cIndex];

                                        // Pairing a column with itself is skipped without a
                                        // progress report, in line with the intersection
                                        // subtracted from totalSteps.
                                        if (valueColumn == catColumn)
                                            continue;

                                        int totalCount = totalCounts[vIndex][cIndex];

                                        // Fewer than three usable rows gives a result with only
                                        // the names and n set, and every statistic left null.
                                        if (totalCount < 3)
                                        {
                                            Elteno.Dxp.Framework.ApplicationModel.ProgressService.CurrentProgress.TryReportProgress();

                                            yield return new AnovaResult(valueColumn.Properties.Name,
                                                catColumn.Properties.Name, null, null, null, null, null, null, totalCount);
                                            continue;
                                        }

                                        // maxCat is the largest category index seen for this pair.
                                        // Above 1000 the pair is also reported without statistics.
                                        int maxCat = groupMaxs[vIndex][cIndex];

                                        // if there are no valid values or all valid values are the same then this relationship is not applicable
                                        if (maxCat == 0 || maxCat > 1000)
                                        {
                                            Elteno.Dxp.Framework.ApplicationModel.ProgressService.CurrentProgress.TryReportProgress();

                                            yield return new AnovaResult(valueColumn.Properties.Name,
                                                catColumn.Properties.Name, null, null, null, null, null, null, totalCount);
                                            continue;
                                        }

                                        // The non-empty groups give k, the pooled sum of all valid
                                        // values, and the summed within-group squared deviations.
                                        int nonEmptyCategoryCount = 0;
                                        double totalSum = 0.0;
                                        double totalSquareDeviation = 0.0;

                                        double[] counts = partialCounts[vIndex][cIndex];
                                        double[] sums = partialSums[vIndex][cIndex];
                                        double[] squareDeviations = partialSquareDeviations[vIndex][cIndex];
                                        double[] means = partialMeans[vIndex][cIndex];

                                        for (int catRow = 0; catRow <= maxCat; ++catRow)
                                        {
                                            if ((int)counts[catRow] == 0)
                                                continue;

                                            ++nonEmptyCategoryCount;
                                            totalSum += sums[catRow];
                                            totalSquareDeviation += squareDeviations[catRow];
                                        }

                                        // Between-group degrees of freedom are k − 1 and
                                        // within-group are n − k. Example: n = 10 rows in k = 3
                                        // groups gives 2 and 7.
                                        int dfw = nonEmptyCategoryCount - 1;
                                        int dfe = totalCount - nonEmptyCategoryCount;

                                        // if one non-empty category or too many categories, p-value cannot be determined
                                        if (nonEmptyCategoryCount == 1 || nonEmptyCategoryCount > 1000 || dfe == 0)
                                        {
                                            Elteno.Dxp.Framework.ApplicationModel.ProgressService.CurrentProgress.TryReportProgress();

                                            yield return new AnovaResult(valueColumn.Properties.Name,
                                                catColumn.Properties.Name, null, null, null, null, null, null, totalCount);
                                            continue;
                                        }

                                        // Dividing by totalCount gives the mean of all valid
                                        // values, because the group sums add up to every counted
                                        // row.
                                        double grandMean = totalSum / totalCount;
                                        double sw = 0.0;
                                        // Builds the between-group sum of squares: each group's
                                        // count times the squared distance of its mean from the
                                        // grand mean. Example: groups of 5 and 5 with means 2 and
                                        // 4 around a grand mean of 3 give 5·1 + 5·1 = 10.
                                        for (int catRow = 0; catRow <= maxCat; ++catRow)
                                        {
                                            if ((int)counts[catRow] == 0)
                                                continue;

                                            double catMean = means[catRow];
                                            double term = catMean - grandMean;
                                            sw += (counts[catRow] * term * term);
                                        }

                                        FDistribution f;
                                        double? pValue;
                                        double fValue;

                                        // if variance is zero everywhere, p-value cannot be determined
                                        if (totalSquareDeviation <= 0.0 && sw <= 0.0)
                                        {
                                            Elteno.Dxp.Framework.ApplicationModel.ProgressService.CurrentProgress.TryReportProgress();

                                            yield return new AnovaResult(valueColumn.Properties.Name,
                                                catColumn.Properties.Name, 1.0, 0.0, sw, totalSquareDeviation, dfw, dfe, totalCount);
                                            continue;
                                        }

                                        // With no spread within groups but some between them, the
                                        // ratio is unbounded, so F is positive infinity and p is
                                        // 0.
                                        if (totalSquareDeviation <= 0.0)
                                        {
                                            Elteno.Dxp.Framework.ApplicationModel.ProgressService.CurrentProgress.TryReportProgress();

                                            yield return new AnovaResult(valueColumn.Properties.Name,
                                                catColumn.Properties.Name, 0, double.PositiveInfinity, sw, totalSquareDeviation, dfw, dfe, totalCount);
                                            continue;
                                        }

                                        // F is the between mean square over the within mean
                                        // square. Example: between 12 on 2 degrees of freedom and
                                        // within 14 on 7 gives (12/2)/(14/7) = 6/2 = 3.
                                        fValue = (sw / (double)dfw) / (totalSquareDeviation / (double)dfe);
                                        f = new FDistribution(dfw, dfe);
                                        // TryCalculatePValue returns a nullable value, and it is
                                        // passed on as is. A null p-value then shows as an empty
                                        // cell next to the other statistics.
                                        pValue = f.TryCalculatePValue(fValue);

                                        Elteno.Dxp.Framework.ApplicationModel.ProgressService.CurrentProgress.TryReportProgress();

                                        yield return new AnovaResult(valueColumn.Properties.Name,
                                            catColumn.Properties.Name, pValue, fValue, sw, totalSquareDeviation, dfw, dfe, totalCount);
                                    }

                                }
                            }

                        }

                        // Cancellation is checked once per value batch, after every category batch
                        // for it has been yielded.
                        Elteno.Dxp.Framework.ApplicationModel.ProgressService.CurrentProgress.CheckCancel();
                    }
                }
            }
        }
        #endregion
    }

    #region Result

    /// <summary>
    /// Holds the outcome of one value/category pair. Any statistic left null shows that the test
    /// was not applicable, while n is always the count of rows used.
    /// </summary>
    [DoNotUseOutsideAssemblyAttribute]
    internal class AnovaResult : DataRelationshipsResultBase
    {
        /// <summary>
        /// The stored between and within figures are the sums of squares computed in
        /// CalculateAllPairs, not the values divided by their degrees of freedom.
        /// </summary>
        private readonly string valueColumnName;
        private readonly string categoryColumnName;
        private readonly double? pValue;
        private readonly double? fStat;
        private readonly double? s2Btwn;
        private readonly double? s2Wthn;
        private readonly int? dfBtwn;
        private readonly int? dfWthn;
        private readonly int n;

        public AnovaResult(string valueColumnName,
            string categoryColumnName,
            double? pValue,
            double? fStat,
            double? s2Btwn,
            double? s2Wthn,
            int? dfBtwn,
            int? dfWthn,
            int n)
        {
            this.valueColumnName = valueColumnName;
            this.categoryColumnName = categoryColumnName;
            this.pValue = pValue;
            this.fStat = fStat;
            this.s2Btwn = s2Btwn;
            this.s2Wthn = s2Wthn;
            this.dfBtwn = dfBtwn;
            this.dfWthn = dfWthn;
            this.n = n;
        }

        public override double?[] GetNumericResults()
        {
            // Order must match the header sequence p-value, FStat, S2Btwn, S2Wthn and the count of
            // four given to the ResultHolder.
            return new double?[] { pValue, fStat, s2Btwn, s2Wthn };
        }

        public override int?[] GetIntegerResults()
        {
            // Order must match dfBtwn, dfWthn, n and the count of three given to the ResultHolder.
            return new int?[] { dfBtwn, dfWthn, n };
        }

        public override string[] GetNames()
        {
            // The two names fill the first two headers, the value column first and the category
            // column second.
            return new string[] { valueColumnName, categoryColumnName };
        }
    }

    #endregion
}
