/*
 * Builds the list of date, time or date-time format strings offered for one culture, keeps the
 * chosen format string, and produces DateTimeFormatter instances and sample text from it. The
 * constructor picks the starting format: a standard single-letter pattern, or the culture's own
 * pattern when isCustom is set. In the custom case DefaultFormatString is empty, which is what
 * Custom reports. For Date and DateTime it formats a fixed date with each candidate pattern and
 * keeps only patterns that give distinct text. The FormatString setter checks a value by
 * formatting a fixed sample before storing it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Elteno.Dxp.Data.Collections;

namespace Elteno.Dxp.Data.Formatters
{
	internal class DateSettings : ICustomizableFormatterSettings
	{
		private static readonly string[] DateFormatStringConstants = new string[] {"d", "D", "m", "y", "dd/MMM/yy", "dd/MMM/yyyy", "dd-MMM-yy", "dd-MMM-yyyy", "yyyy-MM-dd" };
		private static readonly string[] TimeFormatStringConstants = new string[] { "t", "T" };
		private static readonly string[] DateTimeFormatStringConstants = new string[]
		{
			"d", "D", "f", "F", "g", "G", "m", "r", "s", "t", "T", "u", "U", "y", "yyyy-MM-dd"
		};

		/// <summary>
		/// Fixed value used both to check a new FormatString and to render GetSampleString.
		/// </summary>
		private readonly DateTime sample = new DateTime(2009, 10, 16, 15, 25, 55, 754);

		// A list of formats that can be understood in current culture
		private readonly IList<string> formatStrings;
		private readonly FormattingTypes type;
		private readonly string defaultFormatString;

		private string formatString;

		public DateSettings(FormattingTypes type, bool isCustom, CultureInfo culture)
		{
			var f = culture.DateTimeFormat;
			if (type == FormattingTypes.Date)
			{
				this.formatString = isCustom ? f.ShortDatePattern : "d";

				// Keeps a pattern only if its text for 1989-10-24 differs from every earlier
				// pattern's. If a culture's short date pattern is yyyy-MM-dd, "d" and "yyyy-MM-dd"
				// both give 1989-10-24, so only "d" is kept. A pattern that throws is kept anyway.
				var set = new HashSet<string>();
				var list = new List<string>();
				var date = new DateTime(1989, 10, 24);
				foreach (var pattern in DateFormatStringConstants)
				{
					try
					{
						string formattedDate = date.ToString(pattern, culture);
						if (!set.Contains(formattedDate))
						{
							set.Add(formattedDate);
							list.Add(pattern);
						}
					}
					catch (FormatException)
					{
						list.Add(pattern);
					}
					catch (ArgumentException)
					{
						list.Add(pattern);
					}
				}

				this.formatStrings = list.AsReadOnly();
			}
			else if (type == FormattingTypes.Time)
			{
				this.formatString = isCustom ? f.LongTimePattern : "T";
				// The time list is used as given, without the duplicate check.
				this.formatStrings = Array.AsReadOnly(TimeFormatStringConstants);
			}
			else if (type == FormattingTypes.DateTime)
			{
				if (isCustom)
				{
					this.formatString = f.ShortDatePattern + " " + f.LongTimePattern;
				}
				else
				{
					this.formatString = "G";
				}

				var set = new HashSet<string>();
				var list = new List<string>();
				// Includes a time of day, so patterns that show the time can produce different
				// text from patterns that show only the date.
				var date = new DateTime(1989, 10, 24, 11, 12, 13, 14);
				foreach (var pattern in DateTimeFormatStringConstants)
				{
					try
					{
						string formattedDate = date.ToString(pattern, culture);
						if (!set.Contains(formattedDate))
						{
							set.Add(formattedDate);
							list.Add(pattern);
						}
					}
					catch (FormatException)
					{
						list.Add(pattern);
					}
					catch (ArgumentException)
					{
						list.Add(pattern);
					}
				}

				this.formatStrings = list.AsReadOnly();
			}
			else
			{
				throw new ArgumentException("Unsupported formatting type : " + type.ToString());
			}

			// An empty default marks a custom start; the Custom property tests for exactly this.
			this.defaultFormatString = (isCustom) ? string.Empty : formatString;
			this.type = type;
		}

		public FormattingTypes Type
		{
			get { return type; }
		}

		public IList<string> FormatStrings
		{
			get { return this.formatStrings; }
		}

		public bool Custom
		{
			get { return String.IsNullOrEmpty(this.defaultFormatString); }
		}

		public string FormatString
		{
			get { return this.formatString; }
			set
			{
				// Formatting the sample throws for a format string the formatter cannot use. The
				// old value then stays in place.
				new DateTimeFormatter() { FormatString = value }.Format(sample);
				this.formatString = value;
			}
		}

		public string DefaultFormatString
		{
			get { return this.defaultFormatString; }
		}

		public string GetSampleString(bool includeShortNumberFormatting)
		{
			DataFormatterBase formatter = this.GetFormatter();
			return ((DateTimeFormatter)formatter).Format(sample);
		}

		public DataFormatterBase GetFormatter()
		{
			return new DateTimeFormatter() { FormatString = this.formatString };
		}

		/// <summary>
		/// Takes the formatter's format string only when it stays on the same side as the current
		/// one. A listed format is replaced only by another listed format, and an unlisted one only
		/// by another unlisted one; otherwise the current value is kept. An argument of any other
		/// type makes the cast throw.
		/// </summary>
		public void SetFormatter(DataFormatterBase formatter)
		{
			DateTimeFormatter dateFormatter = (DateTimeFormatter)formatter;
			if (this.FormatStrings.Contains(this.FormatString))
			{
				if (this.FormatStrings.Contains(dateFormatter.FormatString))
				{
					this.FormatString = dateFormatter.FormatString;
				}
			}
			else if (!this.FormatStrings.Contains(dateFormatter.FormatString))
			{
				this.FormatString = dateFormatter.FormatString;
			}
		}

		public object Clone()
		{
			// The copy is made field by field, so it keeps the original Custom state and its list
			// of formats.
			DateSettings settings = (DateSettings)this.MemberwiseClone();
			// Assigning through the setter runs its sample check again.
			settings.FormatString = this.FormatString;

			return settings;
		}
	}
}
