/*
 * Describes one plot data axis: its parsed axis expressions, one key, label and secondary-table
 * expression per hierarchy level, per-level metadata, and the flags that steer aggregation,
 * scaling, annotation and evaluation. Instances are never changed after construction.
 * CreateWithTableMappings, PruneHierarchy and WithoutShouldAggregate each build a new instance
 * that differs in one respect. Read-only queries answer layout questions, such as where the
 * column-names level starts, which time level is the finest, or whether the hierarchy can be
 * evaluated after filtering.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Visuals {
	internal class PlotDataAxisConfiguration {
		private readonly bool isUnpivotAxis;
		private readonly ImmutableList<AxisExpressionParsed> expressions;
		/// <summary>
		/// Keyed by table name, and each list lines up with the hierarchy levels, since
		/// PruneHierarchy reads pair.Value[i] for level i. It may be null until
		/// CreateWithTableMappings supplies it, and while it is null GetSecondaryExpressions
		/// throws.
		/// </summary>
		private readonly Dictionary<string, List<MatchedColumnRelation>>? secondaryExpressions;
		/// <summary>
		/// Indexed by hierarchy level position, just like labelExpressions, which PruneHierarchy
		/// reads with the same index i.
		/// </summary>
		private readonly List<ColumnExpressionParsed> keyExpressions;
		private readonly List<(ColumnExpressionParsed, DisplayValueSortMode)> labelExpressions;
		private readonly InternalAxisMode axisMode;
		private readonly bool forceIncludeAsMeasure;
		private readonly string name;
		private readonly string? forcedMeasureName;
		private readonly bool isInner;
		private readonly bool shouldAggregate;
		private readonly bool forcePositive;
		private readonly string? annotatesAxis;
		private readonly InternalCategoryMode categoryMode;
		private readonly Dictionary<string, AxisExpressionParsed> annotationExpressions;
		private readonly bool isContinuousBinning;
		private readonly string displayName;
		private readonly bool usesIndividualScaling;
		private readonly InternalIndividualScalingMode individualScalingMode;
		private readonly HierarchyExpressionParsed hierarchyExpression;
		private readonly IList<DataType> levelTypes;
		private readonly ImmutableList<ImmutableDataColumnProperties> levelDataColumnProperties;
		private readonly ImmutableList<ColumnOrigin> levelColumnOrigins;
		private readonly IList<string?> levelNames;
		private readonly IList<bool> isAggregating;
		private readonly bool isExternal;
		private readonly PlotDataAxisEvaluationMode evaluationMode;
		private readonly bool generateCategoryIndex;
		private readonly string? annotatingAggregationMethod;
		private readonly bool isSyncedWithHost;

		/// <summary>
		/// Stores every argument as given, without copying. Lists passed in are therefore shared
		/// with the caller and with the copies made by CreateWithTableMappings and
		/// WithoutShouldAggregate.
		/// </summary>
		public PlotDataAxisConfiguration(ImmutableList<AxisExpressionParsed> expressions, List<ColumnExpressionParsed> keyExpressions, List<(ColumnExpressionParsed, DisplayValueSortMode)> labelExpressions, Dictionary<string, List<MatchedColumnRelation>>? secondaryExpressions, bool isUnpivotAxis, InternalAxisMode axisMode, bool forceIncludeAsMeasure, string name, string? forcedMeasureName, bool isInner, bool shouldAggregate, bool forcePositive, string? annotatesAxis, InternalCategoryMode categoryMode, Dictionary<string, AxisExpressionParsed> annotationExpressions, bool isContinuousBinning, string displayName, bool usesIndividualScaling, InternalIndividualScalingMode individualScalingMode, HierarchyExpressionParsed hierarchyExpression, IList<DataType> levelTypes, ImmutableList<ImmutableDataColumnProperties> levelDataColumnProperties, ImmutableList<ColumnOrigin> levelColumnOrigins, IList<string?> levelNames, IList<bool> isAggregating, bool isExternal, PlotDataAxisEvaluationMode evaluationMode, bool generateCategoryIndex, string? annotatingAggregationMethod, bool isSyncedWithHost) {
			this.keyExpressions = keyExpressions;
			this.labelExpressions = labelExpressions;
			this.secondaryExpressions = secondaryExpressions;
			this.usesIndividualScaling = usesIndividualScaling;
			this.individualScalingMode = individualScalingMode;
			this.expressions = expressions;
			this.isUnpivotAxis = isUnpivotAxis;
			this.axisMode = axisMode;
			this.forceIncludeAsMeasure = forceIncludeAsMeasure;
			this.name = name;
			this.forcedMeasureName = forcedMeasureName;
			this.isInner = isInner;
			this.shouldAggregate = shouldAggregate;
			this.forcePositive = forcePositive;
			this.annotatesAxis = annotatesAxis;
			this.categoryMode = categoryMode;
			this.annotationExpressions = annotationExpressions;
			this.isContinuousBinning = isContinuousBinning;
			this.displayName = displayName;
			this.hierarchyExpression = hierarchyExpression;
			this.levelTypes = levelTypes;
			this.levelDataColumnProperties = levelDataColumnProperties;
			this.levelColumnOrigins = levelColumnOrigins;
			this.levelNames = levelNames;
			this.isAggregating = isAggregating;
			this.isExternal = isExternal;
			this.evaluationMode = evaluationMode;
			this.generateCategoryIndex = generateCategoryIndex;
			this.annotatingAggregationMethod = annotatingAggregationMethod;
			this.isSyncedWithHost = isSyncedWithHost;
		}

		public bool IsExternal => isExternal;

		public IList<bool> IsAggregating => isAggregating;

		/// <summary>
		/// Counted from levelTypes, not from the axis expressions, because a single expression can
		/// span several levels.
		/// </summary>
		public int LevelCount => levelTypes.Count;

		public IList<DataType> LevelTypes => levelTypes;

		public ImmutableList<ImmutableDataColumnProperties> LevelDataColumnProperties => levelDataColumnProperties;

		public ImmutableList<ColumnOrigin> LevelColumnOrigins => levelColumnOrigins;

		public IList<string?> LevelNames => levelNames;

		public HierarchyExpressionParsed HierarchyExpression => hierarchyExpression;

		public bool UsesIndividualScaling => usesIndividualScaling;

		public InternalIndividualScalingMode IndividualScalingMode => individualScalingMode;

		public string DisplayName => displayName;

		public bool IsContinuousBinning => isContinuousBinning;

		public InternalCategoryMode CategoryMode => categoryMode;

		public string? AnnotatesAxis => annotatesAxis;

		public Dictionary<string, AxisExpressionParsed> AnnotationExpressions => annotationExpressions;

		public string? AnnotatingAggregationMethod => annotatingAggregationMethod;

		/// <summary>
		/// True for any non-null, non-empty method name.
		/// </summary>
		public bool HasAnnotatingAggregationMethod => !string.IsNullOrEmpty(annotatingAggregationMethod);

		public string Name => name;

		public bool ShouldAggregate => shouldAggregate;

		public bool ForcePositive => forcePositive;

		/// <summary>
		/// Looks only at the axis expressions; the hierarchy and the level lists are not checked.
		/// </summary>
		public bool IsEmpty => expressions.IsEmpty;

		public bool IsInner => isInner;

		public string? ForcedMeasureName => forcedMeasureName;

		public bool IsUnpivotAxis => isUnpivotAxis;

		public ImmutableList<AxisExpressionParsed> Expressions => expressions;

		/// <summary>
		/// Both the current and the old column-names flags count.
		/// </summary>
		public bool ContainsColumnNamesLevel => Expressions.Any(expr => expr.IsColumnNamesLevel || expr.IsOldColumnNamesLevel);

		/// <summary>
		/// Gives the flat level offset of the first column-names expression, not its list index. It
		/// adds up LevelCount over the expressions before it. For example, expressions with level
		/// counts 2 and 1 followed by the column-names expression give 3. It gives -1 when there is
		/// no such expression.
		/// </summary>
		public int IndexOfColumnNamesLevel {
			get {
				int index = Expressions.FindIndex(expr => expr.IsColumnNamesLevel || expr.IsOldColumnNamesLevel);
				return index == -1 ? -1 : Expressions.Take(index).Sum(e => e.LevelCount);
			}
		}

		public bool ContainsSubsetsNameLevel => Expressions.Any(expr => expr.IsSubsetsName);

		public IList<ColumnExpressionParsed> KeyExpressions => keyExpressions;

		public IList<(ColumnExpressionParsed, DisplayValueSortMode)> LabelExpressions => labelExpressions;

		public InternalAxisMode AxisMode => axisMode;

		public bool ForceIncludeAsMeasure => forceIncludeAsMeasure;

		public PlotDataAxisEvaluationMode EvaluationMode => evaluationMode;

		public bool GenerateCategoryIndex => generateCategoryIndex;

		public bool IsSyncedWithHost => isSyncedWithHost;

		/// <summary>
		/// Copies every field from other except the secondary expressions, which are replaced by
		/// the given table mappings. The other references are shared with other.
		/// </summary>
		public static PlotDataAxisConfiguration CreateWithTableMappings(PlotDataAxisConfiguration other, Dictionary<string, List<MatchedColumnRelation>> secondaryExpressions) {
			return new PlotDataAxisConfiguration(other.expressions, other.keyExpressions, other.labelExpressions, secondaryExpressions,
			                                     other.isUnpivotAxis, other.axisMode, other.forceIncludeAsMeasure, other.name, other.forcedMeasureName,
			                                     other.isInner, other.shouldAggregate, other.forcePositive, other.annotatesAxis, other.categoryMode,
			                                     other.annotationExpressions, other.isContinuousBinning, other.displayName, other.usesIndividualScaling,
			                                     other.individualScalingMode, other.hierarchyExpression, other.levelTypes,
			                                     other.levelDataColumnProperties, other.levelColumnOrigins, other.levelNames, other.isAggregating, other.isExternal,
			                                     other.evaluationMode, other.generateCategoryIndex, other.annotatingAggregationMethod,
			                                     other.isSyncedWithHost);
		}

		/// <summary>
		/// Works only when there is exactly one axis expression, it bins by date and time, and its
		/// parameters ask for a dot hierarchy; in every other case it returns null. The checks
		/// below go from finest to coarsest, from Millisecond to IsoYear, and the first level
		/// present in the pruned levels wins. For example, pruned levels {Year, Quarter, Month}
		/// give Month.
		/// </summary>
		public TimeHierarchyLevel? TryGetLowestTimeHierarchyLevel() {
			var set = new HashSet<TimeHierarchyLevel>();

			if (!expressions.IsSingle) {
				return null;
			}

			AxisExpressionParsed expr = Expressions[0];
			if (!expr.IsBinByDateTime) {
				return null;
			}

			// The null-forgiving operator relies on IsBinByDateTime having been true just above.
			if (!expr.BinByDateTimeParameters!.ShouldCreateDotHierarchy) {
				return null;
			}

			BinByDateTimeParameters binByParameters = expr.BinByDateTimeParameters;
			set.AddRange(binByParameters.PrunedLevels.Levels);

			// No pruned levels means there is no lowest level to report.
			if (set.Count == 0) {
				return null;
			}

			if (set.Contains(TimeHierarchyLevel.Millisecond)) {
				return TimeHierarchyLevel.Millisecond;
			}

			if (set.Contains(TimeHierarchyLevel.Second)) {
				return TimeHierarchyLevel.Second;
			}

			if (set.Contains(TimeHierarchyLevel.Minute)) {
				return TimeHierarchyLevel.Minute;
			}

			if (set.Contains(TimeHierarchyLevel.Hour)) {
				return TimeHierarchyLevel.Hour;
			}

			if (set.Contains(TimeHierarchyLevel.DayOfWeek)) {
				return TimeHierarchyLevel.DayOfWeek;
			}

			if (set.Contains(TimeHierarchyLevel.DayOfMonth)) {
				return TimeHierarchyLevel.DayOfMonth;
			}

			if (set.Contains(TimeHierarchyLevel.DayOfYear)) {
				return TimeHierarchyLevel.DayOfYear;
			}

			if (set.Contains(TimeHierarchyLevel.Week)) {
				return TimeHierarchyLevel.Week;
			}

			if (set.Contains(TimeHierarchyLevel.IsoWeek)) {
				return TimeHierarchyLevel.IsoWeek;
			}

			if (set.Contains(TimeHierarchyLevel.YearAndWeek)) {
				return TimeHierarchyLevel.YearAndWeek;
			}

			if (set.Contains(TimeHierarchyLevel.Month)) {
				return TimeHierarchyLevel.Month;
			}

			if (set.Contains(TimeHierarchyLevel.Quarter)) {
				return TimeHierarchyLevel.Quarter;
			}

			if (set.Contains(TimeHierarchyLevel.Year)) {
				return TimeHierarchyLevel.Year;
			}

			if (set.Contains(TimeHierarchyLevel.IsoYear)) {
				return TimeHierarchyLevel.IsoYear;
			}

			// Reached when the pruned levels hold only values that are not in the list above.
			return null;
		}

		/// <summary>
		/// Throws InvalidOperationException while no table mappings are set. A table name that is
		/// missing from the mappings throws KeyNotFoundException from the dictionary indexer.
		/// </summary>
		public IList<MatchedColumnRelation> GetSecondaryExpressions(string tableName) {
			if (secondaryExpressions == null) {
				throw new InvalidOperationException("Secondary expressions has not been setup correctly.");
			}

			return secondaryExpressions[tableName];
		}

		/// <summary>
		/// For example "PlotDataAxisConfig: Color Inner".
		/// </summary>
		public override string ToString() {
			return Localization.FormatInvariant("PlotDataAxisConfig: {0} {1}", Name, IsInner ? "Inner" : "Outer");
		}

		/// <summary>
		/// Returns true without checking unless there is a hierarchy and the evaluation mode is
		/// AfterFiltering. Then each level expression that is not a column-names or subsets level
		/// is typechecked against the main table and must pass ContainsOnlyRowMethods, with
		/// "BinByDateTime" passed along. The first level that fails makes the result false.
		/// </summary>
		public bool CanEvaluateAfterFiltering(QualifiedTypeCheckContext typecheckContext, string mainTableName) {
			if (hierarchyExpression != null && evaluationMode == PlotDataAxisEvaluationMode.AfterFiltering) {
				foreach (ColumnExpressionParsed expression in hierarchyExpression.LevelExpressions) {
					if (!expression.IsColumnNamesOrSubsets &&
					    !expression.CreateTypecheckedExpression(typecheckContext, mainTableName, false).ContainsOnlyRowMethods(
						    new[] { "BinByDateTime" })) {
						return false;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Builds an axis that keeps only the first levelsToInclude hierarchy levels. The key,
		/// label and secondary expressions are copied level by level until enough levels have been
		/// counted.
		/// </summary>
		public PlotDataAxisConfiguration PruneHierarchy(int levelsToInclude) {
			// The pruned axis gets an empty annotation dictionary, so annotated axes are refused
			// here rather than losing their annotations without notice.
			if (annotationExpressions.Count > 0) {
				throw ExceptionHelper.InvalidOperation($"{nameof(PruneHierarchy)} cannot be used with annotation expressions.");
			}

			int levelCount = 0;
			List<ColumnExpressionParsed> keyExpressionsStart = new List<ColumnExpressionParsed>();
			List<(ColumnExpressionParsed, DisplayValueSortMode)> labelExpressionsStart = new List<(ColumnExpressionParsed, DisplayValueSortMode)>();
			// If there are no secondary expressions, the pruned axis has none either.
			Dictionary<string, List<MatchedColumnRelation>>? secondaryExpressionsStart =
				secondaryExpressions != null ? new Dictionary<string, List<MatchedColumnRelation>>() : null;

			IList<ColumnExpressionParsed> columnExpressions = hierarchyExpression.LevelExpressions;
			for (int i = 0; i < columnExpressions.Count; ++i) {
				ColumnExpressionParsed expr = columnExpressions[i];
				keyExpressionsStart.Add(keyExpressions[i]);
				labelExpressionsStart.Add(labelExpressions[i]);

				if (secondaryExpressions != null) {
					// Each table's list gets the entry for level i, so each list keeps the same
					// level order as the original.
					foreach (var pair in secondaryExpressions) {
						if (!secondaryExpressionsStart!.ContainsKey(pair.Key)) {
							secondaryExpressionsStart.Add(pair.Key, new List<MatchedColumnRelation>());
						}

						secondaryExpressionsStart[pair.Key].Add(pair.Value[i]);
					}
				}

				// A column-names level is still copied, but it does not count toward
				// levelsToInclude.
				if (!expr.IsColumnNamesLevel) {
					levelCount++;
				}

				// For example, with levels [A, Column Names, B] and levelsToInclude 2: A brings
				// the count to 1, Column Names is copied with the count still at 1, and B brings
				// it to 2 and stops the loop. Three entries are copied.
				if (levelCount == levelsToInclude) {
					break;
				}
			}

			// The axis expressions come from the pruned hierarchy. Each per-level list keeps its
			// first levelsToInclude entries, because TakeWhile with index < levelsToInclude acts
			// as a prefix take. The other flags carry over unchanged.
			return new PlotDataAxisConfiguration(hierarchyExpression.PruneHierarchy(levelsToInclude).AsPlotExpression(true).AxisExpressions,
			                                     keyExpressionsStart, labelExpressionsStart,
			                                     secondaryExpressionsStart, isUnpivotAxis, axisMode, forceIncludeAsMeasure, name, forcedMeasureName,
			                                     isInner,
			                                     shouldAggregate, forcePositive, annotatesAxis, categoryMode, new Dictionary<string, AxisExpressionParsed>(),
			                                     isContinuousBinning, displayName, usesIndividualScaling,
			                                     individualScalingMode, hierarchyExpression.PruneHierarchy(levelsToInclude),
			                                     new List<DataType>(levelTypes.TakeWhile((levelType, index) => index < levelsToInclude)),
			                                     new ImmutableList<ImmutableDataColumnProperties>(
				                                     levelDataColumnProperties.TakeWhile(
					                                     (levelDataColumnProperty, index) => index < levelsToInclude)), new ImmutableList<ColumnOrigin>(
				                                     levelColumnOrigins.TakeWhile((levelOrigin, index) => index < levelsToInclude)),
			                                     new List<string?>(levelNames.TakeWhile((levelName, index) => index < levelsToInclude)),
			                                     new List<bool>(isAggregating.TakeWhile((aggregating, index) => index < levelsToInclude)), isExternal,
			                                     evaluationMode, generateCategoryIndex, annotatingAggregationMethod, isSyncedWithHost);
		}

		/// <summary>
		/// Gives the same configuration with shouldAggregate set to false, sharing every other
		/// field with this instance.
		/// </summary>
		internal PlotDataAxisConfiguration WithoutShouldAggregate() {
			return new PlotDataAxisConfiguration(expressions, keyExpressions, labelExpressions, secondaryExpressions,
			                                     isUnpivotAxis, axisMode, forceIncludeAsMeasure, name, forcedMeasureName,
			                                     isInner, false, forcePositive, annotatesAxis, categoryMode,
			                                     annotationExpressions, isContinuousBinning, displayName, usesIndividualScaling,
			                                     individualScalingMode, hierarchyExpression, levelTypes,
			                                     levelDataColumnProperties, levelColumnOrigins, levelNames, isAggregating, isExternal,
			                                     evaluationMode, generateCategoryIndex, annotatingAggregationMethod,
			                                     isSyncedWithHost);
		}
	}
}
