/*
 * Gathers the inner expression, the target type name and the "as" token from the parser, and
 * creates the cast node in Build. The type name is resolved only in Build, so an unknown type
 * throws there.
 */
using antlr.collections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Data.Expressions.Parser;


namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed
{
	[DoNotUseOutsideAssembly]
	internal sealed class ParsedCastBuilder : ParsedSelectItemBuilder
	{
		private readonly ParsedSelectItem expression;
		private readonly string datatypename;
		private readonly ASTLayoutInformation asAst;

		public ParsedCastBuilder(ParsedSelectItem expression, string dataTypeName, AST ast, AST asAst)
			: base(ast)
		{
			this.expression = expression;
			datatypename = dataTypeName;
			// The "as" token is turned into layout information at once, and only that layout is
			// kept.
			this.asAst = ASTLayoutInformation.Create(asAst);
		}

		public override ParsedSelectItem Build()
		{
			return new ParsedCast(expression, datatypename, Alias, Layout, asAst);
		}

	}
}
