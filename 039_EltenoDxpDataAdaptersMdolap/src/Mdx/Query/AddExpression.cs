/*
 * An arithmetic addition node of the query tree. It holds either two operands or a whole operand
 * list through the OperatorExpression base, dispatches to the visitor's AddExpression overload and
 * orders itself structurally against other nodes.
 */
using System.Collections.Generic;

namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query
{
	/// <summary>
	/// Corresponds to the AddExpression in the grammar.
	/// </summary>
	internal class AddExpression : OperatorExpression
	{
		#region [ Member Variables ]

		/// <summary>
		/// Shares its "+" image with ConcatenationExpression; the node type, not this text, tells
		/// the two apart.
		/// </summary>
		public const string Operator = "+";

		#endregion

		#region [ Constructors ]

		public AddExpression(Expression left, Expression right)
			: base(left, Operator, right)
		{
		}

		public AddExpression(IList<Expression> operands)
			: base(Operator, operands)
		{
		}

		#endregion

		#region [ Methods ]

		[System.Diagnostics.CodeAnalysis.SuppressMessage
			("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods",
			 MessageId = "0", Justification = "Since Left is required, it will never be null")]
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

			// Reached only when both full type names matched, so the cast targets an
			// AddExpression.
			return StructuralCompareTo((AddExpression)right);
		}

		private int StructuralCompareTo(AddExpression right)
		{
			return MdxCommons.StructuralCompareTo(this.Operands, right.Operands);
		}

		#endregion
	}
}
