/*
 * Turns each hierarchy reference whose unqualified name equals hierarchyName into a plain
 * reference to the given column.
 */
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed
{
    /// <summary>
    /// Replaces a hierarchy occurrence by the provided column.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class ReplaceHierarchyWithColumn : ParsedCreator
    {
        private readonly string hierarchyName;
        private readonly QualifiedName columnName;

        public ReplaceHierarchyWithColumn(string hierarchyName, QualifiedName columnName)
        {
            this.hierarchyName = hierarchyName;
            this.columnName = columnName;
        }

        public override ParsedCreator GetNewCreator()
        {
            return new ReplaceHierarchyWithColumn(this.hierarchyName, this.columnName);
        }

        protected override ParsedSqlAst Replace(ParsedHierarchyObject old)
        {
            // Only the Name part of the hierarchy's qualified name is compared, and the old
            // object's alias is not passed on to the column.
            if (old.Name.Name == hierarchyName)
            {
                return ParsedSelectItem.Column(columnName);
            }
            return old;
        }
    }
}
