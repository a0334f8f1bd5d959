using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Visuals;

namespace Elteno.Dxp.Data.Expressions.Snippets
{
	/// <summary>
	/// Snippet for applying a total percentage function to the current axis.
	/// </summary>
	[Elteno.Dxp.Internal.DoNotUseOutsideAssemblyAttribute]
	class PercentOfTotal : ExpressionSnippet
	{
		/// <summary>
		/// Display name of the snippet.
		/// </summary>
		public override string DisplayName
		{
			get { return Properties.Resources.PercentOfTotalDisplayName; }
		}

		/// <summary>
		/// The pattern used to create this expression snippet.
		/// </summary>
		public override string Pattern
		{
			// Divides each value by the sum of all values along the axis, so the results along the
			// axis sum to 1.
			get { return "_::AggMethodName(_.ColumnName) THEN [Value] / (Sum([Value]) OVER All(_.AxisName))"; }
		}

		/// <summary>
		/// Additional search words that will match this snippet.
		/// </summary>
		public override string AdditionalSearchWords
		{
			get { return Properties.Resources.PercentOfTotalAdditionalSearchWords; }
		}
	}
}
