/*
 * Represents a join of two type-checked table definitions under a join condition. The two sides
 * are table definitions themselves, so joins can nest to any depth. The condition is a single
 * type-checked column expression. The parsed node, alias and scope go to the
 * TypeCheckedTableDefinition base. Visitors reach the node through Accept, which calls the Visit
 * overload for joins.
 */
namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked
{
    using System;
    using Elteno.Dxp.Data.Computations;
    using Elteno.Dxp.Data.Cxx;
    using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
    using Elteno.Dxp.Framework.Persistence;
    using Elteno.Dxp.Internal;

    [NotPersistedAttribute]
    [Serializable]
    [DoNotUseOutsideAssemblyAttribute]
    internal sealed class TypeCheckedJoinDefinition : TypeCheckedTableDefinition
    {
        private readonly TypeCheckedTableDefinition left;
        private readonly TypeCheckedTableDefinition right;
        /// <summary>
        /// Held as a column expression like any other, so visitors can walk it with the same code
        /// they use for select or filter expressions.
        /// </summary>
        private readonly TypecheckedColumnExpression condition;

        /// <summary>
        /// Stores both sides and the condition without checks. The order in which the fields are
        /// assigned has no effect, because none of them depends on another.
        /// </summary>
        public TypeCheckedJoinDefinition(ParsedJoinDefinition parsed, TypeCheckedTableDefinition left, TypeCheckedTableDefinition right, TypecheckedColumnExpression condition, TypecheckedAlias alias, TableScope scope)
            : base(parsed, alias, scope)
        {
            this.left = left;
            this.condition = condition;
            this.right = right;
        }

        public new ParsedJoinDefinition Parsed
        {
            // Throws InvalidCastException if the base holds a parsed node that is not a join
            // definition.
            get { return (ParsedJoinDefinition)base.Parsed; }
        }

        public TypecheckedColumnExpression Condition
        {
            get { return this.condition; }
        }
        public TypeCheckedTableDefinition Right
        {
            get { return right; }
        }

        public TypeCheckedTableDefinition Left
        {
            get { return left; }
        }
        public override T Accept<T>(ITypecheckedSqlAstVisitor<T> typecheckedSqlAstVisitor)
        {
            // The compile-time type of this selects Visit(TypeCheckedJoinDefinition) on the
            // visitor.
            return typecheckedSqlAstVisitor.Visit(this);
        }

        public override void Accept(ITypecheckedSqlAstVisitor typecheckedSqlAstVisitor)
        {
            typecheckedSqlAstVisitor.Visit(this);
        }
    }
}
