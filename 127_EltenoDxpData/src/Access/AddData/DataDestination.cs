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
		EditDataFunctionOutput
	}
}
