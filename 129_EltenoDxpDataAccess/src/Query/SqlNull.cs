/*
 * Represents a NULL literal, optionally tagged with an expected type; the parameterless
 * constructor passes null as that type. It carries no fields of its own, so comparison checks only
 * the node type.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Query
{
	/// <summary>
	/// Represents a generic NULL value.
	/// </summary>
	[DataAccessApi]
	public sealed class SqlNull : SqlExpression
	{
		internal SqlNull() : this(null)
		{
		}

		internal SqlNull(DataValueType expectedType) : base(expectedType)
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

		/// <inheritdoc/>
		protected override int StructuralCompareToCore(SqlTreeNode right)
		{
			return LexicalCompareTypeWith(right);
		}
	}
}
