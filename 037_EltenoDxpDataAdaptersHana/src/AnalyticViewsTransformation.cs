/*
 * Rebuilds a SQL tree node by node and, for each query whose base table the adapter schema marks
 * as an analytic view, rewrites the select list so measures get a default aggregation and plain
 * expressions can sit beside aggregated ones. Execute runs the visitor, and each Visit override
 * leaves its rebuilt node on the inherited Stack. Visit(SqlQuery) records each query level on
 * queryInfoStack, copies the clauses, and then sorts the select items into measures, constants,
 * split aggregations and unaggregated expressions. It then picks one rewrite: a DUMMY-table query,
 * default aggregation only, a widened GROUP BY, or a two-level or joined query.
 */
using log4net;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access.Query.Visitors;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Elteno.Dxp.Data.Adapters.Hana
{
    /// <summary>
    /// This visitor is used to transform combinations of aggregated and non-aggregated measures 
    /// into valid sql, so that it is possible to have non-aggregated columns along side aggregated 
    /// measures. 
    /// 
    /// Each Sql query has the possibility to become a calculated measure. It can contain one or 
    /// more measure columns. The Select should not consist entirely of constants. If the select
    /// clause do not contain a column, then it is not possible to analyze it.
    /// 
    /// </summary>
    internal sealed class AnalyticViewsTransformation : CopyVisitor
    {
        /// <summary>
        /// Shared by every instance. The default-aggregation lookups write here when schema data is
        /// missing, and then return the column unaggregated rather than throw.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(AnalyticViewsTransformation));
        /// <summary>
        /// Holds the table and column schemas whose attributes decide analytic views, measures and
        /// default aggregations.
        /// </summary>
        private readonly AdapterDataSchema adapterSchema;
        /// <summary>
        /// Holds one QueryInfo for each query being visited, with the innermost on top. The column,
        /// table-name and DEFAULT handlers call Peek(), so they expect to run inside a query visit;
        /// on an empty stack Peek throws.
        /// </summary>
        private readonly Stack<QueryInfo> queryInfoStack = new Stack<QueryInfo>();

        /// <summary>
        /// Private, so instances come only from Execute, each with a fresh queryInfoStack.
        /// </summary>
        private AnalyticViewsTransformation(AdapterDataSchema adapterSchema)
        {
            this.adapterSchema = adapterSchema;
        }

        /// <summary>
        /// Executes the AnalyticViewsTransformation visitor.
        /// </summary>
        /// <param name="query">The query that should be transformed.</param>
        /// <param name="adapterSchema">The schema of the adapter, containing the simulated metadata.</param>
        /// <returns>The transformed SqlQuery.</returns>
        public static SqlQuery Execute(SqlTreeNode query, AdapterDataSchema adapterSchema)
        {
            // A new visitor per call keeps the query-level stack and the result stack from leaking
            // between transformations.
            var transformation = new AnalyticViewsTransformation(adapterSchema);
            query.Accept(transformation);
            // The cast expects the root to rebuild into a SqlQuery; any other root node throws
            // InvalidCastException here.
            return (SqlQuery)transformation.Result;
        }

        public override void Visit(SqlQuery query)
        {
            // The QueryInfo is created before the clauses are visited, so table and column visits
            // inside this query write into it.
            var queryInfo = new QueryInfo();
            if (queryInfoStack.Count > 0)
            {
                // Linking the new info to the enclosing query lets the parent's BaseTableName fall
                // back to this subquery's table when the parent reads from a subquery instead of a
                // named table.
                queryInfoStack.Peek().SubQueries.Add(queryInfo);
            }
            queryInfoStack.Push(queryInfo);


            // The clauses are copied first, so every rewrite below works on the copied query q,
            // with nested queries already transformed.
            SqlQuery q = VisitSqlQuery(query);

            // The pop happens before analysis, so nested queries seen later in the walk attach to
            // the correct parent. This info stays reachable through the parent's SubQueries.
            queryInfoStack.Pop();

            // The table named in this query's FROM, or else the first one found in its subqueries,
            // depth first.
            string tableName = queryInfo.BaseTableName;

            DataTableSchema tableSchema;
            // A table that is missing from the schema, or that is not tagged as an analytic view,
            // leaves the copied query as it is.
            if (!TryAnalyticView(tableName, out tableSchema))
            {
                Stack.Push(q);
                return;
            }

            // The sets use structural comparers, so equal expressions taken from different tree
            // instances are counted once.
            var columnsInSelectClause = new SortedSet<SqlColumnName>(new SqlColumnNameComparer());
            var expressionsInSelectClause = new SortedSet<SqlExpression>(new SqlExpressionComparer());
            var groupedColumns = new SortedSet<SqlExpression>(new SqlExpressionComparer());
            var referencedColumnNames = new SortedSet<SqlColumnName>(new SqlColumnNameComparer());

            // Collects every GROUP BY expression, plus the column names it uses. Unaggregated
            // select items are later checked against these expressions, and the names feed
            // HandleUnaggregatedSelectList.
            if (q.GroupByClause != null)
            {
                foreach (var expression in q.GroupByClause.Columns)
                {
                    groupedColumns.Add(expression.Expression);
                    var c = expression.Expression as SqlColumnName;
                    if (c != null)
                    {
                        columnsInSelectClause.Add(c);
                        referencedColumnNames.Add(c);
                    }
                    else
                    {
                        // A computed group-by expression such as YEAR(ORDER_DATE) contributes
                        // ORDER_DATE to referencedColumnNames below.
                        expressionsInSelectClause.Add(expression.Expression);

                        // Add all column names referenced in this expression to the referencedColumnNames 
                        // that could be visited in the SelectClause
                        var columnNames =
                            CollectColumnNamesVisitor.Collect(expression.Expression);
                        foreach (var columnName in columnNames)
                        {
                            referencedColumnNames.Add(columnName);
                        }
                    }
                }
            }

            // The alias found here qualifies the columns that TrySplit creates, so the outer query
            // can read the inner query's results.
            var colName = query.FromClause.TableReference as SqlTableNameReference;
            string innerTableAlias;
            if (colName != null)
            {
                // When no alias is given, the table name itself serves as the alias, so "FROM V"
                // yields V.
                innerTableAlias = String.IsNullOrWhiteSpace(colName.Alias) ? colName.TableName.Name : colName.Alias;
            }
            else
            {
                var table = query.FromClause.TableReference as SqlSubqueryTableReference;

                // In case the calculated cube was nested in other queries we will get a SqlSubqueryTableReference,
                // and should treat the alias as the inner table name instead.
                if (table != null)
                {
                    innerTableAlias = table.Alias;
                }
                else
                {
                    // FROM items other than a named table or a subquery, such as joins, get no
                    // rewrite.
                    Stack.Push(q);
                    return;
                }
            }

            // Records each select item's original index. Every rewrite rebuilds its select list
            // through a SortedDictionary keyed by these indexes, so output columns keep the user's
            // order.
            var positionsMap = new Dictionary<SqlColumnReference, int>();

            var measureColumns = new List<SqlColumnReference>();
            var constantColumns = new List<SqlColumnReference>();
            // Gathers the aggregations whose argument is a plain or cast column. Their count is
            // compared with aggregatedColumns below.
            var avgInTreeColumns = new List<SqlColumnReference>();

            // The columns in this dictionary are simple aggregations of measures such as SUM, AVG or MIN 
            // combined with non-aggregated columns or other measures. In other words, these are the simple ones that do not
            // have further aggregations invloved and that do not need to be split into additional columns
            var aggregatedColumns = new Dictionary<string, AggregatedColumnExpressionInfo>();
            var unaggregatedColumns = new List<SqlColumnReference>();

            // The chained list preserves the otiginal order of the expressions
            var unaggregatedInnerExpressions = new List<SqlExpression>();
            var unaggregatedOuterExpressions = new List<SqlExpression>();

            int position = 0;
            // Classifies each select item. Example: with REVENUE a measure, "SUM(REVENUE) * 2" is
            // a measure item, "1" is a constant, "MAX(PRICE)" splits into an aggregation, and
            // "REGION" stays unaggregated.
            foreach (var expr in q.SelectClause.Columns)
            {
                positionsMap[expr] = position++;
                var names = CollectColumnNamesVisitor.Collect(expr.Expression);
                // A single measure column anywhere in the expression makes the whole item a
                // measure, even if it also uses other columns or already has an aggregation.
                if (ContainsMeasure(tableName, names))
                {
                    measureColumns.Add(expr);
                }
                else if (names.Count == 0)
                {
                    constantColumns.Add(expr);
                }
                else
                {
                    if (IsSimpleAggregation(expr.Expression))
                    {
                        avgInTreeColumns.Add(expr);
                    }

                    SqlExpression outerExpression;
                    IDictionary<string, SqlExpression> innerExpressions;
                    // Example: alias Total over SUM(A*B) with inner alias T gives the inner map
                    // {Total: A*B} and the outer expression SUM(T.Total). A plain expression with
                    // no aggregation does not split.
                    var split =  SpiltOnAggregationVisitor.TrySplit(expr.Expression, expr.Alias, innerTableAlias, out outerExpression, out innerExpressions);

                    if (split)
                    {
                        // Entries are keyed by select alias, so a later item with the same alias
                        // replaces the earlier entry.
                        aggregatedColumns[expr.Alias] = new AggregatedColumnExpressionInfo(expr, outerExpression, innerExpressions);
                    }
                    else
                    {
                        unaggregatedColumns.Add(expr);
                    }

                    // Unaggregated items that already appear in GROUP BY go to the outer list. The
                    // rest go to the inner list and decide whether a rewrite is needed.
                    if (!split && groupedColumns.Contains(expr.Expression))
                    {
                        unaggregatedOuterExpressions.Add(expr.Expression);
                    }
                    else if (!split)
                    {
                        unaggregatedInnerExpressions.Add(expr.Expression);
                    }
                }
            }

            // Only constants, read from a named table. Ungrouped, this query is moved onto the
            // DUMMY table. Each item containing COUNT becomes a scalar subquery over the original
            // FROM and WHERE, so it still counts the view's rows. Example: "SELECT COUNT(*) AS N,
            // 'x' AS L FROM V" becomes "SELECT (SELECT COUNT(*) FROM V) AS N, 'x' AS L FROM
            // DUMMY".
            if (constantColumns.Count == q.SelectClause.Columns.Count
                && q.FromClause.TableReference is SqlTableNameReference)
            {
                if (q.GroupByClause != null)
                {
                    Stack.Push(q);
                    return;
                }
                var columns = new List<SqlColumnReference>(q.SelectClause.Columns.Count);
                foreach (var column in q.SelectClause.Columns)
                {
                    if (ContainsCountVisitor.Test(column.Expression))
                    {
                        var selectClause = SqlQueryFactory.CreateSelectClause(
                            new List<SqlColumnReference>(1) { SqlQueryFactory.CreateColumnReference(column.Expression) }, false);
                        SqlQuery subquery = SqlQueryFactory.CreateQuery(selectClause, q.FromClause, q.WhereClause,
                            q.GroupByClause, q.HavingClause, q.OrderByClause);
                        columns.Add(SqlQueryFactory.CreateAliasColumnReference(SqlQueryFactory.CreateSubquery(subquery), column.Alias));
                    }
                    else
                    {
                        columns.Add(column);
                    }
                }
                // The rebuilt list keeps DISTINCT and TOP. The new query drops WHERE, GROUP BY,
                // HAVING and ORDER BY, which survive only inside the COUNT subqueries.
                var selectList = SqlQueryFactory.CreateSelectClause(columns, q.SelectClause.Distinct, q.SelectClause.TopClause);

                var fromList =
                 SqlQueryFactory.CreateFromClause(
                     SqlQueryFactory.CreateTableNameReference(SqlQueryFactory.CreateTableName("DUMMY"), string.Empty));

                SqlQuery dummyTableQuery = SqlQueryFactory.CreateQuery(selectList, fromList, null, null, null, null);
                Stack.Push(dummyTableQuery);
                return;
            }

            // If there are no expressions that need to be rewritten then stop the processing and return the query
            if (unaggregatedColumns.Count == 0)
            {
                // Rebuilds the list in original order. Constants and split aggregations are kept
                // exactly as the user wrote them. Measures get default aggregation on their bare
                // column names, so with a sum-type REVENUE, "REVENUE" becomes "SUM(REVENUE)". All
                // other clauses are kept.
                var statements = new SortedDictionary<int, SqlColumnReference>();

                foreach (var constantColumn in constantColumns)
                {
                    statements[positionsMap[constantColumn]] = constantColumn;
                }

                foreach (AggregatedColumnExpressionInfo aggregatedColumnExpressionInfo in aggregatedColumns.Values)
                {
                    var reference = aggregatedColumnExpressionInfo.ColumnReference;
                    statements[positionsMap[reference]] = reference;
                }

                foreach (var measure in measureColumns)
                {
                    SqlColumnReference newColumn = SqlQueryFactory.CreateAliasColumnReference(SetDefaultAggregationVisitor.Execute(measure.Expression, tableSchema), measure.Alias);
                    statements[positionsMap[measure]] = newColumn;
                }

                q = SqlQueryFactory.CreateQuery(
                    SqlQueryFactory.CreateSelectClause(statements.Values.ToList(), q.SelectClause.Distinct,
                                                       q.SelectClause.TopClause), q.FromClause, q.WhereClause,
                    q.GroupByClause, q.HavingClause, q.OrderByClause, q.Parameters);
                Stack.Push(q);
                return;
            }

            // Check if it is possible to do calculated cubes
            if (aggregatedColumns.Count == 0)
            {            
                // Grouped with every unaggregated item in GROUP BY, or ungrouped, a query without
                // measures already mixes nothing and is kept. Without a GROUP BY, the outer list
                // is always empty, so that half of the test always holds.
                if (measureColumns.Count == 0 && 
                    (unaggregatedInnerExpressions.Count == 0 && q.GroupByClause != null || 
                     unaggregatedOuterExpressions.Count == 0 && q.GroupByClause == null))
                {
                    Stack.Push(q);
                    return;
                }

                // The group-by list passed here holds the unaggregated select items already
                // grouped, not the whole original GROUP BY.
                Stack.Push(HandleUnaggregatedSelectList(q, measureColumns, constantColumns, unaggregatedColumns, unaggregatedOuterExpressions, referencedColumnNames, tableName, positionsMap));
                return;
            }

            // Each simple aggregation also splits, so it lands in aggregatedColumns. Unequal
            // counts therefore mean some aggregation wraps more than a plain or cast column. A
            // rewrite follows when that is true or when some unaggregated item is not grouped.
            // Otherwise the copied query is already valid.
            if (unaggregatedInnerExpressions.Count != 0 || avgInTreeColumns.Count != aggregatedColumns.Count)
            {
                q = HandleAggregatedSelectList(q, measureColumns, constantColumns, aggregatedColumns, unaggregatedColumns,
                                               unaggregatedOuterExpressions,
                                               innerTableAlias, positionsMap);
            }

            Stack.Push(q);
        }

        public override void Visit(SqlColumnReference columnReference)
        {
            // Plain columns, and single casts of a column, are recorded below in the current
            // QueryInfo under their alias and their column name.
            SqlColumnName columnName = columnReference.Expression as SqlColumnName;
            if (columnName == null)
            {
                var function = columnReference.Expression as SqlSetFunctionCall;

                // A select item DEFAULT(col) becomes the column's default aggregation for this
                // query's base table, keeping the alias. Pushing here replaces the generic copy.
                if (function != null && function.Name.Equals("DEFAULT", StringComparison.OrdinalIgnoreCase))
                {
                    columnName = function.Parameter as SqlColumnName;
                    if (columnName != null)
                    {
                        // BaseTableName works here because VisitSqlQuery visits FROM before
                        // SELECT, so the table name is already set.
                        string tableName = queryInfoStack.Peek().BaseTableName;
                        Stack.Push(
                            SqlQueryFactory.CreateAliasColumnReference(SetDefaultAggregation(tableName, columnName, function.Distinct, function.ExpectedType), columnReference.Alias));
                        return;
                    }
                }

                var castExpression = columnReference.Expression as SqlCastExpression;
                columnName = castExpression == null ? null : castExpression.Expression as SqlColumnName;
            }
            if (columnName != null)
            {
                QueryInfo queryInfo = queryInfoStack.Peek();
                // A repeated alias or column name overwrites the earlier entry.
                queryInfo.AliasMap[columnReference.Alias] = columnName;
                queryInfo.Columns[columnName.ColumnName] = columnName;
            }
            base.Visit(columnReference);
        }

        public override void Visit(SqlTableNameReference tableNameReference)
        {
            // With several table references in one query, the last visited one sets TableName.
            queryInfoStack.Peek().TableName = tableNameReference.TableName.Name;
            base.Visit(tableNameReference);
        }

        public override void Visit(SqlFunctionCall sqlFunctionCall)
        {
            //this is temporary fix for Hana function SN which applies on subselects producing wrong results
            if ("SN".Equals(sqlFunctionCall.Name.ToUpperInvariant(), StringComparison.Ordinal))
            {
                var expressions = new List<SqlExpression>();
                foreach (SqlExpression param in sqlFunctionCall.Parameters)
                {
                    // Each argument is rebuilt by this visitor first, so nested rewrites have
                    // already happened when the first argument is tested.
                    param.Accept(this);
                    expressions.Add((SqlExpression)Stack.Pop());
                }
                // When the rebuilt first argument is a constant, the whole SN call collapses to
                // that constant. The call expects at least one argument, since indexing an empty
                // list throws.
                if (expressions[0] is SqlConstantValue constantValue)
                {
                    Stack.Push(constantValue);
                }
                else
                {
                    Stack.Push(SqlQueryFactory.CreateFunctionCall(sqlFunctionCall.Name, expressions, sqlFunctionCall.ExpectedType));
                }
            }
            else
            {
                base.Visit(sqlFunctionCall);
            }
        }

        public override void Visit(SqlSetFunctionCall sqlSetFunctionCall)
        {
            SqlExpression setFunctionParameter = null;
            // A parameterless set function such as COUNT(*) keeps a null parameter.
            if (sqlSetFunctionCall.Parameter != null)
            {
                // The argument is rebuilt first, so a nested SN call that collapsed to a constant
                // lets MIN or MAX drop below. Example: MIN(SN(5, X)) becomes 5.
                sqlSetFunctionCall.Parameter.Accept(this);
                setFunctionParameter = (SqlExpression)Stack.Pop();
            }

            string setFunctionName = sqlSetFunctionCall.Name.ToUpperInvariant();
            switch (setFunctionName)
            {
                // DEFAULT over a plain column becomes the aggregation from the base table's
                // metadata. DEFAULT over anything else falls through and is copied with its
                // DEFAULT name.
                case "DEFAULT":
                    var column = setFunctionParameter as SqlColumnName;
                    if (column != null)
                    {
                        string tableName = queryInfoStack.Peek().BaseTableName;
                        Stack.Push(SetDefaultAggregation(
                            tableName, column, sqlSetFunctionCall.Distinct,
                            sqlSetFunctionCall.ExpectedType));
                        return;
                    }
                    break;
                case "MAX":
                case "MIN":
                    // MAX or MIN over a constant argument is replaced by that constant alone.
                    var constExpression = setFunctionParameter as SqlConstantValue;
                    if (constExpression != null)
                    {
                        Stack.Push(constExpression);
                        return;
                    }
                    break;
            }

            // Every other case rebuilds the call with its original name, DISTINCT flag and type
            // around the rebuilt argument.
            Stack.Push(SqlQueryFactory.CreateSetFunctionCall(sqlSetFunctionCall.Name,
                setFunctionParameter, sqlSetFunctionCall.Distinct,
                sqlSetFunctionCall.ExpectedType));
        }

        /// <summary>
        /// Returns true for a set function over nothing, over a column, or over a chain of casts
        /// ending at a column. A cast around such a function also counts. Example: SUM(CAST(QTY AS
        /// INT)) and CAST(MAX(X) AS INT) are simple, but SUM(QTY*2) is not.
        /// </summary>
        private static bool IsSimpleAggregation(SqlExpression expression)
        {
            var functionCall = expression as SqlSetFunctionCall;
            if (functionCall != null)
            {
                // We cannot be 100% sure, so we assume a full row count aggregation when there is no expression
                if (functionCall.Parameter == null || functionCall.Parameter is SqlColumnName)
                {
                    return true;
                }
                var convert = functionCall.Parameter as SqlCastExpression;
                // Walks down nested casts only. Any other node inside the chain makes the result
                // false.
                while (convert != null)
                {
                    if (convert.Expression is SqlColumnName)
                    {
                        return true;
                    }
                    convert = convert.Expression as SqlCastExpression;
                }
                return false;
            }
            var castExpression = expression as SqlCastExpression;
            return castExpression != null && IsSimpleAggregation(castExpression.Expression);
        }

        /// <summary>
        /// Builds a two-level query. The inner query groups the view by the columns it needs and
        /// returns each aggregation's argument under a generated alias. The outer query applies the
        /// outer expressions over it, grouped by the grouped select items. It returns null when an
        /// unaggregated item is not among groupedColumns, because that cannot be done in one step.
        /// </summary>
        private static SqlQuery BuildCalculatedCubeQuery(SqlQuery query,
                                                  IEnumerable<KeyValuePair<string, AggregatedColumnExpressionInfo>>
                                                      aggregatedColumns,
                                                  IEnumerable<SqlColumnReference> unaggregatedColumns,
                                                  IEnumerable<SqlColumnReference> constantColumns,
                                                  IList<SqlExpression> groupedColumns, 
                                                  string tableAlias, IDictionary<SqlColumnReference, int> positionsMap)
        {
            // The grouped select items become the outer GROUP BY and are resolved against the
            // inner query's columns.
            var leftColumnReferences = groupedColumns.Select(SqlQueryFactory.CreateColumnReference).ToList();

            var checkedOuterExpressions = new SortedSet<SqlExpression>(groupedColumns, new SqlExpressionComparer());
            // The outer select list, keyed by original position.
            var innerStatements = new SortedDictionary<int, SqlColumnReference>();

            var innerStatementSet = new List<SqlColumnReference>();
            var innerGroupByColumns = new List<SqlColumnReference>();
            // Stops the same column or expression from being added twice to the inner GROUP BY.
            var innerVisitedExpressions = new SortedSet<SqlExpression>(new SqlExpressionComparer());

            // Add the constant columns at their original positions
            foreach (var constantColumn in constantColumns)
            {
                innerStatements[positionsMap[constantColumn]] = constantColumn;
            }

            foreach (var column in unaggregatedColumns)
            {
                SqlExpression expression = column.Expression;
                if (!groupedColumns.Contains(expression))
                {
                    //Cannot do it in one step
                    return null;
                }

                // The item goes unchanged into the outer select list. Each column it uses is
                // passed up from the inner query under its own name and grouped there.
                innerStatements[positionsMap[column]] = column;
                var names = CollectColumnNamesVisitor.Collect(expression);
                foreach (var name in names)
                {
                    if (!innerVisitedExpressions.Contains(name))
                    {
                        innerStatementSet.Add(SqlQueryFactory.CreateAliasColumnReference(name, name.ColumnName));
                        innerGroupByColumns.Add(SqlQueryFactory.CreateColumnReference(name));
                        innerVisitedExpressions.Add(name);
                    }
                }
            }


            // Example: with REGION grouped and MAX(PRICE) AS P over alias T, the inner query is
            // "SELECT REGION AS REGION, PRICE AS P ... GROUP BY REGION, PRICE". The outer query is
            // "SELECT REGION, MAX(T.P) AS P FROM (inner) T GROUP BY REGION".
            foreach (var keyValue in aggregatedColumns)
            {
                var columnAlias = keyValue.Key;
                SqlExpression selectExpression = keyValue.Value.OuterExpression;
                innerStatements[positionsMap[keyValue.Value.ColumnReference]] =
                    SqlQueryFactory.CreateAliasColumnReference(selectExpression, columnAlias);
                foreach (KeyValuePair<string, SqlExpression> innerStatement in keyValue.Value.InnerExpressions)
                {
                    string aliasColumnName = innerStatement.Key;
                    SqlExpression innerExpression = innerStatement.Value;

                    // We need to alias again to the same name as the calling table, which is same name as 
                    // the current position so we can feed it into left and right groupings.

                    innerStatementSet.Add(SqlQueryFactory.CreateAliasColumnReference(innerExpression, aliasColumnName));

                    // If we already found the same expression, then skip it
                    if (innerVisitedExpressions.Contains(innerExpression))
                    {
                        continue;
                    }

                    // If the expression is one of the grouped expressions, then use it directly as group by element
                    if (checkedOuterExpressions.Contains(innerExpression))
                    {
                        innerGroupByColumns.Add(SqlQueryFactory.CreateColumnReference(innerExpression));
                        innerVisitedExpressions.Add(innerExpression);
                    }
                    else
                    {
                        // A computed argument such as A*B is grouped by A and B, so the outer
                        // aggregation sees one row for each distinct pair of values.
                        var columnNames = CollectColumnNamesVisitor.Collect(innerExpression);

                        foreach (var columnName in columnNames)
                        {
                            // Add a group by only for the columns that has not alreay visited
                            if (!innerVisitedExpressions.Contains(columnName))
                            {
                                innerGroupByColumns.Add(SqlQueryFactory.CreateColumnReference(columnName));
                                innerVisitedExpressions.Add(columnName);
                            }
                        }
                    }
                }
            }

            // The inner query keeps FROM, WHERE, HAVING, ORDER BY, DISTINCT and TOP, and carries
            // no parameters.
            SqlQuery innerQuery = SqlQueryFactory.CreateQuery(
                SqlQueryFactory.CreateSelectClause(innerStatementSet, query.SelectClause.Distinct,
                                                   query.SelectClause.TopClause),
                query.FromClause, query.WhereClause, SqlQueryFactory.CreateGroupByClause(innerGroupByColumns),
                query.HavingClause,
                query.OrderByClause, null);

            // The outer query keeps DISTINCT but not TOP, has no WHERE, and is grouped only if
            // grouped items exist. Query parameters move to this level.
            return SqlQueryFactory.CreateQuery(
                SqlQueryFactory.CreateSelectClause(innerStatements.Values.ToList(), query.SelectClause.Distinct, null),
                SqlQueryFactory.CreateFromClause(
                    SqlQueryFactory.CreateSubqueryTableReference(
                        SqlQueryFactory.CreateSelectTableReference(innerQuery), tableAlias)),
                null, leftColumnReferences.Count == 0 ? null : SqlQueryFactory.CreateGroupByClause(leftColumnReferences), null, null, query.Parameters);
        }

        /// <summary>
        /// Chooses a column's aggregation from its MEASURE_AGGREGATOR code, falling back to its
        /// DEFAULT_AGGREGATION_TYPE text. Example: code "5" gives AVG(col). A non-numeric code with
        /// default type "MAX" gives MAX(col). When neither attribute helps, or the table is null,
        /// the column comes back unaggregated.
        /// </summary>
        private static SqlExpression SetDefaultAggregation(DataTableSchema tableSchema, SqlColumnName columnName,
             bool distinct, DataValueType expectedType)
        {
            DataColumnSchema columnSchema;

            // Lookup the column schema
            if (tableSchema == null || !tableSchema.Columns.TryGet(columnName.ColumnName, out columnSchema))
            {
                Logger.Error("Could not locate the column " + columnName.ColumnName + " in the table " +
                    columnName.TableName);
                return columnName;
            }

            // Lookup the Default Aggregation Type Attribute
            string defaultAggregationType;
            // A missing type becomes empty, so the checks below treat it like a blank value.
            if (!columnSchema.Attributes.TryGetValue("DEFAULT_AGGREGATION_TYPE", out defaultAggregationType))
            {
                defaultAggregationType = string.Empty;
            }

            // Lookup the MeasureAggregator Attribute
            string measureAggregatorString;
            int measureAggregatorValue;
            if (!columnSchema.Attributes.TryGetValue("MEASURE_AGGREGATOR", out measureAggregatorString)
                || !int.TryParse(measureAggregatorString, out measureAggregatorValue))
            {
                // A whitespace-only default type counts as missing here, so the column is returned
                // bare.
                if (string.IsNullOrWhiteSpace(defaultAggregationType))
                {
                    Logger.Error("The MeasureAggregator column attribute was either missing or not an int32");
                    return columnName;
                }
                Logger.Warn("The MeasureAggregator column attribute was either missing or not an int32. " +
                            "Using DefaultAggregationType: " + defaultAggregationType);
                // The default type's text is used as the function name exactly as stored.
                return SqlQueryFactory.CreateSetFunctionCall(
                    defaultAggregationType, columnName, distinct, expectedType);
            }

            // Calculate the Default Aggregation Function based on the MeasureAggregator Attribute
            string setFunction;
            switch (measureAggregatorValue)
            {
                case 1: // sum
                    setFunction = "SUM";
                    break;
                case 2: // count
                    setFunction = "COUNT";
                    break;
                case 3: // min
                    setFunction = "MIN";
                    break;
                case 4: // max
                    setFunction = "MAX";
                    break;
                case 5: // average
                    setFunction = "AVG";
                    break;
                case 6: // variance
                    setFunction = "VAR";
                    break;
                // For the values 0, 7 and 127 the default aggregation type is applied, falling
                // back to SUM.
                case 0:
                case 7:
                case 127:
                    // A blank default type ends as SUM. Example: code 7 with no
                    // DEFAULT_AGGREGATION_TYPE gives SUM(col).
                    setFunction = string.IsNullOrEmpty(defaultAggregationType) ? null : defaultAggregationType;
                    if (string.IsNullOrWhiteSpace(setFunction))
                    {
                        setFunction = "SUM";
                    }
                    Logger.Warn("The measure is either calculated or unknown (MeasureAggregator=" +
                                measureAggregatorValue + "). Using " + setFunction);
                    break;
                default:
                    // Any code outside 0–7 and 127 leaves the column unaggregated.
                    Logger.Error("Unknown MeasureAggregator " + measureAggregatorValue);
                    return columnName;
            }
            return SqlQueryFactory.CreateSetFunctionCall(setFunction, columnName, distinct, expectedType);
        }

        /// <summary>
        /// Adds measures to a split query. The calculated cube computes the split aggregations.
        /// When measures exist, a left subquery computes measures, constants and unaggregated items
        /// over the original FROM, grouped by the grouped items. A left outer join on the
        /// unaggregated aliases then combines both sides. If the cube cannot be built, the copied
        /// query is returned unchanged.
        /// </summary>
        private static SqlQuery HandleAggregatedSelectList(SqlQuery query,
                                                    IList<SqlColumnReference> measureColumns,
                                                    IList<SqlColumnReference> constantColumns,
                                                    IDictionary<string, AggregatedColumnExpressionInfo> aggregatedColumns,
                                                    IList<SqlColumnReference> unaggregatedColumns,
                                                    IList<SqlExpression> groupedColumns, string tableAlias,
                                                    IDictionary<SqlColumnReference, int> positionsMap)
        {
            // Constants go inside the cube only when there are no measures. Otherwise they are
            // read from the left side.
            var outerStatementSet = measureColumns.Count == 0 ? constantColumns : new List<SqlColumnReference>();

            SqlQuery calculatedCube = BuildCalculatedCubeQuery(
                query,
                aggregatedColumns,
                unaggregatedColumns,
                outerStatementSet, groupedColumns, tableAlias, positionsMap);

            if (calculatedCube == null)
            {
                return query;
            }

            if (measureColumns.Count == 0)
            {
                return calculatedCube;
            }

            // With tableAlias V, the two sides are named LV and RV.
            string leftTableAlias = "L" + tableAlias;
            string rightTableAlias = "R" + tableAlias;

            var innerColumns = new List<SqlColumnReference>(measureColumns);
            innerColumns.AddRange(constantColumns);
            innerColumns.AddRange(unaggregatedColumns);

            var leftColumnReferences = groupedColumns.Select(SqlQueryFactory.CreateColumnReference).ToList();

            SqlTableReference leftInnerTableReference = SqlQueryFactory.CreateSubqueryTableReference(
                SqlQueryFactory.CreateSelectTableReference(
                    SqlQueryFactory.CreateQuery(
                        SqlQueryFactory.CreateSelectClause(innerColumns, query.SelectClause.Distinct,
                                                           query.SelectClause.TopClause),
                        query.FromClause, query.WhereClause,
                        SqlQueryFactory.CreateGroupByClause(leftColumnReferences), query.HavingClause, query.OrderByClause, null)), leftTableAlias);

            SqlTableReference rightInnerTableReference =
                SqlQueryFactory.CreateSubqueryTableReference(SqlQueryFactory.CreateSelectTableReference(calculatedCube),
                                                             rightTableAlias);
            // ANDs one equality per unaggregated alias, as "LV.a = RV.a AND LV.b = RV.b". The only
            // caller reaches here with at least one unaggregated column, so the condition is not
            // null. Under SQL equality, NULL keys never match, so such rows get NULL for
            // right-side columns.
            SqlExpression joinExpression = null;

            // Cath the unaggregated columns & group by on the left tablereference and on the rightTableReferense
            foreach (var baseCol in unaggregatedColumns)
            {
                SqlColumnName leftColumnName = SqlQueryFactory.CreateQualifiedColumnName(leftTableAlias,
                                                                                         baseCol.Alias,
                                                                                         baseCol.Expression.ExpectedType,
                                                                                         null);
                SqlColumnName rightColumnName = SqlQueryFactory.CreateQualifiedColumnName(rightTableAlias,
                                                                                          baseCol.Alias,
                                                                                          baseCol.Expression.ExpectedType,
                                                                                          null);
                SqlExpression iterationExpression = SqlQueryFactory.CreateEqualsExpression(leftColumnName,
                                                                                           rightColumnName,
                                                                                           DataValueType.Bool);

                joinExpression = joinExpression == null ? iterationExpression : SqlQueryFactory.CreateAndExpression(joinExpression, iterationExpression, DataValueType.Bool);
            }

            SqlJoinOperation join = SqlQueryFactory.CreateLeftOuterJoin(leftInnerTableReference, rightInnerTableReference, joinExpression);

            // Create Left table expressions

            var combinedStatements = new SortedDictionary<int, SqlColumnReference>();
            // Measures, constants and unaggregated items are read from the left side by alias.
            // Split aggregations come from the right side, all placed at their original positions.
            foreach (var column in measureColumns)
            {
                combinedStatements[positionsMap[column]] =
                           SqlQueryFactory.CreateAliasColumnReference(
                               SqlQueryFactory.CreateQualifiedColumnName(leftTableAlias, column.Alias), column.Alias);
            }

            foreach (var column in constantColumns)
            {
                combinedStatements[positionsMap[column]] =
                           SqlQueryFactory.CreateAliasColumnReference(
                               SqlQueryFactory.CreateQualifiedColumnName(leftTableAlias, column.Alias), column.Alias);
            }

            // Create Both table expressions
            foreach (var column in unaggregatedColumns)
            {
                combinedStatements[positionsMap[column]] = 
                        SqlQueryFactory.CreateAliasColumnReference(
                    SqlQueryFactory.CreateQualifiedColumnName(leftTableAlias, column.Alias), column.Alias);
            }

            // Create Right table expressions
            foreach (var column in aggregatedColumns)
            {
                var columnAlias = column.Key;
                combinedStatements[positionsMap[column.Value.ColumnReference]] =
           SqlQueryFactory.CreateAliasColumnReference(
               SqlQueryFactory.CreateQualifiedColumnName(rightTableAlias, columnAlias), columnAlias);
            }

            SqlSelectClause outerSelectClause = SqlQueryFactory.CreateSelectClause(combinedStatements.Values.ToList(), query.SelectClause.Distinct,
                                                                                    query.SelectClause.TopClause);
            SqlFromClause outerFromClause = SqlQueryFactory.CreateFromClause(join);

            // The joined query has no WHERE, GROUP BY, HAVING or ORDER BY of its own, since these
            // were applied inside the left subquery. It keeps the parameters.
            return SqlQueryFactory.CreateQuery(outerSelectClause, outerFromClause, null, null, null, null, query.Parameters);
        }

        /// <summary>
        /// Pairs an original select item with what TrySplit produced. The outer expression reads
        /// generated aliases of the inner table, and the inner map gives each alias its argument
        /// expression.
        /// </summary>
        private class AggregatedColumnExpressionInfo
        {
            internal AggregatedColumnExpressionInfo(SqlColumnReference columnRef,
                                                  SqlExpression outerExpression,
                                                  IDictionary<string, SqlExpression> innerExpressions)
            {
                ColumnReference = columnRef;
                OuterExpression = outerExpression;
                InnerExpressions = innerExpressions;
            }

            internal SqlColumnReference ColumnReference { get; private set; }

            internal SqlExpression OuterExpression { get; private set; }

            internal IDictionary<string, SqlExpression> InnerExpressions { get; private set; }
        }

        /// <summary>
        /// Describes one query level while it is visited: its own FROM table, the columns and
        /// aliases seen in its select list, and the infos of the queries nested inside it.
        /// </summary>
        private class QueryInfo
        {
            internal QueryInfo()
            {
                AliasMap = new Dictionary<string, SqlColumnName>();
                Columns = new Dictionary<string, SqlColumnName>();
                SubQueries = new List<QueryInfo>();
            }

            internal Dictionary<string, SqlColumnName> AliasMap { get; private set; }

            internal Dictionary<string, SqlColumnName> Columns { get; private set; }

            /// <summary>
            /// Set by Visit(SqlTableNameReference) and read only through BaseTableName.
            /// </summary>
            internal string TableName { private get; set; }

            internal List<QueryInfo> SubQueries { get; private set; }

            internal string BaseTableName
            {
                get
                {
                    // Example: an outer query over a subquery on table V has a blank TableName, so
                    // it reports V from its first subquery with a non-blank base name. It yields
                    // null when no level names a table.
                    return string.IsNullOrWhiteSpace(TableName)
                               ? SubQueries.Select(queryInfo => queryInfo.BaseTableName).FirstOrDefault(
                                   baseTableName => !string.IsNullOrWhiteSpace(baseTableName))
                               : TableName;
                }
            }
        }

        /// <summary>
        /// Reports whether an expression contains a set function named COUNT in any letter case. It
        /// is used to move COUNT items into scalar subqueries for the DUMMY-table rewrite.
        /// </summary>
        private class ContainsCountVisitor : SqlQueryWalker
        {
            private bool countExists;

            private ContainsCountVisitor()
            {
            }

            public static bool Test(SqlExpression expression)
            {
                var visitor = new ContainsCountVisitor();
                expression.Accept(visitor);
                return visitor.countExists;
            }

            public override void Visit(SqlSetFunctionCall sqlSetFunctionCall)
            {
                countExists |= sqlSetFunctionCall.Name.Equals("COUNT", StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// This visitor splits an sql expression based on aggregations in two parts: 
        /// 1. Parameters to aggregated columns are moved down into a second visitor.
        /// 2. Expression in the tree is copied/pasted into the new tree.
        /// </summary>
        /// <remarks>
        /// The aggregated columns parameters are collected into the innerColumns dictionary 
        /// when the visitor is done.
        /// </remarks>
        private class SpiltOnAggregationVisitor : CopyVisitor
        {
            /// <summary>
            /// The select alias that generated inner names start from.
            /// </summary>
            private readonly string columnName;
            /// <summary>
            /// The inner table alias used to qualify every generated column.
            /// </summary>
            private readonly string tableName;

            /// <summary>
            /// Numbers the aggregations in one expression, so each gets a distinct inner alias.
            /// </summary>
            private int counter;
            /// <summary>
            /// Set by any subquery inside the expression. That item is then not split, and Result
            /// is not read.
            /// </summary>
            private bool failedSplit;
            private readonly Dictionary<string, SqlExpression> innerColumns = new Dictionary<string, SqlExpression>();

            private SpiltOnAggregationVisitor(string columnName, string innerTableName)
            {
                this.columnName = columnName;
                tableName = innerTableName;
            }

            public static bool TrySplit(SqlExpression expression,
                                        string columnName,
                                        string innerTableName,
                                        out SqlExpression outerExpression,
                                        out IDictionary<string, SqlExpression> innerColumns)
            {
                var visitor = new SpiltOnAggregationVisitor(columnName, innerTableName);
                expression.Accept(visitor);
                // A failed split returns no outputs, so the caller treats the item as
                // unaggregated.
                if (visitor.failedSplit)
                {
                    outerExpression = null;
                    innerColumns = null;
                    return false;
                }
                innerColumns = visitor.innerColumns;
                var exp = (SqlExpression)visitor.Result;

                // A split counts when the rebuilt expression is itself a set function or at least
                // one argument moved inward. A plain column or a plain function of columns returns
                // false.
                if (exp is SqlSetFunctionCall || visitor.innerColumns.Count != 0)
                {
                    outerExpression = exp;
                    return true;
                }
                
                outerExpression = null;
                return false;
            }

            public override void Visit(SqlQuery query)
            {
                // Pushes nothing. TrySplit returns before reading the stack once this flag is set.
                failedSplit = true;
            }

            public override void Visit(SqlSetFunctionCall sqlSetFunctionCall)
            {
                if (sqlSetFunctionCall.Parameter != null)
                {
                    sqlSetFunctionCall.Parameter.Accept(this);
                    var parameter = (SqlExpression)Stack.Pop();
                    // Example: alias M over SUM(A) - SUM(B) gives M for A and M_1 for B, so the
                    // outer expression becomes SUM(T.M) - SUM(T.M_1).
                    string name = counter == 0 ? columnName : string.Format(CultureInfo.InvariantCulture, "{0}_{1}", columnName, counter);
                    counter++;
                    innerColumns[name] = parameter;
                    var c = parameter as SqlColumnName;
                    // We need to give the qualified name a metadata if this is not a function call
                    var qualifiedName = SqlQueryFactory.CreateQualifiedColumnName(tableName, name, parameter.ExpectedType, c == null ? null : c.Metadata);
                    Stack.Push(SqlQueryFactory.CreateSetFunctionCall(sqlSetFunctionCall.Name,
                                                        qualifiedName,
                                                        sqlSetFunctionCall.Distinct,
                                                        sqlSetFunctionCall.ExpectedType));
                }
                else
                {
                    // A set function without an argument, such as COUNT(*), is copied as it is and
                    // adds no inner column.
                    base.Visit(sqlSetFunctionCall);
                }
            }
        }

        /// <summary>
        /// This visitor locates simple SqlColumnNames and replaces them with default aggregations.
        /// </summary>
        private class SetDefaultAggregationVisitor : CopyVisitor
        {
            private readonly DataTableSchema tableSchema;

            private SetDefaultAggregationVisitor(DataTableSchema tableSchema)
            {
                this.tableSchema = tableSchema;
            }

            public static SqlExpression Execute(SqlExpression expression, DataTableSchema tableSchema)
            {
                var visitor = new SetDefaultAggregationVisitor(tableSchema);
                expression.Accept(visitor);
                return (SqlExpression)visitor.Result;
            }

            public override void Visit(SqlColumnName columnName)
            {
                // DISTINCT is always false here. The column's own type becomes the expected type
                // of the aggregation.
                Stack.Push(SetDefaultAggregation(tableSchema, columnName, false,
                                                 columnName.ExpectedType));
            }

            public override void Visit(SqlSetFunctionCall sqlSetFunction)
            {
                // Do not dig into existing set functions
                Stack.Push(sqlSetFunction);
            }
        }

        /// <summary>
        /// This visitor locates all SqlColumnName objects in the visited object.
        /// </summary>
        private class CollectColumnNamesVisitor : SqlQueryWalker
        {
            /// <summary>
            /// Sorted with the structural comparer, so a column used several times appears once.
            /// </summary>
            private readonly SortedSet<SqlColumnName> columnNames =
                new SortedSet<SqlColumnName>(new SqlColumnNameComparer());

            private CollectColumnNamesVisitor()
            {
            }

            /// <summary>
            /// Each call uses a new visitor and returns its set, so results of separate calls never
            /// share state.
            /// </summary>
            public static SortedSet<SqlColumnName> Collect<T>(T node) where T : SqlTreeNode
            {
                var visitor = new CollectColumnNamesVisitor();
                node.Accept(visitor);
                return visitor.columnNames;
            }

            public override void Visit(SqlColumnName columnName)
            {
                columnNames.Add(columnName);
            }
        }

        private class SqlColumnNameComparer : IComparer<SqlColumnName>
        {
            /// <summary>
            /// Delegates to the nodes' structural comparison, so two separately built but identical
            /// columns compare as equal.
            /// </summary>
            public int Compare(SqlColumnName x, SqlColumnName y)
            {
                return x.StructuralCompareTo(y);
            }
        }

        private class SqlExpressionComparer : IComparer<SqlExpression>
        {
            /// <summary>
            /// The same structural ordering for whole expressions. It lets sorted sets detect a
            /// select item that matches a GROUP BY entry.
            /// </summary>
            public int Compare(SqlExpression x, SqlExpression y)
            {
                return x.StructuralCompareTo(y);
            }
        }

        #region additionalFunctions

        /// <summary>
        /// Accepts a table only if it exists in the schema and its IsAnalyticView attribute reads
        /// TRUE in any letter case. A value such as "1" is rejected.
        /// </summary>
        private bool TryAnalyticView(string tableName, out DataTableSchema tableSchema)
        {
            // Grab the schema of the table that is being queried
            if (!adapterSchema.DataSchema.Tables.TryGet(tableName, out tableSchema))
            {
                return false;
            }

            // Check if the table has been tagged as an Analytic View
            string isAnalyticView;
            return tableSchema.Attributes.TryGetValue("IsAnalyticView", out isAnalyticView)
                   && isAnalyticView.ToUpperInvariant() == "TRUE";
        }

        private bool ContainsMeasure(string tableName, IEnumerable<SqlColumnName> columnNames)
        {
            DataTableSchema tableSchema;
            // An unknown table has no measures, so its items never classify as measures.
            if (!adapterSchema.DataSchema.Tables.TryGet(tableName, out tableSchema))
            {
                return false;
            }

            // Returns on the first matching column, so the order of the names does not matter.
            foreach (var columnName in columnNames)
            {
                DataColumnSchema columnSchema;
                string entityType;
                // A column is a measure only when its EltenoCubeEntityType attribute reads
                // MEASURE, in any case; unknown columns are ignored.
                if (tableSchema.Columns.TryGet(columnName.ColumnName, out columnSchema) &&
                columnSchema.Attributes.TryGetValue("EltenoCubeEntityType", out entityType) &&
                 entityType.ToUpperInvariant() == "MEASURE")
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Resolves the table by name, then applies the schema-based lookup. An unknown table logs
        /// an error and leaves the column bare.
        /// </summary>
        private SqlExpression SetDefaultAggregation(string tableName, SqlColumnName columnName,
             bool distinct, DataValueType expectedType)
        {
            DataTableSchema tableSchema;

            // Grab the schema of the table that is being queried, in order to determine the default aggregation type
            if (adapterSchema.DataSchema.Tables.TryGet(tableName, out tableSchema))
            {
                return SetDefaultAggregation(tableSchema, columnName, distinct, expectedType);
            }
            Logger.Error("Could not locate the the table " + tableName);
            return columnName;
        }

        /// <summary>
        /// Copies a query clause by clause. FROM goes first, so its table name and any subquery
        /// infos exist before SELECT reads BaseTableName. Each Accept leaves exactly one node,
        /// popped at once. Missing optional clauses stay null. Parameters are always visited and
        /// must be present.
        /// </summary>
        private SqlQuery VisitSqlQuery(SqlQuery query)
        {
            query.FromClause.Accept(this);
            var fromClause = (SqlFromClause)Stack.Pop();
            query.SelectClause.Accept(this);
            var selectClause = (SqlSelectClause)Stack.Pop();
            SqlWhereClause whereClause;
            if (query.WhereClause != null)
            {
                query.WhereClause.Accept(this);
                whereClause = (SqlWhereClause)Stack.Pop();
            }
            else
                whereClause = null;
            SqlGroupByClause groupByClause;
            if (query.GroupByClause != null)
            {
                query.GroupByClause.Accept(this);
                groupByClause = (SqlGroupByClause)Stack.Pop();
            }
            else
                groupByClause = null;
            SqlHavingClause havingClause;
            if (query.HavingClause != null)
            {
                query.HavingClause.Accept(this);
                havingClause = (SqlHavingClause)Stack.Pop();
            }
            else
                havingClause = null;
            SqlOrderByClause orderByClause;
            if (query.OrderByClause != null)
            {
                query.OrderByClause.Accept(this);
                orderByClause = (SqlOrderByClause)Stack.Pop();
            }
            else
                orderByClause = null;
            query.Parameters.Accept(this);
            var parameters = (SqlParameterCollection)Stack.Pop();

            return SqlQueryFactory.CreateQuery(selectClause, fromClause, whereClause, groupByClause, havingClause, orderByClause, parameters);
        }

        /// <summary>
        /// Rewrites the query so that unaggregated columns can be combined with measures:
        /// the measures get their default aggregation, and the unaggregated columns (or the
        /// column names they reference, when they are not grouped already) are added to the group by.
        /// </summary>
        /// <param name="query">Base Query</param>
        /// <param name="measureColumns">Measure Columns</param>
        /// <param name="constantColumns">Constant Columns</param>
        /// <param name="unaggregatedColumns">Unaggregated Columns</param>
        /// <param name="groupedColumns">Group By Columns</param>
        /// <param name="groupedColumnNames">Grouped Column Names</param>
        /// <param name="tableName">Table Name</param>
        /// <param name="positionsMap">Mapping between constants and their positions in the SelectClause</param>
        /// <returns>An updated query</returns>
        private SqlQuery HandleUnaggregatedSelectList(SqlQuery query, 
            IEnumerable<SqlColumnReference> measureColumns,
            IEnumerable<SqlColumnReference> constantColumns,
            IEnumerable<SqlColumnReference> unaggregatedColumns,
            IList<SqlExpression> groupedColumns, 
            ICollection<SqlColumnName> groupedColumnNames, 
            string tableName, 
            IDictionary<SqlColumnReference, int> positionsMap)
        {
            // The new GROUP BY starts from the unaggregated select items that were already
            // grouped. It is built only from this list and replaces the original clause.
            var leftColumnReferences = groupedColumns.Select(SqlQueryFactory.CreateColumnReference).ToList();

            var checkedOuterExpressions = new SortedSet<SqlExpression>(groupedColumns, new SqlExpressionComparer());

            DataTableSchema tableSchema;
            // An unknown table leaves the copied query unchanged.
            if (!adapterSchema.DataSchema.Tables.TryGet(tableName, out tableSchema))
            {
                Logger.Error("Could not locate the the table " + tableName);
                return query;
            }

            var newColumns = new SortedDictionary<int, SqlColumnReference>();

            // The original constant columns and their positions
            foreach (var constantColumn in constantColumns)
            {
                newColumns[positionsMap[constantColumn]] = constantColumn;
            }
            foreach (var measure in measureColumns)
            {
                SqlColumnReference newColumn = SqlQueryFactory.CreateAliasColumnReference(SetDefaultAggregationVisitor.Execute(measure.Expression, tableSchema), measure.Alias);
                newColumns[positionsMap[measure]] = newColumn;
            }
            // True when no unaggregated item was grouped, which covers a query with no GROUP BY.
            // Example: "SELECT REGION, REVENUE FROM V" becomes "SELECT REGION, SUM(REVENUE) FROM V
            // GROUP BY REGION".
            bool usingDummyTable = groupedColumns.Count == 0;
            foreach (var column in unaggregatedColumns)
            {
                newColumns[positionsMap[column]] = column;
                if (usingDummyTable)
                {
                    leftColumnReferences.Add(SqlQueryFactory.CreateColumnReference(column.Expression));
                }
                else if (!checkedOuterExpressions.Contains(column.Expression))
                {
                    SortedSet<SqlColumnName> names = CollectColumnNamesVisitor.Collect(column.Expression);
                    foreach (var name in names)
                    {
                        if (!groupedColumnNames.Contains(name))
                        {
                            leftColumnReferences.Add(SqlQueryFactory.CreateColumnReference(name));
                        }
                    }
                }
            }

            // An empty group-by list yields no GROUP BY clause. Select order follows the original
            // positions.
            return SqlQueryFactory.CreateQuery(
                    SqlQueryFactory.CreateSelectClause(newColumns.Values.ToList(), query.SelectClause.Distinct,
                                                       query.SelectClause.TopClause), query.FromClause,
                                                       query.WhereClause,
                                                       leftColumnReferences.Count == 0 ? null : SqlQueryFactory.CreateGroupByClause(leftColumnReferences), query.HavingClause,
                                                       query.OrderByClause, query.Parameters);
        }
        #endregion
    }
}
