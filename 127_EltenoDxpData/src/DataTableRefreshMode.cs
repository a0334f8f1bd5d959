namespace Elteno.Dxp.Data
{
	using Elteno.Dxp.Framework.Persistence;

	/// <summary>
	/// Defines how a data table should handle changes from its producers.
	/// </summary>
	[PersistenceVersion(2, 0)]
	internal enum DataTableRefreshMode
	{
		/// <summary>
		/// Read only updated data when the table is used even if the table is visible.
		/// </summary>
		Manual = 0,

		/// <summary>
		/// Update the data table when the table is used or is visible.
		/// </summary>
		Automatic = 1,
	}
}
