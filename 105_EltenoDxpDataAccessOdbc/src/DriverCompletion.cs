namespace Elteno.Dxp.Data.Access.Odbc
{
	/// <summary>
	/// Whether SQLDriverConnect may show the driver's dialog (SQL_DRIVER_* in sqlext.h).
	/// </summary>
	internal enum DriverCompletion : ushort
	{
		NoPrompt = 0,
		Prompt = 2,
	}
}
