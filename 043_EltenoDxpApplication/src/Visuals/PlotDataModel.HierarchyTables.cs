using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Rules;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Visuals
{
	internal sealed partial class PlotDataModel : DocumentNode
	{
		/// <summary>
		/// Builds one unfiltered hierarchy table per categorical axis, registers it in views under
		/// its axis table name and adds it to axisNameToUnfilteredHierarchyTable.
		/// </summary>
		private void GenerateHierarchyTables(string viewNamePrefix, PlotDataConfiguration conf, bool isInner, QuerySourceFromTable inputTable, Lazy<QuerySource> filteredTable, Dictionary<string, DataTable> freeColumnMarkerToTableFiltered, string freeColumnMarkerFiltered, List<DataSelection> additionalSelections, Dictionary<AxisInformation, QuerySourceFromView> axisNameToUnfilteredHierarchyTable, QuerySourceFromView aggregatedView, Dictionary<string, List<ColumnExpressionParsed>> tableNameToExpressionsToAdd)
		{
			// Generate hierarchy tables
			var axisConfigs = conf.GetCategoricalNonEmptyAxisConfigurationsIncludingContinuousBinning(isInner).ToList();
			// The axis count feeds the aggregated view reuse check below, which allows reuse on
			// external grouped tables only when there is exactly one axis.
			var axisConfigCount = axisConfigs.Count;

			foreach (var axisConfig in axisConfigs)
			{
				var inputQuerySource = inputTable as QuerySource;
				var freeColumnMarkerToTableTemp = new Dictionary<string, DataTable>();
				string freeColumnMarker = null;
				// By default the hierarchy is built from the unfiltered input with an empty marker
				// map; axes evaluated on unfiltered references switch to the filtered table and
				// its free column marker.
				if (axisConfig.EvaluationMode == PlotDataAxisEvaluationMode.BeforeFiltering)
				{
					inputQuerySource = filteredTable.Value;
					freeColumnMarkerToTableTemp = freeColumnMarkerToTableFiltered;
					freeColumnMarker = freeColumnMarkerFiltered;
				}
				// The gap-filler case is checked after the evaluation-mode branch, so it overrides
				// that branch's source and marker whenever the axis references the gap filler time
				// column.
				if (conf.GapFillerDefinition != null && axisConfig.HierarchyExpression.ColumnNamesQualified.Contains(conf.GapFillerDefinition.TimeColumnName))
				{
					// Special case for gap filler hierarchy tables.
					// Gap filler output won't be visualized by itself, so there's no risk of mixing up a user expression with gap filler
					inputQuerySource = PlotDataQueryGenerator.CreateGapFilledTable(conf, filteredTable.Value, freeColumnMarkerFiltered);
					freeColumnMarkerToTableTemp = freeColumnMarkerToTableFiltered;
					freeColumnMarker = freeColumnMarkerFiltered;
				}

				var tableName = PlotDataModelNames.GetUnfilteredHierarchyTableName(viewNamePrefix, axisConfig.Name);
				QuerySourceFromView alternativeView = null;

				var useExternalGroupedTables = conf.DataTable.IsExternal && conf.DataTable.Capabilites.PerformsImplicitAggregation;
				// Performance:
				// Reuse the aggregated view if the axis contains all the columns which are aggregated already.
				// This is expensive for calculated columns, that's why the condition below.
				var canUseAggregatedView = aggregatedView != null &&
					axisConfig.EvaluationMode == PlotDataAxisEvaluationMode.BeforeFiltering &&
					(axisConfigCount == 1 || !useExternalGroupedTables);
				// An axis synced with the host never reuses the aggregated view when the external
				// table aggregates implicitly. The non-short-circuit & is harmless here because
				// both operands are plain booleans.
				if (axisConfig.IsSyncedWithHost & useExternalGroupedTables)
				{
					canUseAggregatedView = false;
				}
				if (canUseAggregatedView)
				{
					alternativeView = aggregatedView;
					var returnColumnsInHierarchyTable = new HashSet<string>(aggregatedView.ColumnNames.Select(qn => qn.Name));
					var levelExpressions = axisConfig.HierarchyExpression.LevelExpressions;
					// The aggregated view is kept only if it already returns every level column of
					// this axis; a single missing level drops back to building the hierarchy from
					// the input source.
					for (var i = 0; i < levelExpressions.Count; ++i)
					{
						// Unpivot-id and subsets-name levels are skipped here because the
						// aggregated view is not checked for those columns.
						if (!levelExpressions[i].IsInternalUnpivotId && !levelExpressions[i].IsInternalSubsetsName)
						{
							var levelColumnName = PlotDataModelNames.GetAxisLevelColumnName(axisConfig.Name, i);
							if (!returnColumnsInHierarchyTable.Contains(levelColumnName))
							{
								alternativeView = null;
								break;
							}
						}
					}
				}

				// Create query for a hierarchy table
				var query = HierarchyQueryGenerator.CreateHierarchyTable(conf, axisConfig, inputQuerySource, freeColumnMarker, tableName, axisConfig.Name, axisConfig.HierarchyExpression, axisConfig.KeyExpressions, false, alternativeView,
					query2 =>
					{
						// External sources get their own view under a fresh GUID name so that
						// names from separate calls never collide; other sources are inlined as
						// subqueries.
						if (query2.SourceTable.IsExternal)
						{
							return CreateViewFromQuery(conf, Guid.NewGuid().ToString(), query2, freeColumnMarkerToTableTemp, DataViewType.ExternalHierarchy);
						}

						return new QuerySourceFromSubQuery(conf, query2);
					}, tableNameToExpressionsToAdd, isInner);

				// We always view the unfiltered hierarchy as if it was filtered on one-self, just to see any potential empty
				// categories in an axis column. Thus the table should have all selections as local selections with the interactive flags kept.
				var hierarchyTableView = query.Query.CreateView(conf.DataTable, new Dictionary<AxisInformation, DataView2>(), new Dictionary<AxisInformation, DataView2>(),
					freeColumnMarkerToTableTemp, additionalSelections, DataViewType.HierarchyTable, false);
				views.Add(tableName, hierarchyTableView);

				var unfilteredHierarchyTable = new QuerySourceFromView(conf, hierarchyTableView, query.Query);
				var axisInfo = new AxisInformation(new QualifiedName(axisConfig.Name), axisConfig.HierarchyExpression, axisConfig.KeyExpressions, axisConfig.IsInner, axisConfig.CategoryMode, axisConfig.LevelCount);
				// Add throws if an equal AxisInformation is already present, so each axis must
				// produce one hierarchy table per call.
				axisNameToUnfilteredHierarchyTable.Add(axisInfo, unfilteredHierarchyTable);
			}
		}

		/// <summary>
		/// Builds the full data query for one side (inner or outer): per-selection filtered
		/// aggregates are unioned, then hierarchy indexes, post-aggregate columns, rules, geometry,
		/// sorting, features, stacking and forced measures are layered on in that order, each stage
		/// reading the previous stage's output.
		/// </summary>
		private Query BuildViewQuery(string viewNamePrefix, PlotDataConfiguration conf, Dictionary<AxisInformation, QuerySourceFromView> axisNameToUnfilteredHierarchyTable,
			bool isInner, bool hasOverMethod, Dictionary<AxisInformation, DataView2> axisNameToUnfilteredHierarchyTableUsedInOverExpressions, QuerySourceFromTable inputTable, Lazy<QuerySource> filteredTable,
			Dictionary<string, DataTable> freeColumnMarkerToTableFiltered, string freeColumnMarkerFiltered, List<DataSelection> additionalSelections,
			out Dictionary<string, DataTable> freeColumnMarkerToTable, out Dictionary<string, List<ColumnExpressionParsed>> tableNameToExpressionsToAdd, out QuerySourceFromView aggregatedView)
		{
			var sourceTable = new QuerySourceFromTable(conf);

			freeColumnMarkerToTable = new Dictionary<string, DataTable>();

			// ------------------------------ Setup and check column names ------------------------------

			// Setup source of the query
			var postAggregationMarker = Guid.NewGuid().ToString();
			var filteredColumnNames = new List<string>();
			aggregatedView = null;

			// Calculate which tables are referenced and related to plot data, only within inner axis if isInner
			var referencedTables = GetContinuousReferencedTables(conf, isInner);

			// Find unsupported references in the expression, e.g. external expression combined with other tables
			Dictionary<string, SortedSet<UnpivotColumnInformation>> auxiliaryUnpivotsToAdd;
			List<Pair<ColumnExpressionParsed, string>> auxiliaryJoinExpressions;
			DecomposeMultipleTablesExpressions(referencedTables, conf, isInner, out auxiliaryUnpivotsToAdd, out auxiliaryJoinExpressions, out tableNameToExpressionsToAdd);

			// Create subquery for each selection
			var hasNonInteractiveSelection = conf.SelectionConfigurations.Any(selection => !selection.Interactive);
			QuerySource unionedQuerySource = null;
			for (var selectionIndex = 0; selectionIndex < conf.SelectionConfigurations.Count; selectionIndex++)
			{
				// Additional unpivots based on the referenced tables.
				// Create them locally in each iteration to avoid unwanted collections of columns
				var unpivotColumnsForCurrentTable = new Dictionary<string, SortedSet<UnpivotColumnInformation>>();
				// Each selection gets its own copy of the unpivot sets, because the subquery
				// generation and the explicit unpivot below both change them, and those changes
				// must not reach the next selection.
				foreach (var pair in auxiliaryUnpivotsToAdd)
				{
					// Make a deep copy
					var unpivotColumnsCopy = new SortedSet<UnpivotColumnInformation>(pair.Value);
					unpivotColumnsForCurrentTable[pair.Key] = unpivotColumnsCopy;
				}

				// References renaming will be needed in case if there are multiple tables
				var tableNameToMatchedColumnsForCurrentSelection = new List<Dictionary<string, MatchedColumnRelation>>();

				var multipleAuxiliaryTables = referencedTables.Count > 1;
				var selectionViews = new List<QuerySource>();
				for (var i = 0; i < referencedTables.Count; ++i)
				{
					var isMainAuxiliaryTable = referencedTables[i] == sourceTable.DataTable; // main auxiliary table (before rule columns generation) will be required for aggregated index
					var selectionView = GenerateFilteredAggregatedSubQuery(isMainAuxiliaryTable, multipleAuxiliaryTables,
						viewNamePrefix + (isMainAuxiliaryTable ? string.Empty : "Aux" + i) + (selectionIndex == 0 ? string.Empty : string.Empty + selectionIndex),
						conf, isInner, hasOverMethod, axisNameToUnfilteredHierarchyTableUsedInOverExpressions, freeColumnMarkerToTable,
						referencedTables[i], sourceTable, tableNameToMatchedColumnsForCurrentSelection, ref filteredColumnNames, unpivotColumnsForCurrentTable, selectionIndex,
						tableNameToExpressionsToAdd);
					// The aggregated view is exposed only when there is a single selection; with
					// several selections its row index would not match the unioned result.
					if (isMainAuxiliaryTable && conf.SelectionConfigurations.Count == 1)
					{
						aggregatedView = selectionView as QuerySourceFromView; // only supported in a single but very common case (resuses index from previous maximizing performance), other case require additional work (index shufling)
					}
					selectionViews.Add(selectionView);
				}

				QuerySource postAggregateQuery = JoinMultipleTables(conf, selectionViews, tableNameToMatchedColumnsForCurrentSelection, auxiliaryJoinExpressions);

				// Unpivot if needed
				var hasExplicitUnpivot = !isInner && conf.UnpivotCategories.Count > 0 && conf.UnpivotAxisConfiguration.IsInner &&
					conf.AxisConfigurations.Any(axisConfig => !axisConfig.IsInner && axisConfig.Expressions.Any(expression => expression.IsColumnNamesLevel));
				// The ">1" test separates a real unpivot from the implicit single measure, and it
				// also covers the case with no measures at all. A single category is still
				// unpivoted when a column-names level is present on a matching axis.
				if (hasExplicitUnpivot ||
					conf.UnpivotCategories.Count > 0 &&
					(conf.UnpivotAxisConfiguration.IsInner == isInner || isInner && !conf.UnpivotAxisConfiguration.IsInner) &&
					// ">1" is required to tell explicit unpivot from implicit " (rowid) as __Measure__"
					// This also protects us from the case when there is no measures
					(conf.UnpivotCategories.Count > 1 || conf.AxisConfigurations.Any(axisConfig => (!axisConfig.IsInner | isInner) && axisConfig.Expressions.Any(expression => expression.IsColumnNamesLevel))))
				{
					// Apply aggregation to be able to perform unpivot (also required for correct closed range visualization)
					var aggregatedRowIdQueryBuilder = QueryBuilder.CreateNonAggregated(postAggregateQuery.TableName, postAggregateQuery);
					aggregatedRowIdQueryBuilder.PropagateAllSourceColumns();
					// A row id is added before unpivoting so that every unpivoted row can be
					// traced back to its aggregated source row.
					aggregatedRowIdQueryBuilder.AddExpression("rowid()", "__PivotId__", out _);
					postAggregateQuery = new QuerySourceFromSubQuery(conf, aggregatedRowIdQueryBuilder.Build());

					// Unpivot the original query as long as there are presentation categories and it is required to
					var unpivotTableInternalName = conf.UnpivotAxisConfiguration.Name;
					// An explicit unpivot discards the auxiliary unpivots and unpivots all
					// categories under the post-aggregation marker, keeping each category's
					// position as its index; for example, two categories get indexes 0 and 1.
					if (hasExplicitUnpivot)
					{
						unpivotColumnsForCurrentTable.Clear();
						var unpivotColumnInformations = new List<UnpivotColumnInformation>();
						for (var i = 0; i < conf.UnpivotCategories.Count; i++)
						{
							unpivotColumnInformations.Add(new UnpivotColumnInformation(null, conf.UnpivotCategories[i], i));
						}
						unpivotTableInternalName = postAggregationMarker;
						unpivotColumnsForCurrentTable.Add(unpivotTableInternalName, new SortedSet<UnpivotColumnInformation>(unpivotColumnInformations));
					}
					postAggregateQuery = PlotDataQueryGenerator.PerformUnpivot(conf, postAggregateQuery, unpivotColumnsForCurrentTable, unpivotTableInternalName);
					postAggregateQuery = PlotDataQueryGenerator.AddUnpivotCategoryColumns(conf, postAggregateQuery);
				}

				// Add selection columns and join unioned queries
				var subselectBuilderWithSelectionName = QueryBuilder.CreateNonAggregated("WithSelectionName" + selectionIndex, postAggregateQuery);
				subselectBuilderWithSelectionName.PropagateAllSourceColumns();
				subselectBuilderWithSelectionName.AddExpression(conf.SelectionConfigurations[selectionIndex].NameEscapedForExpression, "__Subset__", out _);
				// The Interactive column is emitted only if at least one selection is
				// non-interactive, so all unioned branches share the same columns.
				if (hasNonInteractiveSelection)
				{
					subselectBuilderWithSelectionName.AddExpression(conf.SelectionConfigurations[selectionIndex].Interactive ? "True" : "False", "Interactive", out _);
				}

				// The first selection seeds the query and each later one is unioned onto it,
				// giving selection order in the union.
				if (unionedQuerySource == null)
				{
					unionedQuerySource = new QuerySourceFromSubQuery(conf, subselectBuilderWithSelectionName.Build());
				}
				else
				{
					unionedQuerySource = new QuerySourceFromUnion(unionedQuerySource, new QuerySourceFromSubQuery(conf, subselectBuilderWithSelectionName.Build()));
				}
			}

			// Add fake _Subset_, if there is no selection or no existing _Subset_ configuration (needed inner axis use Subsets and have no corresponding selections ATM)
			if (!isInner && conf.SelectionConfigurations.Count > 1 && unionedQuerySource != null &&
				conf.CategoricalNonEmptyAxisConfigurationsIncludingContinuousBinning.Any(axisConf => axisConf.IsInner && axisConf.ContainsSubsetsNameLevel) &&
				!conf.CategoricalNonEmptyAxisConfigurationsIncludingContinuousBinning.Any(axisConf => !axisConf.IsInner && axisConf.ContainsSubsetsNameLevel))
			{
				// Currently we have explicit groups by Subsets in inner axis, which do miss columns from other axis
				var groupedSubsetsQueryBuilder = QueryBuilder.CreateAggregated("GroupedSubsets", unionedQuerySource);

				// Add outer columns to group by
				var outerColumnNames = new Set<string>();
				foreach (var axisConfig in conf.CategoricalNonEmptyAxisConfigurationsIncludingContinuousBinning)
				{
					if (axisConfig.IsInner || axisConfig.ContainsSubsetsNameLevel)
					{
						continue;
					}

					for (var i = 0; i < axisConfig.LevelCount; i++)
					{
						outerColumnNames.Add(PlotDataModelNames.GetAxisLevelColumnName(axisConfig.Name, i));
					}
				}

				// Only level columns from outer, non-subset axes that actually exist in the
				// unioned source are grouped on.
				foreach (var columnName in unionedQuerySource.ColumnNames)
				{
					if (outerColumnNames.Contains(columnName.Name))
					{
						groupedSubsetsQueryBuilder.AddGroupByExpression(ExpressionUtilities.EscapeQualifiedName(columnName));
					}
				}
				// After grouping, __Subset__ is replaced by a null string, so the selections
				// collapse into one row per outer category.
				groupedSubsetsQueryBuilder.PropagateAllSourceColumnsExcept("__Subset__");
				groupedSubsetsQueryBuilder.AddExpression("String(null)", "__Subset__", out _);
				unionedQuerySource = new QuerySourceFromSubQuery(conf, groupedSubsetsQueryBuilder.Build());
			}
			else // if there are upper subsets configurations, they should have the fake subsets set even without selections
			{
				unionedQuerySource = PlotDataQueryGenerator.AddSubsetsNameColumns(conf, unionedQuerySource);
			}

			// Hierarchy tables are built only if the map is still empty. They are built after the
			// selection loop because reuse depends on aggregatedView being set by that loop.
			if (axisNameToUnfilteredHierarchyTable.Count == 0) // don't add hierarchy table It's been added already for pre test (last case)
			{
				GenerateHierarchyTables(viewNamePrefix, conf, isInner, inputTable, filteredTable, freeColumnMarkerToTableFiltered, freeColumnMarkerFiltered,
					additionalSelections, axisNameToUnfilteredHierarchyTable, aggregatedView, tableNameToExpressionsToAdd);
			}

			// Add hierarchy indexes
			var addedHierarchyIdQuerySource = PlotDataQueryGenerator.AddHierarchyIndexes(unionedQuerySource, axisNameToUnfilteredHierarchyTable, conf);

			// Add post-aggregate category columns
			var addedPostAggregateCategoryColumnsQuerySource = PlotDataQueryGenerator.AddPostAggregateCategoryColumns(conf, addedHierarchyIdQuerySource, isInner);

			// Build post-aggregate query
			var postAggregateQuerySource = CreatePostAggregateQuery(conf, addedPostAggregateCategoryColumnsQuerySource, isInner);

			// If all rule axis configs are inner, do nothing
			// For outer case, we need to also add filter columns in post aggregate query
			var rulesOnAggregatedValuesQuerySource = postAggregateQuerySource;

			if (conf.RuleDefinitionConfiguration != null)
			{
				// Add post aggregate filter rule columns
				rulesOnAggregatedValuesQuerySource = AddFilterRules(conf, postAggregateQuerySource, viewNamePrefix, isInner);
			}

			// Add post-aggregate sort and presentation columns
			rulesOnAggregatedValuesQuerySource = PlotDataQueryGenerator.AddCategoryColumns(conf, rulesOnAggregatedValuesQuerySource, isInner);

			// Add geography columns
			var rulesAndGeometriesOnAggregatedValuesQuerySource = rulesOnAggregatedValuesQuerySource;
			if (conf.MapRelation != null && conf.MapRelation.IsValid)
			{
				rulesAndGeometriesOnAggregatedValuesQuerySource = PlotDataQueryGenerator.AddGeometryXYColumns(conf, rulesOnAggregatedValuesQuerySource);
			}

			// Sort
			var sortBuilder = PlotDataQueryGenerator.AddSorting(conf, rulesAndGeometriesOnAggregatedValuesQuerySource, isInner);

			// -------------------------------------------- Feature map (geo analytics) ------------------------------------------------------------
			QuerySource aggregatedQuerySource = new QuerySourceFromSubQuery(conf, sortBuilder.Build());

			if (conf.PrunedFeatureMapDefinitions.Count > 0)
			{
				aggregatedQuerySource = PlotDataQueryGenerator.AddFeatureColumns(conf, aggregatedQuerySource, false);
			}
			if (conf.HasIndexedProperties)
			{
				aggregatedQuerySource = PlotDataQueryGenerator.AddIndexedProperties(conf, aggregatedQuerySource);
			}

			// Stacking columns need a Y column, so they are added only if the source table has
			// one.
			if (conf.Stacking.GenerateStackingColumns && aggregatedQuerySource.QualifiedTypeCheckContext.ContainsColumn(new QualifiedName("Y", aggregatedQuerySource.TableName)))
			{
				aggregatedQuerySource = PlotDataQueryGenerator.AddStackingColumns(conf, aggregatedQuerySource);
			}

			if (conf.HasForceIncludeAsMeasureColumn(isInner))
			{
				var forceIncludeBuilder = QueryBuilder.CreateNonAggregated("ForceIncludeAsMeasure", aggregatedQuerySource);
				forceIncludeBuilder.PropagateAllSourceColumns();

				foreach (var axisConfig in conf.CategoricalNonEmptyAxisConfigurations)
				{
					// The forced measure copies the first level (index 0) of each matching
					// categorical axis under its ForcedMeasureName.
					if (axisConfig.IsInner == isInner && axisConfig.AxisMode == InternalAxisMode.Categorical && axisConfig.ForceIncludeAsMeasure)
					{
						var forcedMeasureName = axisConfig.ForcedMeasureName;
						var columnName = new QualifiedName(PlotDataModelNames.GetAxisLevelColumnName(axisConfig.Name, 0), aggregatedQuerySource.TableName);
						forceIncludeBuilder.AddExpression(ExpressionUtilities.EscapeQualifiedName(columnName), forcedMeasureName, out _);
					}
				}

				aggregatedQuerySource = new QuerySourceFromSubQuery(conf, forceIncludeBuilder.Build());
			}

			// Conversion to non-aggregated query
			var nonAggregatedBuilder = QueryBuilder.CreateNonAggregated(viewNamePrefix + conf.ViewName, aggregatedQuerySource);
			nonAggregatedBuilder.PropagateAllSourceColumns();

			foreach (var conf2 in conf.ValidExpressionColumns)
			{
				// Inner expression columns are skipped in the outer query; outer columns are
				// included in both.
				if (conf2.IsInner && !isInner)
				{
					continue;
				}
				if (conf2.GenerateNumericColumn)
				{
					// Example: for a column named Price this adds Price_Numeric =
					// NumericValue(Price).
					nonAggregatedBuilder.AddExpression("NumericValue(" + ExpressionUtilities.EscapeQualifiedName(new QualifiedName(conf2.ColumnName.Name, nonAggregatedBuilder.SourceTable.TableName)) + ")", conf2.ColumnName.Name + "_Numeric", out _);
				}
			}

			if (conf.AddRuleColumns(isInner))
			{
				// Rule columns are built from the query before the numeric helper columns are
				// added, together with the non-aggregated builder; otherwise that builder is
				// returned as the final query.
				return AddRuleColumns(conf, aggregatedQuerySource, viewNamePrefix + conf.ViewName, nonAggregatedBuilder, isInner, false, out _);
			}
			else
			{
				return nonAggregatedBuilder.Build();
			}
		}
	}
}
