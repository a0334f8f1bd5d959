/*
 * Defines a snippet that divides each aggregated value by the sum of values at category index 0 on
 * the axis, minus one, giving the change relative to the first category. After the base assigns
 * its variables, CategoryIndex is bound to the column CategoryIndex.<axis>, for example
 * CategoryIndex.X for axis X.
 */
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Expressions.Preprocessing;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Data.Visuals;

namespace Elteno.Dxp.Data.Expressions.Snippets
{
	internal sealed class ChangeRelativeToStart : ExpressionSnippet
	{
		public override string DisplayName
		{
			get { return Data.Properties.Resources.ChangeRelativeToStartDisplayName; }
		}

		public override string Pattern
		{
			get
			{
				return "_::AggMethodName(_.ColumnName) THEN ([Value] / Sum(if(_.CategoryIndex = 0,[Value],0)) OVER (All(_.AxisName))) - 1";
			}
		}

		public static void AssignCategoryIndexColumnName(ExpressionPatternMatch match, string axisName)
		{
			match.AssignColumnName("CategoryIndex", new QualifiedName("CategoryIndex." + axisName, string.Empty));
		}

		protected override void AssignVariables(DataView2WithHierarchies view, PlotDataConfiguration plotDataConfiguration, ExpressionPatternMatch template, string axisName)
		{
			base.AssignVariables(view, plotDataConfiguration, template, axisName);
			AssignCategoryIndexColumnName(template, axisName);
		}
	}
}
