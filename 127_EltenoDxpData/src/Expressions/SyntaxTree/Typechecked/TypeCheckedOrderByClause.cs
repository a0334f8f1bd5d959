/*
 * Holds a type-checked ORDER BY clause as an ordered list of sort specifications, next to the
 * parsed clause it was built from. Visitors reach it through the Accept overloads, which dispatch
 * to the Visit overload for this type.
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
    internal sealed class TypeCheckedOrderByClause : TypecheckedSqlAst
    {
        /// <summary>
        /// The order of this list is the sort priority: the first specification decides the primary
        /// order, and later ones break ties.
        /// </summary>
        private readonly ImmutableList<TypeCheckedSortSpecification> sortSpecifications;

        public TypeCheckedOrderByClause(ParsedOrderByClause parsed, ImmutableList<TypeCheckedSortSpecification> sortSpecifications)
            : base(parsed)
        {
            this.sortSpecifications = sortSpecifications;
        }

        public new ParsedOrderByClause Parsed
        {
            // Narrows the base Parsed to the ORDER BY node type; the cast throws if the stored
            // node is of another type.
            get { return (ParsedOrderByClause)base.Parsed; }
        }

        public ImmutableList<TypeCheckedSortSpecification> SortSpecifications
        {
            get { return this.sortSpecifications; }
        }

        public override T Accept<T>(ITypecheckedSqlAstVisitor<T> typecheckedSqlAstVisitor)
        {
            // Dispatches to Visit(TypeCheckedOrderByClause).
            return typecheckedSqlAstVisitor.Visit(this);
        }

        public override void Accept(ITypecheckedSqlAstVisitor typecheckedSqlAstVisitor)
        {
            typecheckedSqlAstVisitor.Visit(this);
        }
    }
}
