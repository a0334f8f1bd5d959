using System.Collections.Generic;
using System.Globalization;
using System.Text;

using Elteno.Dxp.Application.Visuals.Components;

using NetDateTime = System.DateTime;

namespace Elteno.Dxp.Application.Export.Excel {

	/// <summary>
	/// Turns a .NET date/time format string into an Excel number format code, or null when the
	/// format uses a part Excel cannot show.
	/// </summary>
	internal static class ExcelDateTimeFormatTranslator {

		/// <summary>
		/// Expands a standard .NET DateTime formatting string into the culture specific pattern it stands for.
		/// Custom formatting strings are returned unchanged.
		/// </summary>
		public static string ExpandStandardDateTimeFormatString (string format, CultureInfo culture) {
			DateTimeFormatInfo dtfi = culture.DateTimeFormat;
			switch (format) {
				case "d": //- The value of the associated DateTimeFormatInfo.ShortDatePattern property.
					return dtfi.ShortDatePattern;
				case "D": //- The value of the associated DateTimeFormatInfo.LongDatePattern property.
					return dtfi.LongDatePattern;
				case "f": // - The values of the associated DateTimeFormatInfo.LongDatePattern and DateTimeFormatInfo.ShortTimePattern properties, separated by a space.
					return dtfi.LongDatePattern + " " + dtfi.ShortTimePattern;
				case "F": //- The value of the associated DateTimeFormatInfo.FullDateTimePattern property.
					return dtfi.FullDateTimePattern;
				case "g": //- The values of the associated DateTimeFormatInfo.ShortDatePattern and DateTimeFormatInfo.ShortTimePattern property, separated by a space.
					return dtfi.ShortDatePattern + " " + dtfi.ShortTimePattern;
				case "G": //- The values of the associated DateTimeFormatInfo.ShortDatePattern and DateTimeFormatInfo.LongTimePattern property, separated by a space.
					return dtfi.ShortDatePattern + " " + dtfi.LongTimePattern;
				case "O": // - "yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fffffffK"
				case "o": // - "yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fffffffK"
					return @"yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fffffffK";
				case "M": //- The value of the associated DateTimeFormatInfo.MonthDayPattern property.
				case "m":
					return dtfi.MonthDayPattern;
				case "R": //- The value of the associated DateTimeFormatInfo.RFC1123Pattern property.
				case "r":
					return dtfi.RFC1123Pattern;
				case "s": //- The value of the associated DateTimeFormatInfo.SortableDateTimePattern property.
					return dtfi.SortableDateTimePattern;
				case "t": //- The value of the associated DateTimeFormatInfo.ShortTimePattern property.
					return dtfi.ShortTimePattern;
				case "T": //- The value of the associated DateTimeFormatInfo.LongTimePattern property.
					return dtfi.LongTimePattern;
				case "u": //- The value of the associated DateTimeFormatInfo.UniversalSortableDateTimePattern property.
					return dtfi.UniversalSortableDateTimePattern;
				case "U": //- The value of the associated DateTimeFormatInfo.FullDateTimePattern property. (Not UTC)
					return dtfi.FullDateTimePattern;
				case "Y": //- The value of the associated DateTimeFormatInfo.YearMonthPattern property.
				case "y":
					return dtfi.YearMonthPattern;
			}

			// Any string that is not one of the single-letter standard specifiers, including the
			// empty string, falls through here.
			return format; // Return custom unchanged for more processing.
		}

		/// <summary>
		/// Standard specifiers expand against the culture first, so "d" under en-US becomes
		/// "M/d/yyyy" and is then translated token by token.
		/// </summary>
		public static string Translate (string netFormatString, CultureInfo culture) {
			// If the entire date/time format is a standard date/time format, expand it into specific patterns
			netFormatString = ExpandStandardDateTimeFormatString(netFormatString, culture);

			return TranslateCustomString(netFormatString);
		}

		/// <summary>
		/// Returns null and logs a report message on the first fraction, era or UTC offset token;
		/// the partial output built so far is dropped.
		/// </summary>
		public static string TranslateCustomString (string netFormatString) {
			List<DateTimeTokenizer.Token> tokens = DateTimeTokenizer.Tokenize(netFormatString);

			StringBuilder excelFormat = new StringBuilder();
			foreach (var token in tokens) {
				switch (token.Type) {

					// Same as Excel.
					case DateTimeTokenType.d:
					case DateTimeTokenType.dd:
					case DateTimeTokenType.ddd:
					case DateTimeTokenType.dddd:

					case DateTimeTokenType.s:
					case DateTimeTokenType.ss:

					case DateTimeTokenType.y:
					case DateTimeTokenType.yy:

					case DateTimeTokenType.TimeSeparator:
					case DateTimeTokenType.DateSeparator:
						excelFormat.Append(token.Value);
						break;

					case DateTimeTokenType.f:
					case DateTimeTokenType.ff:
					case DateTimeTokenType.fff:
					case DateTimeTokenType.ffff:
					case DateTimeTokenType.fffff:
					case DateTimeTokenType.ffffff:
					case DateTimeTokenType.fffffff:
					case DateTimeTokenType.F:
					case DateTimeTokenType.FF:
					case DateTimeTokenType.FFF:
					case DateTimeTokenType.FFFF:
					case DateTimeTokenType.FFFFF:
					case DateTimeTokenType.FFFFFF:
					case DateTimeTokenType.FFFFFFF:
						// Fractional seconds have no mapping here, so the whole format is rejected
						// instead of being exported with a different precision.
						ExcelExportReport.Log(Properties.Resources.ExcelExportReport_FormatStringFractionsError, netFormatString);
						return null;

					case DateTimeTokenType.g:
					case DateTimeTokenType.gg:
						ExcelExportReport.Log(Properties.Resources.ExcelExportReport_FormatStringEraError, netFormatString);
						return null;

					// Both 12-hour and 24-hour .NET tokens map to the same Excel hour code;
					// whether the cell shows 12 or 24 hours depends on an AM/PM token being
					// present.
					case DateTimeTokenType.h:
					case DateTimeTokenType.H:
						excelFormat.Append("h");
						break;

					case DateTimeTokenType.hh:
					case DateTimeTokenType.HH:
						excelFormat.Append("hh");
						break;

					// Excel reads "m" as minutes or month from context, so .NET minute and month
					// tokens can share one code.
					case DateTimeTokenType.m:
					case DateTimeTokenType.M:
						excelFormat.Append("m");
						break;

					case DateTimeTokenType.mm:
					case DateTimeTokenType.MM:
						excelFormat.Append("mm");
						break;

					case DateTimeTokenType.MMM:
						excelFormat.Append("mmm");
						break;

					case DateTimeTokenType.MMMM:
						excelFormat.Append("mmmm");
						break;

					case DateTimeTokenType.t:
					case DateTimeTokenType.tt:
						excelFormat.Append("AM/PM");
						break;

					// Excel has no three or five digit year, so these all widen to the four digit
					// form.
					case DateTimeTokenType.yyy:
					case DateTimeTokenType.yyyy:
					case DateTimeTokenType.yyyyy:
						excelFormat.Append("yyyy");
						break;

					case DateTimeTokenType.z:
					case DateTimeTokenType.zz:
					case DateTimeTokenType.zzz:
						ExcelExportReport.Log(Properties.Resources.ExcelExportReport_FormatStringUtcError, netFormatString);
						return null;

					case DateTimeTokenType.Text:
						excelFormat.Append(EscapeText(token.Value));
						break;

					// Any token type not listed here stops the export with an exception instead of
					// being skipped silently.
					default:
						throw new System.NotImplementedException(string.Format("Token {0} not implemented.", token.Type));
					// The K time-zone token is dropped without a message, unlike z, so "o" still
					// translates without its zone suffix.
					case DateTimeTokenType.K:
						break;
				}
			}

			return excelFormat.ToString();
		}


		/// <summary>
		/// Quotes literal text so Excel does not read its letters as format codes, and escapes
		/// inner quotes, so ab"c becomes "ab\"c".
		/// </summary>
		internal static string EscapeText (string text) {
			bool EqualString (string text1, string text2) => text1.Equals(text2, System.StringComparison.Ordinal);

			// A single space is left bare because it is valid unquoted in an Excel format.
			if (EqualString(" ", text)) {
				return text;
			}
			return "\"" + text.Replace("\"", "\\\"") + "\"";
		}
	}
}
