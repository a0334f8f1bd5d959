using System;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Portfolio.Model
{
	/// <summary>
	/// Simple container class for a specific combination of a table, a column name and a markings name.
	/// Used by the ListFromMarked class, which otherwise become an unnecessarily deeply nested structure.
	/// </summary>
	internal class ColumnAndMarking
	{
		private string columnName;
		private string markingName;
		private string tableName;

		/// <summary>
		/// Each name must be non-null and non-empty, or the constructor throws.
		/// </summary>
		public ColumnAndMarking( string tableName, string columnName, string markingName )
		{
			TableName = tableName;
			ColumnName = columnName;
			MarkingName = markingName;
		}

		/// <exception cref="ArgumentNullException">value is null.</exception>
		/// <exception cref="ArgumentException">value is empty.</exception>
		public string ColumnName
		{
			get { return columnName; }
			set
			{
				Robustness.ValidateArgumentNotNullOrEmptyString("ColumnName", value );
				columnName = value;
			}
		}

		/// <exception cref="ArgumentNullException">value is null.</exception>
		/// <exception cref="ArgumentException">value is empty.</exception>
		public string MarkingName
		{
			get { return markingName; }
			set
			{
				Robustness.ValidateArgumentNotNullOrEmptyString("MarkingName", value);
				markingName = value;
			}
		}

		/// <exception cref="ArgumentNullException">value is null.</exception>
		/// <exception cref="ArgumentException">value is empty.</exception>
		public string TableName
		{
			get { return tableName; }
			set
			{
				Robustness.ValidateArgumentNotNullOrEmptyString("TableName", value );
				tableName = value;
			}
		}
	}
}
