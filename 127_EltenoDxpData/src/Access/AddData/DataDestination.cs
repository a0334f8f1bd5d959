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
		Unspecified
	}
}
