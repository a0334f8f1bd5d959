/*
 * Collects the left tuple and either literal right-hand tuples or a right-hand select statement.
 * Build then creates a ParsedTuplesComparison or a ParsedSelectTupleComparison to match.
 */
namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed
{
    using System;
    using antlr.collections;

    using Elteno.Dxp.Data.Exceptions;
    using Elteno.Dxp.Framework.ImmutableCollections;
    using Elteno.Dxp.Internal;

    [DoNotUseOutsideAssembly]
    sealed class ParsedTuplesComparisonBuilder : ParsedSelectItemBuilder
    {
        private readonly bool isNot;
        private readonly ImmutableList<ParsedSelectItem> lhs;
        private readonly ImmutableList<ImmutableList<ParsedSelectItem>> rhsTuples;
        private readonly ParsedSelectStatement rhsStatement;

        public ParsedTuplesComparisonBuilder(ImmutableList<ParsedSelectItem> lhs, ImmutableList<ImmutableList<ParsedSelectItem>> rhs, bool isNot, AST ast) : base(ast)
        {
            // Every literal tuple must match the left tuple's length. For example, {a, b} in ({1,
            // 2}, {3}) fails on {3}, while an empty rhs list passes.
            foreach (var item in rhs)
            {
                if (item.Count != lhs.Count)
                    throw new ExpressionParseException("All tuples need to have the same length");
            }
            this.isNot = isNot;
            this.lhs = lhs;
            this.rhsTuples = rhs;
        }

        public ParsedTuplesComparisonBuilder(ImmutableList<ParsedSelectItem> lhs, ParsedSelectStatement rhs, bool isNot, AST ast)
            : base(ast)
        {
            this.isNot = isNot;
            this.lhs = lhs;
            this.rhsStatement = rhs;         
        }

        public override ParsedSelectItem Build()
        {
            // A non-null statement selects the subquery form. Only the second constructor sets it,
            // so the literal-tuple form leaves it null.
            if (this.rhsStatement != null)
            { 
                return new ParsedSelectTupleComparison(this.lhs, this.rhsStatement, this.isNot, this.Alias, this.Layout);
            }
            return new ParsedTuplesComparison(this.lhs, this.rhsTuples, this.isNot, this.Alias, this.Layout);
        }
    }
}
