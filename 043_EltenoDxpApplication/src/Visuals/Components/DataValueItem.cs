using System;
using System.Collections.Generic;
using System.Globalization;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Components {
	/// <summary>
	/// Contains a DataValue for the tables to be sorted on and information needed for sorting.
	/// </summary>
	[Immutable]
	[DoNotUseOutsideAssembly]
	class DataValueItem : IComparable<DataValueItem> {
		readonly DataType dataType;
		readonly int originalIndex;
		readonly object value;
		readonly int subTotalLevel;
		readonly bool isSubtotalValue;

		/// <summary>
		/// Types with the same rank are compared as values of one kind, so integer, real and
		/// currency values sort together.
		/// </summary>
		static readonly Dictionary<DataType, int> TypeSortOrder = InitializeTypeSortOrder();

		/// <summary>
		/// Constructs a new DataValueItem.
		/// </summary>
		/// <param name="value">Value.</param>
		/// <param name="type">DataType.</param>
		/// <param name="index">Value index.</param>
		/// <param name="isSubtotalValue">Subtotal value.</param>
		/// <param name="subTotalLevel">Sort level.</param>
		public DataValueItem(object value, DataType type, int index, bool isSubtotalValue, int subTotalLevel) {
			this.value = value;
			dataType = type;
			originalIndex = index;
			this.subTotalLevel = subTotalLevel;
			this.isSubtotalValue = isSubtotalValue;
		}

		#region public properties
		/// <summary>
		/// Get the DataType.
		/// </summary>
		public DataType DataType {
			get { return dataType; }
		}

		/// <summary>
		/// Gets the index of the current item.
		/// </summary>
		public int Index {
			get { return originalIndex; }
		}

		/// <summary>
		/// Gets the value of the current item.
		/// </summary>
		public object Value {
			get { return value; }
		}

		/// <summary>
		/// Indicates whether this is a subtotal row.
		/// </summary>
		public bool IsSubtotalValue {
			get { return isSubtotalValue; }
		}

		/// <summary>
		/// The subtotal level. Only used when SortMode is SortWithinCategory.
		/// </summary>
		public int SubTotalLevel {
			get { return subTotalLevel; }
		}
		#endregion // public properties

		#region public methods
		/// <summary>
		/// Gets the DataValueItemComparer.
		/// </summary>
		/// <param name="sortOrder">Direction to sort the CategoryNodes.</param>
		/// <returns>DataValueItemComparer.</returns>
		public static IComparer<DataValueItem> Comparer(SortOrder sortOrder) {
			return new DataValueItemComparer(sortOrder);
		}

		#endregion // public methods

		#region IComparable<DataValueItem> Members
		/// <summary>
		/// Compares the current instance with another object of the same type.
		/// </summary>
		/// <param name="other">An object to compare with this instance.</param>
		/// <returns>
		/// Positive if x > y, 0 if x = y, negative if x &lt; y
		/// </returns>
		public int CompareTo(DataValueItem other) {
			// Subtotals always sort after ordinary values, whatever the other fields.
			if (isSubtotalValue && !other.isSubtotalValue) {
				return 1;
			}
			if (!isSubtotalValue && other.isSubtotalValue) {
				return -1;
			}
			if (subTotalLevel != other.subTotalLevel) {
				// Note the reversed operands: a higher subtotal level sorts first.
				return other.subTotalLevel.CompareTo(subTotalLevel);
			}
			int srcOrder;
			// A type missing from the table gets rank 0 and is compared as a time value.
			TypeSortOrder.TryGetValue(DataType, out srcOrder);
			int otherOrder;
			TypeSortOrder.TryGetValue(other.DataType, out otherOrder);

			// Null is checked before rank, so a null sorts after every non-null value of any type.
			if ((other.Value == null) || (Value == null)) {
				return CompareInvalid(other);
			}

			if (srcOrder != otherOrder) {
				return srcOrder.CompareTo(otherOrder);
			}
			return CompareValues(other);
		}
		#endregion // IComparable<T> Members

		#region internal methods
		private static Dictionary<DataType, int> InitializeTypeSortOrder() {
			return new Dictionary<DataType, int>(8) { { DataType.Time, 0 }, { DataType.Integer, 1 }, { DataType.Real, 1 }, { DataType.Date, 2 }, { DataType.DateTime, 2}, { DataType.Currency, 1 }, { DataType.String, 4 }, { DataType.Undefined, 5 }, { DataType.LongInteger, 1 }, { DataType.Boolean, 6 }, { DataType.TimeSpan, 7 }, { DataType.SingleReal, 1 }
			};
		}

		private int CompareInvalid(DataValueItem other) {
			if (Value == null && other.Value == null) {
				return 0;
			}
			if (Value == null && other.Value != null) {
				return 1;
			}
			if (Value != null && other.Value == null) {
				return -1;
			}
			return 0;
		}

		private int CompareValues(DataValueItem other) {
			int typeSortOrder;
			TypeSortOrder.TryGetValue(DataType, out typeSortOrder);
			switch (typeSortOrder) {
				case 0: { // time
					DateTime srcObjectToSortWith = (DateTime)Value;
					DateTime dstObjectToSort = (DateTime)other.Value;
					return srcObjectToSortWith.CompareTo(dstObjectToSort); }
				case 1: { // numbers
					// Two decimals are compared exactly; any other mix is converted to double,
					// which may lose precision for large or very exact values.
					if (Value is decimal && other.Value is decimal) {
						decimal srcObjectToSortWith = (decimal)Value;
						decimal dstObjectToSort = (decimal)other.Value;
						return srcObjectToSortWith.CompareTo(dstObjectToSort);
					}
					double srcValueToSortWith =
						Convert.ToDouble(Value, NumberFormatInfo.CurrentInfo);
					double dstValueToSort =
						Convert.ToDouble(other.Value, NumberFormatInfo.CurrentInfo);
					return srcValueToSortWith.CompareTo(dstValueToSort); }
				case 2: { // date /datetime
					DateTime srcObjectToSortWith = (DateTime)Value;
					DateTime dstObjectToSort = (DateTime)other.Value;
					return srcObjectToSortWith.CompareTo(dstObjectToSort); }
				case 4: { // string
					string srcObjectToSortWith = (string)Value;
					string dstObjectToSort = (string)other.Value;
					// Ordinal comparison ignores culture, so upper-case letters sort before
					// lower-case ones.
					return srcObjectToSortWith.CompareToOrdinal(dstObjectToSort); }
				// Undefined values are all equal, so their relative order depends on the sorter.
				case 5: // undefined
					return 0;
				case 6: { // boolean
					bool srcObjectToSortWith = (bool)Value;
					bool dstObjectToSort = (bool)other.Value;
					return srcObjectToSortWith.CompareTo(dstObjectToSort); }
				case 7: { // timespan
					TimeSpan srcObjectToSortWith = (TimeSpan)Value;
					TimeSpan dstObjectToSort = (TimeSpan)other.Value;
					return srcObjectToSortWith.CompareTo(dstObjectToSort); }
				default:
					return 0;
			}
		}
		#endregion // internal methods
	}
}
