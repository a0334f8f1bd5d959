/*
 * Builds the query chain and data views behind a plot's data model, and answers rule queries
 * against the views it produced. For one master or referenced table, the subquery builder stacks
 * these layers in order: a non-aggregated base with a free column marker and an optional row id,
 * categorical levels that need unfiltered rows, filtering, optional distinct collapsing, optional
 * gap filling, the remaining categorical levels, optional left joins to hierarchy tables for over
 * expressions, and finally the computed plot expressions. The rule statistics builder groups rule
 * definitions by context and emits one aggregated view per context. Both builders, and the two
 * CreateViewFromQuery overloads, write into the shared views dictionary, which the rule lookup
 * methods and triggers then depend on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Rules;
using Elteno.Dxp.Data.Threading;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Visuals
{
	internal sealed partial class PlotDataModel : DocumentNode
	{
		/// <summary>
		/// Side effects matter to callers: it registers a new marker in freeColumnMarkerToTable,
		/// appends one dictionary to joinColumns, replaces sortingExpressionNames only when
		/// selectionIndex is 0, and stores an extra view when the table is external. Each
		/// intermediate builder is wrapped as a QuerySourceFromSubQuery, and the next layer reads
		/// from it, so the order of the blocks below fixes which columns each later step can see.
		/// </summary>
		private QuerySource GenerateFilteredAggregatedSubQuery(
			bool isMasterTable,
			bool hasMultipleTables,
			string aggregatedViewName,
			PlotDataConfiguration conf,
			bool isInner,
			bool hasOverMethod,
			Dictionary<AxisInformation, DataView2> axisNameToUnfilteredHierarchyTableUsedInOverExpressions,
			Dictionary<string, DataTable> freeColumnMarkerToTable,
			DataTable referencedDataTable,
			QuerySourceFromTable masterSourceTable,
			List<Dictionary<string, MatchedColumnRelation>> joinColumns,
			ref List<string> sortingExpressionNames,
			Dictionary<string, SortedSet<UnpivotColumnInformation>> axisToColumns,
			int selectionIndex,
			Dictionary<string, List<ColumnExpressionParsed>> tableNameToExpressionsToAdd)
		{
			// This table may be a referenced table that doesn't have a relation to the master
			// table. However, referenced tables have a different QualifiedCheckContext because
			// they might contain dependencies towards referenced values that cannot be evaluated
			// per row, so use a custom QualifiedTypeCheckContext for this particular referenced
			// table.
			GlobalMethodRegistry methodRegistry = masterSourceTable.QualifiedTypeCheckContext.GlobalMethodRegistry;
			IDataPropertyRegistry propertyRegistry = masterSourceTable.QualifiedTypeCheckContext.PropertyRegistry;
			CxxSession session = masterSourceTable.QualifiedTypeCheckContext.Session;

			// The new context shares only the registries and session with the master context; the
			// referenced table is then its only added table.
			QualifiedTypeCheckContext qualifiedTypeCheckContext = new QualifiedTypeCheckContext(methodRegistry, propertyRegistry, session);

			qualifiedTypeCheckContext.Add(referencedDataTable);

			// The QuerySourceFromTable is used for referenced tables because a referenced table might
			// be another PDX (that is an expression that matches a data view). Matching something other
			// than a data table is at the moment only possible by using expressions referring to
			// referenced values.

			QuerySourceFromTable currentTable = (isMasterTable) ? masterSourceTable : new QuerySourceFromTable(referencedDataTable, qualifiedTypeCheckContext);

			// A fresh GUID per call keeps the marker unique, so the Add into
			// freeColumnMarkerToTable does not collide when the method runs for several tables or
			// selections.
			Guid guid = Guid.NewGuid();
			string freeColumnMarker = guid.ToString();

			freeColumnMarkerToTable.Add(freeColumnMarker, currentTable.DataTable);

			QueryBuilder builder = QueryBuilder.CreateNonAggregated(currentTable.DataTable.Name, currentTable);

			builder.AddFreeColumnMarker(freeColumnMarker, currentTable.DataTable);

			// With gap filling enabled this dummy column is skipped; in that case over expressions
			// are handled by the hierarchy joins further down, which run only when gap filling is
			// on.
			if (hasOverMethod && isMasterTable && conf.GapFillerDefinition == null)
			{
				builder.AddDummyColumn("_OVER_78ee8baa-57d8-41da-b996-485f02c1bc74");
			}

			// Records whether any row id column was added, because ComputeExpressions receives
			// this flag later.
			bool generateRowIdColumn = false;
			if (isMasterTable)
			{
				// The master row id is always named "__RowId__" and only exists when the base
				// table is not external; the order-by after the hierarchy joins refers to this
				// exact name.
				if (this.BaseTable != null && !this.BaseTable.IsExternal)
				{
					builder.AddRowIdColumn("__RowId__");
					generateRowIdColumn = true;
				}
			}
			else
			{
				// Non-master tables get a table-specific row id name, and only when the
				// configuration asks for it and the table is not external.
				if (conf.GenerateRowIdColumnForNonMasterTables && currentTable.DataTable != null && !currentTable.DataTable.IsExternal)
				{
					builder.AddRowIdColumn(PlotDataModelNames.GetRowIdColumnName(currentTable.TableName));
					generateRowIdColumn = true;
				}
			}

			List<PlotDataAxisConfiguration> cachedAxesToEvaluateBeforeFiltering = new List<PlotDataAxisConfiguration>();
			List<PlotDataAxisConfiguration> cachedAxesToEvaluateAfterFiltering = new List<PlotDataAxisConfiguration>();

			// Non-master tables always evaluate every axis after filtering; for the master table,
			// only axes that pass CanEvaluateAfterFiltering do, and the rest must be computed on
			// unfiltered rows.
			foreach (PlotDataAxisConfiguration conf_ in conf.GetCategoricalNonEmptyAxisConfigurationsIncludingContinuousBinning(isInner))
			{
				if (!isMasterTable || conf_.CanEvaluateAfterFiltering(currentTable.QualifiedTypeCheckContext, referencedDataTable.Name))
				{
					cachedAxesToEvaluateAfterFiltering.Add(conf_);
				}
				else
				{
					cachedAxesToEvaluateBeforeFiltering.Add(conf_);
				}
			}

			// These levels go into the base builder, before CreateFilteredTable wraps it, so they
			// see every row of the table.
			PlotDataQueryGenerator.AddCategoricalLevels(
				conf,
				isMasterTable,
				cachedAxesToEvaluateBeforeFiltering,
				builder,
				hasMultipleTables,
				hasOverMethod,
				true,
				currentTable);

			// The marking column must be part of the filtered table even if the marking is not part
			// of any of the inner query sources. The marking must be orderable based on its values
			// in the filtered query source to not mix up which rows have been marked and this must
			// therefore always be part of the subquery.
			if (conf.IncludeMarkingColumn && isMasterTable)
			{
				// For a non-interactive selection, null is passed instead of the configured
				// marking.
				builder.AddMarkingColumn(conf.SelectionConfigurations[selectionIndex].Interactive ? conf.Marking : null, conf.DataTable.Name);
			}

			QuerySource unfilteredNewQuerySource = new QuerySourceFromSubQuery(conf, builder.Build());
			// Filtering for the given selection is applied on top of the unfiltered subquery, and
			// builder2 becomes the current layer from here on.
			QueryBuilder builder2 = PlotDataQueryGenerator.CreateFilteredTable(conf, unfilteredNewQuerySource, freeColumnMarker, currentTable.DataTable, selectionIndex, true);

			// Collapses rows to one per combination of distinct columns. Example: distinct column
			// A with source columns A, B and the marker gives group by A with Max(B) as B. The
			// marker is left out of the aggregate, and the rewrap below propagates everything
			// except it.
			if (conf.DistinctColumns.Count > 0)
			{
				QuerySource unfilteredQuerySourceForDistinct = new QuerySourceFromSubQuery(conf, builder2.Build());
				QueryBuilder builderForDistinct = QueryBuilder.CreateAggregated(unfilteredQuerySourceForDistinct.TableName, unfilteredQuerySourceForDistinct);

				HashSet<QualifiedName> distinctColumnsSet = new HashSet<QualifiedName>(conf.DistinctColumns);

				foreach (QualifiedName columnName in builderForDistinct.SourceTable.ColumnNames)
				{
					if (columnName.Name != freeColumnMarker && !distinctColumnsSet.Contains(columnName))
					{
						builderForDistinct.AddExpression("Max(" + ExpressionUtilities.EscapeQualifiedName(columnName) + ")", columnName.Name, out ColumnOrigin columnOrigin);
					}
				}

				// Each distinct column is both grouped on and output under its own name, so later
				// layers still find it.
				foreach (QualifiedName distinctColumnName in distinctColumnsSet)
				{
					builderForDistinct.AddGroupByColumn(distinctColumnName);
					builderForDistinct.AddColumn(distinctColumnName);
				}

				unfilteredQuerySourceForDistinct = new QuerySourceFromSubQuery(conf, builderForDistinct.Build());
				builder2 = QueryBuilder.CreateNonAggregated(unfilteredQuerySourceForDistinct.TableName, unfilteredQuerySourceForDistinct);
				builder2.PropagateAllSourceColumnsExcept(freeColumnMarker);
			}

			// Gap filling applies only to the master table, on the already filtered (and possibly
			// distinct) rows.
			bool hasGapFilling = isMasterTable && conf.GapFillerDefinition != null;
			if (hasGapFilling)
			{
				QuerySource querySource = new QuerySourceFromSubQuery(conf, builder2.Build());
				querySource = PlotDataQueryGenerator.CreateGapFilledTable(conf, querySource, freeColumnMarker);

				builder2 = QueryBuilder.CreateNonAggregated(querySource.TableName, querySource);
				builder2.PropagateAllSourceColumns();
			}

			// The second batch of levels is added after filtering, distinct and gap filling, so it
			// is computed only on the remaining rows; here true is passed where the first call
			// passed hasMultipleTables.
			PlotDataQueryGenerator.AddCategoricalLevels(
					conf,
					isMasterTable,
					cachedAxesToEvaluateAfterFiltering,
					builder2,
					true,
					hasOverMethod,
					false,
					currentTable);

			// Each loop pass wraps the previous builder as a subquery and left-joins one hierarchy
			// view, so joins chain. With two axes the result has two nested joins and two
			// __OVER_AXIS_ index columns. All joined layers keep derivedTableName as their table
			// name.
			if (hasGapFilling && hasOverMethod && axisNameToUnfilteredHierarchyTableUsedInOverExpressions.Count > 0)
			{
				QueryBuilder builderToCreateOverMethodViews = builder2;
				string derivedTableName = builderToCreateOverMethodViews.SourceTable.TableName;

				foreach (KeyValuePair<AxisInformation, DataView2> axisNameToUnfilteredHierarchyTablePair in axisNameToUnfilteredHierarchyTableUsedInOverExpressions)
				{
					AxisInformation axisInformation = axisNameToUnfilteredHierarchyTablePair.Key;

					// data view of unfiltered data that has been aggregated if needed for the hierarchy of the frequency axis
					DataView2 unfiltedHierarchyTable = axisNameToUnfilteredHierarchyTablePair.Value;
					QuerySource derivedQuerySource = new QuerySourceFromSubQuery(conf, builderToCreateOverMethodViews.Build());

					StringBuilder joinConditions = new StringBuilder();
					string joinConditionsAppendBefore = string.Empty;

					// Each level adds one comparison, joined by " AND ". Example: LevelCount 2
					// with no key expressions compares the derived level-0 and level-1 columns
					// with the hierarchy's Level0 and Level1 columns using <=>. Levels with a key
					// expression compare the alias key column to KeyN instead.
					for (int level = 0; level < axisInformation.LevelCount; level++)
					{
						joinConditions.Append(joinConditionsAppendBefore);
						joinConditionsAppendBefore = " AND ";

						if (axisInformation.KeyExpressions[level] != null)
						{
							joinConditions.Append(ExpressionUtilities.EscapeQualifiedName(axisInformation.Expression.Alias + "_Key" + level, derivedTableName));
							joinConditions.Append(" <=> ");
							joinConditions.Append(ExpressionUtilities.EscapeQualifiedName("Key" + level, unfiltedHierarchyTable.Name));
						}
						else
						{
							joinConditions.Append(ExpressionUtilities.EscapeQualifiedName(PlotDataModelNames.GetAxisLevelColumnName(axisInformation.Expression.Alias, level), derivedTableName));
							joinConditions.Append(" <=> ");
							joinConditions.Append(ExpressionUtilities.EscapeQualifiedName("Level" + level, unfiltedHierarchyTable.Name));
						}
					}

					// The join context registers the hierarchy view only as a fake table with an
					// integer Index column, which is the one hierarchy column the select list
					// below reads.
					QualifiedTypeCheckContext qualifiedTypeCheckContextForJoin = new QualifiedTypeCheckContext(methodRegistry, propertyRegistry, session);

					QualifiedName indexColumn = new QualifiedName("Index", unfiltedHierarchyTable.Name);
					qualifiedTypeCheckContextForJoin.AddFakeTableWithDefaults(unfiltedHierarchyTable.Name, "Index", DataType.Integer, ColumnOrigin.Temporary, methodRegistry);

					// A hierarchy table does not have the QualifedTypeCheckContext correctly set, so we need to create a new one here.
					QuerySourceFromView querySource2 = new QuerySourceFromView(
						conf,
						unfiltedHierarchyTable,
						qualifiedTypeCheckContextForJoin);

					var jointQuerySource = new QuerySourceFromJoin(
						conf,
						derivedQuerySource,
						querySource2,
						InternalJoinType.LeftOuterJoin,
						joinConditions.ToString());

					// The new builder reselects every column of the previous layer by name and
					// then adds the hierarchy Index under an axis-specific name. The left outer
					// join keeps every row of the derived side.
					builderToCreateOverMethodViews = new QueryBuilder(derivedTableName, jointQuerySource, null, false, false);

					foreach (QualifiedName columnName in derivedQuerySource.ColumnNames)
					{
						builderToCreateOverMethodViews.AddExpression(ExpressionUtilities.EscapeQualifiedName(columnName), columnName.Name, out ColumnOrigin columnOrigin);
					}

					string indexColumnName = "__OVER_AXIS_" + PlotDataModelNames.GetAxisIndexColumnName(axisInformation.Expression.Alias);

					builderToCreateOverMethodViews.AddExpression(ExpressionUtilities.EscapeQualifiedName(indexColumn), indexColumnName, out ColumnOrigin columnOrigin2);
				}
				// Rows are put back in ascending "__RowId__" order once all joins are done.
				builderToCreateOverMethodViews.AddOrderBySpecification("__RowId__", SortOrder.Ascending);
				builder2 = builderToCreateOverMethodViews;
			}

			// AnalysisServices has a bug preventing the filtering from working properly
			// in some cases. E.g. select * from Unique() where Unique.Duplicates = 1
			// To avoid hitting this bug, and since the first columns of the view
			// are free columns it is a good idea to add another column anyway.
			// This bug has been fixed for server version 7.0 but we still need to
			// keep the workaround for a while consider that people will connect to
			// older versions of the server.
			// Always add this dummy expression because the TableDependencies will pick up this dependency
			// (to mimic a dependency on the table that it is dependent upon) it and create a new view.
			builder2.AddExpression("1", "__Dummy_Constant__", out ColumnOrigin columnOrigin3);

			// This subquery is the filtered table that ComputeExpressions rewrites its expressions
			// against.
			QuerySource newQuerySource = new QuerySourceFromSubQuery(conf, builder2.Build());

			// The dictionary is appended before ComputeExpressions fills it, so joinColumns gets
			// one entry per call, in call order.
			Dictionary<string, MatchedColumnRelation> joinColumnNames = new Dictionary<string, MatchedColumnRelation>();
			joinColumns.Add(joinColumnNames);
			List<string> sortingInfo = new List<string>();

			// Modify the expression so that the tables match the ones created above,
			// and add hierarchy columns for the options
			QuerySource jointQuerySource1 = PlotDataQueryGenerator.ComputeExpressions(aggregatedViewName, conf, newQuerySource, referencedDataTable, generateRowIdColumn, hasOverMethod, sortingInfo, isInner, axisToColumns, joinColumnNames, hasMultipleTables, tableNameToExpressionsToAdd);
			// Only the first selection decides the sort expression names; sortingInfo from other
			// selections is discarded.
			if (selectionIndex == 0)
			{
				sortingExpressionNames = sortingInfo;
			}

			// For external tables the computed query is materialized as an inner or outer external
			// view, with empty hierarchy maps and no selections. It is stored under a random key
			// and returned wrapped as a QuerySourceFromView; the cast expects ComputeExpressions
			// to return a QuerySourceFromSubQuery here.
			if (currentTable.DataTable.IsExternal)
			{
				QuerySourceFromSubQuery qs = (QuerySourceFromSubQuery)jointQuerySource1;

				var view = jointQuerySource1.CreateView(
						conf.DataTable,
						qs.Query,
						new Dictionary<AxisInformation, DataView2>(),
						new Dictionary<AxisInformation, DataView2>(),
						freeColumnMarkerToTable,
						new List<DataSelection>(),
						isInner ? DataViewType.ExternalInnerView : DataViewType.ExternalOuterView,
						conf.GapFillerDefinition != null,
						!conf.SelectionConfigurations[selectionIndex].Interactive);

				views.Add(Guid.NewGuid().ToString(), view);
				jointQuerySource1 = new QuerySourceFromView(
					conf,
					view,
					qs.Query
					);
			}

			return jointQuerySource1;
		}

		/// <summary>
		/// Produces one aggregated RuleStatistics view per rule context, named viewNamePrefix plus
		/// the context id. Each view is filtered by the context filter, optionally grouped by
		/// trellis and category, and carries one column per rule parameter expression.
		/// </summary>
		private void BuildRuleStatisticViews(string viewNamePrefix, PlotDataConfiguration conf, QuerySource querySource)
		{
			// Grouping here keys on the RuleDefinitionContext object itself, while
			// GetModelStructureForRules keys on Context.Id.
			Dictionary<RuleDefinitionContext, List<RuleDefinition>> rules = new Dictionary<RuleDefinitionContext, List<RuleDefinition>>();

			foreach (RuleDefinition rule in conf.RuleDefinitionConfiguration.RuleDefinitions)
			{
				List<RuleDefinition> ruleCategory;
				if (!rules.TryGetValue(rule.Context, out ruleCategory))
				{
					ruleCategory = new List<RuleDefinition>();
					rules[rule.Context] = ruleCategory;
				}
				ruleCategory.Add(rule);
			}

			foreach (RuleDefinitionContext ruleContext in rules.Keys)
			{
				string viewName = viewNamePrefix + PlotDataModelNames.GetRuleStatisticsViewName(ruleContext.Id);

				string ruleContextFilter = null;
				// A null or empty filter leaves ruleContextFilter null; otherwise its names are
				// qualified to the query source table.
				if (!string.IsNullOrEmpty(ruleContext.Filter))
				{
					ruleContextFilter = ColumnExpressionParsed.Create(ruleContext.Filter, this).QualifyNames(querySource.TableName).Expression;
				}

				QueryBuilder ruleQueryBuilder = QueryBuilder.CreateAggregatedFiltered(viewName, querySource, ruleContextFilter);

				// Per-trellis grouping only takes effect when the source actually has the trellis
				// feature map column; otherwise the statistics are computed without that grouping.
				if (ruleContext.EvaluatePerTrellis)
				{
					QualifiedName trellisFeatureMapName = new QualifiedName("Feature_TRELLIS_FEATURE_MAP", querySource.TableName);
					if (querySource.QualifiedTypeCheckContext.ContainsColumn(trellisFeatureMapName))
					{
						ColumnExpressionParsed expression =
							new ColumnExpressionParsed(ParsedSelectItem.Column(trellisFeatureMapName));

						expression = expression.QualifyNames(querySource.TableName);
						ruleQueryBuilder.AddExpression(expression.Expression, "Feature_TRELLIS_FEATURE_MAP",
							out ColumnOrigin columnOrigin);
						ruleQueryBuilder.AddGroupByExpression(expression.Expression);
					}
				}

				// The same applies to the category column: if the source lacks it, no per-category
				// grouping is added.
				if (ruleContext.EvaluatePerCategory)
				{
					QualifiedName categoryColumnName = new QualifiedName(ruleContext.CategoryColumn, querySource.TableName);
					if (querySource.QualifiedTypeCheckContext.ContainsColumn(categoryColumnName))
					{
						ColumnExpressionParsed expression =
							new ColumnExpressionParsed(ParsedSelectItem.Column(categoryColumnName));

						expression = expression.QualifyNames(querySource.TableName);
						ruleQueryBuilder.AddExpression(expression.Expression, ruleContext.CategoryColumn,
							out ColumnOrigin columnOrigin);
						ruleQueryBuilder.AddGroupByExpression(expression.Expression);
					}
				}

				// Column names combine the column key, the rule id and the parameter index, so a
				// rule with three parameters for one column yields three columns. A null
				// expression becomes the literal "null".
				foreach (RuleDefinition rule in rules[ruleContext])
				{
					foreach (KeyValuePair<string, IList<ColumnExpressionParsed>> pair in rule.ColumnToAdditionalValueExpressions)
					{
						for (int parameterIndex = 0; parameterIndex < pair.Value.Count; parameterIndex++)
						{
							var expression = pair.Value[parameterIndex];

							string columnName =
								PlotDataModelNames.GetRuleStatisticsColumnName(pair.Key, rule.RuleId, parameterIndex);
							string expressionValue = "null";
							if (expression != null)
							{
								// Every table the expression references is renamed to the query
								// source table, so all references resolve against this single
								// source.
								foreach (var tableName in expression.TableNames)
								{
									expression = expression.RenameTable(tableName, querySource.TableName);
								}

								expressionValue = expression.ToString();
							}

							ruleQueryBuilder.AddExpression(expressionValue, columnName, out ColumnOrigin columnOrigin);
						}
					}
				}

				// Called after all expressions are added, so dummies are only inserted when the
				// built column set needs them.
				ruleQueryBuilder.AddDummyColumnsIfNeeded();

				views.Add(viewName,
					ruleQueryBuilder.Build()
						.CreateView(conf.DataTable, new List<DataSelection>(), DataViewType.RuleStatistics));
			}
		}

		/// <summary>
		/// A null query yields null and stores nothing; otherwise the view replaces any existing
		/// entry with the same name, unlike the Add calls above.
		/// </summary>
		private DataView2 CreateViewFromQuery(DataTable mainTable, string viewName, Query query, DataViewType dataViewType)
		{
			if (query == null)
			{
				return null;
			}
			DataView2 view = query.CreateView(mainTable, Array.Empty<DataSelection>(), dataViewType);
			views[viewName] = view;
			return view;
		}

		/// <summary>
		/// Same as the other overload, but with empty hierarchy maps and the given marker map; the
		/// query is kept alongside the view in the returned source.
		/// </summary>
		private QuerySourceFromView CreateViewFromQuery(PlotDataConfiguration conf, string viewName, Query query, IDictionary<string, DataTable> freeColumnMarkerToTable, DataViewType dataViewType)
		{
			if (query == null)
			{
				return null;
			}
			DataView2 view = query.CreateView(conf.DataTable, new Dictionary<AxisInformation, DataView2>(), new Dictionary<AxisInformation, DataView2>(), freeColumnMarkerToTable, Array.Empty<DataSelection>(), dataViewType, false);
			views[viewName] = view;
			return new QuerySourceFromView(conf, view, query);
		}

		/// <summary>
		/// Yields null when the cached value is not an ImmutableDictionary keyed by rule id, or
		/// when the id is absent.
		/// </summary>
		public RuleResult GetRuleResult(Guid ruleIdentifier)
		{
			if (ruleResult.Value is ImmutableDictionary<Guid, RuleResult> resultsDict
				&& resultsDict.TryGetValue(ruleIdentifier, out RuleResult result))
			{
				return result;
			}
			return null;
		}

		/// <summary>
		/// Rule ids missing from the cached map count as unused.
		/// </summary>
		public bool IsRuleUsed(Guid ruleIdentifier)
		{
			if (!isRuleUsed.Value.ContainsKey(ruleIdentifier))
			{
				return false;
			}
			return isRuleUsed.Value[ruleIdentifier];
		}

		/// <summary>
		/// This is an iterator, so nothing runs until enumeration. It yields nothing when there is
		/// no rule configuration, when the id matches no rule, or when neither the inner view nor
		/// the view exists; the inner view is preferred.
		/// </summary>
		public IEnumerable<object> GetRuleDistinctValues(Guid ruleIdentifier, bool limitValuesToRowsHitByRule)
		{
			var dataConf = GetDataConfiguration();
			if (dataConf.RuleDefinitionConfiguration == null)
			{
				yield break;
			}

			var ruleDefinitions = dataConf.RuleDefinitionConfiguration.RuleDefinitions;

			Dictionary<Guid, RuleDefinitionContext> ruleContexts;
			Dictionary<Guid, IList<RuleDefinition>> ruleContextToRules;
			GetModelStructureForRules(ruleDefinitions, out ruleContexts, out ruleContextToRules);

			RuleDefinition ruleDefinition = ruleDefinitions.FirstOrDefault(ruleDef => ruleDef.RuleId == ruleIdentifier);
			DataView2 plotView = this.InnerView ?? this.View;

			if (ruleDefinition != null)
			{
				if (plotView == null)
				{
					yield break;
				}

				// A value set is used only when the rule spans several columns. Example: columns A
				// and B both containing "x" yield "x" once, from A, while a single column relies
				// on the Distinct cursor alone.
				Set<object> valueSet = ruleDefinition.ColumnStrings.Count() > 1 ? new Set<object>() : null;
				foreach (string columnString in ruleDefinition.ColumnStrings)
				{
					DataRowCursorBuilder builder =
						new DataRowCursorBuilder(plotView) { Distinct = true };
					int ruleIndex = this.GetRuleIndex(ruleIdentifier);

					IDataColumn column = plotView.GetColumn(columnString);

					IDataRowCompatibleCursor valueCursor;
					// Plain columns are read directly; hierarchy columns are read as formatted
					// node paths built with the "[", "].[" and "]" strings.
					if (DataColumn.GetImplementationColumn(column) is CxxDataColumn columnImpl)
					{
						valueCursor = builder.Create(columnImpl);
					}
					else
					{
						IDataRowCompatibleCursor cursor = builder.CreateFormattedNodePath(
							DataColumn.GetImplementationHierarchy(column),
							"[",
							"].[",
							"]",
							false);
						valueCursor = cursor;
					}

					// When asked, rows are restricted to those whose rule index column for this
					// column equals the rule's index.
					if (limitValuesToRowsHitByRule)
					{
						var columnRuleIndex = plotView.GetColumn(PlotDataModelNames.GetRuleIndexColumnName(columnString));
						builder.WhereColumnIs(columnRuleIndex, ruleIndex);
					}

					//Ordering
					if (plotView.ContainsHierarchy(columnString))
					{
						IDataRowCompatibleCursor cursorForOrder = builder.Create(plotView.GetColumn(PlotDataModelNames.GetAxisIndexColumnName(columnString)));
						builder.AddOrderBy(cursorForOrder, SortOrder.Ascending);
					}
					else
					{
						builder.AddOrderBy(valueCursor, SortOrder.Ascending);
					}

					using (DataRowCursor2 rowCursor = builder.Build())
					{
						while (rowCursor.MoveNext())
						{
							// Rows whose value is not valid are skipped rather than yielded.
							if (valueCursor.IsCurrentValueValid)
							{
								object ruleValue = valueCursor.CurrentValueAsObject;
								if (valueSet != null)
								{
									//Don't return the same value more than once.
									if (valueSet.Contains(ruleValue))
									{
										continue;
									}
									valueSet.Add(ruleValue);
								}
								yield return ruleValue;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Keys are context ids; the first context object seen for each id is kept, and each list
		/// holds that context's rules in input order.
		/// </summary>
		private static void GetModelStructureForRules(IEnumerable<RuleDefinition> ruleDefinitions,
			out Dictionary<Guid, RuleDefinitionContext> ruleContexts,
			out Dictionary<Guid, IList<RuleDefinition>> ruleContextToRules)
		{
			//Use a list to have same order when building expressions and calculating.
			ruleContextToRules = new Dictionary<Guid, IList<RuleDefinition>>();
			ruleContexts = new Dictionary<Guid, RuleDefinitionContext>();
			foreach (RuleDefinition ruleDef in ruleDefinitions)
			{
				if (!ruleContextToRules.ContainsKey(ruleDef.Context.Id))
				{
					ruleContextToRules[ruleDef.Context.Id] = new List<RuleDefinition>();
					ruleContexts[ruleDef.Context.Id] = ruleDef.Context;
				}
				ruleContextToRules[ruleDef.Context.Id].Add(ruleDef);
			}
		}

		/// <summary>
		/// Rule results are recomputed when the values change or when the Views property changes.
		/// </summary>
		private static Trigger RuleResultTrigger_(DocumentNode node)
		{
			PlotDataModel model = (PlotDataModel)node;
			return Trigger.CreateCompositeTrigger(
				model.ValuesTrigger,
				Trigger.CreatePropertyTrigger(model, PropertyNames.Views));
		}

		/// <summary>
		/// The relay fires on the data configuration trigger of the IPlotDataConfigurationProvider
		/// service taken from the node's context.
		/// </summary>
		private static Trigger CreateBuildViewsEventRelayTrigger(DocumentNode node)
		{
			PlotDataModel plotDataModel = (PlotDataModel)node;

			return plotDataModel.Context.GetService<IPlotDataConfigurationProvider>().DataConfigurationTrigger;
		}
	}
}
