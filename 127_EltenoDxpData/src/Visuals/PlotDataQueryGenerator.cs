/*
 * Builds the runtime plot data queries as text in the internal expression language. Each step
 * wraps the previous QuerySource in a new QueryBuilder and returns the result as a subquery, a
 * join or an unbuilt builder for the next step. Categorical axes get level and key columns, then
 * are joined to their hierarchy tables for index, leaf node and min/max columns. Category,
 * feature, stacking, unpivot and sorting columns are added on top of that. Bar charts and
 * continuous axes also get aggregated side tables for statistics and scale ranges. Later steps
 * find earlier results by column naming conventions such as Name + "LeafNodeIndex", "_Category",
 * "Y_0"/"Y_1" and "__UnpivotId__", so renaming a column in one step breaks the steps that read it.
 */
using Elteno.Dxp.Data.Formats.Sbdf;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Data.Formats.Stdf;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Visuals
{
	/// <summary>
	/// Generates queries from the data table for queries that will be issued at runtime. These queries are used both by all graphical
	/// code and by queries that plot query items use at design time.
	/// </summary>
	static class PlotDataQueryGenerator
	{
		/// <summary>
		/// Add all category levels to the query for a part of the main query which is either the master table or custom binning.
		/// 
		/// This is where the computation of the categorical axes happens.
		/// </summary>
		public static void AddCategoricalLevels(PlotDataConfiguration conf, bool isMasterTable, IList<PlotDataAxisConfiguration> axes, QueryBuilder queryBuilder, bool forceIncludeLevelColumn, bool includeColumnNamesLevels, bool cacheIfExpensive, QuerySourceFromTable sourceTable)
		{
			// Each axis takes exactly one of two paths. On the master table it uses key
			// expressions, plus a filtered subquery for AfterFiltering axes. On any other table it
			// uses the join columns from GetSecondaryExpressions. So keyExpressions and
			// joinColumns are never both set for the same axis.
			foreach (PlotDataAxisConfiguration axisConf in axes) {
				IList<MatchedColumnRelation> joinColumns = null;
				IList<ColumnExpressionParsed> keyExpressions = null;
				// subQueryText stays null unless the axis is evaluated after filtering on the
				// master table, and the null is handed to AddCategoricalLevel unchanged.
				string subQueryText = null;

				if (isMasterTable) {
					keyExpressions = axisConf.KeyExpressions;

					// AfterFiltering axes take their levels from the filtered rows only. A
					// filtered builder over sourceTable is made with selection index 0, no
					// propagated columns and no free column marker. It gets only the columns
					// referenced by the hierarchy and key expressions and is wrapped as a subquery
					// aliased with the source table name.
					if (axisConf.EvaluationMode == PlotDataAxisEvaluationMode.AfterFiltering) {
						// Create a sub query
						QueryBuilder builder = CreateFilteredTable(conf, sourceTable, null, null, 0, false);

						// Local helper shared by the hierarchy loop and the key loop. A referenced
						// column is added to the filtered subquery only when it is qualified with
						// the source table's name, so columns of related tables named in the
						// expression are not requested there.
						void AddColumnName(QualifiedName columnName) {
							if (columnName.Name == "__UnpivotId__" || columnName.Name == "__Subset__") {
								// These column will always be added later
								return;
							}

							if (columnName.TableName == sourceTable.TableName) {
								builder.AddColumn(columnName);
							}
						}

						foreach (QualifiedName columnName in axisConf.HierarchyExpression.ColumnNamesQualified)
							AddColumnName(columnName);

						// Key expressions are optional at two levels: the list itself may be null,
						// and single entries are null for levels without a key, which the Where
						// filter skips.
						if (keyExpressions != null)
							foreach (ColumnExpressionParsed keyExpression in keyExpressions.Where(k => k != null))
								foreach (QualifiedName columnName in keyExpression.ColumnNamesQualified)
									AddColumnName(columnName);

						builder.AddDummyColumnsIfNeeded();

						// Example: for a source table named T the text has the shape "(<filtered
						// query>) as <escaped T>", so the subquery stands in for T and qualified
						// names in the level expressions still resolve.
						subQueryText = "(" + builder.Build().GetQuery() + ") as " + ExpressionUtilities.EscapeIdentifier(sourceTable.TableName);
					}
				} else
					joinColumns = axisConf.GetSecondaryExpressions(sourceTable.TableName);

				// override "1.CategoryName" with "2.CategoryName" if there are relations and this is not the
				// primary table.
				queryBuilder.AddCategoricalLevel(axisConf.Name,
						axisConf.HierarchyExpression, keyExpressions, joinColumns, forceIncludeLevelColumn, includeColumnNamesLevels, cacheIfExpensive, subQueryText);
			}
		}

		/// <summary>
		/// Generates the query for the first of the two queries needed for bar charts.
		/// </summary>
		public static QuerySourceFromSubQuery GenerateBarStatisticsView(PlotDataConfiguration conf, QuerySource mainView, string[] aggregationColumns)
		{
			// Bar statistics need a Y column in the main view. Without one the method returns null
			// instead of a view, so callers must handle a missing statistics source.
			var yQname = new QualifiedName("Y", mainView.TableName);
			if (!mainView.QualifiedTypeCheckContext.ContainsColumn(yQname))
				return null;

			// The aggregated query groups by the index column of each categorical axis that is not
			// itself an aggregation column, and by X when present. Y is summed within each group.
			QueryBuilder builder = QueryBuilder.CreateAggregated("BarStatistics", mainView);

			List<string> barStatisticsColumnNames = new List<string>();
			foreach (PlotDataAxisConfiguration axisConf in conf.CategoricalNonEmptyAxisConfigurationsIncludingContinuousBinning) {
				string axisName = axisConf.Name;
				// this has to be done otherwise stack bar charts won't render
				if (!aggregationColumns.Contains(axisName, StringComparer.OrdinalIgnoreCase)) {
					// Example: with aggregationColumns {"Color"} and categorical axes X and Color,
					// only the X index column is grouped. "color" would be excluded too, since the
					// comparison ignores case. barStatisticsColumnNames collects the grouping
					// column names.
					QualifiedName indexQName = new QualifiedName(PlotDataModelNames.GetAxisIndexColumnName(axisConf), mainView.TableName);
					builder.AddGroupByExpression(ExpressionUtilities.EscapeQualifiedName(indexQName));
					builder.AddColumn(indexQName);
					barStatisticsColumnNames.Add(indexQName.Name);
				}
			}

			// A continuous X column is also a grouping key, so bars with the same X value and the
			// same category indexes are summed into one row.
			var xqname = new QualifiedName("X", mainView.TableName);
			if (mainView.QualifiedTypeCheckContext.ContainsColumn(xqname)) {
				builder.AddGroupByExpression(ExpressionUtilities.EscapeQualifiedName(xqname));
				builder.AddColumn(xqname);
				barStatisticsColumnNames.Add(xqname.Name);
			}

			// add Y columns and reference line feature members
			ColumnOrigin ignored;

			// The sum keeps the name "Y", so readers of the statistics view find it under the same
			// name as in the main view.
			builder.AddExpression("Sum(" + ExpressionUtilities.EscapeQualifiedName(yQname) + ")", "Y", out ignored);

			// Columns whose names start with the reference line fitting model feature prefix are
			// not grouping keys. First picks one value per group, and the column keeps its name.
			foreach (QualifiedName name in mainView.ColumnNames)
				if (name.Name.StartsWith("Feature_Elteno.ReferenceLineFittingModel", StringComparison.OrdinalIgnoreCase))
					builder.AddExpression("First(" + ExpressionUtilities.EscapeQualifiedName(name) + ")", name.Name, out ignored);

			// The configuration is passed to the resulting subquery source; several other steps in
			// this class pass null instead.
			Query query = builder.Build();
			return new QuerySourceFromSubQuery(conf, query);
		}

		/// <summary>
		/// Create a view that contains aggregated feature maps and level id.
		/// This is the second bar chart query, both this and GenerateBarStatisticsView are
		/// needed for bar charts.
		/// </summary>
		public static Query CreateFeatureMapTable(string prefix, FeatureMapDefinition featureMapDefinition, QuerySource baseView, PlotDataConfiguration conf, bool isInner)
		{
			// The view name is prefix plus the feature map name, so calls for different feature
			// maps produce distinct views. The result has one row per distinct "Feature_<name>"
			// value, ordered ascending.
			QueryBuilder builder = QueryBuilder.CreateAggregated(prefix + featureMapDefinition.Name, baseView);

			QualifiedName featureMapQName = new QualifiedName("Feature_" + featureMapDefinition.Name, baseView.TableName);
			builder.AddColumn(featureMapQName);
			builder.AddGroupByExpression(ExpressionUtilities.EscapeQualifiedName(featureMapQName));
			builder.AddOrderBySpecification(featureMapQName.Name, SortOrder.Ascending);

			// For every axis in the feature map, First picks that axis's leaf node index, axis
			// index, and each level, key and label column within the feature group.
			foreach (string axisName in featureMapDefinition.AxisNames) {
				// If any axis of the map is inner while this table is not inner, null is returned.
				// This happens even when columns for earlier axes were already added to the
				// builder, so a null result means the table must not be used at all.
				if (conf.GetAxisConfiguration(axisName).IsInner && !isInner)
					return null;

				QualifiedName leafNodeIndexQName = new QualifiedName(axisName + "LeafNodeIndex", baseView.TableName);
				ColumnOrigin ignored;
				builder.AddExpression("First(" + ExpressionUtilities.EscapeQualifiedName(leafNodeIndexQName) + ")", axisName + "LeafNodeIndex", out ignored);

				var axisIndexColumnName = new QualifiedName(PlotDataModelNames.GetAxisIndexColumnName(axisName), baseView.TableName);
				builder.AddExpression("First(" + ExpressionUtilities.EscapeQualifiedName(axisIndexColumnName) + ")", PlotDataModelNames.GetAxisIndexColumnName(axisName), out ignored);

				// Key columns are looked up only when the data source supports the key method. Key
				// and label columns are added only if the base view actually contains them, since
				// not every axis produces them.
				bool supportsKeyMethod = conf.DataTable.Capabilites.SupportsKeyMethod;
				PlotDataAxisConfiguration axis = conf.GetAxisConfiguration(axisName);

				// One iteration per hierarchy level. With LevelCount 2 the table gets two level
				// columns and at most two key and two label columns for the axis.
				for (int i = 0; i < axis.LevelCount; i++) {
					QualifiedName levelColumnName = new QualifiedName(PlotDataModelNames.GetAxisLevelColumnName(axisName, i), baseView.TableName);
					ColumnOrigin ignored2;
					builder.AddExpression("First(" + ExpressionUtilities.EscapeQualifiedName(levelColumnName) + ")", levelColumnName.Name, out ignored2);

					if (supportsKeyMethod) {
						QualifiedName keyColumnName = new QualifiedName(PlotDataModelNames.GetAxisKeyColumnName(axisName, i), baseView.TableName);
						if (baseView.QualifiedTypeCheckContext.ContainsColumn(keyColumnName))
							builder.AddExpression("First(" + ExpressionUtilities.EscapeQualifiedName(keyColumnName) + ")", keyColumnName.Name, out ignored2);
					}

					QualifiedName labelColumnName = new QualifiedName(PlotDataModelNames.GetAxisLabelColumnName(axisName, i), baseView.TableName);
					if (baseView.QualifiedTypeCheckContext.ContainsColumn(labelColumnName))
						builder.AddExpression("First(" + ExpressionUtilities.EscapeQualifiedName(labelColumnName) + ")", labelColumnName.Name, out ignored2);
				}
			}

			ColumnOrigin ignored3;

			// Propagate original row index
			builder.AddExpression("First(_InternalRowIndex())", "RowIndex", out ignored3);

			return builder.Build();
		}

		/// <summary>
		/// Creates the query source for a continuous scale table.
		/// </summary>
		/// <param name="axis">The axis for which to create a scale table.</param>
		/// <param name="baseView">The source to base the scale table on.</param>
		/// <param name="conf">The plot data configuration with additional information, such as which rows are included in the filter selection.</param>
		/// <returns>A single row scale table query.</returns>
		public static Query CreateContinuousScaleTable(PlotDataAxisConfiguration axis, QuerySource baseView, PlotDataConfiguration conf)
		{
			// Unless individual scaling below adds grouping columns, the aggregated query has no
			// group by and yields a single row. With grouping it yields one Min/Max row per group.
			QueryBuilder builder = QueryBuilder.CreateAggregated(axis.Name + "Scale", baseView);

			// isUsedAsOrientationAxis is true for Y itself and for axes annotating Y. Only those
			// read the TransformType, Reversed, IncludeZeroInAutoZoom and geometry type columns.
			bool isYAxis = axis.Name == "Y";
			bool isUsedAsOrientationAxis = isYAxis || axis.AnnotatesAxis == "Y";

			//
			// Add individual scaling columns.
			//
			if (axis.UsesIndividualScaling) {
				// Individual scaling groups the Min/Max computation by the categories that get
				// their own scale, so each group gets its own range row.
				switch (axis.IndividualScalingMode) {
					case InternalIndividualScalingMode.Color:
					case InternalIndividualScalingMode.Dual:
						// Include color categories in overview.
						if (conf.HasCategoricalAxis("Color") && !conf.GetAxisConfiguration("Color").IsInner) {
							string escapedColorColumnName = ExpressionUtilities.EscapeQualifiedName(new QualifiedName(PlotDataModelNames.GetAxisIndexColumnName("Color"), baseView.TableName));
							ColumnOrigin ignored;
							builder.AddExpression(escapedColorColumnName, PlotDataModelNames.GetAxisIndexColumnName("Color"), out ignored);
							builder.AddGroupByExpression(escapedColorColumnName);
						}
						break;
					// Trellis mode groups by the index column of each trellis axis that is
					// present. With only Rows and Columns categorical, two grouping columns are
					// added and Pages, Panels and Tile are skipped.
					case InternalIndividualScalingMode.Trellis:
						// Include trellis pages in overview.
						string[] trellisAxisNames = new[] {
								"Pages",
								"Rows",
								"Columns",
								"Panels",
								"Tile"
						};

						foreach (string trellisAxisName in trellisAxisNames) {
							if (conf.HasCategoricalAxis(trellisAxisName)) {
								string escapedTrellisColumnName = ExpressionUtilities.EscapeQualifiedName(new QualifiedName(PlotDataModelNames.GetAxisIndexColumnName(trellisAxisName), baseView.TableName));
								ColumnOrigin ignored;
								builder.AddExpression(escapedTrellisColumnName, PlotDataModelNames.GetAxisIndexColumnName(trellisAxisName), out ignored);
								builder.AddGroupByExpression(escapedTrellisColumnName);
							}
						}
						break;
					default:
						// Any other individual scaling mode raises an exception rather than
						// silently producing an ungrouped scale.
						throw ExceptionHelper.InvalidOperation("Unknown trellis mode.");
				}

				// For Y orientation axes we need to include GeometryType in the table so we can order it by geometry type and make sure e.g. points are always rendered on top
				const string GEOMETRY_TYPE_COLUMN_NAME = "Feature_Y";
				var geometryTypeColumnName = new QualifiedName(GEOMETRY_TYPE_COLUMN_NAME, baseView.TableName);
				// The geometry column is both grouped and sorted ascending, so each geometry type
				// gets its own scale row in a fixed order.
				if (isUsedAsOrientationAxis && baseView.QualifiedTypeCheckContext.ContainsColumn(geometryTypeColumnName)) {
					string escapedGeometryTypeColumnName = ExpressionUtilities.EscapeQualifiedName(geometryTypeColumnName);
					ColumnOrigin ignored;
					builder.AddExpression(escapedGeometryTypeColumnName, GEOMETRY_TYPE_COLUMN_NAME, out ignored);
					builder.AddGroupByExpression(escapedGeometryTypeColumnName);
					builder.AddOrderBySpecification(GEOMETRY_TYPE_COLUMN_NAME, SortOrder.Ascending);
				}
			}

			//
			// Add special columns for read from Y axis.
			//
			bool hasTransformType;
			// These defaults mean "not present" and -1. They change only when the axis is an
			// orientation axis and the base view has a TransformType column.
			bool transformTypeIsConstant = false;
			int transformTypeValue = -1;
			var transformTypeColumnName = new QualifiedName("TransformType", baseView.TableName);

			if (isUsedAsOrientationAxis && baseView.QualifiedTypeCheckContext.ContainsColumn(transformTypeColumnName)) {
				hasTransformType = true;
				string escapedTransformTypeColumnName = ExpressionUtilities.EscapeQualifiedName(transformTypeColumnName);

				// When the configuration knows one value for all rows, that value is written into
				// the query as an invariant-culture integer literal. Otherwise First reads it from
				// the data at runtime. Reversed and IncludeZeroInAutoZoom below follow the same
				// pattern.
				transformTypeIsConstant = conf.HasConstantProperty("TransformType", out transformTypeValue);
				if (transformTypeIsConstant) {
					ColumnOrigin ignored;
					builder.AddExpression(transformTypeValue.ToString(CultureInfo.InvariantCulture), transformTypeColumnName.Name, out ignored);
				} else {
					ColumnOrigin ignored;
					builder.AddExpression("First(" + escapedTransformTypeColumnName + ")", transformTypeColumnName.Name, out ignored);
				}
			} else {
				hasTransformType = false;
			}

			// Reversed is only carried into the scale table for its readers; it has no effect on
			// the Min and Max expressions built below.
			var reversedColumnName = new QualifiedName("Reversed", baseView.TableName);
			if (isUsedAsOrientationAxis && baseView.QualifiedTypeCheckContext.ContainsColumn(reversedColumnName)) {
				string escapedReversedColumnName = ExpressionUtilities.EscapeQualifiedName(reversedColumnName);
				int reversedValue;

				if (conf.HasConstantProperty("Reversed", out reversedValue)) {
					ColumnOrigin ignored;
					builder.AddExpression(reversedValue.ToString(CultureInfo.InvariantCulture), reversedColumnName.Name, out ignored);
				} else {
					ColumnOrigin ignored;
					builder.AddExpression("First(" + escapedReversedColumnName + ")", reversedColumnName.Name, out ignored);
				}
			}

			var includeZeroColumnName = new QualifiedName("IncludeZeroInAutoZoom", baseView.TableName);
			bool hasIncludeZero;

			bool includeZeroIsConstant = false;
			int includeZeroValue = -1;

			// IncludeZeroInAutoZoom is read the same way. hasIncludeZero and the constant value
			// decide later whether zero is folded into the range.
			if (isUsedAsOrientationAxis && baseView.QualifiedTypeCheckContext.ContainsColumn(includeZeroColumnName)) {
				string escapedIncludeZeroColumnName = ExpressionUtilities.EscapeQualifiedName(includeZeroColumnName);
				hasIncludeZero = true;

				includeZeroIsConstant = conf.HasConstantProperty("IncludeZeroInAutoZoom", out includeZeroValue);
				if (includeZeroIsConstant) {
					ColumnOrigin ignored;
					builder.AddExpression(includeZeroValue.ToString(CultureInfo.InvariantCulture), includeZeroColumnName.Name, out ignored);
				} else {
					ColumnOrigin ignored;
					builder.AddExpression("First(" + escapedIncludeZeroColumnName + ")", includeZeroColumnName.Name, out ignored);
				}
			} else {
				hasIncludeZero = false;
			}

			//
			// Compute the expression used to determine the intervall that the axis' scale should cover.
			//
			string expression = ExpressionUtilities.EscapeQualifiedName(new QualifiedName(axis.Name, baseView.TableName));

			// for bar axes need to convert relative values retrieved from the SQL engine to absolute values
			// Either the artificial column named "TransformType" is present and we need to introduce a condition that needs to
			// be evaluated at runtime or we know at design that that the expression must be taken into account. In the
			// latter case does not need to be added to the query.
			if (hasTransformType) {
				// Example: a constant TransformType of 1 on axis Y turns the expression into if
				// (NumericValue(Y) > 0.0, Y, null), so non-positive values drop out of Min and
				// Max. A constant 0 leaves it unchanged. A non-constant TransformType puts the
				// same test inside a runtime if on the TransformType column.
				if (transformTypeIsConstant) {
					// Just let the expression pass through
					if (transformTypeValue == 1)
						expression = "if (NumericValue(" + expression + ") > 0.0, " + expression + ", null)";
				} else
					expression = "if (" + ExpressionUtilities.EscapeQualifiedName(transformTypeColumnName) + " = 1, if (NumericValue(" + expression + ") > 0.0, " + expression + ", null), " + expression + ")";
			} else if (axis.ForcePositive)
				expression = "if (NumericValue(" + expression + ") > 0.0, " + expression + ", null)";

			// NumericValue wraps the axis expression before aggregating. With values 3, -1 and 8
			// and no positive-only rule, the row gets Min -1 and Max 8.
			string minExpression = "Min(NumericValue(" + expression + "))";
			string maxExpression = "Max(NumericValue(" + expression + "))";

			// If stacking, don't use the actual value for column Y but rather the cumulative values.
			if (conf.Stacking.GenerateStackingColumns && isYAxis) {
				// When stacking on the Y axis, the range comes from the stacked bounds Y_0 and Y_1
				// produced by AddStackingColumns, not from Y alone.
				string escapedYColumnName = ExpressionUtilities.EscapeQualifiedName(new QualifiedName("Y", baseView.TableName));
				string escapedYBottomColumnName = ExpressionUtilities.EscapeQualifiedName(new QualifiedName("Y_0", baseView.TableName));
				string escapedYTopColumnName = ExpressionUtilities.EscapeQualifiedName(new QualifiedName("Y_1", baseView.TableName));

				// With a TransformType column, the stacked bounds get the same runtime
				// positive-only rule that the plain expression received above.
				if (hasTransformType) {
					escapedYBottomColumnName = "if (" + ExpressionUtilities.EscapeQualifiedName(transformTypeColumnName) + " = 1, if (" + escapedYBottomColumnName + " > 0.0," + escapedYBottomColumnName + ", null), " + escapedYBottomColumnName + ")";
					escapedYTopColumnName = "if (" + ExpressionUtilities.EscapeQualifiedName(transformTypeColumnName) + " = 1, if (" + escapedYTopColumnName + " > 0.0," + escapedYTopColumnName + ", null), " + escapedYTopColumnName + ")";
				}

				// If there is no plain X column, X_Min is tried next and then X_Level0. The first
				// column present decides which rows count toward the Y range.
				var xqname = new QualifiedName("X", baseView.TableName);
				var xminqname = new QualifiedName("X_Min", baseView.TableName);
				QualifiedName level0XColumn = new QualifiedName("X_Level0", baseView.TableName);
				PlotDataAxisConfiguration axisConf = conf.GetAxisConfiguration("X");

				// Only rows with a non-null X value need to be considered when calculating the Y range.
				if (baseView.QualifiedTypeCheckContext.ContainsColumn(xqname)) {
					escapedYColumnName = "if (" + ExpressionUtilities.EscapeQualifiedName(xqname) + " is not null, " + escapedYColumnName + ", null)";
					escapedYBottomColumnName = "if (" + ExpressionUtilities.EscapeQualifiedName(xqname) + " is not null, " + escapedYBottomColumnName + ", null)";
					escapedYTopColumnName = "if (" + ExpressionUtilities.EscapeQualifiedName(xqname) + " is not null, " + escapedYTopColumnName + ", null)";
				} else if (baseView.QualifiedTypeCheckContext.ContainsColumn(xminqname)) {
					escapedYColumnName = "if (" + ExpressionUtilities.EscapeQualifiedName(xminqname) + " is not null, " + escapedYColumnName + ", null)";
					escapedYBottomColumnName = "if (" + ExpressionUtilities.EscapeQualifiedName(xminqname) + " is not null, " + escapedYBottomColumnName + ", null)";
					escapedYTopColumnName = "if (" + ExpressionUtilities.EscapeQualifiedName(xminqname) + " is not null, " + escapedYTopColumnName + ", null)";
				} else if (baseView.QualifiedTypeCheckContext.ContainsColumn(level0XColumn) && axisConf != null && axisConf.IsContinuousBinning) {
					escapedYColumnName = "if (" + ExpressionUtilities.EscapeQualifiedName(level0XColumn) + " is not null, " + escapedYColumnName + ", null)";
					escapedYBottomColumnName = "if (" + ExpressionUtilities.EscapeQualifiedName(level0XColumn) + " is not null, " + escapedYBottomColumnName + ", null)";
					escapedYTopColumnName = "if (" + ExpressionUtilities.EscapeQualifiedName(level0XColumn) + " is not null, " + escapedYTopColumnName + ", null)";
				}

				// Only unmodified stacking (None) also takes raw Y into account. The other modifiers use
				// only the stacked bounds.
				if (conf.Stacking.StackingModifier == StackingModifier.None) {
					// Each column is first reduced by Min or Max, then passed through
					// NumericValue, and the scalar Min or Max picks across the results. Example:
					// column minima Y 2, Y_0 0 and Y_1 5 give Min 0.
					minExpression = "Min(NumericValue(Min(" + escapedYColumnName + ")), NumericValue(Min(" + escapedYBottomColumnName + ")), NumericValue(Min(" + escapedYTopColumnName + ")))";
					maxExpression = "Max(NumericValue(Max(" + escapedYColumnName + ")), NumericValue(Max(" + escapedYBottomColumnName + ")), NumericValue(Max(" + escapedYTopColumnName + ")))";
				} else {
					minExpression = "Min(NumericValue(Min(" + escapedYBottomColumnName + ")), NumericValue(Min(" + escapedYTopColumnName + ")))";
					maxExpression = "Max(NumericValue(Max(" + escapedYBottomColumnName + ")), NumericValue(Max(" + escapedYTopColumnName + ")))";
				}
			}

			// Bar charts always include 0 in the zoom range.
			if (hasIncludeZero && !hasTransformType) {
				string escapedIncludeZeroColumnName = ExpressionUtilities.EscapeQualifiedName(includeZeroColumnName);
				if (includeZeroIsConstant) {
					if (includeZeroValue == 1) {
						maxExpression = "Max(0.0, " + maxExpression + ")";
						minExpression = "Min(0.0, " + minExpression + ")";
					}
				} else {
					// With a per-row flag, the choice is made at runtime, so both the widened and
					// the plain expression appear in the query text.
					maxExpression = "if (" + escapedIncludeZeroColumnName + " = 1, Max(0.0, " + maxExpression + "), " + maxExpression + ")";
					minExpression = "if (" + escapedIncludeZeroColumnName + " = 1, Min(0.0, " + minExpression + "), " + minExpression + ")";
				}
			}


			ColumnOrigin ignored2;

			// The range columns are named "Min" and "Max". Together with any grouping and property
			// columns added above, they form the scale table.
			builder.AddExpression(minExpression, "Min", out ignored2);
			builder.AddExpression(maxExpression, "Max", out ignored2);

			Query query = builder.Build();
			return query;
		}

		/// <summary>
		/// Adds the map X and Y center columns from the related map table.
		/// </summary>
		public static QuerySource AddGeometryXYColumns(PlotDataConfiguration conf, QuerySource querySource)
		{
			// join collects the join condition text, one comparison per relation part, separated
			// by " AND ".
			StringBuilder join = new StringBuilder();

			var relation = conf.MapRelation;
			// The map table is whichever side of MapRelation is not the plot's data table.
			DataTable mapTable = relation.LeftTable == conf.DataTable ? relation.RightTable : relation.LeftTable;

			// The two names follow the relation's left and right sides. The map side is renamed
			// "MapTable" and the data side takes the query source's table name, whichever side
			// each one was on.
			string firstTableName = relation.LeftTable == mapTable ? "MapTable" : querySource.TableName;
			string secondTableName = relation.LeftTable == mapTable ? querySource.TableName : "MapTable";

			var defaultState = new HashSet<DataColumn>(ReferenceEqualityComparer<DataColumn>.Default);
			var xColumn = mapTable.Columns.FindMapXCenterColumn(defaultState);
			var yColumn = mapTable.Columns.FindMapYCenterColumn(defaultState);

			// Without both an X and a Y map center column the source is returned unchanged, so
			// callers cannot assume MapX and MapY exist afterwards.
			if (xColumn == null || yColumn == null)
				return querySource;

			string and = string.Empty;

			var relationExpression = relation.ParsedExpressionWithRenamedLeftAndRightTableNames(firstTableName, secondTableName);

			List<string> secondPart = new List<string>();
			List<string> firstPart = new List<string>();
			// GetExpressionParts splits the renamed relation into two lists that pair up by index.
			// Entries of secondPart are rewritten against MapTable and entries of firstPart
			// against the query source.
			relationExpression.GetExpressionParts("MapTable", firstPart, secondPart, true);

			// Example: a two-part relation yields "A0 <=> B0 AND A1 <=> B1". Each A has its
			// columns renamed to MapTable.MapIdentifier_Level<i>, and each B has its columns
			// renamed to Identifier_Level<i> of the query source, where i is the part's position.
			for (int i = 0; i < secondPart.Count; i++) {
				join.Append(and);
				and = " AND ";

				var expr = ColumnExpressionParsed.Create(secondPart[i]);
				foreach (var col in expr.ColumnNamesQualified) {
					expr = expr.RenameColumn(new QualifiedName(col.Name, "MapTable"), new QualifiedName("MapIdentifier_Level" + i, "MapTable"));
				}
				join.Append(expr.PrettyPrint(null));

				join.Append(" <=> ");
				var expr2 = ColumnExpressionParsed.Create(firstPart[i]);
				foreach (var col in expr2.ColumnNamesQualified) {
					expr2 = expr2.RenameColumn(new QualifiedName(col.Name, querySource.TableName), new QualifiedName("Identifier_Level" + i, querySource.TableName));
				}
				join.Append(expr2.PrettyPrint(null));
			}

			// These are the map-side columns of the relation. Position i becomes
			// MapIdentifier_Level<i> in the map subquery, which is the name the renamed join parts
			// refer to.
			List<QualifiedName> relationMapColumns = relation.ParsedExpression.GetColumnNames(relation.LeftTable == conf.DataTable ? relation.RightTable.Name : relation.LeftTable.Name).ToList();

			// A new type check context is built from the source context's registries and session
			// and holds only the map table. The map table query is checked against it.
			QualifiedTypeCheckContext context = new QualifiedTypeCheckContext(querySource.QualifiedTypeCheckContext.GlobalMethodRegistry, querySource.QualifiedTypeCheckContext.PropertyRegistry, querySource.QualifiedTypeCheckContext.Session);
			context.Add(mapTable);

			var mapTableQuerySource = new QuerySourceFromTable(mapTable, context);

			// The map subquery groups by the relation columns and keeps the first X and Y center
			// values per group. So each identifier combination contributes one row to the join.
			var mapTableQueryBuilder = QueryBuilder.CreateAggregated("MapTable", mapTableQuerySource);

			for (int i = 0; i < relationMapColumns.Count; i++)
				mapTableQueryBuilder.AddExpression("First(" + ExpressionUtilities.EscapeQualifiedName(relationMapColumns[i]) + ")", "MapIdentifier_Level" + i, out _);

			mapTableQueryBuilder.AddExpression("First(" + ExpressionUtilities.EscapeQualifiedName(new QualifiedName(xColumn.Properties.Name, mapTable.Name)) + ")", "MapX", out _);
			mapTableQueryBuilder.AddExpression("First(" + ExpressionUtilities.EscapeQualifiedName(new QualifiedName(yColumn.Properties.Name, mapTable.Name)) + ")", "MapY", out _);

			foreach (var col in relationMapColumns)
				mapTableQueryBuilder.AddGroupByExpression(ExpressionUtilities.EscapeQualifiedName(new QualifiedName(col.Name, mapTable.Name)));

			var mapTableSubQuery = mapTableQueryBuilder.Build();

			QuerySource mapTableQuerySourceSubQuery = new QuerySourceFromSubQuery(null, mapTableSubQuery);

			// The left outer join keeps data rows that have no matching map row.
			QuerySourceFromJoin queryWithGeometry = new QuerySourceFromJoin(querySource, mapTableQuerySourceSubQuery, InternalJoinType.LeftOuterJoin, join.ToString());

			var builderWithGeometry = QueryBuilder.CreateNonAggregated("With_Geometry_XY", queryWithGeometry);

			// The identifier columns exist only for the join and are dropped. Every other column
			// of the join, including MapX and MapY, is kept.
			foreach (var name in queryWithGeometry.ColumnNames) {
				if (!name.Name.StartsWith("MapIdentifier_Level", StringComparison.Ordinal)) {
					builderWithGeometry.AddColumn(name);
				}
			}

			var queryWithGeometrySubQuery = builderWithGeometry.Build();

			QuerySource resultQuery = new QuerySourceFromSubQuery(null, queryWithGeometrySubQuery);

			return resultQuery;
		}

		/// <summary>
		/// Add hierarchy indexes and min-max columns to a table.
		/// </summary>
		public static QuerySource AddHierarchyIndexes(QuerySource querySource, Dictionary<AxisInformation, QuerySourceFromView> axisNameToUnfilteredHierarchyTable, PlotDataConfiguration conf)
		{
			// mainTable accumulates the work: each axis's join wraps the result of the previous
			// axis.
			QuerySource mainTable = querySource;

			List<KeyValuePair<AxisInformation, QuerySourceFromView>> infos = new List<KeyValuePair<AxisInformation, QuerySourceFromView>>(axisNameToUnfilteredHierarchyTable);
			// Example: axes with 2 levels, a lone row-number level and 1 level are processed in
			// the order 1-level, 2-level, row number. List.Sort is not stable, so axes with equal
			// level counts have no fixed relative order.
			infos.Sort((fst, snd) => {
			    // Sort the axes with row number last, it does not depend on any other axis
			    int fstCount = fst.Key.Expression.LevelExpressions.Count;
			    if (fstCount == 1 && fst.Key.Expression.LevelExpressions[0].IsRowNumber) {
			        fstCount = int.MaxValue;
			    }

			    int sndCount = snd.Key.Expression.LevelExpressions.Count;
			    if (sndCount == 1 && snd.Key.Expression.LevelExpressions[0].IsRowNumber) {
			        sndCount = int.MaxValue;
			    }

			    return Comparer<int>.Default.Compare(fstCount, sndCount);
			} );

			foreach (var info in infos) {
				var axisInfo = info.Key;
				string axisName = axisInfo.Name;
				HierarchyExpressionParsed hierarchyExpressionParsed = axisInfo.Expression;
				var subTable = info.Value;

				// Min and Max columns are copied only for continuously binned axes. The axis must
				// also have a single binning or bin-by-time-span level, or a hierarchy with Dot
				// nesting.
				bool addMinMax = conf.IsContinuousBinning(axisName) && ((hierarchyExpressionParsed.LevelExpressions.Count == 1 && hierarchyExpressionParsed.LevelExpressions[0].IsBinning) || (hierarchyExpressionParsed.LevelExpressions.Count == 1 && hierarchyExpressionParsed.LevelExpressions[0].IsBinByTimeSpan) || hierarchyExpressionParsed.HierarchyType == NestingMode.Dot);

				// Leaf node indexes are always requested here. The data table's
				// HasCaseInsensitiveCollation decides how string levels are joined.
				mainTable = AddHierarchyIndex(mainTable, axisName, hierarchyExpressionParsed, axisInfo.KeyExpressions, subTable, true, addMinMax, conf.DataTable.Capabilites.HasCaseInsensitiveCollation);
			}

			return mainTable;
		}

		/// <summary>
		/// Joins one axis's hierarchy table to the main table on its level or key columns. Returns
		/// a subquery with the main table's columns plus level, index, label, leaf node index and
		/// optional min/max columns for that axis. A single row-number level takes a shortcut
		/// without a join.
		/// </summary>
		public static QuerySourceFromSubQuery AddHierarchyIndex(QuerySource mainTable, string axisName, HierarchyExpressionParsed hierarchyExpressionParsed, IList<ColumnExpressionParsed> keyExpressions, QuerySource hierarchyTable, bool addLeafNodeIndexes, bool addMinMax, bool caseInsensitiveCollation)
		{
			// For a lone row-number level the row id itself serves as the axis index and, when
			// requested, as the leaf node index. The main table is only extended, not joined.
			if (hierarchyExpressionParsed.LevelExpressions.Count == 1 && hierarchyExpressionParsed.LevelExpressions[0].IsRowNumber) {
				var icQueryBuilder = QueryBuilder.CreateNonAggregated(mainTable.TableName, mainTable);
				icQueryBuilder.PropagateAllSourceColumns();

				string escapedRowIdName = ExpressionUtilities.EscapeQualifiedName("__RowId__", mainTable.TableName);
				ColumnOrigin ignored;
				icQueryBuilder.AddExpression(escapedRowIdName, PlotDataModelNames.GetAxisIndexColumnName(axisName), out ignored);
				if (addLeafNodeIndexes) {
					icQueryBuilder.AddExpression(escapedRowIdName, axisName + "LeafNodeIndex", out ignored);
				}
				return new QuerySourceFromSubQuery(null, icQueryBuilder.Build());
			}

			StringBuilder joinCondition = new StringBuilder();
			string and = string.Empty;
			// Do not join on initial columns if "case insensitive collation" is enabled, since this will lead to undefined behavior that's
			// hard to debug, how to join in the face of duplicates.
			HashSet<string> initialColumnsNotIncludedInJoin = new HashSet<string>();

			// One comparison per level, separated by " AND ". keyExpressions is indexed per level,
			// so it must be non-null and have an entry for each level.
			for (int i = 0; i < hierarchyExpressionParsed.LevelExpressions.Count; i++) {
				string levelColumnNameInHierarchyTable = PlotDataModelNames.GetAxisLevelColumnName(axisName, i);

				joinCondition.Append(and);
				and = " AND ";

				// A level with a key expression compares the main table's key column with the
				// hierarchy table's "Key<i>" column instead of comparing level values.
				if (keyExpressions[i] != null) {
					levelColumnNameInHierarchyTable = PlotDataModelNames.GetAxisKeyColumnName(axisName, i);
					joinCondition.Append(ExpressionUtilities.EscapeQualifiedName(levelColumnNameInHierarchyTable, mainTable.TableName));
					joinCondition.Append(" <=> ");
					joinCondition.Append(ExpressionUtilities.EscapeQualifiedName("Key" + i, hierarchyTable.TableName));
				} else {
					QualifiedName level0QNameInMainTable = new QualifiedName(levelColumnNameInHierarchyTable, mainTable.TableName);
					QualifiedName level0QNameInHierarchyTable = new QualifiedName("Level" + i, hierarchyTable.TableName);

					// Example: on a case-insensitive source, the string level "abc" in the main
					// table matches "ABC" in the hierarchy table because Upper is applied to both
					// sides. The main table's own level column is recorded so it can be replaced
					// below by the hierarchy table's value.
					if (caseInsensitiveCollation && mainTable.QualifiedTypeCheckContext.GetColumnDataType(level0QNameInMainTable) == DataType.String) {
						initialColumnsNotIncludedInJoin.Add(level0QNameInMainTable.Name);

						joinCondition.Append("Upper(" + ExpressionUtilities.EscapeQualifiedName(level0QNameInMainTable) + ")");
						joinCondition.Append(" <=> ");
						joinCondition.Append("Upper(" + ExpressionUtilities.EscapeQualifiedName(level0QNameInHierarchyTable) + ")");
					} else {
						joinCondition.Append(ExpressionUtilities.EscapeQualifiedName(level0QNameInMainTable));
						joinCondition.Append(" <=> ");
						joinCondition.Append(ExpressionUtilities.EscapeQualifiedName(level0QNameInHierarchyTable));
					}
				}
			}

			// Add the leafNodeIndexes that from the hierarchy table back to the main table
			QuerySource actualHierarchyTable = hierarchyTable;
			// Before the join, the hierarchy table gets a LeafNodeIndex column from
			// _InternalRowIndex, so each matched row carries the position of its hierarchy row.
			if (addLeafNodeIndexes) {
				var hierarchyTableBuilder = QueryBuilder.CreateNonAggregated(hierarchyTable.TableName, hierarchyTable);
				hierarchyTableBuilder.PropagateAllSourceColumns();
				ColumnOrigin ignored;
				hierarchyTableBuilder.AddExpression("_InternalRowIndex()", "LeafNodeIndex", out ignored);
				actualHierarchyTable = new QuerySourceFromSubQuery(null, hierarchyTableBuilder.Build());
			}

			QuerySource hierarchyIndexAdded = new QuerySourceFromJoin(mainTable, actualHierarchyTable, InternalJoinType.LeftSingleMatchJoin, joinCondition.ToString());

			var icQueryBuilder2 = QueryBuilder.CreateNonAggregated(mainTable.TableName, hierarchyIndexAdded);

			// Main table columns are kept, except level columns joined case-insensitively; those
			// are replaced in the loop below.
			foreach (QualifiedName originalColumn in mainTable.ColumnNames)
				if (!initialColumnsNotIncludedInJoin.Contains(originalColumn.Name))
					icQueryBuilder2.AddColumn(originalColumn);

			for (int i = 0; i < hierarchyExpressionParsed.LevelExpressions.Count; i++) {
				ColumnOrigin ignored;

				string levelColumnName = PlotDataModelNames.GetAxisLevelColumnName(axisName, i);

				// The hierarchy table's Level<i> is added under the axis level column name only
				// when the main table lacks that column or it was dropped above.
				if (!mainTable.QualifiedTypeCheckContext.ContainsColumn(new QualifiedName(levelColumnName, mainTable.TableName)) || initialColumnsNotIncludedInJoin.Contains(levelColumnName)) {
					string escapedLevelName = ExpressionUtilities.EscapeQualifiedName("Level" + i, hierarchyTable.TableName);
					icQueryBuilder2.AddExpression(escapedLevelName, levelColumnName, out ignored);
				}

				// Example: with three levels the hierarchy columns "Index0", "Index1" and "Index"
				// are copied as axis + "_Index0", axis + "_Index1" and axis + "_Index". Only the
				// last level's index has no number.
				string indexColumnName = "Index";
				if (i != hierarchyExpressionParsed.LevelExpressions.Count - 1)
					indexColumnName += i;

				string escapedIndexColumnName = ExpressionUtilities.EscapeQualifiedName(indexColumnName, hierarchyTable.TableName);
				icQueryBuilder2.AddExpression(escapedIndexColumnName, axisName + "_" + indexColumnName, out ignored);

				// Labels are optional. Label<i> is copied under the axis label column name only if
				// the hierarchy table has it.
				var labelColumnName = new QualifiedName("Label" + i, hierarchyTable.TableName);
				if (hierarchyTable.QualifiedTypeCheckContext.ContainsColumn(labelColumnName))
					icQueryBuilder2.AddColumn(labelColumnName, PlotDataModelNames.GetAxisLabelColumnName(axisName, i));
			}

			// The hierarchy row position added before the join becomes axis + "LeafNodeIndex" in
			// the main table.
			if (addLeafNodeIndexes) {
				ColumnOrigin ignored;
				icQueryBuilder2.AddExpression(ExpressionUtilities.EscapeQualifiedName("LeafNodeIndex", hierarchyTable.TableName), axisName + "LeafNodeIndex", out ignored);
			}

			// The hierarchy table's Min and Max become axis + "_Min" and axis + "_Max".
			if (addMinMax) {
				ColumnOrigin ignored;
				icQueryBuilder2.AddExpression(ExpressionUtilities.EscapeQualifiedName("Min", hierarchyTable.TableName), axisName + "_Min", out ignored);
				icQueryBuilder2.AddExpression(ExpressionUtilities.EscapeQualifiedName("Max", hierarchyTable.TableName), axisName + "_Max", out ignored);
			}

			return new QuerySourceFromSubQuery(null, icQueryBuilder2.Build());
		}

		/// <summary>
		/// Starts a builder over the source table, filtered by the configuration's where predicate
		/// for the given selection index. It optionally copies all source columns except the free
		/// column marker and then adds the marker. The builder is returned unbuilt for the caller
		/// to extend.
		/// </summary>
		public static QueryBuilder CreateFilteredTable(PlotDataConfiguration conf, QuerySource sourceTable, string freeColumnMarker, DataTable freeColumnTable, int selectionIndex, bool propagateColumns)
		{
			//
			// Filter
			//
			string unescapedWherePredicate = conf.GetWhereQuery(sourceTable.TableName, selectionIndex);
			// The predicate's column names are qualified with the source table name. A null
			// predicate gives a builder with no where clause.
			string whereQuery = unescapedWherePredicate != null ? ColumnExpressionParsed.Create(unescapedWherePredicate).QualifyNames(sourceTable.TableName).Expression : null;

			QueryBuilder filteredTableBuilder = new QueryBuilder(sourceTable.TableName, sourceTable, whereQuery, false, false);

			// The marker column is left out of propagation and added separately through
			// AddFreeColumnMarker, together with freeColumnTable.
			if (propagateColumns)
				filteredTableBuilder.PropagateAllSourceColumnsExcept(freeColumnMarker);

			if (freeColumnMarker != null)
				filteredTableBuilder.AddFreeColumnMarker(freeColumnMarker, freeColumnTable);

			return filteredTableBuilder;
		}

		/// <summary>
		///Create gap filled table. Note that this only works in db sources that implement the internal function _InternalGapFiller_
		/// </summary>
		public static QuerySource CreateGapFilledTable(PlotDataConfiguration conf, QuerySource sourceTable, string freeColumnMarker)
		{
			GapFillerDefinition gapFillerDef = conf.GapFillerDefinition;

			// Prepare the list of columns for the table
			var allColumns = new List<QualifiedName>(gapFillerDef.ReferencedColumns.Where(column => !column.HasTableName || column.TableName == sourceTable.TableName).Select(column => new QualifiedName(column.Name, sourceTable.TableName)));
			var columnsSet = new HashSet<QualifiedName>(allColumns);

			foreach (var columnInSource in sourceTable.ColumnNames) {
				// Ignore the free columns, these do not exist in the underlying source
				if (freeColumnMarker != null && columnInSource.Name == freeColumnMarker)
					continue;

				// columnsSet keeps a referenced column from being listed a second time.
				if (!columnsSet.Contains(columnInSource)) {
					allColumns.Add(columnInSource);
				}
			}


			// Add the columns based on the result from the gap filler function call
			QueryBuilder gapFillBuilder = QueryBuilder.CreateNonAggregated(sourceTable.TableName, sourceTable);
			// Every output column is the same gap filler call over the full column list, differing
			// only in the column index and the type suffix. Example: for columns A, B and C,
			// column B becomes _InternalGapFiller_<type of B>("<levels>", offset, showUnfiltered,
			// groupCount, 1, A, B, C).
			for (int index = 0; index < allColumns.Count; index++) {
				DataType dataType = sourceTable.QualifiedTypeCheckContext.GetColumnDataType(allColumns[index]);
				ColumnOrigin ignored;

				gapFillBuilder.AddExpression(GapFillerFunctionCall(gapFillerDef, allColumns, dataType, index), allColumns[index].Name, out ignored);
			}

			Query gapFillTable = gapFillBuilder.Build();
			return new QuerySourceFromSubQuery(conf, gapFillTable);
		}

		/// <summary>
		/// Builds the call text. The time hierarchy levels expression goes inside double quotes,
		/// followed by the months offset, ShowUnfiltered, the number of group-by columns and the
		/// zero-based column index, then every column identifier in list order.
		/// </summary>
		static string GapFillerFunctionCall(GapFillerDefinition def, IEnumerable<QualifiedName> columns, DataType dataType, int columnIndex)
		{
			StringBuilder gapFiller = new StringBuilder();

			gapFiller.Append("_InternalGapFiller_");
			gapFiller.Append(dataType.Name);
			gapFiller.Append('(');
			gapFiller.Append('"');
			gapFiller.Append(TimeHierarchyLevelsExpression.Create(def.TimeHierarchyLevels).Expression);
			gapFiller.Append('"');
			gapFiller.Append(", ");
			gapFiller.Append(def.MonthsOffset);
			gapFiller.Append(", ");
			gapFiller.Append(def.ShowUnfiltered);
			gapFiller.Append(", ");
			gapFiller.Append(def.GroupByColumns.Count);
			gapFiller.Append(", ");
			gapFiller.Append(columnIndex);

			foreach (var column in columns) {
				gapFiller.Append(", ");
				Computations.Internals.Utilities.AppendIdentifier(gapFiller, column);
			}
			gapFiller.Append(')');
			return gapFiller.ToString();
		}

		/// <summary>
		/// For one categorical axis, adds the level and key columns to the builder and records the
		/// aliases and level column names under the axis name. It also records a join relation per
		/// level column in localJoinColumns. These are Dictionary.Add calls, so a second call for
		/// the same axis, or a repeated level column name, throws.
		/// </summary>
		static void AddColumnsForEachLevelColumnInCategoricalAxis(HierarchyExpressionParsed hierarchyExpressionParsed, IList<ColumnExpressionParsed> keyExpressions, IList<MatchedColumnRelation> secondaryLevelExpressions, bool forceIncludeLevelColumn, bool propagateHierarchyIndexes, bool isAggregated, QualifiedName axisName, string tableName, QueryBuilder builder, Dictionary<string, List<string>> axisNameToColumnAliases, Dictionary<string, List<QualifiedName>> axisNameToLevelColumns, Dictionary<string, MatchedColumnRelation> localJoinColumns)
		{
			List<string> aliases = new List<string>();
			List<QualifiedName> levelColumnExpressions = new List<QualifiedName>();

			// Do not force include level column if there are bin by expressions
			if (hierarchyExpressionParsed.LevelExpressions.Any(expr => expr.IsBinning))
				forceIncludeLevelColumn = false;

			IList<ColumnExpressionParsed> levelExpressions = hierarchyExpressionParsed.LevelExpressions;
			// Level expressions are walked by index. secondaryLevelExpressions and keyExpressions
			// are indexed in parallel, so when they are non-null they need an entry for every
			// level.
			for (int index = 0; index < levelExpressions.Count; index++) {
				ColumnExpressionParsed levelExpression = levelExpressions[index];

				string levelColumnName = PlotDataModelNames.GetAxisLevelColumnName(axisName.Name, index);
				var defaultLevelColQName = new QualifiedName(levelColumnName, tableName);
				string escapedDefaultLevelColName = ExpressionUtilities.EscapeQualifiedName(defaultLevelColQName);

				// "__UnpivotId__" and "__Subset__" levels get no level column here; a null is
				// recorded so list positions still match level indexes. Level columns for them are
				// added by AddUnpivotCategoryColumns and AddSubsetsNameColumns.
				if (levelExpression.IsSimpleColumn && levelExpression.FirstColumnName == "__UnpivotId__") {
					// Special column added when there are multiple features in a looking glass chart and if there's two or more columns in the unpivotation
					if (propagateHierarchyIndexes && isAggregated)
						builder.AddGroupByExpression(escapedDefaultLevelColName);

					levelColumnExpressions.Add(null);
				} else if (levelExpression.IsSimpleColumn && levelExpression.FirstColumnName == "__Subset__") {
					// In an aggregated query a subset level must still be grouped. It is grouped
					// by its level column when hierarchy indexes are propagated, otherwise by the
					// "__Dummy_Constant__" column.
					if (isAggregated) {
						if (propagateHierarchyIndexes) {
							builder.AddGroupByExpression(escapedDefaultLevelColName);
						} else {
							builder.AddGroupByExpression(ExpressionUtilities.EscapeQualifiedName("__Dummy_Constant__", tableName));
						}
					}
					levelColumnExpressions.Add(null);
				} else if (secondaryLevelExpressions == null || secondaryLevelExpressions[index] != null) {
					localJoinColumns.Add(levelColumnName, secondaryLevelExpressions != null ? secondaryLevelExpressions[index] : null);

					var levelKeyExpr = (keyExpressions != null) ? keyExpressions[index] : null;

					// If there's a key expression we should not include the level column
					if (levelKeyExpr == null || forceIncludeLevelColumn) {
						// With forceIncludeLevelColumn, both the level column and the key column
						// are added. With a key and no forcing, only the key column is added.
						// Without a key, only the level column is added.
						builder.AddHierarchyLevelExpression(escapedDefaultLevelColName, levelColumnName);
						aliases.Add(levelColumnName);
						levelColumnExpressions.Add(defaultLevelColQName);
					}

					if (levelKeyExpr != null) {
						string keyColumnName = PlotDataModelNames.GetAxisKeyColumnName(axisName.Name, index);
						string escapedKeyColumnName = ExpressionUtilities.EscapeQualifiedName(new QualifiedName(keyColumnName, tableName));

						builder.AddHierarchyLevelExpression(escapedKeyColumnName, keyColumnName);
						aliases.Add(keyColumnName);
					}
				}
			}

			// aliases lists the produced column names in level order, with a level's level column
			// before its key column.
			axisNameToColumnAliases.Add(axisName.Name, aliases);
			axisNameToLevelColumns.Add(axisName.Name, levelColumnExpressions);
		}

		/// <summary>
		/// Add how the continuous annotating axes are computed:
		/// row based annotations are computed using an aggregating method (eg, Median or Mean)
		/// over annotations are computed with the "First" function in each group by standard
		/// grouping is added on non annotating axes.
		/// </summary>
		static QueryBuilder AddAnnotatingExpressions(PlotDataConfiguration conf,
				QueryBuilder builder, string parentViewName,
				Dictionary<string, List<string>> axisNameToColumnAliases,
				HashSet<string> groupingAxes,
				HashSet<string> addAggregationAxes,
				bool propagateRowIdColumns)
		{
			// The query built so far is closed as a subquery, and a new aggregated builder named
			// parentViewName is opened over it. So the aggregation methods apply to the aliases
			// produced by ComputeExpressions.
			var subQuerySource = new QuerySourceFromSubQuery(conf, builder.Build());
			builder = QueryBuilder.CreateAggregated(parentViewName, subQuerySource);
			foreach (var aliasInfo in axisNameToColumnAliases) {
				var axisName = aliasInfo.Key;
				var aliases = aliasInfo.Value;

				var axis = conf.GetAxisConfiguration(axisName);
				// Example: an axis with aggregation method Median and alias "Y" gets
				// Median(<parent view>.Y) as "Y". Other axes pass through: wrapped in First when
				// listed in addAggregationAxes, and grouped when listed in groupingAxes or when
				// they should aggregate but their first expression is not aggregating.
				if (axis.HasAnnotatingAggregationMethod) {
					foreach (var alias in aliases) {
						var expresion = new StringBuilder();

						expresion.Append(axis.AnnotatingAggregationMethod);
						expresion.Append('(');
						expresion.Append(ExpressionUtilities.EscapeQualifiedName(alias, parentViewName));
						expresion.Append(')');
						ColumnOrigin ignored;
						builder.AddExpression(expresion.ToString(), alias, out ignored);
					}
				} else {
					foreach (var alias in aliases) {
						QualifiedName aliasRef = new QualifiedName(alias, parentViewName);
						ColumnOrigin ignored;
						if (addAggregationAxes.Contains(axisName))
							builder.AddExpression("First(" + ExpressionUtilities.EscapeQualifiedName(aliasRef) + ")", alias, out ignored);
						else
							builder.AddExpression(ExpressionUtilities.EscapeQualifiedName(aliasRef), alias, out ignored);

						if (groupingAxes.Contains(axisName))
							builder.AddGroupByExpression(ExpressionUtilities.EscapeQualifiedName(aliasRef));
						else if (axis.ShouldAggregate && !axis.IsAggregating[0])
							builder.AddGroupByExpression(ExpressionUtilities.EscapeQualifiedName(aliasRef));
					}
				}
			}

			// Marking and, optionally, row id columns are propagated again because the new builder
			// starts fresh from the subquery.
			builder.PropagateMarkingColumn(conf);
			if (propagateRowIdColumns)
				builder.PropagateRowIdColumns();

			return builder;
		}

		/// <summary>
		/// Unpivots the columns of each axis so that every unpivot category gets its own row.
		/// </summary>
		public static QuerySource PerformUnpivot(PlotDataConfiguration conf, QuerySource viewToUnpivot, Dictionary<string, SortedSet<UnpivotColumnInformation>> axisToColumns, string unpivotAxisName)
		{
			ColumnOrigin ignored;

			// With a single unpivot category nothing is unpivoted. Every row gets that category's
			// name as a string literal in "__UnpivotId__".
			if (conf.UnpivotCategories.Count == 1) {
				var singleColumnBuilder = QueryBuilder.CreateNonAggregated("WithSingleColumnUnpivotId", viewToUnpivot);
				singleColumnBuilder.PropagateAllSourceColumns();
				singleColumnBuilder.AddExpression(ExpressionUtilities.EscapeStringLiteral(conf.UnpivotCategories[0]), "__UnpivotId__", out ignored);
				return new QuerySourceFromSubQuery(conf, singleColumnBuilder.Build());
			}

			// Cast the columns of each axis to a common type and add a typed null column for missing categories
			var castBuilder = QueryBuilder.CreateNonAggregated("WithCastedUnpivotColumns", viewToUnpivot);
			var unpivotedColumnNames = new HashSet<string>();
			var axisToCastedColumns = new Dictionary<string, List<UnpivotColumnInformation>>();

			// For each axis, the data types of its named columns are combined by
			// GetUnpivotResultType into one result type. Columns of a different type are converted
			// with a call named after that type.
			foreach (var axisColumns in axisToColumns) {
				List<UnpivotColumnInformation> columns = axisColumns.Value.ToList();
				string axisName = axisColumns.Key;
				var dataTypes = new List<DataType>();

				foreach (var column in columns) {
					if (column.Name != null) {
						unpivotedColumnNames.Add(column.Name);
						var columnName = new QualifiedName(column.Name, viewToUnpivot.TableName);
						dataTypes.Add(viewToUnpivot.QualifiedTypeCheckContext.GetColumnDataType(columnName));
					}
				}

				DataType resultType = DataType.GetUnpivotResultType(dataTypes);
				string nullColumnName = "Null_" + resultType.Name + "_" + axisName;
				bool nullColumnAdded = false;
				var castedColumns = new List<UnpivotColumnInformation>();

				// Entries without a column name are categories with no expression on this axis.
				// All of them on one axis share a single typed null column, named like "Null_<type
				// name>_Y" for axis Y.
				for (int index = 0; index < columns.Count; index++) {
					UnpivotColumnInformation column = columns[index];
					if (column.Name != null) {
						var columnName = new QualifiedName(column.Name, viewToUnpivot.TableName);
						if (viewToUnpivot.QualifiedTypeCheckContext.GetColumnDataType(columnName) != resultType)
							castBuilder.AddExpression(Localization.FormatInvariant("{0}({1})", new object[] { resultType.Name, ExpressionUtilities.EscapeQualifiedName(columnName) }), columnName.Name, out ignored);
						else
							castBuilder.AddColumn(columnName);

						castedColumns.Add(column);
					} else {
						if (!nullColumnAdded) {
							castBuilder.AddExpression(Localization.FormatInvariant("cast(null as {0})", new object[] { resultType.Name }), nullColumnName, out ignored);
							nullColumnAdded = true;
						}

						// The substitute entry keeps the display name and takes its position in
						// the list as its index.
						castedColumns.Add(new UnpivotColumnInformation(nullColumnName, column.DisplayName, index));
					}
				}

				axisToCastedColumns[axisName] = castedColumns;
			}

			// The original unpivoted columns are not propagated; the cast step above re-adds them
			// under the same names.
			castBuilder.PropagateAllSourceColumnsExcept(unpivotedColumnNames);
			QuerySource castedSource = new QuerySourceFromSubQuery(conf, castBuilder.Build());

			var unpivotBuilder = QueryBuilder.CreateNonAggregated("UnpivotedTable", castedSource);
			unpivotBuilder.PropagateAllSourceColumnsExcept(unpivotedColumnNames);

			foreach (var axisColumns in axisToCastedColumns) {
				string axisName = axisColumns.Key;
				// Only the unpivot axis writes its category into "__UnpivotId__" and gets an index
				// column. Other axes get a fresh GUID as the category column name, so their
				// category columns cannot collide.
				string categoryColumnName = axisName == unpivotAxisName ? "__UnpivotId__" : Guid.NewGuid().ToString();
				unpivotBuilder.BeginUnpivot(categoryColumnName, axisName);

				var origins = new ImmutableListBuilder<ColumnOrigin>(Array.Empty<ColumnOrigin>());
				foreach (var column in axisColumns.Value) {
					ColumnOrigin origin;
					unpivotBuilder.AddUnpivotColumn(new QualifiedName(column.Name, castedSource.TableName), column.DisplayName, out origin);
					origins.Add(origin);
				}

				// The value column's origin combines the origins of all columns unpivoted into it.
				ColumnOrigin combinedOrigin = ColumnOrigin.Combine(new[] { origins.Build() });
				if (axisName == unpivotAxisName)
					unpivotBuilder.AddUnpivotIndexColumn(combinedOrigin);

				unpivotBuilder.AddUnpivotValueColumn(combinedOrigin);
			}

			return new QuerySourceFromSubQuery(conf, unpivotBuilder.Build());
		}

		/// <summary>
		/// Adds the subset name as level column for the categorical levels that refer to the subsets.
		/// </summary>
		public static QuerySource AddSubsetsNameColumns(PlotDataConfiguration conf, QuerySource aggregatedView)
		{
			var builder = QueryBuilder.CreateNonAggregated("WithSubsetsNameColumns", aggregatedView);
			builder.PropagateAllSourceColumns();

			foreach (PlotDataAxisConfiguration axisConf in conf.CategoricalNonEmptyAxisConfigurationsIncludingContinuousBinning) {
				HierarchyExpressionParsed hierarchyExpression = axisConf.HierarchyExpression;
				for (int index = 0; index < hierarchyExpression.LevelExpressions.Count; index++) {
					ColumnExpressionParsed levelExpression = hierarchyExpression.LevelExpressions[index];
					// Each level that is the plain "__Subset__" column receives the subset value
					// as that axis's level column.
					if (levelExpression.IsSimpleColumn && levelExpression.FirstColumnName == "__Subset__") {
						ColumnOrigin ignored;
						builder.AddExpression(ExpressionUtilities.EscapeQualifiedName(new QualifiedName("__Subset__", aggregatedView.TableName)), PlotDataModelNames.GetAxisLevelColumnName(axisConf.Name, index), out ignored);
					}
				}
			}

			return new QuerySourceFromSubQuery(conf, builder.Build());
		}

		/// <summary>
		/// Adds the unpivot category as level column for the categorical levels that refer to the unpivot id.
		/// </summary>
		public static QuerySource AddUnpivotCategoryColumns(PlotDataConfiguration conf, QuerySource aggregatedView)
		{
			var builder = QueryBuilder.CreateNonAggregated("WithUnpivotCategoryColumns", aggregatedView);
			builder.PropagateAllSourceColumns();

			foreach (PlotDataAxisConfiguration axisConf in conf.CategoricalNonEmptyAxisConfigurationsIncludingContinuousBinning) {
				HierarchyExpressionParsed hierarchyExpression = axisConf.HierarchyExpression;
				for (int index = 0; index < hierarchyExpression.LevelExpressions.Count; index++) {
					ColumnExpressionParsed levelExpression = hierarchyExpression.LevelExpressions[index];
					if (levelExpression.IsSimpleColumn && levelExpression.FirstColumnName == "__UnpivotId__") {
						// The level column name is built directly as axis name + "_Level" + index,
						// for example "X_Level1" for the second level of X.
						string levelColumnName = axisConf.Name + "_Level" + index;
						string escapedUnpivotIdColumnName = ExpressionUtilities.EscapeQualifiedName(new QualifiedName("__UnpivotId__", aggregatedView.TableName));
						ColumnOrigin ignored;
						builder.AddExpression(escapedUnpivotIdColumnName, levelColumnName, out ignored);
					}
				}
			}

			return new QuerySourceFromSubQuery(conf, builder.Build());
		}

		/// <summary>
		/// Adds the category column of each categorical axis, computed from the leaf node index according to the category mode.
		/// </summary>
		public static QuerySource AddCategoryColumns(PlotDataConfiguration conf, QuerySource withHierarchyIndexes, bool isInner)
		{
			var builder = QueryBuilder.CreateNonAggregated("With_Category_Columns", withHierarchyIndexes);

			// Columns ending in "_PostAggCategory" are not carried into this view; every other
			// source column is.
			foreach (QualifiedName column in builder.SourceTable.ColumnNames)
				if (!column.Name.EndsWith("_PostAggCategory", StringComparison.Ordinal))
					builder.AddColumn(column);

			foreach (PlotDataAxisConfiguration axisConf in conf.GetCategoricalNonEmptyAxisConfigurationsIncludingContinuousBinning(isInner)) {
				// Example: leaf node indexes 4, 5 and 7 give categories 4, 5 and 7 in ShowAll. In
				// ShowFilteredRange the Min of the leaf node index is subtracted, which gives 0, 1
				// and 3. ShowFiltered passes the index to _InternalCategoryIndex.
				if (axisConf.GenerateCategoryIndex) {
					var leafNodeIndexQName = new QualifiedName(axisConf.Name + "LeafNodeIndex", withHierarchyIndexes.TableName);
					string categoryColumnName = axisConf.Name + "_Category";
					string escapedLeafNodeIndex = ExpressionUtilities.EscapeQualifiedName(leafNodeIndexQName);
					ColumnOrigin ignored;

					switch (axisConf.CategoryMode) {
						case InternalCategoryMode.ShowAll:
							builder.AddExpression(escapedLeafNodeIndex, categoryColumnName, out ignored);
							break;
						case InternalCategoryMode.ShowFiltered:
							builder.AddExpression("_InternalCategoryIndex(" + escapedLeafNodeIndex + ")", categoryColumnName, out ignored);
							break;
						case InternalCategoryMode.ShowFilteredRange:
							builder.AddExpression(escapedLeafNodeIndex + " - Min(" + escapedLeafNodeIndex + ")", categoryColumnName, out ignored);
							break;
						default:
							// Unknown category modes throw rather than leaving the axis without a
							// category column.
							throw ExceptionHelper.InvalidOperation("Unknown category mode '{0}'.", axisConf.CategoryMode);
					}
				}
			}

			var query = builder.Build();

			return new QuerySourceFromSubQuery(conf, query);
		}

		/// <summary>
		/// Adds the post aggregation category column of each categorical axis, a dense rank over the leaf node indexes.
		/// </summary>
		public static QuerySource AddPostAggregateCategoryColumns(PlotDataConfiguration conf, QuerySource withHierarchyIndexes, bool isInner)
		{
			// The view is named "With_Category_Columns", the same name AddCategoryColumns uses.
			var builder = QueryBuilder.CreateNonAggregated("With_Category_Columns", withHierarchyIndexes);
			builder.PropagateAllSourceColumns();

			ColumnOrigin ignored;
			// The dummy constant, and the row id further below, are added only when the
			// configuration has post-aggregating expressions.
			if (!conf.HasNoPostAggregatingExpressions)
				builder.AddExpression("1", "__Dummy_Constant__", out ignored);

			foreach (PlotDataAxisConfiguration axisConf in conf.GetCategoricalNonEmptyAxisConfigurationsIncludingContinuousBinning(isInner)) {
				var leafNodeIndexQName = new QualifiedName(axisConf.Name + "LeafNodeIndex", withHierarchyIndexes.TableName);
				string postAggCategoryColumnName = axisConf.Name + "_PostAggCategory";
				string escapedLeafNodeIndex = ExpressionUtilities.EscapeQualifiedName(leafNodeIndexQName);

				string otherLeafNodeIndexes = string.Empty;
				// Every other axis's leaf node index is appended as a further DenseRank argument.
				// Example: for axes X and Color, X_PostAggCategory is DenseRank(XLeafNodeIndex,
				// "asc", ColorLeafNodeIndex) - 1.
				foreach (PlotDataAxisConfiguration otherAxisConf in conf.GetCategoricalNonEmptyAxisConfigurationsIncludingContinuousBinning(isInner)) {
					if (axisConf.Name != otherAxisConf.Name) {
						otherLeafNodeIndexes += ", ";
						string escapedOtherLeafNodeIndex = ExpressionUtilities.EscapeQualifiedName(new QualifiedName(otherAxisConf.Name + "LeafNodeIndex", withHierarchyIndexes.TableName));
						otherLeafNodeIndexes += escapedOtherLeafNodeIndex;
					}
				}

				builder.AddExpression("DenseRank(" + escapedLeafNodeIndex + ", \"asc\"" + otherLeafNodeIndexes + ") - 1", postAggCategoryColumnName, out ignored);
			}

			if (!conf.HasNoPostAggregatingExpressions)
				builder.AddExpression("RowId()", "__PostAggregateRowId__", out ignored);

			var query = builder.Build();

			return new QuerySourceFromSubQuery(conf, query);
		}

		/// <summary>
		/// Adds a column to hold the value of the free column that several "free columns" logic can refer to.
		/// </summary>
		public static QuerySource BuildInnerWithOuterIndexColumn(PlotDataConfiguration conf, QuerySource innerQuerySource, QuerySource outerQuerySource)
		{
			//
			// "withRowIdInOuter" is the outer Select_Data with Select_Polish with Source Data Marker data plus a RowId.
			//
			QueryBuilder builder = QueryBuilder.CreateNonAggregated("OuterWithRowID", outerQuerySource);
			// Outer rows are numbered into "__OuterRowId__", so inner rows can point at their
			// outer row after the join.
			builder.PropagateAllSourceColumns();
			builder.AddRowIdColumn("__OuterRowId__");
			Query withRowIdInOuter = builder.Build();

			QuerySourceFromSubQuery withRowIdInOuterSource = new QuerySourceFromSubQuery(conf, withRowIdInOuter);

			//
			// "innerWithOuter" is a merge between Select_Data on the inside and "withRowIdInOuter" on the outside.
			// One RowId column in innerWithOuter are the same as RowIdColumn in Select_Data, but there is also
			// an OuterRowIdColumn which references the RowId column of the outer Select_Data.
			//

			StringBuilder joinStringBuilder = new StringBuilder();
			string and = string.Empty;
			// The join matches inner and outer rows on every level column of each non-inner
			// categorical axis. Example: an outer X axis with two levels gives X_Level0 <=>
			// X_Level0 AND X_Level1 <=> X_Level1.
			foreach (PlotDataAxisConfiguration axisConf in conf.CategoricalNonEmptyAxisConfigurationsIncludingContinuousBinning) {
				if (!axisConf.IsInner) {
					var levelCount = axisConf.LevelCount;
					for (int lc = 0; lc < levelCount; lc++) {
						string secondaryLevelColumnName = axisConf.Name + "_Level" + lc;
						joinStringBuilder.Append(and);
						and = " AND ";
						joinStringBuilder.Append(ExpressionUtilities.EscapeQualifiedName(new QualifiedName(secondaryLevelColumnName, innerQuerySource.TableName)));
						joinStringBuilder.Append(" <=> ");
						joinStringBuilder.Append(ExpressionUtilities.EscapeQualifiedName(new QualifiedName(secondaryLevelColumnName, withRowIdInOuterSource.TableName)));
					}
				}
			}

			foreach (PlotDataAxisConfiguration axisConf in conf.ContinuousNonEmptyAxisConfigurations) {
				// Non-inner continuous axes that are grouped on also join on their value column:
				// single expression, not binned, should aggregate, and not aggregating.
				if (!axisConf.IsInner && !axisConf.IsContinuousBinning && axisConf.Expressions.IsSingle && axisConf.ShouldAggregate && !axisConf.IsAggregating[0]) {
					joinStringBuilder.Append(and);
					and = " AND ";
					joinStringBuilder.Append(ExpressionUtilities.EscapeQualifiedName(new QualifiedName(axisConf.Name, innerQuerySource.TableName)));
					joinStringBuilder.Append(" <=> ");
					joinStringBuilder.Append(ExpressionUtilities.EscapeQualifiedName(new QualifiedName(axisConf.Name, withRowIdInOuterSource.TableName)));
				}
			}

			// Without any join columns the tables are cross joined, so every inner row pairs with
			// every outer row. Otherwise a left outer join keeps inner rows that have no outer
			// match.
			var innerWithOuterSource = new QuerySourceFromJoin(conf, innerQuerySource, withRowIdInOuterSource, (joinStringBuilder.Length == 0) ? InternalJoinType.CrossJoin : InternalJoinType.LeftOuterJoin, joinStringBuilder.ToString());

			//
			// Add the index column from the "innerWithOuter" to the select outer used/displayed.
			//
			var builder2 = QueryBuilder.CreateNonAggregated("InnerWithOuter", innerWithOuterSource);
			// Only the inner columns and the outer row id are kept. The outer table is referenced
			// by the fixed name "OuterWithRowID", which matches the builder name above.
			foreach (QualifiedName column in innerQuerySource.ColumnNames)
				builder2.AddColumn(column);

			builder2.AddColumn(new QualifiedName("__OuterRowId__", "OuterWithRowID"));

			// Order the inner part to make sure that edge paths can be ordered
			builder2.AddOrderBySpecification("__OuterRowId__", SortOrder.Ascending);

			var innerWithOuter = builder2.Build();

			QuerySourceFromSubQuery resultSource = new QuerySourceFromSubQuery(conf, innerWithOuter);
			return resultSource;
		}

		/// <summary>
		/// Adds the configuration's indexed property columns on top of all columns of the view.
		/// </summary>
		public static QuerySource AddIndexedProperties(PlotDataConfiguration conf, QuerySource view)
		{
			// Indexed properties are used when we have a seriescolors{a} or seriesmarkers{@Y}
			var builder = QueryBuilder.CreateNonAggregated("WithIndexedProperties", view);
			builder.PropagateAllSourceColumns();
			builder.AddIndexedPropertyColumns(conf);
			var query = builder.Build();

			return new QuerySourceFromSubQuery(conf, query);
		}

		/// <summary>
		/// Returns an unbuilt builder over the view, ordered by the configuration's sorting axes in
		/// the order GetSortingAxes returns them.
		/// </summary>
		public static QueryBuilder AddSorting(PlotDataConfiguration conf, QuerySource view, bool isInner)
		{
			var builder = QueryBuilder.CreateNonAggregated("SortedByAxes", view);

			builder.PropagateAllSourceColumns();
			foreach (var axisRel in conf.GetSortingAxes(isInner)) {
				var axisConfig = axisRel.Axis;
				string orderExpression = axisConfig.Name;
				// Categorical and binned axes sort by their index column. A continuous axis with a
				// row method sorts by a computed column: row method Sum on axis Y adds
				// Sum(<view>.Y) as "Y_Order". Other continuous axes sort by the axis column
				// itself.
				if (axisConfig.AxisMode == InternalAxisMode.Categorical || axisConfig.IsContinuousBinning)
					orderExpression = PlotDataModelNames.GetAxisIndexColumnName(orderExpression);
				else if (!string.IsNullOrEmpty(axisRel.RowMethod)) {
					string methodCall = string.Format(CultureInfo.InvariantCulture, "{0}({1}.{2})", axisRel.RowMethod, ExpressionUtilities.EscapeIdentifier(view.TableName), ExpressionUtilities.EscapeIdentifier(orderExpression));
					orderExpression += "_Order";
					ColumnOrigin ignored;
					builder.AddExpression(methodCall, orderExpression, out ignored);
				}

				builder.AddOrderBySpecification(new OrderBySpecification(axisRel.SortOrder, orderExpression));
			}

			return builder;
		}

		/// <summary>
		/// Adds the stacked bounds Y_0 and Y_1, computed by stacking functions over Real(Y). The
		/// index columns of the stacking axes are passed as further arguments.
		/// </summary>
		public static QuerySource AddStackingColumns(PlotDataConfiguration conf, QuerySource view)
		{
			QueryBuilder builder = QueryBuilder.CreateNonAggregated("With_Stacking_Columns", view);
			builder.PropagateAllSourceColumns();

			// Get expression for the Y value.
			// Cast the Y value to real as we will use it in arthithmetic operation
			string escapedYColumnName = ExpressionUtilities.EscapeQualifiedName(new QualifiedName("Y", view.TableName));

			// Get expression that determines if reference aware stacking should be applied
			QualifiedName seriesTypeColumnName = new QualifiedName("SeriesType", view.TableName);

			string conditionalExpressionPrefix = string.Empty;
			string conditionalExpressionSuffix = string.Empty;

			// When a SeriesType column exists, every stacking expression is wrapped in
			// if(SeriesType = 0, ..., null), so rows of other series types get null bounds.
			if (view.QualifiedTypeCheckContext.ContainsColumn(seriesTypeColumnName)) {
				conditionalExpressionPrefix = "if(" + ExpressionUtilities.EscapeQualifiedName(seriesTypeColumnName) + " = 0, ";
				conditionalExpressionSuffix = ", null)";
			}

			string stackingGroupingExpressionBase = "Real(" + escapedYColumnName + ")";

			// Build up the list of axes to use for the stacking
			// Categorical and continuously binned axes have their index column included in the stacking grouping expression.
			// A non-aggregated continuous X axis is included through _InternalCategoryIndex.
			StringBuilder axisStackGroupExpressions = new StringBuilder();
			// Axes that are empty, annotate another axis, or are listed in AxesToIgnoreForStacking
			// add no grouping argument.
			foreach (var axisConfiguration in conf.AxisConfigurations) {
				if (!axisConfiguration.IsEmpty && String.IsNullOrEmpty(axisConfiguration.AnnotatesAxis) && !conf.Stacking.AxesToIgnoreForStacking.Contains(axisConfiguration.Name)) {
					if (axisConfiguration.AxisMode == InternalAxisMode.Categorical || axisConfiguration.IsContinuousBinning) {
						axisStackGroupExpressions.Append(", ");
						axisStackGroupExpressions.Append(ExpressionUtilities.EscapeQualifiedName(new QualifiedName(PlotDataModelNames.GetAxisIndexColumnName(axisConfiguration.Name), view.TableName)));
					} else {
						// index counts every expression of the axis, including skipped
						// "__UnpivotId__" ones, so it stays aligned with IsAggregating.
						int index = 0;
						foreach (var expression in axisConfiguration.Expressions) {
							if ((expression.IsSimpleColumn && expression.FirstColumnNameQualified.Name == "__UnpivotId__")) {
								index++;
								continue;
							}
							// A grouped continuous X adds _InternalCategoryIndex(X) as a grouping
							// argument. The base value also becomes null wherever X is null, so
							// those rows take no part in stacking.
							if (axisConfiguration.Name == "X" &&
									axisConfiguration.ShouldAggregate &&
									!axisConfiguration.IsAggregating[index]) {
								axisStackGroupExpressions.Append(", ");
								axisStackGroupExpressions.Append("_InternalCategoryIndex");
								axisStackGroupExpressions.Append('(');
								axisStackGroupExpressions.Append(ExpressionUtilities.EscapeQualifiedName(new QualifiedName(axisConfiguration.Name, view.TableName)));
								axisStackGroupExpressions.Append(')');

								stackingGroupingExpressionBase = "if(" + ExpressionUtilities.EscapeQualifiedName(new QualifiedName(axisConfiguration.Name, view.TableName)) + " is null,null," + stackingGroupingExpressionBase + ")";
							}

							index++;
						}
					}
				}
			}

			ColumnOrigin ignored;

			// Add the stacking columns needed for the selected stacking mode.
			if (conf.Stacking.AxesToIgnoreForStacking.Count == 0) {
				// check grouping - there are no groups and y_0=0.0 and y_1=y
				builder.AddExpression(conditionalExpressionPrefix + "0.0" + conditionalExpressionSuffix, "Y_0", out ignored);

				// normalized mode - there are no groups, y_0=0.0 and y_1 is the normalized y
				if (conf.Stacking.StackingModifier == StackingModifier.Normalized) {
					// Example: with a stacked categorical X axis and no SeriesType column, Y_1
					// here is PlotNormalize(Real(Y), <X index column>).
					builder.AddExpression(conditionalExpressionPrefix + "PlotNormalize(" + stackingGroupingExpressionBase + axisStackGroupExpressions + ")" + conditionalExpressionSuffix, "Y_1", out ignored);
				} else {
					builder.AddExpression(conditionalExpressionPrefix + stackingGroupingExpressionBase + conditionalExpressionSuffix, "Y_1", out ignored);
				}
			} else {
				if (conf.Stacking.StackingModifier == StackingModifier.Normalized) {
					// In normalized stacking the grouping arguments appear twice: inside
					// PlotNormalize and again as arguments to MinStack and MaxStack. Example:
					// MinStack(PlotNormalize(Real(Y), <X index>), <X index>).
					builder.AddExpression(conditionalExpressionPrefix + "MinStack(PlotNormalize(" + stackingGroupingExpressionBase + axisStackGroupExpressions + ")" + axisStackGroupExpressions + ")" + conditionalExpressionSuffix, "Y_0", out ignored);
					builder.AddExpression(conditionalExpressionPrefix + "MaxStack(PlotNormalize(" + stackingGroupingExpressionBase + axisStackGroupExpressions + ")" + axisStackGroupExpressions + ")" + conditionalExpressionSuffix, "Y_1", out ignored);
				} else if (conf.Stacking.StackingModifier == StackingModifier.Waterfall) {
					// Waterfall stacking uses its own pair of functions, with the same base value
					// and grouping arguments.
					builder.AddExpression(conditionalExpressionPrefix + "MinWaterfallStack(" + stackingGroupingExpressionBase + axisStackGroupExpressions + ")" + conditionalExpressionSuffix, "Y_0", out ignored);
					builder.AddExpression(conditionalExpressionPrefix + "MaxWaterfallStack(" + stackingGroupingExpressionBase + axisStackGroupExpressions + ")" + conditionalExpressionSuffix, "Y_1", out ignored);
				} else {
					builder.AddExpression(conditionalExpressionPrefix + "MinStack(" + stackingGroupingExpressionBase + axisStackGroupExpressions + ")" + conditionalExpressionSuffix, "Y_0", out ignored);
					builder.AddExpression(conditionalExpressionPrefix + "MaxStack(" + stackingGroupingExpressionBase + axisStackGroupExpressions + ")" + conditionalExpressionSuffix, "Y_1", out ignored);
				}
			}

			var query = builder.Build();

			return new QuerySourceFromSubQuery(conf, query);
		}

		/// <summary>
		/// Adds columns to the information from the hierarchy index to contain feature map information. A feature map is an inner join of categorical axes.
		/// </summary>
		public static QuerySource AddFeatureColumns(PlotDataConfiguration conf, QuerySource view, bool beforeFilterRules)
		{
			var builder = QueryBuilder.CreateNonAggregated("WithFeatureMaps", view);

			builder.PropagateAllSourceColumns();

			// Each pruned feature map yields one "Feature_<name>" column. Before the filter rules,
			// only the trellis feature map is produced.
			foreach (FeatureMapDefinition featureMapDef in conf.PrunedFeatureMapDefinitions) {
				// Before the filter rules only the TRELLIS_FEATURE_MAP config, which includes the trellis axes, is added.
				if (!beforeFilterRules || featureMapDef.Name == "TRELLIS_FEATURE_MAP") {
					string featureColumnName = "Feature_" + featureMapDef.Name;

					ColumnOrigin ignored;
					// A feature map without axes puts every row into feature 0.
					if (featureMapDef.AxisNames.Count == 0) {
						builder.AddExpression("0", featureColumnName, out ignored);
					} else {
						if (featureMapDef.AxisNames.Count == 1) {
							// Inline to _Category if only a single axis is specified - then the feature map will be 1-1 with the category if the axis mode is ShowFiltered, which is
							// not the case for ShowFilteredRange and ShowAll
							string axisName = featureMapDef.AxisNames[0];
							PlotDataAxisConfiguration axisConf = conf.GetAxisConfiguration(axisName);
							// The single-axis shortcut applies only to axes generating
							// ShowFiltered categories. Before the filter rules it reads the leaf
							// node index instead of the _Category column.
							if (axisConf.GenerateCategoryIndex && axisConf.CategoryMode == InternalCategoryMode.ShowFiltered) {
								string postFilterCategoryExpression = ExpressionUtilities.EscapeQualifiedName(new QualifiedName(axisName + (beforeFilterRules ? "LeafNodeIndex" : "_Category"), view.TableName));
								builder.AddExpression(postFilterCategoryExpression, featureColumnName, out ignored);
								continue;
							}
						}

						StringBuilder expression = new StringBuilder();
						// Otherwise _InternalGroupByArbInt combines the leaf node indexes of all
						// axes in the map. Example: a map over X and Color gives
						// _InternalGroupByArbInt(<view>.XLeafNodeIndex,
						// <view>.ColorLeafNodeIndex).
						expression.Append("_InternalGroupByArbInt(");

						string and = string.Empty;
						foreach (string axisName in featureMapDef.AxisNames) {
							expression.Append(and);
							and = ", ";

							Computations.Internals.Utilities.AppendIdentifier(expression, axisName + "LeafNodeIndex", view.TableName);
						}

						expression.Append(')');

						builder.AddExpression(expression.ToString(), featureColumnName, out ignored);
					}
				}
			}

			var query = builder.Build();

			return new QuerySourceFromSubQuery(conf, query);
		}

		/// <summary>
		/// Builds the view that evaluates every axis, expression column and sorting expression over
		/// the filtered table, for one source table and one inner or outer pass. Besides the
		/// returned subquery, it fills the caller's axisToColumns, localJoinColumns and
		/// sortingExpressionNames for the unpivot, join and sorting steps.
		/// </summary>
		public static QuerySourceFromSubQuery ComputeExpressions(string viewNamePrefix, PlotDataConfiguration conf, QuerySource filteredTable, DataTable sourceDataTable,
			bool propagateRowIdColumns, bool hasOverMethod, List<string> sortingExpressionNames, bool isInner, Dictionary<string, SortedSet<UnpivotColumnInformation>> axisToColumns, Dictionary<string, MatchedColumnRelation> localJoinColumns, bool hasMultipleTables, Dictionary<string, List<ColumnExpressionParsed>> tableNameToExpressionsToAdd)
		{
			// hasSingleRowQuery is true when this pass runs on the plot's own data table. Only
			// then are key expressions used, Over methods rewritten and the marking column
			// propagated. For a related table the secondary expressions are used instead.
			bool hasSingleRowQuery = conf.DataTable == sourceDataTable;

			bool hasAnnotatingAxes = conf.ContinuousNonEmptyAxisConfigurations.Any((c) => c.HasAnnotatingAggregationMethod);

			// Annotating axes turn off normal aggregation. The first view then uses the
			// five-argument constructor, and the real aggregation happens in the wrapper built by
			// AddAnnotatingExpressions.
			bool addAggregation = (!hasAnnotatingAxes) && (isInner ? conf.AggregateInner : conf.AggregateOuter);
			Dictionary<string, List<string>> axisNameToColumnAliases = new Dictionary<string, List<string>>();
			//The column names of the column expressions in aggregation functions, grouped by axis name.
			Dictionary<string, List<QualifiedName>> columnNamesInAggExpressions = new Dictionary<string, List<QualifiedName>>();
			//The names of the categorical axes that have a column expression in an aggregation function.
			HashSet<string> categoricalAxesWithColumnsInAggExpressions = new HashSet<string>();
			HashSet<string> groupedColumnsForAnnotatingAxes = new HashSet<string>();

			// Example: the prefix "Inner" gives the view name "InnerViewCXX".
			string viewName = viewNamePrefix + "ViewCXX";
			//
			// Compute expressions & rename columns
			//
			QueryBuilder builder;
			if (hasAnnotatingAxes) {
				builder = new QueryBuilder(viewName, filteredTable, null, false, true);
			} else if (addAggregation) {
				builder = QueryBuilder.CreateAggregated(viewName, filteredTable);
			} else {
				builder = QueryBuilder.CreateNonAggregated(viewName, filteredTable);
			}

			if (propagateRowIdColumns)
				builder.PropagateRowIdColumns();

			// Add categories separately with hierarchy names as per the order-by clause
			HashSet<string> addAggAxesWithAnnotatingAxes = new HashSet<string>();

			// Categorical axes are added before continuous ones. The expressions below use the
			// collected categorical axis names for implicit intersections and the collected level
			// column names for Over rewrites.
			foreach (PlotDataAxisConfiguration categoryAxisConf in conf.GetCategoricalNonEmptyAxisConfigurationsIncludingContinuousBinning(isInner)) {
				// Level columns are forced in when several tables are involved or when the axis is
				// evaluated after filtering.
				AddColumnsForEachLevelColumnInCategoricalAxis(categoryAxisConf.HierarchyExpression, hasSingleRowQuery ? categoryAxisConf.KeyExpressions : null, hasSingleRowQuery ? null : categoryAxisConf.GetSecondaryExpressions(sourceDataTable.Name), hasMultipleTables || categoryAxisConf.EvaluationMode == PlotDataAxisEvaluationMode.AfterFiltering, hasOverMethod, addAggregation, new QualifiedName(categoryAxisConf.Name, (string)null), filteredTable.TableName, builder, axisNameToColumnAliases, columnNamesInAggExpressions, localJoinColumns);

				categoricalAxesWithColumnsInAggExpressions.Add(categoryAxisConf.Name);
				addAggAxesWithAnnotatingAxes.Add(categoryAxisConf.Name);
			}

			// add continuous axes
			foreach (PlotDataAxisConfiguration axisConf in conf.ContinuousNonEmptyAxisConfigurations) {
				// The outer pass skips inner axes, while the inner pass handles all of them.
				// Continuously binned axes are handled by the categorical loop above.
				if (!axisConf.IsInner || isInner) {
					if (!axisConf.IsContinuousBinning) {
						List<string> aliases = new List<string>();

						// The per-category path is used only when the axis annotates the unpivot
						// axis and there are at least two unpivot categories.
						bool isAnnotatingAxisAndHasUnpivotColumns = conf.UnpivotAxisConfiguration != null && string.Equals(axisConf.AnnotatesAxis, conf.UnpivotAxisConfiguration.Name, StringComparison.Ordinal) && conf.UnpivotCategories.Count > 1;

						var unpivotCombos = new List<UnpivotColumnInformation>();
						// For unpivot columns with multiple categories we split each category in a different expression to be able to mark each category separately in the UI
						if (isAnnotatingAxisAndHasUnpivotColumns) {
							for (int categoryIndex = 0; categoryIndex < conf.UnpivotCategories.Count; categoryIndex++) {
								string unpivotCategory = conf.UnpivotCategories[categoryIndex];

								// Each category with a usable expression gets its own GUID-named
								// column, so categories stay separate. A category with no
								// expression still gets an entry with a null name, which
								// PerformUnpivot turns into a typed null column.
								if (axisConf.AnnotationExpressions.TryGetValue(unpivotCategory, out var expression) && expression != null) {
									string tableName = conf.DataTable.Name;
									bool multipleTablesAmbiguous = expression.QualifyNames(tableName).IsReferencingMultipleTables(tableName);
									var tableNames = expression.TableNames;
									// An expression belongs to this pass when it names the current
									// table, or names no table while this pass runs on the plot's
									// own data table. Expressions that reference several tables
									// are left out.
									bool tableNamesContainsCurrentTable = tableNames.Contains(sourceDataTable.Name) || (tableNames.Count == 0 && conf.DataTable == sourceDataTable);
									if (!multipleTablesAmbiguous && tableNamesContainsCurrentTable) {
										var qualifiedExpression = expression.QualifyNames(filteredTable.TableName);
										var qualifiedExpressionWithImplicitAggs = addAggregation ? qualifiedExpression.AddImplicitIntersections(categoricalAxesWithColumnsInAggExpressions) : qualifiedExpression;
										if (hasOverMethod && hasSingleRowQuery) {
											qualifiedExpressionWithImplicitAggs = qualifiedExpressionWithImplicitAggs.OverToGroupByOver(columnNamesInAggExpressions, new QualifiedName("__Dummy_Constant__", filteredTable.TableName));
										}
										string alias = axisConf.Name + "_" + Guid.NewGuid().ToString();
										builder.AddExpression(qualifiedExpressionWithImplicitAggs.WithoutAlias().PrettyPrint(), alias, out var currCol);
										unpivotCombos.Add(new UnpivotColumnInformation(alias, unpivotCategory, categoryIndex));
										aliases.Add(alias);
									}
								} else {
									unpivotCombos.Add(new UnpivotColumnInformation(null, null, categoryIndex));
								}
							}
						}
						// For unpivotations with one category we group up similar expressions into a single column 
						else {
							// With several expressions, each is matched to a still unused unpivot
							// category with an equal expression, so two identical expressions get
							// two different display names. First throws if no matching category
							// remains.
							bool isMultiple = axisConf.Expressions.Count > 1;
							var unusedDisplayNames = new HashSet<string>(conf.UnpivotCategoriesMap.Keys);

							for (int expressionIndex = 0; expressionIndex < axisConf.Expressions.Count; expressionIndex++) {
								var expression = axisConf.Expressions[expressionIndex];

								// shouldAggregate marks an expression that is grouped on instead
								// of aggregated: the axis aggregates, but this expression is not
								// an aggregation. Such expressions are kept even when they do not
								// name this table.
								bool shouldAggregate = axisConf.ShouldAggregate && !axisConf.IsAggregating[expressionIndex];
								string tableName = conf.DataTable.Name;
								bool multipleTablesAmbiguous = expression.QualifyNames(tableName).IsReferencingMultipleTables(tableName);
								var tableNames = expression.TableNames;
								bool tableNamesContainsCurrentTable = tableNames.Contains(sourceDataTable.Name) || (tableNames.Count == 0 && conf.DataTable == sourceDataTable);
								if (!multipleTablesAmbiguous && (tableNamesContainsCurrentTable || shouldAggregate)) {
									// Expressions that consist only of a post-aggregation part are
									// skipped here. The others have their post-aggregations
									// removed before printing.
									if (!expression.HasPostAggregateExpressionWithoutInitialExpression) {
										var qualifiedExpression = expression.QualifyNames(filteredTable.TableName);
										var qualifiedExpressionWithImplicitAggs = addAggregation ? qualifiedExpression.AddImplicitIntersections(categoricalAxesWithColumnsInAggExpressions) : qualifiedExpression;
										if (hasOverMethod && hasSingleRowQuery) {
											qualifiedExpressionWithImplicitAggs = qualifiedExpressionWithImplicitAggs.OverToGroupByOver(columnNamesInAggExpressions, new QualifiedName("__Dummy_Constant__", filteredTable.TableName));
										}

										string newColumnAlias = axisConf.Name;

										if (isMultiple) {
											var categoryWithExpression = conf.UnpivotCategoriesMap.First(kvp => kvp.Value.IsEqualTo(expression, false, true) && unusedDisplayNames.Contains(kvp.Key));
											string displayName = categoryWithExpression.Key;
											unusedDisplayNames.Remove(displayName);

											newColumnAlias = axisConf.Name + "_" + Guid.NewGuid().ToString();
											unpivotCombos.Add(new UnpivotColumnInformation(newColumnAlias, displayName, expressionIndex));
										}

										string xPrettyPrinted = qualifiedExpressionWithImplicitAggs.HasPostAggregateExpressionWithoutInitialExpression ? string.Empty : qualifiedExpressionWithImplicitAggs.WithoutPostAggregations().AsValidatedColumnExpression.Expression;

										if (shouldAggregate && !hasAnnotatingAxes) {
											// On the plot's own table a grouped expression is both
											// a group-by key and the column's value. It is wrapped
											// in First when the source's method registry has that
											// method.
											if (hasSingleRowQuery) {
												builder.AddGroupByExpression(xPrettyPrinted);
												if (sourceDataTable.Capabilites.MethodRegistry.HasMethod("First")) {
													builder.AddExpression("First(" + xPrettyPrinted + ")", newColumnAlias, out var currCol);
												} else {
													builder.AddExpression(xPrettyPrinted, newColumnAlias, out var currCol);
												}
												aliases.Add(newColumnAlias);
											} else {
												// On a related table the grouped value comes from
												// this table's matched join expression. Without a
												// match the expression is not added at all.
												MatchedColumnRelation join = axisConf.GetSecondaryExpressions(sourceDataTable.Name)[expressionIndex];
												if (join != null) {
													builder.AddGroupByExpression(join.MatchedExpression.Expression);
													builder.AddExpression(join.MatchedExpression.Expression, newColumnAlias, out var currCol);

													localJoinColumns.Add(newColumnAlias, join);
													aliases.Add(newColumnAlias);
												}
											}
										} else {
											builder.AddExpression(xPrettyPrinted, newColumnAlias, out var currCol);
											aliases.Add(newColumnAlias);
										}
									}
								}
							}
						}

						// Unpivot entries for the same axis from several passes are merged into
						// one sorted set.
						if (unpivotCombos.Count > 0) {
							if (axisToColumns.TryGetValue(axisConf.Name, out var existingColumns)) {
								unpivotCombos.ForEach(col => existingColumns.Add(col));
							} else {
								axisToColumns[axisConf.Name] = new SortedSet<UnpivotColumnInformation>(unpivotCombos);
							}
						}


						// Custom aggregations are not supported with annotating axes.
						if (hasAnnotatingAxes && !axisConf.HasAnnotatingAggregationMethod) {
							groupedColumnsForAnnotatingAxes.Add(axisConf.Name);
						}

						// This is Dictionary.Add, so each continuous axis may reach this line only
						// once per call.
						axisNameToColumnAliases.Add(axisConf.Name, aliases);
					}
				}
			}

			// add ExpressionColumns and AnnotationColumns if valid, they will not force aggregation they will be different per row
			foreach (var ecc in conf.ValidExpressionColumns) {
				// Expression columns go through the same inner, table and Over checks as the axes.
				// They are added under their column name with no group-by.
				if (!ecc.IsInner || isInner) {
					string tableName = conf.DataTable.Name;
					bool multipleTablesAmbiguous = ecc.Expression.QualifyNames(tableName).IsReferencingMultipleTables(tableName);
					var tableNames = ecc.Expression.TableNames;
					bool tableNamesContainsCurrentTable = tableNames.Contains(sourceDataTable.Name) || (tableNames.Count == 0 && conf.DataTable == sourceDataTable);
					if (!multipleTablesAmbiguous && tableNamesContainsCurrentTable) {
						var qualifiedExpression = ecc.Expression.QualifyNames(filteredTable.TableName);
						var qualifiedExpressionWithImplicitAggs = addAggregation ? qualifiedExpression.AddImplicitIntersections(categoricalAxesWithColumnsInAggExpressions) : qualifiedExpression;
						if (hasOverMethod && hasSingleRowQuery) {
							qualifiedExpressionWithImplicitAggs = qualifiedExpressionWithImplicitAggs.OverToGroupByOver(columnNamesInAggExpressions, new QualifiedName("__Dummy_Constant__", filteredTable.TableName));
						}
						if (!qualifiedExpressionWithImplicitAggs.HasPostAggregateExpressionWithoutInitialExpression) {
							builder.AddExpression(qualifiedExpressionWithImplicitAggs.WithoutPostAggregations().AsValidatedColumnExpression.Expression, ecc.ColumnName.Name, out var currCol);
						}
					}
				}
			}

			// Extra expressions registered for this source table are qualified and rewritten the
			// same way and added under the alias carried by the parsed expression.
			if (tableNameToExpressionsToAdd.TryGetValue(sourceDataTable.Name, out var exprsToAdd)) {
				foreach (var expr in exprsToAdd) {
					var qualifiedExpression = expr.QualifyNames(filteredTable.TableName);
					var qualifiedExpressionWithImplicitAggs = addAggregation ? qualifiedExpression.AddImplicitIntersections(categoricalAxesWithColumnsInAggExpressions) : qualifiedExpression;
					if (hasOverMethod && hasSingleRowQuery) {
						qualifiedExpressionWithImplicitAggs = qualifiedExpressionWithImplicitAggs.OverToGroupByOver(columnNamesInAggExpressions, new QualifiedName("__Dummy_Constant__", filteredTable.TableName));
					}
					if (!qualifiedExpressionWithImplicitAggs.HasPostAggregateExpressionWithoutInitialExpression) {
						builder.AddExpression(qualifiedExpressionWithImplicitAggs.Expression, qualifiedExpressionWithImplicitAggs.Alias, out var currCol);
					}
				}
			}

			if (hasSingleRowQuery)
				builder.PropagateMarkingColumn(conf);

			// Each sorting expression is copied under a fresh GUID alias and ordered by it. The
			// aliases are returned through sortingExpressionNames so later steps can find these
			// columns.
			foreach (var sorting in conf.SortingExpressions) {
				string alias = Guid.NewGuid().ToString();
				sortingExpressionNames.Add(alias);
				QualifiedName name = new QualifiedName(sorting.Name, filteredTable.TableName);
				builder.AddColumn(name, alias);
				builder.AddOrderBySpecification(alias, sorting.SortOrder);
			}

			// TopClause limits the view to the configuration's MaxNumberOfRows.
			builder.TopClause = conf.MaxNumberOfRows;

			if (hasOverMethod && addAggregation && !builder.HasGroups) {
				// Add a constant to group by on the entire table rather than on each row
				// because the CATEGORY columns are propagated throughout the query.
				builder.AddGroupByExpression("1");
			}

			// With annotating axes, the built view is wrapped in an aggregated view of the same
			// name. The categorical axis names go in as the grouping set, and the non-annotating
			// continuous axes as the set wrapped in First.
			if (hasAnnotatingAxes)
				builder = AddAnnotatingExpressions(conf, builder, viewName, axisNameToColumnAliases, addAggAxesWithAnnotatingAxes, groupedColumnsForAnnotatingAxes, propagateRowIdColumns);

			return new QuerySourceFromSubQuery(conf, builder.Build());
		}

	}
}
