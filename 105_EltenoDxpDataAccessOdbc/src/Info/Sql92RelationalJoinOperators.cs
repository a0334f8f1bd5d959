using System;

namespace Elteno.Dxp.Data.Access.Odbc.Info
{
	/// <summary>
	/// SQL_SQL92_RELATIONAL_JOIN_OPERATORS: the SQL-92 joins supported (SQL_SRJO_* in
	/// sqlext.h). FullJoin is FullOuterJoin under another name.
	/// </summary>
	[Flags]
	public enum Sql92RelationalJoinOperators
	{
		None = 0,
		CrossJoin = 0x0002,
		FullOuterJoin = 0x0008,
		FullJoin = FullOuterJoin,
		InnerJoin = 0x0010,
		LeftOuterJoin = 0x0040,
		RightOuterJoin = 0x0100,
		Union = 0x0200,
	}
}
