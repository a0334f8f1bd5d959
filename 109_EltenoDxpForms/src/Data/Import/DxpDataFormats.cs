using System.Windows.Forms;

using Elteno.Dxp.Forms;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.Import
{
	/// <summary>
	/// Class containing all data formats used by Elteno DXP.
	/// </summary>
	[DoNotUseOutsideAssembly]
	static class DxpDataFormats
	{
		/// <summary>
		/// Excel BIFF8 data source format
		/// </summary>
		public const string Biff8 = "Biff8";

		/// <summary>
		/// Excel XML data source format
		/// </summary>
		public const string ExcelXmlSpreadsheet = "XML Spreadsheet";

		/// <summary>
		/// Text data source format
		/// </summary>
		public const string Stdf = "Elteno.DataFormat.Text";
	}
}
