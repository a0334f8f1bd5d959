namespace Elteno.Dxp.Application
{
	/// <summary>
	/// How the data panel sorted its columns; stored by files older than version 20.
	/// </summary>
	public enum DataPanelSortMode
	{
		/// <summary>
		/// No sort mode was stored (files older than version 16).
		/// </summary>
		Unknown,

		/// <summary>
		/// The columns are in data table order.
		/// </summary>
		None,

		/// <summary>
		/// The columns are sorted by name.
		/// </summary>
		Alphabetical,

		/// <summary>
		/// The columns are grouped by category.
		/// </summary>
		Categorized,

		/// <summary>
		/// The columns are shown in the structure of the data.
		/// </summary>
		Structure
	}
}
