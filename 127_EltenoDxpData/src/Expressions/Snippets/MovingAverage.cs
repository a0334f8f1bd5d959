using System;

namespace Elteno.Dxp.Data.Expressions.Snippets
{
	/// <summary>
	/// Snippet used to apply a moving average function to the active axis.
	/// </summary>
	[Elteno.Dxp.Internal.DoNotUseOutsideAssemblyAttribute]
	sealed class MovingAverage : ExpressionSnippet
	{
		/// <summary>
		/// Display name of the snippet.
		/// </summary>
		public override string DisplayName
		{
			get { return Properties.Resources.MovingAverageDisplayName; }
		}

		/// <summary>
		/// The pattern used to create this expression snippet.
		/// </summary>
		public override string Pattern
		{
			get
			{
				// Three chained steps: aggregate, average over the last WindowSize periods, then
				// replace values whose window is not yet full.
				return string.Join(Environment.NewLine,
					"_::AggMethodName(_.ColumnName) ",
					"THEN Avg([Value]) OVER LastPeriods(_.WindowSize,_.AxisName) ",
					"THEN if(Count() OVER (LastPeriods(_.WindowSize,_.AxisName)) = _.WindowSize, [Value], _.IncompleteValue)");
			}
		}

		/// <summary>
		/// Assigns the variables for this snippet. Can be overridden if the snippet pattern uses operators that are context sensitive.
		/// </summary>
		/// <param name="view">The current Data View.</param>
		/// <param name="plotDataConfiguration">The current PlotDataConfiguration.</param>
		/// <param name="template">The current template.</param>
		/// <param name="axisName">The current axisName.</param>
		protected override void AssignVariables(DataView2WithHierarchies view, Visuals.PlotDataConfiguration plotDataConfiguration,
			ExpressionPatternMatch template, string axisName)
		{
			// A window of 10 periods; the first nine positions have fewer than 10 periods and get
			// IncompleteValue.
			template.AssignValue<int>("WindowSize", 10);
			// Null hides partial-window averages instead of showing averages over fewer periods.
			template.AssignExpression("IncompleteValue", new Data.Expressions.SyntaxTree.Parsed.ParsedNullConstant());
		}
	}
}
