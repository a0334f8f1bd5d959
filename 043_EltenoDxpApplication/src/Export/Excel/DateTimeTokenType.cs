/*
 * Lists token kinds for a date and time pattern: one member per run of pattern letters, plus time
 * separator, date separator and literal text.
 */
namespace Elteno.Dxp.Application.Export.Excel
{
	internal enum DateTimeTokenType
	{
		d,
		dd,
		ddd,
		dddd,
		f,
		ff,
		fff,
		ffff,
		fffff,
		ffffff,
		fffffff,
		F,
		FF,
		FFF,
		FFFF,
		FFFFF,
		FFFFFF,
		FFFFFFF,
		g,
		gg,
		h,
		hh,
		H,
		HH,
		K,
		m,
		mm,
		M,
		MM,
		MMM,
		MMMM,
		s,
		ss,
		t,
		tt,
		y,
		yy,
		yyy,
		yyyy,
		yyyyy,
		z,
		zz,
		zzz,
		TimeSeparator,
		DateSeparator,
		Text
	}
}
