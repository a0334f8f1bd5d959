/*
 * Represents an IN test of one left expression against a list of right-hand expressions, with a
 * Boolean result. The aggregation flags come from the left side only. The column origin combines
 * both sides. The short constructor supplies Boolean-typed properties. The long one accepts
 * properties worked out elsewhere. Visitors reach the node through Accept.
 */
namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked
{
    using System;
    using Elteno.Dxp.Data.Computations;
    using Elteno.Dxp.Data.Cxx;
    using Elteno.Dxp.Data.DataProperties;
    using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
    using Elteno.Dxp.Framework.ImmutableCollections;
    using Elteno.Dxp.Internal;

    [DoNotUseOutsideAssemblyAttribute]
    internal class TypecheckedInComparison : TypecheckedColumnExpression
    {
        private readonly TypecheckedColumnExpression lhs;
        private readonly ImmutableList<TypecheckedColumnExpression> rhs;

        /// <summary>
        /// Uses plain Boolean properties, created from the data type alone, and then chains to the
        /// full constructor.
        /// </summary>
        public TypecheckedInComparison(ParsedInComparison parsedInComparison, TypecheckedColumnExpression lhs, ImmutableList<TypecheckedColumnExpression> rhs, TypecheckedAlias alias, CxxMetaDataId metaDataId) : this(parsedInComparison, lhs, rhs, alias, ImmutableDataColumnProperties.Create(DataType.Boolean), metaDataId)
        {
        }

        /// <summary>
        /// The result type is always Boolean. IsAggregating and IsAggregatingOrConstant are copied
        /// from lhs, so for Sum(x) IN (1, 2) both come from Sum(x), whatever the list holds. The
        /// origin merges lhs with every element of rhs.
        /// </summary>
        public TypecheckedInComparison(ParsedInComparison parsedInComparison, TypecheckedColumnExpression lhs, ImmutableList<TypecheckedColumnExpression> rhs, TypecheckedAlias alias, ImmutableDataColumnProperties properties, CxxMetaDataId metaDataId)
            : base(parsedInComparison, alias, DataType.Boolean.CalculationType, lhs.IsAggregating, lhs.IsAggregatingOrConstant, properties, metaDataId, ColumnOrigin.Combine(lhs, rhs))
        {
            this.lhs = lhs;
            this.rhs = rhs;
        }

        public new ParsedInComparison Parsed
        {
            get { return (ParsedInComparison)base.Parsed; }
        }

        public TypecheckedColumnExpression LeftHandSide
        {
            get { return this.lhs; }
        }

        /// <summary>
        /// The candidate values, in the order given.
        /// </summary>
        public ImmutableList<TypecheckedColumnExpression> RightHandSide
        {
            get { return this.rhs; }
        }

        public override T Accept<T>(ITypecheckedSqlAstVisitor<T> typecheckedSqlAstVisitor)
        {
            // Dispatches to Visit(TypecheckedInComparison).
            return typecheckedSqlAstVisitor.Visit(this);
        }

        public override void Accept(ITypecheckedSqlAstVisitor typecheckedSqlAstVisitor)
        {
            typecheckedSqlAstVisitor.Visit(this);
        }
    }
}
