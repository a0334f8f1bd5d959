/*
 * Swaps each column reference whose unqualified name equals columnName for one fixed node, as the
 * base walk reaches it.
 */
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed
{
    /// <summary>
    /// Replaces a column occurrence by the provided node.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class ReplaceColumnWithAstNode : ParsedCreator
    {
        private readonly string columnName;
        private readonly ParsedSelectItem node;

        public ReplaceColumnWithAstNode(string columnName, ParsedSelectItem node)
        {
            this.columnName = columnName;
            this.node = node;
        }

        public override ParsedCreator GetNewCreator()
        {
            return new ReplaceColumnWithAstNode(columnName, node);
        }

        protected override ParsedSqlAst Replace(ParsedColumnObject old)
        {
            // Only the Name part is compared, so a match from any table is replaced, and the given
            // node is returned as is without the old column's alias.
            if (old.QualifiedColumnName.Name == columnName)
            {
                return node;
            }
            return old;
        }
    }
}
