using System;

namespace Elteno.Dxp.Data.Access.Odbc.Info
{
	/// <summary>
	/// SQL_TIMEDATE_FUNCTIONS: the scalar date and time functions supported (SQL_FN_TD_* in
	/// sqlext.h).
	/// </summary>
	[Flags]
	public enum TimeDateFunctions
	{
		None = 0,
		Curdate = 0x00000002,
		DayOfMonth = 0x00000004,
		DayOfWeek = 0x00000008,
		DayOfYear = 0x00000010,
		Month = 0x00000020,
		Quarter = 0x00000040,
		Week = 0x00000080,
		Year = 0x00000100,
		Curtime = 0x00000200,
		Hour = 0x00000400,
		Minute = 0x00000800,
		Second = 0x00001000,
		Dayname = 0x00008000,
		CurrentDate = 0x00020000,
		CurrentTime = 0x00040000,
		CurrentTimestamp = 0x00080000,
		Extract = 0x00100000,
	}
}
