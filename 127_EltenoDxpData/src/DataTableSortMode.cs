namespace Elteno.Dxp.Data
{
	using System;

	using Elteno.Dxp.Framework.Persistence;

	/// <summary>
	/// Enum representing different sorting modes to use for a DataTable.
	/// </summary>
	[Serializable]
	[PersistenceVersion(20, 0)]
	[PersistenceCompatibilityTypeAdded(20, 0)]
	internal enum DataTableSortMode
	{
		/// <summary>
		/// Special mode used for memory trigger to see if user has moved columns.
		/// </summary>
		None = 0,

		/// <summary>
		/// Use alphabetical sorting.
		/// </summary>
		Alphabetical = 1,

		/// <summary>
		/// Use alphabetical sorting in categories.
		/// </summary>
		Categorized = 2,

		/// <summary>
		/// Use structure of data sources to control ordering of columns.
		/// </summary>
		Structure = 3,

		/// <summary>
		/// Use default sorting mode for data table.
		/// </summary>
		Default = 4,
	}
}
