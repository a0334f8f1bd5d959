/*
 * Builds the data views for one plot configuration and stores them in the shared views dictionary
 * under keys made from a view name prefix. BuildView first builds per-axis hierarchy views for
 * OVER expressions, then the main query through BuildViewQuery, and optionally joins feature index
 * columns from the current main View. For an inner view it also adds the outer view's index
 * column. It then stores the main view under prefix + "ViewImpl", and everything later reads it
 * back from there: rule statistic views, totals views, feature map tables and the hierarchy-aware
 * wrapper stored under prefix + ViewKey. BuildTotalsViews aggregates that stored main view once
 * per grand-total configuration, and AddFeatureIndexColumnFromMainView left-joins a query against
 * View to copy feature map columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.Persistence;
using SF = Elteno.Dxp.Framework.DocumentModel;
using SV = Elteno.Dxp.Application.Visuals;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Represents the data model for a plot data.
	/// </summary>
	internal sealed partial class PlotDataModel : SF.DocumentNode
	{
		/// <summary>
		/// A non-null outerView makes this the inner view. All axis lookups, selections and view
		/// types then use the inner side. Returns a query source over the view stored under prefix
		/// + "ViewImpl", paired with the main query from before any inner wrapping. A null
		/// featureIndexMapFromMainViewDefinitions skips the feature index join.
		/// </summary>
		private Elteno.Dxp.Data.Visuals.QuerySource BuildView(string viewNamePrefix, PlotDataConfiguration conf, Elteno.Dxp.Data.Visuals.QuerySource outerView, IList<FeatureMapDefinition> featureIndexMapFromMainViewDefinitions)
		{
			var inputTable = new QuerySourceFromTable(conf);
			var isInner = outerView != null;
			// Chooses inner or outer aggregation, and is only used for the base map configuration
			// near the end.
			var aggregated = isInner ? conf.AggregateInner : conf.AggregateOuter;

			// Per-axis hierarchy tables for OVER expressions are only built when some axis
			// expression or an original where query uses an OVER method. Otherwise the lookup
			// dictionary passed on stays empty.
			var hasOverMethod = conf.GetAllExpressions(isInner).Any(expr => expr.HasOverMethod) || conf.GetAllOriginalWhereQueriesParsed().Any(expr => expr.HasOverMethod);

			// Collects the selections passed to every CreateView call in this method. It takes the
			// filterings and detail markings of default selection configurations that do not show
			// their complement, plus the marking. Each one is kept only when non-null and when its
			// context has no DataManager ancestor.
			var additionalSelections = new List<DataSelection>();

			foreach (var filteringSelection in conf.SelectionConfigurations)
			{
				// Non-default configurations, and configurations showing the complement, add
				// nothing.
				if (filteringSelection.IsDefault && !filteringSelection.ShowComplement)
				{
					foreach (var pred in filteringSelection.Filterings)
					{
						if (pred != null && pred.Context.GetAncestor<DataManager>() == null)
						{
							additionalSelections.Add(pred);
						}
					}

					foreach (var detailMarking in filteringSelection.DetailMarkings)
					{
						if (detailMarking != null && detailMarking.Context.GetAncestor<DataManager>() == null)
						{
							additionalSelections.Add(detailMarking);
						}
					}
				}
			}

			if (conf.Marking != null && conf.Marking.Context.GetAncestor<DataManager>() == null)
			{
				additionalSelections.Add(conf.Marking);
			}

			// A fresh GUID string serves as the free column marker for the filtered table and maps
			// to the input data table. The after-filtering hierarchy tables, the gap-filled table,
			// BuildViewQuery and the totals views all share this marker and dictionary.
			var freeColumnMarkerFiltered = Guid.NewGuid().ToString();
			var freeColumnMarkerToTableFiltered = new Dictionary<string, DataTable>();
			freeColumnMarkerToTableFiltered.Add(freeColumnMarkerFiltered, inputTable.DataTable);
            // Lazy, so the filtered subquery is only generated on the first read of Value and is
            // never built when nothing reads it.
            var filteredTable = new Lazy<Elteno.Dxp.Data.Visuals.QuerySource>(() => new QuerySourceFromSubQuery(conf, PlotDataQueryGenerator.CreateFilteredTable(conf, inputTable, freeColumnMarkerFiltered, inputTable.DataTable, 0, false).Build()));
            // Maps each categorical axis to its hierarchy view for OVER expressions. It stays
            // empty when no expression uses an OVER method.
            var aggregatedViewsAccordingToInnerAxisHierarchy = new Dictionary<AxisInformation, DataView2>();
            //Only add new aggregated tables on categorical and continuous categorical axes
            if (hasOverMethod)
            {
                foreach (var axisConf in conf.GetCategoricalNonEmptyAxisConfigurationsIncludingContinuousBinning(isInner))
                {
                    // By default the hierarchy is computed on the unfiltered input table, with an
                    // empty marker map and a null marker.
                    Elteno.Dxp.Data.Visuals.QuerySource source = inputTable;
                    var freeColumnMarkerToTable = new Dictionary<string, DataTable>();
                    string freeColumnMarker = null;

                    if (axisConf.EvaluationMode == PlotDataAxisEvaluationMode.AfterFiltering)
                    {
                        source = filteredTable.Value;
                        freeColumnMarkerToTable = freeColumnMarkerToTableFiltered;
                        freeColumnMarker = freeColumnMarkerFiltered;
                    }

                    // Gap filling overrides the evaluation mode. When the hierarchy expression
                    // references the gap filler's time column, the source is a gap-filled table
                    // built on the filtered table, even for axes that are not evaluated after
                    // filtering.
                    if (conf.GapFillerDefinition != null && axisConf.HierarchyExpression.ColumnNamesQualified.Contains(conf.GapFillerDefinition.TimeColumnName))
                    {
                        source = PlotDataQueryGenerator.CreateGapFilledTable(conf, filteredTable.Value, freeColumnMarkerFiltered);
                        freeColumnMarkerToTable = freeColumnMarkerToTableFiltered;
                        freeColumnMarker = freeColumnMarkerFiltered;
                    }

                    // Named with the view prefix for storage. The AxisInformation key below uses
                    // the same name built with an empty prefix.
                    var viewName = PlotDataModelNames.GetUnfilteredHierarchyTableUsedInOverExpressionsName(viewNamePrefix, axisConf.Name);
                    // The table is built as used in OVER expressions. Intermediate queries of
                    // external sources get their own view under a fresh GUID name; other sources
                    // are inlined as subqueries.
                    var hierarchyTable = HierarchyQueryGenerator.CreateHierarchyTable(conf, axisConf, source, freeColumnMarker, viewName, axisConf.Name,
                        axisConf.HierarchyExpression, axisConf.KeyExpressions, true, null, intermediateQuery =>
                        {
                            if (intermediateQuery.SourceTable.IsExternal)
                            {
                                return CreateViewFromQuery(conf, Guid.NewGuid().ToString(), intermediateQuery, freeColumnMarkerToTable, DataViewType.ExternalHierarchy);
                            }

                            return new QuerySourceFromSubQuery(conf, intermediateQuery);
                        }, null, isInner);
                    // Built with empty axis view dictionaries, so this hierarchy view references
                    // no other hierarchy views.
                    var hierarchyView = hierarchyTable.Query.CreateView(conf.DataTable, new Dictionary<Elteno.Dxp.Data.Visuals.AxisInformation, DataView2>(), new Dictionary<Elteno.Dxp.Data.Visuals.AxisInformation, DataView2>(), freeColumnMarkerToTable, additionalSelections, DataViewType.HierarchyTable, false);

                    views.Add(viewName, hierarchyView);

                    var hierarchyQuerySource = new QuerySourceFromView(conf, hierarchyView, hierarchyTable.Query);
                    // This key carries the axis hierarchy, key expressions, side, category mode
                    // and level count, so lookups by axis match on these values.
                    var axisInfo =
                        new Elteno.Dxp.Data.Visuals.AxisInformation(
                            new QualifiedName(PlotDataModelNames.GetUnfilteredHierarchyTableUsedInOverExpressionsName(string.Empty, axisConf.Name), null),
                            axisConf.HierarchyExpression, axisConf.KeyExpressions, axisConf.IsInner, axisConf.CategoryMode, axisConf.LevelCount);
                    aggregatedViewsAccordingToInnerAxisHierarchy.Add(axisInfo, hierarchyQuerySource.ParentTable);
                }
            }
            // BuildViewQuery fills this with the main query's aggregated hierarchy sources.
            // Through its out parameters it also returns the free-marker map later passed to
            // CreateView, plus data that is only forwarded to the totals views.
            var aggregatedQuerySources = new Dictionary<AxisInformation, QuerySourceFromView>();
            var view = BuildViewQuery(viewNamePrefix, conf, aggregatedQuerySources, isInner, hasOverMethod, aggregatedViewsAccordingToInnerAxisHierarchy, inputTable, filteredTable, freeColumnMarkerToTableFiltered,
                freeColumnMarkerFiltered, additionalSelections, out var builderToOverFreeVar, out var tableNameToExpressionsToAdd, out var aggregatedView);

            // CreateView and the wrapper need views rather than query sources, so each source is
            // replaced by its ParentTable.
            var aggregatedViewsAccordingToInnerAxisHierarchy2 = new Dictionary<AxisInformation, DataView2>();

            foreach (var pair in aggregatedQuerySources)
            {
                aggregatedViewsAccordingToInnerAxisHierarchy2[pair.Key] = pair.Value.ParentTable;
            }

			// The feature index join runs before the inner wrapping, so in the inner case the
			// joined columns are carried over by PropagateAllSourceColumns.
			if(featureIndexMapFromMainViewDefinitions != null)
			{
				view = AddFeatureIndexColumnFromMainView(conf, featureIndexMapFromMainViewDefinitions, view);
			}

			if (isInner)
            {
                // The inner query is wrapped as a subquery and gets an index column from
                // outerView. A non-aggregated pass named prefix + ViewName then re-exposes every
                // column.
                var viewSource = new QuerySourceFromSubQuery(conf, view);
                var outerWithIndexColumn = PlotDataQueryGenerator.BuildInnerWithOuterIndexColumn(conf, viewSource, outerView);
                var builder = QueryBuilder.CreateNonAggregated(viewNamePrefix + conf.ViewName, outerWithIndexColumn);
                builder.PropagateAllSourceColumns();

				// Gap-filled plots ask CreateView to warn about high cardinality.
				var warnForHighCardinality = (conf.GapFillerDefinition != null);
                // isInner is true in this branch, so the view type is always Inner here, and
                // always Outer in the else branch.
                var realView = builder.Build().CreateView(conf.DataTable, aggregatedViewsAccordingToInnerAxisHierarchy2, aggregatedViewsAccordingToInnerAxisHierarchy, builderToOverFreeVar, additionalSelections, (isInner ? DataViewType.Inner : DataViewType.Outer), warnForHighCardinality);

                // Indexer assignment, so a view already stored under this key is replaced rather
                // than rejected.
                this.views[viewNamePrefix + "ViewImpl"] = realView;
            }
            else
            {
                var warnForHighCardinality = (conf.GapFillerDefinition != null);
                var realView = view.CreateView(conf.DataTable, aggregatedViewsAccordingToInnerAxisHierarchy2, aggregatedViewsAccordingToInnerAxisHierarchy, builderToOverFreeVar, additionalSelections, (isInner ? DataViewType.Inner : DataViewType.Outer), warnForHighCardinality);

                this.views[viewNamePrefix + "ViewImpl"] = realView;
            }

            // Reads the stored view back. In the inner case it is paired with the pre-wrapper
            // query `view`, not with the query built from outerWithIndexColumn.
            var aggregatedQuerySource = new QuerySourceFromView(conf, this.views[viewNamePrefix + "ViewImpl"], view);

            // Rule statistic views are built on the stored main view, and only when the
            // configuration adds rule columns for this side.
            if (conf.AddRuleColumns(isInner))
            {
                this.BuildRuleStatisticViews(viewNamePrefix, conf, aggregatedQuerySource);
            }

            // Totals are only built when at least one expression column has a plot-values formula.
            // Their view names start with "SumOfCellValues".
            if(conf.TotalsDefinition.CalculateUsingPlotValues.Count > 0)
            {
                this.BuildTotalsViews("SumOfCellValues", conf, aggregatedQuerySource, inputTable, filteredTable, freeColumnMarkerToTableFiltered, freeColumnMarkerFiltered, additionalSelections, tableNameToExpressionsToAdd, aggregatedView);
            }

            var featureMapTables = new Dictionary<string, DataView2>();

            // A null feature map query adds nothing. Created tables are keyed by their view Name,
            // so two features resolving to the same name collide in Add.
            foreach (var feature in conf.PrunedFeatureMapDefinitions)
            {
                var featureQuery = PlotDataQueryGenerator.CreateFeatureMapTable(viewNamePrefix, feature, aggregatedQuerySource, conf, isInner);
                if(featureQuery != null)
                {
                    var featureView = CreateViewFromQuery(conf.DataTable, viewNamePrefix + feature.Name, featureQuery, DataViewType.FeatureMap);
					featureMapTables.Add(featureView.Name, featureView);
                }                
            }
            var baseMapConf = GenerateBaseMapConfiguration(conf, isInner, aggregated);
            var axisToLevelNames = GetAxisToLevelNames(conf, isInner);
            var categoricalAxisNameToHierarchyDictionary = new Dictionary<string, HierarchyExpressionParsed>();
            foreach(var axisConf in conf.GetCategoricalNonEmptyAxisConfigurationsIncludingContinuousBinning(isInner))
            {
                categoricalAxisNameToHierarchyDictionary.Add(axisConf.Name, axisConf.HierarchyExpression);
            }
			// Wraps the stored ViewImpl view with the aggregated hierarchy views, level names,
			// feature map tables, base map settings and the axis-to-hierarchy map built above.
			var viewWithHierarchies = new DataView2WithHierarchies(viewNamePrefix + conf.ViewName, this.views[viewNamePrefix + "ViewImpl"], aggregatedViewsAccordingToInnerAxisHierarchy2, axisToLevelNames, featureMapTables, conf.PrunedFeatureMapDefinitions, baseMapConf, isInner ? DataViewType.Inner : DataViewType.Outer, categoricalAxisNameToHierarchyDictionary);

            this.views[viewNamePrefix + ViewKey] = viewWithHierarchies;

            return aggregatedQuerySource;
        }

        /// <summary>
        /// For each grand-total configuration, aggregates the main view's cells (querySource) into
        /// a view named prefix + totalConf.ViewName + "Total". It stores that view under
        /// query.ViewName + "Impl" and a hierarchy wrapper under query.ViewName + ViewKey. Uses
        /// Add, so repeated names throw.
        /// </summary>
        private void BuildTotalsViews(string prefix, PlotDataConfiguration conf, QuerySourceFromView querySource, QuerySourceFromTable inputTable, Lazy<Elteno.Dxp.Data.Visuals.QuerySource> filteredTable, Dictionary<string, DataTable> freeColumnMarkerToTableFiltered, string freeColumnMarkerFiltered,
            List<DataSelection> additionalSelections, Dictionary<string, List<ColumnExpressionParsed>> tableNameToExpressionsToAdd, QuerySourceFromView aggregatedView)
        {
            foreach (var totalConf in conf.GetGrandTotalConfigurations())
            {
                Query query;
                var viewName = prefix + totalConf.ViewName;
                var builder = QueryBuilder.CreateAggregated(viewName + "Total", querySource);

                foreach (var expressionColumn in conf.ValidExpressionColumns)
                {
                    // Expression columns without a plot-values formula are not part of the totals
                    // view.
                    if (conf.TotalsDefinition.CalculateUsingPlotValues.ContainsKey(expressionColumn.Id))
                    {
                        // The formula is parsed against the input table. Its "Value" column is
                        // then renamed to the expression column's id and qualified with the main
                        // view's table name. For a column with id Y, the formula therefore reads
                        // the main view's Y cells.
                        var expr = ColumnExpressionParsed.Create(conf.TotalsDefinition.CalculateUsingPlotValues[expressionColumn.Id], inputTable.DataTable);
                        var alias = expressionColumn.Id;
                        var sumPerCellExpression = expr.RenameColumn("Value", alias).QualifyNames(querySource.TableName);
                        var dataType = expressionColumn.DataType;
                        // The result is cast to the expression column's data type so totals keep
                        // that column's type.
                        var columnName = new ColumnExpressionParsed(
                            ParsedSelectItem.Cast(sumPerCellExpression.SyntaxTree, dataType));

                        builder.AddExpression(columnName.ToString(), alias, out _);
                    }
                }

                foreach (var axisConf in totalConf.GetCategoricalNonEmptyAxisConfigurationsIncludingContinuousBinning(false))
                {
                    // levelIndex counts only levels that are not column-names levels, while key
                    // expressions are looked up by overExprIndex. For levels [column names, A, B],
                    // A uses overExprIndex 1 with level column 0, and B uses overExprIndex 2 with
                    // level column 1.
                    var levelIndex = 0;
                    for (var overExprIndex = 0; overExprIndex < axisConf.HierarchyExpression.LevelExpressions.Count; overExprIndex++)
                    {
                        var expr = axisConf.HierarchyExpression.LevelExpressions[overExprIndex];

                        if (!expr.IsColumnNamesLevel)
                        {
                            var columnName = new QualifiedName(PlotDataModelNames.GetAxisLevelColumnName(axisConf.Name, levelIndex), querySource.TableName);

                            // With a key expression, the level column is selected and the group-by
                            // uses the key column. A null KeyExpressions list counts as no keys.
                            if (axisConf.KeyExpressions?[overExprIndex] != null)
                            {
                                builder.AddColumn(columnName);
                                columnName = new QualifiedName(PlotDataModelNames.GetAxisKeyColumnName(axisConf.Name, levelIndex), querySource.TableName);
                            }

                            builder.AddColumn(columnName);
                            builder.AddGroupByColumn(columnName);

                            levelIndex++;
                        }
                    }
                }

                query = builder.Build();
                var querySource2 = new QuerySourceFromSubQuery(totalConf, query);
                var axisToHierarchyQuerySource = new Dictionary<AxisInformation, QuerySourceFromView>();

                // Fills axisToHierarchyQuerySource with this total configuration's hierarchy
                // tables (outer side). The next step indexes against them, so it must run first.
                GenerateHierarchyTables(viewName, totalConf, false, inputTable, filteredTable, freeColumnMarkerToTableFiltered, freeColumnMarkerFiltered, additionalSelections, axisToHierarchyQuerySource, aggregatedView, tableNameToExpressionsToAdd);

                // Hierarchy indexes, then category columns, then sorting. Each step wraps the
                // previous source.
                var totalsQuerySourceFromAxes = PlotDataQueryGenerator.AddHierarchyIndexes(querySource2, axisToHierarchyQuerySource, totalConf);

                var totalsQuerySource = PlotDataQueryGenerator.AddCategoryColumns(totalConf, totalsQuerySourceFromAxes, false);
				var totalsQuerySource2 = PlotDataQueryGenerator.AddSorting(totalConf, totalsQuerySource, false);
				query = totalsQuerySource2.Build();
                var totalsQuerySource3 = new QuerySourceFromSubQuery(totalConf, query);

                // A final non-aggregated pass reuses the name viewName + "Total" and passes every
                // column through.
                var totalsBuilder = QueryBuilder.CreateNonAggregated(viewName + "Total", totalsQuerySource3);
                totalsBuilder.PropagateAllSourceColumns();
                query = totalsBuilder.Build();

                var axisToHierarchyView = new Dictionary<AxisInformation, DataView2>();
                foreach (var pair in axisToHierarchyQuerySource)
                {
                    axisToHierarchyView[pair.Key] = pair.Value.ParentTable;
                }

                // Built with no OVER hierarchy views and an empty free-marker map, as an Outer
                // view.
                var view = query.CreateView(conf.DataTable, axisToHierarchyView, new Dictionary<AxisInformation, DataView2>(), new Dictionary<string, DataTable>(), additionalSelections, DataViewType.Outer, false);

                views.Add(query.ViewName + "Impl", view);

                // Totals views never get feature map tables.
                var featureMapTables = new Dictionary<string, DataView2>();
                
                var baseMapConf = GenerateBaseMapConfiguration(totalConf, false, totalConf.AggregateOuter);
                var axisToLevelNames = GetAxisToLevelNames(totalConf, false);
                var categoricalAxisNameToHierarchyDictionary = new Dictionary<string, HierarchyExpressionParsed>();
                foreach (var axisConf in totalConf.GetCategoricalNonEmptyAxisConfigurationsIncludingContinuousBinning(false))
                {
                    categoricalAxisNameToHierarchyDictionary.Add(axisConf.Name, axisConf.HierarchyExpression);
                }
				var hierarchyView = new DataView2WithHierarchies(query.ViewName, view, axisToHierarchyView, axisToLevelNames, featureMapTables, totalConf.PrunedFeatureMapDefinitions, baseMapConf, view.ViewType, categoricalAxisNameToHierarchyDictionary);

                this.views.Add(query.ViewName + ViewKey, hierarchyView);
            }
        }

        /// <summary>
        /// Returns query unchanged when View is null, or when no definition finds matching axis
        /// columns. Otherwise each feature map definition with matching columns rebuilds query.
        /// Later definitions therefore join onto the result of earlier ones, and each adds one
        /// feature map column taken from View.
        /// </summary>
        private Query AddFeatureIndexColumnFromMainView(PlotDataConfiguration conf, IList<FeatureMapDefinition> featureIndexMapFromMainViewDefinitions, Query query)
        {
			var view = this.View;
			if (view != null)
			{
				foreach (var featureMapDefinition in featureIndexMapFromMainViewDefinitions)
				{
					var sb = new StringBuilder();
					var separator = string.Empty;
					foreach (var axisName in featureMapDefinition.AxisNames)
					{
						// For each level of the axis, the key column is preferred and the level
						// column is the fallback. For a level whose key column exists, the
						// condition compares that key column in the query and in View.
						int levelIndex = 0;
						// Scanning stops at the first level index where neither column is in the
						// query, so levels after a gap are never compared.
						while (true)
						{
							var columnName = PlotDataModelNames.GetAxisKeyColumnName(axisName, levelIndex);
							if (query.ColumnNames.All(qualifiedName => qualifiedName.Name != columnName))
							{
								columnName = PlotDataModelNames.GetAxisLevelColumnName(axisName, levelIndex);
								if (query.ColumnNames.All(qualifiedName => qualifiedName.Name != columnName))
								{
									break;
								}
							}
							sb.Append(separator);
							// The separator becomes " AND " after the first term, so terms across
							// levels and axes are chained without a leading AND.
							separator = " AND ";
							sb.Append(ExpressionUtilities.EscapeQualifiedName(columnName, query.ViewName));
							sb.Append(" <=> ");
							sb.Append(ExpressionUtilities.EscapeQualifiedName(columnName, view.Name));
							levelIndex++;
						}
					}
					var join = sb.ToString();
					// An empty condition means no axis columns matched, and the definition is
					// skipped.
					if (!string.IsNullOrEmpty(join))
					{
					    // A new type-check context reuses the query's method registry, property
					    // registry and session, and registers View so that names qualified with
					    // view.Name resolve.
					    var querySourceRegistry = query.NewQualifiedTypecheckContext;
					    var viewTypeCheckRegistry =
					        new QualifiedTypeCheckContext(querySourceRegistry.GlobalMethodRegistry, querySourceRegistry.PropertyRegistry, querySourceRegistry.Session);
                        viewTypeCheckRegistry.Add(view);

                        var querySource = new QuerySourceFromSubQuery(conf, query);
						var viewQuerySource = new QuerySourceFromView(conf, view, viewTypeCheckRegistry);
						// A left single-match join keeps every query row and takes at most one
						// matching row from View.
						var joinQuerySource = new QuerySourceFromJoin(conf, (Elteno.Dxp.Data.Visuals.QuerySource)querySource, viewQuerySource, Elteno.Dxp.Data.InternalJoinType.LeftSingleMatchJoin, join);

						// Named after the subquery source's table name. The query's columns are
						// re-exposed under their unqualified names, followed by the feature map
						// column read from View.
						var builder = QueryBuilder.CreateNonAggregated(querySource.TableName, joinQuerySource);
						foreach (var qualifiedName in querySource.ColumnNames)
						{
							builder.AddExpression(ExpressionUtilities.EscapeQualifiedName(qualifiedName), qualifiedName.Name, out _);
						}
						var featureIndexColumnName = PlotDataModelNames.GetFeatureMapColumnName(featureMapDefinition.Name);
						builder.AddExpression(ExpressionUtilities.EscapeQualifiedName(featureIndexColumnName, view.Name), featureIndexColumnName, out _);
						query = builder.Build();
					}
					
				}
			}
			return query;
        }

	}
}
