using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Query
{
	/// <summary>
	/// A FULL [OUTER] JOIN operation in the FROM clause of SELECT statements.
	/// </summary>
	[DataAccessApi]
	public class SqlFullOuterJoinOperation : SqlJoinOperation
	{
		/// <summary>
		/// All fields and the structural comparison come from SqlJoinOperation. Only visitor
		/// dispatch differs per join kind.
		/// </summary>
		internal SqlFullOuterJoinOperation(SqlTableReference left, SqlTableReference right, SqlExpression condition)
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
