using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Import {
	/// <summary>
	/// Describes operation to be performed in case a file is missing for a data source, specifies what to do.
	/// </summary>
	internal enum MissingFileOperation
	{
		/// <summary>
		/// Ignore the missing file.
		/// </summary>
		None,

		/// <summary>
		/// Use a specified path.
		/// </summary>
		SpecifiedPath,

		/// <summary>
		/// Read all files located in the same folder.
		/// </summary>
		SamePathAsAnalysis,

		/// <summary>
		/// Load empty data table.
		/// </summary>
		LoadEmptyData,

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
