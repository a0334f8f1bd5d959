using System;

namespace Elteno.Dxp.Data.Access.Odbc
{
	/// <summary>
	/// The types a SQL_CONVERT_* info item says a type converts to (SQL_CVT_* in sqlext.h).
	/// </summary>
	[Flags]
	public enum TypeConversionTarget
	{
		None = 0,
		Char = 0x00000001,
		Numeric = 0x00000002,
		Decimal = 0x00000004,
		Int = 0x00000008,
		SmallInt = 0x00000010,
		Float = 0x00000020,
		Real = 0x00000040,
		Double = 0x00000080,
		VarChar = 0x00000100,
		LongVarChar = 0x00000200,
		Binary = 0x00000400,
		VarBinary = 0x00000800,
		TinyInt = 0x00002000,
		BigInt = 0x00004000,
		Date = 0x00008000,
		Time = 0x00010000,
		Timestamp = 0x00020000,
		LongVarBinary = 0x00040000,
	}
}
