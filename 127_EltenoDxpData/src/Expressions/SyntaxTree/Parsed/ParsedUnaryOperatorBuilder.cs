/*
 * Stores the operator symbol and the argument, then creates a ParsedUnaryOperator with the
 * inherited Alias and Layout on Build. An empty symbol or null argument is only rejected at that
 * point, by the operator's constructor.
 */
namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed
{
    using antlr.collections;

    using Elteno.Dxp.Internal;

    [DoNotUseOutsideAssembly]
    sealed class ParsedUnaryOperatorBuilder : ParsedSelectItemBuilder
    {
        private readonly string operatorSymbol;
        private readonly ParsedSelectItem argument;

        public ParsedUnaryOperatorBuilder(string operatorSymbol, ParsedSelectItem argument, AST ast) : base(ast)
        {
            this.operatorSymbol = operatorSymbol;
            this.argument = argument;
        }

        public override ParsedSelectItem Build()
        {
            return new ParsedUnaryOperator(this.operatorSymbol, this.argument, this.Alias, this.Layout);
        }
    }
}
