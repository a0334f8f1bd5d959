namespace Elteno.Dxp.Data.Expressions.Snippets
{
	/// <summary>
	/// Snippet used to apply year to date growth calculation to the current axis.
	/// </summary>
	[Elteno.Dxp.Internal.DoNotUseOutsideAssemblyAttribute]
	sealed class YearToDateGrowth : ExpressionSnippet
	{
		/// <summary>
		/// Display name of the snippet.
		/// </summary>
		public override string DisplayName
		{
			get { return Properties.Resources.YearToDateGrowthDisplayName; }
		}

		/// <summary>
		/// The pattern used to create this expression snippet.
		/// </summary>
		public override string Pattern
		{
			get
			{
				// Sums the year-to-date value, then compares it to the first value in the previous
				// year; for example 120 against 100 gives 0.2.
				return "_::AggMethodName(_.ColumnName) " +
					"THEN Sum([Value]) OVER Intersect(AllPrevious(_.AxisName), NavigatePeriod(_.AxisName, 'Year', 0, 0)) " +
					"THEN ([Value] / (First([Value]) OVER NavigatePeriod(_.AxisName, 'Year', -1))) - 1";
			}
		}
	}
}
