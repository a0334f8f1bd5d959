/*
 * Creates a column names node from a parser token, passing on the alias and layout held by the
 * base builder.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Data.Expressions.Parser;


namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed
{
	[DoNotUseOutsideAssembly]
	internal sealed class ParsedColumnNamesBuilder : ParsedSelectItemBuilder
	{
		public ParsedColumnNamesBuilder(antlr.collections.AST ast)
			: base(ast)
		{
		}

		public override ParsedSelectItem Build()
		{
			return new ParsedColumnNames(Alias, Layout);
		}

	}
}
