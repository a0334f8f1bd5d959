/*
 * A logical AND node with exactly two operands, dispatched to the visitor's AND overload and
 * ordered by node type, then left operand, then right operand.
 */
namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query
{
	/// <summary>
	/// Corresponds to the AndExpression in the grammar.
	/// </summary>
	internal class AndExpression : BinaryExpression
	{
		#region [ Member Variables ]

		public const string Operator = "AND";

		#endregion

		#region [ Constructors ]

		public AndExpression(Expression left, Expression right)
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

			// The cast only runs once the full type names matched, so right is an AndExpression
			// here.
			return StructuralCompareTo((AndExpression)right);
		}

		private int StructuralCompareTo(AndExpression right)
		{
			// Right sides are compared only when the left sides tie.
			return StructuralCompareSubExpressions(right);
		}

		#endregion
	}
}
