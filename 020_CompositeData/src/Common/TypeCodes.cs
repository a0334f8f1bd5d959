/*
 * Byte tags that name the kind of each value, or a row marker, in the driver's data stream, plus
 * toString, which turns a tag into a short lowercase name. The codes fall into groups: primitives
 * and strings from 1, decimal variants from 10, date and time variants from 20, single values and
 * structure markers from 30 to 60, zigzag forms from 61, a row-stream set from 70, and intervals
 * from 101. Each value must stay distinct unless a name is declared as an alias of another.
 */
namespace Composite.Data.Common
{
	using System;
	using System.Data.Common;

	using Composite.Data;

	internal class TypeCodes
	{
		/// <summary>
		/// Primitive and string tags 1 to 9; toString names all of them.
		/// </summary>
		public const byte BYTE = 1;
		public const byte SHORT = 2;
		public const byte INT = 3;
		public const byte LONG = 4;
		public const byte FLOAT = 5;
		public const byte DOUBLE = 6;
		public const byte BOOLEAN = 7;
		public const byte CHAR = 8;
		public const byte STRING = 9;
		/// <summary>
		/// Decimal tags 10 to 14; toString names only BIG_DECIMAL, and the other four print as
		/// unknown.
		/// </summary>
		public const byte BIG_DECIMAL = 10;
		public const byte BIG_DECIMAL_LONG = 11;
		public const byte BIG_DECIMAL_ORACLE = 12;
		public const byte BIG_DECIMAL_SQL_SERVER_MONEY4 = 13;
		public const byte BIG_DECIMAL_SQL_SERVER_MONEY8 = 14;
		/// <summary>
		/// Date and time tags 20 to 29; toString names only 20 to 22, and the variants 23 to 29
		/// print as unknown.
		/// </summary>
		public const byte DATE = 20;
		public const byte TIME = 21;
		public const byte TIMESTAMP = 22;
		public const byte TIMESTAMP_ORACLE = 23;
		public const byte TIMESTAMP_SQL_SERVER = 24;
		public const byte TIME_SQL_SERVER = 25;
		public const byte DATE_SQL_SERVER = 26;
		public const byte TIMESTAMP_UTF16LE_SQL_SERVER = 27;
		public const byte TIME_UTF16LE_SQL_SERVER = 28;
		public const byte DATE_UTF16LE_SQL_SERVER = 29;
		/// <summary>
		/// NULL through CURSOR_ID tag single values; ROW, BLOB and CLOB continue from 40.
		/// </summary>
		public const byte NULL = 30;
		public const byte ARRAY = 31;
		public const byte BINARY = 32;
		public const byte CURSOR_ID = 33;
		public const byte ROW = 40;
		public const byte BLOB = 41;
		public const byte CLOB = 42;

		/// <summary>
		/// END has its own toString name; UNKNOWN has no case and reaches the default branch, which
		/// gives the same text "unknown".
		/// </summary>
		public const byte END = 50;
		public const byte UNKNOWN = 60;

		/// <summary>
		/// Zigzag tags 61 to 64, with the nullable string form placed apart at 115; toString names
		/// all five.
		/// </summary>
		public const byte ZIGZAG_STRING = 61;
		public const byte ZIGZAG_INT = 62;
		public const byte ZIGZAG_SHORT = 63;
		public const byte ZIGZAG_LONG = 64;

		// data types for interval year and interval day
		public const byte INTERVAL_YEAR = 101;
		/// <summary>
		/// Single-field interval tags follow INTERVAL_YEAR, one apart, up to 106.
		/// </summary>
		public const byte INTERVAL_MONTH = 102;
		public const byte INTERVAL_DAY = 103;
		public const byte INTERVAL_HOUR = 104;
		public const byte INTERVAL_MINUTE = 105;
		public const byte INTERVAL_SECOND = 106;

		/// <summary>
		/// Compound interval tags 107 to 113; INTERVAL_DAY_TO_MINUTE and INTERVAL_MINUTE_TO_SECOND
		/// have no toString case and print as unknown.
		/// </summary>
		public const byte INTERVAL_YEAR_TO_MONTH = 107;
		public const byte INTERVAL_DAY_TO_HOUR = 108;
		public const byte INTERVAL_DAY_TO_MINUTE = 109;
		public const byte INTERVAL_DAY_TO_SECOND = 110;
		public const byte INTERVAL_HOUR_TO_MINUTE = 111;
		public const byte INTERVAL_HOUR_TO_SECOND = 112;
		public const byte INTERVAL_MINUTE_TO_SECOND = 113;

		/// <summary>
		/// ROW2 comes after the interval range, at 114.
		/// </summary>
		public const byte ROW2 = 114;

		public const byte ZIGZAG_STRING_NULLABLE = 115;

		// Codes of the row stream that WireDecoder reads. Where a code names a kind of value that
		// already has a code above, it shares that code, so that what WireEncoder writes reads back.
		public const byte START_ROW = ROW;
		public const byte START_ROW2 = ROW2;
		public const byte CHARACTER = CHAR;
		public const byte DECIMAL = BIG_DECIMAL;
		public const byte DECIMAL_LONG = BIG_DECIMAL_LONG;
		public const byte CURSOR = CURSOR_ID;
		public const byte BYTEARRAY = BINARY;
		public const byte LARGEARRAY = ARRAY;
		/// <summary>
		/// Codes 70 to 81 are used only by the row stream and have no toString case. Nothing checks
		/// for clashes between constants, so a new code must avoid every value already in use.
		/// </summary>
		public const byte NUMERIC = 70;
		public const byte DATETIME = 71;
		public const byte SINGLE_TIMESTAMP = 72;
		public const byte SINGLE_DATE = 73;
		public const byte BINARY_TIMESTAMP = 74;
		public const byte WIDE_TIMESTAMP = 75;
		public const byte WIDE_TIME = 76;
		public const byte WIDE_DATE = 77;
		public const byte QNAME = 78;
		public const byte ZIGZAG_ARRAY = 79;
		public const byte HUGESTRING = 80;
		public const byte ASCII = 81;

		/// <summary>
		/// Returns a fixed lowercase name for each listed tag and "unknown" for every other byte.
		/// An alias such as CHARACTER shares its value with CHAR and prints as "char". A case for
		/// an alias would not compile, because a switch cannot hold two labels with the same
		/// constant value.
		/// </summary>
		public static String toString(byte tc)
		{

			String str = "";
			switch (tc)
			{
				case BYTE:
					str = "byte";
					break;
				case SHORT:
					str = "short";
					break;
				case INT:
					str = "int";
					break;
				case LONG:
					str = "long";
					break;
				case FLOAT:
					str = "float";
					break;
				case DOUBLE:
					str = "double";
					break;
				case BOOLEAN:
					str = "bool";
					break;
				case CHAR:
					str = "char";
					break;
				case STRING:
					str = "string";
					break;

				case BIG_DECIMAL:
					str = "bigdecimal";
					break;
				case DATE:
					str = "date";
					break;
				case TIME:
					str = "time";
					break;
				case TIMESTAMP:
					str = "timestamp";
					break;
				case NULL:
					str = "null";
					break;
				case ARRAY:
					str = "array";
					break;
				case BINARY:
					str = "binary";
					break;
				case CURSOR_ID:
					str = "cursorid";
					break;
				case ROW:
					str = "row";
					break;
				case ROW2:
					str = "row2";
					break;
				case BLOB:
					str = "blob";
					break;
				case CLOB:
					str = "clob";
					break;
				case END:
					str = "end";
					break;
				case ZIGZAG_INT:
					str = "zigzag_int";
					break;
				case ZIGZAG_LONG:
					str = "zigzag_long";
					break;
				case ZIGZAG_SHORT:
					str = "zigzag_short";
					break;
				case ZIGZAG_STRING:
					str = "zigzag_string";
					break;
				case ZIGZAG_STRING_NULLABLE:
					str = "zigzag_string_nullable";
					break;
				case INTERVAL_YEAR:
					str = "interval_year";
					break;
				case INTERVAL_MONTH:
					str = "interval_month";
					break;
				case INTERVAL_DAY:
					str = "interval_day";
					break;
				case INTERVAL_HOUR:
					str = "interval_hour";
					break;
				case INTERVAL_MINUTE:
					str = "interval_minute";
					break;
				case INTERVAL_SECOND:
					str = "interval_second";
					break;
				case INTERVAL_YEAR_TO_MONTH:
					str = "interval_year_to_month";
					break;
				case INTERVAL_DAY_TO_HOUR:
					str = "interval_day_to_hour";
					break;
				case INTERVAL_DAY_TO_SECOND:
					str = "interval_day_to_second";
					break;
				case INTERVAL_HOUR_TO_MINUTE:
					str = "interval_hour_to_minute";
					break;
				case INTERVAL_HOUR_TO_SECOND:
					str = "interval_hour_to_second";
					break;
				default:
					str = "unknown";
					break;
			}
			return str;

		}


	}
}
