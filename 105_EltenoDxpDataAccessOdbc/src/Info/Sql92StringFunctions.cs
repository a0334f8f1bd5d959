using System;

namespace Elteno.Dxp.Data.Access.Odbc.Info
{
	/// <summary>
	/// SQL_SQL92_STRING_FUNCTIONS: the SQL-92 string functions supported (SQL_SSF_* in sqlext.h).
	/// </summary>
	[Flags]
	public enum Sql92StringFunctions
	{
		None = 0,
		Lower = 0x02,
		Upper = 0x04,
	}
}
