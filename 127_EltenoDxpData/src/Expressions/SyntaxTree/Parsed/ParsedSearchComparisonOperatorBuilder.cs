/*
 * Holds a comparison operator's symbol and its two already-parsed operands, then Build joins them
 * with the Alias and Layout exposed by the base builder into an immutable
 * ParsedSearchComparisonOperator.
 */
using antlr.collections;

using Elteno.Dxp.Data.Expressions.Parser;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed
{
	/// <summary>
	/// Builder for a ParsedSearchComparisonOperator instance.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class ParsedSearchComparisonOperatorBuilder : ParsedSelectItemBuilder
	{
		private readonly string operatorSymbol;
		private readonly ParsedSelectItem leftHandSide;
		private readonly ParsedSelectItem rightHandSide;

		/// <summary>
		/// Creates an instance of ParsedSearchComparisonOperatorBuilder
		/// </summary>
		public ParsedSearchComparisonOperatorBuilder(string operatorSymbol, ParsedSelectItem leftHandSide, ParsedSelectItem rightHandSide, AST ast)
			: base(ast)
		{
			this.operatorSymbol = operatorSymbol;
			this.leftHandSide = leftHandSide;
			this.rightHandSide = rightHandSide;
		}

		/// <inheritdoc />
		public override ParsedSelectItem Build()
		{
			// Arguments are checked only here, by the node constructor, so a null or empty
			// operator or a null operand fails when Build runs, not when the builder is created.
			return new ParsedSearchComparisonOperator(operatorSymbol, leftHandSide, rightHandSide, Alias, Layout);
		}
	}
}
