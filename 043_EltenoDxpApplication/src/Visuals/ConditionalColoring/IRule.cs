using System.Drawing;
using Elteno.Dxp.Data.Rules;
using Elteno.Dxp.Drawing.Enums;

namespace Elteno.Dxp.Application.Visuals.ConditionalColoring
{
	/// <summary>
	/// Represents a color coloring rule.
	/// </summary>
	internal interface IRule
	{
		/// <summary>
		/// Name shown in the UI; a ManualDisplayName may be set alongside it.
		/// </summary>
		string DisplayName { get; }

		/// <summary>
		/// Gets or sets the color of this rule.
		/// </summary>
		Color Color { get; set; }

		/// <summary>
		/// Gets or sets the <see cref="MarkerShape"/> of this rule.
		/// </summary>
		MarkerShape Shape { get; set; }

		/// <summary>
		/// Gets or sets the <see cref="SfFontStyle"/> of this rule.
		/// </summary>
		SfFontStyle FontStyle { get; set; }

		/// <summary>
		/// Gets the <see cref="RuleCondition"/> of this rule.
		/// </summary>
		RuleCondition RuleCondition { get; }

		/// <summary>
		/// Name entered by the user, kept separate from DisplayName.
		/// </summary>
		string ManualDisplayName { get; set; }

		/// <summary>
		/// Whether the UI offers a reset strip for this rule.
		/// </summary>
		bool ShowResetToolStrip { get; }

		/// <summary>
		/// Column the rule is evaluated against.
		/// </summary>
		RuleColumn RuleColumn { get; }

		ColorRuleType RuleType { get; }

		/// <summary>
		/// Whether the rule is evaluated separately for each trellis cell.
		/// </summary>
		bool EvaluatePerTrellis { get; }

		/// <summary>
		/// A disabled rule stays in its collection.
		/// </summary>
		bool Enabled { get; set; }

		/// <summary>
		/// Evaluates the rule and returns the result.
		/// </summary>
		RuleResult GetResult();

		void Reset();
	}
}
