/*
 * Converts typed values to and from the text that STDF stores, with one Format and TryParse pair
 * per value type. Numbers and dates use the invariant culture, so text reads back the same on any
 * machine. Strings escape the five characters STDF text cannot hold. Binary becomes Base64 behind
 * a "\#" marker, split into lines. The TryParse methods report failure by returning false, while
 * TryParseString and TryParseBinary throw ArgumentNullException on a null input.
 */
using System;
using System.Globalization;
using System.Text;
using Elteno.Dxp.Data.Formats.Stdf.Private;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Data.Formats.Stdf {
	internal sealed class ValueFormatter {	
		/// <summary>
		/// Verbatim, so the token is a backslash followed by a question mark; TryParseString
		/// returns false for it, since "?" is not one of its escapes.
		/// </summary>
		public const string InvalidValueToken = @"\?";
		
		/// <summary>
		/// bool.ToString gives "True" or "False"; TryParseBool accepts these in any letter case.
		/// </summary>
		public static string FormatBool(bool value) {
			return value.ToString();
		}
		
		public static bool TryParseBool(string value, out bool result) {
			return bool.TryParse(value, out result);
		}

		/// <summary>
		/// "D" with no precision writes plain digits, with a leading "-" for negatives and no group
		/// separators, e.g. -1234 becomes "-1234".
		/// </summary>
		public static string FormatInt(int value) {
    		return value.ToString("D", CultureInfo.InvariantCulture);
		} 

		/// <summary>
		/// NumberStyles.Integer allows surrounding whitespace and a leading sign but no decimal
		/// point or thousands separator; out-of-range text such as "2147483648" returns false.
		/// </summary>
		public static bool TryParseInt(string s, out int result) {
			return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out result);
		}
		 
		public static string FormatLong(long value) {
			return value.ToString("D", CultureInfo.InvariantCulture);
		}
		
		public static bool TryParseLong(string s, out long result) {
			return long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out result);
		}

		/// <summary>
		/// "R" writes enough digits that parsing the text back yields the same float.
		/// </summary>
		public static string FormatFloat(float value) {
			return ((float)value).ToString("R", CultureInfo.InvariantCulture);
		}
		
		public static bool TryParseFloat(string s, out float result) {
			return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out result);
		}
		
		public static string FormatDouble(double value) {
			return ((double)value).ToString("R", CultureInfo.InvariantCulture);
		}

		public static bool TryParseDouble(string s, out double result) {
			return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out result);
		}

		/// <summary>
		/// The F specifiers drop trailing zeros of the fraction, and the dot as well when the
		/// fraction is zero. So 12:30:05.500 is written as "12:30:05.5" and 12:30:05.000 as
		/// "12:30:05"; ticks below a millisecond are not written.
		/// </summary>
		public static string FormatDateTime(DateTime value) {
			return value.ToString("yyyy-MM-dd HH:mm:ss.FFF", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The escaped space matches the single space FormatDateTime writes; FFF makes the fraction
		/// optional, so both forms FormatDateTime produces parse back.
		/// </summary>
		public static bool TryParseDateTime(string s, out DateTime result) {
			return DateTime.TryParseExact(s, @"yyyy-MM-dd\ HH:mm:ss.FFF", CultureInfo.InvariantCulture, DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite, out result);
		}

		public static string FormatDate(DateTime value) { 
			return value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
		}

		public static bool TryParseDate(string s, out DateTime result) {
			return DateTime.TryParseExact(s, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite, out result);
		}
		
		/// <summary>
		/// Only the time of day is written; the date part of value is ignored.
		/// </summary>
		public static string FormatTime(DateTime value) {
			return value.ToString("HH:mm:ss.FFF", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The text carries no date, so only the TimeOfDay of the result is meaningful.
		/// </summary>
		public static bool TryParseTime(string s, out DateTime result) {
			return DateTime.TryParseExact(s, "HH:mm:ss.FFF", CultureInfo.InvariantCulture, DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite, out result);
		}

		/// <summary>
		/// Builds [-][d.]hh:mm:ss[.fff], where days appear only when non-zero and milliseconds only
		/// when non-zero, padded to three digits. For example, minus 1 day, 2 h, 3 min, 4 s and 5
		/// ms gives "-1.02:03:04.005"; ticks below a millisecond are dropped.
		/// </summary>
		public static string FormatTimeSpan(TimeSpan value) {
			StringBuilder s = new StringBuilder();

			// The sign is written once and the magnitude is formatted, so every component property
			// read below is non-negative.
			if (value.Ticks < 0) {
				s.Append('-');
				value = value.Duration();
			}

			if (value.Days != 0) {
				s.Append(value.Days);
				s.Append('.');
			}

			if (value.Hours < 10) {
				s.Append('0');
			}
			s.Append(value.Hours);

			s.Append(':');

			if (value.Minutes < 10) {
				s.Append('0');
			}
			s.Append(value.Minutes);

			s.Append(':');

			if (value.Seconds < 10) {
				s.Append('0');
			}
			s.Append(value.Seconds);

			if (value.Milliseconds != 0) {
				s.Append('.');

				if (value.Milliseconds < 10) {
					s.Append("00");
				} else if (value.Milliseconds < 100) {
					s.Append('0');
				}
				s.Append(value.Milliseconds);
			}
			
			return s.ToString();
		}

		/// <summary>
		/// Whitespace is trimmed before parsing. Values with a sub-millisecond part are rejected,
		/// since FormatTimeSpan cannot write them: "00:00:00.0001" is 1000 ticks, and 1000 % 10000
		/// is not 0, so it returns false.
		/// </summary>
		public static bool TryParseTimeSpan(string s, out TimeSpan result) {
			if (String.IsNullOrEmpty(s)) {
				result = TimeSpan.Zero;
				return false;
			}
            
			if (TimeSpan.TryParse(s.Trim(), out result)) {
				if ((result.Ticks % TimeSpan.TicksPerMillisecond) != 0) {
					result = TimeSpan.Zero;
					return false;
				}
				return true;
			}
			
			return false;
		}

		/// <summary>
		/// Escapes each of the five special characters as a backslash plus a letter or itself, e.g.
		/// "a;b\c" becomes "a\sb\\c". A string containing none of them is returned unchanged.
		/// </summary>
		public static string FormatString(string value) {
			Robustness.ValidateNotNull("value", value);
			
			if (value.IndexOfAny(specialCharacters) == -1) {
				return value;
			}

			StringBuilder s = new StringBuilder(value.Length + 10);

			foreach (var c in value) {
				switch (c) {
				case '\n':
					s.Append(@"\n");
					break;
				case '\r':
					s.Append(@"\r");
					break;
				case '\t':
					s.Append(@"\t");
					break;
				case ';':
					s.Append(@"\s");
					break;
				case '\\':
					s.Append(@"\\");
					break;
				default:
					s.Append(c);
					break;
				}
			}

			return s.ToString();
		}
		
		/// <summary>
		/// Must list exactly the characters that the switch in FormatString escapes. A character
		/// missing here would skip escaping whenever it is the only special character in the
		/// string.
		/// </summary>
		private static readonly char[] specialCharacters = {'\\', '\n', '\r', '\t', ';'};

		/// <summary>
		/// Reverses FormatString, so "a\sb" gives "a;b". It returns false with a null result for an
		/// unknown escape letter or a trailing lone backslash.
		/// </summary>
		public static bool TryParseString(string s, out string result) {
			Robustness.ValidateNotNull("s", s);
			
			// Quick bailout if no back slashes found.
			if (s.IndexOfOrdinal('\\') < 0) {
				result = s;
				return true;
			}

			// Unescape back slashes.
			StringBuilder sb = new StringBuilder(s.Length);
			bool escape = false;
			foreach (var c in s) {
				if (escape != true) {
					if (c == '\\') {
						escape = true;
					} else {
						sb.Append(c);
					}
				} else {
					switch (c) {
					case 'n':
						sb.Append('\n');
						break;
					case 'r':
						sb.Append('\r');
						break;
					case 't':
						sb.Append('\t');
						break;
					case 's':
						sb.Append(';');
						break;
					case '\\':
						sb.Append('\\');
						break;
					default:
						// This case should never happen since the string is encoded using
						// the special static transforms, and not by uncontrolled external
						// sources.
						result = null;
						return false;
					}
					escape = false;
				}
			}

			// A backslash as the last character has nothing to escape, so the input is malformed.
			if (escape) {
				result = null;
				return false;
			}

			result = sb.ToString();
			return true;
		}

		public static string FormatBinary(byte[] value) {
			Robustness.ValidateNotNull("value", value);
			
			int originalLength = value.Length;
			int paddingLength = (3-(originalLength%3))%3;
			int paddedLength = ((originalLength + paddingLength) / 3) * 4;

			// Assume 76 character lines, STDF doesn't support more than 80 characters.
			int lines = Math.Max(1, (int) Math.Ceiling(paddedLength/76.0)); 
			int capacity = 2 + paddedLength + 4 * (lines - 1);

			StringBuilder s = new StringBuilder(@"\#", capacity);
			for (int i = 0; i < lines; i++) {
				// Chunk i covers bytes 57*i through 57*i+56; the last chunk takes whatever
				// remains.
				int start = i * 57;
				int length = Math.Min(57, originalLength - start);
				var encoded = Convert.ToBase64String(value, start, length, Base64FormattingOptions.None);
				s.Append(encoded);
				if (i < lines - 1) {
					s.Append(@"\r\n");
				}
			}

			return s.ToString();
		}

		/// <summary>
		/// Skips the "\#" prefix and removes the \r and \n separators written by FormatBinary. It
		/// fails on any other escape and then decodes the rest as Base64.
		/// </summary>
		public static bool TryParseBinary(string s, out byte[] result) {
			Robustness.ValidateNotNull("s", s);
			
			// The string must start with the Base64 escape sequence.
			if (!s.StartsWith("\\#", StringComparison.Ordinal)) {
				result = null;
				return false;
			}

			// Search for an illegal escape sequence, strip away the rest.
			StringBuilder sb = new StringBuilder(s.Length);
			bool escape = false;
			for (int i = 2; i < s.Length; i++) {
				char c = s[i];
				if (escape) {
					switch (c) {
					case 'n':
					case 'r':
						escape = false;
						break;
					default:
						result = null;
						return false;
					}
				} else if (c == '\\') {
					escape = true;
				} else {
					sb.Append(c);
				}
			}
			var base64 = sb.ToString();
			
			// Try to decode the string as Base64.
			try {
				result = Convert.FromBase64String(base64);
				return true;
			} catch (FormatException) {
				result = null;
				return false;
			}
		}

		/// <summary>
		/// "G" on a decimal keeps its scale, so 1.50m is written as "1.50" and parses back with the
		/// same scale.
		/// </summary>
		public static string FormatDecimal(decimal value) {
			return ((decimal)value).ToString("G", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// NumberStyles.Float allows whitespace, a leading sign, a decimal point and an exponent,
		/// but not thousands separators.
		/// </summary>
		public static bool TryParseDecimal(string s, out decimal result) {
			NumberStyles styles = NumberStyles.Float;
			return decimal.TryParse(s, styles, CultureInfo.InvariantCulture, out result);
		}
	}
}
