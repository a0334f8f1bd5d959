using System;

namespace Elteno.Dxp.Data.Access.Odbc.Info
{
	/// <summary>
	/// SQL_OJ_CAPABILITIES: the outer joins the ODBC escape supports (SQL_OJ_* in sqlext.h).
	/// </summary>
	[Flags]
	public enum OuterJoins
	{
		None = 0,
		LeftSupport = 0x01,
		RightSupport = 0x02,
		FullSupport = 0x04,
	}
}
