using System;

namespace Elteno.Dxp.Data.Access.Odbc.Info
{
	/// <summary>
	/// SQL_STRING_FUNCTIONS: the scalar string functions supported (SQL_FN_STR_* in sqlext.h).
	/// Locate is LOCATE with the optional start position, LocateIn its two-argument form;
	/// CharacterLength is CHAR_LENGTH and CharacterLength2 CHARACTER_LENGTH.
	/// </summary>
	[Flags]
	public enum StringFunctions
	{
		None = 0,
		Concat = 0x00000001,
		Insert = 0x00000002,
		Left = 0x00000004,
		LTrim = 0x00000008,
		Length = 0x00000010,
		Locate = 0x00000020,
		LCase = 0x00000040,
		Repeat = 0x00000080,
		Replace = 0x00000100,
		Right = 0x00000200,
		RTrim = 0x00000400,
		Substring = 0x00000800,
		UCase = 0x00001000,
		Ascii = 0x00002000,
		Char = 0x00004000,
		Difference = 0x00008000,
		LocateIn = 0x00010000,
		Soundex = 0x00020000,
		Space = 0x00040000,
		BitLength = 0x00080000,
		CharacterLength = 0x00100000,
		CharacterLength2 = 0x00200000,
		OctetLength = 0x00400000,
		Position = 0x00800000,
	}
}
