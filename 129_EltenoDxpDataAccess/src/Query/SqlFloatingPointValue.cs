/*
 * Holds a double constant for a query tree and renders it as text that always reads as floating
 * point. The general image uses the "G" format and the round-trip image uses "R", and both go
 * through one shared formatter. Structural comparison orders first by node type and the base
 * constant fields, then by value within a small tolerance.
 */
using System;
using System.Globalization;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Query
{
	/// <summary>
	/// Represents a constant floating point value.
	/// </summary>
	[DataAccessApi]
	public sealed class SqlFloatingPointValue : SqlConstantValue
	{
		internal SqlFloatingPointValue(double value, DataValueType expectedType, ExternalTypeInfo expectedExternalType)
			: base(expectedType, expectedExternalType)
		{
			Value = value;
		}

		/// <summary>
		/// Gets the constant floating point value.
		/// </summary>
		public double Value { get; }

		/// <inheritdoc/>
		public override object BoxedValue => Value;

		/// <inheritdoc/>
		public override string Image => GetImage("G");

		/// <summary>
		/// Gets the round trip image of the constant floating point value.
		/// </summary>
		public string RoundTripImage => GetImage("R");

		/// <summary>
		/// Formats with the invariant culture and adds a decimal point when there is none, so the
		/// text is not read as an integer: 3 becomes "3.0", 1E+20 becomes "1.0E+20" with the point
		/// placed before the exponent, and 2.5 stays "2.5".
		/// </summary>
		private string GetImage(string format)
		{
			var image = Value.ToString(format, CultureInfo.InvariantCulture);
			if (!image.ContainsOrdinal("."))
			{
				var idx = image.IndexOfAny(new char[] { 'e', 'E' });
				if (idx == -1)
				{
					image += ".0";
				}
				else
				{
					image = image.Substring(0, idx) + ".0" + image.Substring(idx);
				}
			}

			return image;
		}

		/// <inheritdoc/>
		public override SqlConstantValue CopyWith(ExternalTypeInfo expectedExternalType)
		{
			return new SqlFloatingPointValue(Value, ExpectedType, expectedExternalType);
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

			return StructuralCompareToImpl((SqlFloatingPointValue)right);
		}

		private int StructuralCompareToImpl(SqlFloatingPointValue right)
		{
			var res = BaseStructuralCompareConstantValues(right);
			if (res != 0)
			{
				return res;
			}

			var diff = Value - right.Value;
			// Values closer than 1e-9 count as equal; for example 0.1+0.2 against 0.3 differs by
			// about 5.6e-17 and yields 0.
			if (Math.Abs(diff) < 1e-9) // Double comparison tolerance.
			{
				return 0;
			}
			else
			{
				return diff < 0 ? -1 : 1;
			}
		}
	}
}
