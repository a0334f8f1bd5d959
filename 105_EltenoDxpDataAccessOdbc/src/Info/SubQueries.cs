using System;

namespace Elteno.Dxp.Data.Access.Odbc.Info
{
	/// <summary>
	/// SQL_SUBQUERIES: the predicates that take subqueries (SQL_SQ_* in sqlext.h).
	/// </summary>
	[Flags]
	public enum SubQueries
	{
		None = 0,
	}
}
