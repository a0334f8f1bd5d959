using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Elteno.Dxp.Data.Expressions;

namespace Elteno.Dxp.Data.Visuals
{
	/// <summary>
	/// Definintions of general names used by the plot data model in the model and in generated expressions.
	/// </summary>
	internal class PlotDataModelNames
	{
		/// <summary>
		/// Names wrapped in double underscores mark internal columns, keeping them apart from user
		/// column names.
		/// </summary>
		public const string InternalSubsetsNameImpl = "__Subset__";
		public const string InternalPivotIdColumnName = "__PivotId__";
		public const string InternalUnpivotIdColumnNameImpl = "__UnpivotId__";
		public const string ExternalUnpivotIdColumnNameImpl = "Axis.Default.Names";
		public const string ExternalSubsetColumnNameImpl = "Axis.Subsets.Names";

		public const string BuildConfigurationViews = "BuildConfigurationViews";
		public const string RowIdColumnNameImpl = "__RowId__";

		public const string PostAggregateCategoryRowIdColumnNameImpl = "__PostAggregateRowId__";
		public const string OuterRowIdColumnNameImpl = "__OuterRowId__";
		public const string DummyColumnNameImpl = "__Dummy__";
		/// <summary>
		/// The dummy name wrapped in double quotes, ready to use as a string literal in generated
		/// expressions.
		/// </summary>
		public const string DummyColumnNameContentImpl = "\"" + PlotDataModelNames.DummyColumnNameImpl + "\"";

		public const string MarkingColumnNameImpl = "__Marking__";

		public const string GeocodingValidationCountNameImpl = "__GeocodingValidationCount__";

		public const string HierarchyTableInOverExpressionsPostfix = "_InOverExpressions";

		public const string TrellisFeatureMapName = "TRELLIS_FEATURE_MAP";
		/// <summary>
		/// Must stay equal to GetFeatureMapColumnName(TrellisFeatureMapName), giving
		/// "Feature_TRELLIS_FEATURE_MAP".
		/// </summary>
		public const string TrellisColumnName = "Feature_" + TrellisFeatureMapName;

		/// <summary>
		/// The GUID part keeps this marker from colliding with any real name.
		/// </summary>
		public const string HierarchyIndicesMarkerName = "_OVER_" + "78ee8baa-57d8-41da-b996-485f02c1bc74";
		public const string ReversedColumnName = "Reversed";

		public const string Interactive = "Interactive";

		public const string CategoryColumnNameSuffix = "_Category";
		public const string PostAggregateCategoryColumnNameSuffix = "_PostAggCategory";

		public const string CategoryIndexPseudoColumnNamePrefix = "CategoryIndex.";
		public const string ValuePseudoColumnName = "Value";

		/// <summary>
		/// NeedsColumnSmearingForRules matches this suffix ordinally against column names.
		/// </summary>
		public const string AxisFinalValueSuffix = ".FinalValue";

		public const string DummyConstantNameImpl = "__Dummy_Constant__";
		public const string TotalsDataViewName = "Total";

		/// <summary>
		/// Appended to generated table and column names so they cannot clash with user names.
		/// </summary>
		private const string UniquePostfix = "f54c19bc-a1dd-4f9c-9d0c-114e644ae877";

		/// <summary>
		/// Build a column name for a column that contains the distinct index of the nodes this axis has.
		/// </summary>
		/// <param name="axisName">The name of the axis to build the column name for.</param>
		public static string GetAxisIndexColumnName(string axisName)
		{
			return axisName + "_Index";
		}

		/// <summary>
		/// Build a column name for a column that contains the distinct index of the nodes this axis has.
		/// </summary>
		/// <param name="axisName">The name of the axis to build the column name for.</param>
		/// <param name="hierarchyLevel">The current hierarchy level </param>
		public static string GetAxisHierarchyNodeIndexColumnName(string axisName, int hierarchyLevel)
		{
			// No separator between "_Index" and the level, e.g. ("X", 2) gives "X_Index2".
			return axisName + "_Index" + hierarchyLevel;
		}

		public static bool IsRowIdColumnName(string viewColumnName)
		{
			// A prefix test, so both "__RowId__" and table-specific names from GetRowIdColumnName
			// match; for example "__RowId___Sales" matches.
			return viewColumnName.StartsWith(RowIdColumnNameImpl, StringComparison.Ordinal);
		}

		public static string GetRowIdColumnName(string dataTableName)
		{
			return RowIdColumnNameImpl + "_" + dataTableName;
		}

		/// <summary>
		/// Build a column name for a column that contains a level from a hiearchy.
		/// </summary>
		/// <param name="axisName">The name of the axis to build the column name for.</param>
		/// <param name="level">The level (0 = leveli.e the root node in the hierarchy)</param>
		public static string GetAxisLevelColumnName(string axisName, int level)
		{
			// Only checked in debug builds; a negative level in a release build still yields a
			// name like "X_Level-1".
			Debug.Assert(level >= 0, "Level is assumed to be 0 or higher and increasing as we go down the hierarchy.");
			return axisName + "_Level" + level;
		}

		/// <summary>
		/// Build a column name for a column that contains a value from a hiearchy. The value represents the unformatted value of a node in the
		/// hierarchy (level 0 = leaf node), which might be a date.
		/// </summary>
		/// <param name="axisName">The name of the axis to build the column name for.</param>
		/// <param name="level">The level for which to build the column name for. The leaf node in the hierarchy have index 0. Increasing upwards.</param>
		/// <returns>The column name appropriate for these criterias</returns>
		public static string GetAxisKeyColumnName(string axisName, int level)
		{
			// Key and label levels count from the leaf upward at 0, while GetAxisLevelColumnName
			// counts from the root at 0.
			return axisName + "_Key" + level;
		}

		/// <summary>
		/// Build a column name for a column that contains the string representation for a value on a certain level in a hiearchy. I.e this is
		/// the displayed string for a node in a hiearchy.
		/// </summary>
		/// <param name="axisName">The name of the axis to build the column name for.</param>
		/// <param name="level">The level for which to build the column name for. The leaf node in the hierarchy have index 0. Increasing upwards.</param>
		/// <returns>The column name appropriate for these criterias</returns>
		public static string GetAxisLabelColumnName(string axisName, int level)
		{
			return axisName + "_Label" + level;
		}

		public static string GetAxisIndexColumnName(PlotDataAxisConfiguration axis)
		{
			return GetAxisIndexColumnName(axis.Name);
		}

		public static string GetUnfilteredHierarchyTableName(string viewNamePrefix, string axisName)
		{
			// e.g. prefix "V_" and axis "X" give "V_X_Hierarchy" followed by the unique postfix.
			return viewNamePrefix + axisName + "_Hierarchy" + UniquePostfix;
		}

		public static string GetUnfilteredHierarchyTableUsedInOverExpressionsName(string viewNamePrefix, string axisName)
		{
			// Built from the unfiltered hierarchy name plus a postfix, so the two tables stay
			// paired by name.
			return GetUnfilteredHierarchyTableName(viewNamePrefix, axisName) + HierarchyTableInOverExpressionsPostfix;
		}

		public static string GetFilteredContinuousScaleTableName(string viewNamePrefix, string axisName)
		{
			return viewNamePrefix + axisName + "_Scale";
		}

		public static string GetFeatureMapColumnName(string featureMapName)
		{
			return "Feature_" + featureMapName;
		}

		public static string GetGeocodingColoumnName(int level)
		{
			// e.g. level 1 gives "__GeocodingColumn__1".
			return GeocodingColumnNameImpl + level;
		}

		public const string GeocodingColumnNameImpl = "__GeocodingColumn__";

		public static string GetMeasureColumnNameByIndex(int index)
		{
			// e.g. index 0 gives "Measures_0".
			return MeasuresName + index;
		}

		public const string MeasuresName = "Measures_";

		public static IEnumerable<string> GetRuleIndexColumnNames(IEnumerable<string> baseColumnNames)
		{
			// Must build names the same way as GetRuleIndexColumnName so that both agree for the
			// same base name.
			return baseColumnNames.Select(baseColumnName => baseColumnName + "_Coloring_Index_" + UniquePostfix);
		}

		public static string GetRuleIndexColumnName(string baseColumnName)
		{
			return baseColumnName + "_Coloring_Index_" + UniquePostfix;
		}

		public static string GetRuleStatisticsColumnName(string baseColumnName, Guid ruleId, int statisticsIndex)
		{
			// The Guid is formatted in its default "D" form; the separator before the index
			// contains a space, e.g. "<guid>_X_ 3".
			return ruleId + "_" + baseColumnName + "_ " + statisticsIndex;
		}

		public static string GetRuleStatisticsViewName(Guid ruleContextId)
		{
			return "Coloring_Stats_" + ruleContextId;
		}
	}
}
