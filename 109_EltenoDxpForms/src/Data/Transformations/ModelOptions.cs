using System;



using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.Transformations
{
	/// <summary>
	/// Customizes the behavior applied to the model.
	/// </summary>
	[Flags]
	[DoNotUseOutsideAssembly]
	internal enum ModelOptions
	{
		/// <summary>
		/// The dialog should be set to show "select data columns" first, rather than the method.
		/// </summary>
		UseSelectColumnsDialog = 1,
		/// <summary>
		/// The model should automatically apply the method if the input are valid. 
		/// </summary>
		AutoApplyMethods = 2,
		/// <summary>
		/// The dialog should not show its menu option.
		/// </summary>
		DisableMethodsMenu = 4,
		/// <summary>
		/// Multiple expressions should be disabled.
		/// </summary>
		DisableMultipleExpressions = 8
	}
}
