using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Query
{
	/// <summary>
	/// Represents an integer SQL data type (INT).
	/// </summary>
	[DataAccessApi]
	public class SqlIntegerType : SqlDataType
	{
		/// <summary>
		/// Stateless type node. Only the visitor overload distinguishes it.
		/// </summary>
		internal SqlIntegerType()
		{
		}

		/// <inheritdoc/>
		public override string TypeName => "INT";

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
