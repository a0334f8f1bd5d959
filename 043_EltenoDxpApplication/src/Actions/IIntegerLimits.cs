using Elteno.Dxp.Application.Actions.Dto;

namespace Elteno.Dxp.Application.Actions
{
	/// <summary>
	/// Implemented by a type handler whose values are bounded integers; the limits are sent to the
	/// prompt UI.
	/// </summary>
	internal interface IIntegerLimits
	{
		/// <summary>
		/// Gets the maximum and minimum allowed values.
		/// </summary>
		IntegerLimits GetIntegerLimits();
	}
}
