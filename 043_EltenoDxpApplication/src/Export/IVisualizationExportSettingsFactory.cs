namespace Elteno.Dxp.Application.Export
{
	/// <summary>
	/// Gives the default export settings of one kind of visualization. The view registry holds one
	/// factory for each exportable visualization type.
	/// </summary>
	internal interface IVisualizationExportSettingsFactory
	{
		/// <summary>
		/// The settings a new report entry for the visualization starts with.
		/// </summary>
		VisualizationExportSettings CreateDefault();
	}
}
