/*
 * Builds the query-shaping pieces a plot data model needs for its base map and for post-aggregate
 * values. RewritePostAggregateExpression turns one or more post-aggregate expressions into a
 * single expression over the aggregated table. It selects among several expressions by the
 * internal unpivot id, renames user-visible names to internal columns, qualifies them and marks
 * referenced hierarchies. GenerateBaseMapConfiguration chooses between an aggregated base map
 * built from axis key expressions and an unaggregated one keyed on a row id. GetAxisToLevelNames
 * and GetContinuousReferencedTables gather per-axis level names and the tables continuous axes
 * reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Expressions.Visitors.Parsed;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal.Utilities;
namespace Elteno.Dxp.Application.Visuals
{
	internal sealed partial class PlotDataModel : DocumentNode
	{
		private static ColumnExpressionParsed RewritePostAggregateExpression(PlotDataConfiguration conf, IList<string> unpivotCategories, IList<ColumnExpressionParsed> expressions, Dictionary<string, List<QualifiedName>> hierarchyColumns, HashSet<string> axisHierarchyNames, QualifiedName valueColumn, List<QualifiedName> thenReferableAxisNames)
		{
			QualifiedName dummyColumn = new QualifiedName("__Dummy_Constant__", valueColumn.TableName);
			// Implicit intersections over the axis hierarchies are added first, then OVER is
			// converted to a group-by form using hierarchyColumns and dummyColumn; the conversion
			// sees the intersections.
			expressions = (from e in expressions
			select e.AddImplicitIntersections(axisHierarchyNames).OverToGroupByOver(hierarchyColumns, dummyColumn)).ToList();
			ColumnExpressionParsed result;
			if (expressions.Count == 1)
			{
				result = expressions[0];
			}
			else
			{
				// Several expressions are matched to unpivot categories by position, so the two
				// counts must agree or an InvalidOperation exception is thrown.
				if (unpivotCategories.Count != expressions.Count)
				{
					throw ExceptionHelper.InvalidOperation("Attempt to create post aggregated query using an unsupported query.", new object[0]);
				}
				QualifiedName unpivotIdColumn = new QualifiedName(PlotDataModel.InternalUnpivotIdColumnName, valueColumn.TableName);
				ImmutableListBuilder<ParsedWhenClause> whenClauses = new ImmutableListBuilder<ParsedWhenClause>(new ParsedWhenClause[0]);
				// The loop stops one short: the last expression becomes the ELSE branch. Example:
				// categories A, B, C with expressions e0, e1, e2 give CASE unpivotId WHEN 'A' THEN
				// e0 WHEN 'B' THEN e1 ELSE e2.
				for (int i = 0; i < unpivotCategories.Count - 1; i++)
				{
					ColumnExpressionParsed expression = expressions[i];
					ParsedWhenClause whenClause = ParsedWhenClause.Create(ParsedSelectItem.Constant<string>(unpivotCategories[i], DataType.String), expression.SyntaxTree);
					whenClauses.Add(whenClause);
				}
				ColumnExpressionParsed lastExpression = expressions[expressions.Count - 1];
				result = new ColumnExpressionParsed(new ParsedSimpleCase(ParsedSelectItem.Column(unpivotIdColumn), whenClauses.Build(), lastExpression.SyntaxTree, null, null, null, null));
			}
			// Keys are unqualified user-facing names and values are internal column names;
			// Dictionary.Add throws if the same key is produced twice.
			Dictionary<QualifiedName, QualifiedName> renames = new Dictionary<QualifiedName, QualifiedName>();
			foreach (QualifiedName axisName in thenReferableAxisNames)
			{
				// The value column is skipped here because the plain name "Value" is mapped to it
				// just below.
				if (axisName.Name != valueColumn.Name)
				{
					renames.Add(new QualifiedName(axisName.Name + ".FinalValue", string.Empty), axisName);
				}
			}
			renames.Add(new QualifiedName("Value", string.Empty), valueColumn);
			foreach (QualifiedTypeCheckContext.HierarchyEntry hierarchy in conf.TypeCheckContext.GetAxisHierarchies())
			{
				string name = hierarchy.Name.Name;
				// For a hierarchy Color with levels Region and City this adds CategoryIndex.Color
				// to Color_PostAggCategory, Color.Region to the level-0 column and Color.City to
				// the level-1 column.
				QualifiedName key = new QualifiedName("CategoryIndex." + name, string.Empty);
				QualifiedName value = new QualifiedName(name + "_PostAggCategory", string.Empty);
				renames.Add(key, value);
				for (int j = 0; j < hierarchy.Levels.Count; j++)
				{
					key = new QualifiedName(name + "." + hierarchy.Levels[j].Item1, string.Empty);
					value = new QualifiedName(PlotDataModelNames.GetAxisLevelColumnName(name, j), string.Empty);
					renames.Add(key, value);
				}
			}
			RenameColumnVisitor renameColumnVisitor = new RenameColumnVisitor(renames);
			result.SyntaxTree.Accept(renameColumnVisitor);
			// The visitor's output is read from Result and wrapped again; the rest of the method
			// works on this renamed tree.
			result = new ColumnExpressionParsed((ParsedSelectItem)renameColumnVisitor.Result);
			// Qualification runs after renaming because the rename keys carry an empty table name
			// and would not match qualified names.
			result = result.QualifyNames(valueColumn.TableName);
			// Collects every hierarchy referenced by OVER arguments in the renamed expression; the
			// marker step below runs only when there is at least one.
			AllOverExpressionsArgumentsFinder allOverExpressionsArgumentsFinder = new AllOverExpressionsArgumentsFinder(true, null, false);
			result.SyntaxTree.Accept(allOverExpressionsArgumentsFinder);
			if (allOverExpressionsArgumentsFinder.AllReferencedHierarchies.Count > 0)
			{
				Dictionary<QualifiedName, QualifiedName> hierarchyMarkers = new Dictionary<QualifiedName, QualifiedName>();
				foreach (QualifiedName hierarchyName in allOverExpressionsArgumentsFinder.AllReferencedHierarchies)
				{
					string axisIndexColumnName = PlotDataModelNames.GetAxisIndexColumnName(hierarchyName.Name);
					// Each referenced hierarchy is tied to its axis index column in the value
					// column's table.
					hierarchyMarkers.Add(hierarchyName, new QualifiedName(axisIndexColumnName, valueColumn.TableName));
				}
				InsertAxisHierarchyMarkerVisitor insertAxisHierarchyMarkerVisitor = new InsertAxisHierarchyMarkerVisitor(hierarchyMarkers, true, true);
				result.SyntaxTree.Accept(insertAxisHierarchyMarkerVisitor);
				result = new ColumnExpressionParsed((ParsedSelectItem)insertAxisHierarchyMarkerVisitor.Result);
			}
			return result;
		}
		private static BaseMapConfiguration GenerateBaseMapConfiguration(PlotDataConfiguration conf, bool inner, bool shouldAggregate)
		{
			// On the outer pass, categories are still needed when the unpivot axis is inner but
			// some outer axis shows a column-names level.
			bool hasOuterColumnNamesLevel = !inner && conf.UnpivotCategories.Count > 0 && conf.UnpivotAxisConfiguration.IsInner && conf.AxisConfigurations.Any((PlotDataAxisConfiguration axisConfiguration) => !axisConfiguration.IsInner && axisConfiguration.Expressions.Any((AxisExpressionParsed expression) => expression.IsColumnNamesLevel));
			// Categories are used when the unpivot axis lies on the side being generated (inner or
			// outer), or in the case above.
			bool useUnpivotCategories = (conf.UnpivotCategories.Count > 0 && conf.UnpivotAxisConfiguration.IsInner == inner) || hasOuterColumnNamesLevel;
			IDictionary<string, string> unpivotCategoryExpressions = null;
			if (useUnpivotCategories)
			{
				unpivotCategoryExpressions = new Dictionary<string, string>();
				foreach (KeyValuePair<string, AxisExpressionParsed> category in conf.UnpivotCategoriesMap)
				{
					// A category whose post-aggregate expression has no initial expression gets an
					// empty string; otherwise its expression is stripped of post-aggregations.
					string categoryExpression = category.Value.HasPostAggregateExpressionWithoutInitialExpression ? string.Empty : category.Value.WithoutPostAggregations().AsValidatedColumnExpression.Expression;
					unpivotCategoryExpressions.Add(category.Key, categoryExpression);
				}
			}
			List<string> whereQueries = new List<string>();
			List<string> selectionNames = new List<string>();
			// One where query and one selection name per selection, kept at the same index.
			for (int i = 0; i < conf.SelectionConfigurations.Count; i++)
			{
				whereQueries.Add(conf.GetWhereQuery(conf.DataTable.Name, i));
				selectionNames.Add(conf.SelectionConfigurations[i].Name);
			}
			// With no selections a single empty where query and name stand in, so both lists
			// always hold at least one entry.
			if (whereQueries.Count == 0)
			{
				whereQueries.Add(string.Empty);
				selectionNames.Add(string.Empty);
			}
			if (shouldAggregate)
			{
				
				IList<string> columnNames = new List<string>();
				IList<BaseMapConfiguration.BaseExpression> baseExpressions = new List<BaseMapConfiguration.BaseExpression>();
				bool hasRowNumber = false;
				foreach (PlotDataAxisConfiguration axis in conf.AxisConfigurations)
				{
					// Empty axes are skipped, and inner axes only take part in the inner pass;
					// outer axes take part in both.
					if (!axis.IsEmpty && (!axis.IsInner || inner))
					{
						// A categorical axis made only of column-names levels adds no column when
						// column names are ignored.
						if (axis.AxisMode == InternalAxisMode.Categorical && conf.IgnoreColumnNames && !axis.Expressions.IsEmpty && axis.Expressions.All((AxisExpressionParsed expression) => expression.IsColumnNamesLevel))
						{
							continue;
						}
						if (axis.AxisMode == InternalAxisMode.Categorical || axis.IsContinuousBinning)
						{
							string axisName = axis.Name;
							HierarchyExpressionParsed hierarchyExpression = axis.HierarchyExpression;
							for (int i = 0; i < hierarchyExpression.LevelExpressions.Count; i++)
							{
								ColumnExpressionParsed levelExpression = hierarchyExpression.LevelExpressions[i];
								if (levelExpression.IsRowNumber)
								{
									// The loop still runs on, but a row-number level makes the
									// whole result unaggregated below and the collected
									// expressions are dropped.
									hasRowNumber = true;
								}
								else if (!levelExpression.IsSimpleColumn || !(levelExpression.FirstColumnName == "__UnpivotId__") && !(levelExpression.FirstColumnName == "__Subset__"))
								{
									// Reaching here means the level is not a plain reference to
									// the internal unpivot id or subset column.
									ColumnExpressionParsed keyExpression;
									string columnName;
									// A key expression takes the place of the level expression and
									// is named axis_Key plus the level index; otherwise the level
									// column name for index i is used.
									if (axis.KeyExpressions[i] != null)
									{
										keyExpression = axis.KeyExpressions[i];
										columnName = ExpressionUtilities.EscapeIdentifier(axisName + "_Key" + i);
									}
									else
									{
										keyExpression = levelExpression;
										columnName = ExpressionUtilities.EscapeIdentifier(PlotDataModelNames.GetAxisLevelColumnName(axisName, i));
									}
									baseExpressions.Add(new BaseMapConfiguration.BaseExpression(keyExpression.Expression, axis.IsUnpivotAxis, axis.EvaluationMode));
									columnNames.Add(columnName);
								}
							}
						}
						else if (string.IsNullOrEmpty(axis.AnnotatesAxis))
						{
							// expressionIndex indexes IsAggregating, so it also advances past the
							// skipped internal columns to keep positions aligned.
							int expressionIndex = 0;
							foreach (AxisExpressionParsed axisExpression in axis.Expressions)
							{
								if (axisExpression.IsRowNumber)
								{
									hasRowNumber = true;
									break;
								}
								if (axisExpression.IsSimpleColumn && (axisExpression.FirstColumnNameQualified.Name == "__UnpivotId__" || axisExpression.FirstColumnNameQualified.Name == "__Subset__"))
								{
									expressionIndex++;
								}
								else
								{
									// Only non-aggregating expressions of an aggregating axis
									// become grouping keys, each named after the axis itself.
									if (axis.ShouldAggregate && !axis.IsAggregating[expressionIndex])
									{
										string expressionText = axisExpression.HasPostAggregateExpressionWithoutInitialExpression ? string.Empty : axisExpression.WithoutPostAggregations().AsValidatedColumnExpression.Expression;
										baseExpressions.Add(new BaseMapConfiguration.BaseExpression(expressionText, axis.IsUnpivotAxis, axis.EvaluationMode));
										columnNames.Add(ExpressionUtilities.EscapeIdentifier(axis.Name));
									}
									expressionIndex++;
								}
							}
						}
					}
				}
				// Any row-number use wins: the base map becomes unaggregated, keyed on __RowId__.
				if (hasRowNumber)
				{
					return BaseMapConfiguration.CreateUnaggregated("__RowId__", (unpivotCategoryExpressions != null) ? unpivotCategoryExpressions.Keys : null, whereQueries, selectionNames);
				}
				return BaseMapConfiguration.CreateAggregated(baseExpressions, columnNames, unpivotCategoryExpressions, whereQueries, selectionNames, conf.ContainsMultipleNonAggregatingExpressions);
			}
			else
			{
				// Without aggregation, distinct columns still give a grouped map, evaluated after
				// filtering and not tied to the unpivot axis.
				if (conf.DistinctColumns.Count > 0)
				{
					IList<BaseMapConfiguration.BaseExpression> distinctExpressions = new List<BaseMapConfiguration.BaseExpression>();
					IList<string> distinctNames = new List<string>();
					foreach (QualifiedName column in conf.DistinctColumns)
					{
						distinctExpressions.Add(new BaseMapConfiguration.BaseExpression(ExpressionUtilities.EscapeQualifiedName(column), false, PlotDataAxisEvaluationMode.AfterFiltering));
						distinctNames.Add(ExpressionUtilities.EscapeIdentifier(column.Name));
					}
					return BaseMapConfiguration.CreateAggregated(distinctExpressions, distinctNames, unpivotCategoryExpressions, whereQueries, selectionNames, conf.ContainsMultipleNonAggregatingExpressions);
				}
				// No aggregation and no distinct columns: one row per source row.
				return BaseMapConfiguration.CreateUnaggregated("__RowId__", (unpivotCategoryExpressions != null) ? unpivotCategoryExpressions.Keys : null, whereQueries, selectionNames);
			}
		}
		private static Dictionary<string, ValueTuple<IList<string>, int>> GetAxisToLevelNames(PlotDataConfiguration conf, bool inner)
		{
			Dictionary<string, ValueTuple<IList<string>, int>> levelNames = new Dictionary<string, ValueTuple<IList<string>, int>>();
			foreach (PlotDataAxisConfiguration axis in conf.GetCategoricalNonEmptyAxisConfigurationsIncludingContinuousBinning(inner))
			{
				// The indexer overwrites, so a later axis with the same name replaces an earlier
				// one.
				levelNames[axis.Name] = new ValueTuple<IList<string>, int>(axis.LevelNames, axis.IndexOfColumnNamesLevel);
			}
			return levelNames;
		}
		private static IList<DataTable> GetContinuousReferencedTables(PlotDataConfiguration conf, bool isInner)
		{
			// The list is copied so that adding and sorting below leave the configuration's own
			// list unchanged.
			List<DataTable> tables = new List<DataTable>(isInner ? conf.InnerContinuousReferencedTables : conf.ContinuousReferencedTables);
			DataTable masterDataTable = conf.DataTable;
			// The master data table is appended when absent, so it is always in the result.
			if (!tables.Contains(masterDataTable))
			{
				tables.Add(masterDataTable);
			}
			// Orders the master table first and the rest by name with invariant culture; for
			// master M and tables B and A the result is M, A, B.
			tables.Sort((DataTable x, DataTable y) => (x != y) ? ((x != masterDataTable) ? ((y != masterDataTable) ? StringComparer.InvariantCulture.Compare(x.Name, y.Name) : 1) : -1) : 0);
			return tables;
		}
	}
}
