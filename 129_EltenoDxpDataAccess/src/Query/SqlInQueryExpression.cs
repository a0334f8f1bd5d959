/*
 * Models a [NOT] IN test whose right side is a subquery. The left operand and the NOT flag live in
 * the SqlInOperator base, which rejects a null left operand, and this constructor rejects a null
 * subquery.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Query
{
	/// <summary>
	/// Represents the left IN (right) operation, where the right operand is a sub SELECT statement.
	/// </summary>
	[DataAccessApi]
	public class SqlInQueryExpression : SqlInOperator
	{
		internal SqlInQueryExpression(SqlExpression left, SqlQuery right, bool negated, DataValueType expectedType)
			: base(left, negated, expectedType)
		{
			Robustness.ValidateArgumentNotNull("right", right);

			Right = right;
		}

		/// <summary>
		/// The sub SELECT statement.
		/// </summary>
		public SqlQuery Right { get; }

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

			return StructuralCompareToImpl((SqlInQueryExpression)right);
		}

		private int StructuralCompareToImpl(SqlInQueryExpression right)
		{
			// Tie-breaks run in this order: base expression fields, left operand, the NOT flag
			// (false sorts before true, so IN precedes NOT IN), then the subquery.
			var res = BaseStructuralCompareExpressions(right);
			if (res != 0)
			{
				return res;
			}

			res = Left.StructuralCompareTo(right.Left);
			if (res != 0)
			{
				return res;
			}

			res = Negated.CompareTo(right.Negated);
			if (res != 0)
			{
				return res;
			}

			return Right.StructuralCompareTo(right.Right);
		}
	}
}
