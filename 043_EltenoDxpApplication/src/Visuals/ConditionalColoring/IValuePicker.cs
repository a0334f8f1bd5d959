using System.Collections.Generic;

namespace Elteno.Dxp.Application.Visuals.ConditionalColoring
{
	/// <summary>
	/// Represents a picker that can be used to select values, percents, percentiles and standard values (like min and max).
	/// </summary>
	internal interface IValuePicker
	{
		/// <summary>
		/// Gets or sets which quick-pick items that should be visible and where it should be anchored when opened.
		/// </summary>
		PickerMode PickerMode { get; set; }

		/// <summary>
		/// Gets or sets whether to show a list of value choices.
		/// </summary>
		bool ShowQuickPicker { set; }

		/// <summary>
		/// Sets the expression's mode.
		/// </summary>
		RuleExpressionMode ExpressionMode { get; set; }

		/// <summary>
		/// Whether the picker is shown.
		/// </summary>
		bool Visible { get; set; }
		/// <summary>
		/// Fills the menu with the given quick-pick items.
		/// </summary>
		void InitMenuItems(IList<QuickPickItem> quickPickItems);

		/// <summary>
		/// Clears the entered content.
		/// </summary>
		void ClearContent();

		/// <summary>
		/// Sets the shown content together with its condition value type.
		/// </summary>
		void SetContent(ConditionValueType conditionValueType, string content);
	}
}
