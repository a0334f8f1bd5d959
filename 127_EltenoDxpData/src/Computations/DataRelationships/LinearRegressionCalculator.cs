/*
 * Computes simple linear regression statistics for each ordered pairing of a dependent column with
 * a different independent column: p-value, F statistic, R squared, R, degrees of freedom and row
 * count, plus intercept and slope when requested. Results are collected as rows of a ResultHolder.
 * Execute picks one of three strategies. Tables with more than 200000 included rows get per-pair
 * aggregate queries in Calculate. Otherwise CalculateAllPairs computes sums with cursors, reading
 * up to five X and five Y columns per scan. Columns found on both sides are paired so that many
 * pairs are computed once and added again with the names swapped, and XYCurveFitData feeds a curve
 * fit for intercept and slope.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Computations.CurveFit;
using Elteno.Dxp.Data.Computations.Internals.ProbabilityDistributions;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Selections;

namespace Elteno.Dxp.Data.Computations.DataRelationships
{
  #region Linear regression

  /// <summary>
  /// Carries no state besides the readonly flag, so one instance can serve repeated Execute calls
  /// with the same setting.
  /// </summary>
  internal sealed class LinearRegressionCalculator : DataRelationshipsCalculatorBase
  {
    /// <summary>
    /// When true, each result gets two extra numeric values, Y-intercept and slope, from a curve
    /// fit. Execute then computes every ordered pair directly, whatever the row count.
    /// </summary>
    private readonly bool includeInterceptAndSlope;

    public LinearRegressionCalculator(bool includeInterceptAndSlope)
    {
      this.includeInterceptAndSlope = includeInterceptAndSlope;
    }

    /// <summary>
    /// Each result row lists the dependent (Y) column name first and the independent (X) name
    /// second. Pairs of a column with itself produce no row.
    /// </summary>
    public override IList<ColumnBuilder> Execute(DataManager dataManager, DataTable dataTable,
      IEnumerable<DataColumn> dependentColumnNames, IEnumerable<DataColumn> independentColumnNames, Selection mask, DisposableCollection disposable)
    {
      Robustness.ValidateArgumentNotNull("dataManager", dataManager);
      Robustness.ValidateArgumentNotNull("dependentColumnNames", dependentColumnNames);
      Robustness.ValidateArgumentNotNull("independentColumnNames", independentColumnNames);
      Robustness.ValidateArgumentNotNull("mask", mask);

      using (Timing.BeginBlock("LinearRegressionRelationships.CalculateView"))
      {
        // The three counts match the name list: two name columns, then four numeric values (six
        // with intercept and slope), then two integer values, Df and n.
        ResultHolder resultHolder = new ResultHolder(disposable, 2, includeInterceptAndSlope ? 6 : 4, 2, includeInterceptAndSlope ? new string[] { "Y (numerical)", "X (numerical)", "p-value", "FStat", "RSq", "R", "Y-intercept (a)", "Slope (b)", "Df", "n" } : new string[] { "Y (numerical)", "X (numerical)", "p-value", "FStat", "RSq", "R", "Df", "n" }, ComputeOrigin(dependentColumnNames, independentColumnNames), dataManager.Properties, dataManager.Context.GetService<CxxSession>(), dataManager.Context.GetService<GlobalMethodRegistry>());

        // With no table, only the empty result with its column layout is built.
        if (dataTable == null)
        {
          return resultHolder.Build();
        }

        // Reference equality means duplicates in the input collapse to one entry, while two
        // distinct column objects are kept apart even if they share a name.
        HashSet<DataColumn> dependents = new HashSet<DataColumn>(ReferenceEqualityComparer<DataColumn>.Default);
        dependents.AddRange(dependentColumnNames);
        HashSet<DataColumn> independents = new HashSet<DataColumn>(ReferenceEqualityComparer<DataColumn>.Default);
        independents.AddRange(independentColumnNames);

        // Columns on both sides need special handling, both to skip self-pairs and to avoid
        // computing a symmetric pair twice.
        HashSet<DataColumn> common = Intersect(dependents, independents);

        // Number of combinations:
        int combinations = dependents.Count * independents.Count - common.Count;
        // The progress total above excludes only self-pairs. For example, dependents {A,B,C} and
        // independents {B,C,D} give 3*3-2 = 7 ordered pairs. rows counts mask rows only, not rows
        // valid in both columns.
        int rows = mask.CalculateNumberOfIncludedRows(dataTable);

        // Intercept and slope of Y on X differ from those of X on Y, so this path cannot mirror
        // results and computes every ordered pair in one cursor pass.
        if (includeInterceptAndSlope)
        {
          // Passing the index set, rather than null, is what makes CalculateAllPairs run the curve
          // fit for intercept and slope.
          IndexSet maskAsIndexSet = mask.GetIndexSet(dataTable);
          ProgressService.CurrentProgress.ExecuteSubtask(Data.Properties.Resources.ProgressTitle_DataRelationships, combinations, new SimpleDeterminateProgressFormatter(Data.Properties.Resources.Progress_DataRelationships),
            () =>
            {
              foreach (DataRelationshipsResultBase result in CalculateAllPairs(dataTable, dependents, independents, mask, maskAsIndexSet))
              {
                resultHolder.Add(result.GetNames(), result.GetNumericResults(), result.GetIntegerResults());
              }
            });
        }
        else if (rows > 200000)
        {
          // Large tables use one set of aggregate queries per pair through Calculate, instead of
          // cursor batches that hold sums for up to 25 pairs per scan.
          ProgressService.CurrentProgress.ExecuteSubtask(Data.Properties.Resources.ProgressTitle_DataRelationships, combinations, new SimpleDeterminateProgressFormatter(Data.Properties.Resources.Progress_DataRelationships),
            () =>
            {
              // Iterate passes its first collection as the Y column, so dependents stay in the Y
              // position. This loop covers dependents against independents that are not
              // dependents.
              foreach (DataRelationshipsResultBase result in Iterate(dependents, Subtract(independents, common), mask))
              {
                resultHolder.Add(result.GetNames(), result.GetNumericResults(), result.GetIntegerResults());
                // Iterate does not report progress or check cancellation itself, so each loop does
                // it per yielded result.
                ProgressService.CurrentProgress.TryReportProgress();
                ProgressService.CurrentProgress.CheckCancel();
              }

              // Independent-only pairs are done, so this covers dependents that are not
              // independents against the common columns.
              foreach (DataRelationshipsResultBase result in Iterate(Subtract(dependents, common), common, mask))
              {
                resultHolder.Add(result.GetNames(), result.GetNumericResults(), result.GetIntegerResults());
                ProgressService.CurrentProgress.TryReportProgress();
                ProgressService.CurrentProgress.CheckCancel();
              }

              // For simple regression, p-value, F, R squared and R depend only on r and n, which
              // are the same in both directions. Each unordered common pair is therefore computed
              // once and added twice, and the intercept and slope are null on this path.
              foreach (DataRelationshipsResultBase result in IterateUpperTrianglePairs(common, mask))
              {
                string[] names = result.GetNames();
                resultHolder.Add(names, result.GetNumericResults(), result.GetIntegerResults());
                // The mirrored row swaps the names but reuses the same statistics. Together the
                // three loops give d*(i-k) + (d-k)*k + k*(k-1) = d*i - k rows, matching
                // combinations.
                resultHolder.Add(new string[] { names[1], names[0] }, result.GetNumericResults(), result.GetIntegerResults());
                ProgressService.CurrentProgress.TryReportProgress();
                ProgressService.CurrentProgress.CheckCancel();
              }
            });
        }
        else
        {
          // Size of the chunks the common columns are split into. It matches the batch size of
          // five columns in CalculateAllPairs.
          int stepSize = 5;

          ProgressService.CurrentProgress.ExecuteSubtask(Data.Properties.Resources.ProgressTitle_DataRelationships, combinations, new SimpleDeterminateProgressFormatter(Data.Properties.Resources.Progress_DataRelationships),
            () =>
            {
              // Same split as the large-table path, but each call batches columns so that one
              // cursor scan serves many pairs.
              foreach (DataRelationshipsResultBase result in CalculateAllPairs(dataTable, dependents, Subtract(independents, common), mask, null))
              {
                resultHolder.Add(result.GetNames(), result.GetNumericResults(), result.GetIntegerResults());
              }

              foreach (DataRelationshipsResultBase result in CalculateAllPairs(dataTable, Subtract(dependents, common), common, mask, null))
              {
                resultHolder.Add(result.GetNames(), result.GetNumericResults(), result.GetIntegerResults());
              }

              // Chunks are taken from the end of the list. Each chunk pairs with the columns still
              // left before it, so every unordered pair across chunks is met once. With 7 common
              // columns, the first chunk of 5 meets the other 2 (10 pairs, mirrored to 20), then
              // 20 pairs within the chunk, then a chunk of 2 yields 2.
              List<DataColumn> elementList = new List<DataColumn>(common);

              while (elementList.Count > 0)
              {
                int count = elementList.Count < stepSize ? elementList.Count : stepSize;
                List<DataColumn> bColumns = elementList.GetRange(elementList.Count - count, count);
                // Removing the chunk before the pairing below keeps chunk columns out of
                // elementList, so no column is paired with itself and no cross-chunk pair recurs
                // later.
                elementList.RemoveRange(elementList.Count - count, count);

                // Results come back with a chunk column as X and a remaining column as Y. The
                // swapped copy supplies the opposite orientation.
                foreach (DataRelationshipsResultBase result in CalculateAllPairs(dataTable, elementList, bColumns, mask, null))
                {
                  string[] names = result.GetNames();
                  resultHolder.Add(names, result.GetNumericResults(), result.GetIntegerResults());
                  // CalculateAllPairs reports progress once per yielded result. This extra report
                  // counts the mirrored row, which has no yield of its own.
                  ProgressService.CurrentProgress.TryReportProgress();
                  resultHolder.Add(new string[] { names[1], names[0] }, result.GetNumericResults(), result.GetIntegerResults());
                }

                // Within a chunk, both orientations are computed directly, with self-pairs skipped
                // by CalculateAllPairs. A single-column chunk has no pairs.
                if (bColumns.Count > 1)
                {
                  foreach (DataRelationshipsResultBase result in CalculateAllPairs(dataTable, bColumns, bColumns, mask, null))
                  {
                    resultHolder.Add(result.GetNames(), result.GetNumericResults(), result.GetIntegerResults());
                  }
                }
              }
            });
        }
        return resultHolder.Build();
      }
    }

    /// <summary>
    /// Regresses yColumn on xColumn using aggregate queries over the table. It uses one query for
    /// the means, one for centered sums of squares and products, and one for explained and residual
    /// sums, so each pair needs three round trips. Intercept and slope are never filled here.
    /// </summary>
    private DataRelationshipsResultBase Calculate(DataColumn yColumn, DataColumn xColumn, Selection mask)
    {
      // A row counts only if it is in the mask and both columns hold a valid value there.
      Selection selection = Selection.CreateFromValidRows(yColumn).And(Selection.CreateFromValidRows(xColumn)).And(mask);

      // Count the rows the calculation will run on
      DataTable dataTable = yColumn.Context.GetAncestor<DataTable>();
      int n = selection.CalculateNumberOfIncludedRows(dataTable);
      // It's not possible to estimate three parameters according to a model with only two data points.
      if (n < 3)
      {
        // With fewer than three rows, every statistic and Df are null, but n still reports how
        // many rows were usable.
        return new LinearRegressionResult(yColumn.Properties.Name, xColumn.Properties.Name, null, null, null, null, null, null, null, n, includeInterceptAndSlope);
      }

      using (DisposableCollection disposables = new DisposableCollection())
      {
        // An empty WHERE clause is used when the selection includes every row.
        string query = String.Empty;
        if (!selection.IsFull())
        {
          query = " WHERE " + selection.GetWhereQuery(dataTable, disposables);
        }

        // Any non-Real type is cast to Real, so averages and products are computed in floating
        // point rather than in the column's integer type.
        bool xIsIntData = xColumn.DataType != DataType.Real;
        bool yIsIntData = yColumn.DataType != DataType.Real;

        //Calculate the mean of each column
        object[] meanXY = QueryExecutionUtilities.CalculateSingleRowMultipleColumns(Localization.FormatInvariant(
          "SELECT Avg#Cache#({4}({0})) as [AvgY], Avg#Cache#({5}({1})) as [AvgX] FROM {2} {3}", yColumn.EscapedQualifiedName, xColumn.EscapedQualifiedName, dataTable.NameEscapedForExpression,
          query, yIsIntData ? "Real#Cache#" : string.Empty, xIsIntData ? "Real#Cache#" : string.Empty),
          dataTable);

        // Bail if calculations failed, e.g. if x == y
        if (meanXY[0] == null || meanXY[1] == null)
        {
          // A null average gives the all-null result, in the same shape as the small-n case.
          return new LinearRegressionResult(yColumn.Properties.Name, xColumn.Properties.Name, null, null, null, null, null, null,
                                   null, n, includeInterceptAndSlope);
        }

        double meanX = (double)meanXY[1];
        double meanY = (double)meanXY[0];

        // Seems to be only executable by API or strange dxp folder content
        if (Double.IsInfinity(meanX) || Double.IsInfinity(meanY))
        {
          // An infinite mean would make every centered value infinite, so no statistic is
          // attempted.
          return new LinearRegressionResult(yColumn.Properties.Name, xColumn.Properties.Name, null, null, null, null, null, null,
                                   null, n, includeInterceptAndSlope);
        }

        // The means are written into the later queries as constants, so rows are centered by their
        // difference from the mean.
        FormatConstantVisitor meanXVisitor = new FormatConstantVisitor(meanX);
        FormatConstantVisitor meanYVisitor = new FormatConstantVisitor(meanY);

        // Use real as intermediate type for calculations in both x and y
        string castX = xIsIntData ? "Real(" + xColumn.EscapedQualifiedName + ")" : xColumn.EscapedQualifiedName;
        // diffX becomes an expression such as Real(x) - 2.0. It is reused inside the estimate and
        // residual expressions below.
        string diffX = castX + " - " + DataType.Real.Accept<string>(meanXVisitor);
        string castY = yIsIntData ? "Real(" + yColumn.EscapedQualifiedName + ")" : yColumn.EscapedQualifiedName;
        string diffY = castY + " - " + DataType.Real.Accept<string>(meanYVisitor);

        // Calculate the sum squares
        object[] sums = QueryExecutionUtilities.CalculateSingleRowMultipleColumns(Localization.FormatInvariant(
          "SELECT Sum(({0})*({1})) as [SumXY], Sum#Cache#(({0})*({0})) as [SumX2], Sum#Cache#(({1})*({1})) as [SumY2] FROM {2} {3}", diffX, diffY,
          dataTable.NameEscapedForExpression, query),
          dataTable);

        // sumXY, sumX2 and sumY2 are the centered cross-product and the sums of squares of X and Y
        // over the selected rows.
        double sumXY = (double)sums[0];
        double sumX2 = (double)sums[1];
        double sumY2 = (double)sums[2];

        // Two parameters are estimated, so two degrees of freedom are lost.
        int df = n - 2;
        // Estimate rsq, rsq bross and pvalue
        double trtr = n * sumXY;
        // n multiplies both numerator and denominator, so finalBeta equals sumXY / sumX2.
        double total = n * sumX2;
        // Distinct values are counted only up to two, which is enough to tell whether Y takes a
        // single value on the selection.
        bool yIsConstant = DataColumn.GetImplementationColumn(yColumn).DistinctValues.GetUniqueCountWithLimit(2, selection, dataTable) == 1;

        // The correlation is undefined if the denominator equals zero. 
        bool xIsConstant = total <= 0.0;
        // A constant Y or a zero sumX2 leaves R undefined, so all statistics are returned null, Df
        // included.
        if (yIsConstant || xIsConstant)
        {
          return new LinearRegressionResult(yColumn.Properties.Name, xColumn.Properties.Name, null, null, null, null,
                                              null, null, null, n, includeInterceptAndSlope);
        }

        // Example: points (1,2), (2,4), (3,7) give means 2 and 13/3, sumXY = 5 and sumX2 = 2, so
        // the slope is 2.5.
        double finalBeta = trtr / total;

        FormatConstantVisitor finalBetaVisitor = new FormatConstantVisitor(finalBeta);
        string yEstimate = Localization.FormatInvariant("{0} * ({1})",
          DataType.Real.Accept<string>(finalBetaVisitor), diffX);
        // The residual is written as estimate minus centered Y. Its sign does not matter because
        // it is squared.
        string diffEstimate = Localization.FormatInvariant("({0}) - ({1})", yEstimate, diffY);
        // yEstimate and estimateVsY is nullable.
        object[] sumEstimations = QueryExecutionUtilities.CalculateSingleRowMultipleColumns(Localization.FormatInvariant(
          "SELECT Sum(({0})*({0})) as [SumYEstimatesSquared], Sum(({1})*({1})) as [SumRealVsModel] FROM {2} {3}", yEstimate,
          diffEstimate,
          dataTable.NameEscapedForExpression, query),
          dataTable);
        // The explained sum of squares of the fitted values. In the example: (-2.5)^2 + 0 + 2.5^2
        // = 12.5.
        double sumYEstimatesSquared = (double)sumEstimations[0];
        // The residual sum of squares. In the example: (1/6)^2 + (1/3)^2 + (1/6)^2 = 1/6, and 12.5
        // + 1/6 equals sumY2 = 38/3.
        double sumRealVsModelSquared = (double)sumEstimations[1];

        // real vs model square
        double totalRealVsModelSquared = sumYEstimatesSquared;

        // The result variables.
        double? aAdjPvalue;
        double? f;

        // A zero residual means every point lies on the fitted line, so F would divide by zero.
        if (sumRealVsModelSquared <= 0.0)
        {
          // This can only happen if the data points are perfectly aligned.
          if (totalRealVsModelSquared <= 0.0)
          {
            // This also means that:
            //    sumYEstimatesSquared <= 0.0
            //    0 < sumYSquared
            // so xy <= 0. This should only happen due to rounding errors (since xy is calculated using two different 
            // methods).
            return new LinearRegressionResult(yColumn.Properties.Name, xColumn.Properties.Name, null, null, null,
                                     null, null, null, df, n, includeInterceptAndSlope);
          }
          // In the same argument positions as the general case below, this passes 0.0 where the
          // p-value goes and infinity for F. The 1.0 held in aAdjPvalue goes where the general
          // case passes r*r.
          f = Double.PositiveInfinity;
          aAdjPvalue = 1.0;
          // A perfect fit has R of exactly +1 or -1, taken from the sign of the slope. A zero
          // slope counts as -1.
          double signCorr = finalBeta > 0 ? 1.0 : -1.0;
          return new LinearRegressionResult(yColumn.Properties.Name, xColumn.Properties.Name, 0.0, f, aAdjPvalue, signCorr, null, null, df, n, includeInterceptAndSlope);
        }
        else
        {
          // Description of the variables below
          //   F ratio
          f = totalRealVsModelSquared * df / sumRealVsModelSquared;
          // The Fisher F distribution uses the p value
          FDistribution fDistribution = new FDistribution(1.0, df);
          // F has 1 and df degrees of freedom. In the example, F = 12.5 * 1 / (1/6) = 75. The
          // p-value can come back null when it cannot be calculated.
          aAdjPvalue = fDistribution.TryCalculatePValue(f.Value);

          // Pearson correlation from the centered sums. In the example, 5 / sqrt(2) / sqrt(38/3)
          // is about 0.993, and its square equals 12.5 / (38/3).
          double r = sumXY / Math.Sqrt(sumX2) / Math.Sqrt(sumY2);
          return new LinearRegressionResult(yColumn.Properties.Name, xColumn.Properties.Name, aAdjPvalue, f,
                                   r * r, r, null, null, df, n, includeInterceptAndSlope);
        }
      }
    }

    /// <summary>
    /// Lazily pairs each column of the first collection with each column of the second, skipping a
    /// column paired with itself. The first column goes to Calculate as Y.
    /// </summary>
    private IEnumerable<DataRelationshipsResultBase> Iterate(IEnumerable<DataColumn> xColumns, HashSet<DataColumn> yColumns, Selection mask)
    {
      foreach (DataColumn xCol in xColumns)
      {
        foreach (DataColumn yCol in yColumns)
        {
          if (xCol != yCol)
          {
            yield return Calculate(xCol, yCol, mask);
          }
        }
      }
    }

    /// <summary>
    /// Yields each unordered pair once, for indices i &lt; j of a list copy. k columns give
    /// k*(k-1)/2 results, so callers mirror them for the other orientation.
    /// </summary>
    private IEnumerable<DataRelationshipsResultBase> IterateUpperTrianglePairs(HashSet<DataColumn> columns, Selection mask)
    {
      List<DataColumn> elementList = new List<DataColumn>(columns);
      int count = columns.Count;

      for (int i = 0; i < count; i++)
      {
        DataColumn x = elementList[i];

        for (int j = i + 1; j < count; j++)
        {
          DataColumn y = elementList[j];

          yield return Calculate(x, y, mask);
        }
      }
    }

    /// <summary>
    /// Scans the table once per batch of up to five X columns by up to five Y columns, making three
    /// passes per scan: means, centered sums, then fitted and residual sums. Each pass needs the
    /// previous pass's results. Each X column is paired with each Y column, and every pair counts
    /// only rows where both values are valid.
    /// </summary>
    private IEnumerable<DataRelationshipsResultBase> CalculateAllPairs(DataTable dataTable, IEnumerable<DataColumn> yColumnsEnumerable, IEnumerable<DataColumn> xColumnsEnumerable,
      Selection mask, IndexSet maskAsIndexSetForSlopeAndInterceptCalculation = null)
    {
      using (var xenumerator = xColumnsEnumerable.GetEnumerator())
      {
        // No X columns means no results, and no Y enumeration is started.
        if (!xenumerator.MoveNext())
        {
          yield break;
        }
        using (var yenumerator = yColumnsEnumerable.GetEnumerator())
        {
          bool xdone = false;
          while (!xdone)
          {
            // Collects the next batch of up to five X columns. xdone becomes true once the
            // enumerator is exhausted, which ends the outer loop after this batch.
            List<DataColumn> xColumns = new List<DataColumn>();
            List<int> xColumnUniqueValues = new List<int>();
            do
            {
              DataColumn xColumn = xenumerator.Current;
              xColumns.Add(xColumn);
              xColumnUniqueValues.Add(xColumn.DistinctValues.Count);
              xdone = !xenumerator.MoveNext();
            }
            while (!xdone && xColumns.Count != 5);
            // The Y enumeration restarts for every X batch, so each X batch meets every Y column.
            yenumerator.Reset();
            // An empty Y collection ends the whole enumeration.
            if (!yenumerator.MoveNext())
            {
              yield break;
            }
            bool ydone = false;
            while (!ydone)
            {
              List<DataColumn> yColumns = new List<DataColumn>();
              List<int> yColumnUniqueValues = new List<int>();
              do
              {
                DataColumn yColumn = yenumerator.Current;
                yColumns.Add(yColumn);
                yColumnUniqueValues.Add(yColumn.DistinctValues.Count);
                ydone = !yenumerator.MoveNext();
              }
              while (!ydone && yColumns.Count != 5);

              // Every statistic is kept per (X, Y) pair, indexed [x][y], because each pair has its
              // own set of rows where both values are valid.
              int xCount = xColumns.Count;
              int yCount = yColumns.Count;

              int[][] totalCount = new int[xCount][];
              double[][] sumx = new double[xCount][];
              double[][] sumy = new double[xCount][];

              double[][] sumysquared = new double[xCount][];
              double[][] sumxy = new double[xCount][];
              double[][] sumxsquared = new double[xCount][];


              double[][] meanx = new double[xCount][];
              double[][] meany = new double[xCount][];

              double[][] beta = new double[xCount][];
              double[][] sumYEstimatesSquared = new double[xCount][];
              double[][] sumRealVsModelSquared = new double[xCount][];

              for (int i = 0; i < xCount; i++)
              {
                totalCount[i] = new int[yCount];
                sumx[i] = new double[yCount];
                sumy[i] = new double[yCount];
                sumysquared[i] = new double[yCount];
                sumxy[i] = new double[yCount];
                sumxsquared[i] = new double[yCount];
                meanx[i] = new double[yCount];
                meany[i] = new double[yCount];
                beta[i] = new double[yCount];
                sumYEstimatesSquared[i] = new double[yCount];
                sumRealVsModelSquared[i] = new double[yCount];
              }

              // Value cursors must be registered on the builder before Build so that the row
              // cursor advances them.
              DataRowCursorBuilder builder = new DataRowCursorBuilder(dataTable);
              var xCursors = new ExpressionCursor<double>[xCount];
              var yCursors = new ExpressionCursor<double>[yCount];
              for (int i = 0; i < xCount; i++)
              {
                xCursors[i] = builder.CreateNumeric(xColumns[i]);
              }
              for (int j = 0; j < yCount; j++)
              {
                yCursors[j] = builder.CreateNumeric(yColumns[j]);
              }

              using (DisposableCollection disposables = new DisposableCollection())
              {
                // Restricts the scan to mask rows. Validity per column is checked inside the
                // loops.
                builder.Where(mask, dataTable, disposables);

                using (DataRowCursor2 cursor = builder.Build())
                {
                  #region First iteration to calcuate datapoints to loop for and mean x and y
                  // First pass: sums and counts of the rows where both columns of a pair are
                  // valid.
                  while (cursor.MoveNext())
                  {
                    for (int i = 0; i < xCount; i++)
                    {
                      if (xCursors[i].IsCurrentValueValid)
                      {
                        double tempX = xCursors[i].CurrentValue;
                        for (int j = 0; j < yCount; j++)
                        {
                          if (yCursors[j].IsCurrentValueValid)
                          {
                            double tempY = yCursors[j].CurrentValue;
                            sumx[i][j] += tempX;
                            sumy[i][j] += tempY;
                            totalCount[i][j]++;
                          }
                        }
                      }
                    }
                  }
                  for (int i = 0; i < xCount; i++)
                  {
                    for (int j = 0; j < yCount; j++)
                    {
                      // A pair with no valid rows gets NaN means from 0/0. This is harmless
                      // because such pairs are rejected below for having fewer than three rows.
                      meanx[i][j] = sumx[i][j] / totalCount[i][j];
                      meany[i][j] = sumy[i][j] / totalCount[i][j];
                    }
                  }
                  #endregion

                  #region Second iteration to calcuate needed statistics
                  // The second pass needs every mean before it can center values, so the cursor is
                  // rewound.
                  cursor.Reset();
                  while (cursor.MoveNext())
                  {
                    for (int i = 0; i < xCount; i++)
                    {
                      if (xCursors[i].IsCurrentValueValid)
                      {
                        for (int j = 0; j < yCount; j++)
                        {
                          if (yCursors[j].IsCurrentValueValid)
                          {
                            double tempXDiff = xCursors[i].CurrentValue - meanx[i][j];
                            double tempYDiff = yCursors[j].CurrentValue - meany[i][j];
                            sumxy[i][j] += tempXDiff * tempYDiff;
                            sumxsquared[i][j] += tempXDiff * tempXDiff;
                            sumysquared[i][j] += tempYDiff * tempYDiff;
                          }
                        }
                      }
                    }
                  }
                  for (int i = 0; i < xCount; i++)
                  {
                    for (int j = 0; j < yCount; j++)
                    {
                      // Infinity marks a pair whose X has no spread, which the result loop
                      // rejects.
                      beta[i][j] = sumxsquared[i][j] > 0 ? sumxy[i][j] / sumxsquared[i][j] : Double.PositiveInfinity;
                    }
                  }

                  // Third pass: fitted values beta*(x - meanX), squared, and squared differences
                  // between fitted and centered Y.
                  cursor.Reset();
                  while (cursor.MoveNext())
                  {
                    for (int i = 0; i < xCount; i++)
                    {
                      if (xCursors[i].IsCurrentValueValid)
                      {
                        for (int j = 0; j < yCount; j++)
                        {
                          if (yCursors[j].IsCurrentValueValid)
                          {
                            double aDiff = xCursors[i].CurrentValue - meanx[i][j];
                            double yDiff = yCursors[j].CurrentValue - meany[i][j];
                            double yEstimate = beta[i][j] * aDiff;
                            sumYEstimatesSquared[i][j] += yEstimate * yEstimate;
                            double estimateVsYDiff = yEstimate - yDiff;
                            sumRealVsModelSquared[i][j] += estimateVsYDiff * estimateVsYDiff;
                          }
                        }
                      }
                    }
                  }
                }
                #endregion

                // Results are produced only after the cursor is disposed, with one result per pair
                // in X-major order.
                for (int ia = 0; ia < xCount; ia++)
                {
                  for (int ja = 0; ja < yCount; ja++)
                  {
                    // Pairs of a column with itself yield nothing and report no progress.
                    if (xColumns[ia] != yColumns[ja])
                    {
                      // It's not possible to estimate three parameters according to a model with only two data points.
                      if (totalCount[ia][ja] < 3 || Double.IsInfinity(beta[ia][ja]) || sumysquared[ia][ja] <= 0.0)
                      {
                        // Too few rows, constant X (infinite beta) or constant Y (zero sum of
                        // squares) give null statistics with a null Df, but the row count is kept.
                        ProgressService.CurrentProgress.TryReportProgress();
                        yield return new LinearRegressionResult(yColumns[ja].Properties.Name, xColumns[ia].Properties.Name, null, null, null,
                                      null, null, null, null, totalCount[ia][ja], includeInterceptAndSlope);
                        continue;
                      }

                      //Use the iteration to calculate pvalue etc
                      double sumYESquared = sumYEstimatesSquared[ia][ja]; //independent variable explained sum (of squares)
                      double sumRealVsModelESquared = sumRealVsModelSquared[ia][ja]; //unexplained sum (of squares)
                      // Only defined here, after the three-row check, so df is at least 1.
                      int df = totalCount[ia][ja] - 2;
                      double ?interceptLocal = null;
                      double ?slopeLocal = null;
                      // Runs only on the intercept-and-slope path, fitting on the index-set rows
                      // of this X and Y pair.
                      if (maskAsIndexSetForSlopeAndInterceptCalculation != null)
                      {
                        var linearCurveFitModel = new LinearCurveFitModel();
                        var data = new XYCurveFitData(maskAsIndexSetForSlopeAndInterceptCalculation, xColumns[ia], yColumns[ja]);
                        if (linearCurveFitModel.Fit(data))
                        {
                          // Intercept and slope are the fit variables named "a" and "b". Each
                          // stays null if the fit fails or the variable is absent.
                          interceptLocal = linearCurveFitModel.CurveFitVariables.FirstOrDefault(v => v.Name == "a")?.Value;
                          slopeLocal = linearCurveFitModel.CurveFitVariables.FirstOrDefault(v => v.Name == "b")?.Value;
                        }
                      }

                      // Check for correlation undefined.
                      // Real *vs* real == 0.0 means all real values are exactly on the linear model.
                      if (sumRealVsModelSquared[ia][ja] <= 0.0)
                      {
                        // This can only happen if the data points are perfectly aligned.
                        if (sumYESquared <= 0.0)
                        {
                          // This also means that:
                          //    sumRealVsModelESquared <= 0.0
                          //    0 < sumYSquared
                          // so xy <= 0. This should only happen due to rounding errors (since xy is calculated using two different 
                          // methods).
                          ProgressService.CurrentProgress.TryReportProgress();
                          yield return new LinearRegressionResult(yColumns[ja].Properties.Name, xColumns[ia].Properties.Name, null, null, null,
                            null, interceptLocal, slopeLocal, df, totalCount[ia][ja], includeInterceptAndSlope);
                          continue;
                        }
                        // On a perfect fit, the result carries the same 0.0, infinity, 1.0 and ±1
                        // values as Calculate, together with any fitted intercept and slope.
                        var fDouble = Double.PositiveInfinity;
                        double aAdjDouble = 1.0;
                        double signCorr = beta[ia][ja] > 0 ? 1.0 : -1.0;
                        ProgressService.CurrentProgress.TryReportProgress();
                        yield return new LinearRegressionResult(yColumns[ja].Properties.Name, xColumns[ia].Properties.Name, 0.0, fDouble, aAdjDouble,
                          signCorr, interceptLocal, slopeLocal, df, totalCount[ia][ja], includeInterceptAndSlope);
                      }
                      else
                      {
                        //Description of the variables below
                        // F ratio
                        var fDouble = sumYESquared * df / sumRealVsModelESquared;
                        // The Fisher F distribution uses the p value
                        FDistribution fDistribution = new FDistribution(1, df);
                        // F with 1 and df degrees of freedom, the same formula as Calculate. The
                        // p-value may be null.
                        double? aAdjDouble = fDistribution.TryCalculatePValue(fDouble);
                        // Pearson r from the centered sums of the second pass.
                        double r = sumxy[ia][ja] / Math.Sqrt(sumxsquared[ia][ja]) / Math.Sqrt(sumysquared[ia][ja]);
                        ProgressService.CurrentProgress.TryReportProgress();
                        yield return new LinearRegressionResult(yColumns[ja].Properties.Name, xColumns[ia].Properties.Name, aAdjDouble, fDouble,
                          r * r, r, interceptLocal, slopeLocal, df, totalCount[ia][ja], includeInterceptAndSlope);
                      }
                    }
                  }
                }
              }
            }
            // Cancellation is checked once per X batch, after all its Y batches have been yielded.
            ProgressService.CurrentProgress.CheckCancel();
          }
        }
      }
    }
  }

  #endregion


  #region XYCurveFitData
  /// <summary>
  /// Exposes two columns plus a row index set through ICurveFitData, so a linear curve fit can read
  /// X and Y values on those rows.
  /// </summary>
  internal class XYCurveFitData : ICurveFitData
  {
    private IndexSet mask;
    private DataColumn yColumn;
    private DataColumn xColumn;

    public XYCurveFitData(IndexSet mask, DataColumn xColumn,  DataColumn yColumn)
    {
      this.mask = mask;
      this.xColumn = xColumn;
      this.yColumn = yColumn;
    }
    /// <summary>
    /// Reads values from the column's implementation column. A null implementation column is
    /// refused with an exception.
    /// </summary>
    public DataValueCursor<double> CreateXCursor()
    {
      var lDataColumn = DataColumn.GetImplementationColumn(xColumn);
      if (lDataColumn == null)
      {
        throw ExceptionHelper.InvalidOperation("A numeric cursor cannot be created on a hierarchy.");
      }

      return DataColumnValueCursor<double>.CreateNumeric(lDataColumn, false, 0.0, true,
        ApiCompatibilityDataRowCursorContext.Create(lDataColumn));
    }

    public DataValueCursor<double> CreateYCursor()
    {
      var lDataColumn = DataColumn.GetImplementationColumn(yColumn);
      if (lDataColumn == null)
      {
        throw ExceptionHelper.InvalidOperation("A numeric cursor cannot be created on a hierarchy.");
      }

      return DataColumnValueCursor<double>.CreateNumeric(lDataColumn, false, 0.0, true,
        ApiCompatibilityDataRowCursorContext.Create(lDataColumn));
    }

    /// <summary>
    /// Rows come from the table that owns the X column, limited to the stored index set, with the
    /// given cursors positioned on each row.
    /// </summary>
    public IEnumerable<DataRow> GetRows(params DataValueCursor[] valueCursors)
    {
      return xColumn.Context.GetAncestor<DataTable>().GetRows(mask, valueCursors);
    }
  }
  #endregion
}
