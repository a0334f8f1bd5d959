namespace Elteno.Dxp.Data.Access.Odbc
{
	/// <summary>
	/// Statement attributes read through SQLGetStmtAttr (SQL_ATTR_* in sqlext.h).
	/// </summary>
	internal enum StatementAttribute
	{
		UseBookmarks = 12,
	}
}
