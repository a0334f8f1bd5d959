namespace Elteno.Dxp.Data.Access.Odbc
{
	/// <summary>
	/// The kinds of ODBC handles (SQL_HANDLE_* in sql.h).
	/// </summary>
	internal enum HandleType : short
	{
		Environment = 1,
		Connection = 2,
		Statement = 3,
	}
}
