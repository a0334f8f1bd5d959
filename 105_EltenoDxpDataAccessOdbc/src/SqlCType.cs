namespace Elteno.Dxp.Data.Access.Odbc
{
	/// <summary>
	/// C data types a column is bound or read as (SQL_C_* in sqlext.h).
	/// </summary>
	internal enum SqlCType : short
	{
		Char = 1,
		Float = 7,
		Double = 8,
		Date = 91,
		Time = 92,
		Timestamp = 93,
		Bit = -7,
		TinyInt = -6,
		WChar = -8,
		SignedShort = -15,
		SignedLong = -16,
		SignedBigInt = -25,
	}
}
