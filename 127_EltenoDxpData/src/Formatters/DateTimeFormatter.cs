using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Data.Collections;

namespace Elteno.Dxp.Data.Formatters
{
	/// <summary>
	/// A formatter for formatting date and time 
	/// </summary>
	/// <remarks>
	/// The strings definitions for Format Strings are specified in <see href="http://msdn2.microsoft.com/en-us/library/system.datetime.tostring.aspx">
	/// Standard Date and Time Format Strings</see> and <see href="http://msdn2.microsoft.com/en-us/library/8kb3ddd4.aspx"> 
	/// Custom Date and Time Format Strings</see></remarks>
	[Serializable]
	[ApiVersion("2.0")]
	[PersistenceVersion(2, 0)]
    public sealed class DateTimeFormatter : DataFormatterBase
	{
		private string formatString = "g";
		private DateTimeStyles dateTimeStyles = DateTimeStyles.NoCurrentDateDefault;

		internal DateTimeFormatter()
		{
		}

		/// <summary>
		/// Deserializes a DateTimeFormatter object. 
		/// For deserialization use the <see cref="ISerializable"/> interface.
		/// </summary>
		private DateTimeFormatter(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			formatString = info.GetString("FormatString");
			dateTimeStyles = (DateTimeStyles)info.GetValue("DateTimeStyles", typeof(DateTimeStyles));
		}

		/// <summary>
		/// Gets or sets the datetime format string.
		/// </summary>
		[ApiVersion("2.0")]
		public string FormatString
		{
			[ApiVersion("2.0")]
			get
			{
				return formatString;
			}
			[ApiVersion("2.0")]
			set
			{
				CheckReadOnly();
				formatString = value;
			}
		}

		/// <summary>
		/// Gets or sets a configuration of DateTimeStyles to use when parsing a string.
		/// </summary>
		/// <remarks>
		/// DataTimeStyles has a AssumeUniversal flag which tells the Formatter to treat all parsed strings as universal times
		/// </remarks>
		/// <value>
		/// DateTimeStyles enumeration object. 
		/// <para>
		/// <see href="http://msdn2.microsoft.com/en-us/library/system.globalization.datetimestyles.aspx">
		/// Microsoft's defenition of DateTimeStyle</see>.
		/// </para>
		/// </value>
		[ApiVersion("2.0")]
		public DateTimeStyles DateTimeStyles
		{
			[ApiVersion("2.0")]
			get
			{
				return dateTimeStyles;
			}
			[ApiVersion("2.0")]
			set
			{
				CheckReadOnly();
				dateTimeStyles = value;
			}
		}

		internal DateFormatCategory Category { get; set; }

		internal bool IsCustomFormat
		{
			get
			{
				// Any string outside the standard single-letter formats counts as custom,
				// including "yyyy-MM-dd".
				return !dateTimeFormatStringConstants.Contains(this.FormatString);
			}
		}

		/// <summary>
		/// Converts a date and time value to its string representation using the format string and culture info of this object.
		/// </summary>
		/// <param name="obj">A value convertible to a date and time.</param>
		/// <returns>A string representation of the value.</returns>
		public override string Format(object obj)
		{
			// The value is converted with the formatter's culture, so string inputs are read in
			// that culture too.
			return Convert.ToDateTime(obj, CultureInfo)
				.ToString(formatString, CultureInfo);
		}

		/// <summary>
		/// Converts a string representation of a value to the actual value using the culture info and datetime style as specified in this object.
		/// </summary>
		/// <param name="str">A string to be parsed as the value.</param>
		/// <returns>The value represented by the string.</returns>
		/// <exception cref="System.FormatException">The string could not be converted into the actual value.</exception>
		public override object Parse(string str)
		{
			if (ExactParse)
			{
				// Exact parsing accepts only text that matches FormatString and throws
				// FormatException otherwise.
				return DateTime.ParseExact(str, this.FormatString, CultureInfo, DateTimeStyles);
			}

			// Custom formats are tried exactly first; on failure, general parsing in the same
			// culture follows.
			if (this.IsCustomFormat)
			{
				try
				{
					return DateTime.ParseExact(str, this.FormatString, CultureInfo, DateTimeStyles);
				}
				catch (FormatException)
				{
				}
			}

			// Lenient parsing uses dateTimeStyles, which defaults to NoCurrentDateDefault, so a
			// time-only input gets the default date instead of today.
			return DateTime.Parse(str, CultureInfo, dateTimeStyles);
		}

		/// <summary>
		/// Converts the specified string representation of a value to the corresponding value. A return value indicates whether the conversion succeeded. 
		/// </summary>
		/// <param name="str">A string containing a value to convert.</param>
		/// <param name="result">A valiable to receive the result. If the parsing failed, this value is assigned an unefined value. </param>
		/// <returns><c>true</c> if the string was converted successfully; otherwise, <c>false</c>.</returns>
		public override bool TryParse(string str, out object result)
		{
			DateTime r;
			if (ExactParse)
			{
				if (DateTime.TryParseExact(str, this.FormatString, CultureInfo, DateTimeStyles, out r))
				{
					result = r;
					return true;
				}
			}
			else
			{
				if (this.IsCustomFormat)
				{
					try
					{
						// Mirrors Parse: custom formats are tried exactly before general parsing.
						if (DateTime.TryParseExact(str, this.FormatString, CultureInfo, DateTimeStyles, out r))
						{
							result = r;
							return true;
						}
					}
					catch (FormatException)
					{
					}
				}
				if (DateTime.TryParse(str, CultureInfo, dateTimeStyles, out r))
				{
					result = r;
					return true;
				}
			}
			result = null;
			return false;
		}

		/// <summary>
		/// Determines whether the specified <see cref="DateTimeFormatter"/> is equal
		/// with the current <c>DateTimeFormatter</c>
		/// </summary>
		/// <param name="obj">
		/// The <see cref="DateTimeFormatter"/> object to compare with the current <see cref="DateTimeFormatter"/>
		/// </param>
		/// <returns>
		/// <c>true</c> if the specified Object is equal
		/// to the current <see cref="DateTimeFormatter"/>; otherwise, false.
		/// </returns>
		public override bool Equals(object obj)
		{
			if (ReferenceEquals(this, obj))
			{
				return true;
			}
			if (obj == null)
			{
				return false;
			}
			DateTimeFormatter other = obj as DateTimeFormatter;
			if (ReferenceEquals(other, null))
			{
				return false;
			}
			if (!base.Equals(obj))
			{
				return false;
			}
			// Format strings are compared ordinally, so "d" and "D" count as different.
			if (!formatString.EqualsOrdinal(other.formatString))
			{
				return false;
			}
			if (!dateTimeStyles.Equals(other.dateTimeStyles))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Serves as a hash function for a <see cref="DateTimeFormatter"/> object
		/// </summary>
		/// <returns>
		/// A hash code for the current <see cref="DateTimeFormatter"/>
		/// </returns>
		public override int GetHashCode()
		{
			int hash = 23;

			hash = hash * 37 + base.GetHashCode();
			hash = hash * 37 + formatString.GetHashCodeOrdinal();
			hash = hash * 37 + dateTimeStyles.GetHashCode();

			return hash;
		}

		/// <summary>
		/// Serializes this <see cref="DateTimeFormatter"/> for the <see cref="ISerializable" /> system
		/// </summary>
		[ApiVersion("2.0")]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			info.AddValue("FormatString", formatString);
			info.AddValue("DateTimeStyles", dateTimeStyles);
		}

		internal override void AddToHashValue(HashValueBuilder hashValueBuilder)
		{
			base.AddToHashValue(hashValueBuilder);
			hashValueBuilder.Add(formatString);
			hashValueBuilder.Add(dateTimeStyles.ToString());
		}

		internal static DateTimeFormatter CreateDefault(string formatString)
		{
			DateTimeFormatter formatter = new DateTimeFormatter() { FormatString = formatString };
			// Defaults are sealed against changes; the setter runs before SetReadOnly.
			formatter.SetReadOnly();

			return formatter;
		}

		internal static DateTimeFormatter CreateDefaultInvariant(string formatString)
		{
			// An empty culture name selects the invariant culture, and the formatter is no longer
			// localized.
			DateTimeFormatter formatter = new DateTimeFormatter() { FormatString = formatString, CultureName = string.Empty };
			formatter.SetReadOnly();

			return formatter;
		}

		/// <summary>
		/// Single-letter standard formats; IsCustomFormat treats any other string as custom.
		/// </summary>
		private static List<string> dateTimeFormatStringConstants = new List<string>() {
			"d", "D", "f", "F", "g", "G", "m", "r", "s", "t", "T", "u", "U", "y"
		};

	}
}
