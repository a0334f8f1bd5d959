using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export
{
	/// <summary>
	/// The orientation of an exported page. The member names are stored and name the localized
	/// texts ("PdfExport" + name).
	/// </summary>
	[ApiVersion("3.2.0")]
	public enum PageOrientation
	{
		Portrait,
		Landscape
	}
}
