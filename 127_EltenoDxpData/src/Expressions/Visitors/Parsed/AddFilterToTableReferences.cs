/*
 * Adds a filter to select statements that read from a given table. When the FROM source is a view
 * object whose main table name has an entry in the filter map, the stored condition becomes the
 * WHERE clause, joined to any existing condition with And. Statements with no FROM, with another
 * kind of source, or with an unknown table are returned unchanged.
 */
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Internal;
using System.Collections.Generic;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed
{
    [DoNotUseOutsideAssembly]
    internal class AddFilterToTableReferences : ParsedCreator
    {
        /// <summary>
        /// Maps a main table name to the condition to add. Lookups use the default string comparer,
        /// so matching is case-sensitive, and child creators share this one dictionary.
        /// </summary>
        private readonly Dictionary<string, ParsedSelectItem> whereClauses;

        public AddFilterToTableReferences(string tableName, ParsedSelectItem whereClause)
        {
            whereClauses = new Dictionary<string, ParsedSelectItem>();
            whereClauses.Add(tableName, whereClause);
        }

        private AddFilterToTableReferences(Dictionary<string, ParsedSelectItem> whereClauses)
        {
            this.whereClauses = whereClauses;
        }

        public override ParsedCreator GetNewCreator()
        {
            return new AddFilterToTableReferences(whereClauses);
        }

        protected override ParsedSqlAst Replace(ParsedSelectStatement old)
        {
            if (old.FromClause == null)
            {
                return old;
            }

            ParsedViewObject viewObject = old.FromClause.SourceTables as ParsedViewObject;
            ParsedSelectItem whereClause;
            if (viewObject == null || !whereClauses.TryGetValue(viewObject.MainTableName, out whereClause))
            {
                return old;
            }

            if (old.WhereClause != null && old.WhereClause.Statement != null)
            {
                // The existing condition goes on the left: WHERE x becomes WHERE x And filter.
                whereClause = new ParsedBinaryOperator("And", old.WhereClause.Statement, whereClause);
            }
            // The select, from, group by and order by clauses are carried over as they are.
            return new ParsedSelectStatement(old.SelectClause, old.FromClause, new ParsedWhereClause(whereClause), old.GroupByClause, old.OrderByClause);
        }
    }
}
