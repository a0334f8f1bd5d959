/*
 * Defines the compound annual growth rate snippet: the value over the summed value Distance years
 * away, raised to one over the year difference, minus one. AssignVariables looks one year back
 * with Distance -1 and binds YearLevelColumn to the column <axis>.Year.
 */
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Expressions.Preprocessing;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Data.Visuals;

namespace Elteno.Dxp.Data.Expressions.Snippets
{
	internal sealed class CompoundAnnualGrowthRate : ExpressionSnippet
	{
		public override string DisplayName
		{
			get { return Data.Properties.Resources.CompoundAnnualGrowthRateDisplayName; }
		}

		public override string Pattern
		{
			get
			{
				// If the year values differ by 2 the exponent is 1 / 2, so a ratio of 1.21 gives
				// 1.21 ^ 0.5 - 1 = 0.1; Real keeps the ratio from being computed as an integer.
				return "_::AggMethodName(_.ColumnName) THEN (Real([Value] / Sum([Value]) OVER (NavigatePeriod(_.AxisName, 'Year', _.Distance))) ^ (1 / (_.YearLevelColumn - First(_.YearLevelColumn) OVER (NavigatePeriod(_.AxisName, 'Year', _.Distance))))) -1";
			}
		}

		public override string AdditionalSearchWords
		{
			get
			{			
				return "cagr";
			}
		}

		public static void AssignYearLevelColumnName(ExpressionPatternMatch match, string axisName)
		{
			match.AssignColumnName("YearLevelColumn", new QualifiedName(axisName + ".Year", string.Empty));
		}

		protected override void AssignVariables(DataView2WithHierarchies view, PlotDataConfiguration plotDataConfiguration, ExpressionPatternMatch template, string axisName)
		{
			template.AssignValue<int>("Distance", -1);

			AssignYearLevelColumnName(template, axisName);
		}
	}
}
