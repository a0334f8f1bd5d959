/*
 * Wraps a single column value, or null, and gives wrapped values a total order: null first, then
 * by type full name when the types differ, otherwise by the value's own comparison. Only the
 * listed primitive, string, date, time, decimal and BinaryLargeObject types are accepted.
 */
using System;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data
{
	/// <summary>
	/// Represents a value in a data column that sorts a value based according to its defined distinct sort order.
	/// </summary>
	[PersistenceVersion(2, 0)]
	[ApiVersion("2.0")]
	[Immutable]
	[System.SerializableAttribute]
	public sealed class DistinctDataValue : IComparable<DistinctDataValue>
	{
		readonly object value;

		[ApiVersion("2.0")]
		public DistinctDataValue(object value)
		{
			if (value != null)
			{
				var type = value.GetType();
				// A null value skips this check. Any other runtime type, for example short or
				// byte, throws.
				if (!(type == typeof(int) ||
				      type == typeof(long) ||
				      type == typeof(bool) ||
				      type == typeof(string) ||
				      type == typeof(double) ||
				      type == typeof(float) ||
				      type == typeof(System.DateTime) ||
				      type == typeof(TimeSpan) ||
				      type == typeof(bool) ||
				      type == typeof(decimal) ||
				      type == typeof(BinaryLargeObject)))
				{
					throw new System.ArgumentException("Value is not of a column data type.");
				}
			}

			this.value = value;
		}

		public object Value
		{
			[ApiVersion("2.0")]
			get { return this.value; }
		}

		[ApiVersion("2.0")]
		public int CompareTo(DistinctDataValue other)
		{
			Robustness.ValidateArgumentNotNull("other", other);

			// A null value sorts before any non-null value, and two nulls compare as equal.
			if (null == this.value && null == other.value) return 0;
			if (null == this.value && null != other.value) return -1;
			if (null != this.value && null == other.value) return 1;

			var xType = this.value.GetType();
			var yType = other.value.GetType();
			if (xType != yType)
			{
				// Mixed types order by type name, so an int ("System.Int32") sorts before a string
				// ("System.String").
				return xType.FullName.CompareTo(yType.FullName);
			}
			if (xType == typeof(BinaryLargeObject))
			{
				return ((BinaryLargeObject)this.value).CompareTo((BinaryLargeObject)other.value);
			}
			return ((System.IComparable)this.value).CompareTo(other.value);
		}

		[ApiVersion("2.0")]
		public override bool Equals(object obj)
		{
			var other = obj as DistinctDataValue;
			// Uses object.Equals on the wrapped values, so a boxed int 1 and a long 1L are not
			// equal.
			return other != null && object.Equals(value, other.value);
		}

		[ApiVersion("2.0")]
		public override int GetHashCode()
		{
			return Value != null ? Value.GetHashCode() : 0;
		}
	}
}
