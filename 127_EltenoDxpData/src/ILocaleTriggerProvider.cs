namespace Elteno.Dxp.Data
{
	using Elteno.Dxp.Framework.DocumentModel;

	/// <summary>
	/// Contract for objects that have a Locale Trigger
	/// </summary>
	internal interface ILocaleTriggerProvider
	{
		/// <summary>
		/// Returns the Locale trigger.
		/// </summary>
		/// <returns>The trigger, or null if this object doesn't have one.</returns>
		Trigger GetLocaleTrigger();
	}
}
