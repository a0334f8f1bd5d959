/*
 * Models a left IS right test where the right side is a truth value; neither operand is checked
 * for null on construction. Comparison orders by node type, base expression fields, the left
 * operand and then the truth value.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Query
{
	/// <summary>
	/// Represents the left IS right operation.
	/// </summary>
	[DataAccessApi]
	public class SqlIsExpression : SqlExpression
	{
		internal SqlIsExpression(SqlExpression left, SqlTruthValue right, DataValueType expectedType) : base(expectedType)
		{
			Left = left;
			Right = right;
		}

		/// <summary>
		/// The left hand side operand.
		/// </summary>
		public SqlExpression Left { get; }

		/// <summary>
		/// The right hand side operand.
		/// </summary>
		public SqlTruthValue Right { get; }

		/// <inheritdoc/>
		protected override void AcceptCore(SqlQueryVisitor visitor)
		{
			visitor.Visit(this);
		}

		/// <inheritdoc/>
		protected override T AcceptCore<T>(SqlQueryVisitor<T> visitor)
		{
			return visitor.Visit(this);
		}

		/// <inheritdoc/>
		protected override int StructuralCompareToCore(SqlTreeNode right)
		{
			var res = LexicalCompareTypeWith(right);
			if (res != 0)
			{
				return res;
			}

			return StructuralCompareToImpl((SqlIsExpression)right);
		}

		private int StructuralCompareToImpl(SqlIsExpression right)
		{
			var res = BaseStructuralCompareExpressions(right);
			if (res != 0)
			{
				return res;
			}

			// The left operand is compared before the truth value, so two IS tests on different
			// operands are ordered by those operands even when their truth values match.
			res = Left.StructuralCompareTo(right.Left);
			if (res != 0)
			{
				return res;
			}

			return Right.StructuralCompareTo(right.Right);
		}
	}
}
