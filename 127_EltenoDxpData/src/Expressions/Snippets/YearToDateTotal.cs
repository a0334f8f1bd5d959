namespace Elteno.Dxp.Data.Expressions.Snippets
{
	/// <summary>
	/// Snippet for applying a cumulative sum over years to the current axis.
	/// </summary>
	[Elteno.Dxp.Internal.DoNotUseOutsideAssemblyAttribute]
	sealed class YearToDateTotal : ExpressionSnippet
	{
		/// <summary>
		/// Display name of the snippet.
		/// </summary>
		public override string DisplayName
		{
			get { return Properties.Resources.YearToDateTotalDisplayName; }
		}

		/// <summary>
		/// The pattern used to create this expression snippet.
		/// </summary>
		public override string Pattern
		{
			get
			{
				// The running sum is limited to periods in the current year, so it restarts at
				// each year boundary.
				return "_::AggMethodName(_.ColumnName) " +
					"THEN Sum([Value]) OVER Intersect(AllPrevious(_.AxisName), NavigatePeriod(_.AxisName, 'Year', 0, 0))";
			}
		}
	}
}
