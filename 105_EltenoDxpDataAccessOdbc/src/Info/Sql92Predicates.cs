using System;

namespace Elteno.Dxp.Data.Access.Odbc.Info
{
	/// <summary>
	/// SQL_SQL92_PREDICATES: the SQL-92 predicates supported (SQL_SP_* in sqlext.h).
	/// </summary>
	[Flags]
	public enum Sql92Predicates
	{
		None = 0,
		Like = 0x00000200,
	}
}
