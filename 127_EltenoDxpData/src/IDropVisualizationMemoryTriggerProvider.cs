namespace Elteno.Dxp.Data
{
	using Elteno.Dxp.Framework.DocumentModel;

	/// <summary>
	/// Contract for classes that have these Triggers.
	/// </summary>
	internal interface IDropVisualizationMemoryTriggerProvider
	{
		/// <summary>
		/// Returns the drop visualization memory trigger.
		/// </summary>
		/// <returns>The IDropVisualizationMemoryTrigger, or null if this object doesn't have one.</returns>
		Trigger GetDropVisualizationMemoryTrigger();
	}
}
