using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Query
{
	/// <summary>
	/// A JOIN operation in the FROM clause of SELECT statements.
	/// </summary>
	[DataAccessApi]
	public abstract class SqlJoinOperation : SqlTableReference
	{
		/// <exception cref="System.ArgumentNullException"><paramref name="left"/> is null.</exception>
		protected SqlJoinOperation(SqlTableReference left, SqlTableReference right, SqlExpression condition)
		{
			Robustness.ValidateArgumentNotNull("left", left);
			Robustness.ValidateArgumentNotNull("right", right);

			Left = left;
			Right = right;
			// A null condition is allowed and is treated as TRUE.
			Condition = condition;
		}

		/// <summary>
		/// The left-hand side SqlTableReference.
		/// </summary>
		public SqlTableReference Left { get; }

		/// <summary>
		/// The right-hand side SqlTableReference.
		/// </summary>
		public SqlTableReference Right { get; }

		/// <summary>
		/// The join condition. Can be null implying TRUE condition.
		/// </summary>
		public SqlExpression Condition { get; }

		/// <inheritdoc/>
		protected override int StructuralCompareToCore(SqlTreeNode right)
		{
			var res = LexicalCompareTypeWith(right);
			if (res != 0)
			{
				return res;
			}

			return StructuralCompareToImpl((SqlJoinOperation)right);
		}

		private int StructuralCompareToImpl(SqlJoinOperation right)
		{
			// A missing condition sorts before any present one, and two missing conditions tie and
			// fall through to the operands.
			if (Condition == null)
			{
				if (right.Condition != null)
				{
					return -1;
				}
			}
			else if (right.Condition == null)
			{
				return 1;
			}
			else
			{
				var res = Condition.StructuralCompareTo(right.Condition);
				if (res != 0)
				{
					return res;
				}
			}

			// The condition is compared before the tables, so joins group by condition first.
			var res1 = Left.StructuralCompareTo(right.Left);
			if (res1 != 0)
			{
				return res1;
			}

			return Right.StructuralCompareTo(right.Right);
		}
	}
}
