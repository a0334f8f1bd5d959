using System;

using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf
{

	/// <summary>
	///  Specifies the font set used by the PDF export.
	/// </summary>
    [DoNotUseOutsideAssembly]
    [Serializable]
	[PersistenceVersion(7, 0)]
	internal enum PdfFontMode
	{
		/// <summary>
		/// Specifies the PDF export to use an automatically selected font set.
		/// </summary>
		Auto = 0,

		/// <summary>
		/// Specifies the PDF export to use the normal PDF fonts set.
		/// </summary>
		Default = 1,

		/// <summary>
		/// Specifies the PDF export to use the simplified Chinese PDF fonts set.
		/// </summary>
		Chinese = 2,

		/// <summary>
		/// Specifies the PDF export to use the Japanese PDF fonts set.
		/// </summary>
		Japanese = 3,

		/// <summary>
		/// Specifies the PDF export to use the Korean PDF fonts set.
		/// </summary>
		Korean = 4


	}
}
