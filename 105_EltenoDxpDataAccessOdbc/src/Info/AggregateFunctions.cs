using System;

namespace Elteno.Dxp.Data.Access.Odbc.Info
{
	/// <summary>
	/// SQL_AGGREGATE_FUNCTIONS: the aggregate functions supported (SQL_AF_* in sqlext.h).
	/// </summary>
	[Flags]
	public enum AggregateFunctions
	{
		None = 0,
		Avg = 0x01,
		Count = 0x02,
		Max = 0x04,
		Min = 0x08,
		Sum = 0x10,
		Distinct = 0x20,
		All = 0x40,
	}
}
