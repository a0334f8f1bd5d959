using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Query
{
	/// <summary>
	/// Represents a numeric SQL data type (NUMERIC).
	/// </summary>
	[DataAccessApi]
	public class SqlNumericType : SqlDataType
	{
		/// <summary>
		/// Stateless type node. Only the visitor overload distinguishes it.
		/// </summary>
		internal SqlNumericType()
		{
		}

		/// <inheritdoc/>
		public override string TypeName => "NUMERIC";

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
