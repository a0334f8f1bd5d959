using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed 
{
	/// <summary>
	/// Finds a relation expression part on a specified index.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class RelationExpressionPartFinder : ParsedSqlAstVisitor
	{
		/// <summary>
		/// This counts down from partIndex. The comparison seen when it reaches 0 is the result,
		/// and comparisons are counted left to right.
		/// </summary>
		private int partCounter;
		private ParsedSearchComparisonOperator part;

		/// <summary>
		/// Initializes a new instance of the <see cref="RelationExpressionPartFinder"/> class.
		/// </summary>
		public RelationExpressionPartFinder(int partIndex) {
			this.partCounter = partIndex;
		}

		/// <summary>
		/// Gets the found part.
		/// </summary>
		public ParsedSearchComparisonOperator Part { get { return this.part; } }

		/// <summary>
		/// Handles expressions.
		/// </summary>
		/// <param name="comparisonOperator"></param>
		public override void Visit(ParsedSearchComparisonOperator comparisonOperator) {
			// Once a part is found it is never replaced, although the counter keeps going down and
			// becomes negative.
			if (this.partCounter == 0 && this.part == null) {
				this.part = comparisonOperator;
			}
			this.partCounter--;
		}

		/// <summary>
		/// Handles binary operators.
		/// </summary>
		/// <param name="binaryOperator"></param>
		public override void Visit(ParsedBinaryOperator binaryOperator) {
			// Both checks stop the traversal early after a match. An index past the last
			// comparison leaves Part null.
			if (this.part == null) {
				binaryOperator.LeftHandSide.Accept(this);
			}

			if (this.part == null) {
				binaryOperator.RightHandSide.Accept(this);
			}
		}
	}
}
