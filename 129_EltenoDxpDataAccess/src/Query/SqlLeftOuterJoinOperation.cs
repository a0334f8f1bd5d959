using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Query
{
	/// <summary>
	/// A LEFT [OUTER] JOIN operation in the FROM clause of SELECT statements.
	/// </summary>
	[DataAccessApi]
	public class SqlLeftOuterJoinOperation : SqlJoinOperation
	{
		/// <summary>
		/// All state and comparison are inherited from SqlJoinOperation.
		/// </summary>
		internal SqlLeftOuterJoinOperation(SqlTableReference left, SqlTableReference right, SqlExpression condition)
			: base(left, right, condition)
		{
		}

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
	}
}
