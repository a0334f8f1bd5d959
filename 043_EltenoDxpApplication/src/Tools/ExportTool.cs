using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Tools
{
	/// <summary>
	/// A tool that exports a whole document; it is listed under the menu category "Export".
	/// </summary>
	[ApiVersion("2.0")]
	public abstract class ExportTool : ExportTool<Document>
	{
		internal ExportTool(ILicensedFeature requiredLicense)
			: base(requiredLicense)
		{
		}
	}
}
