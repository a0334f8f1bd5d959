/*
 * Computes, for each row of a line chart's numeric matrix, a similarity score and a rank against a
 * master vector, and writes both as new columns into the target table. CalculateCore reads the
 * chart and matrix through the settings' cross-matrix provider, and falls back to two all-null
 * columns when the chart is missing, its plot model has errors, the matrix is null or the master
 * vector's length doesn't match. GetMasterValues builds the master vector from fixed values, from
 * per-column mean, maximum or minimum, or from a piecewise-linear prototype shape spanning the
 * matrix's total range. The similarity results come back in mask order and are mapped back onto
 * base rows through a reverse lookup of the mask. Column names are taken from earlier results when
 * they exist, so a rerun keeps the same names, and the data history and column description report
 * the measure, the master method and the master values.
 */
namespace Elteno.Dxp.Application.Calculations
{
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.Globalization;
    using System.Runtime.Serialization;
    using System.Text;

    using Elteno.Dxp.Application.Properties;
    using Elteno.Dxp.Application.Visuals;
    using Elteno.Dxp.Data;
    using Elteno.Dxp.Data.Collections;
    using Elteno.Dxp.Data.Columns;
    using Elteno.Dxp.Data.Computations;
    using Elteno.Dxp.Data.Cxx;
    using Elteno.Dxp.Data.DataOverview;
    using Elteno.Dxp.Data.Formatters;
    using Elteno.Dxp.Data.NumericDataSet;
    using Elteno.Dxp.Data.NumericDataSet.Computations;
    using static Elteno.Dxp.Data.NumericDataSet.Computations.ReplaceEmpty.Interpolation;
    using Elteno.Dxp.Data.NumericDataSet.Computations.Similarity;
    using Elteno.Dxp.Data.Persistence;
    using Elteno.Dxp.Data.Tools;
    using Elteno.Dxp.Framework.ImmutableCollections;
    using UtilitiesLocal = Elteno.Dxp.Internal.Utilities;
    using System.Linq;

    /// <summary>
    /// An implementation of <see cref="Calculation{TSettings,TResult}"/> using line similarity measure.
    /// </summary>
    [Elteno.Dxp.Framework.Persistence.PersistenceVersion(2, 0)]
    [Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
    [Serializable]
    internal class LineSimilarityCalculation : Calculation<LineSimilarityCalculationSettings, LineSimilarityResult>
    {
        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        internal LineSimilarityCalculation()
            : base(new LineSimilarityCalculationSettings(), new LineSimilarityResult())
        {
        }
        /// <summary>
        /// Deserialization constructor; all state is restored by the base class, matching
        /// GetObjectData, which also writes only base data.
        /// </summary>
        private LineSimilarityCalculation(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
        }

        #region Internal methods

        /// <summary>
        /// Gets a value specifying the data pool reference type used when serializing columns that do not have serializable
        /// expressions.
        /// </summary>
        internal override DataPoolReferenceType DataPoolReferenceType => DataPoolReferenceType.LineSimilarity;

        /// <inheritdocs/>
        internal override void EnsureConsistency()
        {
            // The base checks run first, then the settings check their own state.
            base.EnsureConsistency();

            this.CalculationSettings.EnsureConsistency();
        }

        /// <inheritdoc/>
        internal override DataSourceNode GetDataOverviewDataSourceNode()
        {
            // The data overview node always uses the fixed line similarity icon and the
            // calculation's current name.
            return DataSourceNode.CreateFx("icon_line_similarity.svg", this.Name);
        }

        #endregion

        #region Protected methods

        /// <inheritdoc/>
        protected override void CalculateCore(
            ResultAccumulator resultAccumulator)
        {
            // Without a line chart no matrix can be built, so the output columns are still added
            // but filled with nulls, and the target table still gets both result columns.
            LineChart lineChart = this.CalculationSettings.CrossMatrixProvider.LineChart;
            if (lineChart == null)
            {
                AddInvalidColumns(resultAccumulator);
                return;
            }

            // Runs only once a chart is known to exist, and before the plot model error check and
            // the matrix read that follow.
            this.CalculationSettings.CrossMatrixProvider.InitFilterSelections();

            if (lineChart.PlotDataModel.HasErrors)
            {
                AddInvalidColumns(resultAccumulator);
                return;
            }

            // This provider is used only for the description text of the similarity column.
            LineChartMatrixProvider matrixProvider = this.CalculationSettings.MatrixProvider;

            NumericDataSet matrix = this.CalculationSettings.CrossMatrixProvider.NumericDataSet;
            if (matrix == null)
            {
                AddInvalidColumns(resultAccumulator);
                return;
            }
            

            // Computed before the length check below: fixed master values may not match the
            // matrix's column count, and shape-based values come back empty when the matrix has no
            // non-empty values, and both cases end in null columns.
            List<double> masterValues = GetMasterValues(matrix);

            CxxSession cxxSession = base.Context.GetService<CxxSession>();
            GlobalMethodRegistry globalMethodRegistry = base.Context.GetService<GlobalMethodRegistry>();

            // The masked matrix supplies the rows handed to the calculator; its Mask lists the
            // base row indices of those rows, in the same order as the result arrays.
            NumericDataSetMasked maskedMatrix = new NumericDataSetMasked(matrix);
            // Throws NotSupportedException for any measure other than correlation or euclidean,
            // before any column is built.
            LineSimilarityMeasure similarityMeasure = this.GetSimilarityMeasure();

            // For example, a matrix with 5 columns and 4 fixed master values gives null columns,
            // not a partial comparison.
            if (masterValues.Count != matrix.ColumnCount)
            {
                AddInvalidColumns(resultAccumulator);
                return;
            }
            

            // The calculator takes the master vector as a plain array, so the list is copied
            // element by element.
            double[] masterVector = new double[masterValues.Count];
            for (int i = 0; i < masterValues.Count; i++)
            {
                masterVector[i] = masterValues[i];
            }

            // The result holds one similarity and one rank per masked row, both indexed by
            // position in the mask.
            SimilarityResult resultArrays = SimilarityCalculator.Calculate(maskedMatrix.GetRows(), masterVector, similarityMeasure);

            // Create similarity column
            string similarityColumnName = GetSimilarityColumnName();

            // Reuses the earlier rank column's name if there is one; otherwise appends " (rank)",
            // so a similarity column "Sim" gives "Sim (rank)".
            string rankColumnName = GetRankColumnName(similarityColumnName);
            
            // Create column property bags, add information to descriptions.
            IDataPropertyContainer similarityColumnProperties = DataPropertyRegistry.GetDefaultColumnProperties();
            // An empty DistanceMeasure is described as "correlation", the same default that
            // GetSimilarityMeasure applies to the computation.
            similarityColumnProperties.SetProperty(
                "Description",
                GenerateDescription(GetAnnotation(masterValues, string.IsNullOrEmpty(this.CalculationSettings.DistanceMeasure) ? "correlation" : this.CalculationSettings.DistanceMeasure), matrixProvider));

            // G3 shows three significant digits, so 0.98765 appears as 0.988.
            NumberFormatter similarityColumnFormatter = (NumberFormatter)DataType.Real.CreateLocalizedFormatter();
            similarityColumnFormatter.FormatString = "G3";

            similarityColumnProperties.SetProperty("Formatter", similarityColumnFormatter);

            // Collects the lineage of the result: each dependent column adds its own origin, and
            // each hierarchy column in a dependent table adds one origin per level instead.
            ImmutableListBuilder<ColumnOrigin> origins = new ImmutableListBuilder<ColumnOrigin>(Array.Empty<ColumnOrigin>());

            foreach (var dataColumn in base.DependsOnColumns)
            {
                origins.Add(dataColumn.Source.ImplementationColumn.ColumnOrigin);
            }

            foreach (var dataTable in DependsOnTables)
            {
                foreach (var dataColumn in dataTable.Columns)
                {
                    var hierarchyColumnImpl = dataColumn.AsHierarchyColumnImpl();
                    if (hierarchyColumnImpl != null)
                    {
                        for (int levelNumber = 0; levelNumber < hierarchyColumnImpl.CxxDataHierarchyImpl.LevelCount; levelNumber++)
                        {
                            origins.Add(hierarchyColumnImpl.CxxDataHierarchyImpl.GetLevelOrigin(levelNumber));
                        }
                    }
                    else
                    {
                        origins.Add(dataColumn.Source.ImplementationColumn.ColumnOrigin);
                    }
                }
            }

            // Both output columns share this single indirect origin.
            ColumnOrigin origin = ColumnOrigin.Indirect(OriginCalculationType.LineSimilarity, origins.Build());

            ColumnBuilder<double> similarityColumnBuilder = new ColumnBuilder<double>(cxxSession, globalMethodRegistry, similarityColumnProperties, similarityColumnName, DataType.Real, origin, resultAccumulator.DisposableCollection);

            // Create rank column
            IDataPropertyContainer rankColumnProperties = DataPropertyRegistry.GetDefaultColumnProperties();
            // The rank column is marked with the Numbers category; the similarity column gets a
            // number formatter instead.
            rankColumnProperties.SetProperty("EltenoDefaultCategory", ColumnCategory.Numbers.ToString());

            ColumnBuilder<int> rankColumnBuilder = new ColumnBuilder<int>(cxxSession, globalMethodRegistry, rankColumnProperties, rankColumnName, DataType.Integer, origin, resultAccumulator.DisposableCollection);

            IndexSet mask = maskedMatrix.Mask;
            // Maps each base row index in the mask to its position in the result arrays; a mask of
            // {0, 2, 5} gives {0→0, 2→1, 5→2}, so row 5's score is Similarites[2].
            Dictionary<int, int> reverseMask = new Dictionary<int, int>();
            int counter = 0;
            foreach (int maskValue in mask)
            {
                reverseMask[maskValue] = counter;
                counter++;
            }

            // With a mask capacity of one, exactly one item goes into each builder: row 0's result
            // if row 0 is in the mask, otherwise an invalid item.
            if (mask.Capacity == 1)
            {
                if (!reverseMask.TryGetValue(0, out var resultIndex))
                {
                    similarityColumnBuilder.AddInvalidItem();
                    rankColumnBuilder.AddInvalidItem();
                }
                else
                {
                    similarityColumnBuilder.AddItem(resultArrays.Similarites[resultIndex]);
                    rankColumnBuilder.AddItem(resultArrays.Ranks[resultIndex]);
                }
            }
            else
            {
                // Inserting elements to the right place.
                int[] rowIndex = this.CalculationSettings.CrossMatrixProvider.GetFeatureForEachBaseRow().ToArray();

                foreach (int tmp in rowIndex)
                {
                    // Negative entries and rows left out by the mask both become invalid items;
                    // for rowIndex {2, -1, 0} and reverseMask {0→0, 2→1} the columns get result 1,
                    // invalid, result 0.
                    if (tmp < 0 || !reverseMask.TryGetValue(tmp, out var resultIndex))
                    {
                        similarityColumnBuilder.AddInvalidItem();
                        rankColumnBuilder.AddInvalidItem();
                    }
                    else
                    {
                        similarityColumnBuilder.AddItem(resultArrays.Similarites[resultIndex]);
                        rankColumnBuilder.AddItem(resultArrays.Ranks[resultIndex]);
                    }
                }
            }

            // Built only after every row has been added, so both columns have the same length.
            var similarityColumn = similarityColumnBuilder.Build();
            var rankColumn = rankColumnBuilder.Build();

            // Registered under the result identifiers that GetSimilarityColumnName and
            // GetRankColumnName read on the next run to reuse the names.
            resultAccumulator.AddColumns(LineSimilarityResult.CalculationResultsIdentifiers.SimilarityColumn, this.CalculationSettings.TargetTableReference, similarityColumn);
            resultAccumulator.AddColumns(LineSimilarityResult.CalculationResultsIdentifiers.RankColumn, this.CalculationSettings.TargetTableReference, rankColumn);
        }

        /// <inheritdoc/>
        protected override void GenerateDataHistoryCore(DataHistoryBuilder builder)
        {
            // The distance measure is recorded as the raw setting string, which may be empty, and
            // the master method by its name.
            builder.AddDetail(Resources.DataTableHistory_DistanceMeasure, this.CalculationSettings.DistanceMeasure);
            builder.AddDetail(Resources.DataTableHistory_LineSimilarityMasterMethod, this.CalculationSettings.MasterMethod.Name);

            ImmutableListBuilder<string> columnNames = new ImmutableListBuilder<string>(Array.Empty<string>());
            // Missing result columns are skipped; when neither exists, the list holds a single
            // "None" entry so the detail is never empty.
            if (CalculationResults.SimilarityColumn != null)
            {
                columnNames.Add(CalculationResults.SimilarityColumn.Name);
            }
            if (CalculationResults.RankColumn != null)
            {
                columnNames.Add(CalculationResults.RankColumn.Name);
            }
            if (columnNames.Count == 0)
            {
                columnNames.Add(Elteno.Dxp.Data.Properties.Resources.None);
            }

            // Falls back to "None" when no target table is set.
            string tableName = Elteno.Dxp.Data.Properties.Resources.None;
            if (CalculationSettings.TargetTableReference != null)
            {
                 tableName = CalculationSettings.TargetTableReference.Name;
            }
            builder.AddDetail(Resources.DataTableHistory_OutputColumnTable, tableName);

            builder.AddDetail(Resources.DataTableHistory_ResultColumns, columnNames.Build());
        }

        /// <inheritdoc/>
        protected override void GetObjectData(
            SerializationInfo info,
            StreamingContext context)
        {
            // Writes only base data; this class keeps no serialized fields of its own.
            base.GetObjectData(info, context);
        }
        #endregion

        #region Private static methods
        /// <summary>
        /// Returns the maximum of each column over its non-empty values; minValueMatrix tracks the
        /// largest value in the whole matrix and fills columns with no values, so rows (1, empty,
        /// 2) and (3, empty, 5) give [3, 5, 5].
        /// </summary>
        private static List<double> CalculateMaximum(NumericDataSet matrix)
        {
            double minValueMatrix = double.MinValue;

            List<double> maximums = new List<double>(matrix.ColumnCount);
            List<int> nonEmptyCounters = new List<int>(matrix.ColumnCount);

            for (int i = 0; i < matrix.ColumnCount; i++)
            {
                maximums.Add(double.MinValue);
                nonEmptyCounters.Add(0);
            }

            foreach (double?[] row in matrix.GetValues())
            {
                for (int i = 0; i < row.Length; i++)
                {
                    double? value = row[i];
                    if (value.HasValue)
                    {
                        if (maximums[i] < value.Value)
                        {
                            maximums[i] = value.Value;
                        }

                        if (minValueMatrix < value.Value)
                        {
                            minValueMatrix = value.Value;
                        }

                        nonEmptyCounters[i]++;
                    }
                }
            }

            for (int i = 0; i < matrix.ColumnCount; i++)
            {
                // A fully empty matrix leaves double.MinValue in every entry, because
                // minValueMatrix never changes.
                if (nonEmptyCounters[i] == 0)
                {
                    // Column with all empty values (never encountered any values).
                    maximums[i] = minValueMatrix;
                }
            }

            return maximums;
        }

        /// <summary>
        /// Sums each column's non-empty values and divides by their count; a column with values 2,
        /// empty, 4 gives 3.
        /// </summary>
        private static List<double> CalculateMean(NumericDataSet matrix)
        {
            List<double> means = new List<double>(matrix.ColumnCount);
            List<int> nonEmptyCounters = new List<int>(matrix.ColumnCount);

            for (int i = 0; i < matrix.ColumnCount; i++)
            {
                means.Add(0.0);
                nonEmptyCounters.Add(0);
            }

            foreach (double?[] row in matrix.GetValues())
            {
                for (int i = 0; i < row.Length; i++)
                {
                    double? value = row[i];
                    if (value.HasValue)
                    {
                        means[i] += value.Value;
                        nonEmptyCounters[i]++;
                    }
                }
            }

            for (int i = 0; i < matrix.ColumnCount; i++)
            {
                // Columns with no values keep the starting 0.0 rather than taking a matrix-wide
                // fallback.
                if (nonEmptyCounters[i] > 0)
                {
                    means[i] = means[i] / nonEmptyCounters[i];
                }
            }

            return means;
        }

        /// <summary>
        /// Calculates the total minimum and maximum of the data. Empty values are ignored.
        /// </summary>
        /// <param name="matrix">The data matrix.</param>
        /// <param name="min">The minimum value.</param>
        /// <param name="max">The maximum value.</param>
        private static void CalculateMinMax(NumericDataSet matrix, out DataValue<double> min, out DataValue<double> max)
        {
            // Both stay null until the first non-empty value, and remain null for a matrix with no
            // values; GetMasterValues checks for this before building a prototype.
            min = null;
            max = null;

            foreach (double?[] row in matrix.GetValues())
            {
                foreach (double? value in row)
                {
                    // Ignore empty values.
                    if (!value.HasValue)
                    {
                        continue;
                    }

                    // Get total range.
                    if (min == null)
                    {
                        min = DataValue.Create(value.Value);
                    }
                    else
                    {
                        // The DataValue created for the first value is updated in place through
                        // ValidValue instead of being replaced.
                        double newMin = Math.Min(value.Value, min.ValidValue);
                        min.ValidValue = newMin;
                    }

                    if (max == null)
                    {
                        max = DataValue.Create(value.Value);
                    }
                    else
                    {
                        double newMax = Math.Max(value.Value, max.ValidValue);
                        max.ValidValue = newMax;
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors CalculateMaximum: the minimum of each column over its non-empty values, with
        /// maxValueMatrix tracking the smallest value in the whole matrix and filling columns that
        /// have none.
        /// </summary>
        private static List<double> CalculateMinimum(NumericDataSet matrix)
        {
            double maxValueMatrix = double.MaxValue;

            List<double> minimums = new List<double>(matrix.ColumnCount);
            List<int> nonEmptyCounters = new List<int>(matrix.ColumnCount);

            for (int i = 0; i < matrix.ColumnCount; i++)
            {
                minimums.Add(double.MaxValue);
                nonEmptyCounters.Add(0);
            }

            foreach (double?[] row in matrix.GetValues())
            {
                for (int i = 0; i < row.Length; i++)
                {
                    double? value = row[i];
                    if (value.HasValue)
                    {
                        if (minimums[i] > value.Value)
                        {
                            minimums[i] = value.Value;
                        }

                        if (maxValueMatrix > value.Value)
                        {
                            maxValueMatrix = value.Value;
                        }

                        nonEmptyCounters[i]++;
                    }
                }
            }

            for (int i = 0; i < matrix.ColumnCount; i++)
            {
                if (nonEmptyCounters[i] == 0)
                {
                    // Column with all empty values (never encountered any values).
                    minimums[i] = maxValueMatrix;
                }
            }

            return minimums;
        }
        /// <summary>
        /// Calculates the prototype for the current settings.
        /// </summary>
        /// <param name="matrix">The data matrix.</param>
        /// <param name="settings">The calculation settings.</param>
        /// <param name="minValue">The total minimum value across all columns.</param>
        /// <param name="maxValue">The total maximum value across all columns.</param>
        private static double[] CalculatePrototype(
            NumericDataSet matrix,
            LineSimilarityCalculationSettings settings,
            DataValue<double> minValue,
            DataValue<double> maxValue)
        {
            // Builds a prototype line over column positions 0 to n-1 from two linear pieces that
            // meet at the middle position; callers pass non-null min and max.
            var minValueMatrix = minValue.ValidValue;
            var maxValueMatrix = maxValue.ValidValue;

            InterpolationFunction firstComputation = null;
            InterpolationFunction secondComputation = null;
            // The split lies at the middle position: 5 columns give (5-1)/2 = 2, 4 columns give
            // 1.5.
            double splitPoint = (matrix.ColumnCount - 1) / 2.0;
            var masterMethod = settings.MasterMethod;
            var inputs = matrix.ColumnCount;
            var x = new double[inputs];
            for (int k = 0; k < inputs; k++)
            {
                x[k] = k;
            }

            // Ascending and Descending use one straight line over the whole range, so both halves
            // share the same function.
            if (masterMethod.Equals(MasterMethod.Ascending))
            {
                firstComputation = InterpolateLinear(x[0], minValueMatrix, x[inputs - 1], maxValueMatrix);
                secondComputation = firstComputation;
            }
            else if (masterMethod.Equals(MasterMethod.Descending))
            {
                firstComputation = InterpolateLinear(x[0], maxValueMatrix, x[inputs - 1], minValueMatrix);
                secondComputation = firstComputation;
            }
            else if (masterMethod.Equals(MasterMethod.AscendingDescending))
            {
                // With min 0, max 10 and 5 columns, positions 0..2 rise 0, 5, 10 and positions
                // 3..4 fall to 5, 0.
                firstComputation = InterpolateLinear(x[0], minValueMatrix, splitPoint, maxValueMatrix);
                secondComputation = InterpolateLinear(splitPoint, maxValueMatrix, x[inputs - 1], minValueMatrix);
            }
            else if (masterMethod.Equals(MasterMethod.AscendingFlat))
            {
                firstComputation = InterpolateLinear(x[0], minValueMatrix, splitPoint, maxValueMatrix);
                secondComputation = InterpolateLinear(splitPoint, maxValueMatrix, x[inputs - 1], maxValueMatrix);
            }
            else if (masterMethod.Equals(MasterMethod.DescendingAscending))
            {
                firstComputation = InterpolateLinear(x[0], maxValueMatrix, splitPoint, minValueMatrix);
                secondComputation = InterpolateLinear(splitPoint, minValueMatrix, x[inputs - 1], maxValueMatrix);
            }
            else if (masterMethod.Equals(MasterMethod.DescendingFlat))
            {
                firstComputation = InterpolateLinear(x[0], maxValueMatrix, splitPoint, minValueMatrix);
                secondComputation = InterpolateLinear(splitPoint, minValueMatrix, x[inputs - 1], minValueMatrix);
            }
            else if (masterMethod.Equals(MasterMethod.FlatAscending))
            {
                firstComputation = InterpolateLinear(x[0], minValueMatrix, splitPoint, minValueMatrix);
                secondComputation = InterpolateLinear(splitPoint, minValueMatrix, x[inputs - 1], maxValueMatrix);
            }
            else if (masterMethod.Equals(MasterMethod.FlatDescending))
            {
                firstComputation = InterpolateLinear(x[0], maxValueMatrix, splitPoint, maxValueMatrix);
                secondComputation = InterpolateLinear(splitPoint, maxValueMatrix, x[inputs - 1], minValueMatrix);
            }
            else
            {
                // Only the shape methods are handled here; GetMasterValues handles the fixed and
                // per-column methods before reaching this code, and any other value throws.
                throw new InvalidOperationException("Unknown master method: '" + masterMethod + "'.");
            }

            double[] outputs = new double[inputs];
            int i = 0;

            // The first loop covers positions up to the split and the second the rest; with 4
            // columns and split 1.5, positions 0 and 1 use the first piece and 2 and 3 the second.
            // A null interpolation result is stored as NaN.
            while (i < inputs && x[i] <= splitPoint)
            {
                double? nullableOutput = firstComputation(x[i]);
                outputs[i] = nullableOutput.HasValue ? nullableOutput.Value : double.NaN;
                i++;
            }

            while (i < inputs && x[i] >= splitPoint)
            {
                double? nullableOutput = secondComputation(x[i]);
                outputs[i] = nullableOutput.HasValue ? nullableOutput.Value : double.NaN;
                i++;
            }

            return outputs;
        }

        /// <summary>
        /// Description layout: the localized tool title, a separator, the annotation, a separator,
        /// a blank line, then the matrix provider's description.
        /// </summary>
        private static string GenerateDescription(string inputDescription, LineChartMatrixProvider numericMatrixProvider)
        {
            StringBuilder description = new StringBuilder();

            description.AppendLine(UtilitiesLocal.Localization.Format(Resources.AnnotationLineSimilarityTool));
            description.AppendLine("------------------------------");
            description.AppendLine(inputDescription);
            description.AppendLine("------------------------------");
            description.AppendLine();

            description.AppendLine(numericMatrixProvider.Description);

            return description.ToString();
        }

        /// <summary>
        /// Formats each master value with invariant g4 and joins them with ", ", so [1.23456, 2]
        /// becomes "1.235, 2", then appends the display name of the measure.
        /// </summary>
        private static string GetAnnotation(IList<double> numVector, string similaritySpec)
        {
            StringBuilder annotation = new StringBuilder();

            StringBuilder numVectorBuilder = new StringBuilder();

            var numV = numVector;
            for (int i = 0; i < numV.Count; i++)
            {
                numVectorBuilder.Append(string.Format(NumberFormatInfo.InvariantInfo, "{0:g4}", numV[i]));
                if (i != numV.Count - 1)
                {
                    numVectorBuilder.Append(", ");
                }
            }

            annotation.Append(UtilitiesLocal.Localization.Format(Resources.LineSimilarityAnnotationMasterValues, numVectorBuilder));

            annotation.Append(UtilitiesLocal.Localization.Format(Data.Properties.Resources.AnnotationSimilarityMeasure, GetSimilarityMeasure(similaritySpec)));

            return annotation.ToString();
        }



        /// <summary>
        /// Maps a measure spec to a display name, ignoring case; any name not listed throws
        /// ArgumentException.
        /// </summary>
        private static string GetSimilarityMeasure(string similarityMeasure)
        {
            if (similarityMeasure.Equals("block", StringComparison.OrdinalIgnoreCase))
            {
                return "City block";
            }
            else if (similarityMeasure.Equals("Correlation", StringComparison.OrdinalIgnoreCase))
            {
                return Data.Properties.Resources.SimilarityMeasureCorrelation;
            }
            else if (similarityMeasure.Equals("CosineCorrelation", StringComparison.OrdinalIgnoreCase))
            {
                return "Cosine correlation";
            }
            else if (similarityMeasure.Equals("Euclidean", StringComparison.OrdinalIgnoreCase))
            {
                return "Euclidean";
            }
            else
            {
                throw new ArgumentException("Unknown similarity measure.");
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Fills both result columns with nulls, using the same names as the normal path and the
        /// target table's row count, so the table still gets both columns when the calculation
        /// can't run; TargetTableReference must be set.
        /// </summary>
        private void AddInvalidColumns(ResultAccumulator resultAccumulator)
        {
            CxxSession cxxSession = base.Context.GetService<CxxSession>();
            GlobalMethodRegistry globalMethodRegistry = base.Context.GetService<GlobalMethodRegistry>();

            DataTable targetTableReference = this.CalculationSettings.TargetTableReference;
            
            string similarityColumnName = GetSimilarityColumnName();

            CxxViewResult viewResult = ColumnFactory.CreateConstantNullColumn(cxxSession, globalMethodRegistry, DataType.Real, targetTableReference.RowCount, similarityColumnName);
            resultAccumulator.AddColumns(LineSimilarityResult.CalculationResultsIdentifiers.SimilarityColumn, this.CalculationSettings.TargetTableReference, viewResult.Columns[0]);

            viewResult = ColumnFactory.CreateConstantNullColumn(cxxSession, globalMethodRegistry, DataType.Integer, targetTableReference.RowCount, GetRankColumnName(similarityColumnName));
            resultAccumulator.AddColumns(LineSimilarityResult.CalculationResultsIdentifiers.RankColumn, targetTableReference, viewResult.Columns[0]);
        }

        /// <summary>
        /// An empty setting defaults to correlation, and only correlation and euclidean are
        /// accepted, ignoring case.
        /// </summary>
        private LineSimilarityMeasure GetSimilarityMeasure()
        {
            string similarityMeasure = this.CalculationSettings.DistanceMeasure;

            if (string.IsNullOrEmpty(similarityMeasure))
            {
                similarityMeasure = "correlation";
            }

            LineSimilarityMeasure similarityMeasureStrategy;
            if (similarityMeasure.Equals("correlation", StringComparison.OrdinalIgnoreCase))
            {
                similarityMeasureStrategy = LineSimilarityMeasure.Correlation;
            }
            else if (similarityMeasure.Equals("euclidean", StringComparison.OrdinalIgnoreCase))
            {
                similarityMeasureStrategy = LineSimilarityMeasure.Euclidean;
            }
            else
            {
                throw new NotSupportedException(
                    string.Format(CultureInfo.InvariantCulture, "The value '{0}' for parameter '{1}' is not supported.", similarityMeasure, "similarityMeasure"));
            }

            return similarityMeasureStrategy;
        }

        private List<double> GetMasterValues(NumericDataSet matrix)
        {
            List<double> masterValues = new List<double>();
            // The Average method takes the settings' fixed values as they are, without checking
            // their count against the matrix.
            if (this.CalculationSettings.MasterMethod.Equals(MasterMethod.Average))
            {
                // Use fixed master vector.
                foreach (double x in this.CalculationSettings.FixedMasterValues)
                {
                    masterValues.Add(x);
                }
            }
            else if (this.CalculationSettings.MasterMethod.Equals(MasterMethod.MeanValue))
            {
                masterValues = LineSimilarityCalculation.CalculateMean(matrix);
            }
            else if (this.CalculationSettings.MasterMethod.Equals(MasterMethod.MaximumValue))
            {
                masterValues = LineSimilarityCalculation.CalculateMaximum(matrix);
            }
            else if (this.CalculationSettings.MasterMethod.Equals(MasterMethod.MinimumValue))
            {
                masterValues = LineSimilarityCalculation.CalculateMinimum(matrix);
            }
            else
            {
                // Calculates the master values from the shape between the total minimum and maximum.
                LineSimilarityCalculation.CalculateMinMax(matrix, out DataValue<double> minValue, out DataValue<double> maxValue);

                // Both bounds are null only when the matrix has no non-empty values; the list then
                // stays empty and fails the length check in CalculateCore.
                if (minValue != null && maxValue != null)
                {
                    var prototype = LineSimilarityCalculation.CalculatePrototype(matrix, this.CalculationSettings, minValue, maxValue);
                    foreach (double x in prototype)
                    {
                        masterValues.Add(x);
                    }
                }
            }
            return masterValues;
        }

        private string GetRankColumnName(string similarityColumnName)
        {
            string rankColumnName;
            // Keeps the name of the rank column from an earlier result, so the name stays the same
            // across reruns.
            if (CalculationResults.RankColumn != null)
            {
                rankColumnName = CalculationResults.RankColumn.Name;
            }
            else
            {
                rankColumnName = similarityColumnName + " (rank)";
            }
            return rankColumnName;
        }

        private string GetSimilarityColumnName()
        {
            string similarityColumnName;
            // Keeps the earlier similarity column's name; on the first run it falls back to the
            // name of the enclosing calculation.
            if (CalculationResults.SimilarityColumn != null)
            {
                similarityColumnName = CalculationResults.SimilarityColumn.Name;
            }
            else
            {
                similarityColumnName = CalculationSettings.Context.GetAncestor<Calculation>().Name;
            }
            return similarityColumnName;
        }
        #endregion

        #region PropertyNames class

        /// <summary>
        /// Static names for properties on this and classes kept within this assembly.
        /// </summary>
        public abstract new class PropertyNames : Calculation<LineSimilarityCalculationSettings, LineSimilarityResult>.PropertyNames
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="PropertyNames"/> class.
            /// </summary>
            protected PropertyNames()
            {
            }
        }
        #endregion
    }
}
