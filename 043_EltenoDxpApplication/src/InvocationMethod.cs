namespace Elteno.Dxp.Application
{
	/// <summary>
	/// How an action was invoked by the user.
	/// </summary>
	internal enum InvocationMethod
	{
		/// <summary>
		/// Through one of the action's triggers (a button, a context menu item, ...).
		/// </summary>
		Trigger,

		/// <summary>
		/// From the actions flyout.
		/// </summary>
		Flyout
	}
}
