/*
 * Flags for the scalar numeric functions an ODBC driver supports. Each function has its own bit,
 * so a driver's reply can be tested with a bitwise AND; for example, 0x00000001 | 0x00000400 means
 * Abs and Log.
 */
using System;

namespace Elteno.Dxp.Data.Access.Odbc.Info
{
	/// <summary>
	/// SQL_NUMERIC_FUNCTIONS: the scalar numeric functions supported (SQL_FN_NUM_* in sqlext.h).
	/// </summary>
	[Flags]
	public enum NumericFunctions
	{
		/// <summary>
		/// A driver that supports none of these functions gives zero, so no flag test succeeds.
		/// </summary>
		None = 0,
		Abs = 0x00000001,
		Acos = 0x00000002,
		Asin = 0x00000004,
		Atan = 0x00000008,
		Atan2 = 0x00000010,
		Ceiling = 0x00000020,
		Cos = 0x00000040,
		Cot = 0x00000080,
		Exp = 0x00000100,
		Floor = 0x00000200,
		Log = 0x00000400,
		Mod = 0x00000800,
		Sign = 0x00001000,
		Sin = 0x00002000,
		Sqrt = 0x00004000,
		Tan = 0x00008000,
		Pi = 0x00010000,
		Rand = 0x00020000,
		Degrees = 0x00040000,
		Log10 = 0x00080000,
		Power = 0x00100000,
		Radians = 0x00200000,
		Round = 0x00400000,
		Truncate = 0x00800000,
	}
}
