/*
 * Button that adds a filter rule hiding rows whose axis value is null. Invalidate records the
 * visualization and the axis's rule expression, and it enables the button only when no such rule
 * exists yet. A click adds that rule inside a transaction and places it first.
 */
using System;
using Elteno.Dxp.Application.ExpressionAdapter;
using Elteno.Dxp.Application.Visuals;

namespace Elteno.Dxp.Forms.Visuals.ExpressionSnippets
{
	class HideEmptyValuesButton : System.Windows.Forms.Button
	{
		const string AxisValueIsNullExpression = "[Axis.Value] IS NULL";
		string ruleExpression;
		Visualization visualization;
		System.ComponentModel.IContainer components;

		public HideEmptyValuesButton()
		{
			InitializeComponent();
		}

		public void Invalidate(Visualization vis, IExpressionAdapter adapter)
		{
			// Detaching first keeps repeated Invalidate calls from stacking handlers; after an
			// early return the handler stays detached.
			Click -= HideEmptyValuesButtonClick;

			var axis = adapter.Node as Axis;
			visualization = vis;
			FilterRuleCollection rules;

			if (!visualization.TryGetFilterRules(out rules) || axis == null)
			{
				Enabled = false;
				return;
			}

			// For an axis named Y this gives ${Axis.Y.Expression}, which the loop compares with
			// each rule ignoring case.
			ruleExpression = "${Axis." + axis.Name + ".Expression}";

			Enabled = true;

			FilterRule excludingRule = null;

			foreach (FilterRule rule in rules)
			{
				if (! ruleExpression.Equals(rule.Expression, StringComparison.OrdinalIgnoreCase))
					continue;

				var condition = rule.RuleCondition as ExpressionRuleCondition;

				if (condition != null && AxisValueIsNullExpression.Equals(condition.Expression, StringComparison.OrdinalIgnoreCase))
				{
					excludingRule = rule;
					break;
				}
			}
	
			Enabled = excludingRule == null;

			Click += HideEmptyValuesButtonClick;
		}

		void HideEmptyValuesButtonClick(object sender, EventArgs eventArgs)
		{
			visualization.Transactions.ExecuteTransaction(() =>
			{
				FilterRuleCollection rules;
				if (visualization.TryGetFilterRules(out rules))
				{
					rules.AddExpressionRule(ruleExpression, AxisValueIsNullExpression, true);
					// Moves the last rule, where the add is expected to put the new one, to index
					// 0 at the top of the list.
					rules.Move(rules.Count-1, 0);
				}
			});

			Enabled = false;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}
	}
}
