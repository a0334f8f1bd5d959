namespace Elteno.Dxp.Data.Access.Odbc
{
	/// <summary>
	/// ODBC functions asked about through SQLGetFunctions (SQL_API_* in sql.h).
	/// </summary>
	internal enum FunctionId : ushort
	{
		SqlColumns = 40,
		SqlGetInfo = 45,
		SqlGetTypeInfo = 47,
		SqlTables = 54,
		SqlForeignKeys = 60,
		SqlPrimaryKeys = 65,
	}
}
