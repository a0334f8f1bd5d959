/*
 * Holds a type-checked GROUP BY clause as a list of type-checked column expressions alongside the
 * parsed clause. The constructor's groupByItems, the groupByExpressions field and the
 * GroupByColumns property all refer to the same list. Visitors reach the node through Accept,
 * which dispatches to the Visit overload for this type.
 */
namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked
{
    using System;
    using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
    using Elteno.Dxp.Framework.ImmutableCollections;
    using Elteno.Dxp.Framework.Persistence;
    using Elteno.Dxp.Internal;

    [NotPersistedAttribute]
    [Serializable]
    [DoNotUseOutsideAssemblyAttribute]
    internal sealed class TypecheckedGroupByClause : TypecheckedSqlAst
    {
        /// <summary>
        /// Entries are general column expressions, so grouping may be by computed values as well as
        /// by plain columns.
        /// </summary>
        private readonly ImmutableList<TypecheckedColumnExpression> groupByExpressions;

        public TypecheckedGroupByClause(ParsedGroupByClause parsedGroupByClause, ImmutableList<TypecheckedColumnExpression> groupByItems)
            : base(parsedGroupByClause)
        {
            this.groupByExpressions = groupByItems;
        }

        public new ParsedGroupByClause Parsed
        {
            // Throws InvalidCastException if the stored parsed node is not a GROUP BY clause.
            get { return (ParsedGroupByClause) base.Parsed; }
        }

        public ImmutableList<TypecheckedColumnExpression> GroupByColumns
        {
            get { return this.groupByExpressions; }
        }

        public override T Accept<T>(ITypecheckedSqlAstVisitor<T> typecheckedSqlAstVisitor)
        {
            // Dispatches to Visit(TypecheckedGroupByClause).
            return typecheckedSqlAstVisitor.Visit(this);
        }

        public override void Accept(ITypecheckedSqlAstVisitor typecheckedSqlAstVisitor)
        {
            typecheckedSqlAstVisitor.Visit(this);
        }
    }
}
