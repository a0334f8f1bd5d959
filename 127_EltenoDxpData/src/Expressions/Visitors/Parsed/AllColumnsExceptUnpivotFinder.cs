using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed
{
    /// <summary>
    /// Collects every column object outside from clauses; the empty from clause override stops
    /// descent there.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class AllColumnsExceptUnpivotFinder : ParsedSqlAstVisitor
    {
        private readonly Set<ParsedColumnObject> columns = new Set<ParsedColumnObject>();

        /// <summary>
        /// Gets the columns.
        /// </summary>
        public Set<ParsedColumnObject> Columns
        {
            get
            {
                return columns;
            }
        }

        /// <summary>
        /// Called when [column object].
        /// </summary>
        /// <param name="columnObject">The column object.</param>
        public override void Visit(ParsedColumnObject columnObject)
        {
            columns.Add(columnObject);
        }

        /// <summary>
        /// Called when [from clause].
        /// </summary>
        /// <param name="fromClause">From clause.</param>
        public override void Visit(ParsedFromClause fromClause)
        {
        }
    }
}
