using System;

namespace Elteno.Dxp.Data.Access.Odbc.Info
{
	/// <summary>
	/// SQL_CONVERT_FUNCTIONS: the conversion functions supported (SQL_FN_CVT_* in sqlext.h).
	/// </summary>
	[Flags]
	public enum SqlConvertFunctions
	{
		None = 0,
		Convert = 0x01,
		Cast = 0x02,
	}
}
