using Elteno.Dxp.Data.Formatters;

namespace Elteno.Dxp.Application.Visuals.ConditionalColoring
{
	/// <summary>
	/// Holds a formatter.
	/// </summary>
	internal interface IRuleFormatter
	{
		/// <summary>
		/// Formatter used to display rule values.
		/// </summary>
		IDataFormatter Formatter { get; }
	}
}
