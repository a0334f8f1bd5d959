namespace Elteno.Dxp.Web.Forms.Visuals.Plots.PlotInteraction
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using Elteno.Dxp.Application.Visuals;
	using Elteno.Dxp.Application.Visuals.Components;
	using Elteno.Dxp.Application.Visuals.ConditionalColoring;
	using Elteno.Dxp.Application.Visuals.FittingModels;
	using Elteno.Dxp.Data;
	using Elteno.Dxp.Data.Expressions;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Json;

	/// <summary>
	/// PlotInteraction for scatter plot and line chart. Should only be interacting with scatter, line and bar chart properties.
	/// </summary>
	/// <typeparam name="T">The target visualization.</typeparam>
	[DoNotUseOutsideAssembly]
	class FilterRulesPlotInteraction<T> : FittingModelPlotInteractionBase<T> where T : Visualization, IFittingModelHost
	{
		/// <summary>
		/// Text of the default expression that refers to the Y axis, used to recognize and create
		/// top-N rules.
		/// </summary>
		private readonly string expressionReferringToY;

		/// <summary>
		/// Initializes a new instance of the <see cref="FilterRulesPlotInteraction{T}"/> class.
		/// </summary>
		/// <param name="visualization">The visualization.</param>
		/// <param name="pickInfo">The pick info.</param>
		/// <param name="formattingWebControl">The formatting web control, used in shared formatting interactions</param>
		protected FilterRulesPlotInteraction(T visualization, Plot2dPickInfo pickInfo, FormattingWebControl formattingWebControl) : base(visualization, pickInfo, formattingWebControl)
		{
			var plotExpressionParsed = PlotExpressionParsed.CreateContinuousAxisThenReferenceExpression("Y");
			this.expressionReferringToY = plotExpressionParsed.AxisExpressions[0].SyntaxTree.ToString();
		}

		/// <summary>
		/// When overridden in a derived class. Creates the settings specific to the derived class.
		/// </summary>
		/// <param name="bundle">The bundle to add settings to.</param>
		protected override void CreateSettingsCore(JsonBundle bundle)
		{
			base.CreateSettingsCore(bundle);

			var scaleAxis = this.ScaleAxis;
			// show if any TopX filterRule is present
			FilterRuleCollection filterRules;
			if (scaleAxis != null && Equals(scaleAxis, this.LivePlot.XAxis) && this.LivePlot.TryGetFilterRules(out filterRules))
			{
				bool showTopXActive = false;
				int topX = -1;
				int count = 0;
				foreach (var filterRule in this.GetTopXFilterRules())
				{
					double val;
					// The largest rank wins and the enabled flag of the last convertible rule is
					// kept; ranks that are not numeric are skipped.
					if (DataType.TryConvertToNumeric(((TopBottomRuleCondition)filterRule.RuleCondition).Rank.Value, out val))
					{
						topX = Math.Max(topX, (int)val);
						showTopXActive = filterRule.Enabled;
						count++;
					}
				}

				// not showing TopX panel if more than one TopX rule is present
				if (filterRules.Count == 0 || count == 1)
				{
					bundle.Add("showTopXValue", topX == -1 ? 5 : topX);
					bundle.Add("showTopX", showTopXActive);
				}
			}
		}

		/// <summary>
		/// Applies the changes core.
		/// </summary>
		/// <param name="property">The property.</param>
		/// <param name="args">The arguments.</param>
		/// <returns>true if the change was applied; otherwise false</returns>
		protected override bool ApplyChangesCore(string property, JsonBundle args)
		{
			if ("showTopX".Equals(property, StringComparison.Ordinal))
			{
				var active = args.GetBool("active", false);
				int topx;
				FilterRuleCollection filterRules;
				// A non-integer value or a plot without filter rules is ignored but counted as
				// handled.
				if (int.TryParse(args.GetString("value", null), out topx) && this.LivePlot.TryGetFilterRules(out filterRules))
				{
					// Removing old rules and adding the new one in one transaction keeps them a
					// single change.
					this.LivePlot.Transactions.ExecuteTransaction(() =>
					{
						string yExpression = this.expressionReferringToY;
						// If no top-N rule exists the new rule stays at the end; otherwise it
						// takes the last removed rule's index and expression.
						int filterRuleIndex = filterRules.Count;
						foreach (var filterRule in this.GetTopXFilterRules())
						{
							filterRuleIndex = filterRules.IndexOf(filterRule);
							yExpression = filterRule.Expression;
							filterRules.Remove(filterRule);
						}

						filterRules.AddTopNRule(yExpression, ConditionValue.CreateLiteral(topx), false).Enabled = active;
						// AddTopNRule appends, so the new rule is moved from the end to the saved
						// index.
						filterRules.Move(filterRules.Count - 1, filterRuleIndex);
					});
				}

				return true;
			}

			return base.ApplyChangesCore(property, args);
		}

		/// <summary>
		/// Gets all TopX filterRules
		/// </summary>
		/// <returns>An enumeration of filter rules</returns>
		private IEnumerable<FilterRule> GetTopXFilterRules()
		{
			FilterRuleCollection filterRules;
			IEnumerable<FilterRule> retVal = null;
			if (this.LivePlot.TryGetFilterRules(out filterRules))
			{
				retVal = filterRules.Where(
				rule =>
				{
					if (rule.RuleCondition is TopBottomRuleCondition)
					{
						// A rule matches if its column is the Y reference, the literal placeholder
						// string, or an expression equal to the Y axis expression.
						if (rule.RuleColumn.Expression.Equals(this.expressionReferringToY, StringComparison.Ordinal) ||
							rule.RuleColumn.Expression.Equals("${Axis.Y.Expresion}", StringComparison.Ordinal) ||
							rule.RuleColumn.PlotExpressionParsed.IsEqualTo(this.LivePlot.YAxis.PlotExpression, false, true))
						{
							// Only integer-ranked, top (not bottom) rules that do not hide matched
							// items count as top-N rules.
							if (((TopBottomRuleCondition)rule.RuleCondition).Rank.DataType == DataType.Integer && !rule.HideMatchedItems)
							{
								// TOP or TOPN
								return !((TopBottomRuleCondition)rule.RuleCondition).IsBottom;
							}
						}
			}

					return false;
				});
			}

			return retVal ?? Enumerable.Empty<FilterRule>();
		}
	}
}
