namespace Elteno.Dxp.Data
{
	using Elteno.Dxp.Internal;

	/// <summary>
	/// Describes tables that allow mark selections.
	/// </summary>
	internal interface IMarkableTable
	{
		/// <summary>
		/// Gets the number of of rows in the table.
		/// </summary>
		/// <returns>The number of of rows in the table.</returns>
		int GetRowCount();

		/// <summary>
		/// Gets the table at the root of a data view hierarchy.
		/// </summary>
		/// <returns>The table at the root of a data view hierarchy.</returns>
		DataTable GetRootTable();
	}
}
