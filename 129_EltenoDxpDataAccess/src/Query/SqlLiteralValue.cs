/*
 * Holds a textual constant whose image is the raw text unchanged; CopyWith builds a new node with
 * a different external type. Comparison orders by node type, base constant fields and then ordinal
 * string order.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Query
{
	/// <summary>
	/// Represents a textual constant value. UI quoting rules are applied for interpreting the expression.
	/// </summary>
	[DataAccessApi]
	public sealed class SqlLiteralValue : SqlConstantValue
	{
		internal SqlLiteralValue(string value, DataValueType expectedType, ExternalTypeInfo expectedExternalType) : base(expectedType, expectedExternalType)
		{
			// Null becomes the empty string, so Value and Image are never null after construction.
			Value = value ?? string.Empty;
		}

		/// <summary>
		/// Gets the textual constant value.
		/// </summary>
		public string Value { get; }

		/// <inheritdoc/>
		public override string Image => Value;

		/// <inheritdoc/>
		public override object BoxedValue => Value;

		/// <inheritdoc/>
		public override SqlConstantValue CopyWith(ExternalTypeInfo expectedExternalType)
		{
			return new SqlLiteralValue(Value, ExpectedType, expectedExternalType);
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

			return StructuralCompareToImpl((SqlLiteralValue)right);
		}

		private int StructuralCompareToImpl(SqlLiteralValue right)
		{
			var res = BaseStructuralCompareConstantValues(right);
			if (res != 0)
			{
				return res;
			}

			if (Value == null)
			{
				return right.Value == null ? 0 : -1;
			}

			if (right.Value == null)
			{
				return 1;
			}

			// Ordinal comparison goes by UTF-16 code units, not by culture: "B" sorts before "a"
			// because 'B' is 66 and 'a' is 97.
			return string.CompareOrdinal(Value, right.Value);
		}
	}
}
