/*
 * Holds the values given to its constructor for one column: its name, the row, distinct and null
 * counts, the maximum and average frequency, and a date-time range, each exposed through an
 * internal read-only property. All fields are readonly, so an instance cannot change after it is
 * built.
 */
using System;

namespace Elteno.Dxp.Application.Insights.DataCorrelation
{
	/// <summary>
	/// Helper class for holding column metadata
	/// </summary>
	internal class DataCorrelationInsightColumnMetaData
	{
		private readonly string columnName;
		private readonly int distinctCount;
		private readonly int rowCount;
		private readonly int nullCount;
		private readonly TimeSpan dateTimeRange;
		private readonly double maxFrequency;
		private readonly double avgFrequency;

		internal string ColumnName => this.columnName;
		internal int DistinctCount => this.distinctCount;
		internal int RowCount => this.rowCount;
		internal int NullCount => this.nullCount;
		internal TimeSpan DateTimeRange => this.dateTimeRange;
		internal double MaxFrequency => this.maxFrequency;
		internal double AvgFrequency => this.avgFrequency;

		/// <summary>
		/// The parameters take rowCount before distinctCount, unlike the field order, so positional
		/// callers must follow this signature.
		/// </summary>
		internal DataCorrelationInsightColumnMetaData(string columnName, int rowCount, int distinctCount, int nullCount, double maxFrequency, double avgFrequency, TimeSpan dateTimeRange)
		{
			this.columnName = columnName;
			this.distinctCount = distinctCount;
			this.rowCount = rowCount;
			this.nullCount = nullCount;
			this.maxFrequency = maxFrequency;
			this.dateTimeRange = dateTimeRange;
			this.avgFrequency = avgFrequency;
		}
	}
}
