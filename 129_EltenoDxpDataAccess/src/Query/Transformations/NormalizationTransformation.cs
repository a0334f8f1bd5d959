using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Access.Query.Visitors;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Query.Transformations
{
    /// <summary>
    /// Normalizes the query so that its column aliases are deterministic.
    /// </summary>
    internal static class NormalizationTransformation
    {
        /// <summary>
        /// Convenience overload that sorts both the select- and group by-clauses, so that queries
        /// differing only in column order normalize to the same text.
        /// </summary>
        public static SqlQuery Apply(SqlQuery query, out Dictionary<string, string> aliases)
        {
            return Apply(query, true, true, out aliases);
        }

        /// <summary>
        /// Normalizes a <c>SqlQuery</c>. Typically used for making the query comparable to a cached query.
        /// Changes the aliases of the columns occurring in select- and group by-clauses to be deterministic and creates a mapping from the original aliases to the new, normalized aliases.
        /// The normalized query is recursively created, and each newly created subquery will have aliases named <c>Column_0_x</c>.
        /// </summary>
        /// <param name="query">The query to normalize</param>
        /// <param name="sortSelect">True if the select-clause should be sorted</param>
        /// <param name="sortGroupBy">True if the group by-clause should be sorted</param>
        /// <param name="aliases">The mapping from the original aliases to the new, normalized aliases</param>
        /// <returns>The normalized <c>SqlQuery</c></returns>
        public static SqlQuery Apply(SqlQuery query, bool sortSelect, bool sortGroupBy, out Dictionary<string, string> aliases)
        {
            Dictionary<string, SqlColumnName> columnAliases;
            // Starts at nesting level 1 with an empty position, so the outermost select columns
            // are named Column_1_1, Column_1_2 and so on.
            var normalizedQuery = Apply(query, sortSelect, sortGroupBy, 1, string.Empty, out columnAliases);
            aliases = new Dictionary<string, string>();
            // Only the column name is exposed to callers; the "$Dummy" table qualifier and
            // expected type used during recursion are dropped here.
            foreach (KeyValuePair<string, SqlColumnName> alias in columnAliases)
            {
                aliases.Add(alias.Key, alias.Value.ColumnName);
            }

            return normalizedQuery;
        }

        private class SqlTreeNodeComparer<T> : IComparer<T> where T : SqlTreeNode
        {
            public int Compare(T lhs, T rhs)
            {
                // Nodes are ordered by their formatted SQL text with an ordinal comparison, so the
                // order does not depend on culture and equal text gives equal order.
                SqlQueryFormatter formatter = new SqlQueryFormatter();
                return StringComparer.Ordinal.Compare(formatter.DoFormat(lhs), formatter.DoFormat(rhs));
            }
        }

        /// <summary>
        /// Normalizes a <c>SqlQuery</c>. Recursively called method to produce a query were all the column aliases are deterministic.
        /// Changes the aliases of the columns occurring in select- and group by-clauses to be deterministic and creates a mapping from the original aliases to the new, normalized aliases.
        /// Each newly created subquery will have aliases named "Column_{position}{nestingLevel}_{index}", where position is one of the letters "L", "R" and "".
        /// Except for the base query FROM clause, which have an empty position, the positions L and R represents the left and right parts of join and union operations.
        /// </summary>
        /// <param name="query">The query to normalize</param>
        /// <param name="sortSelect">True if the select-clause should be sorted</param>
        /// <param name="sortGroupBy">True if the group by-clause should be sorted</param>
        /// <param name="nestingLevel">The nesting level of the query, i.e. the subquery depth</param>
        /// <param name="position">The subquery position</param>
        /// <param name="aliases">The mapping from the original aliases to the new, normalized aliases</param>
        /// <returns>The normalized <c>SqlQuery</c></returns>
        private static SqlQuery Apply(SqlQuery query, bool sortSelect, bool sortGroupBy, int nestingLevel, string position, out Dictionary<string, SqlColumnName> aliases)
        {
            // The FROM clause is normalized first because its visitor collects the subquery
            // aliases that the expression visitor below needs to rewrite column references. The
            // FROM visitor always gets an empty position; the position of this query applies only
            // to its own select aliases.
            var fromClauseVisitor = new FromClauseVisitor(sortSelect, sortGroupBy, nestingLevel + 1, string.Empty);
            query.FromClause.Accept(fromClauseVisitor);
            var normalizedFromClause = (SqlFromClause)fromClauseVisitor.Result;

            // Select, group by, where and having all share the aliases produced by the FROM
            // clause, so a subquery column is renamed the same way in every clause.
            var expressionVisitor = new ExpressionVisitor(sortSelect, sortGroupBy, nestingLevel + 1, position, fromClauseVisitor.Aliases);

            var normalizedSelectClause = Visit(expressionVisitor, query.SelectClause);
            var normalizedGroupByClause = Visit(expressionVisitor, query.GroupByClause);
            var normalizedWhereClause = Visit(expressionVisitor, query.WhereClause);
            var normalizedHavingClause = Visit(expressionVisitor, query.HavingClause);

            // The index counts every select column, aliased or not, so a column keeps its numbered
            // slot even when it has no alias. For example, with columns (a AS x, b, c AS y) at
            // level 1 the aliases become Column_1_1 and Column_1_3.
            int index = 1;
            aliases = new Dictionary<string, SqlColumnName>();

            #region Select Clause
            var normalizedSelectColumns = new List<SqlColumnReference>();
            // Sorting happens after the expressions are rewritten, so the order depends on the
            // normalized text rather than the original aliases.
            foreach (var selectColumn in sortSelect ? SortNodes(normalizedSelectClause.Columns) : normalizedSelectClause.Columns)
            {
                // Example: position "L", nesting level 2, index 3 gives "Column_L2_3".
                string internalAlias = Localization.FormatInvariant("Column_{0}{1}_{2}", position ?? string.Empty, nestingLevel, index);
                index++;

                // Columns without an alias are kept as they are and get no entry in the alias
                // mapping.
                if (string.IsNullOrEmpty(selectColumn.Alias))
                {
                    normalizedSelectColumns.Add(selectColumn);
                }
                else
                {
                    normalizedSelectColumns.Add(SqlQueryFactory.CreateAliasColumnReference(selectColumn.Expression, internalAlias));
                    // The "$Dummy" table name is only a placeholder; callers that use the mapping
                    // requalify the name with the real subquery alias. A duplicate original alias
                    // makes Add throw an ArgumentException.
                    aliases.Add(selectColumn.Alias, SqlQueryFactory.CreateQualifiedColumnName("$Dummy", internalAlias, selectColumn.Expression.ExpectedType) );
                }
            }

            // Distinct and TOP are taken from the original query, since normalization only renames
            // and reorders columns.
            SqlSelectClause sqlSelectClause = SqlQueryFactory.CreateSelectClause(normalizedSelectColumns, query.SelectClause.Distinct,
                                                                                 query.SelectClause.TopClause);
            #endregion SELECT

            #region Group By Clause
            SqlGroupByClause normalizedGroupByClauseResult = null;
            if (normalizedGroupByClause != null)
            {
                normalizedGroupByClauseResult =
                    SqlQueryFactory.CreateGroupByClause(sortGroupBy ? SortNodes(normalizedGroupByClause.Columns) : normalizedGroupByClause.Columns);
            }
            #endregion GROUP BY

            #region Order By Clause
            SqlOrderByClause normalizedOrderByClause = null;
            // ORDER BY may refer to select aliases, so those references must follow the renaming
            // or they would point at aliases that no longer exist.
            if (query.OrderByClause != null)
            {
                // Normalize Order By columns to match changed select column aliases 
                var normalizedOrderBySpecifications = new List<SqlOrderBySpecification>();
                foreach (var orderBySpecification in query.OrderByClause.OrderedColumns)
                {
                    SqlColumnName normalized;
                    // The lookup is by alias only; ORDER BY entries that are not select aliases
                    // are copied unchanged.
                    if (aliases.TryGetValue(orderBySpecification.Column, out normalized))
                    {
                        normalizedOrderBySpecifications.Add(
                            SqlQueryFactory.CreateOrderBySpecification(normalized.ColumnName, orderBySpecification.SortOrder));
                    }
                    else
                    {
                        normalizedOrderBySpecifications.Add(orderBySpecification);
                    }
                }

                normalizedOrderByClause = SqlQueryFactory.CreateOrderByClause(normalizedOrderBySpecifications);
            }

            #endregion ORDER BY

            return SqlQueryFactory.CreateQuery(sqlSelectClause, normalizedFromClause, normalizedWhereClause,
                                               normalizedGroupByClauseResult, normalizedHavingClause,
                                               normalizedOrderByClause, query.Parameters);
        }

        /// <summary>
        /// Returns null for an absent optional clause instead of visiting it, so where, group by
        /// and having may be missing.
        /// </summary>
        private static T Visit<T>(CopyVisitor visitor, T node) where T : SqlTreeNode
        {
            if (node == null)
            {
                return null;
            }

            node.Accept(visitor);
            return (T)visitor.Result;
        }

        /// <summary>
        /// Sorts a collection of SqlExpressions by first converting them to their query representation.
        /// </summary>
        private static IList<T> SortNodes<T>(IEnumerable<T> nodes) where T : SqlTreeNode
        {
            // Copies into a new list so the source collection is never reordered.
            var sortedNodes = new List<T>(nodes);
            sortedNodes.Sort(new SqlTreeNodeComparer<T>());
            return sortedNodes;
        }

        /// <inheritdoc />
        /// <summary>
        /// A visitor used to normalize the <c>FromClause</c> tree.
        /// Stores the normalized aliases in <c>Aliases</c>, keyed by a tuple where Item1 is the table name and Item2 is the column name.
        /// The result is a <c>SqlFromClause</c>.
        /// </summary>
        private class FromClauseVisitor : CopyVisitor
        {
            private readonly bool sortSelect;
            private readonly bool sortGroupBy;
            private readonly int nestingLevel;
            private readonly string position;

            public FromClauseVisitor(bool sortSelect, bool sortGroupBy, int nestingLevel, string position)
            {
                this.sortSelect = sortSelect;
                this.sortGroupBy = sortGroupBy;
                this.nestingLevel = nestingLevel;
                this.position = position;
                Aliases = new Dictionary<Tuple<string, string>, SqlColumnName>();
            }

            public Dictionary<Tuple<string, string>, SqlColumnName> Aliases { get; private set; }

            /// <summary>
            /// Select table references are expected only inside a subquery table reference, which
            /// is handled in the overload below; reaching one directly is treated as an invalid
            /// tree.
            /// </summary>
            public override void Visit(SqlSelectTableReference selectSubquery)
            {
                // A SqlSelectTableReference should always be expanded into a SqlSubqueryTableReference
                throw new InvalidOperationException();
            }

            /// <summary>
            /// A bare query is not a valid FROM item, so it is rejected.
            /// </summary>
            public override void Visit(SqlQuery query)
            {
                throw new InvalidOperationException();
            }

            public override void Visit(SqlSubqueryTableReference subqueryTableReference)
            {
                var selectTableReference = subqueryTableReference.Subquery as SqlSelectTableReference;
                if (selectTableReference != null)
                {
                    // Normalize subquery while adding aliases to the subquery table reference
                    string subqueryName = subqueryTableReference.Alias;

                    Dictionary<string, SqlColumnName> subqueryResultAliases;
                    // The subquery is normalized with this visitor's level and position, which the
                    // caller has already set one deeper than the enclosing query.
                    SqlQuery normalizedSubquery = Apply(selectTableReference.Query, sortSelect, sortGroupBy, nestingLevel, position, out subqueryResultAliases);

                    Stack.Push(
                        SqlQueryFactory.CreateSubqueryTableReference(
                            SqlQueryFactory.CreateSelectTableReference(normalizedSubquery), subqueryName));

                    // Add the aliases from the subquery with the subquery table reference as the key
                    foreach (KeyValuePair<string, SqlColumnName> pair in subqueryResultAliases)
                    {
                        // Keys pair the subquery alias with the original column alias, which
                        // matches how qualified column names are looked up later. Two subqueries
                        // with the same alias and column would make Add throw.
                        Aliases.Add(Tuple.Create<string, string>( subqueryName, pair.Key), SqlQueryFactory.CreateQualifiedColumnName(subqueryName, pair.Value.ColumnName, pair.Value.ExpectedType));
                    }
                }
                else
                {
                    base.Visit(subqueryTableReference);
                }
            }

            public override void Visit(SqlInnerJoinOperation innerJoinOperation)
            {
                SqlTableReference left, right;
                SqlExpression condition;
                HandleJoin(innerJoinOperation, out left, out right, out condition);

                // Join nodes have special handling of nested queries so we don't get endless recursion
                Stack.Push(SqlQueryFactory.CreateInnerJoin(left, right, condition));
            }

            public override void Visit(SqlLeftOuterJoinOperation leftOuterJoinOperation)
            {
                SqlTableReference left, right;
                SqlExpression condition;
                HandleJoin(leftOuterJoinOperation, out left, out right, out condition);

                // Join nodes have special handling of nested queries so we don't get endless recursion
                Stack.Push(SqlQueryFactory.CreateLeftOuterJoin(left, right, condition));
            }

            public override void Visit(SqlRightOuterJoinOperation rightOuterJoinOperation)
            {
                SqlTableReference left, right;
                SqlExpression condition;
                HandleJoin(rightOuterJoinOperation, out left, out right, out condition);

                // Join nodes have special handling of nested queries so we don't get endless recursion
                Stack.Push(SqlQueryFactory.CreateRightOuterJoin(left, right, condition));
            }

            public override void Visit(SqlFullOuterJoinOperation fullOuterJoinOperation)
            {
                SqlTableReference left, right;
                SqlExpression condition;
                HandleJoin(fullOuterJoinOperation, out left, out right, out condition);

                // Join nodes have special handling of nested queries so we don't get endless recursion
                Stack.Push(SqlQueryFactory.CreateFullOuterJoin(left, right, condition));
            }

            public override void Visit(SqlCrossJoinOperation crossJoinOperation)
            {
                SqlTableReference left, right;
                SqlExpression condition;
                HandleJoin(crossJoinOperation, out left, out right, out condition);

                // Join nodes have special handling of nested queries so we don't get endless recursion
                Stack.Push(SqlQueryFactory.CreateCrossJoin(left, right, condition));
            }

            public override void Visit(SqlUnionOperation sqlUnionOperation)
            {
                // Each side of a union gets its own visitor so the two sides are numbered with "L"
                // and "R" and never produce the same internal alias.
                var leftVisitor = new FromClauseVisitor(sortSelect, sortGroupBy, nestingLevel, "L");
                sqlUnionOperation.Left.Accept(leftVisitor);
                var left = (SqlTableReference)leftVisitor.Result;

                var rightVisitor = new FromClauseVisitor(sortSelect, sortGroupBy, nestingLevel, "R");
                sqlUnionOperation.Right.Accept(rightVisitor);
                var right = (SqlTableReference)rightVisitor.Result;

                SqlCorrespondingOnSpecification correspondingSpecification = null;
                if (sqlUnionOperation.CorrespondingSpecification != null)
                {
                    var normalizedCorrespondingColumns = new List<SqlCorrespondingColumnSpecification>(sqlUnionOperation.CorrespondingSpecification.CorrespondingColumns.Count);
                    int index = 1;
                    foreach (var correspondingColumn in sqlUnionOperation.CorrespondingSpecification.CorrespondingColumns)
                    {
                        SqlColumnName normalizedColumnName;
                        // A corresponding column is looked up by its qualified name on the side it
                        // belongs to; if no alias was recorded the original column name is kept.
                        var normalizedColumnName1 = leftVisitor.Aliases.TryGetValue(Tuple.Create(correspondingColumn.FirstColumnName.TableName, correspondingColumn.FirstColumnName.ColumnName), out normalizedColumnName) ? normalizedColumnName : correspondingColumn.FirstColumnName;
                        var normalizedColumnName2 = rightVisitor.Aliases.TryGetValue(Tuple.Create(correspondingColumn.SecondColumnName.TableName, correspondingColumn.SecondColumnName.ColumnName), out normalizedColumnName) ? normalizedColumnName : correspondingColumn.SecondColumnName;
                        // Result names are numbered from 1 in the order of the corresponding
                        // columns, so the same list in the same order always gives the same names.
                        string internalAlias = Localization.FormatInvariant("Column_{0}{1}_{2}", position ?? string.Empty, nestingLevel, index);
                        index++;
                        
                        normalizedCorrespondingColumns.Add(SqlQueryFactory.CreateCorrespondingColumnSpecification(normalizedColumnName1, normalizedColumnName2, internalAlias));
                    }

                    correspondingSpecification = SqlQueryFactory.CreateCorrespondingOnSpecification(normalizedCorrespondingColumns);
                }

                // Union sides do not pass their aliases up, so columns inside a union cannot be
                // remapped by an outer query.
                Stack.Push(SqlQueryFactory.CreateUnion(left, right, sqlUnionOperation.Distinct, correspondingSpecification));
            }

            private void HandleJoin(SqlJoinOperation sqlJoinOperation, out SqlTableReference left, out SqlTableReference right, out SqlExpression condition)
            {
                var leftVisitor = new FromClauseVisitor(sortSelect, sortGroupBy, nestingLevel, "L");
                sqlJoinOperation.Left.Accept(leftVisitor);
                left = (SqlTableReference)leftVisitor.Result;

                var rightVisitor = new FromClauseVisitor(sortSelect, sortGroupBy, nestingLevel, "R");
                sqlJoinOperation.Right.Accept(rightVisitor);
                right = (SqlTableReference)rightVisitor.Result;


                // Left and right aliases are merged so the join condition can refer to columns
                // from both sides. A key present on both sides makes Add throw.
                var allAliases = new Dictionary<Tuple<string, string>, SqlColumnName>(leftVisitor.Aliases);
                foreach (KeyValuePair<Tuple<string, string>, SqlColumnName> pair in rightVisitor.Aliases)
                {
                    allAliases.Add(pair.Key, pair.Value);
                }

                if (sqlJoinOperation.Condition != null)
                {
                    // The condition is visited one level deeper, so subqueries inside it get
                    // distinct internal names.
                    var expressionVisitor = new ExpressionVisitor(sortSelect, sortGroupBy, nestingLevel + 1, string.Empty, allAliases);
                    sqlJoinOperation.Condition.Accept(expressionVisitor);
                    condition = (SqlExpression)expressionVisitor.Result;
                }
                else
                {
                    condition = null;
                }

                // The join's merged aliases are passed up so an enclosing join or the query's
                // clauses can resolve columns from every joined table.
                foreach (KeyValuePair<Tuple<string, string>, SqlColumnName> pair in allAliases)
                {
                    Aliases.Add(pair.Key, pair.Value);
                }
            }
        }

        /// <inheritdoc />
        /// <summary>
        /// A visitor used to normalize the subqueries as they are found in the tree.
        /// Expression alias names are normalized. The other SQL tree parts are only copied.
        /// </summary>
        private class ExpressionVisitor : CopyVisitor
        {
            private readonly bool sortSelect;
            private readonly bool sortGroupBy;
            private readonly int nestingLevel;
            private readonly string position;
            private readonly IDictionary<Tuple<string, string>, SqlColumnName> inputColumns;

            public ExpressionVisitor(bool sortSelect, bool sortGroupBy, int nestingLevel, string position,
                                     IDictionary<Tuple<string, string>, SqlColumnName> inputColumns)
            {
                this.sortSelect = sortSelect;
                this.sortGroupBy = sortGroupBy;
                this.nestingLevel = nestingLevel;
                this.inputColumns = inputColumns;
                this.position = position;
            }

            public override void Visit(SqlQuery query)
            {
                // Normalize subqueries
                Dictionary<string, SqlColumnName> aliases;
                // Subqueries inside expressions are normalized with this visitor's level and
                // position; their alias mapping is not needed outside them.
                SqlQuery normalized = Apply(query, sortSelect, sortGroupBy, nestingLevel, position, out aliases);
                Stack.Push(normalized);
            }

            public override void Visit(SqlColumnName columnName)
            {
                // Concerning SqlColumnNames the normalization rely on the strict semantics of Elteno, which state that names always should be qualified with their table name
                SqlColumnName binding;
                // Only columns qualified with a table name known from the FROM clause are
                // replaced; every other column is copied unchanged.
                if (inputColumns.TryGetValue(Tuple.Create<string, string>(columnName.TableName, columnName.ColumnName), out binding))
                {
                    Stack.Push(binding);
                }
                else
                {
                    Stack.Push(columnName);
                }
            }
        }
    }
}
