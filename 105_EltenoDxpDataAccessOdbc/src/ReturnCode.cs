namespace Elteno.Dxp.Data.Access.Odbc
{
	/// <summary>
	/// The SQLRETURN codes an ODBC call answers with (sql.h).
	/// </summary>
	internal enum ReturnCode : short
	{
		Success = 0,
		SuccessWithInfo = 1,
		StillExecuting = 2,
		NeedData = 99,
		NoData = 100,
		Error = -1,
		InvalidHandle = -2,
	}
}
