using System;

namespace Elteno.Dxp.Data.Adapters.Internals.Common {
	using DataRow = System.Data.DataRow;

	/// <summary>
	/// Extensions to the <see cref="System.Data.DataRow"/> class.
	/// </summary>
	internal static class DataRowExtensions {
		/// <summary>
		/// Gets the value of a column transformed, or the default value when the row's table has no
		/// such column or the value is missing (null or <see cref="DBNull"/>).
		/// </summary>
		/// <param name="row">The row.</param>
		/// <param name="columnName">The name of the column.</param>
		/// <param name="defaultValue">The value for a missing column or value.</param>
		/// <param name="transform">Transforms a present value.</param>
		/// <returns>The transformed value, or the default value.</returns>
		public static T GetTransformedColumnValue<T>(this DataRow row, string columnName, T defaultValue, Func<object, T> transform) {
			if (columnName == null || !row.Table.Columns.Contains(columnName)) {
				return defaultValue;
			}

			object value = row[columnName];
			if (value == null || value is DBNull) {
				return defaultValue;
			}

			return transform(value);
		}
	}
}
