using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.ConditionalColoring
{
	/// <summary>
	/// Represents the expression mode of a <see cref="IValuePicker"/>.
	/// </summary>
	internal enum RuleExpressionMode
	{
		/// <summary>
		/// Bool needs a boolean result; Aggregation needs an aggregated value.
		/// </summary>
		Bool = 0,
		Aggregation = 1,
		Custom = 2
	}
}
