using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Import {
	/// <summary>
	/// Describes what to do if data source is missing, i.e. you have a file based data source referring to 
	/// a file that can't be found.
	/// </summary>
	internal enum MissingLibrarySourceStrategy
	{
		/// <summary>
		/// Ignore the missing file.
		/// </summary>
		None,

		/// <summary>
		/// Add an empty data table.
		/// </summary>
		LoadEmptyDataTable,

		/// <summary>
		/// Add a data source and an empty data table.
		/// </summary>
		LoadEmptyDataForThisSource,

		/// <summary>
		/// Use same connection as another data source.
		/// </summary>
		UseSourceData,

		/// <summary>
		/// Do not use specified library file, use a top level library file instead.
		/// </summary>
		UseTopLevelData
	}
}
