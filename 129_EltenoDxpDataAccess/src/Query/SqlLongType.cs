using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Query
{
	/// <summary>
	/// Represents a 64-bit integer SQL data type (LONG).
	/// </summary>
	[DataAccessApi]
	public class SqlLongType : SqlDataType
	{
		/// <summary>
		/// Stateless type node. Only the visitor overload distinguishes it.
		/// </summary>
		internal SqlLongType()
		{
		}

		/// <inheritdoc/>
		public override string TypeName => "LONG";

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
