namespace Elteno.Dxp.Data
{
	using System;

	using Elteno.Dxp.Internal;

	/// <summary>
	/// Identifies the data selection as either a mark selection or a filter selection.
	/// </summary>
	[Serializable]
	[DoNotUseOutsideAssembly]
	internal enum DataSelectionCategory
	{
		/// <summary>
		/// Normal filtering
		/// </summary>
		Filter = 0,

		/// <summary>
		/// Normal marking
		/// </summary>
		Mark = 1,

		/// <summary>
		/// A selection that filters no table: relations do not propagate it.
		/// </summary>
		NoFilter = 2,

		/// <summary>
		/// Used for transfer of selection. Point selection will use this type.
		/// </summary>
		Other = 3,	
	}
}
