namespace Elteno.Dxp.Data.Access.Odbc
{
	/// <summary>
	/// Values of the SQL_ATTR_USE_BOOKMARKS statement attribute (SQL_UB_* in sqlext.h).
	/// </summary>
	internal enum BookmarkUsage
	{
		Off = 0,
	}
}
