/*
 * Collects a literal value and its DataType during parsing, taking the layout from either an AST
 * node or a ready-made layout. It builds a ParsedConstant with the base builder's alias and
 * layout. Value and type are checked only by the ParsedConstant constructor, when Build runs.
 */
using antlr.collections;
using Elteno.Dxp.Data.Expressions.Parser;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed
{
	[DoNotUseOutsideAssembly]
	internal sealed class ParsedConstantBuilder<T> : ParsedSelectItemBuilder
	{
		private readonly DataType dataType;

		private readonly T value;

		public ParsedConstantBuilder(T value, DataType dataType, AST ast)
			: base(ast)
		{
			this.value = value;
			this.dataType = dataType;
		}

		public ParsedConstantBuilder(T value, DataType dataType, ASTLayoutInformation layout)
			: base(layout)
		{
			this.value = value;
			this.dataType = dataType;
		}

		public override ParsedSelectItem Build()
		{
			return new ParsedConstant<T>(value, dataType, Alias, Layout);
		}
	}
}
