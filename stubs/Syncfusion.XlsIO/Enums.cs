// A stand-in for the Syncfusion.XlsIO enumerations, written from their callers (Elteno.Dxp.Data's
// Excel import and export).
namespace Syncfusion.XlsIO
{
	/// <summary>The file format of a workbook.</summary>
	public enum ExcelVersion
	{
		/// <summary>The binary .xls format (BIFF8).</summary>
		Excel97to2003,
		/// <summary>The Open XML .xlsx format.</summary>
		Excel2007
	}

	/// <summary>How a workbook stream is opened.</summary>
	public enum ExcelOpenType
	{
		/// <summary>The format is found from the stream's content.</summary>
		Automatic
	}
}
