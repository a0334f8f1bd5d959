/*
 * Rewrites a SQL query tree so that a query selecting from a subquery over one plain table becomes
 * a single query over that table. Visit copies each query and drops a WHERE that is literally
 * true. When the FROM is such a subquery, Visit calls TryFlatten and keeps the copy whenever
 * TryFlatten returns null. TryFlatten records the inner select columns by alias. It rewrites the
 * outer select list, WHERE, GROUP BY and ORDER BY through the nested visitors, so each alias
 * becomes its inner definition and each inner table name becomes the subquery alias. It then
 * builds the new query over the inner table under that alias. The flag chosen by the entry point
 * limits what may be placed into GROUP BY.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Query.Visitors
{
    /// <summary>
    /// Translates data using an inner query in an SQL expression so that the query becomes 'flattened' - i.e. so that it (entirely or partly) only refers
    /// to one relation.
    ///
    /// This method is useful for databases that do not yet support subqueries, and for finding any structural errors in a query.
    /// </summary>
    [DataAccessApi]
    public sealed class UnnestSqlQueryTransformation : CopyVisitor
    {
        /// <summary>
        /// True for Unnest and false for UnnestAggressive. When true, GROUP BY names may only be
        /// replaced by plain column names, and an inner computed column used in the outer GROUP BY
        /// stops flattening.
        /// </summary>
        private readonly bool allowOnlyAliasesInGroupBy;

        public static SqlQuery Unnest(SqlQuery query)
        {
            // Each call uses a new instance, so no state carries over between queries.
            var t = new UnnestSqlQueryTransformation();
            return t.Transform(query);
        }

        /// <summary>
        /// Unnests the specified query. The quotes "aggressively" - that is, means that it generates "GROUP BY 1+1"-style queries.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <returns></returns>
        public static SqlQuery UnnestAggressive(SqlQuery query)
        {
            // Passing false lets GROUP BY names be replaced by any inner expression. For example,
            // an inner "a+1 AS x" grouped on x by the outer query yields a GROUP BY on the renamed
            // a+1.
            var t = new UnnestSqlQueryTransformation(false);
            return t.Transform(query);
        }

        public override void Visit(SqlQuery query)
        {
            // base.Visit leaves the copied query on Stack; it is popped, possibly replaced, and
            // pushed back, so the stack ends with one query just as after base.Visit.
            base.Visit(query);
            var r = (SqlQuery)Stack.Pop();

            // A WHERE TRUE is dropped by rebuilding the query without it; truth values that are
            // false or null are kept.
            if (r.WhereClause != null && ShouldWhereClauseBeRemoved(r.WhereClause))
            {
                r = SqlQueryFactory.CreateQuery(r.SelectClause, r.FromClause, null, r.GroupByClause, r.HavingClause, r.OrderByClause, r.Parameters);
            }
            // Only a FROM that is a subquery reference wrapping a SqlSelectTableReference is
            // considered; any other FROM is pushed as copied.
            var q = r.FromClause.TableReference as SqlSubqueryTableReference;

            if (q != null)
            {
                var st = q.Subquery as SqlSelectTableReference;
                if (st != null)
                {
                    var subQuery = st.Query;

                    var innerAlias = q.Alias;
                    // The inner FROM is cast to SqlTableNameReference, so any other kind of inner
                    // FROM arrives as null and TryFlatten declines it.
                    var flattened = TryFlatten(r, subQuery, subQuery.FromClause.TableReference as SqlTableNameReference, innerAlias);

                    if (flattened != null)
                    {
                        r = flattened;
                    }
                }
            }
            Stack.Push(r);
        }

        private UnnestSqlQueryTransformation(bool allowOnlyAliasesInGroupBy)
        {
            this.allowOnlyAliasesInGroupBy = allowOnlyAliasesInGroupBy;
        }

        private UnnestSqlQueryTransformation()
            : this(true)
        {
        }

        /// <summary>
        /// Maps both the inner table's alias (when non-empty) and its name to the subquery alias
        /// and applies that map to each inner expression. For example, inner "FROM t AS a" under
        /// alias s turns a.x and t.x into s.x; the dictionary keys stay the inner select aliases.
        /// </summary>
        private static Dictionary<string, SqlExpression> CreateRenamedVersionsOfInnerSelectClauseExpressions(SqlTableNameReference innerTable, string innerQueryAlias,
                                                                                                     Dictionary<string, SqlExpression> innerSelectClauseExpressionDict)
        {
            var replaceDict = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(innerTable.Alias))
            {
                replaceDict[innerTable.Alias] = innerQueryAlias;
            }
            replaceDict[innerTable.TableName.Name] = innerQueryAlias;
            var visitor = new NameSubstitutionVisitor(replaceDict, null, true);

            Dictionary<string, SqlExpression> innerSelectClauseExpressionDictWithRenamedRefs = innerSelectClauseExpressionDict.ToDictionary(kvp => kvp.Key, kvp => visitor.Substitute(kvp.Value));
            return innerSelectClauseExpressionDictWithRenamedRefs;
        }

        private static SqlGroupByClause ConvertOuterGroupByClause(SqlGroupByClause originalClause, Dictionary<string, SqlExpression> columnSubstitutionsDict, bool onlyAllowReplaceWithColumnNames)
        {
            // Column names in GROUP BY that match a key are replaced with that key's expression;
            // the flag decides whether non-column expressions may replace them.
            var replacementVisitor = new ReplaceReferencesWithExpressions(columnSubstitutionsDict, onlyAllowReplaceWithColumnNames);
            var transformedClause = replacementVisitor.TransformGroupBy(originalClause);
            return transformedClause;
        }

        private static bool ShouldWhereClauseBeRemoved(SqlWhereClause whereClause)
        {
            // Only a SqlTruthValue whose Value is true qualifies; a null Value counts as false, so
            // the clause stays.
            var trueClause = whereClause.Expression as SqlTruthValue;
            if (trueClause != null)
            {
                return trueClause.Value ?? false;
            }
            return false;
        }

        /// <summary>
        /// Both the alias (if non-empty) and the table name point to the substitution; when the
        /// alias equals the table name, the second assignment simply overwrites the first.
        /// </summary>
        private static Dictionary<string, string> CreateTableNameSubstitutions(SqlTableNameReference tableReferenceToReplace, string substitution)
        {
            var substitutions = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(tableReferenceToReplace.Alias))
            {
                substitutions[tableReferenceToReplace.Alias] = substitution;
            }
            substitutions[tableReferenceToReplace.TableName.Name] = substitution;
            return substitutions;
        }

        private SqlQuery Transform(SqlQuery input)
        {
            // Accepting the visitor runs Visit(SqlQuery) on the root, and Result is read back as
            // the rewritten query.
            input.Accept(this);
            return (SqlQuery)Result;
        }

        private static bool TryGetColumnName(SqlColumnReference columnRef, out SqlColumnName columnName)
        {
            columnName = columnRef.Expression as SqlColumnName;
            return columnName != null;
        }

        private static bool IsTransformableFunction(SqlColumnReference columnRef)
        {
            var setFunctionCall = columnRef.Expression as SqlSetFunctionCall;
            if (setFunctionCall != null)
            {
                var s = setFunctionCall.Parameters;
                // && binds tighter than ||, so this accepts one plain column argument, e.g.
                // SUM(x), or a parameterless call named exactly "COUNT" (case-sensitive). SUM(x+1)
                // or a two-argument call is not transformable.
                return s.Count == 1 && s[0] is SqlColumnName || (s.Count == 0 && setFunctionCall.Name == "COUNT");
            }
            return false;
        }

        private SqlQuery TryFlatten(SqlQuery outerQuery, SqlQuery innerQuery, SqlTableNameReference innerTable,
                                          string innerQueryAlias)
        {
            // Each early null return leaves the query nested: a non-table inner FROM, differing
            // DISTINCT, GROUP BY on both levels, or HAVING on either level.
            if (innerTable == null)
            {
                return null;
            }

            if (outerQuery.SelectClause.Distinct != innerQuery.SelectClause.Distinct)
            {
                return null;
            }

            if (outerQuery.GroupByClause != null && innerQuery.GroupByClause != null)
            {
                return null;
            }

            if (outerQuery.HavingClause != null || innerQuery.HavingClause != null)
            {
                return null;
            }

            // Names of columns used by the outer GROUP BY, without table qualifiers; the set stays
            // empty when there is no outer GROUP BY.
            ISet<string> groupByColumnNames = new SortedSet<string>();
            if (outerQuery.GroupByClause != null)
            {
                groupByColumnNames = ColumnNamesFinder.FindNames(outerQuery.GroupByClause);
            }
            var innerTableNameSubstitutions = CreateTableNameSubstitutions(innerTable, innerQueryAlias);
            var innerExpressionSubstitution = new NameSubstitutionVisitor(innerTableNameSubstitutions, null, true);

            // Alias to physical column name.
            var innerPhysicalColumnNamesDict = new Dictionary<string, SqlColumnName>();
            var innerConstantExpressionsDict = new Dictionary<string, SqlExpression>();
            var innerExpressionsDict = new Dictionary<string, SqlExpression>();

            var substitutedInnerExpressionsDict = new Dictionary<string, SqlExpression>();

            // Sorts the inner select columns by alias. Plain columns go to
            // innerPhysicalColumnNamesDict and other expressions to innerExpressionsDict. Every
            // column, with its table names renamed, also goes to substitutedInnerExpressionsDict.
            // A repeated alias overwrites the earlier entry.
            foreach (var columnRef in innerQuery.SelectClause.Columns)
            {
                SqlColumnName expressionAsColumnName;
                if (!TryGetColumnName(columnRef, out expressionAsColumnName))
                {
                    // An inner computed column whose alias the outer query groups on blocks
                    // flattening unless aggressive mode is on.
                    if (groupByColumnNames.Contains(columnRef.Alias))
                    {
                        if (allowOnlyAliasesInGroupBy && !(columnRef.Expression is SqlColumnName))
                        {
                            return null;
                        }
                    }
                    innerExpressionsDict[columnRef.Alias] = columnRef.Expression;
                }
                else
                {
                    innerPhysicalColumnNamesDict[columnRef.Alias] = expressionAsColumnName;
                }
                substitutedInnerExpressionsDict[columnRef.Alias] = innerExpressionSubstitution.Substitute(columnRef.Expression);
            }




            var outerPhysicalColumnNamesDict = new Dictionary<string, SqlColumnName>();
            // Inner computed expressions with table references renamed to the subquery alias,
            // pasted into outer aggregate arguments by funcParameterReplacer.
            var renamedInnerExpressionsDict = CreateRenamedVersionsOfInnerSelectClauseExpressions(innerTable, innerQueryAlias, innerExpressionsDict);
            var funcParameterReplacer = new ReplaceFunctionParameter(innerPhysicalColumnNamesDict, innerConstantExpressionsDict,
                                                                                                     renamedInnerExpressionsDict, innerQueryAlias);
            var refs = new List<SqlColumnReference>(outerQuery.SelectClause.Columns.Count);
            ReplaceInnerAliasWithItsDefinition innerAliasReplacer = null;

            // Each outer select column is rewritten in terms of the inner table and keeps its
            // outer alias; one column that cannot be mapped abandons the whole flattening.
            foreach (var columnRef in outerQuery.SelectClause.Columns)
            {
                SqlColumnName expressionAsColumnName;
                if (TryGetColumnName(columnRef, out expressionAsColumnName))
                {
                    outerPhysicalColumnNamesDict[columnRef.Alias] = expressionAsColumnName;
                    SqlColumnName innerColumnName;
                    // Lookup uses only the column's name, not its table qualifier, because outer
                    // columns name inner aliases. For example, inner "t.amount AS amt" under alias
                    // s with outer "amt AS total" yields "s.amount AS total".
                    if (innerPhysicalColumnNamesDict.TryGetValue(expressionAsColumnName.ColumnName, out innerColumnName))
                    {
                        var reference = SqlQueryFactory.CreateAliasColumnReference(
                                                                                   SqlQueryFactory.CreateQualifiedColumnName(innerQueryAlias, innerColumnName.ColumnName, innerColumnName.ExpectedType, innerColumnName.Metadata),
                                                                                   columnRef.Alias);
                        refs.Add(reference);
                        continue;
                    }
                    SqlExpression val;
                    if (innerConstantExpressionsDict.TryGetValue(expressionAsColumnName.ColumnName, out val))
                    {
                        var reference = SqlQueryFactory.CreateAliasColumnReference(val, columnRef.Alias);
                        refs.Add(reference);
                        continue;
                    }
                    if (innerExpressionsDict.TryGetValue(expressionAsColumnName.ColumnName, out val))
                    {
                        val = innerExpressionSubstitution.Substitute(val);
                        var reference = SqlQueryFactory.CreateAliasColumnReference(val, columnRef.Alias);
                        refs.Add(reference);
                        continue;
                    }
                    // A plain outer column that names no inner alias cannot be resolved, so
                    // flattening is abandoned.
                    return null;
                }
                if (IsTransformableFunction(columnRef))
                {
                    // Rewrites the aggregate's argument from inner alias to inner definition. An
                    // argument naming no inner alias throws ArgumentException from
                    // ReplaceFunctionParameter, which is not caught here.
                    columnRef.Expression.Accept(funcParameterReplacer);
                    var newFunction = (SqlSetFunctionCall)funcParameterReplacer.Result;
                    // An argument replaced by an inner expression containing a subquery would put
                    // a subquery inside an aggregate, so flattening stops.
                    if (SubQueryExists.In(newFunction))
                    {
                        return null;
                    }
                    var reference = SqlQueryFactory.CreateAliasColumnReference(newFunction, columnRef.Alias);
                    refs.Add(reference);
                }
                else
                {
                    // Created once and reused across columns; its failure flag is never reset, and
                    // a failure returns from TryFlatten at once.
                    if (innerAliasReplacer == null)
                    {
                        innerAliasReplacer = new ReplaceInnerAliasWithItsDefinition(innerPhysicalColumnNamesDict,
                                                                                    innerConstantExpressionsDict,
                                                                                    innerExpressionsDict, innerExpressionSubstitution);
                    }
                    AddOuterGroupBySubstitutions.AddSubstitutions(columnRef.Expression, innerPhysicalColumnNamesDict, substitutedInnerExpressionsDict);
                    // Null means a column name in the expression had no inner mapping, or an
                    // aggregate would have received a subquery.
                    var replacedExpression = innerAliasReplacer.DoReplace(columnRef.Expression);
                    if (replacedExpression == null)
                    {
                        return null;
                    }
                    refs.Add(SqlQueryFactory.CreateAliasColumnReference(replacedExpression, columnRef.Alias));
                }
            }

            var selectClause = SqlQueryFactory.CreateSelectClause(refs, outerQuery.SelectClause.Distinct,
                                                                                        outerQuery.SelectClause.TopClause);

            // The new FROM is the inner table under the subquery alias, the name every rewritten
            // reference now uses.
            var fromClause = SqlQueryFactory.CreateFromClause(SqlQueryFactory.CreateTableNameReference(innerTable.TableName, innerQueryAlias));
            SqlWhereClause outerWhereClause = null;
            if (outerQuery.WhereClause != null)
            {
                // Outer WHERE columns are mapped to inner definitions. Unmapped names are kept
                // instead of failing, and inner table names are requalified with the subquery
                // alias.
                var replacer = new WhereClauseAliasReplacement(innerTableNameSubstitutions, innerPhysicalColumnNamesDict, innerConstantExpressionsDict,
                                                                                  innerExpressionsDict);
                outerWhereClause = SqlQueryFactory.CreateWhereClause(replacer.DoReplace(outerQuery.WhereClause.Expression));
            }
            SqlWhereClause whereClause;
            if (innerQuery.WhereClause == null)
            {
                whereClause = outerWhereClause;
            }
            else
            {
                var replacer = new WhereClauseAliasReplacement(innerTableNameSubstitutions, innerPhysicalColumnNamesDict, innerConstantExpressionsDict,
                                                                                  innerExpressionsDict);
                var innerWhereClauseExpression = replacer.DoReplace(innerQuery.WhereClause.Expression);
                if (innerWhereClauseExpression == null)
                {
                    // 'internal' columns in where-clause prevent us from unnesting.
                    return null;
                }
                if (outerWhereClause != null)
                {
                    // Both filters are kept by joining them with AND, outer condition first.
                    innerWhereClauseExpression = SqlQueryFactory.CreateAndExpression(outerWhereClause.Expression, innerWhereClauseExpression, DataValueType.Bool);
                }
                whereClause = SqlQueryFactory.CreateWhereClause(innerWhereClauseExpression);
            }
            SqlGroupByClause groupByClause;
            if (outerQuery.GroupByClause != null)
            {
                // At most one GROUP BY exists at this point. The outer one has its inner aliases
                // replaced by the renamed inner definitions; the inner one only gets its table
                // names renamed.
                groupByClause = ConvertOuterGroupByClause(outerQuery.GroupByClause, substitutedInnerExpressionsDict, allowOnlyAliasesInGroupBy);
            }
            else
            {
                if (innerQuery.GroupByClause != null)
                {
                    groupByClause = innerExpressionSubstitution.Substitute(innerQuery.GroupByClause);
                }
                else
                {
                    groupByClause = null;
                }
            }
            SqlOrderByClause orderByClause;
            if (outerQuery.OrderByClause != null)
            {
                // The outer ORDER BY is reused as is, so it may refer only to outer select
                // aliases; anything else throws InvalidOperationException instead of returning
                // null.
                orderByClause = outerQuery.OrderByClause;
                var outerAliases = new HashSet<string>(outerQuery.SelectClause.Columns.Select(c => c.Alias));
                var illegalColumns = orderByClause.OrderedColumns.Select(c => c.Column).Where(c => !outerAliases.Contains(c)).ToList();
                if (illegalColumns.Count > 0)
                {
                    throw ExceptionHelper.InvalidOperation("OrderBy clause referes to non-aliases: {0}",
                                                           string.Join(",", illegalColumns));
                }
            }
            else if (innerQuery.OrderByClause != null)
            {
                // Reverse map from the inner alias each outer plain column reads to its outer
                // alias. In the example above, an inner ORDER BY amt becomes ORDER BY total; when
                // two outer columns read the same alias, the later one wins.
                var m = new Dictionary<string, string>();
                foreach (var kvp in outerPhysicalColumnNamesDict)
                {
                    m[kvp.Value.ColumnName] = kvp.Key;
                }
                var usTranslator = new NameSubstitutionVisitor(null, m, true);
                orderByClause = usTranslator.Substitute(innerQuery.OrderByClause);
            }
            else
            {
                orderByClause = null;
            }
            // HAVING is always null because a HAVING on either level stopped flattening earlier;
            // parameters come from the outer query.
            return SqlQueryFactory.CreateQuery(selectClause, fromClause, whereClause, groupByClause, null,
                                               orderByClause, outerQuery.Parameters);
        }

        /// <summary>
        /// Rebuilds a set function call with each argument mapped from inner alias to inner
        /// definition; only the call node itself is overridden, so deeper nodes are not visited.
        /// </summary>
        private class ReplaceFunctionParameter : CopyVisitor
        {
            /// <summary>
            /// The subquery alias used to qualify physical column arguments.
            /// </summary>
            private readonly string tableName;
            private readonly Dictionary<string, SqlColumnName> columnNamesDict;
            private readonly Dictionary<string, SqlExpression> constantExpressionsDict;
            private readonly Dictionary<string, SqlExpression> expressionsDict;

            internal ReplaceFunctionParameter(Dictionary<string, SqlColumnName> columnNamesDict, Dictionary<string, SqlExpression> constantExpressionsDict,
                                              Dictionary<string, SqlExpression> expressionsDict, string tableName)
            {
                this.columnNamesDict = columnNamesDict;
                this.constantExpressionsDict = constantExpressionsDict;
                this.expressionsDict = expressionsDict;
                this.tableName = tableName;
            }

            public override void Visit(SqlSetFunctionCall sqlSetFunctionCall)
            {
                var name = sqlSetFunctionCall.Name;
                var pList = new List<SqlExpression>();
                foreach (var p in sqlSetFunctionCall.Parameters)
                {
                    // A non-column argument becomes null in the new call; the caller passes only
                    // calls whose arguments are plain columns or that have none.
                    pList.Add(FixParameter(p as SqlColumnName));
                }

                Stack.Push(SqlQueryFactory.CreateMultipleArgumentSetFunctionCall(name, pList, sqlSetFunctionCall.Distinct, sqlSetFunctionCall.ExpectedType));
            }

            private SqlExpression FixParameter(SqlColumnName oldColumnName)
            {
                if (oldColumnName == null)
                {
                    return null;
                }
                SqlColumnName columnName;
                // Lookup order is physical column (qualified with the subquery alias), then inner
                // computed expression, then constant; the first hit wins.
                if (columnNamesDict.TryGetValue(oldColumnName.ColumnName, out columnName))
                {
                    return
                        SqlQueryFactory.CreateQualifiedColumnName(tableName, columnName.ColumnName, columnName.ExpectedType, columnName.Metadata);
                }
                SqlExpression val;
                if (expressionsDict != null && expressionsDict.TryGetValue(oldColumnName.ColumnName, out val))
                {
                    return val;
                }
                if (constantExpressionsDict != null && constantExpressionsDict.TryGetValue(oldColumnName.ColumnName, out val))
                {
                    return val;
                }
                // Reached when the outer aggregate names a column that the inner select does not
                // expose.
                throw new ArgumentException(string.Format(CultureInfo.CurrentCulture,
                                                      "Could not locate entry for {0}",
                                                      oldColumnName.ColumnName), "oldColumnName");
            }
        }

        /// <summary>
        /// Copies a GROUP BY clause while swapping column names for expressions taken from
        /// expressionsDict.
        /// </summary>
        private class ReplaceReferencesWithExpressions : CopyVisitor
        {
            private readonly Dictionary<string, SqlExpression> expressionsDict;
            private readonly bool onlyAllowReplaceWithColumnNames;

            internal ReplaceReferencesWithExpressions(Dictionary<string, SqlExpression> expressionsDict,
                                                      bool onlyAllowReplaceWithColumnNames)
            {
                this.expressionsDict = expressionsDict;
                this.onlyAllowReplaceWithColumnNames = onlyAllowReplaceWithColumnNames;
            }

            /// <summary>
            /// A column reference whose expression is a listed column name is replaced whatever
            /// onlyAllowReplaceWithColumnNames says, and the new reference is built from the
            /// expression alone.
            /// </summary>
            public override void Visit(SqlColumnReference columnReference)
            {
                var handled = false;
                var columnName = columnReference.Expression as SqlColumnName;
                if (columnName != null)
                {
                    var n = columnName.ColumnName;
                    SqlExpression expression;
                    if (expressionsDict.TryGetValue(n, out expression))
                    {
                        handled = true;
                        var reference = SqlQueryFactory.CreateColumnReference(expression);
                        Stack.Push(reference);
                    }
                }
                if (!handled)
                {
                    base.Visit(columnReference);
                }
            }


            public override void Visit(SqlColumnName columnName)
            {
                var handled = false;
                SqlExpression resultExpression;
                if (expressionsDict.TryGetValue(columnName.ColumnName, out resultExpression))
                {
                    // With the flag set, only column-to-column replacements are made; for example,
                    // x mapped to a+1 is then left as x.
                    if (resultExpression is SqlColumnName || !onlyAllowReplaceWithColumnNames)
                    {
                        handled = true;
                        Stack.Push(resultExpression);
                    }
                }
                if (!handled)
                {
                    base.Visit(columnName);
                }
            }

            public SqlGroupByClause TransformGroupBy(SqlGroupByClause groupByClause)
            {
                // Visit is called directly instead of through Accept, and the copied clause is
                // popped off Stack.
                Visit(groupByClause);
                return (SqlGroupByClause)Stack.Pop();
            }
        }

        /// <summary>
        /// For each column name in an expression that is a key of columnNamesDict, records that
        /// reference's own table qualifier joined to the physical column name. An alias already
        /// present is never overwritten, so the first entry wins.
        /// </summary>
        private class AddOuterGroupBySubstitutions : SqlQueryWalker
        {
            private readonly Dictionary<string, SqlExpression> outerGroupBySubstitutions;

            // Mapping from inner alias to physical column name. Used to map columns in the outer group by clause to columns in the inner expression.
            private readonly Dictionary<string, SqlColumnName> columnNamesDict;

            private AddOuterGroupBySubstitutions(Dictionary<string, SqlColumnName> columnNamesDict, Dictionary<string, SqlExpression> outerGroupBySubstitutions)
            {
                this.columnNamesDict = columnNamesDict;
                this.outerGroupBySubstitutions = outerGroupBySubstitutions;
            }

            public override void Visit(SqlColumnName columnName)
            {
                SqlColumnName physicalColumnName;
                var alias = columnName.ColumnName;
                if (columnNamesDict.TryGetValue(alias, out physicalColumnName))
                {
                    // Note that if we find a physical name match, that column may have a different name in the inner query. I.e. the physical column foo may be called 
                    // IB_A.foo in the outer select/group by clause term 'abc', and IB_C.bar in the inner select/group by clause term 'xyz'. Hence, we cannot leave
                    // IB_A.foo unchanged - we have to substitute this expression with IB_C.bar
                    if (!outerGroupBySubstitutions.ContainsKey(alias))
                    {
                        outerGroupBySubstitutions[alias] = SqlQueryFactory.CreateQualifiedColumnName(columnName.TableName, physicalColumnName.ColumnName, physicalColumnName.ExpectedType, physicalColumnName.Metadata);
                    }
                }
            }

            /// <summary>
            /// Static entry point: the walk writes into the caller's dictionary and returns
            /// nothing.
            /// </summary>
            internal static void AddSubstitutions(SqlExpression expression,
                                                                    Dictionary<string, SqlColumnName> columnNamesDict, Dictionary<string, SqlExpression> outerGroupBySubstitutions)
            {
                var g = new AddOuterGroupBySubstitutions(columnNamesDict, outerGroupBySubstitutions);
                expression.Accept(g);
            }
        }

        /// <summary>
        /// Shared alias replacement for select expressions and WHERE clauses. It copies an
        /// expression and turns each inner alias into its inner definition, leaving names inside
        /// nested subqueries alone. Names it cannot map are reported through
        /// NoInnerQueryMappingFound.
        /// </summary>
        private abstract class AbstractReplaceInnerAliasWithItsDefinition : CopyVisitor
        {
            private readonly NameSubstitutionVisitor innerExpressionSubstitution;
            // Mapping from inner alias to physical column name. Used to map columns in the outer group by clause to columns in the inner expression.
            private readonly Dictionary<string, SqlColumnName> columnNamesDict;
            private readonly Dictionary<string, SqlExpression> constantExpressionsDict;
            private readonly Dictionary<string, SqlExpression> expressionsDict;

            protected AbstractReplaceInnerAliasWithItsDefinition(Dictionary<string, SqlColumnName> columnNamesDict, Dictionary<string, SqlExpression> constantExpressionsDict,
                                                     Dictionary<string, SqlExpression> expressionsDict, NameSubstitutionVisitor innerExpressionSubstitution = null)
            {
                this.columnNamesDict = columnNamesDict;
                this.constantExpressionsDict = constantExpressionsDict;
                this.expressionsDict = expressionsDict;
                this.innerExpressionSubstitution = innerExpressionSubstitution;
            }

            /// <summary>
            /// Depth counters raised around nested queries and set function calls, so
            /// Visit(SqlColumnName) knows whether a name sits inside one.
            /// </summary>
            private int QueryNesting { get; set; }
            private int SetFunctionCallNesting { get; set; }

            public override void Visit(SqlQuery query)
            {
                QueryNesting++;
                base.Visit(query);
                QueryNesting--;
            }

            public override void Visit(SqlSetFunctionCall sqlSetFunctionCall)
            {
                SetFunctionCallNesting++;
                base.Visit(sqlSetFunctionCall);
                SetFunctionCallNesting--;
            }

            public override void Visit(SqlColumnName columnName)
            {
                // Names inside a nested query belong to that query, so they are copied unchanged.
                if (IsInsideNestedQuery())
                {
                    base.Visit(columnName);
                    return;
                }
                SqlColumnName physicalColumnName;
                var alias = columnName.ColumnName;
                if (columnNamesDict.TryGetValue(alias, out physicalColumnName))
                {
                    // Keeps the reference's own table qualifier and swaps in the physical column
                    // name; for example, s.amt becomes s.amount.
                    Stack.Push(SqlQueryFactory.CreateQualifiedColumnName(columnName.TableName, physicalColumnName.ColumnName, physicalColumnName.ExpectedType, physicalColumnName.Metadata));
                }
                else
                {
                    SqlExpression ex;
                    if (constantExpressionsDict.TryGetValue(alias, out ex))
                    {
                        Stack.Push(ex);
                    }
                    else
                    {
                        if (expressionsDict.TryGetValue(alias, out ex))
                        {
                            // Substitute aggregating functions containing a subquery. This new Level of Detail expression are not allowed in analytic/calculated columns.
                            if (IsInsideSetFunctionCall() && SubQueryExists.In(ex))
                            {
                                // The name is kept and failure is reported, so a subquery never
                                // ends up inside an aggregate argument.
                                Stack.Push(columnName);
                                NoInnerQueryMappingFound();
                                return;
                            }

                            // Null for WhereClauseAliasReplacement, which therefore pushes inner
                            // expressions without table renaming.
                            if (innerExpressionSubstitution != null)
                            {
                                ex = innerExpressionSubstitution.Substitute(ex);
                            }
                            Stack.Push(ex);
                        }
                        else
                        {
                            // Unknown names stay as they are; each subclass decides whether that
                            // counts as failure.
                            Stack.Push(columnName);
                            NoInnerQueryMappingFound();
                        }
                    }
                }
            }

            protected bool IsInsideNestedQuery()
            {
                return QueryNesting > 0;
            }

            private bool IsInsideSetFunctionCall()
            {
                return SetFunctionCallNesting > 0;
            }

            protected abstract void NoInnerQueryMappingFound();
        }

        /// <summary>
        /// Alias replacement for select expressions, in which any unmapped name makes DoReplace
        /// return null.
        /// </summary>
        private class ReplaceInnerAliasWithItsDefinition : AbstractReplaceInnerAliasWithItsDefinition
        {
            internal ReplaceInnerAliasWithItsDefinition(Dictionary<string, SqlColumnName> columnNamesDict, Dictionary<string, SqlExpression> constantExpressionsDict,
                                                        Dictionary<string, SqlExpression> expressionsDict, NameSubstitutionVisitor innerExpressionSubstitution) :
                base(columnNamesDict, constantExpressionsDict, expressionsDict, innerExpressionSubstitution)
            {
                // Successful starts true and only ever moves to false; it is not reset between
                // DoReplace calls.
                Successful = true;
            }

            private bool Successful { get; set; }

            internal SqlExpression DoReplace(SqlExpression expression)
            {
                expression.Accept(this);
                if (!Successful)
                {
                    return null;
                }
                return (SqlExpression)Result;
            }

            protected override void NoInnerQueryMappingFound()
            {
                Successful = false;
            }
        }

        /// <summary>
        /// Alias replacement for WHERE clauses that tolerates unknown names and afterwards
        /// requalifies inner table names to the subquery alias.
        /// </summary>
        private class WhereClauseAliasReplacement : AbstractReplaceInnerAliasWithItsDefinition
        {
            private readonly Dictionary<string, string> tableNamesDict;


            internal WhereClauseAliasReplacement(Dictionary<string, string> tableNamesDict, Dictionary<string, SqlColumnName> columnNamesDict, Dictionary<string, SqlExpression> constantExpressionsDict,
                                                 Dictionary<string, SqlExpression> expressionsDict) :
                base(columnNamesDict, constantExpressionsDict, expressionsDict)
            {
                this.tableNamesDict = tableNamesDict;
            }

            public override void Visit(SqlColumnName columnName)
            {
                // base.Visit pushes the mapped expression, which is then inspected on top of
                // Stack.
                base.Visit(columnName);
                if (IsInsideNestedQuery())
                {
                    return;
                }
                string newTableName;
                var newColumnName = Stack.Peek() as SqlColumnName;
                // Only a resulting plain column whose table name is the inner table name or alias
                // gets requalified. For example, t.status becomes s.status, while s.amount
                // produced from an alias mapping stays as it is.
                if (newColumnName != null && tableNamesDict.TryGetValue(newColumnName.TableName, out newTableName))
                {
                    Stack.Pop();
                    Stack.Push(SqlQueryFactory.CreateQualifiedColumnName(newTableName, newColumnName.ColumnName, newColumnName.ExpectedType, newColumnName.Metadata));
                }
            }

            internal SqlExpression DoReplace(SqlExpression expression)
            {
                expression.Accept(this);
                return (SqlExpression)Result;
            }

            /// <summary>
            /// Unmapped names are kept and may still be requalified in Visit, so nothing is
            /// recorded.
            /// </summary>
            protected override void NoInnerQueryMappingFound()
            {
                // Do nothing.
            }
        }

        /// <summary>
        /// Reports whether any nested query appears in an expression; Visit(SqlQuery) sets the flag
        /// without walking further, since one hit is enough.
        /// </summary>
        private class SubQueryExists : SqlQueryWalker
        {
            private bool containsSubquery;

            public override void Visit(SqlQuery query)
            {
                containsSubquery = true;
            }

            internal static bool In(SqlExpression expression)
            {
                var existsVisitor = new SubQueryExists();
                expression.Accept(existsVisitor);
                return existsVisitor.containsSubquery;
            }
        }

        /// <summary>
        /// Collects the unqualified names of all column names under a node into a sorted set, so
        /// duplicates collapse into one entry.
        /// </summary>
        private class ColumnNamesFinder : SqlQueryWalker
        {
            private readonly ISet<string> columnNames = new SortedSet<string>();

            public override void Visit(SqlColumnName sqlColumnName)
            {
                columnNames.Add(sqlColumnName.ColumnName);
            }

            internal static ISet<string> FindNames(SqlTreeNode node)
            {
                var f = new ColumnNamesFinder();
                node.Accept(f);
                return f.columnNames;
            }
        }
    }
}
