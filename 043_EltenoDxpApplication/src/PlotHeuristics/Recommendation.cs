using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using JetBrains.Annotations;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.Preprocessing;
using Elteno.Dxp.Data.Methods.BinningMethods;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.PlotHeuristics
{
	/// <summary>
	/// The base class for different kinds of recommendations. Shouldn't be used by client code.
	/// <para>To find recommendations use the <see cref="BasePlotHeuristics.GetRecommendedVisuals(IRecommendationInput)"/> method.</para>
	/// </summary>
	abstract class Recommendation
	{
		private readonly DrillDownInfo drillDownInfo;
		private readonly DocumentNodeHandle<DataTable> dataTable;
		private readonly ColumnNodeHandlePermutation permutation;
		/// <summary>
		/// Zero means the generation has not been set yet, which is why a zero value can be written
		/// again.
		/// </summary>
		private int generation;
		private string title;
		private string description;

		/// <summary>
		/// The palette is copied once and shared by all recommendations.
		/// </summary>
		private static readonly Color[] DefaultColors = ColorSchemeDefinition.EltenoDefaultCategorical.BackgroundColors.ToArray();
		private readonly IRecommendationInput input;
		private readonly BasePlotHeuristics heuristics;

		/// <summary>
		/// Creates a <see cref="Recommendation"/> object. Shouldn't be used by client code.
		/// <para>To find recommendations use the <see cref="BasePlotHeuristics.GetRecommendedVisuals(IRecommendationInput)"/> method.</para>
		/// </summary>
		/// <param name="drillDownInfo"></param>
		/// <param name="dataTable"></param>
		/// <param name="permutation"></param>
		/// <param name="input"></param>
		/// <param name="heuristics"></param>
		protected Recommendation(DrillDownInfo drillDownInfo, DataTable dataTable, ColumnPermutation permutation, IRecommendationInput input, BasePlotHeuristics heuristics)
		{
			this.drillDownInfo = drillDownInfo;
			this.dataTable = new DocumentNodeHandle<DataTable>(dataTable);
			this.permutation = new ColumnNodeHandlePermutation(permutation);
			this.input = input;
			this.heuristics = heuristics;
		}

		internal BasePlotHeuristics Heuristics { get { return heuristics; } }

		/// <summary>
		/// The data table for which this <see cref="Recommendation"/> has been made.
		/// </summary>
		// ReSharper disable once ReturnTypeCanBeEnumerable.Global
		public DataTable MainDataTable { get { return dataTable.Node; } }

		/// <summary>
		/// The generation number of this recommendation. Used internally to determine if it should be visible in the ui.
		/// <para>All recommendations made by a given <see cref="BasePlotHeuristics"/> object has the same generation number.
		/// Can only be set once for this object, after that attempts to set it has no effect.</para>
		/// </summary>
		public int Generation { get { return generation; } set { if (generation == 0) generation = value;} }

		/// <summary>
		/// The DrillDownInfo this recommendation has.
		/// </summary>
		public DrillDownInfo DrillDownInfo { get {return drillDownInfo; } }

		/// <summary>
		/// The recommendation input which resulted in this recommendation.
		/// </summary>
		public IRecommendationInput Input { get { return input; } }

		internal bool NeedPrepare { get { return NeedPrepareCore(); } }

		/// <summary>
		/// Empty by default. Only recommendations that need preparation are expected to provide a
		/// title.
		/// </summary>
		internal virtual string PreparationTitle { get { return string.Empty; } }

		internal abstract string SkeletonPath { get; }

		/// <summary>
		/// The current column permutation.
		/// </summary>
		protected ColumnPermutation Permutation { get { return permutation.ColumnPermutation; } }

		internal bool IsValid
		{
			// Validity is delegated entirely to the input on every read.
			get { return input.IsValid(); }
		}

		internal string Description
		{
			// An explanation from the input takes precedence. The stored description is null until
			// CreateVisual has run.
			get { return input.GetExplanation() ?? description; }
		}

		internal string Title
		{
			// The input's own title is used only at the top drill-down level, where the path has
			// length 1. Deeper levels always use the title stored by the last CreateVisual call.
			get { return drillDownInfo.DrillDownPath.Length == 1 ? input.GetTitle() ?? title : title; }
		}

		internal virtual RecommendationType Type
		{
			get { return RecommendationType.Visualization; }
		}

		[DoNotUseOutsideAssembly]
		internal string GetExpressionDescription(PlotExpressionParsed expression, string separator = null)
		{
			return GetExpressionDescription(expression.AxisExpressions, separator);
		}

		[DoNotUseOutsideAssembly]
		internal string GetExpressionDescription(IEnumerable<AxisExpressionParsed> expressions, string separator = null)
		{
			var expressionArray = expressions.ToArray();
			// With more than four expressions, only a count is shown. The first expression decides
			// whether the wording says measures or columns.
			if (expressionArray.Length > 4)
			{
				if (!expressionArray[0].IsCategorical)
					return Localization.FormatInvariant(Resources.Recommendation_MultipleMeasuresInDescription, expressionArray.Length);

				return Localization.FormatInvariant(Resources.Recommendation_MultipleColumnsInDescription, expressionArray.Length);
			}
			// Binned expressions get a "binned" prefix, but only for numeric binning. Time binning
			// keeps its plain display name.
			var descriptions = expressionArray.Select(e => e.IsColumnNamesLevel ? Data.Properties.Resources.AxisExpressionColumnNamesDisplayName : (e.IsBinning && !e.IsBinByTimeSpan && !e.IsBinByDateTime ?  Resources.Recommendation_GetExpressionDescription_binned + " " : string.Empty ) + (e.GetDisplayName(MainDataTable)) ).Where(s => !string.IsNullOrEmpty(s));
			var description = string.Join(separator ?? " " + Resources.Recommendation_GetExpressionDescription__and_ + " ", descriptions);
			// Returns null rather than an empty or whitespace-only string, so callers can fall
			// back to another description.
			return string.IsNullOrEmpty(description.Trim()) ? null : description;
		}
		/// <summary>
		/// Creates a <see cref="Visual"/> based on the <see cref="Recommendation"/>. Adds the <see cref="Visual"/> to the <paramref name="page"/>.
		/// </summary>
		/// <param name="page">The page in which the visual should be placed</param>
		/// <returns>The new Visual.</returns>
		[CanBeNull]
		public Visual CreateVisual(Page page)
		{
			var visualizationAdapterFactory = new VisualizationAdapterFactory(page);
			string previewTitle;
			string previewDescription;
			// CreateVisualCore always assigns its out parameters, so the title and description
			// below are overwritten on every call, even when no visual is produced.
			var visual = CreateVisualCore(visualizationAdapterFactory, out previewTitle, out previewDescription)?.Visualization?.Visual;
			title = previewTitle;
			description = previewDescription;
			var colorAxisAdapter = visual?.As<Visualization>() as IColorAxis;
			if (colorAxisAdapter != null && colorAxisAdapter.ColorAxis != null && colorAxisAdapter.ColorAxis.PlotExpression.IsEmpty)
			{
				// Picks the default color by summing the drill-down path and wrapping it over the
				// palette length. For example, a path of {1, 2} with an 8-color palette gives
				// index 3. Sibling recommendations at different positions therefore tend to get
				// different colors. This only applies when the color axis has no expression.
				colorAxisAdapter.ColorAxis.DefaultColor = DefaultColors[drillDownInfo.DrillDownPath.Sum() % DefaultColors.Length];
			}
			return visual;
		}

		/// <summary>
		/// Creates a visualization adapter based on the <see cref="Recommendation"/>.
		/// </summary>
		/// <typeparam name="T">The type of the object to get as a content from the adapter</typeparam>
		/// <param name="factory">A factory to create the <see cref="IVisualizationAdapter{T}"/> instance.</param>
		/// <returns>The new visualization adapter.</returns>
		[CanBeNull]
		public IVisualizationAdapter<T> CreateVisual<T>(IVisualizationAdapterFactory<T> factory)
		{
			string previewTitle;
			string previewDescription;
			var v = CreateVisualCore(factory, out previewTitle, out previewDescription);
			title = previewTitle;
			description = previewDescription;
			return v;
		}

		/// <summary>
		/// Gives the recommendation the opportunity to e.g. create data aggregations for the passed document in a worker thread.
		/// </summary>
		/// <param name="document"></param>
		public void PrepareCreateVisual(Document document)
		{
			PrepareCreateVisualCore(document);
		}

		/// <summary>
		/// Each column contributes its own categorical expression, so a time column may add a
		/// multi-level binned expression.
		/// </summary>
		internal static PlotExpressionParsed GenerateCategoricalPlotExpression([NotNull]IEnumerable<DataColumn> columns, bool columnNames = false)
		{
			var plotParameters = columns.Select(GenerateCategoricalExpression);
			var result = PlotExpressionParsed.EmptyCategorical;
			foreach (var p in plotParameters)
			{
				// Axis levels follow the order of the columns, so the first column becomes the
				// outermost level.
				result = result.Add(p);
			}
			if(columnNames)
				result = result.Add(PlotExpressionParsed.ColumnNamesCategorical);
			return result;
		}

		internal static PlotExpressionParsed GenerateTimeLikeExpression(DataColumn timeColumn, int minNumberOfValues = 3)
		{
			var dataTable = timeColumn.Context.GetAncestor<DataTable>();
			// External tables get the raw column as a continuous expression. No binning is
			// attempted, and no values are read from the column.
			if (dataTable.IsExternal)
				return PlotExpressionParsed.ColumnContinuousUnqualified(timeColumn.Name);
			if (timeColumn.DataType.IsTime)
				return GenerateBinByDateTimeCategoricalExpression(timeColumn, minNumberOfValues);
			if (timeColumn.DataType.IsNumeric)
			{
				//Test for distinct values
				if (timeColumn.DataType.IsInteger && timeColumn.ImplementationColumn.DistinctValues.HasCountLessThan(13))
					return PlotExpressionParsed.ColumnCategoricalUnqualified(timeColumn);
				// Integer columns with fewer than 13 distinct values were already returned as
				// categories. Every other numeric column is split into 5 bins.
				return PlotExpressionParsed.BinnedColumnLevelContinuous(timeColumn.QualifiedName, 5);
			}
			return PlotExpressionParsed.ColumnCategoricalUnqualified(timeColumn);
		}

		internal static PlotExpressionParsed GenerateBinByDateTimeCategoricalExpression(DataColumn timeColumn, int minNumberOfValues = 3)
		{
			var dataTable = timeColumn.Context.GetAncestor<DataTable>();
			// Falls back to a plain categorical column when the column is not a time type or the
			// table has no BinByDateTime method.
			if (!timeColumn.DataType.IsTime || !dataTable.Capabilites.MethodRegistry.HasMethod("BinByDateTime"))
				return PlotExpressionParsed.ColumnCategorical(timeColumn);
			var minAndMax = timeColumn.ImplementationColumn.FindMaxAndMin();
			// Without a usable min and max, the full Year/Month/Day hierarchy is returned with no
			// prune level.
			if (!minAndMax.IsValid)
				return PlotExpressionParsed.BinByDateTimeCategorical(ColumnExpressionParsed.Column(new QualifiedName(timeColumn.Name)), TimeHierarchyLevelsExpression.Create(new List<TimeHierarchyLevel> { TimeHierarchyLevel.Year, TimeHierarchyLevel.Month, TimeHierarchyLevel.DayOfMonth }), 2, false, false, 0, null);
			// A missing max or min is replaced by DateTime's extremes, which makes the span very
			// large.
			var end = (DateTime)(minAndMax.Max ?? DateTime.MaxValue);
			var start = (DateTime)(minAndMax.Min ?? DateTime.MinValue);
			var levelsWithDifferentNumberOfValues = end.Subtract(start);
			// DateTime and Date columns always enter this branch. Only other time types with a
			// span of minNumberOfValues days or less go straight to time-of-day binning.
			if (levelsWithDifferentNumberOfValues.TotalDays > minNumberOfValues || timeColumn.DataType == DataType.DateTime || timeColumn.DataType == DataType.Date)
			{
				var timeHierarchyLevelsExpression = TimeHierarchyLevelsExpression.Create(new List<TimeHierarchyLevel> { TimeHierarchyLevel.Year, TimeHierarchyLevel.Month, TimeHierarchyLevel.DayOfMonth });
				var columnExpressionParsed = ColumnExpressionParsed.Column(new QualifiedName(timeColumn.Name));
				//Bin by date time year is performed instead of bin by time span year if the minimum amount of 'metrics'
				//is 4 and the difference between the max and min date is greater than 1464 days (365 * 4)
				if (levelsWithDifferentNumberOfValues.TotalDays > minNumberOfValues * 365)
					return PlotExpressionParsed.BinByDateTimeCategorical(columnExpressionParsed,	timeHierarchyLevelsExpression, 0, false, false, 0, null);

				//Bin by date time month is performed instead of bin by time span month if the minimum amount of 'metrics'
				//is 4 and the difference between the max and min date is greater than 120 days (30 * 4)
				if (levelsWithDifferentNumberOfValues.TotalDays > minNumberOfValues * 30)
					return PlotExpressionParsed.BinByDateTimeCategorical(columnExpressionParsed, timeHierarchyLevelsExpression, 1, false, false, 0, null);

				// With the default minNumberOfValues of 3, spans over 1095 days prune to year (0),
				// spans over 90 days prune to month (1), and anything left here prunes to day (2).
				// Date columns never go below day level.
				if (levelsWithDifferentNumberOfValues.TotalDays > 1 || timeColumn.DataType == DataType.Date)
					return PlotExpressionParsed.BinByDateTimeCategorical(columnExpressionParsed, timeHierarchyLevelsExpression, 2, false, false, 0, null);
				// Reached only by DateTime columns whose values span one day or less.
				return BinByTimeCategorical(timeColumn, minNumberOfValues, levelsWithDifferentNumberOfValues);
			}
			// Reached by the remaining time types whose span is within minNumberOfValues days.
			return BinByTimeCategorical(timeColumn, minNumberOfValues, levelsWithDifferentNumberOfValues);
		}

		/// <summary>
		/// Tries to create an expression for the current data table which tests whether the measure columns contain only positive values.
		/// <para>Measure columns can be used to control size in a visualizations whether it's possible to do that. Min(aggregated {TestColumn}) > 0
		/// is the check which is performed for each column.</para>
		/// <para>All active categorical columns together with the active time columns are used as grouping when the measure columns are checked.</para>
		/// <para>False is returned when a new large grouping can be created, when there are invalid categorical or measure columns,
		/// when a time column cannot be used for grouping, when the query fails or when no column is valid.</para>
		/// </summary>
		/// <param name="selectedColumns"></param>
		/// <param name="columnsValidForSizeAxis"></param>
		/// <returns></returns>
		internal static bool TryGetMeasureColumnsWithOnlyPositiveGroupingValues(SelectedColumns selectedColumns, out List<DataColumn> columnsValidForSizeAxis)
		{
			var dataTable = selectedColumns.DataTable;
			columnsValidForSizeAxis = new List<DataColumn>();
			// Any invalid column, or a grouping that could become large, rejects the whole check
			// before a query is built.
			if (selectedColumns.CanCreateLargeGrouping || selectedColumns.CategoricalColumns.Any(c => !c.IsValid) || selectedColumns.NumericalColumns.Any(c => !c.IsValid))
				return false;
			var numericalColumns = selectedColumns.NumericalColumns.ToArray();
			var tempColumnNames = new List<string>();
			for (var i = 0; i < numericalColumns.Length; i++)
			{
				// Temporary names are 1-based (TempCol1, TempCol2, ...) and line up by index with
				// numericalColumns.
				tempColumnNames.Add(string.Format(System.Globalization.CultureInfo.InvariantCulture, "TempCol{0}", i + 1));
			}
			
			var query = new System.Text.StringBuilder();
			query.Append("SELECT ");
			var replacement = string.Empty;
			// All expressions will be in the form: Min([SubQueryTempTable].[TempCol1]) > Cast(0 as {DataType.Name}), ...
			for (var columnIndex = 0; columnIndex < numericalColumns.Length; columnIndex++)
			{
				query.Append(replacement);
				replacement = ","; //All columns after the first will be concatenated with a comma
				// The zero is cast to the column's own data type so that the comparison is made
				// between matching types.
				query.Append(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Min([SubQueryTempTable].[{0}]) > Cast(0 as {1})", tempColumnNames[columnIndex], numericalColumns[columnIndex].DataType.Name));
			}
			
			query.Append(" FROM ");
			query.Append(" ( ");
			query.Append("SELECT ");
			replacement = string.Empty;
			// All expressions will be in the form: Sum(T_Data.Counts) as [TempCol1], Avg(T_Data.AS_15) as [TempCol2]
			for (var columnIndex = 0; columnIndex < numericalColumns.Length; columnIndex++)
			{
				// Uses the same aggregation rules as the chart, so the positivity check matches
				// what would actually be plotted on the size axis.
				var aggregationMethodName = GetAggregationMethod(numericalColumns[columnIndex], selectedColumns.CategoricalColumns, "Sum");
				query.Append(replacement);
				replacement = ",";
				query.Append(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}({1})", aggregationMethodName, numericalColumns[columnIndex].EscapedQualifiedName));
				query.Append(" AS ");
				query.Append(string.Format(System.Globalization.CultureInfo.InvariantCulture, "[{0}]", tempColumnNames[columnIndex]));
			}

			query.Append(" FROM ");
			query.Append(selectedColumns.DataTable.NameEscapedForExpression);
			query.Append(" GROUP BY ");
			replacement = string.Empty;
			foreach (var column in selectedColumns.CategoricalColumns)
			{
				query.Append(replacement);
				replacement = ", ";
				query.Append(SelectedColumns.GetExpressionForCountingCategories(dataTable, column));
			}
			foreach (var column in selectedColumns.TimeColumns)
			{
				query.Append(replacement);
				replacement = ", ";
				// Time columns group by the same level the chart would bin by. The prune level
				// indexes into the hierarchy levels, so level 1 of Year/Month/Day means Month.
				var columnTimeAxisExpressionParsed = GenerateTimeLikeExpression(column).AxisExpressions.First();
				if (columnTimeAxisExpressionParsed.IsBinByDateTime && columnTimeAxisExpressionParsed.BinByDateTimeParameters != null && columnTimeAxisExpressionParsed.BinByDateTimeParameters.IsSimple)
				{
					var unescapedTimeLevel = DataTableCapabilites.TimeHierarchyLevelToMethodName(columnTimeAxisExpressionParsed.BinByDateTimeParameters.Levels.Levels[columnTimeAxisExpressionParsed.BinByDateTimeParameters.PruneLevel]);
					// A level without a matching method name makes the whole check fail, rather
					// than grouping on fewer columns.
					if (unescapedTimeLevel == null)
						return false;
					query.Append(string.Concat(unescapedTimeLevel, "(" + column.EscapedQualifiedName + ")"));
				}
				else
					return false;
			}
			query.Append(')');
			query.Append(" AS ");
			query.Append("[SubQueryTempTable]");
			// The query now looks something like:
			// SELECT 
			// Min([SubQueryTempTable].[TempCol1]) > Cast(0 as Integer), Min([SubQueryTempTable].[TempCol2]) > Cast(0 as Integer)
			// FROM 
			// ( 
			// SELECT Sum(T_Data.Counts) AS [TempCol1], Avg(T_Data.AS_15) AS [TempCol2]
			// FROM [T_Data] GROUP BY [T_Data].[2]) AS [SubQueryTempTable]
			var rows = QueryExecutionUtilities.CalculateSingleRowMultipleColumns(query.ToString(), dataTable);
			// A null result means the query could not be evaluated.
			if (rows == null)
				return false;
			//Select columns that are valid to use on the size axis, the i:th column in the rows array correlates to numericalColumns[i].
			for (var i = 0; i < numericalColumns.Length; i++)
			{
				// A null cell, such as one from a column without values, counts as not positive.
				if (rows[i] != null && (bool)rows[i])
				{
					columnsValidForSizeAxis.Add(numericalColumns[i]);
				}
			}
			// Returns false when no column qualifies, even though the query succeeded.
			return columnsValidForSizeAxis.Count > 0;
		}

		internal virtual bool NeedPrepareCore()
		{
			return false;
		}

		/// <summary>
		/// Creates a visualization adapter based on the <see cref="Recommendation"/>.
		/// </summary>
		/// <typeparam name="T">The type of the object to get as a content from the adapter</typeparam>
		/// <param name="factory">A factory to create the <see cref="IVisualizationAdapter{T}"/> instance.</param>
		/// <param name="previewTitle">The Title that should be displayed in the preview</param>
		/// <param name="previewDescription">The description that should be displayed in the preview</param>
		/// <returns>The new visualization adapter.</returns>
		[CanBeNull]
		protected abstract IVisualizationAdapter<T> CreateVisualCore<T>(IVisualizationAdapterFactory<T> factory, out string previewTitle, out string previewDescription);

		/// <summary>
		/// Returns a continuous expression for the given column.
		/// </summary>
		/// <param name="column"></param>
		/// <returns></returns>
		protected static PlotExpressionParsed ContinuousPlotExpression(DataColumn column)
		{
			return EscapeColumnName(column);
		}

		/// <summary>
		/// Returns a continuous expression where the column name has been escaped. I.e will support column names with spaces and SQL keywords.
		/// </summary>
		/// <param name="column"></param>
		/// <returns></returns>
		protected static PlotExpressionParsed EscapeColumnName(DataColumn column)
		{
			return PlotExpressionParsed.ColumnContinuous(new QualifiedName(column.Name));
		}
		/// <summary>
		/// Returns a <see cref="PlotExpressionParsed"/> with an <see cref="AxisExpressionParsed"/> per column. Will handle
		/// hierarchies and time columns. Will throw an exception if a column does not works for categorical plotexpressions, like an assosiation column.
		/// </summary>
		/// <param name="column"></param>
		/// <returns></returns>
		protected static PlotExpressionParsed GenerateCategoricalExpression(DataColumn column)
		{
			if (column.IsHierarchyColumn)
				return PlotExpressionParsed.PrunedHierarchyLevelCategorical(column.Name, 0, null);
			if (column.DataType.IsTime)
				return GenerateTimeLikeExpression(column);
			// Columns that are neither hierarchies nor time columns are used unbinned as their own
			// categories.
			return EscapeColumnName(column);
		}

		/// <summary>
		/// Returns a <see cref="PlotExpressionParsed"/> which bins the given time span column in a progressive manner.
		/// </summary>
		/// <param name="timeSpanColumn">The time span column to bin.</param>
		/// <param name="minNumberOfValues">The minimum number of values that are allowed for a granularity to be used.</param>
		/// <returns></returns>
		protected static PlotExpressionParsed GenerateBinByTimeSpanExpression(DataColumn timeSpanColumn, int minNumberOfValues = 20)
		{
			var timeSpanColumnExpressionParsed = ColumnExpressionParsed.Column(new QualifiedName(timeSpanColumn.Name));
			var hierarchyLevels = new List<TimeSpanHierarchyLevel> { TimeSpanHierarchyLevel.Days, TimeSpanHierarchyLevel.Hours, TimeSpanHierarchyLevel.Minutes, TimeSpanHierarchyLevel.Seconds };
			var minAndMax = timeSpanColumn.ImplementationColumn.FindMaxAndMin();
			if (!minAndMax.IsValid)
				return PlotExpressionParsed.BinByTimeSpanContinuous(timeSpanColumnExpressionParsed, hierarchyLevels, hierarchyLevels.Count - 1, null);
			// The granularity is chosen from the column's maximum value. With the default of 20, a
			// maximum of 2 days is 48 hours, so it prunes to hour (1).
			var difference = (TimeSpan)(minAndMax.Max ?? TimeSpan.MaxValue);
			if (difference.TotalDays > minNumberOfValues)
				return PlotExpressionParsed.BinByTimeSpanContinuous(timeSpanColumnExpressionParsed, hierarchyLevels, 0, null);
			if (difference.TotalHours > minNumberOfValues)
				return PlotExpressionParsed.BinByTimeSpanContinuous(timeSpanColumnExpressionParsed, hierarchyLevels, 1, null);
			if (difference.TotalMinutes > minNumberOfValues)
				return PlotExpressionParsed.BinByTimeSpanContinuous(timeSpanColumnExpressionParsed, hierarchyLevels, 2, null);
			return PlotExpressionParsed.BinByTimeSpanContinuous(timeSpanColumnExpressionParsed, hierarchyLevels, 3, null);
		}

		/// <summary>
		/// Returns an array of <see cref="PlotExpressionParsed"/>s. Each <see cref="PlotExpressionParsed"/> has one entry per categorical column in each column group.
		/// </summary>
		/// <param name="columnPermutation"></param>
		/// <returns></returns>
		protected static PlotExpressionParsed[] GenerateCategoricalPlotExpressions(List<DataColumn>[] columnPermutation)
		{
			var plotParameters = new PlotExpressionParsed[columnPermutation.Length];
			for (var i = 0; i < columnPermutation.Length; i++)
			{
				plotParameters[i] = GenerateCategoricalPlotExpression(columnPermutation[i]);
			}
			return plotParameters;
		}

		/// <summary>
		/// Returns an array of <see cref="PlotExpressionParsed"/>s. 
		/// Each <see cref="PlotExpressionParsed"/> has one entry per categorical column in each column group.
		/// An axis with the given columnNameAxis will be given an ColumnName level.
		/// </summary>
		/// <param name="columnPermutation"></param>
		/// <param name="columnNameAxis"></param>
		/// <returns></returns>
		protected static PlotExpressionParsed[] GenerateCategoricalPlotExpressionsWithColumnNames(List<DataColumn>[] columnPermutation, int columnNameAxis)
		{
			var plotParameters = new PlotExpressionParsed[columnPermutation.Length];
			for (var i = 0; i < columnPermutation.Length; i++)
			{
				// Only the axis at index columnNameAxis gets the column-names level. An index
				// outside the array adds it to no axis.
				plotParameters[i] = GenerateCategoricalPlotExpression(columnPermutation[i], columnNames: i == columnNameAxis);
			}
			return plotParameters;
		}

		/// <summary>
		/// Returns an array of <see cref="PlotExpressionParsed"/>s. Each <see cref="PlotExpressionParsed"/> has one entry per column in each column group.
		/// </summary>
		/// <param name="columnPermutation"></param>
		/// <returns></returns>
		protected static PlotExpressionParsed[] GenerateContinuousNonAggregatingPlotExpressions(List<DataColumn>[] columnPermutation)
		{
			var plotParameters = new PlotExpressionParsed[columnPermutation.Length];
			for (var i = 0; i < columnPermutation.Length; i++)
			{
				// can't use PlotExpressionParsed.Create(IEnumerable<DataColumn>, ...) as it will treat the columns as if they were categorical
				var expression = string.Join(",", columnPermutation[i].Select(EscapeColumnName));
				// Each group of columns becomes one expression with one axis entry per column, and
				// these entries are not aggregated.
				plotParameters[i] = PlotExpressionParsed.Create(expression, PreprocessorContext.Empty);
			}
			
			return plotParameters;
		}

		/// <summary>
		/// Returns a <see href="PlotExpressionParsed"/> based on the given values with some set parameters such as AggregationMethod.
		/// </summary>
		/// <param name="column"></param>
		/// <param name="suggestedAggregationMethod"></param>
		/// <returns></returns>
		protected PlotExpressionParsed GenerateMeasurePlotExpression(DataColumn column, string suggestedAggregationMethod = null)
		{
			// Tag columns among the input's columns affect the aggregation chosen for this
			// measure.
			var aggregationMethodName = GetAggregationMethod(column, input.GetColumns().Select(h => h.Node), suggestedAggregationMethod);
			// mostly to support columnname.id = {whatever the AggregationMethod is}
			return PlotExpressionParsed.Create(Localization.FormatInvariant("{0}({1})", aggregationMethodName, EscapeColumnName(column)), PreprocessorContext.Empty);
		}
		
		private static string GetAggregationMethod(DataColumn column, IEnumerable<DataColumn> categoricalColumns, string suggestedAggregationMethod = null)
		{
			var aggregationMethodName = ColumnCategories.GetSuggestedAggregationMethod(column, suggestedAggregationMethod);
			// When grouping by a tags column, Sum is replaced by Avg unless the caller explicitly
			// asked for Sum or Avg.
			if (aggregationMethodName == "Sum" && suggestedAggregationMethod != "Sum" && suggestedAggregationMethod != "Avg" && categoricalColumns.Any(c => c.Source is TagsColumnImpl))
				return ColumnCategories.GetSuggestedAggregationMethod(column, "Avg");
			// The method is looked up only among aggregations the table offers for this data type.
			// If none matches, the suggested name is kept unchanged.
			var aggregationMethod = column.Context.GetAncestor<DataTable>().Capabilites.MethodRegistry.FindAggregationMethods(column.DataType).FirstOrDefault(m => m.Name == aggregationMethodName) as IAggregationMethod;
			if (aggregationMethod != null)
			{
				var t = column.DataType;
				var resultType = aggregationMethod.ResultType;
				//If the aggregation type turns a numeric column into a non-numeric column aggregate with count.
				if (t.IsNumeric && !resultType.IsNumeric)
					aggregationMethodName = ColumnCategories.GetSuggestedAggregationMethod(column,
						"Count");
			}
			return aggregationMethodName;
		}

		/// <summary>
		/// Returns a <see href="PlotExpressionParsed"/> based on the given values with some set parameters such as AggregationMethod.
		/// </summary>
		/// <param name="columns"></param>
		/// <param name="useRowCountIfEmpty"></param>
		/// <returns></returns>
		protected PlotExpressionParsed GenerateMeasuresPlotExpression(List<DataColumn> columns, bool useRowCountIfEmpty = true)
		{
			// An empty column list yields Count() of rows by default, so a measure axis is never
			// left without an expression unless asked.
			if (columns.Count == 0)
				return useRowCountIfEmpty ? PlotExpressionParsed.RowCountContinuous : PlotExpressionParsed.EmptyContinuous;
			// mostly to support columnname.id = {whatever the AggregationMethod is}
			var plotParameters = columns.Select(GenerateMeasureExpression);
			// The measures are joined into one expression, which gives a single axis with several
			// measures.
			return PlotExpressionParsed.Create(string.Join(",", plotParameters), PreprocessorContext.Empty);
		}
		/// <summary>
		/// Returns a <see href="PlotExpressionParsed"/> based on the given values with some set parameters such as AggregationMethod.
		/// </summary>
		/// <param name="columns"></param>
		/// <param name="useRowCountIfEmpty"></param>
		/// <returns></returns>
		protected PlotExpressionParsed[] GenerateMeasuresPlotExpressions(List<DataColumn>[] columns, bool useRowCountIfEmpty = true)
		{
			var plotParameters = new PlotExpressionParsed[columns.Length];
			for (var i = 0; i < columns.Length; i++)
			{
				plotParameters[i] = GenerateMeasuresPlotExpression(columns[i], useRowCountIfEmpty);
			}
			return plotParameters;
		}

		/// <summary>
		/// Some configuration needs to be set for enabling the trellis'ing of visualizations.
		/// </summary>
		/// <param name="trellis"></param>
		/// <param name="yAxis"></param>
		/// <param name="trellisExpression"></param>
		/// <param name="allowIndividualScaling"></param>
		protected static void SetTrellisAxis(ITrellisAdapter trellis, IScaleAxisAdapter yAxis, PlotExpressionParsed trellisExpression, bool allowIndividualScaling = true)
		{
			// The panel axis is always assigned, even when empty. An empty expression leaves the
			// trellis mode and scaling unchanged.
			trellis.PanelAxis.PlotExpression = trellisExpression;
			if (!trellisExpression.IsEmpty)
			{
				trellis.TrellisMode = TrellisMode.Panels;
				// Panels start in a fixed 2 by 2 manual layout.
				trellis.SetManualLayout(2, 2);
				// Individual scaling is turned on only when a Y axis is passed, and it scales each
				// trellis panel separately.
				if (yAxis != null && allowIndividualScaling)
				{
					yAxis.IndividualScaling = true;
					yAxis.IndividualScalingMode = IndividualScalingMode.Trellis;
				}
			}
		}

		/// <summary>
		/// Will return false unless all given columns are numeric. Further this will return true only when
		/// at least two columns have max and min values, at least one of them is non zero, and the largest distance
		/// from zero of one column is more than 20 times that of another column.
		/// </summary>
		/// <param name="measures">Columns that will be evaluated.</param>
		/// <returns></returns>
		protected static bool UseIndividualScalingOnY(List<DataColumn> measures)
		{
			if (!measures.All(c => c.DataType.IsNumeric))
				return false;
			var minAndMax = measures.Select(measureColumn => measureColumn.ImplementationColumn.FindMaxAndMin()).ToList();
			var listOfTheLargestDistancesAwayFromZero = new List<double>();

			foreach (var maxMin in minAndMax)
			{
				if (maxMin.Max != null && maxMin.Min != null)
				{
					double maxValue;
					if (!DataType.TryConvertToNumeric(maxMin.Max, out maxValue))
						return false;
					double minValue;
					if (!DataType.TryConvertToNumeric(maxMin.Min, out minValue))
						return false;
					// Uses the larger magnitude of min or max, so a range of -500 to 2 counts as
					// 500.
					var largestDistanceFromZero = Math.Max(Math.Abs(maxValue), Math.Abs(minValue));
					listOfTheLargestDistancesAwayFromZero.Add(largestDistanceFromZero);
				}
			}

			//If any value is non-zero individual scaling is applicable
			if (listOfTheLargestDistancesAwayFromZero.Count < 2 || !listOfTheLargestDistancesAwayFromZero.Any(largestDistanceFromZero => largestDistanceFromZero > double.Epsilon))
				return false;

			//Return if any value is greater than 20 times compared to another, then try individual scaling.
			listOfTheLargestDistancesAwayFromZero.Sort();
			var largestValue = listOfTheLargestDistancesAwayFromZero.Last();
			var smallestValue = listOfTheLargestDistancesAwayFromZero.First();
			// For example, distances of 3 and 100 give 33, which is more than 20, so the result is
			// true. A smallest distance of zero with a nonzero largest divides to infinity, which
			// is also true.
			if (largestValue / smallestValue > 20)
				return true;
			return false; 
		}

		/// <summary>
		/// Prepares this <see cref="Recommendation"/>. The default implementation does nothing.
		/// </summary>
		/// <param name="document"></param>
		protected virtual void PrepareCreateVisualCore(Document document)
		{
		}

		/// <summary>
		/// Creates a time granularity based on the time differences of the values in a time column.
		/// </summary>
		/// <param name="timeColumn">The time column to be converted into a categorical expression</param>
		/// <param name="minNumberOfValues">The minimum number of values in the new categorical expression</param>
		/// <param name="timeSpan">The time span that the column contains</param>
		/// <returns></returns>
		private static PlotExpressionParsed BinByTimeCategorical(DataColumn timeColumn, int minNumberOfValues, TimeSpan timeSpan)
		{
			var timeHierarchyLevelsExpression = TimeHierarchyLevelsExpression.Create(new List<TimeHierarchyLevel> { TimeHierarchyLevel.Hour, TimeHierarchyLevel.Minute, TimeHierarchyLevel.Second });
			var columnExpressionParsed = ColumnExpressionParsed.Column(new QualifiedName(timeColumn.Name));
			// For example, with minNumberOfValues 3, a 5-hour span gives hours (0), and a
			// 10-minute span gives minutes (1). Anything shorter gives seconds (2).
			if (timeSpan.TotalHours > minNumberOfValues)
				return PlotExpressionParsed.BinByDateTimeCategorical(columnExpressionParsed, timeHierarchyLevelsExpression, 0, false, false, 0, null);

			if (timeSpan.TotalMinutes > minNumberOfValues)
				return PlotExpressionParsed.BinByDateTimeCategorical(columnExpressionParsed, timeHierarchyLevelsExpression, 1, false, false, 0, null);

			return PlotExpressionParsed.BinByDateTimeCategorical(columnExpressionParsed, timeHierarchyLevelsExpression, 2, false, false, 0, null);
		}
		private string GenerateMeasureExpression(DataColumn column)
		{
			var aggregationMethodName = GetAggregationMethod(column, input.GetColumns().Select(h => h.Node));
			// Unlike GenerateMeasurePlotExpression, no suggested method is passed, so the column's
			// own suggestion is used.
			return Localization.FormatInvariant("{0}({1})", aggregationMethodName, EscapeColumnName(column));
		}
	}
}
