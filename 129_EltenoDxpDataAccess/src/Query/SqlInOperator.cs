using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Query
{
	/// <summary>
	/// Represents an [NOT] IN operator.
	/// </summary>
	[DataAccessApi]
	public abstract class SqlInOperator : SqlExpression
	{
		/// <exception cref="System.ArgumentNullException"><paramref name="left"/> is null.</exception>
		protected SqlInOperator(SqlExpression left, bool negated, DataValueType expectedType)
			: base(expectedType)
		{
			// Only left is validated here. Subclasses check their own right operands.
			Robustness.ValidateArgumentNotNull("left", left);

			Left = left;
			Negated = negated;
		}

		/// <summary>
		/// The left-hand side operand.
		/// </summary>
		public SqlExpression Left { get; }

		/// <summary>
		/// A value indicating whether NOT would be emitted before IN.
		/// </summary>
		public bool Negated { get; }
	}
}
