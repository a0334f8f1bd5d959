/*
 * Rewrites a UNION that carries a corresponding-columns specification into a plain UNION whose two
 * sides each select the matched columns under shared result names. TryTransforming finds the name
 * each side is visible under. CollectSelectList then sorts every column pair into a left and a
 * right select list by table name. Transform rewrites or wraps each side so that it projects
 * exactly its list. If any of these steps cannot match the columns, TryTransforming returns null
 * instead of a partial result.
 */
using System.Collections.Generic;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Query.Transformations
{
    /// <summary>
    /// Transforms SqlUnionOperation to a non-UNION based equivalent.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal static class UnionTransformation
    {
        /// <summary>
        /// Returns null when there is no corresponding specification, when either side has no
        /// visible name, or when any column pair does not name exactly one column from each side.
        /// </summary>
        internal static SqlUnionOperation TryTransforming(SqlUnionOperation sqlUnionOperation)
        {
            if(sqlUnionOperation.CorrespondingSpecification != null)
            {
                string leftTableName, rightTableName;
                if (TryGetVisibleTableName(sqlUnionOperation.Left, out leftTableName)
                    && TryGetVisibleTableName(sqlUnionOperation.Right, out rightTableName))
                {
                    List<SqlColumnReference> leftSelectList, rightSelectList;
                    if (CollectSelectList(sqlUnionOperation.CorrespondingSpecification.CorrespondingColumns, leftTableName, rightTableName, out leftSelectList, out rightSelectList))
                    {
                        var leftTableReference = Transform(sqlUnionOperation.Left, leftSelectList, leftTableName);
                        var rightTableReference = Transform(sqlUnionOperation.Right, rightSelectList, rightTableName);

                        // No corresponding specification is needed here, because the two select
                        // lists were built pair by pair in the same order, so their columns line
                        // up by position and carry the same aliases.
                        return SqlQueryFactory.CreateUnion(leftTableReference, rightTableReference, sqlUnionOperation.Distinct, null);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null for a null reference, an empty select list or an empty name; otherwise the
        /// shape of the new side depends on the kind of table reference.
        /// </summary>
        private static SqlTableReference Transform(SqlTableReference tableReference, IList<SqlColumnReference> selectList, string tableName)
        {
            if (tableReference == null
                || selectList == null || selectList.Count == 0
                || string.IsNullOrEmpty(tableName))
            {
                return null;
            }

            // The inner subquery is transformed with the same list and name, then wrapped again
            // under its original alias.
            if (tableReference is SqlSubqueryTableReference)
            {
                var subqueryReference = tableReference as SqlSubqueryTableReference;
                return SqlQueryFactory.CreateSubqueryTableReference(
                    Transform(subqueryReference.Subquery, selectList, tableName),
                    subqueryReference.Alias);
            }
            // A base table or unpivot becomes SELECT list FROM (reference) AS tableName, so column
            // names qualified with tableName still resolve inside the new select.
            if (tableReference is SqlTableNameReference || tableReference is SqlUnpivotExpression)
            {
                var sqlSelectClause = CreateSelectClause(selectList);
                var sqlFromClause = SqlQueryFactory.CreateFromClause(SqlQueryFactory.CreateSubqueryTableReference(tableReference, tableName));

                var sqlSelectTableReference = SqlQueryFactory.CreateSelectTableReference(SqlQueryFactory.CreateQuery(sqlSelectClause, sqlFromClause, null, null, null, null, null));
                return sqlSelectTableReference;
            }
            if (tableReference is SqlSelectTableReference)
            {
                SqlQuery query = (tableReference as SqlSelectTableReference).Query;
                // Keyed by the name each inner column is exposed under: the alias if present,
                // otherwise the column name. Only plain column-name expressions are recorded, and
                // a later duplicate overwrites an earlier one. For example, SELECT t.a, t.b AS x
                // yields the keys "a" and "x".
                var aliasDictionary = new Dictionary<string, SqlColumnReference>();

                // Gather existing aliases
                foreach (var pair in query.SelectClause.Columns)
                {
                    var columnExpression = pair.Expression as SqlColumnName;
                    if (columnExpression != null)
                    {
                        aliasDictionary[string.IsNullOrEmpty(pair.Alias) ? columnExpression.ColumnName : pair.Alias] = pair;
                    }
                }

                // Retain existing aliases if possible
                var reusedReferences = new List<SqlColumnReference>(selectList.Count);
                // Each requested column is looked up by its column name only, ignoring its table
                // qualifier. On a hit, the inner expression is reused with the requested alias, so
                // a request for v.x AS r becomes t.b AS r.
                foreach (var pair in selectList)
                {
                    var columnExpression = pair.Expression as SqlColumnName;
                    SqlColumnReference reference;
                    if (columnExpression != null && aliasDictionary.TryGetValue(columnExpression.ColumnName, out reference))
                    {
                        reusedReferences.Add(SqlQueryFactory.CreateAliasColumnReference(reference.Expression, pair.Alias));
                    }
                    else
                    {
                        // If any aliases are not found or incompatible - give up
                        reusedReferences = null;
                        break;
                    }
                }

                SqlQuery reusedQuery;
                if (reusedReferences != null && !query.SelectClause.Distinct && query.SelectClause.TopClause == null)
                {
                    // The other clauses of the inner query are kept; an inner select with DISTINCT
                    // or TOP picks its rows by its own columns, so it is wrapped below instead.
                    reusedQuery = SqlQueryFactory.CreateQuery(
                        SqlQueryFactory.CreateSelectClause(reusedReferences, false, null),
                        query.FromClause,
                        query.WhereClause,
                        query.GroupByClause,
                        query.HavingClause,
                        query.OrderByClause,
                        query.Parameters);
                }
                else
                {
                    // If any column cannot be reused, or the select has DISTINCT or TOP, the whole
                    // select is wrapped as a subquery under the visible table name instead.
                    var sqlSelectClause = CreateSelectClause(selectList);
                    // Wrapping under tableName keeps the requested columns, which are qualified
                    // with that name, bound to the wrapped select's output.
                    var sqlFromClause = SqlQueryFactory.CreateFromClause(SqlQueryFactory.CreateSubqueryTableReference(tableReference, tableName));

                    reusedQuery = SqlQueryFactory.CreateQuery(sqlSelectClause, sqlFromClause, null, null, null, null, null);
                }

                var sqlSelectTableReference = SqlQueryFactory.CreateSelectTableReference(reusedQuery);
                return sqlSelectTableReference;
            }

            // Any other kind of reference, such as a join or union, is wrapped in the same way as
            // a base table.
            var selectClause = CreateSelectClause(selectList);
            var fromClause = SqlQueryFactory.CreateFromClause(SqlQueryFactory.CreateSubqueryTableReference(tableReference, tableName));

            var select = SqlQueryFactory.CreateSelectTableReference(SqlQueryFactory.CreateQuery(selectClause, fromClause, null, null, null, null, null));
            return select;
        }

        /// <summary>
        /// Each side is built without DISTINCT or TOP, so it passes every row of its source into
        /// the union.
        /// </summary>
        private static SqlSelectClause CreateSelectClause(IList<SqlColumnReference> selectList)
        {
            return SqlQueryFactory.CreateSelectClause(selectList, false, null);
        }

        /// <summary>
        /// A pair may name the left and right sides in either order; the branches swap them as
        /// needed, so the left list always gets the left side's column and both get the pair's
        /// ResultColumnName as alias. For example, with left A and right B, the pair (B.y, A.x)
        /// yields A.x AS r on the left and B.y AS r on the right.
        /// </summary>
        private static bool CollectSelectList(ICollection<SqlCorrespondingColumnSpecification> correspondingColumns, string leftTableName, string rightTableName, out List<SqlColumnReference> leftColumns, out List<SqlColumnReference> rightColumns)
        {
            leftColumns = new List<SqlColumnReference>(correspondingColumns.Count);
            rightColumns = new List<SqlColumnReference>(correspondingColumns.Count);
            foreach (var correspondingColumn in correspondingColumns)
            {
                var columnName1 = correspondingColumn.FirstColumnName;
                var columnName2 = correspondingColumn.SecondColumnName;

                if (columnName1.TableName.EqualsOrdinal(leftTableName))
                {
                    if (columnName2.TableName.EqualsOrdinal(rightTableName))
                    {
                        leftColumns.Add(SqlQueryFactory.CreateAliasColumnReference(columnName1, correspondingColumn.ResultColumnName));
                        rightColumns.Add(SqlQueryFactory.CreateAliasColumnReference(columnName2, correspondingColumn.ResultColumnName));
                    }
                    else
                    {
                        // Returns on the first mismatched pair, leaving the out lists partly
                        // filled; TryTransforming does not use them in that case.
                        return false;
                    }
                }
                else if (columnName1.TableName.EqualsOrdinal(rightTableName))
                {
                    if (columnName2.TableName.EqualsOrdinal(leftTableName))
                    {
                        rightColumns.Add(SqlQueryFactory.CreateAliasColumnReference(columnName1, correspondingColumn.ResultColumnName));
                        leftColumns.Add(SqlQueryFactory.CreateAliasColumnReference(columnName2, correspondingColumn.ResultColumnName));
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    // The first column's table must be one of the two visible names, otherwise the
                    // pair cannot be placed.
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Subqueries and unpivots are visible only through a non-empty alias, while a table name
        /// reference falls back to the table's own name when it has no alias.
        /// </summary>
        private static bool TryGetVisibleTableName(SqlTableReference tableReference, out string tableName)
        {
            if (tableReference is SqlSubqueryTableReference)
            {
                var subqueryTableReference = tableReference as SqlSubqueryTableReference;
                tableName = string.IsNullOrEmpty(subqueryTableReference.Alias) ? null : subqueryTableReference.Alias;
                return tableName != null;
            }
            if (tableReference is SqlTableNameReference)
            {
                var tableNameReference = tableReference as SqlTableNameReference;
                tableName = string.IsNullOrEmpty(tableNameReference.Alias) ? tableNameReference.TableName.Name : tableNameReference.Alias;
                return tableName != null;
            }
            if (tableReference is SqlSelectTableReference)
            {
                // A select is visible under the name of the reference in its FROM clause, found
                // recursively. A select over a join therefore fails, because joins fall through to
                // the final case.
                return TryGetVisibleTableName((tableReference as SqlSelectTableReference).Query.FromClause.TableReference, out tableName);
            }
            if (tableReference is SqlUnpivotExpression)
            {
                var unpivot = tableReference as SqlUnpivotExpression;
                tableName = string.IsNullOrEmpty(unpivot.Alias) ? null : unpivot.Alias;
                return tableName != null;
            }

            // Joins, unions and any other kind of reference have no single visible name.
            tableName = null;
            return false;
        }
    }
}
