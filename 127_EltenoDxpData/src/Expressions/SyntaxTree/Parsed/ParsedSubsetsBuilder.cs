/*
 * Builds a ParsedSubsets node from the alias and layout held by the base builder; the node takes
 * no other input.
 */
namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed
{
    using antlr.collections;

    using Elteno.Dxp.Internal;

    /// <summary>
    /// Build a subsets expression from an AST
    /// </summary>
    [DoNotUseOutsideAssembly]
    sealed class ParsedSubsetsBuilder : ParsedSelectItemBuilder
    {
        public ParsedSubsetsBuilder(AST ast) : base(ast) { }

        public override ParsedSelectItem Build()
        {
            return new ParsedSubsets(this.Alias, this.Layout);
        }
    }
}
