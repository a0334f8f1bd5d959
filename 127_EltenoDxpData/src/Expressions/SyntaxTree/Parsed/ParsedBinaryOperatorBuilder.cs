/*
 * Collects the operator symbol and both operands from the parser, and creates the immutable
 * operator node in Build, passing on the alias and layout held by the base builder.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Data.Expressions.Parser;


namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed
{
	[DoNotUseOutsideAssembly]
	internal sealed class ParsedBinaryOperatorBuilder : ParsedSelectItemBuilder
	{
		private readonly string operatorSymbol;
		private readonly ParsedSelectItem leftHandSide;
		private readonly ParsedSelectItem rightHandSide;

		public ParsedBinaryOperatorBuilder(string operatorSymbol, ParsedSelectItem leftHandSide, ParsedSelectItem rightHandSide, antlr.collections.AST ast)
			: base(ast)
		{
			this.operatorSymbol = operatorSymbol;
			this.leftHandSide = leftHandSide;
			this.rightHandSide = rightHandSide;
		}

		/// <summary>
		/// No arguments are checked in this builder; a null or empty symbol, or a null operand, is
		/// rejected only here, by the node's constructor.
		/// </summary>
		public override ParsedSelectItem Build()
		{
			return new ParsedBinaryOperator(operatorSymbol, leftHandSide, rightHandSide, Alias, Layout);
		}
	}
}
