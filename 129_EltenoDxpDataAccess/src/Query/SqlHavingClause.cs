using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Query
{
	/// <summary>
	/// Represents a HAVING clause, in a SELECT statement. This clause can only be specified when there is a SqlGroupByClause
	/// specified for the SELECT statement (in this case the HAVING clause is applied after the grouping/aggregation
	/// operation).
	/// </summary>
	[DataAccessApi]
	public sealed class SqlHavingClause : SqlTreeNode
	{
		internal SqlHavingClause(SqlExpression expression)
		{
			// No null check, so structural comparison assumes a non-null expression.
			Expression = expression;
		}

		/// <summary>
		/// The expression following the HAVING keyword.
		/// </summary>
		public SqlExpression Expression { get; }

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

			return StructuralCompareToImpl((SqlHavingClause)right);
		}

		private int StructuralCompareToImpl(SqlHavingClause right)
		{
			return Expression.StructuralCompareTo(right.Expression);
		}
	}
}
