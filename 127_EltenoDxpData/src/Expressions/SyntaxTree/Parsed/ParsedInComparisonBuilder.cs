using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Data.Expressions.Parser;
using antlr.collections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed
{
    /// <summary>
    /// Represents an builder for a parsed in comparison. 
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class ParsedInComparisonBuilder : ParsedSelectItemBuilder
    {
        private readonly bool checkForNotIn;
        private readonly ParsedSelectItem lhs;
        private readonly ImmutableList<ParsedSelectItem> rhs;
        private readonly ASTLayoutInformation notLayout;

        /// <summary>
        /// Initializes a new instance of the <see cref="ParsedInComparisonBuilder"/> class.
        /// </summary>
        /// <param name="lhs">The left hand side.</param>
        /// <param name="rhs">The right hand side.</param>
        /// <param name="notAst">notAst != null: if the check is for not in.</param>
        /// <param name="ast">Layout information.</param>
        public ParsedInComparisonBuilder(ParsedSelectItem lhs, ImmutableList<ParsedSelectItem> rhs, AST notAst, AST ast)
            : base(ast)
        {
            // Not-in is derived from whether a not token was seen, keeping the flag and its layout
            // consistent.
            checkForNotIn = notAst != null;
            this.lhs = lhs;
            this.rhs = rhs;
            this.notLayout = ASTLayoutInformation.Create(notAst);
        }

        /// <summary>
        /// Builds a new object with current defined values.
        /// </summary>
        /// <returns></returns>
        public override ParsedSelectItem Build()
        {
            return new ParsedInComparison(lhs, rhs, checkForNotIn, Alias, Layout, notLayout);
        }
    }
}
