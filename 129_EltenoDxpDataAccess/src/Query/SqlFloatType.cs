using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Query
{
	/// <summary>
	/// Represents a floating point SQL data type (FLOAT).
	/// </summary>
	[DataAccessApi]
	public class SqlFloatType : SqlDataType
	{
		/// <summary>
		/// Stateless type node, so the only difference between instances is which visitor overload
		/// they dispatch to.
		/// </summary>
		internal SqlFloatType()
		{
		}

		/// <inheritdoc/>
		public override string TypeName => "FLOAT";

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
