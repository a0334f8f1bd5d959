/*
 * Collects the pieces of one view query over a QuerySource: select expressions with their aliases,
 * group-by expressions, order-by specifications, unpivots and an optional where text and top
 * clause. Build hands all of them to a Query. Each selected column is recorded twice. Its text
 * goes into selectExpressions and aliasToExpression, and it is also added as a fake column of the
 * view table in newQualifiedTypecheckContext, so later expressions can be type-checked against the
 * view. A column's type comes from the parent context, from the caller, or from parsing the
 * expression. The needsAggregation flag decides whether source columns are wrapped in First or
 * Max.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Visuals
{
    /// <summary>
    /// Builder for creating a simple query.
    /// </summary>
    internal class QueryBuilder
    {
        /// <summary>
        /// Holds each select entry as "expression as alias" text, in the order it was added, and
        /// that order is the column order handed to Query.
        /// </summary>
        private readonly List<string> selectExpressions = new List<string>();
        /// <summary>
        /// Maps each alias to its full select text. Dictionary.Add throws on a repeated alias, so
        /// every alias in one builder must be unique unless AddColumn finds an identical entry and
        /// skips it.
        /// </summary>
        private readonly Dictionary<string, string> aliasToExpression = new Dictionary<string, string>();
        private readonly List<string> groupByExpressions = new List<string>();
        private readonly List<OrderBySpecification> orderBySpecifications = new List<OrderBySpecification>();
        private readonly List<UnpivotBuilder> unpivots = new List<UnpivotBuilder>();
        private readonly string viewName;
        /// <summary>
        /// Starts with the parent's registries, session and selections, and is then filled with the
        /// view's fake table and columns as selects are added.
        /// </summary>
        private readonly QualifiedTypeCheckContext newQualifiedTypecheckContext;
        /// <summary>
        /// Built from the source's context and used to look up or infer the types and origins of
        /// source columns and expressions.
        /// </summary>
        private readonly QualifiedTypeCheckContext parentQualifiedTypecheckContext;
        private readonly bool needsAggregation;
        private readonly bool smeared;
        private readonly QuerySource sourceTable;
        private readonly string whereExpression;
        /// <summary>
        /// Set by BeginUnpivot. The unpivot column methods dereference it, so BeginUnpivot must be
        /// called before any of them.
        /// </summary>
        private UnpivotBuilder currentUnpivot;
        private int? topClause;
        private bool cached;

        public QueryBuilder(string viewName, QuerySource parentTableInfo, string whereExpression, bool needsAggregation, bool smeared)
        {
            parentQualifiedTypecheckContext = new QualifiedTypeCheckContext(parentTableInfo.QualifiedTypeCheckContext);
            this.whereExpression = whereExpression;
            newQualifiedTypecheckContext = new QualifiedTypeCheckContext(parentQualifiedTypecheckContext.GlobalMethodRegistry, parentQualifiedTypecheckContext.PropertyRegistry, parentQualifiedTypecheckContext.Session);
            // Re-registers each parent selection in the new context so that selection expressions
            // still type-check against the view.
            parentQualifiedTypecheckContext.Selections.ForEach(newQualifiedTypecheckContext.AddSelection);
            this.viewName = viewName;
            this.needsAggregation = needsAggregation;
            this.smeared = smeared;
            sourceTable = parentTableInfo;
        }

        public bool HasGroups
        {
            get { return groupByExpressions.Count > 0; }
        }

        public QuerySource SourceTable
        {
            get { return sourceTable; }
        }

        public bool Cached
        {
            get { return cached; }
            set { cached = value; }
        }

        public int? TopClause
        {
            get { return topClause; }
            set { topClause = value; }
        }

        private bool HasColumns
        {
            get { return selectExpressions.Count > 0; }
        }

        /// <summary>
        /// Of the four factories only this one sets smeared, and it never aggregates. Its where
        /// clause defaults to null, and CreateAggregatedFiltered is the only other factory that
        /// passes a where expression.
        /// </summary>
        public static QueryBuilder CreateSmeared(string viewName, QuerySource parentTableInfo, string whereClause = null)
        {
            return new QueryBuilder(viewName, parentTableInfo, whereClause, false, true);
        }

        public static QueryBuilder CreateNonAggregated(string viewName, QuerySource parentTableInfo)
        {
            return new QueryBuilder(viewName, parentTableInfo, null, false, false);
        }

        public static QueryBuilder CreateAggregated(string viewName, QuerySource parentTableInfo)
        {
            return new QueryBuilder(viewName, parentTableInfo, null, true, false);
        }

        public static QueryBuilder CreateAggregatedFiltered(string viewName, QuerySource parentTableInfo, string whereExpression)
        {
            return new QueryBuilder(viewName, parentTableInfo, whereExpression, true, false);
        }

        /// <summary>
        /// Adds every non-hierarchy source column under its own name. Calling this twice does not
        /// throw only because AddColumn skips an alias whose text is identical.
        /// </summary>
        public void PropagateAllSourceColumns()
        {
            foreach (var name in sourceTable.ColumnNames)
            {
                AddColumn(name);
            }
        }
        
        public void PropagateAllSourceColumnsExcept(string columnToExclude)
        {
            // A null exclusion excludes nothing: every column is added once.
            if (columnToExclude == null)
            {
                PropagateAllSourceColumns();
                return;
            }
            PropagateAllSourceColumnsExcept(new HashSet<string> { columnToExclude });
        }

        /// <summary>
        /// Matches only the unqualified Name, so an entry such as "X" excludes a column X whatever
        /// table qualifies it.
        /// </summary>
        public void PropagateAllSourceColumnsExcept(HashSet<string> columnsToExclude)
        {
            foreach (var name in sourceTable.ColumnNames)
            {
                if (!columnsToExclude.Contains(name.Name))
                    AddColumn(name);
            }
        }

        public void PropagateAllSourceColumnsExcept(QualifiedName columnToExclude)
        {
            // As with the string overload, a null exclusion excludes nothing.
            if (columnToExclude == null)
            {
                PropagateAllSourceColumns();
                return;
            }
            PropagateAllSourceColumnsExcept(new HashSet<QualifiedName> { columnToExclude });
        }

        /// <summary>
        /// Matches the whole QualifiedName, so both the name and the table must equal an entry for
        /// the column to be excluded.
        /// </summary>
        public void PropagateAllSourceColumnsExcept(HashSet<QualifiedName> columnsToExclude)
        {
            foreach (var name in sourceTable.ColumnNames)
            {
                if (!columnsToExclude.Contains(name))
                    AddColumn(name);
            }
        }

        public void PropagateSourceColumn(string columnName)
        {
            AddColumn(new QualifiedName(columnName, sourceTable.TableName));
        }

        /// <summary>
        /// Selects the source column named by the marker as a String pass-through and then
        /// registers the given DataTable's columns as propagated under the view name.
        /// </summary>
        public void AddFreeColumnMarker(string freeColumnMarker, DataTable dataTable)
        {
            AddDummyColumn(freeColumnMarker);
            newQualifiedTypecheckContext.AddPropagatedColumnsTable(dataTable, viewName);
        }

        public void AddDummyColumn(string name)
        {
            // The type is taken to be String and the origin Temporary rather than inferred, so the
            // source column's real type is not consulted.
            AddSelect(ExpressionUtilities.EscapeQualifiedName(name, SourceTable.TableName), name, DataType.String, ColumnOrigin.Temporary);
        }

        /// <summary>
        /// The column type is inferred by parsing "_InternalRowIndex()" against the parent context,
        /// and the resulting origin is discarded.
        /// </summary>
        public void AddRowIdColumn(string rowIdColumnName)
        {
            ColumnOrigin origin;
            AddExpression("_InternalRowIndex()", rowIdColumnName, out origin);
        }

        public void AddOrderBySpecification(string alias, SortOrder sortOrder)
        {
            orderBySpecifications.Add(new OrderBySpecification(sortOrder, alias));
        }

        public void AddOrderBySpecification(OrderBySpecification orderBySpecification)
        {
            orderBySpecifications.Add(orderBySpecification);
        }

        /// <summary>
        /// Guarantees at least one select entry, aliased "__Dummy__". When aggregating with no
        /// group-by the dummy is the aggregate "Sum(null)". In every other case, including
        /// aggregation with groups, it is the plain constant "null".
        /// </summary>
        public void AddDummyColumnsIfNeeded()
        {
            if (!HasColumns)
            {
                if (!HasGroups && needsAggregation)
                {
                    ColumnOrigin origin;
                    AddExpression("Sum(null)", "__Dummy__", out origin);
                }
                else
                {
                    ColumnOrigin origin;
                    AddExpression("null", "__Dummy__", out origin);
                }
            }
        }

        public void AddIndexedPropertyColumns(PlotDataConfiguration conf)
        {
            if (conf.IncludeHierarchyIndexColumns)
            {
                // Each tuple is (column name, expression, origin), and every such column is typed
                // Integer whatever the expression.
                foreach (var indexingExpr in conf.GetIndexedPropertyExpressions(needsAggregation, SourceTable.TableName))
                {
                    var colName = indexingExpr.Item1;
                    var expression = indexingExpr.Item2;
                    AddExpression(expression, colName, DataType.Integer, origin: indexingExpr.Item3);
                }
            }
        }

        public void PropagateMarkingColumn(PlotDataConfiguration conf)
        {
            if (!conf.IncludeMarkingColumn)
                return;
            var markingColumn = new QualifiedName("__Marking__", SourceTable.TableName);
            ColumnOrigin columnOrigin;
            ImmutableDataColumnProperties _;
            // Only the out origin is used here: the marking column's type is fixed to Boolean
            // below rather than taken from the source context.
            SourceTable.QualifiedTypeCheckContext.TryCreateColumnAliasReference(markingColumn, out _, out columnOrigin);
            if (needsAggregation)
            {
                // Max over the group makes the aggregated row carry a marking value derived from
                // all of its rows instead of an arbitrary one.
                AddExpression("Max(" + ExpressionUtilities.EscapeQualifiedName(markingColumn) + ")", "__Marking__", DataType.Boolean, columnOrigin);
            }
            else
            {
                AddExpression(ExpressionUtilities.EscapeQualifiedName(markingColumn), "__Marking__", DataType.Boolean, columnOrigin);
            }
        }

        public void AddMarkingColumn(DataMarkingSelection marking, string dataTableName)
        {
            // With no marking the column is the constant False. When aggregating it is still
            // wrapped in Max so it stays an aggregate like the other selected columns.
            if (marking == null)
            {
                if (needsAggregation)
                {
                    AddExpression("Max(False)", "__Marking__", DataType.Boolean, ColumnOrigin.ValidConstant(DataType.Boolean, false));
                }
                else
                {
                    AddExpression("False", "__Marking__", DataType.Boolean, ColumnOrigin.ValidConstant(DataType.Boolean, false));
                }
                return;
            }
            if (needsAggregation)
            {
                // The selection expression is wrapped in SN with False as second argument, and in
                // Max when aggregating, under the same "__Marking__" alias.
                AddExpression("SN(Max(" + ExpressionUtilities.CreateSelectionExpression(marking.Name, dataTableName) + "), False)", "__Marking__", DataType.Boolean, ColumnOrigin.Selection);
            }
            else
            {
                AddExpression("SN(" + ExpressionUtilities.CreateSelectionExpression(marking.Name, dataTableName) + ", False)", "__Marking__", DataType.Boolean, ColumnOrigin.Selection);
            }
        }

        public DataType AddColumn(QualifiedName name)
        {
            return AddColumn(name, name.Name);
        }

        /// <summary>
        /// For example, when aggregating with a column that is not grouped, the text becomes
        /// "First(&lt;escaped name&gt;) as &lt;escaped alias&gt;". The First wrapper is skipped
        /// only if the escaped name appears verbatim in groupByExpressions, so group-by columns
        /// must be added before their AddColumn call.
        /// </summary>
        public DataType AddColumn(QualifiedName name, string alias)
        {
            var expression = ExpressionUtilities.EscapeQualifiedName(name);
            if (needsAggregation && !groupByExpressions.Contains(expression))
            {
                expression = "First(" + expression + ")";
            }
            expression = expression + " as " + ExpressionUtilities.EscapeIdentifier(alias);
            string existingExpression;
            // An identical alias and text means the column is already selected: the type already
            // registered in the view is returned and nothing is added. The same alias with
            // different text reaches AddSelect and throws on Dictionary.Add.
            if (aliasToExpression.TryGetValue(alias, out existingExpression) && existingExpression == expression)
                return newQualifiedTypecheckContext.GetColumnDataType(new QualifiedName(alias, viewName));
            ImmutableDataColumnProperties properties;
            ColumnOrigin origin;
            // A source column known to the parent context keeps its declared type and origin,
            // while anything else is typed by parsing the built expression.
            if (parentQualifiedTypecheckContext.TryGetColumnInformation(name, out properties, out origin))
            {
                AddSelect(expression, alias, properties.DataType, origin);
                return properties.DataType;
            }
            ColumnOrigin constColumnOrigin;
            return AddSelect(expression, alias, out constColumnOrigin);
        }

        /// <summary>
        /// With a null alias the raw expression text is both the select entry and the alias key,
        /// with no "as" clause. Otherwise the escaped alias is appended. The type and origin are
        /// always inferred.
        /// </summary>
        public DataType AddExpression(string expression, string alias, out ColumnOrigin origin)
        {
            if (alias == null)
                return AddSelect(expression, expression, out origin);
            var escapedIdentifier = ExpressionUtilities.EscapeIdentifier(alias);
            var exprWithAlias = Localization.FormatInvariant("{0} as {1}", expression, escapedIdentifier);
            return AddSelect(exprWithAlias, alias, out origin);
        }

        /// <summary>
        /// The parsed expression's text is used verbatim. Its alias falls back to that text, and
        /// the type and origin are trusted from the caller rather than inferred.
        /// </summary>
        public DataType AddExpression(ColumnExpressionParsed parsedExpression, DataType type, ColumnOrigin origin)
        {
            var expression = parsedExpression.ToString();
            AddSelect(expression, parsedExpression.Alias ?? expression, type, origin);
            return type;
        }

        /// <summary>
        /// Both identifiers are stored escaped. Each call opens a new unpivot that later
        /// AddUnpivotColumn calls fill, while the unpivots opened before it stay in the list for
        /// Build.
        /// </summary>
        public void BeginUnpivot(string idColumn, string valueColumn)
        {
            currentUnpivot = new UnpivotBuilder();
            currentUnpivot.IdentifierColumnName = ExpressionUtilities.EscapeIdentifier(idColumn);
            currentUnpivot.ValueColumnName = ExpressionUtilities.EscapeIdentifier(valueColumn);
            unpivots.Add(currentUnpivot);
        }

        public void AddUnpivotColumn(QualifiedName name, string alias, out ColumnOrigin origin)
        {
            ImmutableDataColumnProperties properties;
            bool wasModified;
            // The alias is passed through NameString.CreateUniqueNameAllowEmpty against the
            // categories already collected before it is recorded.
            alias = NameString.CreateUniqueNameAllowEmpty(alias, currentUnpivot.Categories, out wasModified);
            currentUnpivot.Categories.Add(alias);
            currentUnpivot.Expressions.Add(Localization.FormatInvariant("{0} as {1}", ExpressionUtilities.EscapeQualifiedName(name), ExpressionUtilities.EscapeIdentifier(alias)));
            // Categories, Expressions and UnpivotTypes grow together, so entry i of each describes
            // the same unpivoted column. The type comes from the parent context.
            parentQualifiedTypecheckContext.TryGetColumnInformation(name, out properties, out origin);
            currentUnpivot.UnpivotTypes.Add(properties.DataType);
        }

        public void AddUnpivotIndexColumn(string name, ColumnOrigin origin)
        {
            // The stored identifier is escaped, so it is unescaped before being requalified with
            // the source table name and escaped again as a qualified name.
            var idColumn = ExpressionUtilities.UnescapeIdentifier(currentUnpivot.IdentifierColumnName);
            AddExpression(ExpressionUtilities.EscapeQualifiedName(new QualifiedName(idColumn, sourceTable.TableName)), name, DataType.String, origin);
        }

        public void AddUnpivotIndexColumn(ColumnOrigin origin)
        {
            var idColumn = ExpressionUtilities.UnescapeIdentifier(currentUnpivot.IdentifierColumnName);
            // Uses the fixed alias "__UnpivotId__", the same name AddCategoricalLevel looks for
            // when it turns such levels into a constant.
            AddExpression(ExpressionUtilities.EscapeQualifiedName(new QualifiedName(idColumn, sourceTable.TableName)), "__UnpivotId__", DataType.String, origin);
        }
        public void AddUnpivotValueColumn(ColumnOrigin origin)
        {
            var valueColumn = ExpressionUtilities.UnescapeIdentifier(currentUnpivot.ValueColumnName);
            // The alias is the unescaped value column name, and the type is whatever ValueDataType
            // the current unpivot holds at this call.
            AddExpression(ExpressionUtilities.EscapeQualifiedName(new QualifiedName(valueColumn, sourceTable.TableName)), valueColumn, currentUnpivot.ValueDataType, origin);
        }

        public void PropagateRowIdColumns()
        {
            foreach (var qualifiedName in sourceTable.ColumnNames)
            {
                // Only columns whose names PlotDataModelNames treats as row-id columns are
                // propagated. All other source columns are ignored.
                if (PlotDataModelNames.IsRowIdColumnName(qualifiedName.Name))
                {
                    if (needsAggregation)
                    {
                        ColumnOrigin origin;
                        // When aggregating, each row-id column becomes First of that column with
                        // an inferred type, so it does not need to be grouped.
                        AddExpression("First(" + ExpressionUtilities.EscapeQualifiedName(new QualifiedName(qualifiedName.Name, sourceTable.TableName)) + ")", qualifiedName.Name, out origin);
                    }
                    else
                    {
                        AddColumn(new QualifiedName(qualifiedName.Name, sourceTable.TableName));
                    }
                }
            }
        }

        /// <summary>
        /// The text is stored as given. AddColumn compares it verbatim with an escaped qualified
        /// name, which is the form AddGroupByColumn produces.
        /// </summary>
        public void AddGroupByExpression(string expression)
        {
            groupByExpressions.Add(expression);
        }

        public void AddGroupByColumn(QualifiedName column)
        {
            AddGroupByExpression(ExpressionUtilities.EscapeQualifiedName(column));
        }

        public Query Build()
        {
            List<Unpivot> built = new List<Unpivot>();
            // Each UnpivotBuilder is built only here, so unpivot columns added after Build are not
            // part of the returned Query.
            foreach (UnpivotBuilder b in unpivots)
            {
                built.Add(b.Build());
            }
            
            // The Query receives the alias names as aliasToExpression.Keys together with the
            // select texts, flags, order-by specifications, where text and top clause.
            return new Query(selectExpressions, groupByExpressions, viewName, sourceTable, built, newQualifiedTypecheckContext, needsAggregation, smeared, cached, orderBySpecifications, whereExpression, aliasToExpression.Keys, topClause);
        }

        public void AddHierarchyLevelExpression(string expression, string levelName)
        {
            ColumnOrigin origin;
            // When aggregating, the same expression text is selected and grouped by, so each
            // distinct level value forms its own group.
            if (needsAggregation)
            {
                AddExpression(expression, levelName, out origin);
                AddGroupByExpression(expression);
            }
            else
            {
                AddExpression(expression, levelName, out origin);
            }
        }

        public void AddCategoricalLevel(string hierarchyName, HierarchyExpressionParsed hierarchyExpressionParsed, IList<ColumnExpressionParsed> keyExpressions,
            IList<MatchedColumnRelation> secondaryExpressions, bool forceIncludeLevelColumn, bool includeColumnNamesLevels, bool cacheIfExpensive, string fromPartExpression)
        {
            // If any level uses binning, forceIncludeLevelColumn is turned off for every level of
            // this hierarchy, not just the binned ones.
            if (hierarchyExpressionParsed.LevelExpressions.Any(expr => expr.IsBinning))
                forceIncludeLevelColumn = false;
            for (int i = 0; i < hierarchyExpressionParsed.LevelExpressions.Count; i++)
            {
                var expression = hierarchyExpressionParsed.LevelExpressions[i];
                var levelName = PlotDataModelNames.GetAxisLevelColumnName(hierarchyName, i);

                // The unpivot-id and subset placeholder levels produce the constant string
                // "__Dummy__" only when includeColumnNamesLevels is set. Otherwise the level gets
                // no column at all.
                if (expression.IsSimpleColumn && expression.FirstColumnName == "__UnpivotId__")
                {
                    if (includeColumnNamesLevels)
                    {
                        ColumnOrigin columnOrigin;
                        AddExpression("\"__Dummy__\"", levelName, out columnOrigin);
                    }
                }
                else if (expression.IsSimpleColumn && expression.FirstColumnName == "__Subset__")
                {
                    if (includeColumnNamesLevels)
                    {
                        ColumnOrigin columnOrigin;
                        AddExpression("\"__Dummy__\"", levelName, out columnOrigin);
                    }
                }
                else
                {
                    // A secondary list must have an entry per level: a null entry drops that
                    // level, and a non-null one replaces its expression with the matched one.
                    if (secondaryExpressions != null && (secondaryExpressions[i] == null))
                        continue;
                    if (secondaryExpressions != null)
                        expression = secondaryExpressions[i].MatchedExpression;
                    var keyExpression = keyExpressions == null ? null : keyExpressions[i];
                    // For example, if a key expression exists and forcing is off, only the key
                    // column is added. If forcing is on, both the level column and the key column
                    // are added. With no key, only the level column is added.
                    if (keyExpression == null || forceIncludeLevelColumn)
                    {
                        // Names are qualified with the source table first, then table references
                        // are swapped for fromPartExpression if one is given, and cache
                        // annotations are added last when requested.
                        var qualifiedExpression = expression.QualifyNames(SourceTable.TableName);
                        if (fromPartExpression != null)
                            qualifiedExpression = qualifiedExpression.ReplaceTableReferences(SourceTable.TableName, fromPartExpression);
                        if (cacheIfExpensive)
                            qualifiedExpression = qualifiedExpression.AddCacheAnnotations();
                        ColumnOrigin origin;
                        AddExpression(qualifiedExpression.Expression, levelName, out origin);
                    }
                    if (keyExpression != null)
                    {
                        var qualifiedKeyExpr = keyExpression.QualifyNames(SourceTable.TableName);
                        if (fromPartExpression != null)
                            qualifiedKeyExpr = qualifiedKeyExpr.ReplaceTableReferences(SourceTable.TableName, fromPartExpression);
                        if (cacheIfExpensive)
                            qualifiedKeyExpr = qualifiedKeyExpr.AddCacheAnnotations();
                        var keyName = PlotDataModelNames.GetAxisKeyColumnName(hierarchyName, i);
                        ColumnOrigin origin;
                        AddExpression(qualifiedKeyExpr.Expression, keyName, out origin);
                    }
                }
            }
        }

        public void AddCategoricalLevel(string hierarchyName, HierarchyExpressionParsed hierarchyExpressionParsed)
        {
            // The shorthand form uses no keys or secondary matches, no forcing, no placeholder
            // constants, no cache annotations and the plain source table.
            AddCategoricalLevel(hierarchyName, hierarchyExpressionParsed, null, null, false, false, false, null);
        }

        private void AddExpression(string expression, string alias, DataType resultType, ColumnOrigin origin)
        {
            // The alias is validated before any state changes, so a bad alias leaves the builder
            // untouched.
            Robustness.ValidateArgumentNotNullOrEmptyString("alias", alias);
            var escapedIdentifier = ExpressionUtilities.EscapeIdentifier(alias);
            var exprWithAlias = Localization.FormatInvariant("{0} as {1}", expression, escapedIdentifier);
            AddSelect(exprWithAlias, alias, resultType, origin);
        }

        private void AddSelect(string expression, string name, DataType resultType, ColumnOrigin origin)
        {
            selectExpressions.Add(expression);
            aliasToExpression.Add(name, expression);
            // The view's fake table is created empty on the first select and then grows by one
            // fake column per select.
            if (!newQualifiedTypecheckContext.ContainsTable(viewName))
            {
                newQualifiedTypecheckContext.AddFakeTable(viewName, ImmutableList<string>.Empty, ImmutableList<ImmutableDataColumnProperties>.Empty, ImmutableList<ColumnOrigin>.Empty, parentQualifiedTypecheckContext.GlobalMethodRegistry);
            }
            newQualifiedTypecheckContext.AddAdditionalFakeColumn(new QualifiedName(name, viewName), resultType.DefaultProperties, origin);
        }

        private DataType AddSelect(string expression, string name, out ColumnOrigin origin)
        {
            aliasToExpression.Add(name, expression);
            selectExpressions.Add(expression);
            // The type is inferred by parsing the full select text, including its "as" part,
            // against the parent context with the source table as default.
            var expressionType = ColumnExpressionParsed.Create(expression).GetExpressionReturnType(parentQualifiedTypecheckContext, SourceTable.TableName, out origin);

            if (!newQualifiedTypecheckContext.ContainsTable(viewName))
            {
                newQualifiedTypecheckContext.AddFakeTable(viewName, ImmutableList<string>.Empty, ImmutableList<ImmutableDataColumnProperties>.Empty, ImmutableList<ColumnOrigin>.Empty, parentQualifiedTypecheckContext.GlobalMethodRegistry);
            }
            newQualifiedTypecheckContext.AddAdditionalFakeColumn(new QualifiedName(name, viewName), expressionType.DefaultProperties, origin);
            return expressionType;
        }
    }
}
