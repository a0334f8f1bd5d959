/*
 * Represents a hierarchy definition statement, built either from an explicit list of level
 * expressions or from an existing hierarchy object. The constructor rejects a statement that gives
 * both. Visitors reach it through Accept.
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
    internal sealed class TypecheckedHierarchyStatement : TypecheckedSqlAst
    {
        private readonly ImmutableList<TypecheckedColumnExpression> levels;
        private readonly TypecheckedHierarchyObject baseHierarchy;
        /// <summary>
        /// Valid combinations are levels with a null base, no levels with a base, or neither.
        /// Example: two levels plus a non-null base throws ArgumentException, while zero levels
        /// plus a base is accepted.
        /// </summary>
        public TypecheckedHierarchyStatement(ParsedHierarchyStatement parsedHierarchyStatement, ImmutableList<TypecheckedColumnExpression> levels, TypecheckedHierarchyObject baseDimension) : base(parsedHierarchyStatement)
        {
            // The check below uses Count on this wrapped list, not on the argument.
            this.levels = new ImmutableList<TypecheckedColumnExpression>(levels);
            this.baseHierarchy = baseDimension;
            // The two sources are mutually exclusive, so consumers can branch on which one is
            // present without defining a merge.
            if (this.levels.Count > 0 && baseDimension != null)
            {
                throw new ArgumentException("Only level statement or from statement is allowed, not both.");
            }
        }

        public new ParsedHierarchyStatement Parsed
        {
            get { return (ParsedHierarchyStatement)base.Parsed; }
        }

        public ImmutableList<TypecheckedColumnExpression> Levels
        {
            get { return this.levels; }
        }

        public TypecheckedHierarchyObject BaseHierarchy
        {
            // Null when the statement was defined by levels.
            get { return baseHierarchy; }
        }

        public override T Accept<T>(ITypecheckedSqlAstVisitor<T> typecheckedSqlAstVisitor)
        {
            // Dispatches to Visit(TypecheckedHierarchyStatement).
            return typecheckedSqlAstVisitor.Visit(this);
        }

        public override void Accept(ITypecheckedSqlAstVisitor typecheckedSqlAstVisitor)
        {
            typecheckedSqlAstVisitor.Visit(this);
        }
    }
}
