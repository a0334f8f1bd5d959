using System;

namespace Elteno.Dxp.Data.Expressions.Snippets
{
	/// <summary>
	/// Snippet providing an alterative "percent of total" function that calculates over Count()
	/// instead of over the column in context.
	/// </summary>
	[Elteno.Dxp.Internal.DoNotUseOutsideAssemblyAttribute]
	sealed class PercentOfTotalCount : PercentOfTotal
	{
		/// <summary>
		/// Gets the default rolling aggregation method to use with this snippet, if applicable.
		/// </summary>
		public override string AggregationMethodName
		{
			// Counting rows makes the pattern below an empty-argument aggregation.
			get { return "Count"; }
		}

		/// <summary>
		/// Display name of the snippet.
		/// </summary>
		public override string DisplayName
		{
			get { return Properties.Resources.PercentOfTotalDisplayName + " " + Properties.Resources.AxisExpressionRowCountDisplayName; }
		}

		public override string Pattern
		{
			// Same division as the base, but the aggregation takes no column, so no ColumnName
			// slot exists to fill.
			get { return "_::AggMethodName() THEN [Value] / (Sum([Value]) OVER All(_.AxisName))"; }
		}

		/// <summary>
		/// Column, data type and aggregation checks are skipped entirely; only a row-count
		/// expression qualifies.
		/// </summary>
		public override bool CanBeUsedOn(DataTable dataTable, Visuals.PlotDataConfiguration plotDataConfiguration, AxisExpressionParsed expression, QualifiedName qualifiedName, Predicate<DataType> isSupportedDataType, string aggregationMethodName)
		{
			// PercentOfTotalCount only works on row-counts.
			return expression.IsRowCount;
		}
	}
}
