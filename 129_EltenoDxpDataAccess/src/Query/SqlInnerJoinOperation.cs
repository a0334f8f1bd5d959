using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Query
{
	/// <summary>
	/// An INNER JOIN operation in the FROM clause of SELECT statements.
	/// </summary>
	[DataAccessApi]
	public class SqlInnerJoinOperation : SqlJoinOperation
	{
		/// <summary>
		/// All fields and the comparison come from SqlJoinOperation. Only the visitor overload
		/// differs.
		/// </summary>
		internal SqlInnerJoinOperation(SqlTableReference left, SqlTableReference right, SqlExpression condition)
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
