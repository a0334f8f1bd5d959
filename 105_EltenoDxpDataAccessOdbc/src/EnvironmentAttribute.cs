namespace Elteno.Dxp.Data.Access.Odbc
{
	/// <summary>
	/// Environment attributes set through SQLSetEnvAttr (SQL_ATTR_* in sqlext.h).
	/// </summary>
	internal enum EnvironmentAttribute
	{
		OdbcVersion = 200,
	}
}
