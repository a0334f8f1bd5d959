using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.ConditionalColoring
{
	/// <summary>
	/// Defines which type of quick-pick values are visible in a <see cref="IValuePicker"/>.
	/// </summary>
	internal enum PickerMode
	{
		/// <summary>
		/// Values are explicit; keep existing numbers when adding members.
		/// </summary>
		Date = 0,
		Time = 1,
		DateTime = 2,
		TimeSpan = 3,
		Expression = 4,
		Max = 5,
		Min = 6,
		Percent = 7,
		Percentile = 8,
		Numeric = 9,
		String = 10,
		Average = 11,
		Median = 12,
		Unknown = 13,
		PromotedExpression = 14,
		CurrentValue = 15,
		Undefined = 16
	}
}
