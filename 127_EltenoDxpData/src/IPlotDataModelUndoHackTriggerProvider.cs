namespace Elteno.Dxp.Data
{
	using Elteno.Dxp.Framework.DocumentModel;

	/// <summary>
	/// Contract for classes that have these Triggers.
	/// </summary>
	internal interface IPlotDataModelUndoHackTriggerProvider : IDocumentNode
	{
		/// <summary>
		/// Returns the PlotDataModel memory trigger.
		/// </summary>
		/// <returns>The PlotDataModel memory trigger, or null if this object doesn't have one.</returns>
		Trigger GetPlotDataModelUndoHackTrigger();
	}
}
