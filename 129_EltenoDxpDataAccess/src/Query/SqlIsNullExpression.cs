/*
 * Node for an IS NULL test on one operand: the operand and expected type go to the
 * SqlUnaryExpression base, and both visitor entry points dispatch to this type's visitor overload.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Query
{
	/// <summary>
	/// Represents the IS NULL operator.
	/// </summary>
	[DataAccessApi]
	public class SqlIsNullExpression : SqlUnaryExpression
	{
		internal SqlIsNullExpression(SqlExpression expression, DataValueType expectedType)
			: base(expression, expectedType)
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
