/*
 * A two-operand string concatenation node, dispatched to the visitor's concatenation overload and
 * ordered by node type, then left operand, then right operand.
 */
namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query
{
	/// <summary>
	/// Corresponds to the ConcatenationExpression in the grammar.
	/// </summary>
	internal class ConcatenationExpression : BinaryExpression
	{
		#region [ Member Variables ]

		/// <summary>
		/// Same "+" image as AddExpression; the node type, not this text, separates concatenation
		/// from addition.
		/// </summary>
		public const string Operator = "+";

		#endregion

		#region [ Constructors ]

		public ConcatenationExpression(Expression left, Expression right)
			: base(left, Operator, right)
		{
		}

		#endregion

		#region [ Methods ]

		[System.Diagnostics.CodeAnalysis.SuppressMessage
			("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods",
			 MessageId = "0", Justification = "see above")]
		protected override void AcceptCore(QueryVisitor visitor)
		{
			visitor.Visit(this);
		}

		protected override int StructuralCompareToCore(AbstractSyntaxTreeNode right)
		{
			int lexicalResult = this.LexicalCompareTypeWith(right);
			if (lexicalResult != 0)
			{
				return lexicalResult;
			}

			// The cast is reached only after the full type names matched.
			return StructuralCompareTo((ConcatenationExpression)right);
		}

		private int StructuralCompareTo(ConcatenationExpression right)
		{
			// Left operands decide first; right operands only break ties.
			return StructuralCompareSubExpressions(right);
		}

		#endregion
	}
}
