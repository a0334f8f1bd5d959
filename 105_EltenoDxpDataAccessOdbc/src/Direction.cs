namespace Elteno.Dxp.Data.Access.Odbc
{
	/// <summary>
	/// Fetch directions of SQLDrivers and SQLDataSources (SQL_FETCH_* in sqlext.h).
	/// </summary>
	internal enum Direction : ushort
	{
		Next = 1,
		First = 2,
		FirstUser = 31,
		FirstSystem = 32,
	}
}
