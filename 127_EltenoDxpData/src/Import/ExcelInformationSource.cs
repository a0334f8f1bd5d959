using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Data.Import {
	/// <summary>
	/// Information source (aka generated via/based on) of file specific Excel import settings (TextFileImportSettings)
	/// </summary>
	internal enum ExcelInformationSource
	{
		/// <summary>
		/// None
		/// </summary>
		None = 0,

		/// <summary>
		/// User have specified an explicit import settings (i.e. a null TextFileDataSource.LoadSpecificImportSettings)
		/// </summary>
		UserDefined = 1,

		/// <summary>
		/// User TypeRowSettings (NameLine is null)
		/// </summary>
		TypeRow = 2,

		/// <summary>
		/// User CombiSettings : TypeRowSettings
		/// </summary>
		NameRow = 3,

		/// <summary>
		/// Heuristics
		/// </summary>
		Heuristics = 4,

		/// <summary>
		/// Generated
		/// </summary>
		Generated = 5
	}
}
