using System.Windows.Forms;

using Elteno.Dxp.Data;
using Elteno.Dxp.Data.OnDemand;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.OnDemand
{
	/// <summary>
	/// This is the interface for controls that can be used for collecting data to present to an On Demand Data Source.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface IOnDemandInputControl
	{
		/// <summary>
		/// Retrieves the name of the input selector to present to the user.
		/// </summary>
		/// <returns>The display name to use.</returns>
		string DisplayName { get; }
	
		/// <summary>
		/// Indicates whether this input control should be visible to the user.
		/// </summary>
		bool Visible { get; set; }

		/// <summary>
		/// Gets or sets the internal value of this parameter.
		/// </summary>
		DataOnDemandParameterValue ParameterValue { get; set; } 

		/// <summary>
		/// Validates the input in this control.
		/// </summary>
		/// <returns>An error message if there is any error in the validated values or null if there is no error.</returns>
		string ValidateInput();

		/// <summary>
		/// Tries to set the current parameter value of this control, if it does not fit in rannge of accepted values for any reason the method should return false and not 
		/// modify the state of the control.
		/// </summary>
		/// <param name="value">The value to set this control's parameter value to, there are no restrictions on what this value may contain.</param>
		/// <returns>True if values is accepted, false otherwise.</returns>
		bool TrySetParameterValue(DataOnDemandParameterValue value);
	}
}
