/*
 * Holds a 64-bit integer constant whose image is its invariant-culture decimal text. CopyWith
 * rebuilds the node with a new external type and keeps the value and expected type. Comparison
 * goes by node type, base constant fields, then numeric value.
 */
using System.Globalization;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Query
{
	/// <summary>
	/// Represents an integer constant value.
	/// </summary>
	[DataAccessApi]
	public sealed class SqlIntegerValue : SqlConstantValue
	{
		internal SqlIntegerValue(long value, DataValueType expectedType, ExternalTypeInfo expectedExternalType)
			: base(expectedType, expectedExternalType)
		{
			Value = value;
		}

		/// <summary>
		/// Gets the integer value.
		/// </summary>
		public long Value { get; }

		/// <inheritdoc/>
		public override object BoxedValue => Value;

		/// <inheritdoc/>
		public override string Image => Value.ToString(CultureInfo.InvariantCulture);

		/// <inheritdoc/>
		public override SqlConstantValue CopyWith(ExternalTypeInfo expectedExternalType)
		{
			return new SqlIntegerValue(Value, ExpectedType, expectedExternalType);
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
			var res = LexicalCompareTypeWith(right);
			if (res != 0)
			{
				return res;
			}

			return StructuralCompareToImpl((SqlIntegerValue)right);
		}

		private int StructuralCompareToImpl(SqlIntegerValue right)
		{
			var res = BaseStructuralCompareConstantValues(right);
			if (res != 0)
			{
				return res;
			}

			// The difference is reduced to its sign: 5 against 3 gives diff 2 and +1, 3 against 5
			// gives -2 and -1, and equal values give 0.
			var diff = Value - right.Value;
			if (diff != 0)
			{
				return diff >= 0 ? +1 : -1;
			}
			return 0;
		}
	}
}
