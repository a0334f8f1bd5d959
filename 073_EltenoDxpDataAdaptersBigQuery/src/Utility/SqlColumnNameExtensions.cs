using System;
using Elteno.Dxp.Data.Access.Query;

namespace Elteno.Dxp.Data.Adapters.BigQuery.Utility
{
	/// <summary>
	/// What the adapter reads from a query column's schema.
	/// </summary>
	internal static class SqlColumnNameExtensions
	{
		private const string ExternalDataTypeAttribute = "ExternalDataType";
		private const string GeographyType = "GEOGRAPHY";

		/// <summary>
		/// True when the column's BigQuery type (its "ExternalDataType" attribute) is GEOGRAPHY.
		/// A column without schema metadata is no geography column.
		/// </summary>
		public static bool IsGeographyColumn(this SqlColumnName columnName)
		{
			return columnName.Metadata != null
				&& columnName.Metadata.Attributes.TryGetValue(ExternalDataTypeAttribute, out var externalType)
				&& string.Equals(externalType, GeographyType, StringComparison.OrdinalIgnoreCase);
		}
	}
}
