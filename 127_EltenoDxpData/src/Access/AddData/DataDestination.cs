namespace Elteno.Dxp.Data.Access.AddData
{
	/// <summary>
	/// Tells the add-data flow what the incoming data should replace or extend.
	/// </summary>
	internal enum DataDestination
	{
		AddData,
		ReplaceTable,
		AddRows,
		EditSource,
		ReplaceSource,
		AddColumns,
		AddImportedTables,
		EditDataFunctionOutput,

		/// <summary>
		/// The data goes to a new page.
		/// </summary>
		AddNewPage,

		/// <summary>
		/// No destination has been chosen yet.
		/// </summary>
		Unspecified,

		/// <summary>
		/// The data becomes a new table that is not yet placed in the analysis.
		/// </summary>
		FloatingTable,

		/// <summary>
		/// The data replaces the table selected by the user.
		/// </summary>
		ReplaceSelectedTable,

		/// <summary>
		/// The data is only examined for information; nothing is added.
		/// </summary>
		Information,

		/// <summary>
		/// The data starts a new analysis.
		/// </summary>
		NewAnalysis,

		/// <summary>
		/// The data is shown as a mod visualization.
		/// </summary>
		AsModVisualization,

		/// <summary>
		/// The data goes to a text area of the analysis.
		/// </summary>
		TextArea,

		/// <summary>A destination chosen by the caller, not one of the above.</summary>
		Custom
	}
}
