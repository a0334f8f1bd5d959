using System;

namespace Elteno.Dxp.Data.Access.Odbc.Info
{
	/// <summary>
	/// SQL_SQL92_VALUE_EXPRESSIONS: the SQL-92 value expressions supported (SQL_SVE_* in
	/// sqlext.h).
	/// </summary>
	[Flags]
	public enum Sql92ValueExpressions
	{
		None = 0,
		Case = 0x01,
		Coalesce = 0x04,
		Nullif = 0x08,
	}
}
