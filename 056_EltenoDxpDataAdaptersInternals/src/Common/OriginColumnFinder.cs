/*
 * Traces a column of a SQL query back through subqueries in the FROM clause to the plain column it
 * comes from. An alias in a subquery's select list is followed recursively into that subquery. If
 * no alias matches, the column is looked up by name in the query's own select list.
 */
using Elteno.Dxp.Data.Access.Query;

namespace Elteno.Dxp.Data.Adapters.Internals.Common {
    internal static class OriginColumnFinder {
        public static bool TryGetOriginColumn(SqlQuery query, SqlColumnName columnName, out SqlColumnName sourceColumnName) {
            if (query.FromClause.TableReference is SqlSubqueryTableReference subquery) {
                // The cast assumes the subquery is a SqlSelectTableReference; any other kind
                // throws InvalidCastException.
                var innerSelect = (SqlSelectTableReference)subquery.Subquery;

                foreach (SqlColumnReference innerColumn in innerSelect.Query.SelectClause.Columns) {
                    if (innerColumn.Alias == columnName.ColumnName) {
                        // An alias bound to anything but a plain column name, such as a computed
                        // expression, has no single origin, so the search stops with false.
                        if (innerColumn.Expression is SqlColumnName innerColumnName) {
                            // For SELECT a FROM (SELECT x AS a FROM t), alias a leads here with x
                            // and the inner query. Its FROM is not a subquery and its select list
                            // holds x, so x is returned.
                            return TryGetOriginColumn(innerSelect.Query, innerColumnName, out sourceColumnName);
                        }
                        else {
                            sourceColumnName = null;
                            return false;
                        }
                    }
                }
            }

            foreach (SqlColumnReference column in query.SelectClause.Columns) {
                if ((column.Expression is SqlColumnName cn) && (cn.ColumnName == columnName.ColumnName)) {
                    // Returns the name that was passed in, not the matched select item.
                    sourceColumnName = columnName;
                    return true;
                }
            }

            sourceColumnName = null;
            return false;
        }
    }
}
