using System;

namespace Elteno.Dxp.Data.Access.Odbc.Info
{
	/// <summary>
	/// SQL_INFO_SCHEMA_VIEWS: the INFORMATION_SCHEMA views supported (SQL_ISV_* in sqlext.h).
	/// </summary>
	[Flags]
	public enum SqlInfoViews
	{
		None = 0,
	}
}
