/*
 * Converts data values to strings and back for each DataType, and also holds a public
 * StringFormatter and a TextSettings type. CreateFormatter maps a DataType to one of the instances
 * held in static fields, so all callers asking for the same type share one object. The string
 * formatters pass text through EscapeString when formatting and UnescapeString when parsing, so
 * newline, carriage return, tab, semicolon and backslash become two-character backslash codes and
 * back again. FormatInvalid puts a backslash-question-mark marker in front of an escaped error
 * text. Number and date formatters use the invariant culture with fixed patterns, and the blob
 * formatter writes base64 after a backslash-hash marker.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Persistence;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Formatters
{
	/// <summary>
	/// Factory for text formatters.
	/// </summary>
	[DoNotUseOutsideAssemblyAttribute]
	internal static class StdfFormatterFactory
	{
		/// <summary>
		/// Each formatter is created once, when the class is initialized, and the factory methods
		/// return these same instances, so a formatter must not keep state between calls.
		/// </summary>
		private static readonly IDataFormatter intFormatter = new IntTextFormatter();
		private static readonly IDataFormatter doubleFormatter = new DoubleTextFormatter();
		private static readonly IDataFormatter floatFormatter = new FloatTextFormatter();
		private static readonly IDataFormatter stringFormatter = new StringTextFormatter();
		private static readonly IDataFormatter annotationFormatter = new AnnotationTextFormatter();
		private static readonly IDataFormatter dateFormatter = new DateTextFormatter();
		private static readonly IDataFormatter dateTimeFormatter = new DateTimeTextFormatter();
		private static readonly IDataFormatter timeFormatter = new TimeTextFormatter();
		private static readonly IDataFormatter decimalFormatter = new DecimalTextFormatter();
		private static readonly IDataFormatter undefinedFormatter = new UndefinedFormatter();
		private static readonly IDataFormatter blobFormatter = new BlobFormatter();

		/// <summary>
		/// Returns the shared annotation formatter; no new instance is created.
		/// </summary>
		public static IDataFormatter CreateAnnotationFormatter()
		{
			return annotationFormatter;
		}

		/// <summary>
		/// Picks the shared formatter by testing each supported DataType in turn. For example,
		/// DataType.Currency yields the decimal formatter and DataType.SingleReal yields the float
		/// formatter; any other value throws an argument exception that names the type.
		/// </summary>
		public static IDataFormatter CreateFormatter(DataType dataType)
		{
			if (dataType == DataType.Date)
				return dateFormatter;
			if (dataType == DataType.Time)
				return timeFormatter;
			if (dataType == DataType.DateTime)
				return dateTimeFormatter;
			if (dataType == DataType.Integer)
				return intFormatter;
			if (dataType == DataType.Real)
				return doubleFormatter;
			if (dataType == DataType.String)
				return stringFormatter;
			if (dataType == DataType.Currency)
				return decimalFormatter;
			if (dataType == DataType.Binary)
				return blobFormatter;
			if (dataType == DataType.Undefined)
				return undefinedFormatter;
			if (dataType == DataType.SingleReal)
				return floatFormatter;

			throw ExceptionHelper.Argument("Unsupported data type {0}", dataType);
		}

		/// <summary>
		/// Reverses EscapeString: a backslash followed by n, r, t, s or a second backslash becomes
		/// a newline, carriage return, tab, semicolon or backslash. For example, the characters a,
		/// backslash, s, b give "a;b". A backslash as the last character, or before any other
		/// character, throws FormatException, which TryParse turns into false.
		/// </summary>
		private static string UnescapeString(string stringToConvert)
		{
			// Fast path: input with no backslash is returned as it is, without allocating a
			// builder.
			if (stringToConvert.IndexOfOrdinal('\\') < 0)
			{
				return stringToConvert;
			}
			StringBuilder sb = new StringBuilder(stringToConvert.Length);
			for (int i = 0, size = stringToConvert.Length; i < size; i++)
			{
				if (stringToConvert[i] != '\\')
				{
					sb.Append(stringToConvert[i]);
					continue;
				}
				// Moves past the backslash to the escape code; going past the end means the
				// backslash has no code after it.
				if (++i >= size)
				{
					throw new FormatException();
				}

				switch (stringToConvert[i])
				{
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
						throw new FormatException(string.Format(CultureInfo.InvariantCulture, "Illegal escape sequence '\\{0}'.", stringToConvert[i]));
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Null and empty both give the empty string, so parsing the output returns "" rather than
		/// null. Otherwise each special character is replaced by its two-character code; for
		/// example, "x;y" becomes x, backslash, s, y.
		/// </summary>
		private static string EscapeString(string s)
		{
			if (string.IsNullOrEmpty(s))
			{
				return string.Empty;
			}
			StringBuilder sb = new StringBuilder(s.Length);

			for (int i = 0, size = s.Length; i < size; i++)
			{
				char c = s[i];
				switch (c)
				{
					case '\n':
						sb.Append(@"\n");
						// The continue statements skip the raw-character append below, so an
						// escaped character is not written twice.
						continue;
					case '\r':
						sb.Append(@"\r");
						continue;
					case '\t':
						sb.Append(@"\t");
						continue;
					case ';':
						sb.Append(@"\s");
						continue;
					case '\\':
						sb.Append(@"\\");
						continue;
				}

				sb.Append(c);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Base of the text formatters: subclasses supply Format and Parse, and they share the
		/// invalid-value output and a TryParse built on exceptions. Serialization writes no fields,
		/// so a deserialized formatter has nothing to restore.
		/// </summary>
		[Serializable]
		[PersistenceVersion(2, 0)]
		private abstract class StdfFormatter
			: IDataFormatter, ISerializable
		{
			/// <summary>
			/// Marker at the start of every invalid-value string: a backslash followed by a
			/// question mark (verbatim string).
			/// </summary>
			private const string ERROR = @"\?";

			protected StdfFormatter() { }

			protected StdfFormatter(SerializationInfo info, StreamingContext context) { }

			public abstract string Format(object o);

			/// <summary>
			/// For example, the error "a;b" gives the marker, then a, backslash, s, b. With null,
			/// only the marker is returned.
			/// </summary>
			public string FormatInvalid(string error)
			{
				string result = ERROR;
				if (error != null)
					result += EscapeString(error);
				return result;
			}

			public abstract object Parse(string s);

			/// <summary>
			/// Only FormatException is turned into false; any other exception thrown by Parse, such
			/// as OverflowException from a number out of range, reaches the caller.
			/// </summary>
			public virtual bool TryParse(string s, out object result)
			{
				try
				{
					result = Parse(s);
					return true;
				}
				catch (FormatException)
				{
					result = null;
					return false;
				}
			}

			/// <summary>
			/// The explicit interface member forwards to the protected virtual method, so
			/// subclasses can add serialized data.
			/// </summary>
			void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
			{
				GetObjectData(info, context);
			}

			protected virtual void GetObjectData(SerializationInfo info, StreamingContext context) { }
		}

		[Serializable]
		[PersistenceVersion(2, 0)]
		private class IntTextFormatter
			: StdfFormatter
		{
			public IntTextFormatter() { }
			protected IntTextFormatter(SerializationInfo info, StreamingContext context) : base(info, context) { }

			public override object Parse(string s)
			{
				// Allows only an optional leading sign and digits, so whitespace, thousands
				// separators or a decimal point throw FormatException.
				return int.Parse(s, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture);
			}

			public override string Format(object o)
			{
				// Unboxes directly, so o must be a boxed int; a boxed long or double throws
				// InvalidCastException.
				return ((int)o).ToString(CultureInfo.InvariantCulture);
			}

			protected override void GetObjectData(SerializationInfo info, StreamingContext context)
			{
				base.GetObjectData(info, context);
			}
		}

		[Serializable]
		[PersistenceVersion(2, 0)]
		private class DoubleTextFormatter
			: StdfFormatter
		{
			public DoubleTextFormatter() { }
			protected DoubleTextFormatter(SerializationInfo info, StreamingContext context) : base(info, context) { }

			public override object Parse(string s)
			{
				// A decimal point and an exponent are accepted but whitespace is not; for example,
				// "-1.5E3" parses to -1500.
				return double.Parse(s, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent, CultureInfo.InvariantCulture);
			}

			public override string Format(object o)
			{
				// The "R" round-trip format writes enough digits for Parse to give back the same
				// double.
				return ((double)o).ToString("R", CultureInfo.InvariantCulture);
			}

			protected override void GetObjectData(SerializationInfo info, StreamingContext context)
			{
				base.GetObjectData(info, context);
			}
		}

		[Serializable]
		[PersistenceVersion(6, 0)]
		private class FloatTextFormatter
			: StdfFormatter
		{
			public FloatTextFormatter() { }
			protected FloatTextFormatter(SerializationInfo info, StreamingContext context) : base(info, context) { }

			public override object Parse(string s)
			{
				return float.Parse(s, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent, CultureInfo.InvariantCulture);
			}

			public override string Format(object o)
			{
				// The "R" format here also lets the text parse back to the same float.
				return ((float)o).ToString("R", CultureInfo.InvariantCulture);
			}

			protected override void GetObjectData(SerializationInfo info, StreamingContext context)
			{
				base.GetObjectData(info, context);
			}
		}

		[Serializable]
		[PersistenceVersion(2, 0)]
		private class DecimalTextFormatter
			: StdfFormatter
		{
			public DecimalTextFormatter() { }
			protected DecimalTextFormatter(SerializationInfo info, StreamingContext context) : base(info, context) { }

			public override object Parse(string s)
			{
				// An exponent is accepted here too; for example, "1.25E2" gives 125.
				return decimal.Parse(s, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent, CultureInfo.InvariantCulture);
			}

			public override string Format(object o)
			{
				// The decimal's scale is kept, so 1.50m is written as "1.50".
				return ((decimal)o).ToString(CultureInfo.InvariantCulture);
			}

			protected override void GetObjectData(SerializationInfo info, StreamingContext context)
			{
				base.GetObjectData(info, context);
			}
		}

		[Serializable]
		[PersistenceVersion(2, 0)]
		private class StringTextFormatter
			: StdfFormatter
		{
			public StringTextFormatter() { }
			protected StringTextFormatter(SerializationInfo info, StreamingContext context) : base(info, context) { }

			public override object Parse(string s)
			{
				// Format output parses back to the original string, except that null comes back as
				// "".
				return UnescapeString(s);
			}

			public override string Format(object o)
			{
				return EscapeString((string)o);
			}

			protected override void GetObjectData(SerializationInfo info, StreamingContext context)
			{
				base.GetObjectData(info, context);
			}
		}

		/// <summary>
		/// Works like the string formatter, except that a null or empty annotation is written as
		/// the localized untagged label; parsing that text returns the label, not an empty string.
		/// </summary>
		[Serializable]
		[PersistenceVersion(2, 0)]
		private class AnnotationTextFormatter
			: StringTextFormatter
		{
			public AnnotationTextFormatter() { }
			protected AnnotationTextFormatter(SerializationInfo info, StreamingContext context) : base(info, context) { }

			public override object Parse(string s)
			{
				return base.Parse(s);
			}

			public override string Format(object o)
			{
				string value = (string)o;

				return base.Format(string.IsNullOrEmpty(value)
						? Data.Properties.Resources.Tags_UntaggedLabel
						: value);
			}

			protected override void GetObjectData(SerializationInfo info, StreamingContext context)
			{
				base.GetObjectData(info, context);
			}
		}

		[Serializable]
		[PersistenceVersion(2, 0)]
		private class DateTextFormatter
			: StdfFormatter
		{
			public DateTextFormatter() { }
			protected DateTextFormatter(SerializationInfo info, StreamingContext context) : base(info, context) { }

			public override object Parse(string s)
			{
				// Needs exactly a four-digit year, a two-digit month and a two-digit day separated
				// by dashes; the result has a time of midnight.
				return DateTime.ParseExact(s, @"yyyy\-MM\-dd", CultureInfo.InvariantCulture);
			}

			public override string Format(object o)
			{
				// Any time of day in the value is dropped from the text.
				return Convert.ToDateTime(o, CultureInfo.InvariantCulture).ToString(@"yyyy\-MM\-dd", CultureInfo.InvariantCulture);
			}

			protected override void GetObjectData(SerializationInfo info, StreamingContext context)
			{
				base.GetObjectData(info, context);
			}
		}

		[Serializable]
		[PersistenceVersion(2, 0)]
		private class DateTimeTextFormatter
			: StdfFormatter
		{
			public DateTimeTextFormatter() { }
			protected DateTimeTextFormatter(SerializationInfo info, StreamingContext context) : base(info, context) { }

			public override object Parse(string s)
			{
				// The pattern depends on whether a dot is present: without one, the text must end
				// at the seconds; with one, FFF accepts one to three fraction digits.
				string format = s.IndexOf(".", StringComparison.Ordinal) < 0
					? @"yyyy\-MM\-dd HH\:mm\:ss"
					: @"yyyy\-MM\-dd HH\:mm\:ss\.FFF";

				return DateTime.ParseExact(s, format, CultureInfo.InvariantCulture);
			}

			public override string Format(object o)
			{
				// FFF leaves out trailing zero fraction digits, and the dot too when the fraction
				// is zero, so whole seconds give text without a dot, which matches the first
				// pattern in Parse.
				return Convert.ToDateTime(o, CultureInfo.InvariantCulture).ToString(@"yyyy\-MM\-dd HH\:mm\:ss\.FFF", CultureInfo.InvariantCulture);
			}

			protected override void GetObjectData(SerializationInfo info, StreamingContext context)
			{
				base.GetObjectData(info, context);
			}
		}

		[Serializable]
		[PersistenceVersion(2, 0)]
		private class TimeTextFormatter
			: StdfFormatter
		{
			/// <summary>
			/// Tick count of DateTime.FromOADate(0); parsed times of day are placed on that date.
			/// </summary>
			static readonly long timeOffset = DateTime.FromOADate(0).Ticks;

			public TimeTextFormatter() { }
			protected TimeTextFormatter(SerializationInfo info, StreamingContext context) : base(info, context) { }

			public override object Parse(string s)
			{
				string format = s.IndexOf(".", StringComparison.Ordinal) < 0
					?  @"HH\:mm\:ss"
					: @"HH\:mm\:ss\.FFF";
				// NoCurrentDateDefault makes the date part default to year 1, day 1 instead of
				// today, so Ticks holds only the time of day. Adding timeOffset then moves it onto
				// the OA base date; for example, "06:00:00" gives six hours of ticks plus the
				// offset.
				var date = DateTime.ParseExact(s, format, CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault);
				return new DateTime(date.Ticks + timeOffset);
			}

			public override string Format(object o)
			{
				// Only the time of day is written; parsing the text back places it on the OA base
				// date, whatever the original date was.
				return Convert.ToDateTime(o, CultureInfo.InvariantCulture).ToString(@"HH\:mm\:ss\.FFF", CultureInfo.InvariantCulture);
			}

			protected override void GetObjectData(SerializationInfo info, StreamingContext context)
			{
				base.GetObjectData(info, context);
			}
		}

		[Serializable]
		[PersistenceVersion(3, 0)]
		private class UndefinedFormatter
			: StdfFormatter
		{
			public UndefinedFormatter() { }
			protected UndefinedFormatter(SerializationInfo info, StreamingContext context) : base(info, context) { }

			public override object Parse(string s)
			{
				// Parse always throws, so TryParse on this formatter always returns false.
				throw new FormatException("Undefined values cannot be parsed");
			}

			public override string Format(object o)
			{
				// Every undefined value is written as the bare invalid marker, whatever o holds.
				return FormatInvalid(null);
			}

			protected override void GetObjectData(SerializationInfo info, StreamingContext context)
			{
				base.GetObjectData(info, context);
			}
		}


		/// <summary>
		/// Derives from DataFormatterBase rather than StdfFormatter, so its invalid-value output
		/// and serialization come from that base.
		/// </summary>
		[DoNotUseOutsideAssemblyAttribute]
		[Serializable]
		[PersistenceVersion(2, 0)]
		private class BlobFormatter
			: DataFormatterBase
		{
			private const string EscapeChars = @"\#";

			public BlobFormatter()
			{
				// An empty culture name is the name of the invariant culture.
				CultureName = string.Empty;
			}

			public BlobFormatter(SerializationInfo info, StreamingContext context)
				: base(info, context)
			{
			}

			/// <summary>
			/// Writes the marker, then the base64 of the blob's stream read in chunks. Line breaks
			/// inside the base64 become the literal text backslash r backslash n, so the result
			/// stays on one line. Null or a non-blob input gives only the marker. The stream is
			/// disposed at the end.
			/// </summary>
			public override string Format(object o)
			{
				StringBuilder result = new StringBuilder(EscapeChars);
				BinaryLargeObject blob = o as BinaryLargeObject;
				Stream stream = null;
				if (blob != null)
					stream = blob.GetByteStream();

				// 5700 is 1900 groups of 3 bytes, so full chunks encode with no padding and joined
				// chunks form one valid base64 string. It is also 100 lines of 57 bytes, and each
				// 57-byte line encodes to the 76-character lines of InsertLineBreaks.
				const int bufferSize = 5700;

				byte[] buffer = new byte[bufferSize];
				do
				{
					//For some reason Stream.Read() doesn't read all the requested bytes. Stream.Read doc says it will only block until one byte has been read.
					int count = 0;
					// Keeps reading until the buffer is full or the stream ends, because one Read
					// may return fewer bytes than requested.
					while (count < buffer.Length && stream != null && stream.Position < stream.Length)
					{
						count += stream.Read(buffer, count, buffer.Length - count);
					}
					result.Append(Convert.ToBase64String(buffer, 0, count, Base64FormattingOptions.InsertLineBreaks).ReplaceOrdinal("\r\n", @"\r\n"));
					// Stops after the last chunk. Otherwise it adds a separator, because
					// InsertLineBreaks adds none after a chunk's final line. For example, 5701
					// bytes give 7600 characters of text plus the 198 escaped breaks inside the
					// chunk, then a separator, then "xx==" for the last byte.
					if (stream == null || stream.Position == stream.Length)
						break;
					result.Append(@"\r\n");
				} while (true);

				if (stream != null)
					stream.Dispose();

				return result.ToString();
			}

			public override string FormatInvalid(string error)
			{
				// Without an error text, the invalid form of a blob is the same as formatting
				// null: only the marker.
				if (error == null)
					return Format(null);

				return base.FormatInvalid(error);
			}

			/// <summary>
			/// Assumes the text starts with the two-character marker, which is skipped by its
			/// length without checking what it contains.
			/// </summary>
			public override object Parse(string s)
			{
				// Parse turns the escaped \r\n sequences back into line breaks, which
				// Convert.FromBase64String ignores.
				return new BinaryLargeObjectBuilder(Convert.FromBase64String(s.Substring(EscapeChars.Length).ReplaceOrdinal(@"\r\n", "\r\n"))).Build();
			}

			public override bool Equals(object obj)
			{
				if (ReferenceEquals(this, obj))
					return true;

				if (obj == null)
					return false;

				if (!(obj is BlobFormatter))
					return false;

				// Any two BlobFormatters are compared by the base's state; there are no fields of
				// their own.
				return base.Equals(obj);
			}

			public override int GetHashCode()
			{
				const int result = 919;

				// Adds a fixed constant to the base hash, so equal formatters still get equal
				// hashes.
				return result + base.GetHashCode();
			}

			public override void GetObjectData(SerializationInfo info, StreamingContext context)
			{
				base.GetObjectData(info, context);
			}
		}
	}

	/// <summary>
	/// Responsible for formatting and parsing strings. <para/>
	/// To do conversion between a value and a string, <see cref="ValueConverter"/> can be used.
	/// </summary>
	/// <seealso cref="DataFormatterBase"/>
	/// <seealso cref="ValueConverter"/>
	[Serializable]
	[PersistenceVersion(2, 0)]
	[ApiVersion("2.0")]
	public class StringFormatter : DataFormatterBase
	{
		/// <summary>
		/// Largest number of characters that Format keeps when Truncate is on.
		/// </summary>
		[DoNotUseOutsideAssemblyAttribute]
		internal const int MaxStringLength = 65535;

		/// <summary>
		/// Defaults to true; deserialization replaces it with the stored value.
		/// </summary>
		private bool truncate = true;

		[DoNotUseOutsideAssemblyAttribute]
		internal StringFormatter()
		{
		}

		[ApiVersion("2.0")]
		protected StringFormatter(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// Reads the key written by GetObjectData, so both key names must stay the same.
			truncate = info.GetBoolean("Truncate");
		}

		/// <summary>
		/// Controls whether to truncate a string if it is too long. <para/>
		/// Guaranteed to be accepted from version 7.6.
		/// </summary>
		/// <exception cref="InvalidOperationException"> If the formatter is <see cref="ArbdPersistableBase{T}.IsReadOnly"/>. </exception>
		[ApiVersion("2.0")]
		public bool Truncate
		{
			[ApiVersion("2.0")]
			get
			{
				return truncate;
			}
			[ApiVersion("2.0")]
			set
			{
				// Throws when the formatter is read-only, as the ones built by CreateDefault and
				// CreateDefaultInvariant are.
				CheckReadOnly();
				if (truncate != value)
				{
					truncate = value;
				}
			}
		}

		/// <summary>
		/// <inheritdoc />
		/// </summary>
		[ApiVersion("2.0")]
		public override string Format(object obj)
		{
			// No escaping happens here. A 70000-character string becomes its first 65535
			// characters when Truncate is on, null is returned as null, and input that is not a
			// string throws InvalidCastException.
			var result = (string)obj;

			if (Truncate && result != null && result.Length > MaxStringLength)
			{
				result = result.Substring(0, MaxStringLength);
			}
			return result;
		}

		/// <summary>
		/// Parses a <see cref="string"/>.
		/// </summary>
		/// <param name="str"> The <see cref="string"/> to parse. </param>
		/// <returns> The value after parsing. </returns>
		[ApiVersion("2.0")]
		public override object Parse(string str)
		{
			// Returns the input unchanged, including null.
			return str;
		}

		/// <summary>
		/// <inheritdoc />
		/// </summary>
		[ApiVersion("2.0")]
		public override bool Equals(object obj)
		{
			if (ReferenceEquals(this, obj))
				return true;

			if (obj == null)
				return false;

			StringFormatter other = obj as StringFormatter;
			if (other == null)
				return false;

			// The base state must match first; then Truncate, so two formatters that differ only
			// in truncation are not equal.
			if (!base.Equals(obj))
				return false;

			if (truncate != other.truncate)
				return false;

			return true;
		}

		/// <summary>
		/// <inheritdoc />
		/// </summary>
		[ApiVersion("2.0")]
		public override int GetHashCode()
		{
			// Combines the base hash and truncate using multiply-by-37; unchecked lets overflow
			// wrap. It uses the same fields as Equals, so equal objects hash alike.
			int result = 2;

			unchecked
			{
				const int prime = 37;

				result = result * prime + base.GetHashCode();
				result = result * prime + truncate.GetHashCode();
			}

			return result;
		}

		/// <summary>
		/// <inheritdoc />
		/// </summary>
		[ApiVersion("2.0")]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			// Same key as the deserialization constructor reads.
			info.AddValue("Truncate", truncate);
		}

		internal override void AddToHashValue(Data.Collections.HashValueBuilder hashValueBuilder)
		{
			base.AddToHashValue(hashValueBuilder);
			// Adds truncate to the hash value, matching Equals.
			hashValueBuilder.Add(truncate);
		}

		internal override Data.Cxx.CxxFormatter CreateCxxFormatter()
		{
			// Passes the current Truncate setting and the invalid text produced with no error
			// message.
			return Data.Cxx.CxxMetadataStorage.CreateStringFormatter(Truncate, FormatInvalid(null));
		}

		internal static StringFormatter CreateDefault()
		{
			StringFormatter formatter = new StringFormatter();
			// Made read-only, so the returned default cannot have Truncate changed.
			formatter.SetReadOnly();
			return formatter;
		}

		internal static StringFormatter CreateDefaultInvariant()
		{
			StringFormatter formatter = new StringFormatter() { CultureName = string.Empty };
			formatter.SetReadOnly();
			return formatter;
		}
	}
	/// <summary>
	/// Text formatting settings: the type is always Text, the formatter comes from
	/// DataType.String's localized formatter each time, and SetFormatter ignores its argument.
	/// </summary>
	internal class TextSettings : IFormatterSettings
	{
		public FormattingTypes Type
		{
			get
			{
				return FormattingTypes.Text;
			}
		}

		public string GetSampleString(bool includeShortNumberFormatting)
		{
			// The cast assumes the localized string formatter is a StringFormatter; the sample
			// goes through Format, so it is truncated past MaxStringLength when Truncate is on.
			return ((StringFormatter)this.GetFormatter()).Format(Properties.Resources.TextFormatterSampleText);
		}

		public DataFormatterBase GetFormatter()
		{
            return (DataFormatterBase)DataType.String.CreateLocalizedFormatter();
		}

		public void SetFormatter(DataFormatterBase formatter)
		{
		}
	}
}
